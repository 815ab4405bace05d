using System;

namespace BlobStorage {
    internal partial class DriveFileService : BlobStorage.ElementAccessor, BlobStorage.IResourceListEvents, BlobStorage.IBaseTransferEvents, BlobStorage.ISslEvents {

      internal async System.Threading.Tasks.Task AboutFetchStateMachine()
      {
                WriteFieldSelection("canCreateDrives,storageQuota(usageInDrive,limit,usage,usageInDriveTrash),user(emailAddress,displayName,permissionId)");
                await SendHeaderAsync("/drive/v3/about", 1, "");
                settings.Reset();
                if (await ExtractHeader("/json/canCreateDrives")) {
                    settings.SetClosed(GetLocalFileName());
                }
                if (await ExtractHeader("/json/storageQuota/usageInDrive")) {
                    settings.SetStartOffset(GetEcdheCurves());
                }
                if (await ExtractHeader("/json/user/emailAddress")) {
                    settings.SetSessionId(((ElementAccessor)(this)).FinishAsync());
                }
                if (await ExtractHeader("/json/user/displayName")) {
                    settings.SetTransferId(((ElementAccessor)(this)).FinishAsync());
                }
                if (await ExtractHeader("/json/user/permissionId")) {
                    settings.SetLocation(((ElementAccessor)(this)).FinishAsync());
                }
                if (await ExtractHeader("/json/storageQuota/limit")) {
                    settings.SetEndOffset(GetEcdheCurves());
                }
                if (await ExtractHeader("/json/storageQuota/usage")) {
                    settings.SetTotalSize(GetEcdheCurves());
                }
                if (await ExtractHeader("/json/storageQuota/usageInDriveTrash")) {
                    settings.SetChunkSize(GetEcdheCurves());
                }
     }
      public async System.Threading.Tasks.Task StartPageTokenStateMachine()
      {
                TextBuffer3 url = new TextBuffer3();
                url.m("/drive/v3/changes");
                url.a("/startPageToken");
                SetExtraHeader("supportsAllDrives", "true");
                SetExtraHeaderIfNotEmpty("driveId", mimeType.T());
                await SendHeaderAsync(url.T(), 1, "");
                ((ElementAccessor)(this)).SetPath("/json/startPageToken");
                SetPath(((ElementAccessor)(this)).FinishAsync());
     }
      public async System.Threading.Tasks.Task PermissionGetStateMachine(string fileId, string permissionId)
      {
                ValidateNonEmpty(fileId, "Must specify a file, folder, or shared drive Id when calling this method.", true);
                ValidateNonEmpty(permissionId, "Must specify a permission Id when calling this method.", true);
                TextBuffer3 url = new TextBuffer3();
                MediaInfo permission = new MediaInfo();
                url.m("/drive/v3/files");
                url.W('/');
                url.TF(fileId);
                url.a("/permissions/");
                url.TF(permissionId);
                SetExtraHeader("supportsAllDrives", "true");
                WriteFieldSelection("allowFileDiscovery,domain,emailAddress,id,role,type");
                SetExtraHeaderIf(includeAllDrives, "useDomainAdminAccess", "true");
                await SendHeaderAsync(url.T(), 1, "");
                await ReadAsync("/json", permission);
                sharedDrives.Clear();
                SetSupportedGroups("");
                sharedDrives.Add((object) permission);
                FirePermissionList(permission.GetCaption(), permission.GetHeight(), permission.GetDepth(), permission.GetSubtitle(), permission.GetTitle(), permission.IsComplete());
     }
      public async System.Threading.Tasks.Task FileListStateMachine(string fileFields)
      {
                bool hasSharedDrives;
                BlobStorage.ShareInfo currentResource;
                StringList idList = new StringList();
                hasSharedDrives = downloadBuffer.H() > 0;
                SplitInto(fileFields, ",", idList);
                try {
                    BlobStorage.ObjectList resources = new ObjectList();
                    for (int index = 0; index < idList.GetCount(); index++) {
                        BlobStorage.ShareInfo resource = new BlobStorage.ShareInfo();
                        TextBuffer3 urlBuilder = new TextBuffer3();
                        if (fieldSelection.o("default")) {
                            urlBuilder.m(hasSharedDrives ? "id,mimeType,modifiedTime,originalFilename,md5Checksum,size" : "copyRequiresWriterPermission,createdTime,description,fullFileExtension,iconLink,id,md5Checksum,mimeType,modifiedTime,name,originalFilename,owners(displayName,emailAddress),parents,driveId,resourceKey,size,starred,trashed,viewedByMe,webViewLink");
                        } else {
                            urlBuilder.m(fieldSelection.T());
                        }
                        await ApplyPermissionAsync(idList.GetString(index), urlBuilder.T(), resource);
                        resources.Add((object) resource);
                    }
                    if (hasSharedDrives) {
                        permissionEntries.Clear();
                        SetSharingEmail("");
                    } else {
                        permissionEntries.Clear();
                        SetFileTitle("");
                    }
                    for (int resultIndex = 0; resultIndex < resources.Count; resultIndex++) {
                        currentResource = (BlobStorage.ShareInfo)resources[resultIndex];
                        permissionEntries.Add((object) currentResource);
                        FireResourceList(currentResource.GetLabel(), currentResource.GetSubject(), currentResource.GetCategory(), currentResource.GetNote(), currentResource.GetPriority(), currentResource.GetLocale(), currentResource.GetDescription(), currentResource.GetTitleText(), currentResource.GetQuota(), currentResource.IsHidden());
                    }
                    resources = null;
                } finally {
                    ResetSession2();
                }
     }
      public async System.Threading.Tasks.Task SharedDriveGetStateMachine(string driveId)
      {
                ValidateNonEmpty(driveId, "Must specify a shared drive Id when calling this method.", true);
                TextBuffer3 url = new TextBuffer3();
                LinkInfo sharedDrive = new LinkInfo();
                url.m("/drive/v3/drives");
                url.W('/');
                url.TF(driveId);
                WriteFieldSelection("capabilities,createdTime,hidden,id,name,restrictions");
                SetExtraHeaderIf(includeAllDrives, "useDomainAdminAccess", "true");
                await SendHeaderAsync(url.T(), 1, "");
                await LoadSharedDriveAsync("/json", sharedDrive);
                drives2.Clear();
                SetFileName("");
                drives2.Add((object) sharedDrive);
                FireSharedDriveList(sharedDrive.GetSuffix(), sharedDrive.GetNickname(), sharedDrive.GetPrefix(), sharedDrive.IsVerified(), sharedDrive.GetLimit(), sharedDrive.GetOffset());
     }
      internal async System.Threading.Tasks.Task ResumableUploadStateMachine()
      {
                int savedValue;
                BlobStorage.MailException lastException;
                RequireNonEmpty(fileId.T(), "ResumeURL must be set before calling this method.");
                savedValue = GetSslProvider();
                TextBuffer3 resumeUrlBuilder = new TextBuffer3();
                TextBuffer3 headerBuilder = new TextBuffer3();
                resumeUrlBuilder.m(CloseAsync());
                headerBuilder.a("Content-Length: 0\r\n");
                headerBuilder.a("Content-Range: bytes */*\r\n");
                cH(0);
                cD(headerBuilder.T());
                try {
                    isAuthorized = true;
                    try {
                        await SendHeaderAsync(fileId.T(), 5, "");
                    } catch (BlobStorage.MailException failure) {
                        lastException = failure;
                        if (CheckUploadRange() > 0) {
                            throw;
                        }
                    }
                } finally {
                    cH(savedValue);
                    cD(resumeUrlBuilder.T());
                    isAuthorized = false;
                }
     }
      public async System.Threading.Tasks.Task ChangesListStateMachine()
      {
                if (folderId.H() == 0) {
                    if (sharedDriveId.H() == 0) {
                        await StartPageTokenStateMachine();
                    }
                }
                SetExtraHeader("pageToken", folderId.H() > 0 ? folderId.T() : sharedDriveId.T());
                SetExtraHeader("supportsAllDrives", "true");
                if (useDefaults) {
                    SetExtraHeader("includeItemsFromAllDrives", "true");
                    SetExtraHeaderIfNotEmpty("driveId", mimeType.T());
                }
                SetExtraHeaderIfInt(!(maxResults == -1), "pageSize", maxResults);
                await SendHeaderAsync("/drive/v3/changes", 1, "");
                if (!AccumulatePages || folderId.H() == 0) {
                    files2.Clear();
                }
                await ListChangesAsync();
                if (await ExtractHeader("/json/nextPageToken")) {
                    SetFolderId(((ElementAccessor)(this)).FinishAsync());
                } else if (await ExtractHeader("/json/newStartPageToken")) {
                    SetPath(((ElementAccessor)(this)).FinishAsync());
                }
     }
      public async System.Threading.Tasks.Task FolderParentsQueryStateMachine(string folderIds)
      {
                StringList folderIdList = new StringList();
                SplitInto(folderIds, ",", folderIdList);
                if (folderIdList.GetCount() == 0) throw new BlobStorage.MailException(604, "Must supply at least one folder Id when calling this method.");
                TextBuffer3 queryBuilder = new TextBuffer3();
                for (int index = 0; index < folderIdList.GetCount(); index++) {
                    if (index > 0) {
                        queryBuilder.a(" or ");
                    }
                    queryBuilder.W('\'');
                    queryBuilder.a(folderIdList.GetString(index));
                    queryBuilder.a("' in parents");
                }
                AddHeader(ExtraHeaders, "q", queryBuilder.T(), true);
                await ListResourcesPageAsync(true);
     }
      public async System.Threading.Tasks.Task ResourceParentsStateMachine(string resourceId)
      {
                ValidateNonEmpty(resourceId, "Must specify a resource Id when calling this method.", true);
                BlobStorage.ShareInfo resource = new BlobStorage.ShareInfo();
                try {
                    DebugLogging = true;
                    ResetBuffers();
                    await ApplyPermissionAsync(resourceId, "parents", resource);
                    await FileListStateMachine(resource.GetTarget());
                } finally {
                    DebugLogging = false;
                }
     }
    }
}
