/*
 * Builds Dropbox API v2 requests for a storage client: paging through shared links, copying,
 * creating folders, revoking shared links, restoring a revision, sending custom requests,
 * long-polling for changes and uploading. Most methods first prepare paths with
 * PrepareResourcePath. They then call ConfigureBuilder before writing a JSON object through the
 * shared Builder, send it, and read response values by JSON path. Paging and polling depend on
 * state kept on the client, namely SharedLinksMarker and NextChangeMarker, along with the
 * NoRequestBody and timeout settings.
 */
namespace BlobStorage {
#nullable disable warnings
	internal partial class DropboxClient {
		private async System.Threading.Tasks.Task ListSharedLinksAsync(string path) {
			TextBuffer3 resource = new TextBuffer3();
			this.PrepareResourcePath("Resource", path, true, true, true, false, true, resource);
			this.ConfigureBuilder();
			// A stored cursor takes precedence over the path, so a continued listing ignores the
			// path argument.
			if (this.SharedLinksMarker.GetLength() > 0) {
				await this.Builder.StartObjectAsync();
				await this.SendHeadersAsync("cursor", this.SharedLinksMarker.GetText());
				await this.Builder.EndObjectAsync();
			} else if (resource.GetLength() > 0) {
				await this.Builder.StartObjectAsync();
				await this.SendHeadersAsync("path", resource.GetText());
				await this.Builder.EndObjectAsync();
			} else {
				// With neither a cursor nor a path, the request is sent without a body.
				this.NoRequestBody = true;
			}
			await this.SendHeaderAsync("https://api.dropboxapi.com/2/sharing/list_shared_links", 2, this.Builder.GetContentType());
			// Earlier results are kept only when AccumulatePages is on and this call continues
			// from a cursor; a fresh listing always starts empty.
			if (!this.AccumulatePages || this.SharedLinksMarker.GetLength() == 0) {
				this.SharedLinks.Clear();
			}
			await this.ParseSharedLinksAsync();
			bool q = await this.ExtractHeader("/json/has_more");
			// A next page is signalled only when has_more is read and GetLocalFileName also
			// returns true.
			bool t2 = q && this.GetLocalFileName();
			if (t2) {
				bool q2 = await this.ExtractHeader("/json/cursor");
				t2 = q2;
			}
			// The marker is emptied when there are no more pages or no cursor was read, so an
			// empty SharedLinksMarker marks the last page.
			this.SetSharedLinksMarker(t2 ? this.FinishAsync() : "");
		}
		private async System.Threading.Tasks.Task CopyAsync(string fromResourcePath, string toResourcePath) {
			TextBuffer3 fromPath = new TextBuffer3();
			TextBuffer3 toPath = new TextBuffer3();
			this.PrepareResourcePath("FromResource", fromResourcePath, true, false, true, false, false, fromPath);
			// The destination's fifth flag follows AutoRename, while the source always passes true
			// there.
			this.PrepareResourcePath("ToResourcePath", toResourcePath, true, true, this.AutoRename, false, false, toPath);
			await this.CopyResourceInternalAsync(fromPath.GetText(), toPath.GetText(), false);
		}
		private async System.Threading.Tasks.Task CreateFolderAsync(string resourcePath, string scope) {
			TextBuffer3 folder = new TextBuffer3();
			this.PrepareResourcePath("FolderResource", resourcePath, true, true, true, false, true, folder);
			await this.RunResourceActionAsync(3, folder.GetText(), scope);
		}
		private async System.Threading.Tasks.Task RevokeSharedLinkAsync(string url) {
			// An empty url is rejected before the builder is touched.
			this.RequireNonEmpty(url, "Invalid value provided for SharedLink.");
			this.ConfigureBuilder();
			await this.Builder.StartObjectAsync();
			await this.SendHeadersAsync("url", url);
			await this.Builder.EndObjectAsync();
			await this.SendStringAsync("https://api.dropboxapi.com/2/sharing/revoke_shared_link", 2, this.Builder.GetContentType(), false);
		}
		private async System.Threading.Tasks.Task<string> RestoreAsync(string revision, string resourcePath) {
			TextBuffer3 revisionText = new TextBuffer3();
			TextBuffer3 pathText = new TextBuffer3();
			this.PrepareResourcePath("Revision", revision, false, false, false, true, false, revisionText);
			this.PrepareResourcePath("ToResourcePath", resourcePath, true, false, false, false, false, pathText);
			revisionText.SetValue(4);
			this.ConfigureBuilder();
			await this.Builder.StartObjectAsync();
			await this.SendHeadersAsync("rev", revisionText.GetText());
			await this.SendHeadersAsync("path", pathText.GetText());
			await this.Builder.EndObjectAsync();
			await this.SendHeaderAsync("https://api.dropboxapi.com/2/files/restore", 2, this.Builder.GetContentType());
			// The returned string is the value found at /json/id in the restore response.
			this.SetPath("/json/id");

			string str = this.FinishAsync();
			return str;
		}
		private async System.Threading.Tasks.Task SendCustomRequestAsync(string httpMethod, string requestPath, string body) {
			int method = this.ParseHttpAction(httpMethod, 2);
			// Only action codes 1 and 2 are accepted, matching the GET or POST rule in the
			// message.
			if (method != 1 && method != 2) {
				throw new MailException(202, "HttpMethod must be GET or POST.");
			}
			if (this.GetLengthOf(requestPath) == 0) {
				throw new MailException(202, "RequestPath must not be empty.");
			}
			TextBuffer3 url = new TextBuffer3();
			url.SetText("https://api.dropboxapi.com/2");
			if (requestPath[0] != '/') {
				url.Append('/');
			}
			url.Append(requestPath);
			if (this.GetLengthOf(body) == 0) {
				this.NoRequestBody = true;
			}
			this.StartTransfer(false, -1L, false);
			await this.SendStringAsync(url.GetText(), method, body, false);
			await this.SendFragmentsAsync(this.RequestStream, false);
			// The response is read and passed to HandleSuccess only when data is still pending
			// after the fragments are sent.
			if (this.HasPendingData()) {
				TextBuffer3 response = new TextBuffer3();
				this.ReadResponseBody(response);
				await this.HandleSuccess(response);
			}
		}
		private async System.Threading.Tasks.Task<bool> ListenAsync(int timeout) {
			bool T;
			if (timeout < 30 || timeout > 480) {
				throw new MailException(202, "Timeout must be a value in the range 30-480 (inclusive).");
			}
			if (this.NextChangeMarker.GetLength() == 0) {
				throw new MailException(202, "NextChangeMarker must be populated before calling this method.");
			}
			this.ConfigureBuilder();
			await this.Builder.StartObjectAsync();
			await this.SendHeadersAsync("cursor", this.NextChangeMarker.GetText());
			await this.AddIntAsync("timeout", timeout);
			await this.Builder.EndObjectAsync();
			T = false;
			// The old timeout is saved, and the request runs with 90 seconds more than the poll
			// timeout, so 30 becomes 120. The finally block restores it even when sending fails.
			int r = this.GetTimeout();
			try {
				this.SetTimeout(timeout + 90);
				this.LongPollRequest = true;
				await this.SendHeaderAsync("https://notify.dropboxapi.com/2/files/list_folder/longpoll", 2, this.Builder.GetContentType());
				bool q = await this.ExtractHeader("/json/changes");
				T = (q && this.GetLocalFileName());
			} finally {
				this.SetTimeout(r);
			}

			return T;
		}
		private async System.Threading.Tasks.Task<string> UploadAsync(string resourcePath) {
			TextBuffer3 mode = new TextBuffer3();
			// UpdateRevision wins. Overwrite applies only when AutoRename is off, so AutoRename
			// together with Overwrite still gives "add".
			if (this.UpdateRevision.GetLength() > 0) {
				mode.SetText("update");
			} else if (!this.AutoRename && this.Overwrite) {
				mode.SetText("overwrite");
			} else {
				mode.SetText("add");
			}
			TextBuffer3 resource = new TextBuffer3();
			// The fifth flag is true for "update" and "overwrite" and false for "add".
			this.PrepareResourcePath("NewFileResource", resourcePath, true, true, !mode.TextEquals("add"), false, false, resource);
			await this.UploadWithModeAsync(resource.GetText(), mode.GetText());
			this.SetPath("/json/id");

			string str = this.FinishAsync();
			return str;
		}
	}
}
