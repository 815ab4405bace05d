/*
 * Runs storage item operations as async tasks on top of a shared client base. FragmentEventRelay
 * keeps three event lists and forwards fragment and part-list events to its owner only when that
 * owner implements IStorageClient3, as FragmentSinkClient does. The other client classes only pass
 * a PipelineRunner to ClientBase2 and differ in the interfaces they declare. GoogleStorageClient
 * splits each path with TransferEngine.SplitPathAndName into a remote part and an item part,
 * requires the remote part through RequireRemotePath, and then awaits its inherited operations on
 * the item part.
 */
using System;
using System.Threading.Tasks;

namespace BlobStorage {
	// Internal impl classes
	internal sealed partial class FragmentEventRelay : IDocumentEditor<BucketEntry2,IDocumentStyle,IDocumentLayout> {
		/// <summary>
		/// An owner that doesn't implement IStorageClient3 leaves fragmentSink null, and
		/// FireFragmentComplete and RaisePartList then do nothing. The three lists are created
		/// here, so the Get...Events accessors have lists as soon as the object exists.
		/// </summary>
		public FragmentEventRelay(object owner, object context) : base(owner, context, 0) {
			fragmentEvents = new ObjectList();
			partEvents = new ObjectList();
			errorEvents = new ObjectList();
			fragmentSink = null;
			if (owner is IStorageClient3) fragmentSink = (IStorageClient3) owner;
		}
		/// <summary>
		/// The base type calls these factories to get item, info and list objects, and each call
		/// returns a new instance.
		/// </summary>
		protected internal override BucketEntry2 CreateItem() { return new BucketEntry2();	}
		protected internal override IDocumentStyle CreateItemInfo() { return new IDocumentStyle();	}
		protected internal override IDocumentLayout CreateItemList() { return new IDocumentLayout();	}
		protected internal override ObjectList GetFragmentEvents() { return fragmentEvents; }
		protected internal override ObjectList GetPartEvents() { return partEvents; }
		protected internal override ObjectList GetErrorEvents() { return errorEvents; }

		/// <summary>
		/// The interrupt array is passed on as the same reference, so any value the sink writes
		/// into it is visible to the caller.
		/// </summary>
		public override void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) { if (fragmentSink != null) { fragmentSink.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt); }; }
		public override void RaisePartList(int partNumber, string eTag, string lastModified, long size, string uploadId, string key, string data) { if (fragmentSink != null) { fragmentSink.FirePartList(partNumber, eTag, lastModified, size, uploadId, key, data); }; }
	}

	internal sealed class FragmentSinkClient : ClientBase2<BucketEntry2,IDocumentStyle,IDocumentLayout>, IStorageClient3, IPartListEvents, IObjectListEvents, IBaseTransferEvents, ISslEvents {
		/// <summary>
		/// It only hands runner to ClientBase2, like the client classes below it. Implementing
		/// IStorageClient3 is what lets FragmentEventRelay forward events to it when it is the
		/// owner.
		/// </summary>
		public FragmentSinkClient(PipelineRunner runner) : base(runner) {}
	}

	internal sealed class StreamClient : ClientBase2<BucketEntry2,IDocumentStyle,IDocumentLayout>, ICloudStorageCore, IPartListEvents, IObjectListEvents, IBaseTransferEvents, ISslEvents {
		public StreamClient(PipelineRunner runner) : base(runner) {}
	}

	internal sealed class ListingClient : ClientBase2<BucketEntry2,IDocumentStyle,IDocumentLayout>, IFragmentReceiver, IObjectListEvents, IBaseTransferEvents, ISslEvents {
		public ListingClient(PipelineRunner runner) : base(runner) {}
	}

	internal sealed class UploadClient : ClientBase2<BucketEntry2,IDocumentStyle,IDocumentLayout>, ICloudComponent, IPartListEvents, IObjectListEvents, IBaseTransferEvents, ISslEvents {
		public UploadClient(PipelineRunner runner) : base(runner) {}
	}

	internal sealed class DownloadClient : ClientBase2<BucketEntry2,IDocumentStyle,IDocumentLayout>, IStorageClient, IPartListEvents, IObjectListEvents, IBaseTransferEvents, ISslEvents {
		public DownloadClient(PipelineRunner runner) : base(runner) {}
	}

	internal sealed class DeleteClient : ClientBase2<BucketEntry2,IDocumentStyle,IDocumentLayout>, ICloudStorageSettings, IPartListEvents, IObjectListEvents, IBaseTransferEvents, ISslEvents {
		public DeleteClient(PipelineRunner runner) : base(runner) {}
	}

	// Internal impl. class
	internal sealed partial class GoogleStorageClient : StorageSession {
		/// <summary>
		/// The base constructor receives owner and config, and runner is kept in context.
		/// </summary>
		public GoogleStorageClient(object owner, object config, PipelineRunner runner) : base(owner, config) {
			context = runner;
		}
		/// <summary>
		/// Only a MailException from pp becomes false, and other exceptions reach the caller.
		/// CreateFileAsync uses this for its overwrite check.
		/// </summary>
		async Task<bool> ItemExistsAsync(string path) {
			try {
				await pp(path);
				return true;
			} catch (MailException) {
				return false;
			}
		}

		/// <summary>
		/// When H() of the remote part is zero, this throws 604 before any remote call. Otherwise
		/// it passes the text to base.r. MakeDirectoryTreeAsync calls base.r itself because it
		/// accepts an empty remote part.
		/// </summary>
		void RequireRemotePath(TextBuffer3 remotePath) {
			if (remotePath.H() == 0) throw new MailException(604, "RemotePath must be specified.");

			base.r(remotePath.T());
		}

		public async Task CreateDirectoryAsync(string path) {
			TextBuffer3 remotePath = new TextBuffer3();
			TextBuffer3 itemPath = new TextBuffer3();
			TransferEngine.SplitPathAndName(path, remotePath, itemPath, true);
			RequireRemotePath(remotePath);

			await Tz(itemPath.T());
		}

		public async Task CreateParentDirectoryAsync(string path) {
			TextBuffer3 RPath = new TextBuffer3();
			TextBuffer3 LPath = new TextBuffer3();

			// first load paths as specified
			TransferEngine.SplitPathAndName(path, RPath, LPath, true);
			RequireRemotePath(RPath);

			await pT(LPath.T());	
		}

		public async Task MakeDirectoryTreeAsync(string path, bool recursive) {
			TextBuffer3 remotePath = new TextBuffer3();
			TextBuffer3 prefix = new TextBuffer3();
			TransferEngine.SplitPathAndName(path, remotePath, prefix, true);
			// Unlike the other methods, an empty remote part is accepted here, and it goes to cV
			// instead of the listing loop.
			if (remotePath.H() == 0) {
				await cV();
			} else {
				base.r(remotePath.T());
				// TT("/") is set only when recursive is false, and the finally block sets it back
				// to "".
				if (!recursive) TT("/");

				if (prefix.H() > 0) {
					if (!prefix.Ta("/")) prefix.a("/");
					Tn(prefix.T());
					TH(true);
				}
				// The finally block resets TT, Tn, Tp and TH even when co throws, so the next call
				// on this client starts from "" and false rather than from this call's values.
				try {
					do {
						await co();
					} while (o(BE()) > 0); // loop until nothing left to get.
				}
				finally {
					TT("");
					Tn("");
					Tp("");
					TH(false);
				}
			}
		}

		public async Task ChangeDirectoryAsync(string path) {
			TextBuffer3 remotePath = new TextBuffer3();
			TextBuffer3 folder = new TextBuffer3();
			TransferEngine.SplitPathAndName(path, remotePath, folder, true);
			RequireRemotePath(remotePath);

			// With no folder part, cE works on the remote path alone. Otherwise the folder goes
			// through the Ta/a slash step before TE receives it.
			if (folder.H() == 0) {
				await cE();
			} else {
				if (!folder.Ta("/")) folder.a("/");
				await TE(folder.T());
			}
		}

		public async Task DeleteDirectoryAsync(string path) {
			TextBuffer3 remotePath = new TextBuffer3();
			TextBuffer3 folder = new TextBuffer3();
			TransferEngine.SplitPathAndName(path, remotePath, folder, true);
			RequireRemotePath(remotePath);

			// With an empty folder part, co runs first, then Tz gets the k() value of each
			// IDocumentStyle in GetSecondaryEvents, and cI runs last. Count is read again on each
			// pass, and an element of another type throws InvalidCastException at the cast.
			if (folder.H() == 0) {
				await co();
				for (int i = 0; i < GetSecondaryEvents().Count; i++) {
					await Tz(((IDocumentStyle)GetSecondaryEvents()[i]).k());
				}
				await cI();
			} else {
				if (!folder.Ta("/")) folder.a("/");
				await Tz(folder.T());
			}
		}

		/// <summary>
		/// Always throws 601, so callers must handle renames some other way.
		/// </summary>
		public void RenameFile(string oldName, string newName) {
			throw new MailException(601, "RenameFile is not supported for GoogleStorage.");
		}

		public async Task CreateFileAsync(string path, bool overwrite) {
			TextBuffer3 remotePath = new TextBuffer3();
			TextBuffer3 itemPath = new TextBuffer3();
			TransferEngine.SplitPathAndName(path, remotePath, itemPath, true);
			RequireRemotePath(remotePath);

			// With overwrite false, an existing item raises 608 before TE is called. With
			// overwrite true, the existence check is skipped.
			if (!overwrite) {

				bool exists = await ItemExistsAsync(itemPath.T());
				if (exists) throw new MailException(608, "Item with the same name already exists.");	
			}
			await TE(itemPath.T());
		}

		public async Task MoveItemAsync(string source, string destination) {
			TextBuffer3 sourceRemote = new TextBuffer3();
			TextBuffer3 sourceItem = new TextBuffer3();
			TextBuffer3 destinationRemote = new TextBuffer3();
			TextBuffer3 destinationItem = new TextBuffer3();
			TransferEngine.SplitPathAndName(source, sourceRemote, sourceItem, true);
			TransferEngine.SplitPathAndName(destination, destinationRemote, destinationItem, true);
			// The destination is checked before the source, so base.r receives sourceRemote last.
			// Only the two item parts and the destination remote path reach n.
			RequireRemotePath(destinationRemote);
			RequireRemotePath(sourceRemote);

			await n(sourceItem.T(), destinationRemote.T(), destinationItem.T());
		}
	}
}
