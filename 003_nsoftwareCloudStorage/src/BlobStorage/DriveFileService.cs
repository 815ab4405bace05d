namespace BlobStorage
{
	internal partial class DriveFileService : ElementAccessor, IResourceListEvents, IBaseTransferEvents, ISslEvents
	{
		private bool initialized;
		private bool useDefaults;
		private int listResourcesMode;
		private int listResourcesScope;
		private int maxPermissionResults;
		private int maxResults;
		private int lastResultIndex;
		private int maxSharedDriveResults;
		private bool isCancelled;
		private bool isBusy;
		private bool includeAllDrives;
		private OAuthConnection oauthClient;
		private bool isAuthorized;
		private bool isLoggedIn;
		private TransferPosition settings = new TransferPosition();
		private ObjectList files2 = new ObjectList();
		private ObjectList folders = new ObjectList();
		private ObjectList sharedDrives = new ObjectList();
		private ObjectList pendingPermissions = new ObjectList();
		private ObjectList permissionEntries = new ObjectList();
		private ObjectList drives2 = new ObjectList();
		private TextBuffer3 accessToken = new TextBuffer3();
		private TextBuffer3 folderId = new TextBuffer3();
		private TextBuffer3 searchQuery = new TextBuffer3();
		private TextBuffer3 documentType = new TextBuffer3();
		private TextBuffer3 imageType = new TextBuffer3();
		private TextBuffer3 spreadsheetType = new TextBuffer3();
		private TextBuffer3 presentationType = new TextBuffer3();
		private TextBuffer3 sharedDriveId = new TextBuffer3();
		private TextBuffer3 pageToken = new TextBuffer3();
		private ByteBuffer3 fileBytes = new ByteBuffer3();
		private TextBuffer3 fileTitle = new TextBuffer3();
		private TextBuffer3 sharingEmail = new TextBuffer3();
		private TextBuffer3 fileId = new TextBuffer3();
		private TextBuffer3 mimeType = new TextBuffer3();
		private TextBuffer3 fileName = new TextBuffer3();
		private TextBuffer3 fieldSelection = new TextBuffer3();
		private TextBuffer3 exportBuffer = new TextBuffer3();
		private TextBuffer3 importBuffer = new TextBuffer3();
		private TextBuffer3 downloadBuffer = new TextBuffer3();
		private IResourceListEvents host = null;
		private TextBuffer3 apiBaseUrl = new TextBuffer3();

		public DriveFileService(object hostObj, object parentObj) : base(hostObj, parentObj)
		{
			if (hostObj is IResourceListEvents) host = (IResourceListEvents)hostObj;
			oauthClient = new OAuthConnection(null, parentObj, this);
			oauthClient.Configure("https://accounts.google.com/o/oauth2/auth", "https://accounts.google.com/o/oauth2/token", "https://www.googleapis.com/auth/drive");
			ResetState();
		}

		private void ResetState()
		{
			isAuthorized = false;
			initialized = false;
			useDefaults = true;
			listResourcesMode = 0;
			listResourcesScope = 0;
			maxPermissionResults = -1;
			maxResults = -1;
			maxSharedDriveResults = -1;
			isCancelled = false;
			isLoggedIn = false;
			isBusy = false;
			includeAllDrives = false;
			lastResultIndex = -1;
			cN("application/json");
			settings.Reset();
			files2.Clear();
			folders.Clear();
			folderId.L();
			searchQuery.L();
			documentType.m("docx");
			imageType.m("png");
			spreadsheetType.m("xlsx");
			presentationType.m("pptx");
			apiBaseUrl.m("https://www.googleapis.com");
			sharedDriveId.L();
			sharedDrives.Clear();
			pageToken.L();
			pendingPermissions.Clear();
			permissionEntries.Clear();
			fileBytes.Clear();
			fileTitle.L();
			fieldSelection.m("default");
			fileId.L();
			mimeType.L();
			drives2.Clear();
			fileName.L();
			exportBuffer.L();
			importBuffer.L();
			sharingEmail.L();
			downloadBuffer.L();
			accessToken.L();
			oauthClient.Configure("https://accounts.google.com/o/oauth2/auth", "https://accounts.google.com/o/oauth2/token", "https://www.googleapis.com/auth/drive");
		}

		// the component's Reset: the engine's settings and lists back to those of a new component
		public override async System.Threading.Tasks.Task RunSessionAsync()
		{
			await base.RunSessionAsync();
			ResetState();
		}

		public TransferPosition TryReceive()
		{
			return settings;
		}

		public override void SetAccessToken(string val)
		{
			accessToken.m(val);
			base.SetAccessToken(val);
		}

		public override string GetAccessToken()
		{
			return accessToken.T();
		}

		public string GetFolderId()
		{
			return folderId.T();
		}

		public void SetFolderId(string value)
		{
			if (Defaults.o(value) > 0 && Defaults.o(this.GetSharedDriveId()) > 0)
			{
				this.SetPath("");
			}
			folderId.m(value);
		}

		public string FinishAsync()
		{
			return searchQuery.T();
		}

		public void SetEncryptionIv(string value)
		{
			searchQuery.m(value);
		}

		public ObjectList RunLoopAsync()
		{
			return files2;
		}

		public ObjectList GetAbsoluteTimeout()
		{
			return folders;
		}

		public int HasPendingData()
		{
			return listResourcesMode;
		}

		public void SetInputCount(int value)
		{
			if (value < 0 || value > 2) throw new MailException(202, "ListResourcesMode must be set to 0, 1, or 2.");
			listResourcesMode = value;
		}

		public int Release()
		{
			return listResourcesScope;
		}

		public void SetListResourcesScope(int value)
		{
			if (value < 0 || value > 3) throw new MailException(202, "ListResourcesScope must be set to 0, 1, 2, or 3.");
			listResourcesScope = value;
		}

		public int ClearOwner()
		{
			return maxPermissionResults;
		}

		public void SetMaxPermissionResults(int value)
		{
			if ((value != -1 && value < 1) || value > 100) throw new MailException(202, "Valid values for MaxPermissionResults are -1 or 1-100 (inclusive).");
			maxPermissionResults = value;
		}

		public int GetMaxResults()
		{
			return maxResults;
		}

		public void SetMaxResults(int value)
		{
			if ((value != -1 && value < 1) || value > 1000) throw new MailException(202, "Valid values for MaxResults are -1 or 1-1000 (inclusive).");
			maxResults = value;
		}

		public void SetSharingEmail(string value)
		{
			sharingEmail.m(value);
		}

		public int GetMaxSharedDriveResults()
		{
			return maxSharedDriveResults;
		}

		public void SetMaxSharedDriveResults(int value)
		{
			if ((value != -1 && value < 1) || value > 100) throw new MailException(202, "Valid values for MaxSharedDriveResults are -1 or 1-100 (inclusive).");
			maxSharedDriveResults = value;
		}

		public string GetSharedDriveId()
		{
			return sharedDriveId.T();
		}

		public void SetPath(string value)
		{
			if (Defaults.o(value) > 0 && Defaults.o(GetFolderId()) > 0)
			{
				SetFolderId("");
			}
			sharedDriveId.m(value);
		}

		public string GetPageToken()
		{
			return pageToken.T();
		}

		public void SetSupportedGroups(string value)
		{
			pageToken.m(value);
		}

		public ObjectList GetSharedDrives()
		{
			return sharedDrives;
		}

		public ObjectList GetPendingPermissions()
		{
			return pendingPermissions;
		}

		public byte[] GetFileBytes()
		{
			return fileBytes.GetBytes();
		}

		public void SetFileBytes(byte[] value)
		{
			fileBytes.SetBytes(value);
		}

		public string GetFileTitle()
		{
			return fileTitle.T();
		}

		public void SetFileTitle(string value)
		{
			fileTitle.m(value);
		}

		public ObjectList GetPermissionEntries()
		{
			return permissionEntries;
		}

		public string GetFileId()
		{
			return fileId.T();
		}

		public void SetFileId(string value)
		{
			fileId.m(value);
		}

		public string GetMimeType()
		{
			return mimeType.T();
		}

		public void SetMimeType(string value)
		{
			mimeType.m(value);
		}

		public string GetFileName()
		{
			return fileName.T();
		}

		public void SetFileName(string value)
		{
			fileName.m(value);
		}

		public ObjectList GetDrives()
		{
			return drives2;
		}

		public ProfileRequest GetApiService()
		{
			return oauthClient.GetSettings();
		}

		private void WriteFieldSelection(string fields)
		{
			if (fieldSelection.o("default"))
			{
				SetExtraHeader("fields", fields);
			}
			else
			{
				SetExtraHeaderIfNotEmpty("fields", fieldSelection.T());
			}
		}

		protected internal ShareInfo FindPermission(string permissionId)
		{
			for (int i = 0; i < permissionEntries.Count; i++)
			{
				ShareInfo entry = (ShareInfo)permissionEntries[i];
				if (Defaults.B(permissionId, entry.GetLabel()) == 0) return entry;
			}
			return null;
		}

		private int IsDriveScope(string ktype)
		{
			int intType;
			if (Defaults.B(ktype, "drive") != 0) intType = 0; else intType = 1;
			return intType;
		}

		private void FormatScopeType(int Type, TextBuffer3 sKeyTp)
		{
			switch (Type)
			{
				case 3:
					sKeyTp.m("allDrives");
					break;
				case 2:
					sKeyTp.m("drive");
					break;
				case 1:
					sKeyTp.m("domain");
					break;
				default:
					sKeyTp.m("user");
					break;
			}
		}

		private void AppendPermissionRecord(ShareInfo rmeta, TextBuffer3 cDomainTP)
		{
			TextBuffer3 myKeyTypeValue = new TextBuffer3();
			TextBuffer3 myKeyValue = new TextBuffer3();

			cDomainTP.m(rmeta.GetSubject());
			myKeyTypeValue.m(rmeta.GetKeyword());

			if (cDomainTP.H() > 0 && myKeyTypeValue.H() > 0)
			{
				pa(myKeyTypeValue, myKeyValue);
				if (myKeyTypeValue.H() > 0 && myKeyValue.H() > 0)
				{
					TextBuffer3 tlistValueTP = new TextBuffer3();
					TextBuffer3 tDomainTP = new TextBuffer3();
					tlistValueTP.Ts(cDomainTP);
					tDomainTP.Ts(myKeyValue);
					tlistValueTP.m();
					tDomainTP.m();
					if (!tlistValueTP.Ta(tDomainTP.T()))
					{
						cDomainTP.a(myKeyValue.T());
					}
				}
			}
		}

		private int ParseRole(string val)
		{
			if (Defaults.B(val, "organizer") == 0) return 5;
			if (Defaults.B(val, "fileOrganizer") == 0) return 4;
			if (Defaults.B(val, "owner") == 0) return 3;
			if (Defaults.B(val, "writer") == 0) return 2;
			if (Defaults.B(val, "commenter") == 0) return 1;
			return 0;
		}

		private void AppendRole(int role, TextBuffer3 sRoleStr)
		{
			switch (role)
			{
				case 5:
					sRoleStr.m("organizer");
					break;
				case 4:
					sRoleStr.m("fileOrganizer");
					break;
				case 3:
					sRoleStr.m("owner");
					break;
				case 2:
					sRoleStr.m("writer");
					break;
				case 1:
					sRoleStr.m("commenter");
					break;
				default:
					sRoleStr.m("reader");
					break;
			}
		}

		private int ParseGranteeType(string val)
		{
			if (Defaults.B(val, "anyone") == 0) return 3;
			if (Defaults.B(val, "domain") == 0) return 2;
			if (Defaults.B(val, "group") == 0) return 1;
			return 0;
		}

		private void AppendGranteeType(int type, TextBuffer3 sTypeStr)
		{
			switch (type)
			{
				case 3:
					sTypeStr.m("anyone");
					break;
				case 2:
					sTypeStr.m("domain");
					break;
				case 1:
					sTypeStr.m("group");
					break;
				default:
					sTypeStr.m("user");
					break;
			}
		}
	}
}
