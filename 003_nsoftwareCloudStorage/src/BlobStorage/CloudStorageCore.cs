/*
 * Four wrappers turn storage clients into path-based file operations. LocalCacheFileSystem and
 * DriveFileSystem keep a cache that maps paths to ids in two parallel lists. Their ResolveId fills
 * this cache lazily by walking up to the root and listing each parent folder, and each of their
 * public methods resolves an id first and acts only when one comes back. ForwardingFileSystem,
 * HadoopFileSystem and RemoteFileSystem pass paths straight to their base clients. Two classes
 * forward local-file changes to an optional CloudFileClient.
 */
using System;
namespace BlobStorage {

	/*
	 * CloudStorageCore implementation
	 */

	sealed class LocalCacheFileSystem : BoxApiClient2 {
		/// <summary>
		/// True only while CreateEmbedLink is resolving its path; the finally block resets it even
		/// when resolution throws.
		/// </summary>
		public bool IsRefreshing; 
		/// <summary>
		/// Parallel to cachedPaths: the id at index i belongs to the path at the same index. Every
		/// add and remove touches both lists together to keep them aligned.
		/// </summary>
		private StringList2 cachedIds = new StringList2();
		private StringList2 cachedPaths = new StringList2();

		public LocalCacheFileSystem(Object owner, Object context) : base(owner, context) {
			IsRefreshing = false;
		}

		/// <summary>
		/// Seeds the cache with the root path "/" and a fixed root id, so that the recursive walk
		/// in ResolveId always has a cached entry to stop at.
		/// </summary>
		private void ResetCache() {
			cachedPaths.Clear();
			cachedIds.Clear();
			cachedPaths.Add("/");
			cachedIds.Add("d:0");
		}

		/// <summary>
		/// Adds an entry only when the path is not yet cached, so the first id seen for a path wins
		/// and later ones are ignored.
		/// </summary>
		private void AddCacheEntry(String path, String id) {
			if (cachedPaths.FindIndex(path) < 0) {
				cachedPaths.Add(path);
				cachedIds.Add(id);
			}
		}

		/// <summary>
		/// In recursive mode, every cached path that begins with the given string is dropped, the
		/// path itself included. After a removal, i is decremented because the following entries
		/// shift down one slot.
		/// </summary>
		private void RemoveCacheEntry(String path, bool recursive) {
			if (recursive) {
				TextBuffer entry = new TextBuffer();
				for (int i = 0; i < cachedPaths.GetCount(); i++) {
					entry.Set(cachedPaths.GetItem(i));
					if (entry.StartsWith(path)) {
						cachedPaths.TryRemoveAt(i);
						cachedIds.TryRemoveAt(i);
						i--;
					}
				}
			} else {
				int index = cachedPaths.FindIndex(path);
				if (index > -1) {
					cachedPaths.TryRemoveAt(index);
					cachedIds.TryRemoveAt(index);
				}
			}
		}

		/// <summary>
		/// An empty path is treated as the root. On a miss, id is left as it was, so callers pass
		/// an empty buffer and test its length afterwards.
		/// </summary>
		private void LookupCachedId(String path, TextBuffer id) {
			if (GetLength(path) == 0)
				path = "/";
			int index = cachedPaths.FindIndex(path);
			if (index > -1) {
				id.Set(cachedIds.GetItem(index));
			}
		}

		/// <summary>
		/// Resolves a path to an id, using the cache when it can. On a miss it resolves the parent
		/// recursively, then lists the parent's items page by page and caches each child as parent
		/// + "/" + name. It stops at the first match or when no list marker remains. If the parent
		/// resolved but the child was not found, it throws code 604. For example, resolving "/a/b"
		/// with only "/" cached first resolves "/a" the same way, then lists "/a".
		/// </summary>
		private void ResolveId(String path, TextBuffer id, bool reset) {
			if (reset || cachedPaths.GetCount() == 0) {
				ResetCache();
			}
			this.LookupCachedId(path, id);
			if (id.Length() == 0) {
				TextBuffer parentPath = new TextBuffer();
				TextBuffer fileName = new TextBuffer();
				TextBuffer itemPath = new TextBuffer();
				TransferEngine2.SplitPath(path, parentPath, fileName, false);
				this.ResolveId(parentPath.GetString(), id, false);
				if (id.Length() > 0) {
					var found = false;
					do {
						try {
							this.ListFolderItems(id.GetString());
						} finally {
						}
						for (int i = 0; i < this.GetResources().Count; i++) {
							ItemMetadata item = (ItemMetadata) this.GetResources()[i];
							itemPath.Set(parentPath.GetString());
							itemPath.AppendChar('/');
							itemPath.Append(item.GetEndpoint());
							this.AddCacheEntry(itemPath.GetString(), item.GetContainer());
							if (itemPath.IsEqual(path)) {
								id.Set(item.GetContainer());
								found = true;
								break;
							}
						}
					} while (!found && GetLength(GetListMarker()) > 0);
					// Calls the inherited SetListMarker, not this class's own
					// SetListMarker(String), to clear the marker left behind when the loop exits
					// before the last page.
					if (found) base.SetListMarker("");
					if (!found) {
						id.Clear();
						TextBuffer message = new TextBuffer();
						message.Set("File not found: ");
						message.Append(path);
						throw new MailProtocolException(604, message.GetString());
					}
				}
			}
		}

		/// <summary>
		/// Resolves the path, passes the id to DeleteResource, and then drops only this exact path
		/// from the cache.
		/// </summary>
		public void PathExists(String path) {
			TextBuffer id = new TextBuffer();
			ResolveId(path, id, false);
			if (id.Length() > 0) {
				this.DeleteResource(id.GetString());
				RemoveCacheEntry(path, false);
			}
		}

		public void OpenDirectory(String path) {
			TextBuffer id = new TextBuffer();
			ResolveId(path, id, false);
			if (id.Length() > 0) {
				DownloadFile(id.GetString());
			}
		}

		/// <summary>
		/// A MailProtocolException is swallowed only when a status line exists and its code is 404
		/// or 200, as it is for the 604 raised after a successful listing. In that case the method
		/// returns false; any other failure is rethrown.
		/// </summary>
		public bool Get(String path) {
			TextBuffer id = new TextBuffer();
			try {
				ResolveId(path, id, false);
			} catch (MailProtocolException ex) {
				if (GetLength(GetStatusLine()) == 0 || ((CompareOrdinal(ParseStatusCode(GetStatusLine()), "404") != 0) && (CompareOrdinal(ParseStatusCode(GetStatusLine()), "200") != 0))) {
					throw ex;
				}
			}
			return id.Length() > 0;
		}

		/// <summary>
		/// Resolves the folder's id, then pages through ListFolderItems until no list marker
		/// remains.
		/// </summary>
		public void CreateEmbedLink(String path) {
			TextBuffer id = new TextBuffer();
			try {
				IsRefreshing = true;
				ResolveId(path, id, false);
			} finally {
				IsRefreshing = false;
			}
			if (id.Length() > 0) {
				do {
					this.ListFolderItems(id.GetString());
				} while (GetLength(GetListMarker()) > 0);
			}
		}

		/// <summary>
		/// base.CreateFolder is called explicitly because this class declares its own
		/// CreateFolder(String, String). The new item is fetched so that it is cached under the
		/// name the service reports.
		/// </summary>
		public void RenameFile(String path, String name) {
			TextBuffer id = new TextBuffer();
			ResolveId(path, id, false);
			if (id.Length() > 0) {
				String newId = null;
				ItemMetadata item = new ItemMetadata();
				TextBuffer itemPath = new TextBuffer();
				newId = base.CreateFolder(name, id.GetString());
				FetchResource(newId, item);
				itemPath.Set(path);
				itemPath.AppendChar('/');
				itemPath.Append(item.GetEndpoint());
				this.AddCacheEntry(itemPath.GetString(), item.GetContainer());
			}
		}

		public void DeleteDirectory(String path) {
			TextBuffer id = new TextBuffer();
			ResolveId(path, id, false);
			if (id.Length() > 0) {
				this.DeleteResource(id.GetString());
				RemoveCacheEntry(path, true);
			}
		}

		/// <summary>
		/// Fetches the item, sets its endpoint to newName, and sends it as the single resource to
		/// UpdateItem. The cache then replaces the old path with the new name under the same
		/// parent. Only the exact old path is removed.
		/// </summary>
		public void AppendPath(String path, String newName) {
			TextBuffer id = new TextBuffer();
			ResolveId(path, id, false);
			if (id.Length() > 0) {
				ItemMetadata item = new ItemMetadata();
				TextBuffer parentPath = new TextBuffer();
				TextBuffer fileName = new TextBuffer();
				FetchResource(id.GetString(), item);
				item.SetEndpoint(newName);
				GetResources().Clear();
				GetResources().Add(item);
				this.UpdateItem(item.GetContainer());
				RemoveCacheEntry(path, false);
				TransferEngine2.SplitPath(path, parentPath, fileName, false);
				parentPath.AppendChar('/');
				parentPath.Append(item.GetEndpoint());
				this.AddCacheEntry(parentPath.GetString(), item.GetContainer());
			}
		}

		/// <summary>
		/// The returned id is cached under path + "/" + name, using the name as passed rather than
		/// one read back from the service.
		/// </summary>
		public void CreateFolder(String path, String name) {
			TextBuffer id = new TextBuffer();
			ResolveId(path, id, false);
			if (id.Length() > 0) {
				String newId = null;
				TextBuffer itemPath = new TextBuffer();
				newId = UploadFile(name, id.GetString());
				itemPath.Set(path);
				itemPath.Append("/");
				itemPath.Append(name);
				AddCacheEntry(itemPath.GetString(), newId);
			}
		}

		/// <summary>
		/// Refetches the item and sends it unchanged as the single entry in GetResources to
		/// UpdateItem.
		/// </summary>
		public void SetListMarker(String path) {
			TextBuffer id = new TextBuffer();
			ResolveId(path, id, false);
			if (id.Length() > 0) {
				ItemMetadata item = new ItemMetadata();
				FetchResource(id.GetString(), item);
				GetResources().Clear();
				GetResources().Add(item);
				this.UpdateItem(id.GetString());
			}
		}

		/// <summary>
		/// The destination's parent is given a leading "/" before it is resolved. CopyItem then
		/// receives the source id, the destination folder id and the target file name.
		/// </summary>
		public void CopyFile(String path, String destPath) {
			TextBuffer id = new TextBuffer();
			TextBuffer destId = new TextBuffer();
			ResolveId(path, id, false);
			if (id.Length() > 0) {
				TextBuffer parentPath = new TextBuffer();
				TextBuffer fileName = new TextBuffer();
				TransferEngine2.SplitPath(destPath, parentPath, fileName, false);
				parentPath.Format("/%s", parentPath.GetString());
				ResolveId(parentPath.GetString(), destId, false);
				CopyItem(id.GetString(), destId.GetString(), fileName.GetString());
			}
		}
	}
	/// <summary>
	/// Passes each path straight to the base client without an id cache.
	/// </summary>
	sealed class ForwardingFileSystem : FileSystemCore {
		private CloudFileClient client;

		public ForwardingFileSystem(Object owner, Object context, CloudFileClient client) : base(owner, context) {
			this.client = client;
		}

		/// <summary>
		/// Local-file changes are forwarded only when a CloudFileClient was supplied.
		/// </summary>
		protected internal override void OnLocalFileChanged(TextBuffer2 file) {
			if (client != null)
				client.SetLocalFile(file);
		}

		public void Reload(String path) {
			DeleteResource(path);
		}

		/// <summary>
		/// Fetches the entry's metadata into a single-item resource list, then calls
		/// DownloadResource with the same path.
		/// </summary>
		public void LoadDirectory(String path) {
			try {
				FileEntry entry = new FileEntry();
				GetMetadata(path, entry);
				GetResources().Clear();
				GetResources().Add(entry);
			} finally {
			}
			DownloadResource(path);
		}

		/// <summary>
		/// Returns false only for MailProtocolException; other exceptions propagate.
		/// </summary>
		public bool TryResolve(String path) {
			FileEntry entry = new FileEntry();
			try {
				GetMetadata(path, entry);
				return true;
			} catch (MailProtocolException) {
			}
			return false;
		}

		/// <summary>
		/// Keeps calling ListFolder until the list marker is empty.
		/// </summary>
		public void ExpandAll(String path) {
			do {
				ListFolder(path);
			} while (GetLength(GetListMarker()) > 0);
		}

		public void CreateDirectory(String path) {
			CreateFolder(path);
		}

		public void WriteEmpty(String path) {
			Reload(path);
		}

		/// <summary>
		/// Builds a sibling path by keeping everything up to and including the last '/' and
		/// appending newName. For example, "/a/b.txt" with "c.txt" gives "/a/c.txt".
		/// </summary>
		public void MoveEntry(String path, String newName) {
			TextBuffer newPath = new TextBuffer();
			newPath.Set(path);
			newPath.SetSubstring(0, newPath.LastIndexOf('/') + 1);
			newPath.Append(newName);
			this.AppendPath(path, newPath.GetString());
		}

		public void DeleteEntry(String path) {
			UploadFile(path);
		}

		public void SetCookie(String name, String value) {
			base.SetCookie(name, value);
		}
	}
	/// <summary>
	/// Drive variant of the cached resolver. Children are found with a "'&lt;id&gt;' in parents"
	/// query instead of folder listing.
	/// </summary>
	sealed class DriveFileSystem : DriveClient {
		private CloudFileClient client;
		/// <summary>
		/// True only while LoadChildren is resolving its path, and reset in finally.
		/// </summary>
		public bool IsQuerying;
		private StringList2 cachedIds = new StringList2();
		private StringList2 cachedPaths = new StringList2();

		public DriveFileSystem(Object owner, Object context, CloudFileClient client) : base(owner, context) {
			this.client = client;
			IsQuerying = false;
		}

		protected internal override void OnLocalFileChanged(TextBuffer2 file) {
			if (client != null)
				client.SetLocalFile(file);
		}

		/// <summary>
		/// Unlike the fixed root id in LocalCacheFileSystem, the root id here is fetched from the
		/// service with FetchResource("root", "id", ...), so a reset makes a request.
		/// </summary>
		private void ResetCache() {
			cachedIds.Clear();
			cachedPaths.Clear();
			DriveFile root = new DriveFile();
			FetchResource("root", "id", root);
			cachedIds.Add(root.GetId());
			cachedPaths.Add("/");
		}

		private void AddCacheEntry(String path, String id) {
			if (cachedPaths.FindIndex(path) < 0) {
				cachedPaths.Add(path);
				cachedIds.Add(id);
			}
		}

		private void RemoveCacheEntry(String path, bool recursive) {
			if (recursive) {
				TextBuffer entry = new TextBuffer();
				for (int i = 0; i < cachedPaths.GetCount(); i++) {
					entry.Set(cachedPaths.GetItem(i));
					if (entry.StartsWith(path)) {
						cachedPaths.TryRemoveAt(i);
						cachedIds.TryRemoveAt(i);
						i--;
					}
				}
			} else {
				int index = cachedPaths.FindIndex(path);
				if (index > -1) {
					cachedPaths.TryRemoveAt(index);
					cachedIds.TryRemoveAt(index);
				}
			}
		}

		private void LookupCachedId(String path, TextBuffer id) {
			if (GetLength(path) == 0)
				path = "/";
			int index = cachedPaths.FindIndex(path);
			if (index > -1) {
				id.Set(cachedIds.GetItem(index));
			}
		}

		/// <summary>
		/// Same recursive scheme as LocalCacheFileSystem.ResolveId. Before listing, it clears the
		/// extra query params and sets "q" to "'&lt;parentId&gt;' in parents". The paging loop
		/// continues while a page token remains, even after a match. The break leaves only the
		/// inner loop, so later pages are still fetched and cached.
		/// </summary>
		private void ResolveId(String path, TextBuffer id, bool reset) {
			if (reset || cachedPaths.GetCount() == 0) {
				try {
					ResetCache();
				} finally {
				}
			}
			LookupCachedId(path, id);
			if (id.Length() == 0) {
				TextBuffer parentPath = new TextBuffer();
				TextBuffer fileName = new TextBuffer();
				TextBuffer itemPath = new TextBuffer();
				TransferEngine2.SplitPath(path, parentPath, fileName, false);
				ResolveId(parentPath.GetString(), id, false);
				if (id.Length() > 0) {
					TextBuffer query = new TextBuffer();
					GetExtraQueryParams().Clear();
					query.AppendChar('\'');
					query.Append(id.GetString());
					query.Append("' in parents");
					this.SetCookie("q", query.GetString());
					var found = false;
					do {
						try {
							ListFiles();
						} finally {
						}
						for (int i = 0; i < GetResourceList().Count; i++) {
							DriveFile file = (DriveFile)GetResourceList()[i];
							itemPath.Set(parentPath.GetString());
							itemPath.AppendChar('/');
							itemPath.Append(file.GetName());
							AddCacheEntry(itemPath.GetString(), file.GetId());
							if (itemPath.IsEqual(path)) {
								id.Set(file.GetId());
								found = true;
								break;
							}
						}
					} while (GetLength(GetFilesPageToken()) > 0);
					if (!found) {
						id.Clear();
						TextBuffer message = new TextBuffer();
						message.Set("File not found: ");
						message.Append(path);
						throw new MailProtocolException(604, message.GetString());
					}
				}
			}
		}

		/// <summary>
		/// Passes the resolved id to BuildRequestHeaders and then removes only this exact path from
		/// the cache. Put does the same but removes recursively.
		/// </summary>
		public void DeleteFile(String path) {
			TextBuffer id = new TextBuffer();
			ResolveId(path, id, false);
			if (id.Length() > 0) {
				BuildRequestHeaders(id.GetString());
				RemoveCacheEntry(path, false);
			}
		}

		public void OpenFolder(String path) {
			TextBuffer id = new TextBuffer();
			ResolveId(path, id, false);
			if (id.Length() > 0) {
				DownloadFile(id.GetString(), "");
			}
		}

		/// <summary>
		/// Any MailProtocolException, including the 604 "File not found", gives false.
		/// </summary>
		public bool Exists(String path) {
			TextBuffer id = new TextBuffer();
			try {
				ResolveId(path, id, false);
			} catch (MailProtocolException) {
			}
			return id.Length() > 0;
		}

		/// <summary>
		/// Re-creates the parents query for the resolved id and pages ListFiles until no page token
		/// remains.
		/// </summary>
		public void LoadChildren(String path) {
			TextBuffer id = new TextBuffer();
			try {
				IsQuerying = true;
				ResolveId(path, id, false);
			} finally {
				IsQuerying = false;
			}
			if (id.Length() > 0) {
				TextBuffer query = new TextBuffer();
				GetExtraQueryParams().Clear();
				query.AppendChar('\'');
				query.Append(id.GetString());
				query.Append("' in parents");
				this.SetCookie("q", query.GetString());
				do {
					ListFiles();
				} while (GetLength(GetFilesPageToken()) > 0);
			}
		}

		public void RenameItem(String path, String name) {
			TextBuffer id = new TextBuffer();
			ResolveId(path, id, false);
			if (id.Length() > 0) {
				String newId = null;
				DriveFile file = new DriveFile();
				TextBuffer itemPath = new TextBuffer();
				// The result of WriteString is treated as the new item's id and fetched with all
				// fields so it is cached under its returned name.
				newId = WriteString(name, id.GetString());
				FetchResource(newId, "*", file);
				itemPath.Set(path);
				itemPath.AppendChar('/');
				itemPath.Append(file.GetName());
				this.AddCacheEntry(itemPath.GetString(), file.GetId());
			}
		}

		public void Put(String path) {
			TextBuffer id = new TextBuffer();
			ResolveId(path, id, false);
			if (id.Length() > 0) {
				BuildRequestHeaders(id.GetString());
				RemoveCacheEntry(path, true);
			}
		}

		/// <summary>
		/// Fetches the item, sets the new name, and sends it as the only resource to ResumeUpload.
		/// The cache then moves the exact path to the new name under the same parent.
		/// </summary>
		public void CreateSharedDrive(String path, String newName) {
			TextBuffer id = new TextBuffer();
			ResolveId(path, id, false);
			if (id.Length() > 0) {
				DriveFile file = new DriveFile();
				TextBuffer parentPath = new TextBuffer();
				TextBuffer fileName = new TextBuffer();
				FetchResource(id.GetString(), "*", file);
				file.SetName(newName);
				GetResourceList().Clear();
				GetResourceList().Add(file);
				ResumeUpload(file.GetId());
				this.RemoveCacheEntry(path, false);
				TransferEngine2.SplitPath(path, parentPath, fileName, false);
				parentPath.AppendChar('/');
				parentPath.Append(file.GetName());
				AddCacheEntry(parentPath.GetString(), file.GetId());
			}
		}

		public void AddFile(String path, String name) {
			TextBuffer id = new TextBuffer();
			ResolveId(path, id, false);
			if (id.Length() > 0) {
				String newId = null;
				DriveFile parent = new DriveFile();
				DriveFile created = new DriveFile();
				TextBuffer itemPath = new TextBuffer();
				// A DriveFile carrying only the parent id is placed in the resource list before
				// HasPathWithSuffix is called. The list is cleared again before the created item
				// is fetched.
				GetResourceList().Clear();
				parent.SetId(id.GetString());
				GetResourceList().Add(parent);
				newId = HasPathWithSuffix(name, "");
				GetResourceList().Clear();
				FetchResource(newId, "*", created);
				itemPath.Set(path);
				itemPath.AppendChar('/');
				itemPath.Append(created.GetName());
				this.AddCacheEntry(itemPath.GetString(), created.GetId());
			}
		}

		/// <summary>
		/// The destination parent gets a leading "/" before it is resolved. The base CopyFile
		/// receives the source id, the file name and the destination folder id, in that order.
		/// </summary>
		public void MoveFile(String path, String destPath) {
			TextBuffer id = new TextBuffer();
			TextBuffer destId = new TextBuffer();
			ResolveId(path, id, false);
			if (id.Length() > 0) {
				TextBuffer parentPath = new TextBuffer();
				TextBuffer fileName = new TextBuffer();
				TransferEngine2.SplitPath(destPath, parentPath, fileName, false);
				parentPath.Format("/%s", parentPath.GetString());
				this.ResolveId(parentPath.GetString(), destId, false);
				this.CopyFile(id.GetString(), fileName.GetString(), destId.GetString());
			}
		}
	}
	/// <summary>
	/// Maps each operation directly onto a base client call; ConcatFiles always throws.
	/// </summary>
	sealed class HadoopFileSystem : WebHdfsClient {
		private CloudFileClient client;
		private DateFormatter2 dateFormatter = new DateFormatter2();
		private TextBuffer timestamp = new TextBuffer();

		public HadoopFileSystem(Object owner, Object context, CloudFileClient client) : base(owner, context) {
			this.client = client;
		}

		/// <summary>
		/// Reuses the shared timestamp buffer, so each call overwrites the previous result. If
		/// formatting throws, the raw milliseconds are written instead; for example, 1500 gives
		/// "1500".
		/// </summary>
		public String FormatTimestamp(long millis) {
			timestamp.Clear();
			try {
				dateFormatter.SetFromUnixMillis(millis);
				dateFormatter.Format(timestamp, "yyyy-MM-ddTHH:mm:ss.xxx'Z'");
			} catch (Exception) {
				timestamp.AppendLong(millis);
			}
			return timestamp.GetString();
		}

		public void LoadDirectory(String path) {
			DeleteFile(path);
		}

		/// <summary>
		/// Fetches the path's status into a one-entry status list, then calls OpenFile with the
		/// path.
		/// </summary>
		public void Delete(String path) {
			try {
				FileStatus status = new FileStatus();
				FetchFileStatus(path, status);
				GetFileStatuses().Clear();
				GetFileStatuses().Add(status);
			} finally {
			}
			OpenFile(path);
		}

		/// <summary>
		/// Only MailProtocolException turns into false.
		/// </summary>
		public bool Get(String path) {
			FileStatus status = new FileStatus();
			try {
				FetchFileStatus(path, status);
				return true;
			} catch (MailProtocolException) {
			}
			return false;
		}

		public void Head(String path) {
			ListStatus(path);
		}

		public void Post(String path) {
			MakeDirectories(path);
		}

		/// <summary>
		/// Goes through LoadDirectory, which calls DeleteFile.
		/// </summary>
		public void Put(String path) {
			LoadDirectory(path);
		}

		/// <summary>
		/// Renames within the same folder: it keeps the prefix up to the last '/' and appends
		/// newName, so "/d/x" with "y" gives "/d/y".
		/// </summary>
		public void AddQueryParam(String path, String newName) {
			TextBuffer newPath = new TextBuffer();
			newPath.Set(path);
			newPath.SetSubstring(0, newPath.LastIndexOf('/') + 1);
			newPath.Append(newName);
			RenameFile(path, newPath.GetString());
		}

		public void GetContentSummary(String path) {
			CreateFile(path);
		}

		public void ConcatFiles(String path, String destPath) {
			// Not supported for HadoopDFS.
			throw new MailProtocolException(601, "CopyFile is not supported for HadoopDFS.");
		}
	}
	/// <summary>
	/// Every operation that takes a path calls Put(path) before the base call that takes no path.
	/// </summary>
	sealed class RemoteFileSystem : OneDriveClient {
		private CloudFileClient client;

		public RemoteFileSystem(Object owner, Object context, CloudFileClient client) : base(owner, context) {
			this.client = client;
		}

		public void SetChildrenUrl(String path) {
			Put(path);
			DeleteItem();
		}

		/// <summary>
		/// The item read here becomes the only resource before Download runs.
		/// </summary>
		public void LoadEntry(String path) {
			try {
				DriveItem item = new DriveItem();
				ReadDriveItem("", path, "", item);
				Resources().Clear();
				Resources().Add(item);
			} finally {
			}
			Put(path);
			Download();
		}

		public bool PathExists(String path) {
			DriveItem item = new DriveItem();
			try {
				ReadDriveItem("", path, "", item);
				return true;
			} catch (MailProtocolException) {
			}
			return false;
		}

		/// <summary>
		/// Pages ListChildren until the children URL is empty.
		/// </summary>
		public void ExpandFolder(String path) {
			Put(path);
			do {
				ListChildren();
			} while (GetLength(ChildrenUrl()) > 0);
		}

		public void MoveEntry(String path, String name) {
			Put(path);
			CreateFolder(name);
		}

		public void RefreshFolder(String path) {
			SetChildrenUrl(path);
		}

		/// <summary>
		/// Reads the item, sets the new name, makes it the only resource, and then calls
		/// UpdateItem.
		/// </summary>
		public void WriteString(String path, String newName) {
			DriveItem item = new DriveItem();
			ReadDriveItem("", path, "", item);
			item.SetName(newName);
			Resources().Clear();
			Resources().Add(item);
			Put(path);
			UpdateItem();
		}

		public void AppendPath(String path, String localFile) {
			Put(path);
			SetOverwrite(true);
			UploadFile(localFile);
		}

		/// <summary>
		/// The destination is split with the flag set to true. The source and destination parent
		/// are each read by path, and then the source id and the destination folder id with the new
		/// name are passed on.
		/// </summary>
		public void AddCustomHeader(String path, String destPath) {
			DriveItem source = new DriveItem();
			DriveItem destFolder = new DriveItem();
			TextBuffer parentPath = new TextBuffer();
			TextBuffer fileName = new TextBuffer();
			TransferEngine2.SplitPath(destPath, parentPath, fileName, true);
			ReadDriveItem("", path, "", source);
			ReadDriveItem("", parentPath.GetString(), "", destFolder);
			Put(path);
			SetRemoteId(source.GetId());
			SetCookie(destFolder.GetId(), fileName.GetString());
		}
	}
}
