/*
 * Maps slash-separated paths to item ids on top of a BoxApiClient base, caching each resolved pair
 * in two parallel lists that start with "/" mapped to "d:0". Every public operation first resolves
 * its path through ResolveAsync, then passes the resolved id to a base-class call. ResolveAsync
 * fills in unknown paths by resolving the parent recursively and then scanning the parent's listed
 * items. Operations that create, rename or delete items then add or drop cache entries, so later
 * lookups skip the listing. IsSyncing is true only while SetPath resolves its path.
 */
namespace BlobStorage
{
    internal sealed class ChunkHandler : BoxApiClient
    {
		public bool IsSyncing;
		/// <summary>
		/// Parallel to paths: the id at index i belongs to the path at index i, so every add and
		/// remove touches both lists at the same index.
		/// </summary>
		private StringList itemIds = new StringList();
		private StringList paths = new StringList();
		public ChunkHandler(object eventSink, object syncObject) : base(eventSink, syncObject)
		{
			IsSyncing = false;
		}
		/// <summary>
		/// Reseeds the root so that lookups of "/", and of an empty path via LookupEntry, hit the
		/// cache without a remote call.
		/// </summary>
		private void ResetCache()
		{
			this.paths.Clear();
			itemIds.Clear();
			this.paths.AddText("/");
			itemIds.AddText("d:0");
		}
		/// <summary>
		/// Duplicate paths are ignored, so the first id cached for a path is kept until that entry
		/// is removed.
		/// </summary>
		private void AddEntry(string path, string id)
		{
			if (this.paths.IndexOf(path) < 0)
			{
				this.paths.AddText(path);
				itemIds.AddText(id);
			}
		}
		private void RemoveEntry(string path, bool withChildren)
		{
			if (withChildren)
			{
				TextBuffer3 current = new TextBuffer3();
				for (int index = 0; index < this.paths.GetCount(); index++)
				{
					current.Assign(this.paths.GetString(index));
					// Plain prefix match on the text. Example: with "/", "/a" and "/a/x" cached,
					// removing "/a" hits index 1, steps back, and then removes "/a/x", which has
					// shifted into index 1.
					if (current.StartsWith(path))
					{
						this.paths.RemoveAt(index);
						itemIds.RemoveAt(index);
						// Steps back because RemoveAt shifts the next entry into this index;
						// without this, that entry would be skipped.
						index--;
					}
				}
			}
			else
			{
				int position = this.paths.IndexOf(path);
				if (position > -1)
				{
					this.paths.RemoveAt(position);
					itemIds.RemoveAt(position);
				}
			}
		}
		/// <summary>
		/// Leaves result untouched when the path is not cached, so callers pass an empty buffer and
		/// test its length afterwards.
		/// </summary>
		private void LookupEntry(string path, TextBuffer3 result)
		{
			if (((Defaults) this).GetLength(path) == 0)
			{
				path = "/";
			}
			int position = this.paths.IndexOf(path);
			if (position > -1)
			{
				result.Assign(itemIds.GetString(position));
			}
		}
		private async System.Threading.Tasks.Task ResolveAsync(string path, TextBuffer3 result, bool reset)
		{
			// Reseeding when asked or when the cache is empty guarantees the root entry exists,
			// which stops the recursion below at "/".
			if (reset || this.paths.GetCount() == 0)
			{
				this.ResetCache();
			}
			this.LookupEntry(path, result);
			if (result.GetLength() == 0)
			{
				TextBuffer3 parent = new TextBuffer3();
				TextBuffer3 name = new TextBuffer3();
				TextBuffer3 candidate = new TextBuffer3();
				TransferEngine.SplitPathAndName(path, parent, name, false);
				// Climbs one level per call until a cached ancestor is hit; if the parent yields
				// no id, this call returns with result empty rather than throwing.
				await this.ResolveAsync(parent.GetText(), result, false);
				if (result.GetLength() > 0)
				{
					bool found = false;
					// Each pass lists the parent's items and caches every child it sees, siblings
					// included, so later lookups in the same folder hit the cache. Passes repeat
					// while ConnectAsync() gives a non-empty value and no match has been found.
					do
					{
						await this.RemoveCollaboratorAsync(result.GetText());
						for (int k = 0; k < this.GetItems().Count; k++)
						{
							ResourceItem item = (ResourceItem)this.GetItems()[k];
							candidate.Assign(parent.GetText());
							candidate.AppendChar('/');
							candidate.Append(item.GetName());
							this.AddEntry(candidate.GetText(), item.GetId());
							if (candidate.IsEqual(path))
							{
								result.Assign(item.GetId());
								found = true;
								break;
							}
						}
					}
					while (((Defaults) this).GetLength(this.ConnectAsync()) > 0 && found == false);
					if (!found)
					{
						// Clears the parent's id out of result so that a caller catching the error
						// sees an empty buffer.
						result.Clear();
						TextBuffer3 message = new TextBuffer3();
						message.Assign("File not found: ");

						message.Append(path);
						throw new MailException(604, message.GetText());
					}
				}
			}
		}
		public async System.Threading.Tasks.Task SetDebugName(string path)
		{
			TextBuffer3 result = new TextBuffer3();
			await this.ResolveAsync(path, result, false);
			if (result.GetLength() > 0)
			{
				await this.GetFolderAsync(result.GetText());
				// Only the exact path is dropped from the cache; cached descendants stay.
				this.RemoveEntry(path, false);
			}
		}
		public async System.Threading.Tasks.Task Refresh(string path)
		{
			TextBuffer3 result = new TextBuffer3();
			await this.ResolveAsync(path, result, false);
			if (result.GetLength() > 0)
			{
				await this.CreateFolderAsync(result.GetText());
			}
		}
		public async System.Threading.Tasks.Task<bool> Exists(string path)
		{
			TextBuffer3 result = new TextBuffer3();
			try
			{
				await this.ResolveAsync(path, result, false);
			}
			catch (MailException error)
			{
				// Swallows the error only when a last error exists and its status code is "404" or
				// "200". Because ResolveAsync cleared result before throwing, the method then
				// returns false; any other failure propagates.
				if (((Defaults) this).GetLength(this.GetLastError()) == 0 || (((Defaults) this).CompareText(this.GetStatusCode(this.GetLastError()), "404") != 0 && ((Defaults) this).CompareText(this.GetStatusCode(this.GetLastError()), "200") != 0))
				{
					throw error;
				}
			}
			return result.GetLength() > 0;
		}
		public async System.Threading.Tasks.Task SetPath(string path)
		{
			TextBuffer3 result = new TextBuffer3();
			try
			{
				this.IsSyncing = true;
				await this.ResolveAsync(path, result, false);
			}
			finally
			{
				// Runs even when resolution throws, so the flag never stays set.
				this.IsSyncing = false;
			}
			if (result.GetLength() > 0)
			{
				// Repeats the call on the resolved id while ConnectAsync() gives a non-empty
				// value; nothing is cached here.
				do
				{
					await this.RemoveCollaboratorAsync(result.GetText());
				}
				while (((Defaults) this).GetLength(this.ConnectAsync()) > 0);
			}
		}
		public async System.Threading.Tasks.Task Mount(string sourcePath, string targetName)
		{
			TextBuffer3 result = new TextBuffer3();
			await this.ResolveAsync(sourcePath, result, false);
			if (result.GetLength() > 0)
			{
				ResourceItem item = new ResourceItem();
				TextBuffer3 itemPath = new TextBuffer3();
				// Calls the base AppendPath explicitly because this class declares its own
				// AppendPath; the response text is then parsed into item.
				string response = await base.AppendPath(targetName, result.GetText());
				await this.HandleWebhookAsync(response, item);
				itemPath.Assign(sourcePath);
				itemPath.AppendChar('/');
				itemPath.Append(item.GetName());
				// The cache key uses the name parsed from the response, not targetName.
				this.AddEntry(itemPath.GetText(), item.GetId());
			}
		}
		public async System.Threading.Tasks.Task SetThreadCulture(string path)
		{
			TextBuffer3 result = new TextBuffer3();
			await this.ResolveAsync(path, result, false);
			if (result.GetLength() > 0)
			{
				await this.GetFolderAsync(result.GetText());
				// Drops the path and every cached path that starts with it.
				this.RemoveEntry(path, true);
			}
		}
		public async System.Threading.Tasks.Task Rename(string path, string newName)
		{
			TextBuffer3 result = new TextBuffer3();
			await this.ResolveAsync(path, result, false);
			if (result.GetLength() > 0)
			{
				ResourceItem item = new ResourceItem();
				TextBuffer3 parent = new TextBuffer3();
				TextBuffer3 name = new TextBuffer3();
				await this.HandleWebhookAsync(result.GetText(), item);
				item.SetName(newName);
				// GetItems is reduced to just the updated item before DeleteWebhookAsync is called
				// with its id.
				this.GetItems().Clear();
				this.GetItems().Add(item);
				await this.DeleteWebhookAsync(item.GetId());
				// Moves the cached id from the old path to the same parent joined with the new
				// name.
				this.RemoveEntry(path, false);
				TransferEngine.SplitPathAndName(path, parent, name, false);
				parent.AppendChar('/');
				parent.Append(item.GetName());
				this.AddEntry(parent.GetText(), item.GetId());
			}
		}
		public async System.Threading.Tasks.Task AppendPath(string parentPath, string name)
		{
			TextBuffer3 result = new TextBuffer3();
			await this.ResolveAsync(parentPath, result, false);
			if (result.GetLength() > 0)
			{
				TextBuffer3 itemPath = new TextBuffer3();
				string id = await this.CreateSubfolderAsync(name, result.GetText());
				itemPath.Assign(parentPath);
				itemPath.Append("/");
				itemPath.Append(name);
				// Caches the id returned by the create call, so an immediate lookup of the new
				// folder needs no listing.
				this.AddEntry(itemPath.GetText(), id);
			}
		}
		public async System.Threading.Tasks.Task SetThreadUiCulture(string path)
		{
			TextBuffer3 result = new TextBuffer3();
			await this.ResolveAsync(path, result, false);
			if (result.GetLength() > 0)
			{
				ResourceItem item = new ResourceItem();
				await this.HandleWebhookAsync(result.GetText(), item);

				// Same sequence as Rename with the fetched item unchanged, and the cache is left
				// as it was.
				this.GetItems().Clear();
				this.GetItems().Add(item);
				await this.DeleteWebhookAsync(result.GetText());
			}
		}
		public async System.Threading.Tasks.Task CopyTree(string sourcePath, string targetPath)
		{
			TextBuffer3 source = new TextBuffer3();
			TextBuffer3 target = new TextBuffer3();

			await this.ResolveAsync(sourcePath, source, false);
			if (source.GetLength() > 0)
			{
				TextBuffer3 parent = new TextBuffer3();
				TextBuffer3 name = new TextBuffer3();
				TransferEngine.SplitPathAndName(targetPath, parent, name, false);
				// Prefixes the parent with "/" before resolving it to the target folder id.
				parent.Format("/%s", new object[] { parent.GetText() });
				await this.ResolveAsync(parent.GetText(), target, false);

				// Passes the source id, the target parent id and the last name segment; target
				// stays empty if no ancestor of the target resolves.
				await this.SendTextAsync(source.GetText(), target.GetText(), name.GetText());
			}
		}
    }
}
