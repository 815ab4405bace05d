/*
 * Builds and sends Dropbox API requests for deleting, downloading, inspecting and listing remote
 * resources. Each operation normalizes the caller's path into a TextBuffer3 through
 * NormalizeResourcePath. Most operations then write a JSON argument object with the shared
 * Builder, from ConfigureBuilder through EndObjectAsync, and pass its text to a send or download
 * call. Download first fetches metadata, and that metadata decides between the folder ZIP, export,
 * plain download, thumbnail and preview endpoints. The listing methods differ only in the first
 * number they pass to ListResourcesAsync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using nsoftware.CloudStorage;

namespace BlobStorage {
	internal partial class DropboxClient: ElementAccessor, ISharedLinkEvents, IBaseTransferEvents, ISslEvents {

		// Deletes the specified resource.
		internal async Task DeleteResourceAsync(string resourcePath) {
			var path = new TextBuffer3();

			// The normalized path is written into path, which is then read back with GetValue for
			// the request body.
			base.NormalizeResourcePath("Resource", resourcePath, true, true, true, false, false, path);

			((ElementAccessor)this).ConfigureBuilder();
			// ConfigureBuilder must run first so that the JSON object starts from a fresh Builder
			// state, and the body text is read only after EndObjectAsync closes it.
			await this.Builder.BeginObjectAsync();

			await base.SendHeadersAsync("path", path.GetValue());
			await base.AddPairAsync("parent_rev", ParentRevision.GetValue(), 2);
			await Builder.EndObjectAsync();
			// PermanentDelete chooses between the permanently_delete and delete_v2 endpoints, and
			// both receive the same JSON body.
			await base.SendHeaderAsync(PermanentDelete ? "https://api.dropboxapi.com/2/files/permanently_delete" : "https://api.dropboxapi.com/2/files/delete_v2", 2, Builder.GetText());
		}

		// Downloads the specified resource.
		internal async Task DownloadResourceAsync(string resourcePath) {
			var path = new TextBuffer3();

			base.NormalizeResourcePath("Resource", resourcePath, true, true, true, true, false, path);

			var metadata = new FileMetadata();
			// Metadata is fetched before the argument object is built because the folder and
			// export decisions below depend on it.
			await base.FetchMetadataAsync(path.GetValue(), metadata);

			// A revision count of exactly 1 is treated as a folder, and downloading one is refused
			// unless AllowDownloadFolders is set.
			var isFolder = metadata.GetRevisionCount() == 1;
			if (isFolder && !AllowDownloadFolders) throw new MailException(607, "The AllowDownloadFolders configuration setting must be enabled before attempting to download a folder resource.");
			var isExport = !isFolder && ((Defaults)this).GetExportKind(metadata.GetPath()) > 0;

			((ElementAccessor)this).ConfigureBuilder();
			await this.Builder.BeginObjectAsync();

			await base.SendHeadersAsync("path", path.GetValue());

			// The format, mode and size fields are added only for non-folder downloads when
			// DownloadType is 1, which selects the get_thumbnail endpoint below.
			if (!isFolder && this.DownloadType == 1) {
				base.WriteFormatName(this.ThumbnailFormat, path);
				await base.SendHeadersAsync("format", path.GetValue());
				base.WriteModeName(this.ThumbnailMode, path);
				await base.SendHeadersAsync("mode", path.GetValue());
				base.WriteSizeName(this.ThumbnailSize, path);
				await base.SendHeadersAsync("size", path.GetValue());
			}

			await Builder.EndObjectAsync();
			// The JSON argument travels in the "arg" extra header rather than in a request body.
			base.SetExtraHeader("arg", this.Builder.GetText());

			if (isFolder) await base.DownloadAsync("https://content.dropboxapi.com/2/files/download_zip", false);
			else {
				// For an export with a non-empty local target and no DecryptionSource, "." plus
				// the remote path is appended to the local target unless that target already
				// contains it, and OnPrepared is then raised with the adjusted value.
				if (isExport && this.LocalFileState.GetLength() > 0 && this.DecryptionSource == null) {
					var remoteDir = new TextBuffer3();
					var localDir = new TextBuffer3();

					remoteDir.Append(".");
					remoteDir.AppendSegment(metadata.GetPath());
					remoteDir.EnsureTrailingSlash();

					localDir.Append(this.LocalFileState.GetText());
					localDir.EnsureTrailingSlash(); //trick to ensure trailing / exists

					if (!localDir.Contains(remoteDir.GetValue())) {
						this.LocalFileState.Append(".");
						this.LocalFileState.Append(metadata.GetPath());
						this.OnPrepared(this.LocalFileState);
					}
				}
				var downloadType = this.DownloadType;
				switch (downloadType) {
					// The second argument is true only for a plain download and false for an
					// export.
					case 0: await base.DownloadAsync(isExport ? "https://content.dropboxapi.com/2/files/export" : "https://content.dropboxapi.com/2/files/download", !isExport); break;
					case 1: await base.DownloadAsync("https://content.dropboxapi.com/2/files/get_thumbnail", false); break;
					case 2: await base.DownloadAsync("https://content.dropboxapi.com/2/files/get_preview", false); break;
				}
			}
		}

		// Retrieves the profile information for the currently logged-in user.
		internal override async Task LoadAccountInfoAsync() {
			try {
				// The finally block turns DebugLogging off again even if either request or parse
				// throws.
				this.DebugLogging = true;
				((TransferEngine)this).ResetBuffers();
				this.AccountInfo.Clear();
				this.JsonResponse = true;

				await this.SendHeaderAsync("https://api.dropboxapi.com/2/users/get_current_account", 2, "");
				await this.ParseAccountAsync(this.AccountInfo);

				// JsonResponse is set again before the second request, and both responses fill the
				// same AccountInfo that was cleared above.
				this.JsonResponse = true;

				await this.SendHeaderAsync("https://api.dropboxapi.com/2/users/get_space_usage", 2, "");
				await this.ParseSpaceUsageAsync(this.AccountInfo);
			} finally {
				this.DebugLogging = false;
			}
		}

		// Retrieves the latest cursor of the given folder.
		internal async Task GetLatestCursorAsync(string folderPath) {
			var path = new TextBuffer3();

			this.NormalizeResourcePath("FolderResource", folderPath, true, true, true, false, true, path);

			var url = new TextBuffer3();
			url.Append("https://api.dropboxapi.com/2/files/list_folder");
			url.AppendSegment("/get_latest_cursor");

			((ElementAccessor)this).ConfigureBuilder();
			await this.Builder.BeginObjectAsync();

			await this.SendHeadersAsync("path", path.GetValue());
			await this.AddBoolAsync("recursive", this.Recursive);
			await this.AddBoolAsync("include_deleted", this.IncludeDeleted);
			await this.AddBoolAsync("include_mounted_folders", this.IncludeMountedFolders);
			// The limit field is sent only when Limit is positive, so a value of 0 leaves it out.
			if (this.Limit > 0) await this.AddIntAsync("limit", this.Limit);

			await Builder.EndObjectAsync();
			await this.SendHeaderAsync(url.GetValue(), 2, Builder.GetText());

			// If the response has no /json/cursor value, the cursor is set to an empty string.
			var hasCursor = await ((ElementAccessor)this).ExtractHeader("/json/cursor");
			SetCursor(hasCursor ? ((ElementAccessor)this).FinishAsync() : "");
		}

		// Retrieves the metadata of the specified resource.
		internal async Task GetResourceInfoAsync(string resourcePath) {
			var path = new TextBuffer3();
			this.NormalizeResourcePath("Resource", resourcePath, true, true, true, true, false, path);

			var metadata = new FileMetadata();
			await this.GetMetadataAsync(path.GetValue(), metadata);

			// Resources is cleared first, so it ends up holding exactly this one entry.
			Resources.Clear();
			Resources.Add(metadata);

			this.FireResourceList(metadata.GetMimeType(), metadata.GetOwner(), metadata.GetEtag(), metadata.GetRevisionCount(), metadata.GetThumbnail(), metadata.GetSize(), metadata.GetStatusCode(), metadata.GetRevisionTag(), metadata.GetHash(), metadata.IsActive());
		}

		internal async Task ListFolderAsync(string folderPath) {
			var path = new TextBuffer3();
			this.NormalizeResourcePath("FolderResource", folderPath, true, true, true, false, true, path);
			// The folder and tree listings use the same path rules and differ only in passing 0 or
			// 1 to ListResourcesAsync.
			await this.ListResourcesAsync(0, path.GetValue(), "");
		}

		internal async Task ListFolderTreeAsync(string folderPath) {
			var path = new TextBuffer3();
			this.NormalizeResourcePath("FolderResource", folderPath, true, true, true, false, true, path);
			await this.ListResourcesAsync(1, path.GetValue(), "");
		}

		internal async Task LoadFileAsync(string filePath) {
			var path = new TextBuffer3();
			this.NormalizeResourcePath("FileResource", filePath, true, true, true, false, false, path);
			// The file lookup uses the FileResource rules and passes 2 to ListResourcesAsync.
			await this.ListResourcesAsync(2, path.GetValue(), "");
		}
	}
}
