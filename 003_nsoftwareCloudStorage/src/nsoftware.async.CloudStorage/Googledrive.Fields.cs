using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using BlobStorage;
using nsoftware.CloudStorage;

namespace nsoftware.@async.CloudStorage {
	// The async Googledrive component's state, constructors, licence check and the events its other pieces do not
	// hold, modelled on the sync component (src/nsoftware.CloudStorage/Googledrive.cs).
	[LicenseProvider(typeof(GoogledriveExtraValues))]
	[DefaultEvent("OnTransfer")]
	public partial class Googledrive : IGoogledriveActions {
		private BlobStorage.DriveFileService obj;
		private object syncObj;
		private string rtk;
		private System.ComponentModel.License lob;
		private bool rtk_pass = false;
		private bool disposed = false;
		private SynchronizationContext invoker;

		private readonly SemaphoreSlim ConfigGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim CopyResourceGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim CreateFolderGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim CreateSharedDriveGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim DeleteResourceGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim DeleteSharedDriveGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim DownloadFileGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim EmptyTrashGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim GetAccountInfoGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim GetCurrentChangeMarkerGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim ListRevisionsGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim ListSharedDrivesGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim MoveResourceGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim RemoveParentsGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim RemovePermissionGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim RemoveSharedDriveMemberGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim ResetGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim RestoreResourceGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim SendCustomRequestGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim SetDownloadStreamGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim SetUploadStreamGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim ToggleSharedDriveHiddenGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim TrashResourceGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim UpdatePermissionsGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim UpdateResourceGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim UpdateSharedDriveGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim UpdateSharedDriveMemberGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim UploadFileGuard = new SemaphoreSlim(1, 1);

		private EventHandler<GoogledriveResourceListEventArgs> resourceListHandler;
		private EventHandler<GoogledriveSharedDriveListEventArgs> sharedDriveListHandler;
		private EventHandler<GoogledriveSSLServerAuthenticationEventArgs> sslServerAuthHandler;
		private EventHandler<GoogledriveSSLStatusEventArgs> sslStatusHandler;
		private EventHandler<GoogledriveStartTransferEventArgs> startTransferHandler;
		private EventHandler<GoogledriveTransferEventArgs> transferHandler;
		private EventHandler<GoogledriveErrorEventArgs> errorHandler;
		private EventHandler<GoogledriveChangeListEventArgs> changeListHandler;
		private EventHandler<GoogledriveEndTransferEventArgs> endTransferHandler;
		private EventHandler<GoogledriveFragmentCompleteEventArgs> fragmentCompleteHandler;
		private EventHandler<GoogledriveHeaderEventArgs> headerHandler;
		private EventHandler<GoogledriveLogEventArgs> logHandler;
		private EventHandler<GoogledrivePermissionListEventArgs> permissionListHandler;
		private EventHandler<GoogledriveProgressEventArgs> progressHandler;

		[Description("Fired when information is available about errors during data delivery.")]
		public event EventHandler<GoogledriveErrorEventArgs> OnError {
			add { UpdateHandler(ref errorHandler, value, true); }
			remove { UpdateHandler(ref errorHandler, value, false); }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (errorHandler != null) {
				GoogledriveErrorEventArgs e = new GoogledriveErrorEventArgs();
				e.Charset = obj.GetCodecCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
					if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
						InvokeEvent(errorHandler, e);
					} else {
						errorHandler(this, e);
					}
				} catch (Exception) {
				}
			}
		}

		[Description("Fires once for each change returned when listing changes.")]
		public event EventHandler<GoogledriveChangeListEventArgs> OnChangeList {
			add { UpdateHandler(ref changeListHandler, value, true); }
			remove { UpdateHandler(ref changeListHandler, value, false); }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireChangeList(string resourceId, string sharedDriveId, bool removed, string time, int changeType) {
			if (changeListHandler != null) {
				GoogledriveChangeListEventArgs e = new GoogledriveChangeListEventArgs();
				e.Charset = obj.GetCodecCharset();
				e._ResourceId = resourceId;
				e._SharedDriveId = sharedDriveId;
				e._Removed = removed;
				e._Time = time;
				e._ChangeType = changeType;
				try {
					if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
						InvokeEvent(changeListHandler, e);
					} else {
						changeListHandler(this, e);
					}
				} catch (Exception ex) {
					BlobStorage.MailException cex = new BlobStorage.MailException(ex, -1, "An unhandled error occurred in the ChangeList event handler: " + ex.Message);
					ReportEventError(cex);
					obj.V(cex);
				}
			}
		}

		[Description("This event fires when a document finishes transferring.")]
		public event EventHandler<GoogledriveEndTransferEventArgs> OnEndTransfer {
			add { UpdateHandler(ref endTransferHandler, value, true); }
			remove { UpdateHandler(ref endTransferHandler, value, false); }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction) {
			if (endTransferHandler != null) {
				GoogledriveEndTransferEventArgs e = new GoogledriveEndTransferEventArgs();
				e.Charset = obj.GetCodecCharset();
				e._Direction = direction;
				try {
					if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
						InvokeEvent(endTransferHandler, e);
					} else {
						endTransferHandler(this, e);
					}
				} catch (Exception ex) {
					BlobStorage.MailException cex = new BlobStorage.MailException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
					ReportEventError(cex);
					obj.V(cex);
				}
			}
		}

		[Description("Fires after each fragment of a resumable upload is completed.")]
		public event EventHandler<GoogledriveFragmentCompleteEventArgs> OnFragmentComplete {
			add { UpdateHandler(ref fragmentCompleteHandler, value, true); }
			remove { UpdateHandler(ref fragmentCompleteHandler, value, false); }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
			if (fragmentCompleteHandler != null) {
				GoogledriveFragmentCompleteEventArgs e = new GoogledriveFragmentCompleteEventArgs();
				e.Charset = obj.GetCodecCharset();
				e._FragmentNumber = fragmentNumber;
				e._FragmentCount = fragmentCount;
				e._Interrupt = interrupt[0];
				try {
					if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
						InvokeEvent(fragmentCompleteHandler, e);
					} else {
						fragmentCompleteHandler(this, e);
					}
				} catch (Exception ex) {
					BlobStorage.MailException cex = new BlobStorage.MailException(ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message);
					ReportEventError(cex);
					obj.V(cex);
				}
				interrupt[0] = e._Interrupt;
			}
		}

		[Description("Fired every time a header line comes in.")]
		public event EventHandler<GoogledriveHeaderEventArgs> OnHeader {
			add { UpdateHandler(ref headerHandler, value, true); }
			remove { UpdateHandler(ref headerHandler, value, false); }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireHeader(string field, string value) {
			if (headerHandler != null) {
				GoogledriveHeaderEventArgs e = new GoogledriveHeaderEventArgs();
				e.Charset = obj.GetCodecCharset();
				e._Field = field;
				e._Value = value;
				try {
					if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
						InvokeEvent(headerHandler, e);
					} else {
						headerHandler(this, e);
					}
				} catch (Exception ex) {
					BlobStorage.MailException cex = new BlobStorage.MailException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
					ReportEventError(cex);
					obj.V(cex);
				}
			}
		}

		[Description("Fires once for each log message.")]
		public event EventHandler<GoogledriveLogEventArgs> OnLog {
			add { UpdateHandler(ref logHandler, value, true); }
			remove { UpdateHandler(ref logHandler, value, false); }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireLog(int logLevel, string message, string logType) {
			if (logHandler != null) {
				GoogledriveLogEventArgs e = new GoogledriveLogEventArgs();
				e.Charset = obj.GetCodecCharset();
				e._LogLevel = logLevel;
				e._Message = message;
				e._LogType = logType;
				try {
					if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
						InvokeEvent(logHandler, e);
					} else {
						logHandler(this, e);
					}
				} catch (Exception ex) {
					BlobStorage.MailException cex = new BlobStorage.MailException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
					ReportEventError(cex);
					obj.V(cex);
				}
			}
		}

		[Description("Fires once for each permission returned when listing permissions.")]
		public event EventHandler<GoogledrivePermissionListEventArgs> OnPermissionList {
			add { UpdateHandler(ref permissionListHandler, value, true); }
			remove { UpdateHandler(ref permissionListHandler, value, false); }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePermissionList(string id, int role, int permissionType, string email, string domain, bool allowFileDiscovery) {
			if (permissionListHandler != null) {
				GoogledrivePermissionListEventArgs e = new GoogledrivePermissionListEventArgs();
				e.Charset = obj.GetCodecCharset();
				e._Id = id;
				e._Role = role;
				e._PermissionType = permissionType;
				e._Email = email;
				e._Domain = domain;
				e._AllowFileDiscovery = allowFileDiscovery;
				try {
					if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
						InvokeEvent(permissionListHandler, e);
					} else {
						permissionListHandler(this, e);
					}
				} catch (Exception ex) {
					BlobStorage.MailException cex = new BlobStorage.MailException(ex, -1, "An unhandled error occurred in the PermissionList event handler: " + ex.Message);
					ReportEventError(cex);
					obj.V(cex);
				}
			}
		}

		[Description("Fires during an upload or download to indicate transfer progress.")]
		public event EventHandler<GoogledriveProgressEventArgs> OnProgress {
			add { UpdateHandler(ref progressHandler, value, true); }
			remove { UpdateHandler(ref progressHandler, value, false); }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
			if (progressHandler != null) {
				GoogledriveProgressEventArgs e = new GoogledriveProgressEventArgs();
				e.Charset = obj.GetCodecCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._TotalBytes = totalBytes;
				e._PercentDone = percentDone;
				try {
					if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
						InvokeEvent(progressHandler, e);
					} else {
						progressHandler(this, e);
					}
				} catch (Exception ex) {
					BlobStorage.MailException cex = new BlobStorage.MailException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
					ReportEventError(cex);
					obj.V(cex);
				}
			}
		}
		private readonly SemaphoreSlim AddParentsGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim AddQueryParamGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim AddSharedDriveMemberGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim AuthorizeGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim CalcAuthorizationGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim GetPermissionInfoGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim GetResourceInfoGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim GetSharedDriveInfoGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim GetUploadStatusGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim InterruptGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim ListChangesGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim ListChildrenGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim ListParentsGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim ListPermissionsGuard = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim ListResourcesGuard = new SemaphoreSlim(1, 1);

		public Googledrive() : this(null, null) {}

		public Googledrive(string rtk) : this(null, rtk) {}

		public Googledrive(IContainer container) : this(container, null) {}

		public Googledrive(IContainer container, string rtk) {
			if (container != null)
				container.Add(this);
			try {
				syncObj = new object();
				obj = new BlobStorage.DriveFileService(this, syncObj);
				obj.SetAccessToken("");
				obj.SetRetryCount(0);
				obj.SetLocalFilePath("");
				obj.SetOverwrite(false);
				obj.SetSslProvider(0);
				obj.SetTimeout(60);
			}
			catch (BlobStorage.MailException) {
			}
			if (rtk != null) {
				this.rtk = rtk;
				RTKCheck();
			}
			else {
				lob = LicenseManager.Validate(typeof(Googledrive), this);
			}
		}

		private void RTKCheck() {
			if (!rtk_pass) {
				BlobStorage.LicenseKeyHelper.CheckRuntimeKey(42, typeof(Googledrive), rtk);
				rtk_pass = true;
			}
		}

		// a method's error when its CancellationToken was cancelled: the cancellation
		private void CheckCancelException(MailException e) {
			if (obj.cancellation.IsCancellationRequested) throw new OperationCanceledException(e.GetMessage(), e, obj.cancellation);
		}

		protected override void Dispose(bool disposing) {
			try {
				if (lob != null) {
					lob.Dispose();
					lob = null;
				}
				disposed = true;
			} finally {
				base.Dispose(disposing);
			}
		}

		public async Task AddParentsAsync(string resourceId, string parentIds, CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await AddParentsGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				await obj.UpdateParentsAsync(resourceId, "", parentIds);
			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) AddParentsGuard.Release();
			}
		}

		public async Task AddQueryParamAsync(string name, string value, CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await AddQueryParamGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				obj.GetPendingPermissions().Add(new TextPair(name, value));
				await Task.Yield();
			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) AddQueryParamGuard.Release();
			}
		}

		public async Task<string> AddSharedDriveMemberAsync(string sharedDriveId, int role, int permissionType, string email, CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await AddSharedDriveMemberGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				MediaInfo permission = new MediaInfo();
				permission.SetHeight(role);
				permission.SetDepth(permissionType);
				permission.SetSubtitle(email);
				permission.SetWidth(1);
				await obj.ApplyConfigAsync(sharedDriveId, permission);
				return permission.GetCaption();
			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) AddSharedDriveMemberGuard.Release();
			}
		}

		public async Task AuthorizeAsync(CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await AuthorizeGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				await obj.RefreshAuthorization();
			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) AuthorizeGuard.Release();
			}
		}

		public async Task CalcAuthorizationAsync(CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await CalcAuthorizationGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				await obj.RefreshAuthorization();
			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) CalcAuthorizationGuard.Release();
			}
		}

		public async Task GetPermissionInfoAsync(string resourceId, string permissionId, CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await GetPermissionInfoGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				await obj.PermissionGetStateMachine(resourceId, permissionId);
			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) GetPermissionInfoGuard.Release();
			}
		}

		public async Task GetResourceInfoAsync(string resourceIds, CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await GetResourceInfoGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				await obj.FileListStateMachine(resourceIds);
			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) GetResourceInfoGuard.Release();
			}
		}

		public async Task GetSharedDriveInfoAsync(string sharedDriveId, CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await GetSharedDriveInfoGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				await obj.SharedDriveGetStateMachine(sharedDriveId);
			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) GetSharedDriveInfoGuard.Release();
			}
		}

		public async Task GetUploadStatusAsync(CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await GetUploadStatusGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				await obj.ResumableUploadStateMachine();
			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) GetUploadStatusGuard.Release();
			}
		}

		public async Task InterruptAsync(CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await InterruptGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				await obj.InterruptSessionAsync();
			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) InterruptGuard.Release();
			}
		}

		public async Task ListChangesAsync(CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await ListChangesGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				await obj.ChangesListStateMachine();
			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) ListChangesGuard.Release();
			}
		}

		public async Task ListChildrenAsync(string folderIds, CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await ListChildrenGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				await obj.FolderParentsQueryStateMachine(folderIds);
			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) ListChildrenGuard.Release();
			}
		}

		public async Task ListParentsAsync(string resourceId, CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await ListParentsGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				await obj.ResourceParentsStateMachine(resourceId);
			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) ListParentsGuard.Release();
			}
		}

		public async Task ListPermissionsAsync(string resourceId, CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await ListPermissionsGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				await obj.ListPermissions(resourceId);
			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) ListPermissionsGuard.Release();
			}
		}

		public async Task ListResourcesAsync(CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await ListResourcesGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				await obj.ListResources();
			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) ListResourcesGuard.Release();
			}
		}
	}
}
