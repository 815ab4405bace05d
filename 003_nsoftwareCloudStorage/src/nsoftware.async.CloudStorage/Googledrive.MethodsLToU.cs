/*
 * Wraps each Googledrive operation in the same async sequence. A token-free overload passes
 * CancellationToken.None to the full overload. The full overload runs RTKCheck, then awaits that
 * method's own guard field unless the component is disposed. It gives the caller's token to obj.I
 * and awaits the matching call on obj. Any BlobStorage.MailException goes through
 * CheckCancelException and is then rethrown as a CloudStorageGoogledriveException. The finally
 * block always calls obj.I with CancellationToken.None, then releases the guard when not disposed.
 * Only UploadFile returns a value: the string from obj.CopyFileAsync.
 */
using System;
using System.ComponentModel;
using BlobStorage;
using nsoftware.CloudStorage;

namespace nsoftware.async.CloudStorage {
	/// <summary>
	///   The Googledrive type.
	/// </summary>
	public partial class Googledrive : System.ComponentModel.Component, BlobStorage.IResourceListEvents, BlobStorage.ISslEvents, BlobStorage.IBaseTransferEvents {

        /// <summary>
        /// Because it is static, one lock object is shared by every Googledrive instance in the
        /// process, and readonly keeps the reference fixed for any code that locks on it.
        /// </summary>
        private static readonly object licenseManagerLock = new object();
        /// <summary>
        /// Static and initially null, so any value stored here is seen by all instances of the
        /// component rather than by one.
        /// </summary>
        private static object httpCtx = null;

        /// <summary>
        /// The fileId is passed to obj.ListRevisions unchanged, with no null or empty check at this
        /// layer; cancellation, locking and error wrapping follow the shared sequence.
        /// </summary>
        public async System.Threading.Tasks.Task ListRevisions(string fileId, System.Threading.CancellationToken cancellationToken) {
            // RTKCheck runs before the guard is awaited, so if it throws, no guard is held and
            // obj.I is never called.
            RTKCheck();
            // When disposed is true, the guard is not awaited at all, and the matching test in
            // finally then skips Release. The wait also sits outside the try, so if WaitAsync
            // throws, the finally block never runs and no Release is issued for a wait that did
            // not complete.
            if (!disposed)
                await ListRevisionsGuard.WaitAsync(cancellationToken);
            try {
                // obj.I receives the caller's token immediately before the request, and
                // CancellationToken.None in finally, so every request is bracketed by these two
                // calls.
                obj.I(cancellationToken);
                await obj.ListRevisions(fileId);
            } catch (BlobStorage.MailException ex) {
                // CheckCancelException sees the raw MailException first. If it returns normally,
                // the exception is rethrown wrapped in CloudStorageGoogledriveException.
                // Exceptions of any other type are not caught here and propagate unwrapped, after
                // finally has run.
                CheckCancelException(ex);
                throw new CloudStorageGoogledriveException(ex);
            } finally {
                // Runs on success, on the wrapped rethrow and on uncaught exceptions alike, so
                // obj.I is handed CancellationToken.None before the guard is released.
                obj.I(System.Threading.CancellationToken.None);
                if (!disposed)
                    ListRevisionsGuard.Release();
            }
        }

        /// <summary>
        ///   Shortcut version of <see cref="M:nsoftware.async.CloudStorage.Googledrive.ListSharedDrives(CancellationToken)" /> without cancellationToken.
        /// </summary>
        public System.Threading.Tasks.Task ListSharedDrives() {
            // Passing CancellationToken.None means neither the guard wait nor the request can be
            // cancelled through this overload.
            return ListSharedDrives(System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Gets the set of shared drives accessible by the user.
        /// </summary>
        public async System.Threading.Tasks.Task ListSharedDrives(System.Threading.CancellationToken cancellationToken) {
            // The check comes first, then ListSharedDrivesGuard is awaited. Only concurrent
            // ListSharedDrives calls wait on this particular field.
            RTKCheck();
            if (!disposed)
                await ListSharedDrivesGuard.WaitAsync(cancellationToken);
            try {
                obj.I(cancellationToken);
                // No arguments are passed and nothing is returned to the caller; the method's Task
                // completes when obj.ListSharedDrives completes.
                await obj.ListSharedDrives();
            } catch (BlobStorage.MailException ex) {
                CheckCancelException(ex);
                throw new CloudStorageGoogledriveException(ex);
            } finally {
                obj.I(System.Threading.CancellationToken.None);
                // The disposed test mirrors the one before the wait, so Release is only attempted
                // on the path that awaited the guard (assuming disposed did not change in
                // between).
                if (!disposed)
                    ListSharedDrivesGuard.Release();
            }
        }

        /// <summary>
        ///   Shortcut version of <see cref="M:nsoftware.async.CloudStorage.Googledrive.MoveResource(string,string,CancellationToken)" /> without cancellationToken.
        /// </summary>
        public System.Threading.Tasks.Task MoveResource(string resourceId, string newParentIds) {
            // Both ids go through unchanged to the cancellable overload, which does all of the
            // work.
            return MoveResource(resourceId, newParentIds, System.Threading.CancellationToken.None);
        }

        /// <summary>
        ///   Moves the specified resource to the specified folder(s).
        /// </summary>
        public async System.Threading.Tasks.Task MoveResource(string resourceId, string newParentIds, System.Threading.CancellationToken cancellationToken) {
            // MoveResource uses its own MoveResourceGuard, so it waits only for other MoveResource
            // calls on that field.
            RTKCheck();
            if (!disposed)
                await MoveResourceGuard.WaitAsync(cancellationToken);
            try {
                obj.I(cancellationToken);
                // newParentIds is a single string. This wrapper neither splits nor validates it
                // and hands it to obj.MoveResource as given, together with resourceId.
                await obj.MoveResource(resourceId, newParentIds);
            } catch (BlobStorage.MailException ex) {
                CheckCancelException(ex);
                throw new CloudStorageGoogledriveException(ex);
            } finally {
                obj.I(System.Threading.CancellationToken.None);
                if (!disposed)
                    MoveResourceGuard.Release();
            }
        }

        /// <summary>
        ///   Shortcut version of <see cref="M:nsoftware.async.CloudStorage.Googledrive.RemoveParents(string,string,CancellationToken)" /> without cancellationToken.
        /// </summary>
        public System.Threading.Tasks.Task RemoveParents(string resourceId, string parentIds) {
            // Delegates with CancellationToken.None; any exception from the full overload surfaces
            // through the returned Task.
            return RemoveParents(resourceId, parentIds, System.Threading.CancellationToken.None);
        }

        /// <summary>
        ///   Removes the parent(s) from the specified resource's hierarchy, without deleting the resource, without moving the resource to the trash, or changing the sharing settings.
        /// </summary>
        public async System.Threading.Tasks.Task RemoveParents(string resourceId, string parentIds, System.Threading.CancellationToken cancellationToken) {
            // The same sequence applies: RTKCheck, then RemoveParentsGuard, then the request.
            RTKCheck();
            if (!disposed)
                await RemoveParentsGuard.WaitAsync(cancellationToken);
            try {
                obj.I(cancellationToken);
                // parentIds, like newParentIds in MoveResource, is forwarded as one unchecked
                // string alongside resourceId.
                await obj.RemoveParents(resourceId, parentIds);
            } catch (BlobStorage.MailException ex) {
                CheckCancelException(ex);
                throw new CloudStorageGoogledriveException(ex);
            } finally {
                obj.I(System.Threading.CancellationToken.None);
                if (!disposed)
                    RemoveParentsGuard.Release();
            }
        }

        /// <summary>
        ///   Shortcut version of <see cref="M:nsoftware.async.CloudStorage.Googledrive.RemoveSharedDriveMember(string,string,CancellationToken)" /> without cancellationToken.
        /// </summary>
        public System.Threading.Tasks.Task RemoveSharedDriveMember(string sharedDriveId, string permissionId) {
            // Delegates with CancellationToken.None, so the member removal can only end by
            // completing or failing.
            return RemoveSharedDriveMember(sharedDriveId, permissionId, System.Threading.CancellationToken.None);
        }

        /// <summary>
        ///   Removes a shared drive member.
        /// </summary>
        public async System.Threading.Tasks.Task RemoveSharedDriveMember(string sharedDriveId, string permissionId, System.Threading.CancellationToken cancellationToken) {
            RTKCheck();
            if (!disposed)
                await RemoveSharedDriveMemberGuard.WaitAsync(cancellationToken);
            try {
                obj.I(cancellationToken);
                // Both sharedDriveId and permissionId are forwarded untouched; any check on them
                // happens inside obj.RemoveSharedDriveMember, not here.
                await obj.RemoveSharedDriveMember(sharedDriveId, permissionId);
            } catch (BlobStorage.MailException ex) {
                CheckCancelException(ex);
                throw new CloudStorageGoogledriveException(ex);
            } finally {
                obj.I(System.Threading.CancellationToken.None);
                if (!disposed)
                    RemoveSharedDriveMemberGuard.Release();
            }
        }

        /// <summary>
        ///   Shortcut version of <see cref="M:nsoftware.async.CloudStorage.Googledrive.Reset(CancellationToken)" /> without cancellationToken.
        /// </summary>
        public System.Threading.Tasks.Task Reset() {
            // Delegates with CancellationToken.None, so Reset awaits its guard without any
            // cancellation.
            return Reset(System.Threading.CancellationToken.None);
        }

        /// <summary>
        ///   Resets the class.
        /// </summary>
        public async System.Threading.Tasks.Task Reset(System.Threading.CancellationToken cancellationToken) {
            // Reset goes through RTKCheck and its own guard exactly like the request methods.
            RTKCheck();
            if (!disposed)
                await ResetGuard.WaitAsync(cancellationToken);
            try {
                obj.I(cancellationToken);
                // The work is delegated to obj.RunSessionAsync, and only ResetGuard is awaited. A
                // Reset therefore does not take the guards of other operations such as UploadFile.
                await obj.RunSessionAsync();
            } catch (BlobStorage.MailException ex) {
                CheckCancelException(ex);
                throw new CloudStorageGoogledriveException(ex);
            } finally {
                obj.I(System.Threading.CancellationToken.None);
                if (!disposed)
                    ResetGuard.Release();
            }
        }

        /// <summary>
        ///   Shortcut version of <see cref="M:nsoftware.async.CloudStorage.Googledrive.RestoreResource(string,CancellationToken)" /> without cancellationToken.
        /// </summary>
        public System.Threading.Tasks.Task RestoreResource(string resourceId) {
            // Delegates with CancellationToken.None.
            return RestoreResource(resourceId, System.Threading.CancellationToken.None);
        }

        /// <summary>
        ///   Restores the specified resource from the trash.
        /// </summary>
        public async System.Threading.Tasks.Task RestoreResource(string resourceId, System.Threading.CancellationToken cancellationToken) {
            RTKCheck();
            if (!disposed)
                await RestoreResourceGuard.WaitAsync(cancellationToken);
            try {
                obj.I(cancellationToken);
                // resourceId goes straight to obj.RestoreResource; a null or empty id is not
                // rejected at this layer.
                await obj.RestoreResource(resourceId);
            } catch (BlobStorage.MailException ex) {
                CheckCancelException(ex);
                throw new CloudStorageGoogledriveException(ex);
            } finally {
                obj.I(System.Threading.CancellationToken.None);
                if (!disposed)
                    RestoreResourceGuard.Release();
            }
        }

        /// <summary>
        ///   Shortcut version of <see cref="M:nsoftware.async.CloudStorage.Googledrive.SendCustomRequest(string,string,string,CancellationToken)" /> without cancellationToken.
        /// </summary>
        public System.Threading.Tasks.Task SendCustomRequest(string httpMethod, string requestPath, string requestBody) {
            // Forwards all three strings unchanged with CancellationToken.None.
            return SendCustomRequest(httpMethod, requestPath, requestBody, System.Threading.CancellationToken.None);
        }

        /// <summary>
        ///   Sends a custom REST query.
        /// </summary>
        public async System.Threading.Tasks.Task SendCustomRequest(string httpMethod, string requestPath, string requestBody, System.Threading.CancellationToken cancellationToken) {
            RTKCheck();
            if (!disposed)
                await SendCustomRequestGuard.WaitAsync(cancellationToken);
            try {
                obj.I(cancellationToken);
                // httpMethod, requestPath and requestBody pass through as plain strings. No
                // method-name check, path building or body encoding happens in this wrapper.
                await obj.SendCustomRequest(httpMethod, requestPath, requestBody);
            } catch (BlobStorage.MailException ex) {
                CheckCancelException(ex);
                throw new CloudStorageGoogledriveException(ex);
            } finally {
                obj.I(System.Threading.CancellationToken.None);
                if (!disposed)
                    SendCustomRequestGuard.Release();
            }
        }

        /// <summary>
        ///   Shortcut version of <see cref="M:nsoftware.async.CloudStorage.Googledrive.SetDownloadStream(Stream,CancellationToken)" /> without cancellationToken.
        /// </summary>
        public System.Threading.Tasks.Task SetDownloadStream(System.IO.Stream downloadStream) {
            // Delegates with CancellationToken.None; the stream argument may be null.
            return SetDownloadStream(downloadStream, System.Threading.CancellationToken.None);
        }

        /// <summary>
        ///   Sets the stream to use when downloading with <see cref="P:nsoftware.async.CloudStorage.Googledrive.UseDataStreams" /> set to true.
        /// </summary>
        public async System.Threading.Tasks.Task SetDownloadStream(System.IO.Stream downloadStream, System.Threading.CancellationToken cancellationToken) {
            RTKCheck();
            if (!disposed)
                await SetDownloadStreamGuard.WaitAsync(cancellationToken);
            try {
                obj.I(cancellationToken);
                // A null stream is passed on as null; any other stream is wrapped in a new
                // StreamAdapter. Calling twice with the same Stream creates two separate adapters,
                // and obj only ever sees an adapter, never the raw Stream.
                await obj.SetFileStreamAsync(downloadStream == null ? null : new StreamAdapter(downloadStream));
            } catch (BlobStorage.MailException ex) {
                CheckCancelException(ex);
                throw new CloudStorageGoogledriveException(ex);
            } finally {
                obj.I(System.Threading.CancellationToken.None);
                if (!disposed)
                    SetDownloadStreamGuard.Release();
            }
        }

        /// <summary>
        ///   Shortcut version of <see cref="M:nsoftware.async.CloudStorage.Googledrive.SetUploadStream(Stream,CancellationToken)" /> without cancellationToken.
        /// </summary>
        public System.Threading.Tasks.Task SetUploadStream(System.IO.Stream uploadStream) {
            // Delegates with CancellationToken.None; the stream argument may be null.
            return SetUploadStream(uploadStream, System.Threading.CancellationToken.None);
        }

        /// <summary>
        ///   Sets the stream to use when uploading with <see cref="M:nsoftware.async.CloudStorage.Googledrive.UploadFile(string,string,CancellationToken)" /> with <see cref="P:nsoftware.async.CloudStorage.Googledrive.UseDataStreams" /> set to true.
        /// </summary>
        public async System.Threading.Tasks.Task SetUploadStream(System.IO.Stream uploadStream, System.Threading.CancellationToken cancellationToken) {
            // Setting the upload stream has its own guard, separate from SetDownloadStreamGuard,
            // so the two setters do not wait on the same field.
            RTKCheck();
            if (!disposed)
                await SetUploadStreamGuard.WaitAsync(cancellationToken);
            try {
                obj.I(cancellationToken);
                // Same null handling as SetDownloadStream, but the adapter goes to
                // obj.SetUploadStreamAsync instead of obj.SetFileStreamAsync.
                await obj.SetUploadStreamAsync(uploadStream == null ? null : new StreamAdapter(uploadStream));
            } catch (BlobStorage.MailException ex) {
                CheckCancelException(ex);
                throw new CloudStorageGoogledriveException(ex);
            } finally {
                obj.I(System.Threading.CancellationToken.None);
                if (!disposed)
                    SetUploadStreamGuard.Release();
            }
        }

        /// <summary>
        ///   Shortcut version of <see cref="M:nsoftware.async.CloudStorage.Googledrive.ToggleSharedDriveHidden(string,bool,CancellationToken)" /> without cancellationToken.
        /// </summary>
        public System.Threading.Tasks.Task ToggleSharedDriveHidden(string sharedDriveId, bool hidden) {
            // Delegates with CancellationToken.None; hidden is forwarded as given.
            return ToggleSharedDriveHidden(sharedDriveId, hidden, System.Threading.CancellationToken.None);
        }

        /// <summary>
        ///   Hide/unhide a shared drive from default view.
        /// </summary>
        public async System.Threading.Tasks.Task ToggleSharedDriveHidden(string sharedDriveId, bool hidden, System.Threading.CancellationToken cancellationToken) {
            RTKCheck();
            if (!disposed)
                await ToggleSharedDriveHiddenGuard.WaitAsync(cancellationToken);
            try {
                obj.I(cancellationToken);
                // One call serves both directions: hidden true and hidden false go through the
                // same obj.ToggleSharedDriveHidden call, with the bool forwarded as is.
                await obj.ToggleSharedDriveHidden(sharedDriveId, hidden);
            } catch (BlobStorage.MailException ex) {
                CheckCancelException(ex);
                throw new CloudStorageGoogledriveException(ex);
            } finally {
                obj.I(System.Threading.CancellationToken.None);
                if (!disposed)
                    ToggleSharedDriveHiddenGuard.Release();
            }
        }

        /// <summary>
        ///   Shortcut version of <see cref="M:nsoftware.async.CloudStorage.Googledrive.TrashResource(string,CancellationToken)" /> without cancellationToken.
        /// </summary>
        public System.Threading.Tasks.Task TrashResource(string resourceId) {
            // Delegates with CancellationToken.None.
            return TrashResource(resourceId, System.Threading.CancellationToken.None);
        }

        /// <summary>
        ///   Moves the specified resource to the trash.
        /// </summary>
        public async System.Threading.Tasks.Task TrashResource(string resourceId, System.Threading.CancellationToken cancellationToken) {
            RTKCheck();
            if (!disposed)
                await TrashResourceGuard.WaitAsync(cancellationToken);
            try {
                obj.I(cancellationToken);
                // resourceId is forwarded unchanged to obj.TrashResource. Undoing it goes through
                // RestoreResource, which uses a separate guard field.
                await obj.TrashResource(resourceId);
            } catch (BlobStorage.MailException ex) {
                CheckCancelException(ex);
                throw new CloudStorageGoogledriveException(ex);
            } finally {
                obj.I(System.Threading.CancellationToken.None);
                if (!disposed)
                    TrashResourceGuard.Release();
            }
        }

        /// <summary>
        ///   Shortcut version of <see cref="M:nsoftware.async.CloudStorage.Googledrive.UpdatePermissions(string,CancellationToken)" /> without cancellationToken.
        /// </summary>
        public System.Threading.Tasks.Task UpdatePermissions(string resourceId) {
            // Delegates with CancellationToken.None.
            return UpdatePermissions(resourceId, System.Threading.CancellationToken.None);
        }

        /// <summary>
        ///   Updates the permissions on the specified resource.
        /// </summary>
        public async System.Threading.Tasks.Task UpdatePermissions(string resourceId, System.Threading.CancellationToken cancellationToken) {
            RTKCheck();
            if (!disposed)
                await UpdatePermissionsGuard.WaitAsync(cancellationToken);
            try {
                obj.I(cancellationToken);
                // Only resourceId is passed to obj.UpdatePermissions; no permission values travel
                // through this method's parameters.
                await obj.UpdatePermissions(resourceId);
            } catch (BlobStorage.MailException ex) {
                CheckCancelException(ex);
                throw new CloudStorageGoogledriveException(ex);
            } finally {
                obj.I(System.Threading.CancellationToken.None);
                if (!disposed)
                    UpdatePermissionsGuard.Release();
            }
        }

        /// <summary>
        ///   Shortcut version of <see cref="M:nsoftware.async.CloudStorage.Googledrive.UpdateResource(string,CancellationToken)" /> without cancellationToken.
        /// </summary>
        public System.Threading.Tasks.Task UpdateResource(string resourceId) {
            // Delegates with CancellationToken.None.
            return UpdateResource(resourceId, System.Threading.CancellationToken.None);
        }

        /// <summary>
        ///   Updates the properties of the specified resource.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateResource(string resourceId, System.Threading.CancellationToken cancellationToken) {
            RTKCheck();
            if (!disposed)
                await UpdateResourceGuard.WaitAsync(cancellationToken);
            try {
                obj.I(cancellationToken);
                // As with UpdatePermissions, only the id is passed; the properties to apply are
                // not parameters of this method.
                await obj.UpdateResource(resourceId);
            } catch (BlobStorage.MailException ex) {
                CheckCancelException(ex);
                throw new CloudStorageGoogledriveException(ex);
            } finally {
                obj.I(System.Threading.CancellationToken.None);
                if (!disposed)
                    UpdateResourceGuard.Release();
            }
        }

        /// <summary>
        ///   Shortcut version of <see cref="M:nsoftware.async.CloudStorage.Googledrive.UpdateSharedDrive(string,string,Int32,Int32,CancellationToken)" /> without cancellationToken.
        /// </summary>
        public System.Threading.Tasks.Task UpdateSharedDrive(string sharedDriveId, string newName, int setRestrictions, int unsetRestrictions) {
            // All four values are forwarded unchanged together with CancellationToken.None.
            return UpdateSharedDrive(sharedDriveId, newName, setRestrictions, unsetRestrictions, System.Threading.CancellationToken.None);
        }

        /// <summary>
        ///   Updates the properties of the specified shared drive.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateSharedDrive(string sharedDriveId, string newName, int setRestrictions, int unsetRestrictions, System.Threading.CancellationToken cancellationToken) {
            RTKCheck();
            if (!disposed)
                await UpdateSharedDriveGuard.WaitAsync(cancellationToken);
            try {
                obj.I(cancellationToken);
                // Forwards to obj.SetRestrictions with all four values, so the new name and both
                // restriction ints travel in one call. setRestrictions and unsetRestrictions are
                // plain ints with no range check here.
                await obj.SetRestrictions(sharedDriveId, newName, setRestrictions, unsetRestrictions);
            } catch (BlobStorage.MailException ex) {
                CheckCancelException(ex);
                throw new CloudStorageGoogledriveException(ex);
            } finally {
                obj.I(System.Threading.CancellationToken.None);
                if (!disposed)
                    UpdateSharedDriveGuard.Release();
            }
        }

        /// <summary>
        ///   Shortcut version of <see cref="M:nsoftware.async.CloudStorage.Googledrive.UpdateSharedDriveMember(string,string,Int32,CancellationToken)" /> without cancellationToken.
        /// </summary>
        public System.Threading.Tasks.Task UpdateSharedDriveMember(string sharedDriveId, string permissionId, int role) {
            // Forwards the ids and role with CancellationToken.None.
            return UpdateSharedDriveMember(sharedDriveId, permissionId, role, System.Threading.CancellationToken.None);
        }

        /// <summary>
        ///   Updates the role of the specified shared drive member.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateSharedDriveMember(string sharedDriveId, string permissionId, int role, System.Threading.CancellationToken cancellationToken) {
            RTKCheck();
            if (!disposed)
                await UpdateSharedDriveMemberGuard.WaitAsync(cancellationToken);
            try {
                obj.I(cancellationToken);
                // The inner call is obj.UpdatePermission, singular, and receives role as an int
                // that is not range-checked at this layer.
                await obj.UpdatePermission(sharedDriveId, permissionId, role);
            } catch (BlobStorage.MailException ex) {
                CheckCancelException(ex);
                throw new CloudStorageGoogledriveException(ex);
            } finally {
                obj.I(System.Threading.CancellationToken.None);
                if (!disposed)
                    UpdateSharedDriveMemberGuard.Release();
            }
        }

        /// <summary>
        ///   Shortcut version of <see cref="M:nsoftware.async.CloudStorage.Googledrive.UploadFile(string,string,CancellationToken)" /> without cancellationToken.
        /// </summary>
        public System.Threading.Tasks.Task<string> UploadFile(string fileName, string mimeType) {
            // Returns the full overload's Task<string> directly, without awaiting it, so the
            // upload's string result reaches the caller unchanged.
            return UploadFile(fileName, mimeType, System.Threading.CancellationToken.None);
        }

        /// <summary>
        ///   Uploads a file.
        /// </summary>
        public async System.Threading.Tasks.Task<string> UploadFile(string fileName, string mimeType, System.Threading.CancellationToken cancellationToken) {
            // RTKCheck and UploadFileGuard come before any work, as in every other operation.
            RTKCheck();
            if (!disposed)
                await UploadFileGuard.WaitAsync(cancellationToken);
            // Declared before the try so it is still in scope after finally. The compiler accepts
            // the later return because the only catch block always throws, so reaching the return
            // means the assignment completed.
            string retval;
            try {
                obj.I(cancellationToken);
                // The string produced by obj.CopyFileAsync from fileName and mimeType becomes the
                // result of UploadFile.
                retval = await obj.CopyFileAsync(fileName, mimeType);
            } catch (BlobStorage.MailException ex) {
                CheckCancelException(ex);
                throw new CloudStorageGoogledriveException(ex);
            } finally {
                obj.I(System.Threading.CancellationToken.None);
                if (!disposed)
                    UploadFileGuard.Release();
            }
            // Reached only after finally has handed obj.I CancellationToken.None and, when not
            // disposed, released UploadFileGuard.
            return retval;
        }
	}
}
