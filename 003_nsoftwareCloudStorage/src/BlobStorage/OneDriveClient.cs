/*
 * Implements a drive client for Microsoft Graph. It keeps the current selection (drive, group,
 * site or user, plus an item id or path, or a special folder) in text fields. BuildDriveUrl and
 * BuildUrl turn that selection into request paths, and SendRequestRaw sends them; along the way it
 * adds an OAuth token and, through BuildRequestUrl, turns queued ExtraHeaders into query
 * parameters. Responses are read by JSON path into DriveInfo and DriveItem objects, kept in the
 * drives and resources lists, and reported to an owner that implements IDriveListEventsV2. Each
 * listing writes back its paging state (next-page, delta, children and search links), and
 * per-request flags set before a send are cleared by CompleteTransfer.
 */
using System;
namespace BlobStorage {
	internal class OneDriveClient : JsonNodeBase, IDriveListEventsV2, IBaseTransferEvents, ISslEvents {
		/// <summary>
		/// Chooses which drive collection ListDrives queries: 0 the user's own, 1 a group's or all
		/// drives, 2 a site's. SetListDrivesScope rejects any other value.
		/// </summary>
		private int listDrivesScope = 0;
		/// <summary>
		/// When true, ListChildren lists items shared with the user, and ParseResources reads each
		/// entry's remoteItem object instead of the entry itself.
		/// </summary>
		private bool listSharedResources;
		/// <summary>
		/// -1 sends no $top parameter. Values from 1 to 1000 are sent as $top, but only on the
		/// first page of a listing.
		/// </summary>
		private int maxResults = -1;
		private bool renameIfExists = false;
		private OAuthSettings2 oauth;
		/// <summary>
		/// These four flags shape only the next request: BuildRequestUrl and SendRequestRaw read
		/// them, and CompleteTransfer clears all of them, so callers set them just before each
		/// send.
		/// </summary>
		private bool reencodeQuery = false;
		private bool omitAuthorization = false;
		private bool absoluteUrl = false;
		private bool skipQueryParams = false;
		/// <summary>
		/// Stays -1 until a listing runs. ListResources compares it with the new listing kind, so
		/// pages accumulate only within the same kind of listing.
		/// </summary>
		private int lastListType = -1;
		private ObjectList2 drives = new ObjectList2();
		/// <summary>
		/// Pairs added through AddCustomHeader are copied into ExtraHeaders by BuildRequestUrl,
		/// which writes ExtraHeaders out as query parameters.
		/// </summary>
		private ObjectList2 customHeaders = new ObjectList2();
		private ObjectList2 resources = new ObjectList2();
		private TextBuffer authorization = new TextBuffer();
		/// <summary>
		/// Holds the next-page link of a delta listing, or the marker "latest". Its setter and the
		/// delta-link setter keep it from coexisting with deltaLink.
		/// </summary>
		private TextBuffer pageToken = new TextBuffer();
		private TextBuffer resourceId = new TextBuffer();
		private TextBuffer percentComplete = new TextBuffer();
		private TextBuffer copyStatus = new TextBuffer();
		private TextBuffer copyStatusUrl = new TextBuffer();
		private TextBuffer copyToDrive = new TextBuffer();
		private TextBuffer createLinkScope = new TextBuffer();
		private TextBuffer driveId = new TextBuffer();
		private TextBuffer drivesPageToken = new TextBuffer();
		private TextBuffer endpoint = new TextBuffer();
		private TextBuffer groupId = new TextBuffer();
		private TextBuffer deltaLink = new TextBuffer();
		private TextBuffer relativePath = new TextBuffer();
		private TextBuffer remoteId = new TextBuffer();
		private TextBuffer remotePath = new TextBuffer();
		private ByteBuffer4 uploadData = new ByteBuffer4();
		private TextBuffer childrenUrl = new TextBuffer();
		/// <summary>
		/// Upload session URL from CreateUploadSession. Uploads, ContinueUpload and ResumeUpload
		/// send to it as an absolute URL without the authorization value.
		/// </summary>
		private TextBuffer resumeUrl = new TextBuffer();
		private TextBuffer searchUrl = new TextBuffer();
		private TextBuffer siteId = new TextBuffer();
		private TextBuffer clientCreatedTime = new TextBuffer();
		private TextBuffer clientModifiedTime = new TextBuffer();
		private TextBuffer uploadExpDate = new TextBuffer();
		private TextBuffer userId = new TextBuffer();
		/// <summary>
		/// Name placed after /special/ in item URLs; it is used only when neither an item id nor a
		/// path is selected.
		/// </summary>
		private TextBuffer specialFolder = new TextBuffer();
		private IDriveListEventsV2 events = null;
		/// <summary>
		/// Filled by UpdateConflictBehavior just before each request body that needs it.
		/// </summary>
		private TextBuffer conflictBehavior = new TextBuffer();
		public OneDriveClient(object owner, object context) : base(owner, context) {
			// Events are forwarded only when the owner implements IDriveListEventsV2; otherwise
			// the Fire methods do nothing.
			if ((owner is IDriveListEventsV2)) events = (IDriveListEventsV2) owner;
			this.oauth = new OAuthSettings2(null, context, this);
			this.oauth.ConfigureRequest("https://login.microsoftonline.com/common/oauth2/v2.0/authorize", "https://login.microsoftonline.com/common/oauth2/v2.0/token", "");
			// ResetFields configures OAuth again, so the same endpoint configuration is applied on
			// every Reset as well.
			ResetFields();
		}

		/// <summary>
		/// Restores defaults for selection, paging links, both lists, upload state and
		/// ExtraHeaders. customHeaders is not cleared here.
		/// </summary>
		private void ResetFields() {
			reencodeQuery = false;
			omitAuthorization = false;
			absoluteUrl = false;
			skipQueryParams = false;
			lastListType = -1;
			listDrivesScope = 0;
			listSharedResources = false;
			maxResults = -1;
			renameIfExists = false;
			SetContentType("application/json");
			SetFollowRedirects(1);
			pageToken.o();
			conflictBehavior.o();
			resourceId.o();
			percentComplete.k("0.0");
			copyStatus.o();
			copyStatusUrl.o();
			copyToDrive.o();
			createLinkScope.k("anonymous");
			driveId.o();
			drives.Clear();
			drivesPageToken.o();
			endpoint.k("https://graph.microsoft.com");
			groupId.o();
			ExtraHeaders.Clear();
			deltaLink.o();
			relativePath.o();
			remoteId.o();
			remotePath.o();
			resources.Clear();
			uploadData.e();
			childrenUrl.o();
			resumeUrl.o();
			searchUrl.o();
			siteId.o();
			clientCreatedTime.o();
			this.clientModifiedTime.o();
			uploadExpDate.o();
			userId.o();
			specialFolder.o();
			authorization.o();
			this.oauth.ConfigureRequest("https://login.microsoftonline.com/common/oauth2/v2.0/authorize", "https://login.microsoftonline.com/common/oauth2/v2.0/token", "");
		}

		/// <summary>
		/// Keeps a local copy that GetAuthorization returns. SendRequestRaw fetches an OAuth token
		/// only while this copy is empty, so an explicitly set value takes precedence over OAuth.
		/// </summary>
		public override void SetAuthorization(string z) {
			authorization.k(z);
			base.SetAuthorization(z);
		}

		public override string GetAuthorization() {
			return authorization.n();
		}

		public string PageToken() {
			return pageToken.n();
		}

		/// <summary>
		/// Stores the delta next-page token. Setting a non-empty token while a delta link is held
		/// calls Head with an empty string, and Head does the same for the page token. Setting
		/// either value non-empty therefore passes an empty string to the other, and because that
		/// argument is empty the two setters stop calling each other.
		/// </summary>
		public void SetAuthorizationValue(string z) {
			if (((ProviderBase) this).GetLength(z) > 0 && ((ProviderBase) this).GetLength(DeltaLink()) > 0) {
				Head("");
			}

			pageToken.k(z);
		}

		public string ResourceId() {
			return resourceId.n();
		}

		public string PercentComplete() {
			return percentComplete.n();
		}

		public string CopyStatus() {
			return copyStatus.n();
		}

		public string CreateLinkScope() {
			return createLinkScope.n();
		}

		/// <summary>
		/// Lower-cases the scope and accepts only "anonymous" or "organization". For example,
		/// "Organization" is stored as "organization", while "users" throws code 202.
		/// </summary>
		public void WriteEmpty(string z) {
			TextBuffer scope = new TextBuffer();
			scope.k(z);
			scope.ToLowerInPlace();
			if (!scope.IsEqual("anonymous") && !scope.IsEqual("organization")) throw new MailProtocolException(202, "CreateLinkScope must be set to \"anonymous\" or \"organization\".");
			createLinkScope.k(scope.n());
		}

		/// <summary>
		/// Returns the selected drive id, which BuildDriveUrl prefers over group, site and user.
		/// </summary>
		public string ClientId() {
			return driveId.n();
		}

		public void SetDriveId(string z) {
			driveId.k(z);
		}

		public virtual ObjectList2 Drives() {
			return drives;
		}

		public string GetChildren() {
			return drivesPageToken.n();
		}

		/// <summary>
		/// Sets the next-page link for ListDrives. A non-empty value makes the next ListDrives
		/// request that link instead of building a scope path.
		/// </summary>
		public void PathExists(string z) {
			drivesPageToken.k(z);
		}

		public string Endpoint() {
			return endpoint.n();
		}

		public void HasPath(string z) {
			endpoint.k(z);
			endpoint.x();
			if (endpoint.e() == 0) {
				endpoint.k("https://graph.microsoft.com");
			} else if (endpoint.EndsWith("/")) {
				endpoint.Slice(0, endpoint.e() - 1);
			}
		}

		public int GetListDrivesScope() {
			return listDrivesScope;
		}

		public void SetListDrivesScope(int z) {
			if (z < 0 || z > 2) throw new MailProtocolException(202, "ListDrivesScope must be set to 0, 1, or 2.");
			listDrivesScope = z;
		}

		public int GetMaxResults() {
			return maxResults;
		}

		/// <summary>
		/// Accepts -1 or 1 through 1000. Both 0 and -5 fail the first test, 1001 fails the second,
		/// and every failure throws 202.
		/// </summary>
		public void SetMaxResults(int z) {
			if (!(z == -1 || z >= 1) || z > 1000) throw new MailProtocolException(202, "Valid values for MaxResults are -1 or 1-1000 (inclusive).");
			maxResults = z;
		}

		public string DeltaLink() {
			return deltaLink.n();
		}

		/// <summary>
		/// Stores the delta link. SetAuthorizationValue describes how this value and the page token
		/// exclude each other.
		/// </summary>
		public void Head(string z) {
			if (((ProviderBase) this).GetLength(z) > 0 && ((ProviderBase) this).GetLength(this.PageToken()) > 0) {
				this.SetAuthorizationValue("");
			}

			deltaLink.k(z);
		}

		public ObjectList2 CustomHeaders() {
			return customHeaders;
		}

		public string GetRange3() {
			return Range.n();
		}

		/// <summary>
		/// Writes the base Range value, which DownloadContent turns into a Range header.
		/// </summary>
		public void Post(string z) {
			Range.k(z);
		}

		public string RemoteId() {
			return remoteId.n();
		}

		public void SetRemoteId(string z) {
			remoteId.k(z);
		}

		public string RemotePath() {
			return remotePath.n();
		}

		/// <summary>
		/// Selects an item by path. RequireResource accepts this or RemoteId, and BuildUrl uses the
		/// id when both are set.
		/// </summary>
		public void Put(string z) {
			remotePath.k(z);
		}

		public bool GetRenameIfExists() {
			return renameIfExists;
		}

		public void SetRenameIfExists(bool z) {
			renameIfExists = z;
		}

		public byte[] GetUploadBytes() {
			return uploadData.Q();
		}

		public void SetUploadBytes(byte[] z) {
			uploadData.k(z);
		}

		public string ChildrenUrl() {
			return childrenUrl.n();
		}

		/// <summary>
		/// A non-empty value makes the next ListChildren call request it as the next page.
		/// </summary>
		public void SetChildrenUrl(string z) {
			childrenUrl.k(z);
		}

		public virtual ObjectList2 Resources() {
			return resources;
		}

		public string ResumeUrl() {
			return resumeUrl.n();
		}

		/// <summary>
		/// Lets a caller supply a saved session URL so an interrupted upload can continue or be
		/// cancelled.
		/// </summary>
		public void SetResumeUrl(string z) {
			resumeUrl.k(z);
		}

		public string SearchUrl() {
			return searchUrl.n();
		}

		public void SetSearchUrl(string z) {
			searchUrl.k(z);
		}

		public string SiteId() {
			return siteId.n();
		}

		public void SetSiteId(string z) {
			siteId.k(z);
		}

		public ClientConfig GetAuthState() {
			return this.oauth.AccessTokenLifetime();
		}

		/// <summary>
		/// The base reset runs first, then this client's own fields return to their defaults.
		/// </summary>
		public override void Reset() {
			base.Reset();
			ResetFields();
		}

		/// <summary>
		/// Handles named configuration entries. When IsFlag is true the current value is returned;
		/// otherwise the value is stored and an empty string comes back at the end. Some names have
		/// aliases, SubSites and UsersGroups are read-only and send requests, and other names go to
		/// the OAuth helper when it claims them, then to the base class.
		/// </summary>
		protected internal override string HandleProperty(ConfigEntry z) {
			if (z.NameEquals("ClientCreatedTime")) {
				if (z.IsFlag()) return clientCreatedTime.n();
				clientCreatedTime.k(z.GetValue());
			} else if (z.NameEquals("ClientModifiedTime")) {
				if (z.IsFlag()) return this.clientModifiedTime.n();
				this.clientModifiedTime.k(z.GetValue());
			} else if (z.NameEquals("CopyStatusUrl")) {
				if (z.IsFlag()) return copyStatusUrl.n();
				copyStatusUrl.k(z.GetValue());
			} else if (z.NameEquals("CopyToDrive") || z.NameEquals("CopyToDocumentLibrary")) {
				if (z.IsFlag()) return copyToDrive.n();
				copyToDrive.k(z.GetValue());
			} else if (z.NameEquals("CreateLinkScope")) {
				// Goes through WriteEmpty, so the same lower-casing and allowed-value check
				// applies to configuration input.
				if (z.IsFlag()) return this.CreateLinkScope();
				this.WriteEmpty(z.GetValue());
			} else if (z.NameEquals("Endpoint") || z.NameEquals("URL")) {
				if (z.IsFlag()) return Endpoint();
				// Goes through HasPath, so the default-host fallback and trailing-slash removal
				// also apply here.
				HasPath(z.GetValue());
			} else if (z.NameEquals("GroupId")) {
				if (z.IsFlag()) return groupId.n();
				groupId.k(z.GetValue());
			} else if (z.NameEquals("ListDrivesScope")) {
				if (z.IsFlag()) return this.GetListDrivesScope().ToString() ?? "";
				SetListDrivesScope(z.AsInt());
			} else if (z.NameEquals("ListSharedResources")) {
				if (z.IsFlag()) return listSharedResources ? "True" : "False";
				listSharedResources = z.AsBool();
			} else if (z.NameEquals("MaxResults")) {
				if (z.IsFlag()) return GetMaxResults().ToString() ?? "";
				this.SetMaxResults(z.AsInt());
			} else if (z.NameEquals("RelativePath")) {
				if (z.IsFlag()) return relativePath.n();
				relativePath.k(z.GetValue());
			} else if (z.NameEquals("RenameIfExists")) {
				if (z.IsFlag()) return GetRenameIfExists() ? "True" : "False";
				this.SetRenameIfExists(z.AsBool());
			} else if (z.NameEquals("ResourceClientCreatedTime") && z.IsFlag()) {
				int index = z.GetQualifierInt();
				if (index < 0 || !(index < GetResourceCount())) throw new MailProtocolException(605, "Invalid index.");
				return GetResource(index).GetClientCreatedTime();
			} else if (z.NameEquals("ResourceClientModifiedTime") && z.IsFlag()) {
				int index = z.GetQualifierInt();
				if (index < 0 || !(index < GetResourceCount())) throw new MailProtocolException(605, "Invalid index.");
				return GetResource(index).GetClientModifiedTime();
			} else if (z.NameEquals("SiteId")) {
				if (z.IsFlag()) return siteId.n();
				siteId.k(z.GetValue());
			} else if (z.NameEquals("SubSites") && z.IsFlag()) {
				TextBuffer subSites = new TextBuffer();
				this.ListSubSites(subSites);
				return subSites.n();
			} else if (z.NameEquals("UploadExpDate")) {
				if (z.IsFlag()) return uploadExpDate.n();
				uploadExpDate.k(z.GetValue());
			} else if (z.NameEquals("UsersGroups") && z.IsFlag()) {
				TextBuffer groups = new TextBuffer();
				this.ListUserGroups(groups);
				return groups.n();
			} else if (z.NameEquals("Range")) {
				if (z.IsFlag()) return Range.n();
				// Range, UserId and SpecialFolders store GetRawValue rather than GetValue.
				Range.k(z.GetRawValue());
			} else if (z.NameEquals("UserId")) {
				if (z.IsFlag()) return userId.n();
				userId.k(z.GetRawValue());
			} else if (z.NameEquals("SpecialFolders")) {
				if (z.IsFlag()) return specialFolder.n();
				specialFolder.k(z.GetRawValue());
			} else if (this.oauth != null && this.oauth.IsOAuthSetting(z)) {
				return this.oauth.ProcessSetting(z);
			} else if (z.NameEquals("LogLevel")) {
				if (z.IsFlag()) return base.HandleProperty(z);
				this.oauth.ProcessSetting(z);
				return base.HandleProperty(z);
			} else return base.HandleProperty(z);
			return "";
		}

		/// <summary>
		/// Sends method code 6 to the session URL without authorization. Afterwards it empties
		/// resumeUrl and uploadExpDate and sets StartByte to 0, so the next upload opens a new
		/// session. If the send throws, none of this state is cleared.
		/// </summary>
		public void ResumeUpload() {
			this.CheckValuePresent(resumeUrl.n(), "ResumeURL must be set before calling this method.");
			omitAuthorization = absoluteUrl = reencodeQuery = true;
			this.SendRequestBytes(resumeUrl.n(), 6, "", false);
			resumeUrl.o();
			uploadExpDate.o();
			StartByte = 0L;
		}

		public void AddCustomHeader(string z, string value) {
			AddHeaderEntry(customHeaders, z, value, false);
		}

		/// <summary>
		/// Forces a new authorization and puts the token only on the base class. The local
		/// authorization copy stays empty, so SendRequestRaw keeps consulting OAuth on later
		/// requests.
		/// </summary>
		public void RefreshAccessToken() {
			this.oauth.Authorize(true);
			base.SetAuthorization(this.oauth.GetAccessToken());
		}

		/// <summary>
		/// Copies the selected item to parentId, under newName, or both. It throws 604 when both
		/// are null or empty. The copy runs as an asynchronous request, and CopyOrMove stores the
		/// monitor URL in copyStatusUrl for CheckCopyStatus.
		/// </summary>
		public void SetCookie(string parentId, string newName) {
			RequireResource();
			if (((newName == null) || ((ProviderBase) this).GetLength(newName) == 0) && (((parentId == null) || ((ProviderBase) this).GetLength(parentId) == 0))) throw new MailProtocolException(604, "At least one of NewName or ParentId must be specified when calling this method.");
			CopyOrMove(parentId, newName, true);
		}

		/// <summary>
		/// Creates a folder under the selected item; with no id, path or special folder, BuildUrl
		/// targets the drive root. It sends method code 2 to the children URL with a JSON body,
		/// then returns the text read at /json/id in the response.
		/// </summary>
		public string CreateFolder(string z) {
			this.CheckValuePresent(z, "FolderName must be specified when calling this method.");
			TextBuffer url = new TextBuffer();
			this.BuildItemUrl("children", "", url);
			UpdateConflictBehavior();
			ConfigurePrimary();
			base.primaryWriter.WriteStartObject();
			// Folders use only "rename" or "fail", even though UpdateConflictBehavior above may
			// have computed "replace" from Overwrite.
			base.primaryWriter.WriteProperty("@microsoft.graph.conflictBehavior", renameIfExists ? "rename" : "fail", 2);
			base.primaryWriter.WriteProperty("name", z, 2);
			// fileSystemInfo is written only when at least one client time is set. Both properties
			// then go through WriteStringWithType with whatever values they hold.
			if (clientCreatedTime.e() > 0 || this.clientModifiedTime.e() > 0) {
				base.primaryWriter.WritePropertyName("fileSystemInfo");
				base.primaryWriter.WriteStartObject();
				base.WriteStringWithType("createdDateTime", clientCreatedTime.n(), 2);
				base.WriteStringWithType("lastModifiedDateTime", this.clientModifiedTime.n(), 2);
				base.primaryWriter.WriteEndObject();
			}
			base.primaryWriter.WriteProperty("folder", "{}", 0);
			base.primaryWriter.WriteEndObject();
			SendRequestText(url.n(), 2, base.primaryWriter.GetOutputData());
			base.SetAuthorizationValue("/json/id");
			return GetText();
		}

		/// <summary>
		/// Passing true asks for a "view" link and false for an "edit" link. The scope comes from
		/// createLinkScope, and the return value is read from /json/link/webUrl.
		/// </summary>
		public string CreateSharingLink(bool z) {
			RequireResource();
			TextBuffer url = new TextBuffer();
			this.BuildItemUrl("createLink", "", url);
			ConfigurePrimary();
			base.primaryWriter.WriteStartObject();
			base.primaryWriter.WriteProperty("type", z ? "view" : "edit", 2);
			base.primaryWriter.WriteProperty("scope", createLinkScope.n(), 2);
			base.primaryWriter.WriteEndObject();
			SendRequestText(url.n(), 2, base.primaryWriter.GetOutputData());
			base.SetAuthorizationValue("/json/link/webUrl");
			return GetText();
		}

		public void DeleteItem() {
			RequireResource();
			TextBuffer url = new TextBuffer();
			this.BuildItemUrl("", "", url);
			SendRequestText(url.n(), 6, "");
		}

		/// <summary>
		/// Reads the item's metadata first, so a folder (resource type other than 0) is rejected
		/// with 607 before any content request. The metadata also gives DownloadContent the
		/// expected size.
		/// </summary>
		public void Download() {
			RequireResource();
			DriveItem item = new DriveItem();
			this.ReadDriveItem(this.RemoteId(), RemotePath(), relativePath.n(), item);
			if (item.GetResourceType() != 0) throw new MailProtocolException(607, "The currently selected resource is a folder and cannot be downloaded.");
			this.DownloadContent(item.GetSize());
		}

		/// <summary>
		/// The "latest" marker makes ListResources add token=latest and then drop the marker.
		/// Setting it also clears any held delta link, so the delta URL is built fresh and its
		/// response supplies a new link.
		/// </summary>
		public void ResetDeltaToken() {
			this.SetAuthorizationValue("latest");
			this.ReadDelta();
		}

		/// <summary>
		/// Fetches only the drive chosen by BuildDriveUrl. It replaces the drives list with that
		/// one entry and raises a single drive event.
		/// </summary>
		public void GetDrive() {
			TextBuffer z = new TextBuffer();
			DriveInfo drive = new DriveInfo();
			this.BuildDriveUrl(z);
			SendRequestText(z.n(), 1, "");
			ReadDriveInfo("/json", drive);
			ClearDrives();
			this.AddDrive(drive);
			RaiseDriveList(drive.GetId(), drive.GetName(), drive.GetDescription(), drive.GetDriveType(), drive.GetOwnerId(), drive.GetOwnerName());
		}

		/// <summary>
		/// Replaces resources with the selected item's metadata alone and raises one resource event
		/// for it.
		/// </summary>
		public void ListItems() {
			RequireResource();
			DriveItem z = new DriveItem();
			this.ReadDriveItem(this.RemoteId(), RemotePath(), relativePath.n(), z);
			ClearResources();
			AddResource(z);
			FireResourceList(z.GetId(), z.GetName(), z.GetPath(), z.GetDescription(), z.GetResourceType(), z.GetCreatedTime(), z.GetModifiedTime(), z.GetSize(), z.GetETag(), z.IsDeleted());
		}

		public void ReadDelta() {
			ListResources(0, "");
		}

		public void ListDrives() {
			TextBuffer z = new TextBuffer();
			// A pending next-page link is absolute and already carries its query, so both the
			// endpoint prefix and query rebuilding are skipped.
			if (drivesPageToken.e() > 0) {
				absoluteUrl = skipQueryParams = true;
				z.k(drivesPageToken.n());
			} else {
				// For example, scope 2 with no site id gives "/sites/root/drives", and scope 0
				// with userId "u1" gives "/users/u1/drives".
				switch (listDrivesScope) {
					case 1:
						if (groupId.e() > 0) {
							z.k("/groups/");
							z.Nw(groupId.n());
							z.x("/drives");
						} else {
							z.k("/drives");
						}
						break;
					case 2:
						if (siteId.e() > 0) {
							z.k("/sites/");
							z.Nw(siteId.n());
							z.x("/drives");
						} else {
							z.k("/sites/root/drives");
						}
						break;
					default:
						if (userId.e() > 0) {
							z.Format("/users/%s/drives", new object[] { userId.n() });
						} else {
							z.k("/me/drives");
						}
						break;
				}

				if (maxResults > 0) {
					AddExtraHeaderInt("$top", maxResults);
				}
			}

			SendRequestText(z.n(), 1, "");
			// Drives are cleared unless AccumulatePages is on and this is a next-page request, so
			// pages append only when that is requested.
			if (!AccumulatePages || drivesPageToken.e() == 0) {
				ClearDrives();
			}

			ParseDrives();
			// Stores the next link, or an empty string on the last page, which ends the paging.
			this.PathExists(base.HasPath("/json/@odata.nextLink") ? GetText() : "");
		}

		public void ListChildren() {
			ListResources(listSharedResources ? 3 : 1, "");
		}

		/// <summary>
		/// Changes only the parent of the selected item: CopyOrMove sends method code 7 to the item
		/// URL with a parentReference and no name.
		/// </summary>
		public void MoveItem(string z) {
			RequireResource();
			CheckValue(z, "ParentId must be specified when calling this method.", true);
			CopyOrMove(z, "", false);
		}

		/// <summary>
		/// Polls the copy monitor URL without authorization and updates percentComplete, copyStatus
		/// and resourceId from the response.
		/// </summary>
		public void CheckCopyStatus() {
			this.CheckValuePresent(copyStatusUrl.n(), "CopyStatusURL must be set before calling this method.");
			omitAuthorization = absoluteUrl = reencodeQuery = true;
			SendRequestText(copyStatusUrl.n(), 1, "");
			// Two property spellings are accepted. If neither is present, the value falls back to
			// "0.0".
			if (!TryReadString("/json/percentageComplete", percentComplete) && !TryReadString("/json/percentComplete", percentComplete)) {
				percentComplete.k("0.0");
			}

			if (!TryReadString("/json/status", copyStatus)) {
				copyStatus.o();
			}

			if (!TryReadString("/json/resourceId", resourceId)) {
				resourceId.o();
			}

			// A resourceId forces the status to "completed", which in turn sets 100.0; for
			// example, status "inProgress" together with a resourceId ends as completed at 100.0.
			if (resourceId.e() > 0) {
				copyStatus.k("completed");
			}

			if (copyStatus.IsEqual("completed")) {
				percentComplete.k("100.0");
			}
		}

		/// <summary>
		/// Asks the session URL for its state, then updates uploadExpDate and StartByte from the
		/// response, so a later resumed upload starts at the server's next expected byte.
		/// </summary>
		public void ContinueUpload() {
			this.CheckValuePresent(resumeUrl.n(), "ResumeURL must be set before calling this method.");
			omitAuthorization = absoluteUrl = reencodeQuery = true;
			SendRequestText(resumeUrl.n(), 1, "");
			ReadUploadStatus();
		}

		public void Search(string z) {
			ListResources(2, z);
		}

		/// <summary>
		/// Sends an arbitrary request. Only method codes 1, 2, 3, 5, 6 and 7 are accepted, and an
		/// empty path throws 202. The body is the raw text given.
		/// </summary>
		public void SendRequest(string httpMethod, string requestPath, string body) {
			int method = ParseHttpMethod(httpMethod, 1);
			bool invalid = method != 1 && method != 3 && method != 2 && method != 5 && method != 7 && method != 6;
			if (invalid) throw new MailProtocolException(202, "HttpMethod must be GET, HEAD, POST, PUT, PATCH, or DELETE.");
			if (((ProviderBase) this).GetLength(requestPath) == 0) throw new MailProtocolException(202, "RequestPath must not be empty.");
			TextBuffer url = new TextBuffer();
			// A path that begins with the endpoint (compared case-insensitively over the
			// endpoint's length) is sent as a full URL, with its query decoded and rebuilt.
			// Otherwise "me/drive" becomes "/me/drive" and later gains the endpoint plus "/v1.0".
			if (((ProviderBase) this).GetLength(requestPath) >= endpoint.e() && this.CompareIgnoreCasePrefix(endpoint.n(), requestPath, endpoint.e()) == 0) {
				url.k(requestPath);
				absoluteUrl = reencodeQuery = true;
			} else if (requestPath[0] != '/') {
				url.J('/');
				url.x(requestPath);
			} else url.x(requestPath);
			BeginTransferCore(false, -1L, false);
			this.SendRequestBytes(url.n(), method, body, false);
			ProcessRequestData(uploadData, false);
			// When GetResponseState is true, the response text is passed to OnResponseReceived.
			if (this.GetResponseState()) {
				TextBuffer response = new TextBuffer();
				GetResponseText(response);
				this.OnResponseReceived(response);
			}
		}

		/// <summary>
		/// The selected item must already be in resources, normally from an earlier listing, so its
		/// id, path and eTag are available. An item that can't be found there throws 604.
		/// </summary>
		public void UpdateItem() {
			RequireResource();
			DriveItem item = this.FindResource(remoteId.n(), remotePath.n());
			if (item == null) {
				TextBuffer z = new TextBuffer();
				z.k("Could not find an item in the Resource");
				z.x("s collection property");
				z.AppendFormat(" with the specified resource %s.", new object[] { remoteId.e() > 0 ? "id" : "path" });
				throw new MailProtocolException(604, z.n());
			}

			// PatchItem updates the metadata. Folders stop here. For a file, the response item
			// becomes the target of a non-new upload, and UploadItem sends nothing when
			// GetContentLength reports 0.
			this.PatchItem(item);
			if (item.GetResourceType() != 0) return;
			DriveItem updated = new DriveItem();
			this.ReadItem("/json", updated);
			UploadItem(updated, false);
		}

		/// <summary>
		/// Uploads a new file named z under the current selection and returns the text read at
		/// /json/id.
		/// </summary>
		public string UploadFile(string z) {
			this.CheckValuePresent(z, "FileName must be specified when calling this method.");
			DriveItem item = new DriveItem();
			item.SetName(z);
			UploadItem(item, true);
			base.SetAuthorizationValue("/json/id");
			return GetText();
		}

		/// <summary>
		/// Listing code adds and clears items through these virtual hooks, so a subclass can
		/// observe or replace how the lists change.
		/// </summary>
		protected internal virtual void AddDrive(DriveInfo z) {
			drives.Add(z);
		}

		protected internal virtual void ClearDrives() {
			drives.Clear();
		}

		protected internal virtual void AddResource(DriveItem z) {
			resources.Add(z);
		}

		protected internal virtual void ClearResources() {
			resources.Clear();
		}

		protected internal virtual int GetResourceCount() {
			return resources.Count;
		}

		protected internal virtual DriveItem GetResource(int z) {
			return (DriveItem) resources[z];
		}

		protected internal virtual void RaiseDriveList(string z, string name, string description, int driveType, string ownerId, string ownerName) {
			FireDriveList(z, name, description, driveType, ownerId, ownerName);
		}

		/// <summary>
		/// Appends a relative path to a relative URL. Double backslashes, then single ones, become
		/// '/'. Empty input leaves the URL unchanged.
		/// </summary>
		private void AppendRelativePath(string z, TextBuffer url) {
			if (((ProviderBase) this).GetLength(z) == 0) return;
			TextBuffer path = new TextBuffer();
			path.k(z);
			path.x();
			path.Replace("\\\\", "/");
			path.Replace("\\", "/");
			// The ':' switches to path addressing after a root, item or special segment, and it is
			// added only once. For example, "/me/drive/items/ID" plus "sub/a.txt" gives
			// "/me/drive/items/ID:/sub/a.txt".
			if (!url.Contains(":")) {
				url.J(':');
			}

			// Makes exactly one '/' sit between the URL and the path, whether either side already
			// had one or neither did.
			if (url.EndsWith("/") && path.StartsWith("/")) {
				path.SliceFrom(1);
			} else if (!url.EndsWith("/") && !path.StartsWith("/")) {
				url.J('/');
			}

			url.Nw(path.n());
		}

		/// <summary>
		/// Priority order is drive id, then group, then site, then userId, then the signed-in user.
		/// For example, with only siteId set, the path is "/sites/&lt;id&gt;/drive".
		/// </summary>
		private void BuildDriveUrl(TextBuffer z) {
			if (driveId.e() > 0) {
				z.k("/drives/");
				z.Nw(driveId.n());
			} else if (groupId.e() > 0) {
				z.k("/groups/");
				z.Nw(groupId.n());
				z.x("/drive");
			} else if (siteId.e() > 0) {
				z.k("/sites/");
				z.Nw(siteId.n());
				z.x("/drive");
			} else {
				if (userId.e() > 0) {
					z.Format("/users/%s/drive", new object[] { userId.n() });
				} else {
					z.k("/me/drive");
				}
			}
		}

		private void BuildItemUrl(string z, string childName, TextBuffer url) {
			BuildUrl(z, this.RemoteId(), RemotePath(), relativePath.n(), childName, url);
		}

		private void BuildItemUrlFor(string z, string id, string path, TextBuffer url) {
			BuildUrl(z, id, path, "", "", url);
		}

		/// <summary>
		/// Builds a relative path with no scheme, which is why the ':' checks below don't see a
		/// scheme colon. Item id comes before path, path before special folder, and the root is the
		/// fallback; the action segment goes last.
		/// </summary>
		private void BuildUrl(string z, string id, string path, string relative, string childName, TextBuffer url) {
			this.BuildDriveUrl(url);
			if (((ProviderBase) this).GetLength(id) > 0) {
				url.x("/items/");
				url.Nw(id);
				this.AppendRelativePath(relative, url);
			} else if (((ProviderBase) this).GetLength(path) > 0) {
				url.x("/root");
				this.AppendRelativePath(path, url);
			} else if (specialFolder.e() > 0) {
				url.AppendFormat("/special/%s", new object[] { specialFolder.n() });
				this.AppendRelativePath(relative, url);
			} else {
				url.x("/root");
			}

			// The child name, used for new uploads, goes after the selection; for example, the
			// root plus "new.txt" gives "/me/drive/root:/new.txt".
			this.AppendRelativePath(childName, url);
			// After path addressing the action needs a closing ':'. For example,
			// "/me/drive/root:/Docs/a.txt" with "content" gives
			// "/me/drive/root:/Docs/a.txt:/content", while "/me/drive/root" with "children" gives
			// "/me/drive/root/children".
			if (((ProviderBase) this).GetLength(z) > 0) {
				if (url.Contains(":")) {
					if (url.EndsWith("/")) {
						url.Slice(0, url.e() - 1);
					}

					url.J(':');
				}

				if (!url.EndsWith("/")) {
					url.J('/');
				}

				url.x(z);
			}
		}

		/// <summary>
		/// A copy sends method code 2 to the "copy" action with a "Prefer: respond-async" header. A
		/// move sends method code 7 to the item itself. Both bodies carry the conflict behaviour
		/// and, when a parent is given, a parentReference.
		/// </summary>
		private void CopyOrMove(string z, string newName, bool copy) {
			TextBuffer url = new TextBuffer();
			TextBuffer headers = new TextBuffer();
			TextBuffer savedHeaders = new TextBuffer();
			// The other headers are saved first so the finally block below can restore them after
			// the send, even if it throws.
			savedHeaders.k(GetOtherHeaders());
			if (copy) {
				headers.k(GetOtherHeaders());
				if (headers.e() > 0 && !headers.EndsWith("\r\n")) {
					headers.x("\r\n");
				}

				headers.x("Prefer: respond-async\r\n");
			}

			this.BuildItemUrl(copy ? "copy" : "", "", url);
			UpdateConflictBehavior();
			ConfigurePrimary();
			base.primaryWriter.WriteStartObject();
			base.primaryWriter.WriteProperty("@microsoft.graph.conflictBehavior", conflictBehavior.n(), 2);
			if (copy) {
				base.WriteStringWithType("name", newName, 2);
			}

			if (((ProviderBase) this).GetLength(z) > 0) {
				TextBuffer savedDriveId = new TextBuffer();
				TextBuffer parentId = new TextBuffer();
				parentId.k(z);
				base.primaryWriter.WritePropertyName("parentReference");
				base.primaryWriter.WriteStartObject();
				// For a copy to another drive, driveId is swapped to the target while
				// ResolveRootId runs, so "root" resolves to the target drive's root. The finally
				// block restores driveId even if that lookup throws.
				if (copy && copyToDrive.e() > 0) {
					base.primaryWriter.WriteProperty("driveId", copyToDrive.n(), 2);
					savedDriveId.k(driveId.n());
					driveId.k(copyToDrive.n());
				}

				try {
					this.ResolveRootId(parentId);
				} finally {
					if (copy && copyToDrive.e() > 0) driveId.k(savedDriveId.n());
				}

				base.primaryWriter.WriteProperty("id", parentId.n(), 2);
				base.primaryWriter.WriteEndObject();
			}

			base.primaryWriter.WriteEndObject();
			try {
				SetOtherHeaders(headers.n());
				SendRequestText(url.n(), copy ? 2 : 7, base.primaryWriter.GetOutputData());
			} finally {
				SetOtherHeaders(savedHeaders.n());
			}

			if (copy) {
				// The copy's progress can be polled only through the Location header. An empty
				// value throws 600, so CheckCopyStatus is never left without a URL.
				copyStatusUrl.k(GetHeaderValue("Location"));
				if (copyStatusUrl.e() == 0) throw new MailProtocolException(600, "Server did not return copy status monitor URL.");
			}
		}

		/// <summary>
		/// Downloads the selected item's content. When StartByte is above 0 or a Range is set, a
		/// Range header built by BuildRangeHeader is appended to the other headers for this
		/// request.
		/// </summary>
		private void DownloadContent(long z) {
			TextBuffer url = new TextBuffer();
			TextBuffer headers = new TextBuffer();
			TextBuffer savedHeaders = new TextBuffer();
			TextBuffer rangeHeader = new TextBuffer();
			savedHeaders.k(GetOtherHeaders());
			try {
				this.BuildItemUrl("content", "", url);
				ResumeDownloadIfNeeded(true);
				if (((StartByte > 0L) || Range.e() > 0)) {
					headers.k(GetOtherHeaders());
					savedHeaders.k(GetOtherHeaders());
					if (headers.e() > 0 && !headers.EndsWith("\r\n")) {
						headers.x("\r\n");
					}

					BuildRangeHeader(rangeHeader);
					headers.x("Range: ");
					headers.o(rangeHeader.GetBytes());
					headers.x("\r\n");
					SetOtherHeaders(headers.n());
				}

				this.StartTransfer(true, z);
				this.SendRequestBytes(url.n(), 1, "", false);
			} finally {
				// Headers are restored and RestartTransfer runs even if the request throws.
				SetOtherHeaders(savedHeaders.n());
				this.RestartTransfer();
			}

			ProcessRequestData(uploadData, true);
		}

		/// <summary>
		/// Exact ordinal match: "normal" gives 0, "nearing" 1, "critical" 2. Any other text,
		/// including an empty string, gives 3.
		/// </summary>
		private int ParseQuotaState(string z) {
			if (((ProviderBase) this).CompareOrdinal(z, "normal") == 0) return 0;
			else if (((ProviderBase) this).CompareOrdinal(z, "nearing") == 0) return 1;
			else if (((ProviderBase) this).CompareOrdinal(z, "critical") == 0) return 2;
			else return 3;
		}

		/// <summary>
		/// Exact ordinal match: "personal" gives 0, "business" 1, and anything else 2.
		/// </summary>
		private int ParseDriveType(string z) {
			if (((ProviderBase) this).CompareOrdinal(z, "personal") == 0) return 0;
			else if (((ProviderBase) this).CompareOrdinal(z, "business") == 0) return 1;
			else return 2;
		}

		/// <summary>
		/// Returns the first item whose id matches when an id is given. The path comparison runs
		/// for every item, even when an id is supplied. Returns null if nothing matches.
		/// </summary>
		private DriveItem FindResource(string z, string path) {
			bool hasId = ((ProviderBase) this).GetLength(z) > 0;
			for (int count = GetResourceCount(), index = 0; index < count; index++) {
				DriveItem item = GetResource(index);
				if (hasId && ((ProviderBase) this).CompareOrdinal(z, item.GetId()) == 0) return item;
				if (((ProviderBase) this).CompareOrdinal(path, item.GetPath()) == 0) return item;
			}

			return null;
		}

		/// <summary>
		/// Sends a request for the item addressed by the given id, path or relative path, with no
		/// action segment, and fills item from the response root.
		/// </summary>
		protected internal void ReadDriveItem(string z, string path, string relative, DriveItem item) {
			TextBuffer url = new TextBuffer();
			BuildUrl("", z, path, relative, "", url);
			SendRequestText(url.n(), 1, "");
			this.ReadItem("/json", item);
		}

		/// <summary>
		/// Collects site ids into z, joined with ';'. Without a site id, an empty "search"
		/// parameter is added to /sites; with one, that site's subsites are listed.
		/// </summary>
		private void ListSubSites(TextBuffer z) {
			TextBuffer url = new TextBuffer();
			StringList2 ids = new StringList2();
			url.k("/sites");
			if (siteId.e() > 0) {
				url.AppendFormat("/%s/sites", new object[] { siteId.n() });
			} else {
				AddExtraHeader("search", "");
			}

			AddExtraHeader("$select", "id");
			SendRequestText(url.n(), 1, "");
			base.SetAuthorizationValue("/json/value");
			// Reads items 1 through the count returned by GetTotalBytes on each page. The outer
			// loop ends when no nextLink is present or a page reports a count of 0.
			int count = GetTotalBytes(), index;
			while (count > 0) {
				index = 1;
				while (!(index > count)) {
					AppendIndexed("/json/value", index, "/id");
					ids.Add(GetText());
					index++;
				}

				if (TryReadString("/json/@odata.nextLink", url)) {
					// A nextLink is absolute and complete, so it bypasses the endpoint prefix and
					// query rebuilding.
					absoluteUrl = skipQueryParams = true;
					SendRequestText(url.n(), 1, "");
					base.SetAuthorizationValue("/json/value");
					count = GetTotalBytes();
				} else count = 0;
			}

			this.JoinValues(ids, ";", z);
		}

		/// <summary>
		/// Collects the ids of groups that the user, or the signed-in account, is a member of,
		/// joined with ';'.
		/// </summary>
		private void ListUserGroups(TextBuffer z) {
			TextBuffer url = new TextBuffer();
			StringList2 ids = new StringList2();
			if (userId.e() > 0) {
				url.Format("/users/%s/memberOf", new object[] { userId.n() });
			} else {
				url.k("/me/memberOf");
			}

			AddExtraHeader("$select", "id");
			SendRequestText(url.n(), 1, "");
			base.SetAuthorizationValue("/json/value");
			int count = GetTotalBytes(), index;
			while (count > 0) {
				index = 1;
				while (!(index > count)) {
					AppendIndexed("/json/value", index, "/@odata.type");
					// memberOf can return other object types, so only entries whose @odata.type is
					// exactly "#microsoft.graph.group" are kept.
					if (((ProviderBase) this).CompareOrdinal("#microsoft.graph.group", GetText()) == 0) {
						AppendIndexed("/json/value", index, "/id");
						ids.Add(GetText());
					}

					index++;
				}

				if (TryReadString("/json/@odata.nextLink", url)) {
					absoluteUrl = skipQueryParams = true;
					SendRequestText(url.n(), 1, "");
					base.SetAuthorizationValue("/json/value");
					count = GetTotalBytes();
				} else count = 0;
			}

			this.JoinValues(ids, ";", z);
		}

		/// <summary>
		/// z selects the listing kind: 0 delta, 1 children, 2 search, 3 shared items. Each kind
		/// uses its saved next link when one exists; otherwise it builds a first-page URL and sets
		/// isNextPage to false.
		/// </summary>
		private void ListResources(int z, string query) {
			TextBuffer url = new TextBuffer();
			bool isNextPage = true;
			switch (z) {
				case 0:
					// "latest" is only a marker: it becomes a token=latest parameter and is
					// cleared, so the request below builds a fresh delta URL.
					if (pageToken.EqualsIgnoreCase("latest")) {
						AddExtraHeader("token", "latest");
						pageToken.o();
					}

					// Order of preference is pending page, then held delta link, then a new delta
					// request for the drive root.
					if (pageToken.e() > 0) {
						url.k(pageToken.n());
					} else if (deltaLink.e() > 0) {
						url.k(deltaLink.n());
					} else {
						this.BuildItemUrlFor("delta", "", "", url);
						isNextPage = false;
					}

					break;
				case 1:
					if (childrenUrl.e() > 0) {
						url.k(childrenUrl.n());
					} else {
						this.BuildItemUrl("children", "", url);
						isNextPage = false;
					}

					break;
				case 3:
					if (childrenUrl.e() > 0) {
						url.k(childrenUrl.n());
					} else {
						if (userId.e() > 0) {
							url.Format("/users/%s/drive/sharedWithMe", new object[] { userId.n() });
						} else {
							url.k("/me/drive/sharedWithMe");
						}

						isNextPage = false;
					}

					break;
				case 2:
					if (searchUrl.e() > 0) {
						url.k(searchUrl.n());
					} else {
						this.BuildItemUrl("search", "", url);
						// For example, query "cat" gives ".../root/search(q='cat')" before the
						// query is added with Nw.
						url.x("(q='");
						url.Nw(query);
						url.x("')");
						isNextPage = false;
					}

					break;
			}

			if (!isNextPage && maxResults > 0) {
				AddExtraHeaderInt("$top", maxResults);
			}

			// Next-page links are absolute and complete, so they skip both the endpoint prefix and
			// query rebuilding.
			absoluteUrl = skipQueryParams = isNextPage;
			SendRequestText(url.n(), 1, "");
			// Resources are kept only when AccumulatePages is on, the previous listing was the
			// same kind, and this is a next page. For example, children page 2 after page 1
			// appends, but a search after a children listing clears.
			if (!(AccumulatePages && lastListType == z) || !isNextPage) {
				ClearResources();
			}

			ParseResources();
			switch (z) {
				case 0:
					// Both setters always run, so the link missing from the response is stored as
					// empty and the next ReadDelta follows whichever link was returned.
					this.SetAuthorizationValue(base.HasPath("/json/@odata.nextLink") ? GetText() : "");
					Head(base.HasPath("/json/@odata.deltaLink") ? GetText() : "");
					break;
				case 1:
				case 3:
					this.SetChildrenUrl(base.HasPath("/json/@odata.nextLink") ? GetText() : "");
					break;
				case 2:
					this.SetSearchUrl(base.HasPath("/json/@odata.nextLink") ? GetText() : "");
					break;
			}

			lastListType = z;
		}

		/// <summary>
		/// Reads entries 1 through the count from GetTotalBytes using 1-based "/json/value/[n]"
		/// paths. Each drive is added and reported before the next one is read.
		/// </summary>
		private void ParseDrives() {
			TextBuffer path = new TextBuffer();
			base.SetAuthorizationValue("/json/value");
			for (int count = GetTotalBytes(), index = 1; !(index > count); index++) {
				DriveInfo drive = new DriveInfo();
				path.Format("/json/value/[%d]", new object[] { index });
				ReadDriveInfo(path.n(), drive);
				this.AddDrive(drive);
				RaiseDriveList(drive.GetId(), drive.GetName(), drive.GetDescription(), drive.GetDriveType(), drive.GetOwnerId(), drive.GetOwnerName());
			}
		}

		/// <summary>
		/// Each property is read only when present, so missing ones keep DriveInfo's defaults. When
		/// both user and group owners are present, the group values are read later and win.
		/// </summary>
		private void ReadDriveInfo(string z, DriveInfo drive) {
			if (HasPathWithSuffix(z, "/quota/deleted")) {
				drive.SetQuotaDeleted(ReadLong());
			}

			if (HasPathWithSuffix(z, "/description")) {
				drive.SetDescription(GetText());
			}

			if (HasPathWithSuffix(z, "/id")) {
				drive.SetId(GetText());
			}

			if (HasPathWithSuffix(z, "/name")) {
				drive.SetName(GetText());
			}

			if (HasPathWithSuffix(z, "/owner/user/id")) {
				drive.SetOwnerId(GetText());
			}

			if (HasPathWithSuffix(z, "/owner/user/displayName")) {
				drive.SetOwnerName(GetText());
			}

			if (HasPathWithSuffix(z, "/owner/group/id")) {
				drive.SetOwnerId(GetText());
			}

			if (HasPathWithSuffix(z, "/owner/group/displayName")) {
				drive.SetOwnerName(GetText());
			}

			if (HasPathWithSuffix(z, "/quota/remaining")) {
				drive.SetQuotaRemaining(ReadLong());
			}

			if (HasPathWithSuffix(z, "/quota/state")) {
				drive.SetQuotaState(this.ParseQuotaState(GetText()));
			}

			if (HasPathWithSuffix(z, "/quota/total")) {
				drive.SetQuotaTotal(ReadLong());
			}

			if (HasPathWithSuffix(z, "/driveType")) {
				drive.SetDriveType(this.ParseDriveType(GetText()));
			}

			if (HasPathWithSuffix(z, "/quota/used")) {
				drive.SetQuotaUsed(ReadLong());
			}
		}

		/// <summary>
		/// Same 1-based loop as ParseDrives. For shared listings each entry's remoteItem is read,
		/// since that object describes the shared item.
		/// </summary>
		private void ParseResources() {
			TextBuffer path = new TextBuffer();
			base.SetAuthorizationValue("/json/value");
			for (int count = GetTotalBytes(), index = 1; !(index > count); index++) {
				DriveItem item = new DriveItem();
				path.Format(listSharedResources ? "/json/value/[%d]/remoteItem" : "/json/value/[%d]", new object[] { index });
				this.ReadItem(path.n(), item);
				AddResource(item);
				FireResourceList(item.GetId(), item.GetName(), item.GetPath(), item.GetDescription(), item.GetResourceType(), item.GetCreatedTime(), item.GetModifiedTime(), item.GetSize(), item.GetETag(), item.IsDeleted());
			}
		}

		private void ReadItem(string z, DriveItem item) {
			TextBuffer parentPath = new TextBuffer();
			if (HasPathWithSuffix(z, "/folder/childCount")) {
				item.SetChildCount(ReadInt());
			}

			if (HasPathWithSuffix(z, "/fileSystemInfo/createdDateTime")) {
				item.SetClientCreatedTime(GetText());
			}

			if (HasPathWithSuffix(z, "/fileSystemInfo/lastModifiedDateTime")) {
				item.SetClientModifiedTime(GetText());
			}

			if (HasPathWithSuffix(z, "/file/hashes/crc32Hash")) {
				item.SetCrc32Hash(GetText());
			}

			if (HasPathWithSuffix(z, "/createdDateTime")) {
				item.SetCreatedTime(GetText());
			}

			// deleted is true whenever the path exists, whatever its value.
			item.SetDeleted(HasPathWithSuffix(z, "/deleted"));
			if (HasPathWithSuffix(z, "/description")) {
				item.SetDescription(GetText());
			}

			if (HasPathWithSuffix(z, "/parentReference/driveId")) {
				item.SetDriveId(GetText());
			}

			if (HasPathWithSuffix(z, "/eTag")) {
				item.SetETag(GetText());
			}

			if (HasPathWithSuffix(z, "/id")) {
				item.SetId(GetText());
			}

			if (HasPathWithSuffix(z, "/file/mimeType")) {
				item.SetMimeType(GetText());
			}

			if (HasPathWithSuffix(z, "/lastModifiedDateTime")) {
				item.SetModifiedTime(GetText());
			}

			if (HasPathWithSuffix(z, "/name")) {
				item.SetName(GetText());
			}

			if (HasPathWithSuffix(z, "/parentReference/id")) {
				item.SetParentId(GetText());
			}

			// The path starts empty and is filled only when a parent path exists.
			item.SetPath("");
			if (HasPathWithSuffix(z, "/parentReference/path")) {
				parentPath.k(GetText());
				// Keeps the text after the first ':'; for example, "/drive/root:/Docs" gives
				// parent "/Docs" and path "/Docs/a.txt", and "/drive/root:" gives parent "" and
				// path "/a.txt".
				item.SetParentPath(parentPath.SubstringFrom(parentPath.IndexOf(':') + 1));
				if (parentPath.e() > 0) {
					parentPath.Format("%s/%s", new object[] { item.GetParentPath(), item.GetName() });
					item.SetPath(parentPath.n());
				}
			}

			if (HasPathWithSuffix(z, "/file/hashes/quickXorHash")) {
				item.SetQuickXorHash(GetText());
			}

			if (HasPathWithSuffix(z, "/file/hashes/sha1Hash")) {
				item.SetSha1Hash(GetText());
			}

			if (HasPathWithSuffix(z, "/size")) {
				item.SetSize(ReadLong());
			}

			// Type 0 means a "/file" facet is present; everything else, folders included, is 1.
			item.SetResourceType(HasPathWithSuffix(z, "/file") ? 0 : 1);
			if (HasPathWithSuffix(z, "/webUrl")) {
				item.SetWebUrl(GetText());
			}

			// Counts down from level 2 and stops at the first level whose GetHash is non-empty; if
			// none has one, the level is left at 0.
			for (int level = 2; !(level < 0); level--) {
				item.SetHashLevel(level);
				if (((ProviderBase) this).GetLength(item.GetHash()) > 0) return;
			}
		}

		/// <summary>
		/// Stores the session expiry and moves StartByte to the first expected byte the server
		/// reports.
		/// </summary>
		private void ReadUploadStatus() {
			TextBuffer z = new TextBuffer();
			base.secondaryWriter.SetXPath("/json/expirationDateTime");
			uploadExpDate.k(base.secondaryWriter.GetXText());
			base.secondaryWriter.SetXPath("/json/nextExpectedRanges/[1]");
			z.k(base.secondaryWriter.GetXText());
			int dash = z.IndexOf('-');
			// For example, "26-" has its dash at index 2, so StartByte becomes 26. A dash at index
			// 0 or a missing dash throws 600.
			if (dash > 0) {
				z.Slice(0, dash);
				StartByte = z.ToLong();
			} else throw new MailProtocolException(600, "Could not parse upload response.");
		}

		/// <summary>
		/// Precedence is rename first, then replace when Overwrite is set, otherwise fail.
		/// </summary>
		private void UpdateConflictBehavior() {
			conflictBehavior.k(renameIfExists ? "rename" : Overwrite ? "replace" : "fail");
		}

		/// <summary>
		/// Opens an upload session. A new file is addressed as a child name under the current
		/// selection, and an existing file by its path. The session URL goes into resumeUrl and the
		/// expiry into uploadExpDate.
		/// </summary>
		private void CreateUploadSession(DriveItem z, bool isNew) {
			TextBuffer url = new TextBuffer();
			TextBuffer headers = new TextBuffer();
			TextBuffer savedHeaders = new TextBuffer();
			savedHeaders.k(GetOtherHeaders());
			headers.k(GetOtherHeaders());
			if (headers.e() > 0 && !headers.EndsWith("\r\n")) {
				headers.x("\r\n");
			}

			// An existing item with an eTag is sent an If-Match header, so the session is refused
			// if the item changed since it was read.
			if (!isNew && ((ProviderBase) this).GetLength(z.GetETag()) > 0) {
				headers.AppendFormat("If-Match: %s\r\n", new object[] { z.GetETag() });
			}

			if (isNew) {
				this.BuildItemUrl("createUploadSession", z.GetName(), url);
			} else {
				this.BuildItemUrlFor("createUploadSession", "", z.GetPath(), url);
			}

			UpdateConflictBehavior();
			ConfigurePrimary();
			base.primaryWriter.WriteStartObject();
			base.primaryWriter.WritePropertyName("item");
			base.primaryWriter.WriteStartObject();
			// Existing items are always replaced; only new items use the computed behaviour and
			// carry a name and client times.
			base.primaryWriter.WriteProperty("@microsoft.graph.conflictBehavior", isNew ? conflictBehavior.n() : "replace", 2);
			if (isNew) {
				base.primaryWriter.WriteProperty("name", z.GetName(), 2);
				if (clientCreatedTime.e() > 0 || this.clientModifiedTime.e() > 0) {
					base.primaryWriter.WritePropertyName("fileSystemInfo");
					base.primaryWriter.WriteStartObject();
					base.WriteStringWithType("createdDateTime", clientCreatedTime.n(), 2);
					base.WriteStringWithType("lastModifiedDateTime", this.clientModifiedTime.n(), 2);
					base.primaryWriter.WriteEndObject();
				}
			}

			base.primaryWriter.WriteEndObject();
			base.primaryWriter.WriteEndObject();
			try {
				SetOtherHeaders(headers.n());
				SendRequestText(url.n(), 2, base.primaryWriter.GetOutputData());
			} finally {
				SetOtherHeaders(savedHeaders.n());
			}

			// Both expirationDateTime and uploadUrl must be present; otherwise 600 is thrown.
			if (!(TryReadString("/json/expirationDateTime", uploadExpDate) && TryReadString("/json/uploadUrl", resumeUrl))) throw new MailProtocolException(600, "Failed to create upload session.");
		}

		/// <summary>
		/// A parent id of "root" in any case is replaced by the real id of the drive root, fetched
		/// with only the id selected. Any other value is left as it is.
		/// </summary>
		private void ResolveRootId(TextBuffer z) {
			if (!z.EqualsIgnoreCase("root")) return;
			TextBuffer url = new TextBuffer();
			this.BuildDriveUrl(url);
			url.x("/root");
			AddExtraHeader("$select", "id");
			SendRequestText(url.n(), 1, "");
			base.SetAuthorizationValue("/json/id");
			z.k(GetText());
		}

		private void UploadItem(DriveItem z, bool isNew) {
			// A deferred upload that resumes (StartByte above 0) needs a session URL, or it throws
			// 609.
			if (((TransferEngine2) this).DeferRequest && (StartByte > 0L && resumeUrl.e() == 0)) throw new MailProtocolException(609, "ResumeURL must be set before attempting to resume an upload.");
			ValidateLocalFileReadable();
			TextBuffer tempFile = new TextBuffer();
			bool usedTempFile = false;
			long length = GetContentLength(uploadData);
			// Folders are never uploaded, and an existing item with no content is left alone; a
			// new empty file still goes ahead.
			if (z.GetResourceType() != 0 || (length == 0L && !isNew)) return;
			// When encryption is required, the data is transformed into a temporary local file,
			// and the length is taken from that file instead.
			if ((length > 0L || UploadStream != null) && this.IsEncryptionRequired()) {
				WriteLocalFileName(tempFile);
				this.TransformData(tempFile.n(), true, uploadData, UploadStream);
				usedTempFile = true;
				length = GetFileLength(tempFile.n());
			}

			TextBuffer savedContentType = new TextBuffer();
			TextBuffer savedHeaders = new TextBuffer();
			// Content type, other headers and redirect setting are saved here and restored in the
			// finally block, so upload-only settings never leak into later requests.
			int savedFollowRedirects = GetFollowRedirects();
			try {
				savedContentType.k(GetContentType());
				savedHeaders.k(GetOtherHeaders());
				ClearLogBuffers();
				LogEnabled = true;
				// An empty file is created with one method-code-5 request to the content URL,
				// without a session.
				if (length == 0L) {
					TextBuffer url = new TextBuffer();
					this.BuildItemUrl("content", z.GetName(), url);
					UpdateConflictBehavior();
					AddExtraHeader("@microsoft.graph.conflictBehavior", conflictBehavior.n());
					SetContentType("application/octet-stream");
					try {
						BeginFragmentProgress(0L);
						SendRequestText(url.n(), 5, "");
					} finally {
						this.EndProgress();
					}
				} else {
					// A resumed deferred upload reuses the existing session; every other non-empty
					// upload creates a new one first.
					if (!(((TransferEngine2) this).DeferRequest && StartByte > 0L)) {
						CreateUploadSession(z, isNew);
					}

					SetContentType("application/octet-stream");
					// Deferred uploads are sent in fragments through OnFragmentData with redirects
					// turned off; other uploads send the whole content at once.
					if (((TransferEngine2) this).DeferRequest) {
						SetFollowRedirects(0);
						this.RunFragmentedTransfer(length, uploadData, tempFile.n());
					} else {
						UploadContent(length, tempFile.n());
					}
				}
			} finally {
				// The temporary file is deleted and every saved setting restored, even when the
				// upload throws.
				if (usedTempFile) DeleteFileQuietly(tempFile.n());
				SetContentType(savedContentType.n());
				SetOtherHeaders(savedHeaders.n());
				SetFollowRedirects(savedFollowRedirects);
				LogEnabled = false;
				CompleteTransfer();
			}
		}

		/// <summary>
		/// Most item operations need RemoteId or RemotePath. With both empty, this throws 604.
		/// </summary>
		private void RequireResource() {
			if (remoteId.e() == 0 && remotePath.e() == 0) throw new MailProtocolException(604, "A resource must be selected using RemoteId or RemotePath before attempting this operation.");
		}

		/// <summary>
		/// Updates metadata with method code 7 to the item's id or path URL. If-Match uses the
		/// item's eTag when one exists.
		/// </summary>
		private void PatchItem(DriveItem z) {
			TextBuffer url = new TextBuffer();
			TextBuffer headers = new TextBuffer();
			TextBuffer savedHeaders = new TextBuffer();
			TextBuffer parent = new TextBuffer();
			savedHeaders.k(GetOtherHeaders());
			headers.k(GetOtherHeaders());
			if (headers.e() > 0 && !headers.EndsWith("\r\n")) {
				headers.x("\r\n");
			}

			if (((ProviderBase) this).GetLength(z.GetETag()) > 0) {
				headers.AppendFormat("If-Match: %s\r\n", new object[] { z.GetETag() });
			}

			this.BuildItemUrlFor("", z.GetId(), z.GetPath(), url);
			UpdateConflictBehavior();
			ConfigurePrimary();
			base.primaryWriter.WriteStartObject();
			base.primaryWriter.WriteProperty("@microsoft.graph.conflictBehavior", conflictBehavior.n(), 2);
			base.primaryWriter.WriteProperty("name", z.GetName(), 2);
			base.WriteStringWithType("description", z.GetDescription(), 2);
			// The parent id takes precedence; "root" is resolved first. Without an id, a parent
			// path becomes "/drive/root:" plus the path, so "/Docs" gives "/drive/root:/Docs".
			parent.k(z.GetParentId());
			this.ResolveRootId(parent);
			if (parent.e() > 0) {
				base.primaryWriter.WritePropertyName("parentReference");
				base.primaryWriter.WriteStartObject();
				base.primaryWriter.WriteProperty("id", parent.n(), 2);
				base.primaryWriter.WriteEndObject();
			} else if (((ProviderBase) this).GetLength(z.GetParentPath()) > 0) {
				parent.k("/drive/root:");
				parent.x(z.GetParentPath());
				base.primaryWriter.WritePropertyName("parentReference");
				base.primaryWriter.WriteStartObject();
				base.primaryWriter.WriteProperty("path", parent.n(), 2);
				base.primaryWriter.WriteEndObject();
			}

			if (clientCreatedTime.e() > 0 || this.clientModifiedTime.e() > 0) {
				base.primaryWriter.WritePropertyName("fileSystemInfo");
				base.primaryWriter.WriteStartObject();
				base.WriteStringWithType("createdDateTime", clientCreatedTime.n(), 2);
				base.WriteStringWithType("lastModifiedDateTime", this.clientModifiedTime.n(), 2);
				base.primaryWriter.WriteEndObject();
			}

			base.primaryWriter.WriteEndObject();
			try {
				SetOtherHeaders(headers.n());
				SendRequestText(url.n(), 7, base.primaryWriter.GetOutputData());
			} finally {
				SetOtherHeaders(savedHeaders.n());
			}

			// The client times just sent are copied into the item so the local copy matches what
			// the server now holds.
			if (clientCreatedTime.e() > 0) {
				z.SetClientCreatedTime(clientCreatedTime.n());
			}

			if (this.clientModifiedTime.e() > 0) {
				z.SetClientModifiedTime(this.clientModifiedTime.n());
			}
		}

		/// <summary>
		/// Uploads everything as one range, for example "bytes 0-99/100" for 100 bytes. A
		/// successful TryTransferFile with nothing left in uploadData ends without a request.
		/// </summary>
		private void UploadContent(long z, string localFile) {
			SetContentRange(0L, z - 1L, z);
			bool transferred = TryTransferFile(localFile);
			if (transferred && uploadData.J() == 0) return;
			try {
				BeginFragmentProgress(z);
				omitAuthorization = absoluteUrl = reencodeQuery = true;
				if (transferred) {
					SendRequestRaw(resumeUrl.n(), 5, uploadData.Q(), uploadData.J(), true);
				} else {
					SendRequestText(resumeUrl.n(), 5, "");
				}
			} finally {
				this.EndProgress();
			}
		}

		/// <summary>
		/// Sends one fragment to the session URL with its own Content-Range. StartByte is then set
		/// to totalLength, and a 202 status replaces it with the server's next expected offset.
		/// </summary>
		protected internal override void OnFragmentData(ByteBuffer4 z, long totalLength) {
			omitAuthorization = absoluteUrl = reencodeQuery = true;
			SetContentRange(StartByte, (StartByte + z.J()) - 1L, totalLength);
			SendRequestRaw(resumeUrl.n(), 5, z.Q(), z.J(), true);
			StartByte = totalLength;
			TextBuffer status = new TextBuffer();
			status.k(GetStatusLine());
			if (status.Contains("202")) ReadUploadStatus();
		}

		/// <summary>
		/// Replaces all other headers with this one line; for example, (0, 99, 100) gives
		/// "Content-Range: bytes 0-99/100".
		/// </summary>
		private void SetContentRange(long z, long last, long total) {
			TextBuffer header = new TextBuffer();
			header.x("Content-Range: bytes ");
			header.AppendLong(z);
			header.J('-');
			header.AppendLong(last);
			header.J('/');
			header.AppendLong(total);
			header.x("\r\n");
			SetOtherHeaders(header.n());
		}

		/// <summary>
		/// Builds the final URL: the endpoint plus "/v1.0" unless the path is absolute, then the
		/// path, then query parameters from customHeaders, any existing query, and ExtraHeaders.
		/// </summary>
		private void BuildRequestUrl(string z, TextBuffer url) {
			if (!absoluteUrl) {
				url.k(endpoint.n());
				url.x("/v1.0");
			}

			url.x(z);
			url.Trim();
			if (skipQueryParams) return;
			int queryStart;
			// Custom pairs join ExtraHeaders ahead of any parameters parsed from the URL.
			for (int headerIndex = 0; headerIndex < customHeaders.Count; headerIndex++) {
				TextPair pair = (TextPair) customHeaders[headerIndex];
				AddExtraHeader(pair.GetName(), pair.GetValue());
			}

			// An existing query is cut from the URL and re-added through ExtraHeaders, so all
			// parameters are written out once in one place.
			queryStart = url.IndexOf('?');
			if (queryStart > -1) {
				StringList2 parts = new StringList2();
				SplitValues(url.SubstringFrom(queryStart + 1), "&", parts);
				url.Slice(0, queryStart);
				TextBuffer name = new TextBuffer();
				TextBuffer value = new TextBuffer();
				int partIndex = 0;
				while (partIndex < parts.GetCount()) {
					name.k(parts.GetItem(partIndex));
					int separator = name.IndexOf('=');
					// A part that starts with '=' and has more after it is dropped. A part whose
					// '=' is its last character, or that has no '=', keeps its name with an empty
					// value.
					if (separator >= 0 && separator < name.e() - 1) {
						if (separator > 0) {
							value.k(name.SubstringFrom(separator + 1));
							name.Slice(0, separator);
						} else {
							partIndex++;
							continue;
						}
					} else {
						value.o();
						if (separator > 0) name.Slice(0, separator);
					}

					// For absolute URLs that came from the server, names and values are
					// URL-decoded before being added back. A value whose bytes are valid UTF-8 is
					// read back as UTF-8.
					if (reencodeQuery) {
						name.UrlDecode();
						value.UrlDecode();
						if (ByteSlicer.IsUtf8(value.GetBytes())) {
							value.SetFromUtf8(value.GetBytes());
						}
					}

					AddExtraHeader(name.n(), value.n());
					partIndex++;
				}
			}

			// The first parameter gets '?' and the rest '&'; for example, $top=10 then x=1 gives
			// "?$top=10&x=1" before Nw handles the names and values.
			for (int paramIndex = 0; paramIndex < ExtraHeaders.Count; paramIndex++) {
				TextPair pair = (TextPair) ExtraHeaders[paramIndex];
				url.J(paramIndex > 0 ? '&' : '?');
				url.Nw(pair.GetName());
				url.J('=');
				url.Nw(pair.GetValue());
			}
		}

		/// <summary>
		/// A negative length means the whole data array is sent.
		/// </summary>
		protected internal override void SendRequestRaw(string z, int method, byte[] data, int length, bool option) {
			if (length < 0) length = data.Length;
			// An OAuth token is used only when OAuth is ready, this request keeps authorization,
			// and no explicit value was set. Auto-refresh renews the token first.
			if (oauth.IsRequestReady() && !omitAuthorization && authorization.e() == 0) {
				if (oauth.IsAutoRefresh()) oauth.Authorize(false);
				base.SetAuthorization(oauth.GetAccessToken());
			}

			TextBuffer requestUrl = new TextBuffer();
			TextBuffer savedAuthorization = new TextBuffer();
			try {
				// Session and monitor URLs are sent without authorization. The current value is
				// saved and cleared for this one request.
				if (omitAuthorization) {
					savedAuthorization.k(base.GetAuthorization());
					base.SetAuthorization("");
				}

				BuildRequestUrl(z, requestUrl);
				SetUrl(requestUrl.n());
				this.AppendPostData(data, 0, length);
				PerformRequest(method, option);
			} finally {
				// The saved value is restored only when it was non-empty, so a request without a
				// prior value leaves authorization empty.
				if (savedAuthorization.e() > 0) {
					base.SetAuthorization(savedAuthorization.n());
				}

				// Log buffers are kept only while an upload has LogEnabled set.
				if (!LogEnabled) ClearLogBuffers();
				this.LogTransferDetails();
				CompleteTransfer();
			}
		}

		/// <summary>
		/// Clears the four per-request flags before the base completes, so each flag affects only
		/// the request it was set for.
		/// </summary>
		protected internal override void CompleteTransfer() {
			skipQueryParams = absoluteUrl = omitAuthorization = reencodeQuery = false;
			base.CompleteTransfer();
		}

		/// <summary>
		/// Always throws. The message is "Server Error", then " [code]: " or ": ", then the error
		/// message; if the body can't be parsed, a fixed message is used instead.
		/// </summary>
		protected internal override void OnResponseError(TextBuffer z) {
			TextBuffer message = new TextBuffer();
			ConfigureSecondary();
			try {
				base.secondaryWriter.SetInput(z.n());
				base.secondaryWriter.Process();
				message.k("Server Error");
				if (base.HasPath("/json/error/code")) {
					message.AppendFormat(" [%s]: ", new object[] { GetText() });
				} else {
					message.x(": ");
				}

				base.secondaryWriter.SetXPath("/json/error/message");
				message.x(base.secondaryWriter.GetXText());
			} catch (Exception) {
				message.k("Unable to parse the response error from the received data.");
			}

			// Messages containing accessDenied, unauthenticated or Unauthorized throw 603; every
			// other error throws 600.
			if (!(!message.Contains("accessDenied") && !message.Contains("unauthenticated")) || message.Contains("Unauthorized")) {
				throw new MailProtocolException(603, message.n());
			}

			throw new MailProtocolException(600, message.n());
		}

		/// <summary>
		/// Each Fire method forwards to the owner only when events is set; otherwise it does
		/// nothing.
		/// </summary>
		public void FireDriveList(string z, string name, string description, int driveType, string ownerId, string ownerName) {
			if (events != null) {
				events.FireDriveList(z, name, description, driveType, ownerId, ownerName);
			}
		}

		public override void FireFragmentComplete(int z, int fragmentCount, bool[] interrupt) {
			if (events != null) {
				events.FireFragmentComplete(z, fragmentCount, interrupt);
			}
		}

		public virtual void FireResourceList(string z, string name, string path, string description, int resourceType, string createdTime, string modifiedTime, long size, string eTag, bool deleted) {
			if (events != null) {
				events.FireResourceList(z, name, path, description, resourceType, createdTime, modifiedTime, size, eTag, deleted);
			}
		}
	}

}
