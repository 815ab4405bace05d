/*
 * Turns path-style file and folder requests into bucket and object calls on IbmStorageBase.
 * TransferEngine2.SplitPath splits each path into a bucket part and a key part; folders are keys
 * ending in '/'. Most methods reject an empty bucket part with error 604, then set it as the
 * current bucket on the base engine. Each call replaces the bucket left by the previous call.
 */
using System;
using System.Text;

namespace BlobStorage {
	internal sealed partial class IbmStorageFileSystem : IbmStorageBase {
		public IbmStorageFileSystem(object o, object o2, CloudFileClient c) : base(o, o2) {
			client = c;
		}

		/// <summary>
		/// GetObjectInfo succeeding means present; any MailProtocolException, not only one for a
		/// missing key, yields false.
		/// </summary>
		private bool ObjectExists(string str) {
			bool a;
			try {
				GetObjectInfo(str);
				a = true;
			} catch(MailProtocolException) {
				a = false;
			}
			return a;
		}

		private void SelectBucket(TextBuffer xc) {
			// Rejects an empty bucket part before anything is sent.
			if(xc.GetLength() == 0) throw new MailProtocolException(604, "RemotePath must be specified.");
			SetBucket(xc.GetString());
		}

		public void DeleteFile(string str) {
			TextBuffer Char = new TextBuffer();
			TextBuffer Char2 = new TextBuffer();
			TransferEngine2.SplitPath(str, Char, Char2, true);
			SelectBucket(Char);
			DeleteObject(Char2.GetString());
		}

		public void DeleteFolder(string str) {
			TextBuffer Char = new TextBuffer();
			TextBuffer Char2 = new TextBuffer();
			TransferEngine2.SplitPath(str, Char, Char2, true);
			SelectBucket(Char);
			DeleteFolderObjects(Char2.GetString());
		}

        public void ListFilesRecursively(string str, bool bool_0) {
			TextBuffer Char = new TextBuffer();
			TextBuffer Char2 = new TextBuffer();
			TransferEngine2.SplitPath(str, Char, Char2, true);
			// An empty bucket part lists the buckets rather than the objects inside one.
			if(Char.GetLength() == 0) {
				ListBuckets();
			}
			else {
				SetBucket(Char.GetString());
				// When bool_0 is false, the '/' delimiter limits the listing to direct children of
				// the prefix.
				if(!bool_0) {
					SetDelimiter("/");
				}
				if(Char2.GetLength() > 0) {
					// A trailing '/' is added so that key part 'logs' matches 'logs/...' but not
					// 'logsold/...'.
					if(!Char2.EndsWith("/")) Char2.Append("/");
					SetPrefix(Char2.GetString());
					SetListByPrefix(true);
				}
				try {						
					// Pages are fetched until GetMarker returns an empty string, and at least one
					// request is always made.
					do {
						ListObjects();
					} while(GetLength(GetMarker()) > 0);
				}
				finally {
					// The finally block restores empty filters even after a failed page, so later
					// calls start from a clean listing state.
					SetDelimiter(""); SetPrefix(""); SetMarker(""); SetListByPrefix(false);
				}
			}
		}

        public void CreateDirectory(string str) {
			TextBuffer Char = new TextBuffer();
			TextBuffer Char2 = new TextBuffer();
			TransferEngine2.SplitPath(str, Char, Char2, true);
			SelectBucket(Char);
			// No key means the bucket itself is created; a key is stored as a folder object with a
			// trailing '/'.
			if(Char2.GetLength() == 0) {
				CreateBucket();
			}
			else {
				if(!Char2.EndsWith("/")) Char2.Append("/");
				CreateObject(Char2.GetString());
			}
		}

        public void ClearFolder(string str) {
			TextBuffer Char = new TextBuffer();
			TextBuffer Char2 = new TextBuffer();
			TransferEngine2.SplitPath(str, Char, Char2, true);
			SelectBucket(Char);
			// Without a key, all objects are removed before the bucket is deleted; with a key,
			// only the object key plus '/' is deleted.
			if(Char2.GetLength() == 0) {
				DeleteFolderObjects("");
				DeleteBucket();
			} else {
				if(!Char2.EndsWith("/")) Char2.Append("/");
				DeleteObject(Char2.GetString());
			}
		}

		public void RenameFile(string str, string str_0) {
			throw new MailProtocolException(601, "RenameFile is not supported for IBMStorage.");
		}

		public void CreateFile(string str, bool bool_0) {
			TextBuffer Char = new TextBuffer();
			TextBuffer Char2 = new TextBuffer();
			TransferEngine2.SplitPath(str, Char, Char2, true);
			SelectBucket(Char);
			// Error 608 is raised only when bool_0 is false and the key exists; with bool_0 true,
			// CreateObject is called with no lookup.
			if(!bool_0 && ObjectExists(Char2.GetString())) throw new MailProtocolException(608, "Item with the same name already exists.");
			CreateObject(Char2.GetString());
		}

        public void MoveFile(string str, string str2) {
			TextBuffer Char = new TextBuffer();
			TextBuffer Char2 = new TextBuffer();
			TextBuffer Char3 = new TextBuffer();
			TextBuffer Char4 = new TextBuffer();
			TransferEngine2.SplitPath(str, Char, Char2, true);
			TransferEngine2.SplitPath(str2, Char3, Char4, true);
			// The destination bucket is selected only to check that it is non-empty. The later
			// SelectBucket call leaves the source bucket current for MoveObject.
			SelectBucket(Char3);
			SelectBucket(Char);
			MoveObject(Char2.GetString(), Char3.GetString(), Char4.GetString());
		}
	}
}
