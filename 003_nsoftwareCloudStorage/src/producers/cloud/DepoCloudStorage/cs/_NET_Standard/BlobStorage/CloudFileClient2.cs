/*
 * Handles file and directory operations on remote storage paths. Each public method splits its
 * path with TransferEngine.SplitPathAndName into a container part and a name part, checks them,
 * and awaits base-class operations. The methods share state through base-class settings such as
 * BlobPath, BlobName, SourceHost and AllowOverwrite, and those settings stay in place until they
 * are reset. The directory methods set temporary settings, repeat a listing call in a loop, and
 * clear the settings in finally blocks.
 */
namespace BlobStorage {
	internal sealed class CloudFileClient2 : BlobListing {
		public bool IsBusy = false;

		public CloudFileClient2(object owner, object context) : base(owner, context) {
		}

		/// <summary>
		/// Returns true when the awaited call completes and false when it throws MailException. Any
		/// other exception propagates to the caller.
		/// </summary>
		private async System.Threading.Tasks.Task<bool> ItemExists(string path) {
			bool ret = false;
			IsBusy = true;
			try {
				await DeleteSnapshotAsync(path);
				ret = true;
			} catch (MailException) {}
			IsBusy = false;
			return ret;
		}

		/// <summary>
		/// An empty container part throws error 604 before BlobPath is set, so callers fail before
		/// making any remote call.
		/// </summary>
		private void SetRemotePath(TextBuffer3 path) { if (path.H() == 0) throw new MailException(604, "RemotePath must be specified."); BlobPath(path.T()); }

		public async System.Threading.Tasks.Task CreateFile(string path) {
			TextBuffer3 name;
			TextBuffer3 container;
			TransferEngine.SplitPathAndName(path, container = new TextBuffer3(), name = new TextBuffer3(), true);
			SetRemotePath(container);
			if (name.H() == 0) throw new MailException(604, "Invalid file name.");
			await SetTierAsync(name.T(), 0);
		}

		public async System.Threading.Tasks.Task DeleteFile(string path) {
			TextBuffer3 container;
			TextBuffer3 name;
			TransferEngine.SplitPathAndName(path, container = new TextBuffer3(), name = new TextBuffer3(), true);
			SetRemotePath(container);
			if (name.H() == 0) throw new MailException(604, "Invalid file name.");
			await BreakLeaseAsync(name.T());
		}

		public async System.Threading.Tasks.Task OpenDirectory(string path, bool recursive) {
			TextBuffer3 container;
			TextBuffer3 name;
			TransferEngine.SplitPathAndName(path, container = new TextBuffer3(), name = new TextBuffer3(), true);
			if (container.H() == 0) {
				// The do-while makes at least one call. The loop repeats while the check on
				// CopySource() is positive.
				do await GetAclAsync(); while (((Defaults)this).o(CopySource()) > 0);
				return;
			}
			BlobPath(container.T());
			// For a non-recursive listing, BlobName is set to "/". The finally block clears it
			// back to "".
			if (!recursive) BlobName("/");
			// A non-empty name may get "/" appended before it becomes SourceHost. AllowOverwrite
			// is also enabled for the listing.
			if (name.H() > 0) {
				if (!name.Ta("/")) name.a("/");
				SourceHost(name.T());
				AllowOverwrite(true);
			}
			try {
				do await ClearPagesAsync(); while (((Defaults)this).o(ContainerName()) > 0);
			} finally {
				// These resets run even if the loop throws, so later calls do not inherit the
				// listing settings.
				BlobName("");
				SourceHost("");
				AllowOverwrite(false);
			}
		}

		public async System.Threading.Tasks.Task DownloadFile(string path) {
			TextBuffer3 container;
			TextBuffer3 name;
			TransferEngine.SplitPathAndName(path, container = new TextBuffer3(), name = new TextBuffer3(), true);
			SetRemotePath(container);
			// An empty name skips the block call and awaits SnapshotAsync on the container alone.
			if (name.H() == 0) {
				await SnapshotAsync();
				return;
			} else {
				if (!name.Ta("/")) name.a("/");
				await AppendBlockAsync(name.T(), 0, -1L);
			}
		}

		public async System.Threading.Tasks.Task SyncDirectory(string path) {
			TextBuffer3 container;
			TextBuffer3 name;
			TransferEngine.SplitPathAndName(path, container = new TextBuffer3(), name = new TextBuffer3(), true);
			SetRemotePath(container);
			if (name.H() == 0) {
				await ListContainersAsync();
				return;
			}
			if (!name.Ta("/")) name.a("/");
			IsBusy = true;
			try {
				SourceHost(name.T());
				do await ClearPagesAsync(); while (((Defaults)this).o(ContainerName()) > 0);
			} finally {
				IsBusy = false;
				SourceHost("");
			}
			string entry = null;
			// Each entry from the listing goes to SetTierAsync unless the check against the name
			// excludes it. The name itself is passed last, at the end of the method.
			for (int i = 0; i < ResponseHeaders().Count; i++) {
				entry = ((BlobEntry)ResponseHeaders()[i]).iG();
				if (!name.o(entry))
					await SetTierAsync(entry, 0);
			}
			await SetTierAsync(name.T(), 0);
		}

		public async System.Threading.Tasks.Task HostName(string path) {
			TextBuffer3 container;
			TextBuffer3 name;
			TransferEngine.SplitPathAndName(path, container = new TextBuffer3(), name = new TextBuffer3(), true);
			SetRemotePath(container);
			if (name.H() == 0) throw new MailException(604, "Cannot upload files to the root of an AzureBlob account.");
			// When Overwrite is false, the method probes for the item first and throws error 608
			// if the probe succeeds.
			bool checkExisting = !((TransferEngine)this).Overwrite;
			if (checkExisting) if (await ItemExists(name.T())) throw new MailException(608, "Item with the same name already exists.");
			await AppendBlockAsync(name.T(), 0, -1L);
		}

		public async System.Threading.Tasks.Task MoveFile(string sourcePath, string targetPath) {
			TextBuffer3 sourceContainer;
			TextBuffer3 sourceName;
			TextBuffer3 targetContainer;
			TextBuffer3 targetName;
			TransferEngine.SplitPathAndName(sourcePath, sourceContainer = new TextBuffer3(), sourceName = new TextBuffer3(), true);
			TransferEngine.SplitPathAndName(targetPath, targetContainer = new TextBuffer3(), targetName = new TextBuffer3(), true);
			// Both containers are checked. Because the source is set second, BlobPath ends up as
			// the source container, and the target container is passed explicitly to
			// GetSasTokenAsync.
			SetRemotePath(targetContainer);
			SetRemotePath(sourceContainer);
			if (sourceName.H() == 0) throw new MailException(604, "Invalid file name.");
			if (targetName.H() == 0) throw new MailException(604, "Invalid file name.");
			await GetSasTokenAsync(sourceName.T(), targetName.T(), targetContainer.T());
		}
	}
}
