/*
 * Sends Google Drive v3 REST requests for shared drives, files, folders and the trash. Each
 * operation checks its arguments, sets any extra headers, and may write a JSON body through
 * Builder between open and close braces. It then calls SendHeaderAsync with a path, a numeric code
 * (2 for calls with a JSON body, 6 for calls with an empty body) and the body. Methods that return
 * an Id set the path "/json/id" after sending and hand back FinishAsync's result. Optional values
 * come from shared state: downloadBuffer, importBuffer, exportBuffer, permissionEntries and
 * LocalFileState.
 */
using System;

namespace BlobStorage
{
    internal partial class DriveFileService : ElementAccessor, IResourceListEvents, IBaseTransferEvents, ISslEvents
    {
        #region Public methods

        /// <summary>
        /// Creates a shared drive.
        /// </summary>
        /// 
        /// <remarks>
        /// Creates a shared drive and returns its Id.
        /// </remarks>
        public async System.Threading.Tasks.Task<string> CreateSharedDrive(string name, string requestId) {
            RequireNonEmpty(name, "Must specify a name when calling this method.");
            RequireNonEmpty(requestId, "Must specify a non-empty request Id when calling this method.");
            // The request Id is required and goes through SetExtraHeader before the builder is
            // configured and the body is written.
            SetExtraHeader("requestId", requestId);
            ConfigureBuilder();

            await Builder.WriteOpenBraceAsync();

            await SendHeadersAsync("kind", "drive#drive");
            await SendHeadersAsync("name", name);

            await Builder.WriteCloseBraceAsync();
            // The body holds only kind and name, and the request is sent to the shared-drive
            // collection path rather than the files path.
            await SendHeaderAsync("/drive/v3/drives", 2, Builder.GetOutput());

            ((ElementAccessor)this).SetPath("/json/id");
            // The "/json/id" path is set after the response arrives, so FinishAsync reads the new
            // drive's id from that response.
            return ((ElementAccessor)this).FinishAsync();
        }

        /// <summary>
        /// Deletes a shared drive permanently.
        /// </summary>
        /// 
        /// <remarks>
        /// Deletes a shared drive permanently.
        /// </remarks>
        public async System.Threading.Tasks.Task DeleteSharedDrive(string sharedDriveId) {
            ValidateNonEmpty(sharedDriveId, "Must specify a shared drive Id when calling this method.", true);

            TextBuffer3 sb = new TextBuffer3();
            sb.m("/drive/v3/drives");
            sb.W('/');
            sb.TF(sharedDriveId);

            // The drive Id is added to the path through TF, and the request carries no body.
            await SendHeaderAsync(sb.T(), 6, "");
        }

        /// <summary>
        /// Deletes a resource or one of its revisions.
        /// </summary>
        /// 
        /// <remarks>
        /// Deletes a resource, or the selected revision of it when a revision Id is set.
        /// </remarks>
        public async System.Threading.Tasks.Task DeleteResource(string resourceId) {
            ValidateNonEmpty(resourceId, "Must specify a resource Id when calling this method.", true);

            TextBuffer3 sb = new TextBuffer3();
            sb.m("/drive/v3/files");
            sb.W('/');
            sb.TF(resourceId);
            // supportsAllDrives is set on every delete, so items in shared drives can be addressed
            // as well.
            SetExtraHeader("supportsAllDrives", "true");
            // downloadBuffer acts as the revision selector. If it holds text, for example a
            // revision Id of "5", the path becomes /drive/v3/files/{id}/revisions/5. If it is
            // empty, the whole resource is deleted.
            if (downloadBuffer.H() > 0) {
                sb.a("/revisions/");
                sb.TF(downloadBuffer.T());
            }

            await SendHeaderAsync(sb.T(), 6, "");
        }

        /// <summary>
        /// Downloads a file.
        /// </summary>
        /// 
        /// <remarks>
        /// Downloads a file to the given local path, or to a stream when no path is available.
        /// </remarks>
        public async System.Threading.Tasks.Task DownloadResource(string resourceId, string destination) {
            ValidateNonEmpty(resourceId, "Must specify a resource Id when calling this method.", true);

            ShareInfo ko = new ShareInfo();
            // Only mimeType and size are fetched here; they decide whether the resource is a
            // folder and how a stream download is sized.
            await ApplyPermissionAsync(resourceId, "mimeType,size", ko);
            // A priority of 1 marks a folder. Folders are rejected with error 607 before anything
            // is written.
            if (ko.GetPriority() == 1)
                throw new MailException(607, "The specified resource is a folder and cannot be downloaded.");

            TextBuffer3 sb = new TextBuffer3();
            TextBuffer3 lk = new TextBuffer3();
            sb.m(destination);
            // When no destination is given, the metadata's keyword is tried as the target, and pa
            // then works on both sb and lk.
            if (sb.H() == 0) {
                sb.m(ko.GetKeyword());
                pa(sb, lk);
            }

            if (sb.H() > 0) {
                // This runs only when LocalFileState and lk both hold text. Their normalized
                // copies are compared, and lk is appended and OnPrepared raised only if the Ta
                // check fails.
                if (LocalFileState.GetLength() > 0 && lk.H() > 0) {
                    TextBuffer3 U = new TextBuffer3();
                    TextBuffer3 I = new TextBuffer3();

                    U.m(LocalFileState.GetText());
                    I.Ts(lk);

                    U.m();
                    I.m();

                    if (!U.Ta(I.T())) {
                        LocalFileState.Append(lk.T());
                        OnPrepared(LocalFileState);
                    }
                    U = null;
                    I = null;
                }
                await ExportFileAsync(resourceId, sb.T());
            }
            else {
                // If no local path could be found at all, the content is written as chunks sized
                // by the metadata quota.
                await WriteChunkAsync(resourceId, ko.GetQuota());
            }
        }

        /// <summary>
        /// Creates a copy of a file.
        /// </summary>
        /// 
        /// <remarks>
        /// Creates a copy of a file with a new name and returns the Id of the copy.
        /// </remarks>
        public async System.Threading.Tasks.Task<string> CopyResource(string resourceId, string newName, string parents) {
            ValidateNonEmpty(resourceId, "Must specify a resource Id when calling this method.", true);
            RequireNonEmpty(newName, "Must specify a new name when calling this method.");
            TextBuffer3 sb = new TextBuffer3();
            StringList ja = new StringList();
            sb.m("/drive/v3/files");
            sb.W('/');
            sb.TF(resourceId);
            sb.a("/copy");
            // parents is a comma-separated list. For example, "a,b" becomes two entries that are
            // written as the "parents" array.
            SplitInto(parents, ",", ja);
            SetExtraHeader("supportsAllDrives", "true");
            ConfigureBuilder();

            await Builder.WriteOpenBraceAsync();

            await SendHeadersAsync("name", newName);

            await AppendSegmentsAsync("parents", ja, 2);

            // modifiedTime on the copy is taken from importBuffer.
            await AddPairAsync("modifiedTime", importBuffer.T(), 2);

            await Builder.WriteCloseBraceAsync();
            await SendHeaderAsync(sb.T(), 2, Builder.GetOutput());

            ((ElementAccessor)this).SetPath("/json/id");
            return ((ElementAccessor)this).FinishAsync();
        }

        /// <summary>
        /// Creates a folder.
        /// </summary>
        /// 
        /// <remarks>
        /// Creates a folder and returns its Id.
        /// </remarks>
        public async System.Threading.Tasks.Task<string> CreateFolder(string name, string parents) {
            RequireNonEmpty(name, "Must specify a name when calling this method.");
            StringList ja = new StringList();
            SplitInto(parents, ",", ja);
            SetExtraHeader("supportsAllDrives", "true");
            ConfigureBuilder();

            await Builder.WriteOpenBraceAsync();

            await SendHeadersAsync("kind", "drive#file");
            await SendHeadersAsync("name", name);
            await SendHeadersAsync("mimeType", "application/vnd.google-apps.folder");

            await AppendSegmentsAsync("parents", ja, 2);

            // createdTime and modifiedTime are first taken from exportBuffer and importBuffer.
            await AddPairAsync("createdTime", exportBuffer.T(), 2);
            await AddPairAsync("modifiedTime", importBuffer.T(), 2);

            // Only the first permission entry is used, and only when the service is initialized.
            if (initialized && permissionEntries.Count > 0) {
                ShareInfo rs;
                rs = (ShareInfo)permissionEntries[0];
                // If exportBuffer or importBuffer already supplied a time at the earlier lines,
                // the entry's value is replaced by an empty string for that key.
                await AddPairAsync("createdTime", exportBuffer.H() > 0 ? "" : rs.GetDescription(), 2);
                await AddPairAsync("description", rs.GetNote(), 2);
                await AddPairAsync("modifiedTime", importBuffer.H() > 0 ? "" : rs.GetTitleText(), 2);
                // starred is sent as "true" only for a locked entry, and otherwise as an empty
                // value, using code 4 rather than 2.
                await AddPairAsync("starred", rs.IsLocked() ? "true" : "", 4);
                rs = null;
            }

            await Builder.WriteCloseBraceAsync();

            await SendHeaderAsync("/drive/v3/files", 2, Builder.GetOutput());

            ((ElementAccessor)this).SetPath("/json/id");
            return ((ElementAccessor)this).FinishAsync();
        }

        /// <summary>
        /// Empties the trash.
        /// </summary>
        /// 
        /// <remarks>
        /// Deletes all files in the trash.
        /// </remarks>
        public async System.Threading.Tasks.Task EmptyTrash() {
            TextBuffer3 sb = new TextBuffer3();
            sb.m("/drive/v3/files");
            sb.a("/trash");

            // The request goes to /drive/v3/files/trash with no body, and no Id is returned.
            await SendHeaderAsync(sb.T(), 6, "");
        }

        #endregion

        /// <summary>
        /// Forces a new OAuth authorization. The access token is read only after AuthorizeAsync
        /// completes, so later requests use the refreshed token.
        /// </summary>
        internal async System.Threading.Tasks.Task RefreshAuthorization() {
            await oauthClient.AuthorizeAsync(true);
            SetAccessToken(oauthClient.GetAccessToken());
        }
    }
}
