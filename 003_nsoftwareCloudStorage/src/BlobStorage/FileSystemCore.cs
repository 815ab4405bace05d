using System;
namespace BlobStorage
{
	/**
	* This class provides access to the Dropbox API:
	*
	* 		api.dropboxapi.com
	* 		content.dropboxapi.com
	* 		notify.dropboxapi.com
	*
	* Resources can be addressed by their path or by their identifier ("id:").
	* The list methods make it easy to determine the identifiers of a folder's contents.
	*/
	internal class FileSystemCore : JsonNodeBase, ISharedLinkListEvents, IBaseTransferEvents, ISslEvents
	{
		private bool allowCopySharedFolders = false;
		private bool allowFolderDownloads;
		private bool allowOwnershipTransfers;
		private int createLinkVisibility;
		private int downloadType;
		private bool includeDeleted;
		private bool includeMounted;
		private int listRevisionsMode;
		private int maxResults;
		private int maxRevisionResults;
		private int maxSearchResults;
		private bool muteFileUploads;
		private bool permanentlyDelete;
		private bool recurseSubfolders;
		private bool renameIfExists;
		private int searchMode;
		private bool searchFilenameOnly;
		private int thumbnailFormat;
		private int thumbnailMode;
		private int thumbnailSize;
		private OAuthSettings2 oauth;
		private bool noAuthHeader;
		private bool noContentType;
		private bool skipQueryParams;
		private int lastListMode;
		private DropboxAccountInfo account = new DropboxAccountInfo();
		private ObjectList2 queryParams = new ObjectList2();
		private ObjectList2 resources = new ObjectList2();
		private ObjectList2 sharedLinks = new ObjectList2();
		private TextBuffer authorization = new TextBuffer();
		private TextBuffer listMarker = new TextBuffer();
		private TextBuffer createLinkExpiration = new TextBuffer();
		private TextBuffer createLinkPassword = new TextBuffer();
		private TextBuffer dateFormat = new TextBuffer();
		private TextBuffer ifRevision = new TextBuffer();
		private TextBuffer nextChangeMarker = new TextBuffer();
		private ByteBuffer4 requestData = new ByteBuffer4();
		private TextBuffer recursiveMarker = new TextBuffer();
		private TextBuffer fileCategories = new TextBuffer();
		private TextBuffer fileExtensions = new TextBuffer();
		private TextBuffer searchMarker = new TextBuffer();
		private TextBuffer sharedLinksMarker = new TextBuffer();
		private TextBuffer clientModifiedTime = new TextBuffer();
		private TextBuffer uploadSessionId = new TextBuffer();
		private ISharedLinkListEvents events = null;
		/*
		 * Creates an instance of the component.
		 */
		public FileSystemCore(object owner, object context) : base(owner , context)
		{
			if (owner is ISharedLinkListEvents) events = (ISharedLinkListEvents) owner;
			oauth = new OAuthSettings2(null, context, this);
			oauth.ConfigureRequest("https://www.dropbox.com/oauth2/authorize", "https://api.dropboxapi.com/oauth2/token", "");
			ResetFields();
		}

		/*
		 * Private methods.
		 */
		private void ResetFields()
		{
			this.allowCopySharedFolders = false;
			allowFolderDownloads = false;
			allowOwnershipTransfers = false;
			createLinkVisibility = 0;
			downloadType = 0;
			noAuthHeader = false;
			noContentType = false;
			skipQueryParams = false;
			includeDeleted = false;
			includeMounted = true;
			
			this.lastListMode = -1;
			listRevisionsMode = 0;
			maxResults = -1;
			maxRevisionResults = -1;
			maxSearchResults = -1;
			muteFileUploads = false;
			permanentlyDelete = false;
			recurseSubfolders = false;
			renameIfExists = false;
			searchMode = 0;
			searchFilenameOnly = false;
			thumbnailFormat = 0;
			thumbnailMode = 0;
			thumbnailSize = 1;
			this.SetContentType("application/json");

			this.account.Reset();
			this.listMarker.Clear();
			this.createLinkExpiration.Clear();
			this.createLinkPassword.Clear();
			this.dateFormat.Clear();
			this.ifRevision.Clear();
			this.nextChangeMarker.Clear();
			this.queryParams.Clear();
			this.resources.Clear();
			this.requestData.Clear();
			this.recursiveMarker.Clear();
			this.fileCategories.Clear();
			this.fileExtensions.Clear();
			this.searchMarker.Clear();
			this.sharedLinks.Clear();
			this.sharedLinksMarker.Clear();
			this.clientModifiedTime.Clear();
			this.uploadSessionId.Clear();
			this.authorization.Clear();
			oauth.ConfigureRequest("https://www.dropbox.com/oauth2/authorize", "https://api.dropboxapi.com/oauth2/token", "");
		}
		public DropboxAccountInfo GetAccount()
		{
			return account;
		}

		public override void SetAuthorization(string value)
		{
			authorization.Set(value);
			base.SetAuthorization(value);
		}

		public override string GetAuthorization()
		{
			return authorization.GetString();
		}

		/**
		 * The cursor for continuing a folder listing.
		 * 
 		 *
		 * This is set after listing a folder that has more results, then the subsequent call continues from the next page of results.
		 */
		public string GetListMarker()
		{
			return listMarker.GetString();
		}
		public void Get(string value)
		{
			if (this.GetLength(value) > 0 && this.GetLength(GetNextChangeMarker()) > 0)
			{
				DeleteEntry("");
			}
			listMarker.Set(value);
		}
		/**
		 * The access level for a created shared link.
		 * 
 		 *
		 * This setting defaults to 0 (public) and must be set to 2 (password-protect) if including a 
 		 * LinkPassword when creating a shared link.
		 */
		public int GetCreateLinkVisibility()
		{
			return createLinkVisibility;
		}
		public void SetCreateLinkVisibility(int value)
		{
			if (value < 0 || value > 2)
				throw new MailProtocolException(202, "CreateLinkVisibility must be set to 0, 1, or 2.");
			createLinkVisibility = value;
		}

		/**
		 * The kind of download performed for a file.
		 * 
 		 *
		 * This setting defaults to 0, meaning the file contents are downloaded. Set this to 1
		 * to download a thumbnail or to 2 to download a preview.
		 */
		public int GetDownloadType()
		{
			return downloadType;
		}
		public void SetDownloadType(int value)
		{
			if (value < 0 || value > 2)
				throw new MailProtocolException(202, "DownloadType must be set to 0, 1, or 2.");
			downloadType = value;
		}

		/**
		 * The valid identifier of a revision for the target path.
		 * 
 		 *
		 * This setting should be used to avoid write/write conflicts. If the revision given does not match
		 * the latest revision of the specified resource, the update is rejected and a version conflict error is resulted.
		 */
		public string GetIfRevision()
		{
			return ifRevision.GetString();
		}
		public void Head(string value)
		{
			if (this.GetLength(value) > 0 && !IsRevision(value))
				throw new MailProtocolException(202, "Invalid revision Id, must start with \"rev:\".");
			ifRevision.Set(value);
		}

		/**
		 * Specifies how revisions of a file are looked up.
		 * 
 		 *
		 * This setting defaults to 0, which means the mode is chosen from the given resource (1 for a path, 2 for an identifier).
		 */
		public int ClientId()
		{
			return listRevisionsMode;
		}
		public void SetListRevisionsMode(int value)
		{
			if (value < 0 || value > 2)
				throw new MailProtocolException(202, "ListRevisionsMode must be set to 0, 1, or 2.");
			listRevisionsMode = value;
		}

		/**
		 * The maximum number of entires to retrieve.
		 * 
 		 *
		 * This setting specifies the maximum number of results to retrieve and should be set to -1 when disabled, otherwise set to 1-2000 (inclusive).
		 */
		public int GetChildren()
		{
			return maxResults;
		}
		public void SetMaxResults(int value)
		{
			if ((value != -1 && value < 1) || value > 2000)
				throw new MailProtocolException(202, "Valid values for MaxResults are -1 or 1-2000 (inclusive).");
			maxResults = value;
		}

		/**
		 * Maximum number of revisions to fetch for each file version.
		 * 
 		 *
		 * This setting specifies the maximum number of results to retrieve and should be set to -1 when disabled, otherwise set to 1-100 (inclusive).
		 */
		public int GetMaxRevisionResults()
		{
			return maxRevisionResults;
		}
		public void SetMaxRevisionResults(int value)
		{
			if ((value != -1 && value < 1) || value > 100)
				throw new MailProtocolException(202, "Valid values for MaxRevisionResults are -1 or 1-100 (inclusive).");
			maxRevisionResults = value;
		}

		/**
		 * The maximum number of entires to retrieve.
		 * 
 		 *
		 * This setting specifies the maximum number of results to retrieve and should be set to -1 when disabled, otherwise set to 1-1000 (inclusive).
		 */
		public int GetMaxSearchResults()
		{
			return maxSearchResults;
		}
		public void SetMaxSearchResults(int value)
		{
			if ((value != -1 && value < 1) || value > 1000)
				throw new MailProtocolException(202, "Valid values for MaxSearchResults are -1 or 1-1000 (inclusive).");
			maxSearchResults = value;
		}

		/**
		 * The marker used to continue retrieving folder changes.
		 * 
 		 *
		 * This field is required when listening for folder changes.
		 */
		public string GetNextChangeMarker()
		{
			return nextChangeMarker.GetString();
		}
		public void DeleteEntry(string value)
		{
			if (this.GetLength(value) > 0 && this.GetLength(GetListMarker()) > 0)
			{
				Get("");
			}
			nextChangeMarker.Set(value);
		}

		public ObjectList2 GetQueryParams()
		{
			return this.queryParams;
		}

		/**
		 * Determines what happens if the resource exists at the destination path when copying/moving a resource.
		 * 
 		 *
		 * This setting defaults to False, meaning an error is thrown if a resource exists at the destination path.
		 * If set to True, Dropbox applies rename to the resource until there is no conflict.
		*/
		public bool GetRenameIfExists()
		{
			return renameIfExists;
		}
		public void SetRenameIfExists(bool value)
		{
			renameIfExists = value;
		}

		public byte[] iR()
		{
			return requestData.GetBytes();
		}
		public void Ck(byte[] value)
		{
			requestData.SetBytes(value);
		}

		/**
		 * The cursor for continuing a recursive folder listing.
		 * 
 		 *
		 * This is set after a recursive listing has more results, then the subsequent call continues from the next page of results.
		 */
		public string GetRecursiveMarker()
		{
			return recursiveMarker.GetString();
		}
		public void SetRecursiveMarker(string value)
		{
			recursiveMarker.Set(value);
		}

		public ObjectList2 GetResources()
		{
			return resources;
		}

		/**
		 * The desired search result file categories.
		 * 
 		 *
		 * This setting should contain category names delimited by comma. 
		 * Valid categories include image, document, pdf, spreadsheet, presentation, audio, video, folder, paper, and others.
		 */
		public string GetFileCategories()
		{
			return fileCategories.GetString();
		}
		public void SetFileCategories(string value)
		{
			fileCategories.Set(value);
		}

		/**
		 * The desired search result file extensions.
		 * 
 		 *
		 * This setting should contain file extensions delimited by comma.
		 */
		public string GetFileExtensions()
		{
			return fileExtensions.GetString();
		}
		public void SetFileExtensions(string value)
		{
			fileExtensions.Set(value);
		}

		/**
		 * The search mode used when performing searches.
		 * 
 		 *
		 * This setting defaults to 0, which means searches results include active files.
		 */
		public int GetSearchMode()
		{
			return searchMode;
		}
		public void SetSearchMode(int value)
		{
			if (value < 0 || value > 1)
				throw new MailProtocolException(202, "SearchMode must be set to 0 or 1.");
			searchMode = value;
		}

		/**
		 * The cursor for continuing a search.
		 * 
 		 *
		 * This is set after searching and has more results, then the subsequent Search call continues from the next page of results.
		 * Clear this setting at any time to start a new search.
		 */
		public string GetSearchMarker()
		{
			return searchMarker.GetString();
		}
		public void SetSearchMarker(string value)
		{
			searchMarker.Set(value);
		}

		/**
		 * Determines if the search results only consider filenames or if they also consider contents.
		 * 
 		 *
		 * This setting defaults to False, which means searches results include files with matching contents and filenames.
		 * When True, only results with matching filenames are returned.
		 */
		public bool GetSearchFilenameOnly()
		{
			return searchFilenameOnly;
		}
		public void SetSearchFilenameOnly(bool value)
		{
			searchFilenameOnly = value;
		}

		/**
		 * The cursor identifier used to continue retrieving the list of shared links.
		 * 
 		 *
		 * This is set after ListSharedLinks has more resources, then the subsequent ListSharedLinks call continues from the next page of results.
		 * Clear this setting at any time to start from the beginning of the account's share list.
		 */
		public string GetSharedLinksMarker()
		{
			return sharedLinksMarker.GetString();
		}
		public void SetSharedLinksMarker(string value)
		{
			sharedLinksMarker.Set(value);
		}

		/**
		 * The list of shared links in the response.
		 */
		public ObjectList2 GetSharedLinks()
		{
			return sharedLinks;
		}

		/**
		 * The image format used for thumbnail retrieval.
		 * 
 		 *
		 * This setting specifies the image format type to retrieve thumbnails in and should be one of the following:
		 * 0 (jpeg, default), 1 (png).
		 */
		public int GetThumbnailFormat()
		{
			return thumbnailFormat;
		}
		public void SetThumbnailFormat(int value)
		{
			if (value < 0 || value > 1)
				throw new MailProtocolException(202, "ThumbnailFormat must be set to 0 or 1");
			thumbnailFormat = value;
		}

		/**
		 * The thumbnail resize mode used for sizing resolutions.
		 * 
 		 *
		 * This setting specifies the resize mode to use when retrieving thumbnails and should be one of the following:
		 * 0 (strict, default), 1 (bestfit), 2 (fitone_bestfit).
		 */
		public int GetThumbnailMode()
		{
			return thumbnailMode;
		}
		public void SetThumbnailMode(int value)
		{
			if (value < 0 || value > 2)
				throw new MailProtocolException(202, "ThumbnailMode must be set to 0, 1, or 2.");
			thumbnailMode = value;
		}

		/**
		 * The thumbnail resize size.
		 * 
 		 *
		 * This setting specifies the resize size to use when retrieving thumbnails and should be one of the following:
		 * 0 (w32h32), 1 (w64h64, default), 2 (w128h128), 3 (w256h256), 4 (w480h320), 5 (w640h480), 6 (w960h640), 7 (w1024h768), 8 (w2048h1536).
		 */
		public int GetThumbnailSize()
		{
			return thumbnailSize;
		}
		public void SetThumbnailSize(int value)
		{
			if (value < 0 || value > 8)
				throw new MailProtocolException(202, "ThumbnailSize must be set to a value in the range 0-8 (inclusive).");
			thumbnailSize = value;
		}

		/**
		 * The upload session identifier for performing resumable uploads.
		 * 
 		 *
		 * This value is returned to the application from successfully creating an upload session and should be used to continue
		 * uploading portions (Fragments) of the Resource to the server via multiple calls to Upload.
		 */
		public string GetUploadSessionId()
		{
			return uploadSessionId.GetString();
		}
		public void SetUploadSessionId(string value)
		{
			uploadSessionId.Set(value);
		}

		/**
		 * OAuth component used to perform OAuth functions
		 * 
 		 *
		 */
		public ClientConfig GetOAuth()
		{
			return oauth.AccessTokenLifetime();
		}

		/*
		 * Public methods.
		 */
		public override void Reset()
		{
			base.Reset();
			ResetFields();
		}

		protected internal override string HandleProperty(ConfigEntry entry)
		{
			if (entry.NameEquals("AccountHomeNamespace") && entry.IsFlag())
			{
				return account.GetHomeNamespace();
			}
			else if (entry.NameEquals("AccountHomePath") && entry.IsFlag())
			{
				return account.GetHomePath();
			}
			else if (entry.NameEquals("AccountRootNamespace") && entry.IsFlag())
			{
				return account.GetRootNamespace();
			}
			else if (entry.NameEquals("AllowCopySharedFolders"))
			{
				if (entry.IsFlag())
					return (this.allowCopySharedFolders) ? "True" : "False";
				this.allowCopySharedFolders = entry.AsBool();
			}
			else if (entry.NameEquals("AllowFolderDownloads"))
			{
				if (entry.IsFlag())
					return (allowFolderDownloads) ? "True" : "False";
				allowFolderDownloads = entry.AsBool();
			}
			else if (entry.NameEquals("AllowOwnershipTransfers"))
			{
				if (entry.IsFlag())
					return (allowOwnershipTransfers) ? "True" : "False";
				allowOwnershipTransfers = entry.AsBool();
			}
			else if (entry.NameEquals("ClientModifiedTime"))
			{
				if (entry.IsFlag())
					return clientModifiedTime.GetString();
				clientModifiedTime.Set(entry.GetValue());
			}
			else if (entry.NameEquals("CreateLinkExpiration"))
			{
				if (entry.IsFlag())
					return createLinkExpiration.GetString();
				createLinkExpiration.Set(entry.GetValue());
			}
			else if (entry.NameEquals("CreateLinkPassword"))
			{
				if (entry.IsFlag())
					return createLinkPassword.GetString();
				createLinkPassword.Set(entry.GetValue());
			}
			else if (entry.NameEquals("CreateLinkVisibility"))
			{
				if (entry.IsFlag())
					return GetCreateLinkVisibility().ToString() ?? "";
				SetCreateLinkVisibility(entry.AsInt());
			}
			else if (entry.NameEquals("DateFormat"))
			{
				if (entry.IsFlag())
					return dateFormat.GetString();
				dateFormat.Set(entry.GetValue());
			}
			else if (entry.NameEquals("IfRevision"))
			{
				if (entry.IsFlag())
					return this.GetIfRevision();
				Head(entry.GetValue());
			}
			else if (entry.NameEquals("IncludeDeleted"))
			{
				if (entry.IsFlag())
					return (this.includeDeleted) ? "True" : "False";
				this.includeDeleted = entry.AsBool();
			}
			else if (entry.NameEquals("IncludeMounted"))
			{
				if (entry.IsFlag())
					return (includeMounted) ? "True" : "False";
				includeMounted = entry.AsBool();
			}
			else if (entry.NameEquals("ListRevisionsMode"))
			{
				if (entry.IsFlag())
					return ClientId().ToString() ?? "";
				SetListRevisionsMode(entry.AsInt());
			}
			else if (entry.NameEquals("MaxResults"))
			{
				if (entry.IsFlag())
					return this.GetChildren().ToString() ?? "";
				SetMaxResults(entry.AsInt());
			}
			else if (entry.NameEquals("MaxRevisionResults"))
			{
				if (entry.IsFlag())
					return GetMaxRevisionResults().ToString() ?? "";
				SetMaxRevisionResults(entry.AsInt());
			}
			else if (entry.NameEquals("MaxSearchResults"))
			{
				if (entry.IsFlag())
					return this.GetMaxSearchResults().ToString() ?? "";
				this.SetMaxSearchResults(entry.AsInt());
			}
			else if (entry.NameEquals("MuteFileUploads"))
			{
				if (entry.IsFlag())
					return (this.muteFileUploads) ? "True" : "False";
				this.muteFileUploads = entry.AsBool();
			}
			else if (entry.NameEquals("PermanentlyDelete"))
			{
				if (entry.IsFlag())
					return (this.permanentlyDelete) ? "True" : "False";
				this.permanentlyDelete = entry.AsBool();
			}
			else if (entry.NameEquals("RecurseSubfolders"))
			{
				if (entry.IsFlag())
					return (recurseSubfolders) ? "True" : "False";
				recurseSubfolders = entry.AsBool();
			}
			else if (entry.NameEquals("RenameIfExists"))
			{
				if (entry.IsFlag())
					return (this.GetRenameIfExists()) ? "True" : "False";
				this.SetRenameIfExists(entry.AsBool());
			}
			else if (entry.NameEquals("ThumbnailFormat"))
			{
				if (entry.IsFlag())
					return GetThumbnailFormat().ToString() ?? "";
				SetThumbnailFormat(entry.AsInt());
			}
			else if (entry.NameEquals("ThumbnailMode"))
			{
				if (entry.IsFlag())
					return (this.GetThumbnailMode()).ToString() ?? "";
				SetThumbnailMode(entry.AsInt());
			}
			else if (entry.NameEquals("ThumbnailSize"))
			{
				if (entry.IsFlag())
					return (this.GetThumbnailSize()).ToString() ?? "";
				SetThumbnailSize(entry.AsInt());
			}
			else
			{
				if ((oauth != null) && (oauth.IsOAuthSetting(entry)))
				{
					return oauth.ProcessSetting(entry);
				}

				if(entry.NameEquals("LogLevel")){

					if(entry.IsFlag())
						return base.HandleProperty(entry);

					oauth.ProcessSetting(entry);
					return base.HandleProperty(entry);
				}


				return base.HandleProperty(entry);
			}
			return "";
		}

		public void MoveEntry(string name, string value)
		{
			this.AddHeaderEntry(this.queryParams, name, value, false);
		}

		public void Authorize()
		{
			oauth.Authorize(true);
			base.SetAuthorization(oauth.GetAccessToken());
		}

		/**
		 * Copies the specified source path to the given destination path.
		 *
		 * @return the identifier of the copied resource
		 */
		public string SetCookie(string fromPath, string toPath)
		{
			TextBuffer from = new TextBuffer();
			TextBuffer to = new TextBuffer();
			this.NormalizePath("FromResource", fromPath, true, false, true, false, false, from);
			this.NormalizePath("ToResourcePath", toPath, true, true, renameIfExists, false, false, to);
			this.CopyOrMove(from.GetString(), to.GetString(), true);
			this.SetAuthorizationValue("/json/metadata/id");
			return GetText();
		}

		/**
		 * Creates a folder at the specified path.
		 * 
		 * @param FolderResourcePath path.
		 * <p> The folder path to create, which cannot already exist in the Dropbox.</p>
		 *
		 * @return the identifier of the new folder
		 */
		public string CreateFolder(string folderPath)
		{
			TextBuffer path = new TextBuffer();
			this.NormalizePath("NewFolderPath", folderPath, true, true, false, false, false, path);
			this.ResolveIdPath(path);
			this.ConfigurePrimary();
			base.primaryWriter.StartObject();
			WriteString("path", path.GetString());
			this.BuildRequest("autorename", renameIfExists);
			base.primaryWriter.EndObject();
			this.SendRequestText("https://api.dropboxapi.com/2/files/create_folder_v2", 2, base.primaryWriter.ToJson());
			this.SetAuthorizationValue("/json/metadata/id");
			return GetText();
		}

		/**
		 * Share a Dropbox resource and create a publicly accessible link to the file.
		 * 
		 * @param ResourcePath path.
		 * <p> The path of the resource to share.</p>
		 *
		 * @return the resulting URL for the shared link.
		 */
		public string CreateLink(string resourcePath)
		{
			TextBuffer path = new TextBuffer();
			this.NormalizePath("Resource", resourcePath, true, true, true, false, false, path);
			if (createLinkVisibility == 2 && this.createLinkPassword.GetLength() == 0)
				throw new MailProtocolException(202, "Must set CreateLinkPassword before calling this method when CreateLinkVisibility is set to 2.");
			this.ConfigurePrimary();
			base.primaryWriter.StartObject();
			WriteString("path", path.GetString());
			base.primaryWriter.StartProperty("settings");
			base.primaryWriter.StartObject();
			this.WriteVisibility(createLinkVisibility, path);
			WriteString("requested_visibility", path.GetString());
			path.Set((createLinkVisibility == 2) ? createLinkPassword.GetString() : "");
			this.WriteStringWithType("link_password", path.GetString(), 2);
			this.WriteStringWithType("expires", createLinkExpiration.GetString(), 2);
			base.primaryWriter.EndObject();
			base.primaryWriter.EndObject();
			this.SendRequestText("https://api.dropboxapi.com/2/sharing/create_shared_link_with_settings", 2, base.primaryWriter.ToJson());
			this.SetAuthorizationValue("/json/url");
			return GetText();
		}

		/**
		 * Deletes the resource or permanently deletes it depending on the mode set by PermanentlyDelete.
		 * 
		 * @param ResourcePath path.
		 * <p> The path of resource to delete.</p>
		 *
		 */
		public void DeleteResource(string resourcePath)
		{
			TextBuffer path = new TextBuffer();
			this.NormalizePath("Resource", resourcePath, true, true, true, false, false, path);
			this.ConfigurePrimary();
			base.primaryWriter.StartObject();
			WriteString("path", path.GetString());
			this.WriteStringWithType("parent_rev", ifRevision.Substring(4), 2);
			base.primaryWriter.EndObject();
			this.SendRequestText((permanentlyDelete) ? "https://api.dropboxapi.com/2/files/permanently_delete" : "https://api.dropboxapi.com/2/files/delete_v2", 2, base.primaryWriter.ToJson());
		}

		/**
		 * Downloads the specified resource.
		 * 
		 * @param ResourcePath path.
		 * <p> The path of resource to retrieve. If the path is a folder and AllowFolderDownloads is True, then the associated Dropbox folder is downloaded.</p>
		 *
		 */
		public void DownloadResource(string resourcePath)
		{
			TextBuffer path = new TextBuffer();
			this.NormalizePath("Resource", resourcePath, true, true, true, true, false, path);
			FileEntry entry = new FileEntry();
			this.GetResourceInfo(path.GetString(), entry);
			bool isFolder = entry.GetEntryType() == 1;
			if (isFolder && !allowFolderDownloads)
				throw new MailProtocolException(607, "The AllowDownloadFolders configuration " +
					"setting must be enabled before attempting to download a " +
					"folder resource.");

			bool isExport = !isFolder && this.GetLength(entry.GetExportAs()) > 0;
			this.ConfigurePrimary();
			base.primaryWriter.StartObject();
			WriteString("path", path.GetString());
			if (!isFolder && downloadType == 1)
			{
				this.WriteThumbnailFormat(thumbnailFormat, path);
				WriteString("format", path.GetString());
				this.WriteThumbnailMode(thumbnailMode, path);
				WriteString("mode", path.GetString());
				this.WriteThumbnailSize(thumbnailSize, path);
				WriteString("size", path.GetString());
			}
			base.primaryWriter.EndObject();
			this.AddExtraHeader("arg", base.primaryWriter.ToJson());
			if (isFolder)
			{
				this.DownloadFrom("https://content.dropboxapi.com/2/files/download_zip", false);
			}
			else
			{
				if (isExport && LocalFile.Length() > 0 && (this.DownloadStream == null))
				{
					TextBuffer extension = new TextBuffer();
					TextBuffer localName = new TextBuffer();
					extension.Set(".");
					extension.Append(entry.GetExportAs());
					extension.ToLowerInPlace();
					localName.Set(LocalFile.GetText());
					localName.ToLowerInPlace();
					if (!localName.EndsWith(extension.GetString()))
					{
						LocalFile.Append(".");
						LocalFile.Append(entry.GetExportAs());
						this.OnLocalFileChanged(LocalFile);
					}
				}
				switch (downloadType)
				{

					case 0:
						this.DownloadFrom((isExport) ? "https://content.dropboxapi.com/2/files/export" : "https://content.dropboxapi.com/2/files/download", !isExport);
						break;
					case 1:
						this.DownloadFrom("https://content.dropboxapi.com/2/files/get_thumbnail", false);
						break;
					case 2:
						this.DownloadFrom("https://content.dropboxapi.com/2/files/get_preview", false);
						break;
				}
			}
		}

		/**
		 * Gets the current information about the authenticated account.
		 */
		public void GetAccountInfo()
		{
			try
			{
				this.LogEnabled = true;
				this.ClearLogBuffers();
				account.Reset();
				noContentType = true;
				this.SendRequestText("https://api.dropboxapi.com/2/users/get_current_account", 2, "");
				this.ParseAccount(account);
				noContentType = true;
				this.SendRequestText("https://api.dropboxapi.com/2/users/get_space_usage", 2, "");
				this.ParseSpaceUsage(account);
			}
			finally
			{
				this.LogEnabled = false;
			}
		}

		/**
		 * Retrieves the latest change marker for a Dropbox Folder resource.
		 * 
		 * @param FolderResourcePath path.
		 * <p> The path of the Dropbox Folder for which to retrieve the latest cursor.</p>
		 *
		 */
		public void GetLatestChangeMarker(string folderPath)
		{
			TextBuffer path = new TextBuffer();
			this.NormalizePath("FolderResource", folderPath, true, true, true, false, true, path);
			TextBuffer url = new TextBuffer();
			url.Set("https://api.dropboxapi.com/2/files/list_folder");
			url.Append("/get_latest_cursor");
			this.ConfigurePrimary();
			base.primaryWriter.StartObject();
			WriteString("path", path.GetString());
			this.BuildRequest("recursive", recurseSubfolders);
			this.BuildRequest("include_deleted", includeDeleted);
			this.BuildRequest("include_mounted_folders", includeMounted);
			if (maxResults > 0)
			{
				this.WriteInt("limit", maxResults);
			}
			base.primaryWriter.EndObject();
			this.SendRequestText(url.GetString(), 2, base.primaryWriter.ToJson());
			DeleteEntry(HasPath("/json/cursor") ? GetText() : "");
		}

		/**
		 * Lists the specified resource.
		 * 
		 * @param ResourcePath path.
		 * <p> The path of Resource to List.</p>
		 *
		 */
		public void ListResource(string resourcePath)
		{
			TextBuffer path = new TextBuffer();
			this.NormalizePath("Resource", resourcePath, true, true, true, true, false, path);
			FileEntry entry = new FileEntry();
			this.GetMetadata(path.GetString(), entry);
			this.resources.Clear();
			this.resources.Add(entry);
			this.FireResourceList(entry.GetId(), entry.GetName(), entry.GetPath(), entry.GetEntryType(), entry.GetModifiedTime(), entry.GetSize(), entry.GetSharingAccess(), entry.GetRevision(), entry.GetContentHash(), entry.IsDeleted());
		}

		/**
		 * Lists the contents of the given folder resource.
		 * 
		 * @param FolderResourcePath path.
		 * <p> The path of folder Resource to List. This path cannot be a file.</p>
		 *
		 */
		public void ListFolder(string folderPath)
		{
			TextBuffer path = new TextBuffer();
			this.NormalizePath("FolderResource", folderPath, true, true, true, false, true, path);
			this.ListEntries(0, path.GetString(), "");
		}

		/**
		 * Lists the folder resources recursively starting at specified folder.
		 * 
		 * @param FolderResourcePath path.
		 * <p> The path of folder Resource to List. This path cannot be a file.</p>
		 *
		 */
		public void ListFolderRecursive(string folderPath)
		{
			TextBuffer path = new TextBuffer();
			this.NormalizePath("FolderResource", folderPath, true, true, true, false, true, path);
			this.ListEntries(1, path.GetString(), "");
		}

		/**
		 * Lists all the revisions for the given file resource. 
		 * 
		 * @param FileResourcePath path.
		 * <p> The path of resource Resource to List. This path cannot be a folder.</p>
		 *
		 */
		public void ListRevisions(string filePath)
		{
			TextBuffer path = new TextBuffer();
			this.NormalizePath("FileResource", filePath, true, true, true, false, false, path);
			this.ListEntries(2, path.GetString(), "");
		}

		/**
		 * Lists share links visible to the authenticated account.
		 * 
		 * @param <Resource> path.
		 * <p> An option parameter used to filter the returned the share list for links only visible for the specified resource.</p>
		 *
		 */
		public void ListSharedLinks(string resourcePath)
		{
			TextBuffer path = new TextBuffer();
			this.NormalizePath("Resource", resourcePath, true, true, true, false, true, path);
			this.ConfigurePrimary();
			if (this.sharedLinksMarker.GetLength() > 0)
			{
				base.primaryWriter.StartObject();
				WriteString("cursor", sharedLinksMarker.GetString());
				base.primaryWriter.EndObject();

			}
			else if (path.GetLength() > 0)
			{
				base.primaryWriter.StartObject();
				WriteString("path", path.GetString());
				base.primaryWriter.EndObject();
			}
			else
			{
				noContentType = true;
			}
			this.SendRequestText("https://api.dropboxapi.com/2/sharing/list_shared_links", 2, base.primaryWriter.ToJson());
			if (!AccumulatePages || this.sharedLinksMarker.GetLength() == 0)
			{
				sharedLinks.Clear();
			}
			this.ParseSharedLinks();
			this.SetSharedLinksMarker((HasPath("/json/has_more") && IsTrueLiteral() && HasPath("/json/cursor")) ? GetText() : "");
		}

		/**
		 * Moves the specified source path to the given destination path.
		 * 
		 * @param ResourcePath copyFromPath.
		 * <p> The source path of the resource to move. This path may specify a file or folder.</p>
		 * @param ResourcePath moveToPath.
		 * <p> The destination path of the move folder.</p>
		 *
		 */
		public void AppendPath(string fromPath, string toPath)
		{
			TextBuffer from = new TextBuffer();
			TextBuffer to = new TextBuffer();
			this.NormalizePath("FromResource", fromPath, true, false, true, false, false, from);
			this.NormalizePath("ToResourcePath", toPath, true, true, renameIfExists, false, false, to);
			this.CopyOrMove(from.GetString(), to.GetString(), false);
		}

		/**
		 * Restores the specified file resource to an older version.
		 * 
		 * @param Resource revision.
		 * <p> The file revision to restore. This value  must start with the prefix 'rev:'.</p>
		 * @param ResourcePath restoreToPath.
		 * <p> The destination path of where to restore the file.</p>
		 *
		 */
		public string RestoreResource(string revisionId, string restoreToPath)
		{
			TextBuffer revision = new TextBuffer();
			TextBuffer path = new TextBuffer();
			this.NormalizePath("Revision", revisionId, false, false, false, true, false, revision);
			this.NormalizePath("ToResourcePath", restoreToPath, true, false, false, false, false, path);
			revision.RemoveFirst(4);
			this.ConfigurePrimary();
			base.primaryWriter.StartObject();
			WriteString("rev", revision.GetString());
			WriteString("path", path.GetString());
			base.primaryWriter.EndObject();
			this.SendRequestText("https://api.dropboxapi.com/2/files/restore", 2, base.primaryWriter.ToJson());
			this.SetAuthorizationValue("/json/id");
			return GetText();
		}

		/**
		 * Revokes a specified shared link.
		 * 
		 * @param SharedLink path.
		 * <p> The URL for the shared link to be revoked.</p>
		 *
		 */
		public void RevokeLink(string sharedLink)
		{
			this.CheckValuePresent(sharedLink, "Invalid value provided for SharedLink.");
			this.ConfigurePrimary();
			base.primaryWriter.StartObject();
			WriteString("url", sharedLink);
			base.primaryWriter.EndObject();
			this.SendRequestBytes("https://api.dropboxapi.com/2/sharing/revoke_shared_link", 2, base.primaryWriter.ToJson(), false);
		}

		/**
		 * Performs a search for files and folders.
		 * 
		 * @param FolderResourcePath path.
		 * <p> The folder to search in.</p>
		 * @param SearchValue.
		 * <p> The characters or phrases to search for.</p>
		 *
		 */
		public void Search(string folderPath, string searchValue)
		{
			TextBuffer path = new TextBuffer();
			this.NormalizePath("FolderResource", folderPath, true, true, true, false, true, path);
			this.ListEntries(3, path.GetString(), searchValue);
		}

		/**
		 * Generic API call to the Dropbox service endpoint.
		 * 
		 * @param HTTPMethod method.
		 * <p> The method of the call; should be 'POST' or 'GET' as specified by the documentation.</p>
		 * @param FullResourcePath requestPath.
		 * <p> The path of the call, relative to the API root.</p>
		 * @param  data.
		 * <p> Any additional request data.</p>
		 *
		 */
		public void SendCustomRequest(string httpMethod, string requestPath, string data)
		{
			int method = this.ParseHttpMethod(httpMethod, 2);
			if (method != 1 && !(method == 2))
				throw new MailProtocolException(202, "HttpMethod must be GET or POST.");
			if (this.GetLength(requestPath) == 0)
				throw new MailProtocolException(202, "RequestPath must not be empty.");
			TextBuffer url = new TextBuffer();

			url.Set("https://api.dropboxapi.com/2");
			if (!(requestPath[0] == '/'))
			{
				url.AppendChar('/');
			}
			url.Append(requestPath);
			if (this.GetLength(data) == 0)
				noContentType = true;
			this.BeginTransferCore(false, -1, false);
			this.SendRequestBytes(url.GetString(), method, data, false);
			this.ProcessRequestData(requestData, false);
			if (this.GetResponseState())
			{
				TextBuffer response = new TextBuffer();
				GetResponseText(response);
				this.OnResponseReceived(response);
			}
		}

		/**
		 * Creates and uploads a file.
		 * 
		 * @param NewFileResourcePath path.
		 * <p> The path of the file to create.</p>
		 *
		 */
		public string UploadFile(string filePath)
		{
			TextBuffer mode = new TextBuffer();
			if (ifRevision.GetLength() > 0)
			{
				mode.Set("update");
			}
			else if (!renameIfExists && Overwrite)
			{
				mode.Set("overwrite");
			}
			else
			{
				mode.Set("add");
			}
			TextBuffer path = new TextBuffer();
			this.NormalizePath("NewFileResource", filePath, true, true, !mode.IsEqual("add"), false, false, path);
			this.UploadCore(path.GetString(), mode.GetString());
			this.SetAuthorizationValue("/json/id");
			return GetText();
		}

		/**
		 * Listens for folder changes.
		 * 
		 * @param int timeout.
		 * <p> The timeout value as noted by the last reply from the server.</p>
		 *
		 */
		public bool WaitForChanges(int timeout)
		{
			if (timeout < 30 || timeout > 480)
				throw new MailProtocolException(202, "Timeout must be a value in the range 30-480 (inclusive).");
			if (this.nextChangeMarker.GetLength() == 0)
				throw new MailProtocolException(202, "NextChangeMarker must be populated before calling this method.");

			this.ConfigurePrimary();
			base.primaryWriter.StartObject();
			WriteString("cursor", nextChangeMarker.GetString());
			this.WriteInt("timeout", timeout);
			base.primaryWriter.EndObject();
			bool changed = false;
			int savedTimeout = ((ITimeoutSettings)this).GetTimeout();
			try
			{
				this.SetTimeout(timeout + 90);
				this.noAuthHeader = true;
				this.SendRequestText("https://notify.dropboxapi.com/2/files/list_folder/longpoll", 2, base.primaryWriter.ToJson());
				changed = this.HasPath("/json/changes") && this.IsTrueLiteral();
			}
			finally
			{
				this.SetTimeout(savedTimeout);
			}
			return changed;
		}

		/*
		 * Private methods.
		 */
		private void BuildUploadArgs(string path, string mode, long offset, TextBuffer result)
		{
			this.ConfigurePrimary();
			base.primaryWriter.StartObject();
			if (offset > 0 && this.DeferRequest)
			{
				if (this.uploadSessionId.GetLength() == 0)
					throw new MailProtocolException(508, "UploadSessionId must be set before attempting to commit a resumable upload.");

				base.primaryWriter.StartProperty("cursor");
				base.primaryWriter.StartObject();
				WriteString("session_id", uploadSessionId.GetString());
				base.WriteLong("offset", offset);
				base.primaryWriter.EndObject();
				base.primaryWriter.StartProperty("commit");
				base.primaryWriter.StartObject();
			}
			WriteString("path", path);
			if (this.CompareOrdinal(mode, "update") == 0)
			{
				base.primaryWriter.StartProperty("mode");
				base.primaryWriter.StartObject();
				this.WriteString(".tag", mode);
				this.WriteString("update", ifRevision.Substring(4));
				base.primaryWriter.EndObject();
			}
			else
			{
				this.WriteString("mode", mode);
			}
			this.BuildRequest("autorename", renameIfExists);
			this.WriteStringWithType("client_modified", this.ConvertDate(clientModifiedTime.GetString(), dateFormat.GetString(), "yyyy-MM-ddTHH:mm:ssZ"), 2);
			this.BuildRequest("mute", muteFileUploads);
			base.primaryWriter.EndObject();
			if (offset > 0 && this.DeferRequest)
			{
				base.primaryWriter.EndObject();
			}
			result.Set(base.primaryWriter.ToJson());
		}

		private void NormalizePath(string name, string value, bool addSlash, bool allowIdPath, bool allowId, bool allowRevision, bool allowEmpty, TextBuffer result)
		{
			TextBuffer text = new TextBuffer();
			text.Set(value);
			if (text.GetLength() > 0 && text.CharAt(text.GetLength() - 1) == '/')
			{
				text.SubstringInPlace(0, text.GetLength() - 1);
			}
			if (allowEmpty && text.GetLength() == 0 || allowIdPath && this.IsIdPath(text.GetString()) || allowId && this.IsId(text.GetString()) || allowRevision && this.IsRevision(text.GetString()))
			{
				result.Set(text.GetString());
			}
			else
			{
				if (addSlash && text.GetLength() > 0)
				{
					if (!(text.CharAt(0) == '/'))
					{
						result.Set("/");
					}
					result.Append(text.GetString());
					if (IsValidPath(result.GetString()))
						return;

					result.Clear();
				}
				text.Format("Invalid value \"%s\" provided for the '%s' parameter.", value, name);
				throw new MailProtocolException(604, text.GetString());
			}
		}
		private void CopyOrMove(string fromPath, string toPath, bool copy)
		{
			this.ConfigurePrimary();
			base.primaryWriter.StartObject();
			this.WriteString("from_path", fromPath);
			this.WriteString("to_path", toPath);
			this.BuildRequest("autorename", renameIfExists);
			this.BuildRequest((copy) ? "allow_shared_folder" : "allow_ownership_transfer", copy ? allowCopySharedFolders : allowOwnershipTransfers);
			base.primaryWriter.EndObject();
			this.SendRequestText((copy) ? "https://api.dropboxapi.com/2/files/copy_v2" : "https://api.dropboxapi.com/2/files/move_v2", 2, base.primaryWriter.ToJson());
		}

		private void DownloadFrom(string url, bool resume)
		{
			TextBuffer headers = new TextBuffer();
			TextBuffer savedHeaders = new TextBuffer();
			try
			{
				savedHeaders.Set(this.GetOtherHeaders());
				this.ResumeDownloadIfNeeded(resume);
				if (this.StartByte > 0)
				{
					headers.Set(this.GetOtherHeaders());
					if (headers.GetLength() > 0 && !headers.EndsWith("\r\n"))
					{
						headers.Append("\r\n");
					}
					headers.Append("Range: bytes=");
					headers.AppendLong(this.StartByte);
					headers.Append("-\r\n");
					SetOtherHeaders(headers.GetString());
				}
				this.noContentType = true;
				this.Download(resume);
				this.SendRequestBytes(url, 2, "", false);
			}
			finally
			{
				this.SetOtherHeaders(savedHeaders.GetString());
				this.RestartTransfer();
			}
			this.ProcessRequestData(requestData, resume);
		}

		private FileEntry FindCachedResource(string resource)
		{
			if (this.GetLength(resource) == 0)
				return null;

			for (int index = 0; index < this.resources.Count; index++)
			{
				FileEntry entry = (FileEntry) resources[index];
				if ((this.CompareOrdinal(resource, entry.GetId()) == 0 || this.CompareIgnoreCase(resource, entry.GetPath()) == 0) || this.CompareOrdinal(resource, entry.GetRevision()) == 0)
					return entry;
			}
			return null;
		}

		private void GetResourceInfo(string resource, FileEntry result)
		{
			FileEntry cached = FindCachedResource(resource);
			if (cached != null)
			{
				result.CopyFrom(cached);
			}
			else
			{
				GetMetadata(resource, result);
			}
		}

		private string ConvertDate(string value, string fromFormat, string toFormat)
		{
			if (this.GetLength(value) == 0 || this.GetLength(fromFormat) == 0 || this.GetLength(toFormat) == 0)
				return value;
			Clock2 clock = new Clock2(value, fromFormat);
			return clock.FormatAs(toFormat);
		}

		private int ParseAccountType(string value)
		{
			if (this.CompareOrdinal(value, "basic") == 0)
				return 0;
			if (this.CompareOrdinal(value, "pro") == 0)
				return 1;
			return 2;
		}

		private int ParseVisibility(string value)
		{
			if (this.CompareOrdinal(value, "public") == 0)
				return 0;
			if (this.CompareOrdinal(value, "team_only") == 0)
				return 1;
			if (this.CompareOrdinal(value, "password") == 0)
				return 2;
			if (this.CompareOrdinal(value, "team_and_password") == 0)
				return 3;
			return 4;
		}

		private void WriteVisibility(int visibility, TextBuffer result)
		{
			switch (visibility)
			{

				case 1:
					result.Set("team_only");
					break;
				case 2:
					result.Set("password");
					break;
				case 3:
					result.Set("team_and_password");
					break;
				case 4:
					result.Set("shared_folder_only");
					break;
				default:
					result.Set("public");
					break;
			}
		}

		private void WriteRevisionsMode(int mode, TextBuffer result)
		{
			if (mode == 1)
				result.Set("path");
			else if (mode == 2)
				result.Set("id");
			else
				throw new MailProtocolException(508, "Invalid list revisions mode.");
		}

		private void WriteSearchStatus(int mode, TextBuffer result)
		{
			if (mode == 1)
				result.Set("deleted");
			else
				result.Set("active");
		}

		protected internal void GetMetadata(string path, FileEntry result)
		{
			this.ConfigurePrimary();
			base.primaryWriter.StartObject();
			WriteString("path", path);
			this.BuildRequest("include_deleted", includeDeleted);
			base.primaryWriter.EndObject();
			this.SendRequestText("https://api.dropboxapi.com/2/files/get_metadata", 2, base.primaryWriter.ToJson());
			ParseEntry("/json", result);
		}
		private void WriteThumbnailFormat(int format, TextBuffer result)
		{
			if (format == 1)
				result.Set("png");
			else
				result.Set("jpeg");
		}
		private void WriteThumbnailMode(int mode, TextBuffer result)
		{
			switch (mode)
			{

				case 1:
					result.Set("bestfit");
					break;
				case 2:
					result.Set("fitone_bestfit");
					break;
				default:
					result.Set("strict");
					break;
			}
		}

		private void WriteThumbnailSize(int size, TextBuffer result)
		{
			switch (size)
			{

				case 0:
					result.Set("w32h32");
					break;
				case 2:
					result.Set("w128h128");
					break;
				case 3:
					result.Set("w256h256");
					break;
				case 4:
					result.Set("w480h320");
					break;
				case 5:
					result.Set("w640h480");
					break;
				case 6:
					result.Set("w960h640");
					break;
				case 7:
					result.Set("w1024h768");
					break;
				case 8:
					result.Set("w2048h1536");
					break;
				default:
					result.Set("w64h64");
					break;
			}
		}

		private bool IsValidPath(string path)
		{
			int length = this.GetLength(path);
			return (length == 0 || (length > 1 && this.ComparePrefix("/", path, 1) == 0 && !path.Contains("id:")));
		}
		private bool IsIdPath(string path)
		{
			return (this.GetLength(path) > 6 && this.ComparePrefix("id:", path, 3) == 0 && !(path.IndexOf('/', 4) < 4));
		}
		private bool IsId(string path)
		{
			return (this.GetLength(path) > 3 && this.ComparePrefix("id:", path, 3) == 0 && path.IndexOf('/') == -1);
		}
		private bool IsRevision(string path)
		{
			return (this.GetLength(path) > 4 && this.ComparePrefix("rev:", path, 4) == 0);
		}
		private void ListEntries(int mode, string path, string query)
		{
			TextBuffer url = new TextBuffer();
			TextBuffer modeText = new TextBuffer();
			bool continuing = false;
			this.ConfigurePrimary();

			base.primaryWriter.StartObject();
			switch (mode)
			{

				case 0:
				case 1:
					TextBuffer cursor = new TextBuffer();
					if (mode == 1)
					{
						continuing = this.recursiveMarker.GetLength() > 0;
						cursor.AssignFrom(this.recursiveMarker);
					}
					else
					{
						continuing = this.listMarker.GetLength() > 0;
						cursor.AssignFrom(continuing ? this.listMarker : this.nextChangeMarker);
					}
					url.Set("https://api.dropboxapi.com/2/files/list_folder");
					if (cursor.GetLength() > 0)
					{
						url.Append("/continue");
						this.WriteString("cursor", cursor.GetString());
					}
					else
					{
						this.WriteString("path", path);
						this.BuildRequest("recursive", recurseSubfolders);
						this.BuildRequest("include_deleted", includeDeleted);
						this.BuildRequest("include_mounted_folders", includeMounted);
						if (maxResults > 0)
						{
							this.WriteInt("limit", maxResults);
						}
					}
					break;
				case 2:
					int revisionsMode = (listRevisionsMode != 0) ? listRevisionsMode : (IsId(path)) ? 2 : 1;
					url.Set("https://api.dropboxapi.com/2/files/list_revisions");
					this.WriteRevisionsMode(revisionsMode, modeText);
					WriteString("path", path);
					WriteString("mode", modeText.GetString());
					if (maxRevisionResults > 0)
					{
						this.WriteInt("limit", maxRevisionResults);
					}
					break;
				case 3:
					if (this.searchMarker.GetLength() > 0)
					{
						continuing = true;
						url.Set("https://api.dropboxapi.com/2/files/search/continue_v2");
						this.WriteString("cursor", searchMarker.GetString());
					}
					else
					{
						StringList2 values = new StringList2();
						url.Set("https://api.dropboxapi.com/2/files/search_v2");
						this.WriteString("query", query);
						base.primaryWriter.StartProperty("options");
						base.primaryWriter.StartObject();
						this.WriteStringWithType("path", path, 2);
						this.WriteSearchStatus(searchMode, modeText);
						this.WriteString("file_status", modeText.GetString());
						this.BuildRequest("filename_only", searchFilenameOnly);
						this.SplitValues(fileCategories.GetString(), ",", values);
						this.WriteArrayOptional("file_categories", values, 2);
						this.SplitValues(fileExtensions.GetString(), ",", values);
						this.WriteArrayOptional("file_extensions", values, 2);
						if (maxSearchResults > 0)
						{
							this.WriteInt("max_results", maxSearchResults);
						}
						base.primaryWriter.EndObject();
					}
					break;
			}
			base.primaryWriter.EndObject();
			this.SendRequestText(url.GetString(), 2, base.primaryWriter.ToJson());

			if (!AccumulatePages || lastListMode != mode || !continuing)
			{
				this.resources.Clear();
			}
			this.ParseEntries();

			if (mode != 2)
			{
				bool hasMore = HasPath("/json/has_more") && IsTrueLiteral();

				switch (mode)
				{

					case 0:
						this.Get((hasMore && HasPath("/json/cursor")) ? GetText() : "");
						this.DeleteEntry((!hasMore && HasPath("/json/cursor")) ? GetText() : "");
						break;
					case 1:
						this.SetRecursiveMarker((hasMore && HasPath("/json/cursor")) ? GetText() : "");
						break;
					case 3:
						this.SetSearchMarker((hasMore && HasPath("/json/cursor")) ? GetText() : "");
						break;
				}
			}
			lastListMode = mode;
		}
		private void ParseAccount(DropboxAccountInfo info)
		{
			if (HasPath("/json/country"))
			{
				info.SetCountry(GetText());
			}
			if (HasPath("/json/name/display_name"))
			{
				info.SetDisplayName(GetText());
			}
			if (HasPath("/json/email"))
			{
				info.SetEmail(GetText());
			}
			if (HasPath("/json/name/given_name"))
			{
				info.SetGivenName(GetText());
			}
			if (HasPath("/json/root_info/home_path"))
			{
				info.SetHomePath(GetText());
			}
			if (HasPath("/json/root_info/home_namespace_id"))
			{
				info.SetHomeNamespace(GetText());
			}
			if (HasPath("/json/account_id"))
			{
				info.SetAccountId(GetText());
			}
			if (HasPath("/json/name/surname"))
			{
				info.SetSurname(GetText());
			}
			if (HasPath("/json/root_info/root_namespace_id"))
			{
				info.SetRootNamespace(GetText());
			}
			if (HasPath("/json/team/id"))
			{
				info.SetTeamId(GetText());
			}
			if (HasPath("/json/team_member_id"))
			{
				info.SetTeamMemberId(GetText());
			}
			if (HasPath("/json/team/name"))
			{
				info.SetTeamName(GetText());
			}
			if (HasPath("/json/account_type/.tag"))
			{
				info.SetAccountType(ParseAccountType(GetText()));
			}
		}
		private void ParseSpaceUsage(DropboxAccountInfo info)
		{
			if (HasPath("/json/used"))
			{
				info.SetSpaceUsed(ReadLong());
			}
			this.SetAuthorizationValue("/json/allocation/.tag");
			if (this.CompareOrdinal("individual", GetText()) == 0)
			{
				if (HasPath("/json/allocation/allocated"))
				{
					info.SetSpaceAllocated(ReadLong());
				}
			}
			else
			{
				if (HasPath("/json/allocation/allocated"))
				{
					info.SetTeamSpaceAllocated(ReadLong());
				}
				if (HasPath("/json/allocation/used"))
				{
					info.SetTeamSpaceUsed(ReadLong());
				}
				if (HasPath("/json/allocation/user_within_team_space_allocated"))
				{
					info.SetSpaceAllocated(ReadLong());
				}
				if (info.GetSpaceAllocated() == 0)
				{
					info.SetSpaceAllocated(info.GetTeamSpaceAllocated());
				}
			}
		}
		private void ParseEntries()
		{
			TextBuffer xpath = new TextBuffer();
			bool deleted = HasPath("/json/is_deleted") && IsTrueLiteral();
			bool matches = HasPath("/json/matches");
			if (!matches)
			{
				this.SetAuthorizationValue("/json/entries");
			}
			int count = GetTotalBytes();
			for (int index = 1; index <= count; index++)
			{
				FileEntry entry = new FileEntry();
				xpath.Format(matches ? "/json/matches/[%d]/metadata/metadata" : "/json/entries/[%d]", index);
				ParseEntry(xpath.GetString(), entry);
				if (deleted)
				{
					entry.SetDeleted(true);
				}
				resources.Add(entry);
				this.FireResourceList(entry.GetId(), entry.GetName(), entry.GetPath(), entry.GetEntryType(), entry.GetModifiedTime(), entry.GetSize(), entry.GetSharingAccess(), entry.GetRevision(), entry.GetContentHash(), entry.IsDeleted());
			}
		}

		private void ParseEntry(string xpath, FileEntry entry)
		{
			TextBuffer text = new TextBuffer();
			bool isFile = true;
			if (HasPathWithSuffix(xpath, "/.tag"))
			{
				text.Set(GetText());
				entry.SetDeleted(text.IsEqual("deleted"));
				isFile = !text.IsEqual("folder");
			}
			entry.SetEntryType((isFile) ? 0 : 1);
			if (HasPathWithSuffix(xpath, "/name"))
			{
				entry.SetName(GetText());
			}
			if (HasPathWithSuffix(xpath, "/path_lower"))
			{
				entry.SetPath(GetText());
			}
			if (entry.IsDeleted())
				return;
			if (HasPathWithSuffix(xpath, "/id"))
			{
				entry.SetId(GetText());
			}
			entry.SetSharingAccess(0);
			if (HasPathWithSuffix(xpath, "/sharing_info"))
			{
				if (!isFile && HasPathWithSuffix(xpath, "/sharing_info/traverse_only") && this.IsTrueLiteral())
				{
					entry.SetSharingAccess(2);
				}
				else if (!isFile && HasPathWithSuffix(xpath, "/sharing_info/no_access") && this.IsTrueLiteral())
				{
					entry.SetSharingAccess(3);
				}
				else if (HasPathWithSuffix(xpath, "/sharing_info/read_only") && this.IsTrueLiteral())
				{
					entry.SetSharingAccess(1);
				}
				if (!isFile && HasPathWithSuffix(xpath, "/sharing_info/shared_folder_id"))
				{
					entry.SetSharedFolderId(GetText());
				}
				if (HasPathWithSuffix(xpath, "/sharing_info/parent_shared_folder_id"))
				{
					entry.SetParentSharedFolderId(GetText());
				}
			}
			if (isFile)
			{
				if (HasPathWithSuffix(xpath, "/client_modified"))
				{
					entry.SetClientModifiedTime(this.ConvertDate(GetText(), "yyyy-MM-ddTHH:mm:ssZ", this.dateFormat.GetString()));
				}
				if (HasPathWithSuffix(xpath, "/export_info/export_as"))
				{
					entry.SetExportAs(GetText());
				}
				if (HasPathWithSuffix(xpath, "/content_hash"))
				{
					entry.SetContentHash(GetText());
				}
				if (HasPathWithSuffix(xpath, "/server_modified"))
				{
					entry.SetServerModifiedTime(this.ConvertDate(GetText(), "yyyy-MM-ddTHH:mm:ssZ", this.dateFormat.GetString()));
				}
				if (HasPathWithSuffix(xpath, "/rev"))
				{
					text.Set("rev:");
					text.Append(GetText());
					if (text.GetLength() > 4)
					{
						entry.SetRevision(text.GetString());
					}
				}
				if (HasPathWithSuffix(xpath, "/size"))
				{
					entry.SetSize(ReadLong());
				}
			}
		}
		private void ParseSharedLinks()
		{
			TextBuffer xpath = new TextBuffer();
			this.SetAuthorizationValue("/json/links");
			for (int count = GetTotalBytes(), index = 1; index <= count; index++)
			{
				SharedLinkInfo link = new SharedLinkInfo();
				xpath.Format("/json/links/[%d]", index);
				this.ParseSharedLink(xpath.GetString(), link);
				this.sharedLinks.Add(link);
				this.FireSharedLinkList(link.GetId(), link.GetUrl(), link.GetName(), link.GetPath(), link.GetEntryType(), link.GetVisibility(), link.GetExpires());
			}
		}

		private void ParseSharedLink(string xpath, SharedLinkInfo link)
		{
			if (!HasPathWithSuffix(xpath, "/.tag"))
				throw new MailProtocolException(600, "Cannot parse shared link.");
			link.SetEntryType((this.CompareOrdinal("file", GetText()) == 0) ? 0 : 1);
			if (HasPathWithSuffix(xpath, "/link_permissions/can_revoke"))
			{
				link.SetCanRevoke(IsTrueLiteral());
			}
			if (HasPathWithSuffix(xpath, "/expires"))
			{
				link.SetExpires(GetText());
			}
			if (HasPathWithSuffix(xpath, "/id"))
			{
				link.SetId(GetText());
			}
			if (HasPathWithSuffix(xpath, "/name"))
			{
				link.SetName(GetText());
			}
			if (HasPathWithSuffix(xpath, "/path_lower"))
			{
				link.SetPath(GetText());
			}
			if (HasPathWithSuffix(xpath, "/url"))
			{
				link.SetUrl(GetText());
			}
			if (HasPathWithSuffix(xpath, "/link_permissions/resolved_visibility/.tag"))
			{
				link.SetVisibility(ParseVisibility(GetText()));
			}
		}

		private void ResolveIdPath(TextBuffer path)
		{
			if (!IsIdPath(path.GetString()))
				return;
			TextBuffer id = new TextBuffer();
			FileEntry entry = new FileEntry();
			id.Set(path.GetString());
			id.SubstringInPlace(0, id.IndexOf('/'));
			GetMetadata(id.GetString(), entry);
			path.Replace(id.GetString(), entry.GetPath());
		}

		private void UploadCore(string path, string mode)
		{
			if (DeferRequest && StartByte > 0 && uploadSessionId.GetLength() == 0)
				throw new MailProtocolException(609, "UploadSessionId must be set before attempting to resume an upload.");

			ValidateLocalFileReadable();
			TextBuffer tempFile = new TextBuffer();
			bool encrypted = false;
			long length = GetContentLength(requestData);
			if ((length > 0 || this.UploadStream != null) && this.IsEncryptionRequired())
			{
				WriteLocalFileName(tempFile);

				TransformData(tempFile.GetString(), true, requestData, UploadStream);
				encrypted = true;
				length = GetFileLength(tempFile.GetString());
			}
			TextBuffer savedContentType = new TextBuffer();
			TextBuffer savedHeaders = new TextBuffer();
			int savedRedirects = GetFollowRedirects();
			try
			{
				savedContentType.Set(this.GetContentType());
				savedHeaders.Set(this.GetOtherHeaders());
				ClearLogBuffers();
				SetContentType("application/octet-stream");
				LogEnabled = true;
				TextBuffer args = new TextBuffer();
				if (length > 0 && DeferRequest)
				{
					this.SetFollowRedirects(0);
					RunFragmentedTransfer(length, requestData, tempFile.GetString());
					BuildUploadArgs(path, mode, length, args);
					AddExtraHeader("arg", args.GetString());
					SendRequestText("https://content.dropboxapi.com/2/files/upload_session/finish", 2, "");
					uploadSessionId.Clear();
				}
				else
				{
					BuildUploadArgs(path, mode, length, args);
					AddExtraHeader("arg", args.GetString());
					UploadSingle(length, tempFile.GetString());
				}
			}
			finally
			{
				if (encrypted)
					DeleteFileQuietly(tempFile.GetString());
				this.SetContentType(savedContentType.GetString());
				this.SetOtherHeaders(savedHeaders.GetString());
				SetFollowRedirects(savedRedirects);
				LogEnabled = false;
				CompleteTransfer();
			}
		}
		private void UploadSingle(long length, string file)
		{
			try
			{
				BeginFragmentProgress(length);
				bool transferred = TryTransferFile(file);
				if (transferred)
				{
					SendRequestRaw("https://content.dropboxapi.com/2/files/upload", 2, requestData.GetBytes(), requestData.GetLength(), true);
				}
				else
				{
					SendRequestText("https://content.dropboxapi.com/2/files/upload", 2, "");
				}
			}
			finally
			{
				EndProgress();
			}
		}

		protected internal override void OnFragmentData(ByteBuffer4 fragment, long length)
		{
			bool startSession = uploadSessionId.GetLength() == 0;
			if (!startSession)
			{
				TextBuffer args = new TextBuffer();
				args.Format("{\"cursor\":{\"session_id\":\"%s\",\"offset\":%lld}}", uploadSessionId.GetString(), StartByte);
				AddExtraHeader("arg", args.GetString());
			}
			SendRequestRaw(startSession ? "https://content.dropboxapi.com/2/files/upload_session/start" : "https://content.dropboxapi.com/2/files/upload_session/append_v2", 2, fragment.GetBytes(), fragment.GetLength(), startSession);
			if (startSession)
			{
				if (!HasPath("/json/session_id"))
					throw new MailProtocolException(600, "Failed to create upload session.");
				uploadSessionId.Set(GetText());
			}
			StartByte += fragment.GetLength();
		}
		private void BuildUrl(string url, TextBuffer result)
		{
			result.Set(url);
			result.Trim();
			if (this.skipQueryParams)
				return;
			for (int index = 0; index < this.queryParams.Count; index++)
			{
				TextPair pair = (TextPair) this.queryParams[index];
				this.AddExtraHeader(pair.GetName(), pair.GetValue());
			}
			int queryStart = result.IndexOf('?');
			if (queryStart > -1)
			{
				StringList2 parts = new StringList2();
				this.SplitValues(result.SubstringFrom(queryStart + 1), "&", parts);
				result.SubstringInPlace(0, queryStart);
				TextBuffer name = new TextBuffer();
				TextBuffer value = new TextBuffer();
				for (int index = 0; index < parts.GetCount(); index++)
				{
					name.Set(parts.GetItem(index));
					int separator = name.IndexOf('=');
					if (separator < 0 || !(separator < name.GetLength() - 1))
					{
						value.Clear();
						if (separator > 0) name.SubstringInPlace(0, separator);
					}
					else if (separator > 0)
					{
						value.Set(name.SubstringFrom(separator + 1));
						name.SubstringInPlace(0, separator);
					}
					else
						continue;
					this.AddExtraHeader(name.GetString(), value.GetString());
				}
			}
			for (int index = 0; index < this.ExtraHeaders.Count; index++)
			{
				TextPair pair = (TextPair) this.ExtraHeaders[index];
				result.AppendChar((index > 0) ? '&' : '?');
				result.AppendEncoded(pair.GetName());
				result.AppendChar('=');
				result.AppendEncoded(pair.GetValue());
			}
		}

		protected internal override void SendRequestRaw(string url, int method, byte[] data, int length, bool flag)
		{
			if (length < 0)
				length = data.Length;
			if (oauth.IsRequestReady() && !this.noAuthHeader && authorization.GetLength() == 0)
			{
				if (oauth.IsAutoRefresh())
					oauth.Authorize(false);
				base.SetAuthorization(oauth.GetAccessToken());
			}
			TextBuffer fullUrl = new TextBuffer();
			TextBuffer savedAuthorization = new TextBuffer();
			TextBuffer savedContentType = new TextBuffer();
			try
			{
				if (this.noAuthHeader)
				{
					savedAuthorization.Set(base.GetAuthorization());
					base.SetAuthorization("");
				}
				if (this.noContentType)
				{
					savedContentType.Set(this.GetContentType());
					this.SetContentType("");
				}
				BuildUrl(url, fullUrl);
				SetUrl(fullUrl.GetString());
				this.AppendPostData(data, 0, length);
				this.PerformRequest(method, flag);
			}
			finally
			{
				if (savedAuthorization.GetLength() > 0)
				{
					base.SetAuthorization(savedAuthorization.GetString());
				}
				if (savedContentType.GetLength() > 0)
				{
					this.SetContentType(savedContentType.GetString());
				}
				if (!this.LogEnabled)
					this.ClearLogBuffers();
				this.LogTransferDetails();
				CompleteTransfer();
			}
		}

		protected internal override void CompleteTransfer()
		{
			this.noAuthHeader = false;
			this.noContentType = false;
			this.skipQueryParams = false;
			base.CompleteTransfer();
		}

		protected internal override void OnResponseError(TextBuffer response)
		{
			TextBuffer message = new TextBuffer();
			ConfigureSecondary();
			try
			{
				secondaryWriter.Load(response.GetString());
				secondaryWriter.Parse();
				secondaryWriter.SelectPath("/json/error/.tag");
				message.Format("Server Error [%s]", GetText());
				if (HasPath("/json/user_message"))
				{
					message.AppendFormat(": %s", GetText());
				}
				else if (HasPath("/json/error_summary"))
				{
					message.AppendFormat(": %s", GetText());
					message.TrimEndChar('.');
				}
			}
			catch (Exception)
			{
				message.Set("Unable to parse the response error from the received data.");
			}
			if (message.Contains("invalid_access_token") || message.Contains("expired_access_token"))
			{
				throw new MailProtocolException(603, message.GetString());
			}
			throw new MailProtocolException(600, message.GetString());
		}
		public override void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt)
		{
			if (events != null)
			{	
				events.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt);
			}
		}
		public void FireResourceList(string id, string name, string path, int entryType, string modifiedTime, long size, int sharingAccess, string revision, string contentHash, bool deleted)
		{
			if (events != null)
			{
				events.FireResourceList(id, name, path, entryType, modifiedTime, size, sharingAccess, revision, contentHash, deleted);
			}
		}
		public void FireSharedLinkList(string id, string url, string name, string path, int entryType, int visibility, string expires)
		{
			if (events != null)
			{
				events.FireSharedLinkList(id, url, name, path, entryType, visibility, expires);
			}
		}
	}
}
