/*
 * Wraps the Google Drive v3 REST API on top of JsonNodeBase's request and JSON-reading helpers,
 * covering files, folders, revisions, permissions, shared drives, change lists and resumable
 * uploads. Public methods check their arguments and queue query parameters with AddExtraHeader and
 * related calls. Where a body is needed they write JSON through primaryWriter, then send with
 * SendRequestText or SendRequestBytes. The overridden SendRequestRaw adds an OAuth token and
 * builds the URL through BuildRequestUrl and BuildQueryParams. Responses are read with HasPath,
 * HasPathWithSuffix and GetText into instance lists and echoed through the Fire* callbacks. Page
 * tokens kept on the instance let a later call resume a listing.
 */
using System;

namespace BlobStorage
{
    /// <summary>
    /// The Fire* methods at the bottom forward each event to the owner only when the owner passed
    /// to the constructor implements IChangeListEvents; otherwise they do nothing.
    /// </summary>
    internal class DriveClient : JsonNodeBase, IChangeListEvents, IBaseTransferEvents, ISslEvents
    {
        // Instance data for class.
        private bool includeFolderProperties;
        /// <summary>
        /// Defaults to true. ListChanges sends includeItemsFromAllDrives and driveId only while
        /// this is set, whereas ListResourcesInternal also forces the parameter for scopes 2 and 3.
        /// </summary>
        private bool includeItemsFromAllDrives;
        /// <summary>
        /// Kept in 0..2 by SetListResourcesMode. ListResourcesInternal adds a q filter that
        /// excludes folders for 1 and keeps only folders for 2; 0 adds no filter.
        /// </summary>
        private int listResourcesMode;
        /// <summary>
        /// Kept in 0..3. FormatCorpora maps it to user, domain, drive or allDrives, and scope 2
        /// also requires sharedDriveId before any listing request is sent.
        /// </summary>
        private int listResourcesScope;
        /// <summary>
        /// Like the other max*Results fields, -1 means no pageSize parameter is sent; otherwise the
        /// setter allows 1..100.
        /// </summary>
        private int maxPermissionResults;
        private int maxResults;
        /// <summary>
        /// Sent as pageSize for revision listings only when it is not -1.
        /// </summary>
        private int maxRevisionResults;
        private int maxSharedDriveResults;
        /// <summary>
        /// Overwritten after every ListResourcesInternal call from the response's incompleteSearch
        /// flag; it can be read through the SearchIncomplete setting but never set through it.
        /// </summary>
        private bool searchIncomplete;
        /// <summary>
        /// Adds transferOwnership=true to permission create and update requests (actions 1 and 2)
        /// in ApplyPermission; delete requests never send it.
        /// </summary>
        private bool transferOwnership;
        /// <summary>
        /// When true, useDomainAdminAccess=true is added to permission, shared drive listing,
        /// shared drive lookup and restriction requests.
        /// </summary>
        private bool useDomainAdminAccess;
        private OAuthSettings2 oauth;
        /// <summary>
        /// While true, BuildRequestUrl treats the path as a complete URL (the resumable session
        /// URL) and does not prefix serverUrl. CompleteTransfer sets it back to false unless
        /// holdTransferState is set.
        /// </summary>
        private bool useAbsoluteUrl;
        /// <summary>
        /// Set only around the first request of ExportContent so that CompleteTransfer skips its
        /// cleanup between that request and the read of its Content-Length header.
        /// </summary>
        private bool holdTransferState;
        private AboutInfo aboutInfo = new AboutInfo();
        private ObjectList2 changeItems = new ObjectList2();
        /// <summary>
        /// Receives ListByParents results, kept apart from resources so a parent listing does not
        /// overwrite the file, revision or upload items held there.
        /// </summary>
        private ObjectList2 fileListings = new ObjectList2();
        /// <summary>
        /// Holds listing results and also serves as input to CreatePermissions; items read from the
        /// server carry action 0 and are therefore skipped when applied.
        /// </summary>
        private ObjectList2 permissionItems = new ObjectList2();
        /// <summary>
        /// Name/value pairs added through SetCookie, merged into every request's query by
        /// BuildQueryParams; a q entry here is joined to any q built by the method itself.
        /// </summary>
        private ObjectList2 extraQueryParams = new ObjectList2();
        /// <summary>
        /// Shared by file listings, revision listings, BuildRequestBytes and the index-qualified
        /// settings. Uploads use resources[0] as a metadata template, and ResumeUpload finds its
        /// item here by Id.
        /// </summary>
        private ObjectList2 resources = new ObjectList2();
        private ObjectList2 sharedDrives = new ObjectList2();
        /// <summary>
        /// Holds a value given through SetAuthorization. While it is non-empty, SendRequestRaw does
        /// not inject the OAuth access token.
        /// </summary>
        private TextBuffer authorization = new TextBuffer();
        /// <summary>
        /// Only one of this and startPageToken stays non-empty: SetAuthorizationValue and
        /// SetStartPageToken each clear the other when given a non-empty value.
        /// </summary>
        private TextBuffer changesPageToken = new TextBuffer();
        private TextBuffer fileListPageToken = new TextBuffer();
        /// <summary>
        /// Each export format setting is an extension, optionally with a leading dot and a comma
        /// followed by an explicit MIME type, as parsed by GetExportFormat.
        /// </summary>
        private TextBuffer docsExportFormat = new TextBuffer();
        private TextBuffer drawingsExportFormat = new TextBuffer();
        private TextBuffer sheetsExportFormat = new TextBuffer();
        private TextBuffer slidesExportFormat = new TextBuffer();
        private TextBuffer startPageToken = new TextBuffer();
        private TextBuffer permissionsPageToken = new TextBuffer();
        /// <summary>
        /// Doubles as the in-memory upload source and the destination for downloaded, exported and
        /// raw SendRequest response data.
        /// </summary>
        private ByteBuffer4 uploadContent = new ByteBuffer4();
        private TextBuffer filesPageToken = new TextBuffer();
        private TextBuffer revisionsPageToken = new TextBuffer();
        /// <summary>
        /// The session URL from the Location header of CreateUploadSession. Chunk uploads, status
        /// queries and resumes are sent here with useAbsoluteUrl set.
        /// </summary>
        private TextBuffer resumeUrl = new TextBuffer();
        /// <summary>
        /// Written through SetProxy and the SharedDriveId setting. It is sent as driveId for change
        /// tokens, change lists and scope-2 listings.
        /// </summary>
        private TextBuffer sharedDriveId = new TextBuffer();
        private TextBuffer sharedDrivesPageToken = new TextBuffer();
        /// <summary>
        /// "default" makes SetFields use each method's own field list and BuildRequestBytes use its
        /// built-in list; "*" is what IncludeAllFields sets; any other value is sent as the fields
        /// parameter unchanged.
        /// </summary>
        private TextBuffer requestedFields = new TextBuffer();
        private TextBuffer clientCreatedTime = new TextBuffer();
        private TextBuffer clientModifiedTime = new TextBuffer();
        /// <summary>
        /// When non-empty, lookups, downloads, metadata-only updates and deletes through
        /// BuildRequestHeaders address this revision of the file instead of the file itself, and
        /// BuildRequestBytes loads results as revisions.
        /// </summary>
        private TextBuffer revisionId = new TextBuffer();
        /// <summary>
        /// Stays null unless the owner implements IChangeListEvents, in which case all Fire*
        /// methods forward to it.
        /// </summary>
        private IChangeListEvents events = null;
        /// <summary>
        /// Base URL put in front of every relative request path; settable through the HostName or
        /// URL setting.
        /// </summary>
        private TextBuffer serverUrl = new TextBuffer();

        public DriveClient(object owner, object context): base(owner, context)
        {
            // Only owners implementing the interface receive callbacks; any other owner is
            // accepted silently.
            if (owner is IChangeListEvents)
                events = (IChangeListEvents) (owner);
            // The OAuth endpoints and Drive scope are configured here and again in InitDefaults,
            // so Reset restores the same values.
            oauth = new OAuthSettings2(null, context, this);
            oauth.ConfigureRequest("https://accounts.google.com/o/oauth2/auth", "https://accounts.google.com/o/oauth2/token", "https://www.googleapis.com/auth/drive");
            InitDefaults();
        }

        /// <summary>
        /// Called by the constructor and by Reset after base.Reset, so the two must stay in step:
        /// every field added here must also be reset here.
        /// </summary>
        private void InitDefaults()
        {
            useAbsoluteUrl = false;
            includeFolderProperties = false;
            includeItemsFromAllDrives = true;
            listResourcesMode = 0;
            listResourcesScope = 0;
            // -1 is the "not set" marker that the listing methods test before adding pageSize.
            maxPermissionResults = -1;
            maxResults = -1;
            maxSharedDriveResults = -1;
            searchIncomplete = false;
            holdTransferState = false;
            transferOwnership = false;
            useDomainAdminAccess = false;
            maxRevisionResults = -1;

            SetContentType("application/json");
            aboutInfo.Mv();
            changeItems.Clear();
            fileListings.Clear();
            changesPageToken.o();
            fileListPageToken.o();
            docsExportFormat.k("docx");
            drawingsExportFormat.k("png");
            sheetsExportFormat.k("xlsx");
            slidesExportFormat.k("pptx");
            serverUrl.k("https://www.googleapis.com");
            startPageToken.o();
            permissionItems.Clear();
            permissionsPageToken.o();
            extraQueryParams.Clear();
            resources.Clear();
            uploadContent.e();
            filesPageToken.o();
            // "default" is the marker SetFields and BuildRequestBytes compare against before
            // choosing their own field lists.
            requestedFields.k("default");
            resumeUrl.o();
            sharedDriveId.o();
            sharedDrives.Clear();
            sharedDrivesPageToken.o();
            clientCreatedTime.o();
            clientModifiedTime.o();
            revisionsPageToken.o();
            revisionId.o();
            authorization.o();
            oauth.ConfigureRequest("https://accounts.google.com/o/oauth2/auth", "https://accounts.google.com/o/oauth2/token", "https://www.googleapis.com/auth/drive");
        }

        public AboutInfo GetAboutInfo()
        {
            return aboutInfo;
        }

        /// <summary>
        /// The value is kept locally and passed to the base. A non-empty local copy tells
        /// SendRequestRaw to skip OAuth, so clearing it with an empty value brings OAuth back.
        /// </summary>
        public override void SetAuthorization(string value)
        {
            authorization.k(value);
            base.SetAuthorization(value);
        }

        public override string GetAuthorization()
        {
            // Returns the locally stored value, not the base's. After SendRequestRaw injects an
            // OAuth token through base.SetAuthorization, this still returns the explicit value
            // only.
            return authorization.n();
        }

        /// <summary>
        /// Returns the changes page token, which ListChanges fills from nextPageToken and prefers
        /// over startPageToken as the next pageToken.
        /// </summary>
        public string GetText()
        {
            return changesPageToken.n();
        }
        /// <summary>
        /// Stores the changes page token. A non-empty value clears startPageToken first, so
        /// ListChanges never has two competing tokens; an empty value leaves startPageToken alone.
        /// </summary>
        public void SetAuthorizationValue(string value)
        {
            if (GetLength(value) > 0 && GetLength(this.GetStartPageToken()) > 0)
                this.SetStartPageToken("");
            changesPageToken.k(value);
        }

        public string GetChildren()
        {
            return fileListPageToken.n();
        }
        public void SetFileListPageToken(string value)
        {
            fileListPageToken.k(value);
        }

        public ObjectList2 GetChangeItems()
        {
            return changeItems;
        }

        public ObjectList2 GetFileListings()
        {
            return fileListings;
        }

        public int GetListResourcesMode()
        {
            return listResourcesMode;
        }
        /// <summary>
        /// Also reached from HandleProperty, so the same 0..2 check applies to the
        /// ListResourcesMode setting.
        /// </summary>
        public void SetListResourcesMode(int value)
        {
            if (value < 0 || value > 2)
                throw new MailProtocolException(202, "ListResourcesMode must be set to 0, 1, or 2.");
            listResourcesMode = value;
        }

        /// <summary>
        /// Returns listResourcesScope, which HandleProperty reports for the ListResourcesScope
        /// setting.
        /// </summary>
        public int GetBodyMode()
        {
            return listResourcesScope;
        }
        public void SetListResourcesScope(int value)
        {
            if (value < 0 || value > 3)
                throw new MailProtocolException(202, "ListResourcesScope must be set to 0, 1, 2, or 3.");
            listResourcesScope = value;
        }

        /// <summary>
        /// Returns maxPermissionResults. This instance method is distinct from base.GetTotalBytes,
        /// which the Read* methods use as a JSON element count.
        /// </summary>
        public int GetTotalBytes()
        {
            return maxPermissionResults;
        }
        public void SetMaxPermissionResults(int value)
        {
            // Accepts -1 or 1..100: 0 fails the first test, 101 fails the upper bound, and -5
            // fails both alternatives of the first test, so each throws error 202.
            if (!(value == -1 || value >= 1) || value > 100)
                throw new MailProtocolException(202, "Valid values for MaxPermissionResults are -1 or 1-100 (inclusive).");
            maxPermissionResults = value;
        }

        /// <summary>
        /// Returns maxResults, the pageSize used by ListResourcesInternal and ListChanges.
        /// </summary>
        public int GetXPath()
        {
            return maxResults;
        }
        public void SetMaxResults(int value)
        {
            // Accepts -1 or 1..1000; for example 1000 is stored while 0 and 1001 throw error 202.
            if (!(value == -1 || value >= 1) || value > 1000)
                throw new MailProtocolException(202, "Valid values for MaxResults are -1 or 1-1000 (inclusive).");
            maxResults = value;
        }

        /// <summary>
        /// Stores the revision page token that FireSslStatus sends and updates; BuildRequestBytes
        /// clears it when it loads revisions.
        /// </summary>
        public void Put(string value)
        {
            revisionsPageToken.k(value);
        }

        /// <summary>
        /// Returns maxSharedDriveResults for the MaxSharedDriveResults setting.
        /// </summary>
        public int RemoveExpiredCookies()
        {
            return maxSharedDriveResults;
        }
        public void SetMaxSharedDriveResults(int value)
        {
            if (!(value == -1 || value >= 1) || value > 100)
                throw new MailProtocolException(202, "Valid values for MaxSharedDriveResults are -1 or 1-100 (inclusive).");
            maxSharedDriveResults = value;
        }

        public string GetStartPageToken()
        {
            return startPageToken.n();
        }
        /// <summary>
        /// A non-empty start token clears the changes page token through SetAuthorizationValue, so
        /// ListChanges then starts from this token.
        /// </summary>
        public void SetStartPageToken(string value)
        {
            if (GetLength(value) > 0 && GetLength(this.GetText()) > 0)
                this.SetAuthorizationValue("");
            startPageToken.k(value);
        }

        /// <summary>
        /// Returns the permissions page token. This is unrelated to base.ConfigureSecondary, which
        /// OnResponseError calls to prepare secondaryWriter.
        /// </summary>
        public string ConfigureSecondary()
        {
            return permissionsPageToken.n();
        }
        public void SetPermissionsPageToken(string value)
        {
            permissionsPageToken.k(value);
        }

        public ObjectList2 GetPermissionItems()
        {
            return permissionItems;
        }

        public ObjectList2 GetExtraQueryParams()
        {
            return extraQueryParams;
        }

        public byte[] GetUploadContent()
        {
            return uploadContent.Q();
        }
        public void SetUploadContent(byte[] value)
        {
            uploadContent.k(value);
        }

        public string GetFilesPageToken()
        {
            return filesPageToken.n();
        }
        public void SetFilesPageToken(string value)
        {
            filesPageToken.k(value);
        }

        public ObjectList2 GetResourceList()
        {
            return resources;
        }

        public string GetResumeUrl()
        {
            return resumeUrl.n();
        }
        public void SetResumeUrl(string value)
        {
            resumeUrl.k(value);
        }

        public string GetSharedDriveId()
        {
            return sharedDriveId.n();
        }
        /// <summary>
        /// Stores the shared drive Id; the SharedDriveId setting routes its writes here.
        /// </summary>
        public void SetProxy(string value)
        {
            sharedDriveId.k(value);
        }

        public string GetSharedDrivesPageToken()
        {
            return sharedDrivesPageToken.n();
        }
        public void SetSharedDrivesPageToken(string value)
        {
            sharedDrivesPageToken.k(value);
        }

        public ObjectList2 GetSharedDriveList()
        {
            return sharedDrives;
        }

        public ClientConfig GetOAuthClient()
        {
            return oauth.AccessTokenLifetime();
        }

        /// <summary>
        /// Base state is reset first, then every field here goes back to its default.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.InitDefaults();
        }

        /// <summary>
        /// Each setting name supports a read when entry.IsFlag() is true, returning the value as
        /// text, and otherwise a write, after which control falls through to the empty-string
        /// return. Names not matched here go to OAuth or the base.
        /// </summary>
        protected internal override string HandleProperty(ConfigEntry entry)
        {
            if (entry.NameEquals("ClientCreatedTime"))
            {
                if (entry.IsFlag())
                    return clientCreatedTime.n();

                clientCreatedTime.k(entry.GetValue());
            }
            else if (entry.NameEquals("ClientModifiedTime"))
            {
                if (entry.IsFlag())
                    return clientModifiedTime.n();

                clientModifiedTime.k(entry.GetValue());
            }
            else if (entry.NameEquals("DocsExportFormat"))
            {
                if (entry.IsFlag())
                    return docsExportFormat.n();

                docsExportFormat.k(entry.GetValue());
            }
            else if (entry.NameEquals("DrawingsExportFormat"))
            {
                if (entry.IsFlag())
                    return drawingsExportFormat.n();

                drawingsExportFormat.k(entry.GetValue());
            }
            else if (entry.NameEquals("HostName") || entry.NameEquals("URL"))
            {
                if (entry.IsFlag())
                    return serverUrl.n();

                serverUrl.k(entry.GetValue());
            }
            else if (entry.NameEquals("IconLink") && entry.IsFlag())
            {
                // The index qualifier is checked against resources, not fileListings, so these
                // read-only settings only reflect listings held in resources; an out-of-range
                // index throws error 605.
                int index = entry.GetQualifierInt();

                // Make sure the index is valid.
                if (index < 0 || !(index < resources.Count))
                    throw new MailProtocolException(605, "Invalid index.");

                return ((DriveFile) (resources[index])).GetIconLink();
            }
            else if (entry.NameEquals("IncludeFolderProperties"))
            {
                if (entry.IsFlag())
                    return includeFolderProperties ? "True" : "False";

                includeFolderProperties = entry.AsBool();
            }
            else if (entry.NameEquals("IncludeItemsFromAllDrives"))
            {
                if (entry.IsFlag())
                    return includeItemsFromAllDrives ? "True" : "False";

                includeItemsFromAllDrives = entry.AsBool();
            }
            else if (entry.NameEquals("ListResourcesMode"))
            {
                // Writes go through the public setters so the same range checks and error 202
                // apply to configuration strings.
                if (entry.IsFlag())
                    return this.GetListResourcesMode().ToString();

                SetListResourcesMode(entry.AsInt());
            }
            else if (entry.NameEquals("ListResourcesScope"))
            {
                if (entry.IsFlag())
                    return this.GetBodyMode().ToString();

                SetListResourcesScope(entry.AsInt());
            }
            else if (entry.NameEquals("MaxPermissionResults"))
            {
                if (entry.IsFlag())
                    return this.GetTotalBytes().ToString();

                SetMaxPermissionResults(entry.AsInt());
            }
            else if (entry.NameEquals("MaxResults"))
            {
                if (entry.IsFlag())
                    return this.GetXPath().ToString();

                SetMaxResults(entry.AsInt());
            }
            else if (entry.NameEquals("MaxSharedDriveResults"))
            {
                if (entry.IsFlag())
                    return this.RemoveExpiredCookies().ToString();

                SetMaxSharedDriveResults(entry.AsInt());
            }
            else if (entry.NameEquals("NormalizedFileName") && entry.IsFlag())
            {
                // Builds the name on demand with GetNormalizedFileName, so an invalid export
                // format setting can surface as error 202 while only this value is being read.
                int index = entry.GetQualifierInt();

                // Make sure the index is valid.
                if (index < 0 || !(index < resources.Count))
                    throw new MailProtocolException(605, "Invalid index.");

                TextBuffer fileName = new TextBuffer();
                this.GetNormalizedFileName((DriveFile) (resources[index]), fileName);
                return fileName.n();
            }
            else if (entry.NameEquals("ResourceKey") && entry.IsFlag())
            {
                int index = entry.GetQualifierInt();

                // Make sure the index is valid.
                if (index < 0 || !(index < resources.Count))
                    throw new MailProtocolException(605, "Invalid index.");

                return ((DriveFile) (resources[index])).GetResourceKey();
            }
            else if (entry.NameEquals("SearchIncomplete") && entry.IsFlag())
            {
                return searchIncomplete.ToString();
            }
            else if (entry.NameEquals("SharedDriveId"))
            {
                if (entry.IsFlag())
                    return this.GetSharedDriveId();

                SetProxy(entry.GetValue());
            }
            else if (entry.NameEquals("SheetsExportFormat"))
            {
                if (entry.IsFlag())
                    return sheetsExportFormat.n();

                sheetsExportFormat.k(entry.GetValue());
            }
            else if (entry.NameEquals("SlidesExportFormat"))
            {
                if (entry.IsFlag())
                    return slidesExportFormat.n();

                slidesExportFormat.k(entry.GetValue());
            }
            else if (entry.NameEquals("TransferOwnership"))
            {
                if (entry.IsFlag())
                    return transferOwnership ? "True" : "False";

                transferOwnership = entry.AsBool();
            }
            else if (entry.NameEquals("UseDomainAdminAccess"))
            {
                if (entry.IsFlag())
                    return useDomainAdminAccess ? "True" : "False";

                useDomainAdminAccess = entry.AsBool();
            }
            else if (entry.NameEquals("IncludeAllFields"))
            {
                // Reports True only when RequestedFields is exactly "*". Setting false restores
                // "default" rather than any earlier custom field list.
                if (entry.IsFlag())
                    return requestedFields.IsEqual("*") ? "True" : "False";

                if (entry.AsBool())
                    requestedFields.k("*");
                else
                    requestedFields.k("default");
            }
            else if (entry.NameEquals("RequestedFields"))
            {
                if (entry.IsFlag())
                    return requestedFields.n();

                requestedFields.k(entry.GetValue());
            }
            else if (entry.NameEquals("RevisionId"))
            {
                if (entry.IsFlag())
                    return revisionId.n();

                revisionId.k(entry.GetValue());
            }
            else
            {
                // If the setting belongs to the OAuth settings, hand it over to them.
                if (oauth != null && oauth.IsOAuthSetting(entry))
                {
                    return oauth.ProcessSetting(entry);
                }

                // A LogLevel write is given to both the OAuth settings and the base so their
                // logging matches; a read is answered by the base alone.
                if (entry.NameEquals("LogLevel"))
                {
                    if (entry.IsFlag())
                        return base.HandleProperty(entry);
                    oauth.ProcessSetting(entry);
                    return base.HandleProperty(entry);
                }

                return base.HandleProperty(entry);
            }

            // Reached after any handled write, which therefore always reports an empty string.
            return "";
        }

        // Drive methods
        public void AddParent(string resourceId, string parentIds)
        {
            CheckValue(resourceId, "Must specify a resource Id when calling this method.", true);
            this.UpdateParents(resourceId, "", parentIds);
        }

        /// <summary>
        /// Adds a user query parameter to extraQueryParams, distinct from base.SetCookie, which
        /// ExportContent uses for Range and Accept-Encoding.
        /// </summary>
        public void SetCookie(string name, string value)
        {
            AddHeaderEntry(extraQueryParams, name, value, false);
        }

        /// <summary>
        /// Creates a permission on a shared drive through ApplyPermission with action 1 and returns
        /// the new permission Id.
        /// </summary>
        public string CreateSharedDrivePermission(string driveId, int role, int permissionType, string email)
        {
            CheckValue(driveId, "Must specify a shared drive Id when calling this method.", true);
            CheckValuePresent(email, "Must specify an email when calling this method.");

            // Roles map through FormatRole: 0 reader, 1 commenter, 2 writer, 4 fileOrganizer and 5
            // organizer are accepted, while 3 (owner) and anything outside 0..5 throw error 202.
            if (!(role >= 0 && role <= 5) || role == 3)
                throw new MailProtocolException(202, "Invalid role, must be 0, 1, 2, 4, or 5.");

            // Only types 0 (user) and 1 (group) are allowed, matching the email-based branch of
            // ApplyPermission; domain and anyone types are not accepted here.
            if (permissionType < 0 || permissionType > 1)
                throw new MailProtocolException(202, "Invalid permission type, must be 0 or 1.");

            PermissionItem permission = new PermissionItem();
            permission.SetRole(role);
            permission.SetPermissionType(permissionType);
            permission.SetEmail(email);
            permission.SetAction(1);

            this.ApplyPermission(driveId, permission);

            // ApplyPermission has already sent the request, so this reads the id of that response
            // again for the return value.
            base.SetAuthorizationValue("/json/id");
            return base.GetText();
        }

        /// <summary>
        /// Forces an authorization and hands the token to the base only, leaving the local
        /// authorization field empty so SendRequestRaw keeps managing OAuth tokens.
        /// </summary>
        public void RefreshAccessToken()
        {
            oauth.Authorize(true);
            base.SetAuthorization(oauth.GetAccessToken());
        }

        /// <summary>
        /// Copies a file under a new name and returns the copy's Id. parentIds is comma-separated,
        /// and a client modified time, if configured, is sent with the copy.
        /// </summary>
        public string CopyFile(string resourceId, string newName, string parentIds)
        {
            CheckValue(resourceId, "Must specify a resource Id when calling this method.", true);
            CheckValuePresent(newName, "Must specify a new name when calling this method.");

            TextBuffer path = new TextBuffer();
            StringList2 parents = new StringList2();
            path.k("/drive/v3/files");
            path.J('/');
            path.Nw(resourceId);
            path.x("/copy");

            // The parents list is passed with the same flag used for every optional value in this
            // file.
            SplitValues(parentIds, ",", parents);

            AddExtraHeader("supportsAllDrives", "true");

            ConfigurePrimary();
            base.primaryWriter.WriteStartObject();
            base.WriteString("name", newName);
            this.WriteArrayOptional("parents", parents, 2);
            base.WriteStringWithType("modifiedTime", clientModifiedTime.n(), 2);
            base.primaryWriter.WriteEndObject();

            // The body is sent with method code 2 and the id of the response becomes the return
            // value.
            SendRequestText(path.n(), 2, base.primaryWriter.GetOutputData());

            base.SetAuthorizationValue("/json/id");
            return base.GetText();
        }

        /// <summary>
        /// Creates a folder named name under the comma-separated parentIds and returns the new
        /// folder's Id.
        /// </summary>
        public string WriteString(string name, string parentIds)
        {
            CheckValuePresent(name, "Must specify a name when calling this method.");

            StringList2 parents = new StringList2();
            SplitValues(parentIds, ",", parents);

            AddExtraHeader("supportsAllDrives", "true");

            ConfigurePrimary();
            base.primaryWriter.WriteStartObject();
            base.WriteString("kind", "drive#file");
            base.WriteString("name", name);
            base.WriteString("mimeType", "application/vnd.google-apps.folder");
            this.WriteArrayOptional("parents", parents, 2);
            base.WriteStringWithType("createdTime", clientCreatedTime.n(), 2);
            base.WriteStringWithType("modifiedTime", clientModifiedTime.n(), 2);

            // resources[0] is whatever the last listing or load left first, so callers wanting
            // copied folder properties must load the template resource just before this call.
            if (includeFolderProperties && resources.Count > 0)
            {
                // We always take the properties of the first resource retrieved by the last operation.
                DriveFile resource = (DriveFile) (resources[0]);

                // When a client time is configured, an empty value replaces the copied time, so
                // the client time already written earlier in the body is the one that applies.
                base.WriteStringWithType("createdTime", (clientCreatedTime.e() > 0) ? "" : resource.GetCreatedTime(), 2);
                base.WriteStringWithType("description", resource.GetDescription(), 2);
                base.WriteStringWithType("modifiedTime", (clientModifiedTime.e() > 0) ? "" : resource.GetModifiedTime(), 2);
                base.WriteStringWithType("starred", resource.IsStarred() ? "true" : "", 4);
            }

            base.primaryWriter.WriteEndObject();
            SendRequestText("/drive/v3/files", 2, base.primaryWriter.GetOutputData());
            base.SetAuthorizationValue("/json/id");
            return base.GetText();
        }

        /// <summary>
        /// Creates a shared drive and returns its Id. requestId is mandatory and is sent as a query
        /// parameter.
        /// </summary>
        public string CreateSharedDrive(string name, string requestId)
        {
            CheckValuePresent(name, "Must specify a name when calling this method.");
            CheckValuePresent(requestId, "Must specify a non-empty request Id when calling this method.");

            AddExtraHeader("requestId", requestId);

            ConfigurePrimary();
            base.primaryWriter.WriteStartObject();
            base.WriteString("kind", "drive#drive");
            base.WriteString("name", name);
            base.primaryWriter.WriteEndObject();
            SendRequestText("/drive/v3/drives", 2, base.primaryWriter.GetOutputData());

            base.SetAuthorizationValue("/json/id");
            return base.GetText();
        }

        /// <summary>
        /// Sends method code 6 to the file, or to its revision when revisionId is set, with an
        /// empty body.
        /// </summary>
        public void BuildRequestHeaders(string resourceId)
        {
            CheckValue(resourceId, "Must specify a resource Id when calling this method.", true);

            TextBuffer path = new TextBuffer();
            path.k("/drive/v3/files");
            path.J('/');
            path.Nw(resourceId);

            AddExtraHeader("supportsAllDrives", "true");

            if (revisionId.e() > 0)
            {
                path.x("/revisions/");
                path.Nw(revisionId.n());
            }

            SendRequestText(path.n(), 6, "");
        }

        /// <summary>
        /// Sends method code 6 to the shared drive's path with an empty body.
        /// </summary>
        public void DeleteSharedDrive(string driveId)
        {
            CheckValue(driveId, "Must specify a shared drive Id when calling this method.", true);

            TextBuffer path = new TextBuffer();
            path.k("/drive/v3/drives");
            path.J('/');
            path.Nw(driveId);

            SendRequestText(path.n(), 6, "");
        }

        /// <summary>
        /// Downloads a file's bytes or exports a Google-native document. A metadata request runs
        /// first, and its mimeType decides between DownloadContent and ExportContent.
        /// </summary>
        public void DownloadFile(string resourceId, string exportMimeType)
        {
            CheckValue(resourceId, "Must specify a resource Id when calling this method.", true);

            DriveFile resource = new DriveFile();
            // Only mimeType and size are requested, since they are all the branching below needs;
            // the size feeds DownloadContent's progress.
            this.RequestResource(resourceId, "mimeType,size", resource);

            // ReadResource marks folder MIME types as resource type 1, and folders cannot be
            // downloaded, so this throws error 607.
            if (resource.GetResourceType() == 1)
                throw new MailProtocolException(607, "The specified resource is a folder and cannot be downloaded.");

            TextBuffer exportType = new TextBuffer();
            TextBuffer extension = new TextBuffer();

            exportType.k(exportMimeType);

            // With no explicit export type, GetExportFormat maps the Google type and its
            // configured format to a MIME type and extension; other MIME types get no export
            // format.
            if (exportType.e() == 0)
            {
                exportType.k(resource.GetMimeType());
                this.GetExportFormat(exportType, extension);
            }

            // A non-empty export type means an export; an explicit exportMimeType never produces
            // an extension, so the local file name is then left untouched. An empty export type
            // means a plain byte download via DownloadContent.
            if (exportType.e() > 0)
            {
                if (base.LocalFile.x() > 0 && extension.e() > 0)
                {
                    TextBuffer currentName = new TextBuffer();
                    TextBuffer newExtension = new TextBuffer();

                    currentName.k(base.LocalFile.U());
                    newExtension.CopyFrom(extension);

                    // Both sides are lowercased so a name such as Report.PDF already counts as
                    // ending in .pdf and gets no second extension.
                    currentName.ToLowerInPlace();
                    newExtension.ToLowerInPlace();

                    if (!currentName.EndsWith(newExtension.n()))
                    {
                        base.LocalFile.Kp(extension.n());
                        this.OnLocalFileChanged(base.LocalFile);
                    }
                }

                this.ExportContent(resourceId, exportType.n());
            }
            else
                this.DownloadContent(resourceId, resource.GetSize());
        }

        /// <summary>
        /// Sends method code 6 to the trash path with an empty body.
        /// </summary>
        public void EmptyTrash()
        {
            TextBuffer path = new TextBuffer();
            path.k("/drive/v3/files");
            path.x("/trash");
            SendRequestText(path.n(), 6, "");
        }

        /// <summary>
        /// Loads account details into aboutInfo with one request limited to the listed fields.
        /// </summary>
        public void FetchAbout()
        {
            this.SetFields("canCreateDrives,storageQuota(usageInDrive,limit,usage,usageInDriveTrash),user(emailAddress,displayName,permissionId)");
            SendRequestText("/drive/v3/about", 1, "");

            // aboutInfo.Mv() runs before reading, so any field missing from the response keeps
            // whatever value that call leaves rather than a value from an earlier call.
            aboutInfo.Mv();
            if (HasPath("/json/canCreateDrives"))
            {
                aboutInfo.hi(IsTrueLiteral());
            }
            if (HasPath("/json/storageQuota/usageInDrive"))
            {
                aboutInfo.hR(ReadLong());
            }
            if (HasPath("/json/user/emailAddress"))
            {
                aboutInfo.hA(base.GetText());
            }
            if (HasPath("/json/user/displayName"))
            {
                aboutInfo.hs(base.GetText());
            }
            if (HasPath("/json/user/permissionId"))
            {
                aboutInfo.hj(base.GetText());
            }
            if (HasPath("/json/storageQuota/limit"))
            {
                aboutInfo.hd(ReadLong());
            }
            if (HasPath("/json/storageQuota/usage"))
            {
                aboutInfo.hz(ReadLong());
            }
            if (HasPath("/json/storageQuota/usageInDriveTrash"))
            {
                aboutInfo.Mt(ReadLong());
            }
        }

        /// <summary>
        /// Gets a fresh start token for change listing, scoped to sharedDriveId when one is set.
        /// </summary>
        public void FetchStartPageToken()
        {
            TextBuffer path = new TextBuffer();
            path.k("/drive/v3/changes");
            path.x("/startPageToken");

            AddExtraHeader("supportsAllDrives", "true");
            AddExtraHeaderIfValid("driveId", sharedDriveId.n());

            SendRequestText(path.n(), 1, "");

            base.SetAuthorizationValue("/json/startPageToken");
            // Storing through SetStartPageToken also clears any changes page token, so the next
            // ListChanges begins from this fresh token.
            this.SetStartPageToken(base.GetText());
        }

        /// <summary>
        /// Reads a single permission (method code 1) rather than creating one, and replaces
        /// permissionItems with that one item.
        /// </summary>
        public void CreatePermission(string resourceId, string permissionId)
        {
            CheckValue(resourceId, "Must specify a file, folder, or shared drive Id when calling this method.", true);
            CheckValue(permissionId, "Must specify a permission Id when calling this method.", true);

            TextBuffer path = new TextBuffer();
            PermissionItem permission = new PermissionItem();

            path.k("/drive/v3/files");
            path.J('/');
            path.Nw(resourceId);
            path.x("/permissions/");
            path.Nw(permissionId);

            AddExtraHeader("supportsAllDrives", "true");
            this.SetFields("allowFileDiscovery,domain,emailAddress,id,role,type");
            AddExtraHeaderStringIf(useDomainAdminAccess, "useDomainAdminAccess", "true");

            SendRequestText(path.n(), 1, "");

            // The response is read before the list is cleared, so a parse failure leaves the
            // previous permission list in place.
            this.ReadPermission("/json", permission);
            permissionItems.Clear();
            // The page token is cleared because the list no longer represents a paged listing.
            this.SetPermissionsPageToken("");
            permissionItems.Add(permission);

            this.FirePermissionList(permission.GetId(), permission.GetRole(), permission.GetPermissionType(), permission.GetEmail(), permission.GetDomain(), permission.GetAllowFileDiscovery());
        }

        /// <summary>
        /// Loads each comma-separated Id into resources, replacing the previous contents, and fires
        /// FireResourceList for each loaded item.
        /// </summary>
        public void BuildRequestBytes(string resourceIds)
        {
            StringList2 ids = new StringList2();
            // Fixed for the whole call, so all Ids are treated either as files or as revisions of
            // the same revisionId.
            bool revision = revisionId.e() > 0;
            SplitValues(resourceIds, ",", ids);

            try
            {
                ObjectList2 loaded = new ObjectList2();
                // Each Id costs one request. Results are gathered in loaded first, so if any
                // request throws, resources keeps its earlier contents.
                for (int i = 0; i < ids.GetCount(); i++)
                {
                    DriveFile resource = new DriveFile();
                    TextBuffer fields = new TextBuffer();

                    // The built-in lists differ: revisions only have id, type, time, file name,
                    // checksum and size, while files request the same fields as
                    // ListResourcesInternal.
                    if (requestedFields.IsEqual("default"))
                    {
                        fields.k(revision ? "id,mimeType,modifiedTime,originalFilename,md5Checksum,size" :
                            "copyRequiresWriterPermission,createdTime,description,fullFileExtension,iconLink,id," +
                            "md5Checksum,mimeType,modifiedTime,name,originalFilename,owners(displayName,emailAddress)," +
                            "parents,driveId,resourceKey,size,starred,trashed,viewedByMe,webViewLink");
                    }
                    else
                    {
                        fields.k(requestedFields.n());
                    }

                    this.RequestResource(ids.GetItem(i), fields.n(), resource);

                    loaded.Add(resource);
                }

                // Clear any previous results loaded.
                if (revision)
                {
                    // Loading clears the page token of the matching listing, since resources no
                    // longer holds a page from it.
                    resources.Clear();
                    this.Put("");
                }
                else
                {
                    resources.Clear();
                    SetFilesPageToken("");
                }

                // Items are added and their events fired only after every request has succeeded.
                for (int i = 0; i < loaded.Count; i++)
                {
                    DriveFile resource = (DriveFile) loaded[i];

                    resources.Add(resource);
                    this.FireResourceList(resource.GetId(), resource.GetName(), resource.GetExtension(), resource.GetDescription(), resource.GetResourceType(), resource.GetSharedDriveId(),
                                          resource.GetCreatedTime(), resource.GetModifiedTime(), resource.GetSize(), resource.IsTrashed());
                }
            }
            finally
            {
                // Internal cleanup.
                CompleteTransfer();
            }
        }

        /// <summary>
        /// Fetches one shared drive into sharedDrives, replacing its contents and clearing its page
        /// token.
        /// </summary>
        public void GetSharedDrive(string driveId)
        {
            CheckValue(driveId, "Must specify a shared drive Id when calling this method.", true);

            TextBuffer path = new TextBuffer();
            SharedDriveItem drive = new SharedDriveItem();

            path.k("/drive/v3/drives");
            path.J('/');
            path.Nw(driveId);

            this.SetFields("capabilities,createdTime,hidden,id,name,restrictions");
            AddExtraHeaderStringIf(useDomainAdminAccess, "useDomainAdminAccess", "true");

            SendRequestText(path.n(), 1, "");

            this.ReadSharedDrive("/json", drive);
            sharedDrives.Clear();
            SetSharedDrivesPageToken("");
            sharedDrives.Add(drive);

            this.FireSharedDriveList(drive.GetId(), drive.GetName(), drive.GetCreatedTime(), drive.IsHidden(), drive.GetCapabilities(), drive.GetRestrictions());
        }

        /// <summary>
        /// Asks the resumable session how much has been stored, updating StartByte for a later
        /// resume.
        /// </summary>
        public void QueryUploadStatus()
        {
            CheckValuePresent(resumeUrl.n(), "ResumeURL must be set before calling this method.");

            // Redirect following is turned off because the status reply is an HTTP 308, which must
            // reach CheckUploadRange instead of being followed.
            int oldFollowRedirects = GetFollowRedirects();

            TextBuffer oldHeaders = new TextBuffer();
            TextBuffer headers = new TextBuffer();

            oldHeaders.k(GetOtherHeaders());
            // The probe headers start empty rather than from the caller's headers, and the saved
            // headers are restored in the finally block.
            headers.x("Content-Length: 0\r\n");
            headers.x("Content-Range: bytes */*\r\n");

            SetFollowRedirects(0);
            SetOtherHeaders(headers.n());

            try
            {
                try
                {
                    // The resume URL is complete, so BuildRequestUrl must not prefix serverUrl.
                    useAbsoluteUrl = true;
                    SendRequestText(resumeUrl.n(), 5, "");
                }
                catch (MailProtocolException)
                {
                    // The 308 reply arrives as an exception. It is swallowed only when
                    // CheckUploadRange finds a usable Range header; a 308 without Range, or any
                    // other failure, is rethrown.
                    if (this.CheckUploadRange() > 0)
                        throw;
                }
            }
            finally
            {
                SetFollowRedirects(oldFollowRedirects);
                SetOtherHeaders(oldHeaders.n());
                useAbsoluteUrl = false;
            }
        }

        /// <summary>
        /// Lists changes since the stored token, fetching a start token first when neither token is
        /// set.
        /// </summary>
        public void ListChanges()
        {
            if (changesPageToken.e() == 0 && startPageToken.e() == 0)
            {
                FetchStartPageToken();
            }

            // The changes page token wins when both are present; for example a stored
            // nextPageToken from an earlier page continues that listing.
            AddExtraHeader("pageToken", (changesPageToken.e() > 0) ? changesPageToken.n() : startPageToken.n());
            AddExtraHeader("supportsAllDrives", "true");

            if (includeItemsFromAllDrives)
            {
                AddExtraHeader("includeItemsFromAllDrives", "true");
                AddExtraHeaderIfValid("driveId", sharedDriveId.n());
            }

            // pageSize is omitted while maxResults is -1.
            AddExtraHeaderIf(!(maxResults == -1), "pageSize", maxResults);

            SendRequestText("/drive/v3/changes", 1, "");

            // If we are not resuming a list here, clear the return collection.
            if (!AccumulatePages || changesPageToken.e() == 0)
                changeItems.Clear();

            // Read the response data and store the results.
            ReadChanges();

            // nextPageToken means more pages remain and is stored as the changes token; otherwise
            // newStartPageToken becomes the start token. Either store clears the other token.
            if (HasPath("/json/nextPageToken"))
                this.SetAuthorizationValue(base.GetText());
            else if (HasPath("/json/newStartPageToken"))
                this.SetStartPageToken(base.GetText());
        }

        /// <summary>
        /// Lists resources with any of the given parent folders into fileListings, using
        /// fileListPageToken for paging.
        /// </summary>
        public void ListByParents(string folderIds)
        {
            StringList2 ids = new StringList2();
            SplitValues(folderIds, ",", ids);

            // An empty or all-blank Id list throws error 604 before any request is made.
            if (ids.GetCount() == 0)
                throw new MailProtocolException(604, "Must supply at least one folder Id when calling this method.");

            TextBuffer query = new TextBuffer();

            // For Ids a,b the query reads 'a' in parents or 'b' in parents; BuildQueryParams wraps
            // it in parentheses, so the or survives being joined with other q filters.
            for (int i = 0; i < ids.GetCount(); i++)
            {
                if (i > 0)
                    query.x(" or ");

                query.J('\'');
                query.x(ids.GetItem(i));
                query.x("' in parents");
            }

            AddHeaderEntry(ExtraHeaders, "q", query.n(), true);

            // true sends results to fileListings and paging to fileListPageToken instead of
            // resources and filesPageToken.
            this.ListResourcesInternal(true);
        }

        /// <summary>
        /// Loads the parent folders of a resource into resources: one request reads its parents,
        /// then BuildRequestBytes loads each parent Id.
        /// </summary>
        public void ListParentFolders(string resourceId)
        {
            CheckValue(resourceId, "Must specify a resource Id when calling this method.", true);

            DriveFile resource = new DriveFile();

            try
            {
                // Logging stays on across both requests so the log covers the whole operation; the
                // finally block turns it off even when a request fails.
                LogEnabled = true;
                ClearLogBuffers();

                this.RequestResource(resourceId, "parents", resource);
                this.BuildRequestBytes(resource.GetParentIds());
            }
            finally
            {
                LogEnabled = false;
            }
        }

        /// <summary>
        /// Lists one page of permissions for a file, folder or shared drive into permissionItems.
        /// </summary>
        public void ListPermissions(string resourceId)
        {
            CheckValue(resourceId, "Must specify a file, folder, or shared drive Id when calling this method.", true);

            TextBuffer path = new TextBuffer();

            path.k("/drive/v3/files");
            path.J('/');
            path.Nw(resourceId);
            path.x("/permissions");

            AddExtraHeader("supportsAllDrives", "true");
            this.SetFields("permissions(allowFileDiscovery,domain,emailAddress,id,role,type),nextPageToken");
            // An empty permissionsPageToken means the first page; a stored one continues the
            // listing.
            AddExtraHeaderIfValid("pageToken", permissionsPageToken.n());
            AddExtraHeaderIf(!(maxPermissionResults == -1), "pageSize", maxPermissionResults);
            AddExtraHeaderStringIf(useDomainAdminAccess, "useDomainAdminAccess", "true");

            SendRequestText(path.n(), 1, "");

            // If we are not resuming a list here, clear the return collection.
            if (!AccumulatePages || permissionsPageToken.e() == 0)
                permissionItems.Clear();

            // Read the response data and store the results.
            ReadPermissions();

            // The token is cleared when no nextPageToken comes back, which marks the end of the
            // listing.
            this.SetPermissionsPageToken(HasPath("/json/nextPageToken") ? base.GetText() : "");
        }

        public void ListFiles()
        {
            ListResourcesInternal(false);
        }

        /// <summary>
        /// Lists one page of a file's revisions into resources, paging with revisionsPageToken, and
        /// fires FireResourceList for each revision.
        /// </summary>
        public void FireSslStatus(string resourceId)
        {
            CheckValue(resourceId, "Must specify a file Id when calling this method.", true);

            TextBuffer path = new TextBuffer();

            path.k("/drive/v3/files");
            path.J('/');
            path.Nw(resourceId);
            path.x("/revisions");

            // maxRevisionResults is not range-checked here; -1 omits pageSize.
            AddExtraHeaderIf(!(maxRevisionResults == -1), "pageSize", maxRevisionResults);
            AddExtraHeaderIfValid("pageToken", revisionsPageToken.n());
            this.SetFields("revisions(id,mimeType,modifiedTime,originalFilename,md5Checksum,size),nextPageToken");

            SendRequestText(path.n(), 1, "");

            // If we are not resuming a list here, clear the return collection.
            if (!AccumulatePages || revisionsPageToken.e() == 0)
                resources.Clear();

            // Read the response data and store the results.
            ReadRevisions();

            this.Put(HasPath("/json/nextPageToken") ? base.GetText() : "");
        }

        /// <summary>
        /// Lists one page of shared drives into sharedDrives, following the same clear-read-store
        /// paging pattern as the other list methods.
        /// </summary>
        public void ListSharedDrives()
        {
            this.SetFields("drives(capabilities,createdTime,hidden,id,name,restrictions),nextPageToken");
            AddExtraHeaderIfValid("pageToken", sharedDrivesPageToken.n());
            AddExtraHeaderIf(!(maxSharedDriveResults == -1), "pageSize", maxSharedDriveResults);
            AddExtraHeaderStringIf(useDomainAdminAccess, "useDomainAdminAccess", "true");

            SendRequestText("/drive/v3/drives", 1, "");

            // If we are not resuming a list here, clear the return collection.
            if (!AccumulatePages || sharedDrivesPageToken.e() == 0)
                sharedDrives.Clear();

            // Read the response data and store the results.
            ReadSharedDrives();

            SetSharedDrivesPageToken(HasPath("/json/nextPageToken") ? base.GetText() : "");
        }

        /// <summary>
        /// Moves a resource by reading its current parents and then removing all of them while
        /// adding newParentIds in one update.
        /// </summary>
        public void MoveFile(string resourceId, string newParentIds)
        {
            CheckValue(resourceId, "Must specify a resource Id when calling this method.", true);

            DriveFile resource = new DriveFile();

            try
            {
                LogEnabled = true;
                ClearLogBuffers();

                this.RequestResource(resourceId, "parents", resource);
                // The parents read just before are passed as the removal list, so the resource
                // ends up with newParentIds as its only parents.
                this.UpdateParents(resourceId, resource.GetParentIds(), newParentIds);
            }
            finally
            {
                LogEnabled = false;
            }
        }

        /// <summary>
        /// Removes parents without adding any; nothing is sent when parentIds splits to nothing.
        /// </summary>
        public void RemoveParent(string resourceId, string parentIds)
        {
            CheckValue(resourceId, "Must specify a resource Id when calling this method.", true);
            this.UpdateParents(resourceId, parentIds, "");
        }

        /// <summary>
        /// Builds an action-3 permission item, which ApplyPermission sends with method code 6 to
        /// the permission's own path.
        /// </summary>
        public void AddSharedDriveUser(string driveId, string permissionId)
        {
            CheckValue(driveId, "Must specify a shared drive Id when calling this method.", true);
            CheckValue(permissionId, "Must specify a permission Id when calling this method.", true);

            PermissionItem permission = new PermissionItem();
            permission.SetId(permissionId);
            permission.SetAction(3);

            this.ApplyPermission(driveId, permission);
        }

        /// <summary>
        /// Clears the trashed flag of a resource through SetTrashed.
        /// </summary>
        public void ParseStatusCode(string resourceId)
        {
            CheckValue(resourceId, "Must specify a resource Id when calling this method.", true);
            this.SetTrashed(resourceId, false);
        }

        /// <summary>
        /// Sends a caller-built request under /drive/v3 and hands any response text to
        /// OnResponseReceived.
        /// </summary>
        public void SendRequest(string httpMethod, string requestPath, string requestBody)
        {
            int method = ParseHttpMethod(httpMethod, 1);

            // Only the six method codes listed are allowed; the code that ParseHttpMethod returns
            // for any other name throws error 202.
            bool invalid = !(method == 1 || method == 2 || method == 3 || method == 5 || method == 6 || method == 7);
            if (invalid)
                throw new MailProtocolException(202, "HttpMethod must be GET, HEAD, POST, PUT, PATCH, or DELETE.");

            if (GetLength(requestPath) == 0)
                throw new MailProtocolException(202, "RequestPath must not be empty.");

            TextBuffer path = new TextBuffer();
            path.k("/drive/v3");
            // A missing leading slash is supplied, so files/abc and /files/abc both become
            // /drive/v3/files/abc.
            if (!(requestPath[0] == '/'))
                path.J('/');
            path.x(requestPath);

            BeginTransferCore(false, -1L, false);
            SendRequestBytes(path.n(), method, requestBody, false);
            // Response data is collected into uploadContent, the same buffer uploads read from.
            ProcessRequestData(uploadContent, false);

            if (GetResponseState())
            {
                TextBuffer response = new TextBuffer();
                GetResponseText(response);
                this.OnResponseReceived(response);
            }
        }

        /// <summary>
        /// Hides or unhides a shared drive by sending method code 2 to its /hide or /unhide path
        /// with an empty body.
        /// </summary>
        public void HideSharedDrive(string driveId, bool hide)
        {
            CheckValue(driveId, "Must specify a shared drive Id when calling this method.", true);

            TextBuffer path = new TextBuffer();
            path.k("/drive/v3/drives");
            path.J('/');
            path.Nw(driveId);
            path.x(hide ? "/hide" : "/unhide");

            SendRequestText(path.n(), 2, "");
        }

        /// <summary>
        /// Sets the trashed flag of a resource through SetTrashed.
        /// </summary>
        public void ParseStatusDescription(string resourceId)
        {
            CheckValue(resourceId, "Must specify a resource Id when calling this method.", true);
            this.SetTrashed(resourceId, true);
        }

        /// <summary>
        /// Applies every pending item of permissionItems to one resource in list order.
        /// </summary>
        public void CreatePermissions(string resourceId)
        {
            CheckValue(resourceId, "Must specify a resource Id when calling this method.", true);

            // Log buffers are cleared once and logging stays on so the log covers every permission
            // request of this call.
            ClearLogBuffers();
            LogEnabled = true;

            for (int i = 0; i < permissionItems.Count; i++)
            {
                PermissionItem permission = (PermissionItem) permissionItems[i];

                try
                {
                    // ApplyPermission resets each item's action to 0 after success, so rerunning
                    // after a failure skips items already applied and retries from the failed one.
                    this.ApplyPermission(resourceId, permission);
                }
                catch (Exception ex)
                {
                    // Logging is switched off before rethrowing because this loop has no finally
                    // block.
                    LogEnabled = false;

                    TextBuffer message = new TextBuffer();
                    message.k("The following error occurred while processing the Permission item at index ");
                    message.AppendInt(i);
                    message.x(": ");
                    message.x(MailProtocolException.DescribeError(ex));
                    // The error code of the original failure is kept while its message gains the
                    // item index, for example index 2 when the third item fails.
                    throw new MailProtocolException(MailProtocolException.ErrorCodeOf(ex), message.n());
                }
            }

            LogEnabled = false;
        }

        /// <summary>
        /// Resumes an upload for an item already in resources, using its metadata and the stored
        /// resumeUrl and StartByte.
        /// </summary>
        public void ResumeUpload(string resourceId)
        {
            CheckValue(resourceId, "Must specify a resource Id when calling this method.", true);

            DriveFile resource = FindResource(resourceId);
            if (resource == null)
            {
                TextBuffer message = new TextBuffer();
                message.k("Could not find an item in the Resource");
                message.x("s collection property");
                message.x(" with the specified resource Id.");
                throw new MailProtocolException(604, message.n());
            }

            // The empty name and MIME type are not used on the update path, which takes the name
            // and MIME type from the resource itself.
            this.UploadResource("", "", resource, true);
        }

        /// <summary>
        /// Renames a shared drive and/or sets and clears its restriction flags in one request with
        /// method code 7.
        /// </summary>
        public void UpdateSharedDriveRestrictions(string driveId, string name, int setRestrictions, int unsetRestrictions)
        {
            CheckValue(driveId, "Must specify a shared drive Id when calling this method.", true);

            // With no name and no flags there is nothing to send, so the call returns without a
            // request.
            if (GetLength(name) == 0 && setRestrictions == 0 && unsetRestrictions == 0)
                return;

            // Only bits 1, 2, 4 and 8 are allowed: 5 passes because 5|15 is 15, while 16 fails
            // because 16|15 is 31.
            if (!((setRestrictions | 15) == 15))
                throw new MailProtocolException(202, "Invalid flag present in SetRestrictions value.");

            if (!((unsetRestrictions | 15) == 15))
                throw new MailProtocolException(202, "Invalid flag present in UnsetRestrictions value.");

            // A flag cannot be both set and cleared; for example set 3 and unset 2 share bit 2 and
            // throw error 202.
            if ((setRestrictions & unsetRestrictions) != 0)
                throw new MailProtocolException(202, "No flag may be present in both SetRestrictions and UnsetRestrictions.");

            TextBuffer path = new TextBuffer();
            path.k("/drive/v3/drives");
            path.J('/');
            path.Nw(driveId);

            AddExtraHeaderStringIf(useDomainAdminAccess, "useDomainAdminAccess", "true");

            ConfigurePrimary();
            base.primaryWriter.WriteStartObject();
            base.WriteStringWithType("name", name, 2);

            if (setRestrictions != 0 || unsetRestrictions != 0)
            {
                base.primaryWriter.WritePropertyName("restrictions");
                base.primaryWriter.WriteStartObject();

                // Only flags named in either argument are written. With set 5 and unset 2, changed
                // is 7, so adminManagedRestrictions and domainUsersOnly go out true,
                // copyRequiresWriterPermission goes out false, and driveMembersOnly is left out.
                int changed = setRestrictions | unsetRestrictions;

                if (HasFlag(changed, 1))
                    this.BuildRequest("adminManagedRestrictions", HasFlag(setRestrictions, 1));

                if (HasFlag(changed, 2))
                    this.BuildRequest("copyRequiresWriterPermission", HasFlag(setRestrictions, 2));

                if (HasFlag(changed, 4))
                    this.BuildRequest("domainUsersOnly", HasFlag(setRestrictions, 4));

                if (HasFlag(changed, 8))
                    this.BuildRequest("driveMembersOnly", HasFlag(setRestrictions, 8));

                base.primaryWriter.WriteEndObject();
            }

            base.primaryWriter.WriteEndObject();

            SendRequestText(path.n(), 7, base.primaryWriter.GetOutputData());
        }

        /// <summary>
        /// Changes the role of an existing permission through an action-2 item; the same role rules
        /// as CreateSharedDrivePermission apply.
        /// </summary>
        public void WriteStringWithType(string resourceId, string permissionId, int role)
        {
            CheckValue(resourceId, "Must specify a shared drive Id when calling this method.", true);
            CheckValue(permissionId, "Must specify a permission Id when calling this method.", true);

            if (!(role >= 0 && role <= 5) || role == 3)
                throw new MailProtocolException(202, "Invalid role, must be 0, 1, 2, 4, or 5.");

            PermissionItem permission = new PermissionItem();
            permission.SetId(permissionId);
            permission.SetRole(role);
            permission.SetAction(2);

            this.ApplyPermission(resourceId, permission);
        }

        /// <summary>
        /// Uploads a new resource named fileName from uploadContent, UploadStream or the local file
        /// and returns its new Id.
        /// </summary>
        public string HasPathWithSuffix(string fileName, string mimeType)
        {
            CheckValuePresent(fileName, "Must specify a file name to use as the new resource name when calling this method.");

            // The first item of resources, if any, acts as a metadata template, so a stale listing
            // lends its description, starred flag, times and parents to the new resource.
            DriveFile resource = resources.Count > 0 ? (DriveFile) (resources[0]) : null;
            this.UploadResource(fileName, mimeType, resource, false);

            base.SetAuthorizationValue("/json/id");
            // The template item is given the new Id so later calls such as ResumeUpload can find
            // it.
            if (resource != null)
                resource.SetId(base.GetText());

            return base.GetText();
        }

        // Sets the fields query parameter, honoring the RequestedFields setting.
        private void SetFields(string defaultFields)
        {
            // A custom RequestedFields value replaces the default list for every method that calls
            // this.
            if (requestedFields.IsEqual("default"))
                AddExtraHeader("fields", defaultFields);
            else
                AddExtraHeaderIfValid("fields", requestedFields.n());
        }

        /// <summary>
        /// Sends one permission change according to its action: 1 creates, 2 updates the role, any
        /// other non-zero value is sent with method code 6, and 0 sends nothing.
        /// </summary>
        private void ApplyPermission(string resourceId, PermissionItem permission)
        {
            int action = permission.GetAction();
            if (action == 0)
                return;

            TextBuffer path = new TextBuffer();
            path.k("/drive/v3/files");
            path.J('/');
            path.Nw(resourceId);
            path.x("/permissions");

            // Actions 2 and above address an existing permission by Id; creation posts to the
            // collection path.
            if (!(action < 2))
            {
                path.J('/');
                path.Nw(permission.GetId());
            }

            AddExtraHeader("supportsAllDrives", "true");
            AddExtraHeaderStringIf(useDomainAdminAccess, "useDomainAdminAccess", "true");

            ConfigurePrimary();

            // Only create and update carry a JSON body; for other actions the output of the
            // primaryWriter prepared just above is sent as is.
            if (action == 1 || action == 2)
            {
                AddExtraHeaderStringIf(transferOwnership, "transferOwnership", "true");

                TextBuffer value = new TextBuffer();
                base.primaryWriter.WriteStartObject();

                this.FormatRole(permission.GetRole(), value);
                base.WriteString("role", value.n());

                if (action == 1)
                {
                    this.FormatPermissionType(permission.GetPermissionType(), value);
                    base.WriteString("type", value.n());

                    // Types 0 (user) and 1 (group) are addressed by email; type 2 sends a domain,
                    // and types 2 and 3 also send allowFileDiscovery.
                    if (!(permission.GetPermissionType() > 1))
                    {
                        base.WriteString("emailAddress", permission.GetEmail());
                    }
                    else
                    {
                        if (permission.GetPermissionType() == 2)
                            base.WriteString("domain", permission.GetDomain());

                        this.BuildRequest("allowFileDiscovery", permission.GetAllowFileDiscovery());
                    }
                }

                base.primaryWriter.WriteEndObject();
            }

            int method;
            if (action == 1)
                method = 2;
            else if (action == 2)
                method = 7;
            else
                method = 6;

            SendRequestText(path.n(), method, base.primaryWriter.GetOutputData());
            // Marking the item as applied lets CreatePermissions skip it if a later item fails and
            // the list is applied again.
            permission.SetAction(0);

            // A newly created permission takes its Id from the response, so the same item can
            // later be updated or removed.
            if (action == 1)
            {
                base.SetAuthorizationValue("/json/id");
                permission.SetId(base.GetText());
            }
        }

        // Build the metadata JSON for a resource.
        private void BuildResourceMetadata(string name, string mimeType, DriveFile resource, bool update)
        {
            // The finished body stays in primaryWriter, where the metadata-only path sends it
            // directly and CreateUploadSession sends it as its request body, so this must run
            // before either.
            ConfigurePrimary();
            base.primaryWriter.WriteStartObject();
            base.WriteString("kind", "drive#file");
            base.WriteString("name", name);
            base.WriteStringWithType("mimeType", mimeType, 2);

            if (resource != null)
            {
                // copyRequiresWriterPermission is written for anything but folders (resource type
                // 1).
                if (!(resource.GetResourceType() == 1))
                    this.BuildRequest("copyRequiresWriterPermission", resource.GetCopyRequiresWriterPermission());

                base.WriteStringWithType("description", resource.GetDescription(), 2);
                // An empty value replaces the resource's time when a client time is configured,
                // leaving the later client modifiedTime as the effective one.
                base.WriteStringWithType("modifiedTime", (clientModifiedTime.e() > 0) ? "" : resource.GetModifiedTime(), 2);
                this.BuildRequest("starred", resource.IsStarred());

                // Creation copies createdTime and the comma-separated parent Ids of the template;
                // updates leave both alone.
                if (!update)
                {
                    StringList2 parents = new StringList2();
                    base.WriteStringWithType("createdTime", (clientCreatedTime.e() > 0) ? "" : resource.GetCreatedTime(), 2);
                    SplitValues(resource.GetParentIds(), ",", parents);
                    this.WriteArrayOptional("parents", parents, 2);
                }

                // Only updates send trashed, so uploading from a trashed template does not trash
                // the new resource.
                if (update)
                    this.BuildRequest("trashed", resource.IsTrashed());
            }

            if (!update)
                base.WriteStringWithType("createdTime", clientCreatedTime.n(), 2);

            base.WriteStringWithType("modifiedTime", clientModifiedTime.n(), 2);
            base.primaryWriter.WriteEndObject();
        }

        /// <summary>
        /// Downloads raw bytes of a file or revision, resuming from StartByte with a Range header
        /// when part of the file is already present.
        /// </summary>
        private void DownloadContent(string resourceId, long size)
        {
            TextBuffer path = new TextBuffer();
            TextBuffer headers = new TextBuffer();
            TextBuffer oldHeaders = new TextBuffer();

            try
            {
                path.k("/drive/v3/files");
                path.J('/');
                path.Nw(resourceId);

                AddExtraHeader("alt", "media");
                AddExtraHeader("supportsAllDrives", "true");

                // Runs before StartByte is tested below, since it determines whether there is a
                // point to resume from.
                ResumeDownloadIfNeeded(true);

                if (revisionId.e() > 0)
                {
                    path.x("/revisions/");
                    path.Nw(revisionId.n());
                }

                oldHeaders.k(GetOtherHeaders());

                // For StartByte 1048576 the extra header asks for bytes=1048576- to the end;
                // existing headers get a trailing CRLF first if they lack one.
                if (StartByte > 0L)
                {
                    headers.k(GetOtherHeaders());

                    if (headers.e() > 0 && !headers.EndsWith("\r\n"))
                        headers.x("\r\n");

                    headers.x("Range: bytes=");
                    headers.AppendLong(StartByte);
                    headers.x("-\r\n");

                    SetOtherHeaders(headers.n());
                }

                StartTransfer(true, size);
                SendRequestBytes(path.n(), 1, "", false);
            }
            finally
            {
                // The caller's headers are restored even when the request fails, so the Range
                // header does not leak into later requests.
                SetOtherHeaders(oldHeaders.n());
                this.RestartTransfer();
            }

            // Runs outside the try block, after the transfer has been restarted.
            ProcessRequestData(uploadContent, true);
        }

        /// <summary>
        /// Exports a Google-native document in the given MIME type with two requests to the export
        /// path: the first reads the size, the second fetches the data.
        /// </summary>
        private void ExportContent(string resourceId, string mimeType)
        {
            // The overwrite check happens before any request so an existing local file is not
            // touched by a failed export.
            ValidateLocalFileOverwrite();

            TextBuffer path = new TextBuffer();

            try
            {
                path.k("/drive/v3/files");
                path.J('/');
                path.Nw(resourceId);
                path.x("/export");

                AddExtraHeader("mimeType", mimeType);
                AddExtraHeader("supportsAllDrives", "true");

                // The first request asks for the whole range without compression so its
                // Content-Length header gives the full export size.
                base.SetCookie("Range", "bytes=0-");
                base.SetCookie("Accept-Encoding", "identity");

                // holdTransferState keeps CompleteTransfer from cleaning up, so the Content-Length
                // header can still be read after the first request returns.
                holdTransferState = true;
                SendRequestBytes(path.n(), 3, "", false);
                holdTransferState = false;

                // The size read from the first response sets up progress for the second request,
                // which fetches the data.
                StartTransfer(false, ParseLong(GetHeaderValue("Content-Length")));
                SendRequestBytes(path.n(), 1, "", false);
            }
            finally
            {
                holdTransferState = false;
                this.RestartTransfer();
            }

            // Without a local file or download stream, the exported body is kept in uploadContent
            // for the caller.
            if (base.LocalFile.x() == 0 && DownloadStream == null)
                ReadResponseBody(uploadContent);
        }

        /// <summary>
        /// Returns the first item of resources whose Id matches ordinally (case-sensitive), or null
        /// when none does.
        /// </summary>
        protected internal DriveFile FindResource(string resourceId)
        {
            for (int i = 0; i < resources.Count; i++)
            {
                DriveFile resource = (DriveFile) resources[i];
                if (CompareOrdinal(resourceId, resource.GetId()) == 0)
                    return resource;
            }

            return null;
        }

        /// <summary>
        /// Only the exact value drive maps to 1; every other value, including empty, maps to 0.
        /// </summary>
        private int ParseChangeType(string value)
        {
            if (CompareOrdinal(value, "drive") != 0)
                return 0;
            return 1;
        }

        /// <summary>
        /// Scope 0 and any value outside 1..3 produce user; the setter keeps the value in 0..3.
        /// </summary>
        private void FormatCorpora(int scope, TextBuffer result)
        {
            switch (scope)
            {
                case 3:
                    result.k("allDrives");
                    break;
                case 2:
                    result.k("drive");
                    break;
                case 1:
                    result.k("domain");
                    break;
                default:
                    result.k("user");
                    break;
            }
        }

        /// <summary>
        /// Returns a resource's name with the export extension appended when the name lacks it; for
        /// example a Google document named Notes with DocsExportFormat docx becomes Notes.docx,
        /// while Notes.DOCX stays as is. Other MIME types leave the name unchanged.
        /// </summary>
        private void GetNormalizedFileName(DriveFile resource, TextBuffer fileName)
        {
            TextBuffer mimeType = new TextBuffer();
            TextBuffer extension = new TextBuffer();

            fileName.k(resource.GetName());
            mimeType.k(resource.GetMimeType());

            if (fileName.e() > 0 && mimeType.e() > 0)
            {
                this.GetExportFormat(mimeType, extension);

                if (mimeType.e() > 0 && extension.e() > 0)
                {
                    TextBuffer nameCopy = new TextBuffer();
                    TextBuffer extensionCopy = new TextBuffer();

                    nameCopy.CopyFrom(fileName);
                    extensionCopy.CopyFrom(extension);

                    nameCopy.ToLowerInPlace();
                    extensionCopy.ToLowerInPlace();

                    if (!nameCopy.EndsWith(extensionCopy.n()))
                        fileName.x(extension.n());
                }
            }
        }

        /// <summary>
        /// Unknown role names, including reader, map to 0; this and FormatRole are inverses for the
        /// six known roles.
        /// </summary>
        private int ParseRole(string value)
        {
            if (CompareOrdinal(value, "organizer") == 0)
                return 5;
            else if (CompareOrdinal(value, "fileOrganizer") == 0)
                return 4;
            else if (CompareOrdinal(value, "owner") == 0)
                return 3;
            else if (CompareOrdinal(value, "writer") == 0)
                return 2;
            else if (CompareOrdinal(value, "commenter") == 0)
                return 1;
            else
                return 0;
        }

        private void FormatRole(int role, TextBuffer result)
        {
            switch (role)
            {
                case 5:
                    result.k("organizer");
                    break;
                case 4:
                    result.k("fileOrganizer");
                    break;
                case 3:
                    result.k("owner");
                    break;
                case 2:
                    result.k("writer");
                    break;
                case 1:
                    result.k("commenter");
                    break;
                default:
                    result.k("reader");
                    break;
            }
        }

        /// <summary>
        /// Unknown types, including user, map to 0, matching the default branch of
        /// FormatPermissionType.
        /// </summary>
        private int ParsePermissionType(string value)
        {
            if (CompareOrdinal(value, "anyone") == 0)
                return 3;
            else if (CompareOrdinal(value, "domain") == 0)
                return 2;
            else if (CompareOrdinal(value, "group") == 0)
                return 1;
            else
                return 0;
        }

        private void FormatPermissionType(int permissionType, TextBuffer result)
        {
            switch (permissionType)
            {
                case 3:
                    result.k("anyone");
                    break;
                case 2:
                    result.k("domain");
                    break;
                case 1:
                    result.k("group");
                    break;
                default:
                    result.k("user");
                    break;
            }
        }

        /// <summary>
        /// Fetches one resource or revision with logging kept on for just that request, so its log
        /// survives in the buffers.
        /// </summary>
        protected internal void FetchResource(string resourceId, string fields, DriveFile resource)
        {
            try
            {
                LogEnabled = true;
                ClearLogBuffers();
                this.RequestResource(resourceId, fields, resource);
            }
            finally
            {
                LogEnabled = false;
            }
        }

        /// <summary>
        /// Fetches one file, or one revision when revisionId is set, and fills the given object
        /// from the /json root.
        /// </summary>
        private void RequestResource(string resourceId, string fields, DriveFile resource)
        {
            TextBuffer path = new TextBuffer();
            path.k("/drive/v3/files");
            path.J('/');
            path.Nw(resourceId);

            AddExtraHeaderIfValid("fields", fields);

            // The revision path does not get supportsAllDrives; file lookups always do.
            if (revisionId.e() > 0)
            {
                path.x("/revisions/");
                path.Nw(revisionId.n());
            }
            else
            {
                AddExtraHeader("supportsAllDrives", "true");
            }

            SendRequestText(path.n(), 1, "");

            // The reader follows the same revisionId test, so revision responses get resource type
            // 2 and file responses are parsed with the full file reader.
            if (revisionId.e() > 0)
                this.ReadRevision("/json", resource);
            else
                this.ReadResource("/json", resource);
        }

        /// <summary>
        /// Lists one page of files into resources, or into fileListings when listings is true,
        /// using the matching page token.
        /// </summary>
        private void ListResourcesInternal(bool listings)
        {
            if (listResourcesScope == 2 && sharedDriveId.e() == 0)
                throw new MailProtocolException(604, "SharedDrive must be set to a valid shared drive Id when ListResourcesScope is set to 2.");

            TextBuffer corpora = new TextBuffer();

            AddExtraHeader("supportsAllDrives", "true");
            this.FormatCorpora(listResourcesScope, corpora);
            AddExtraHeader("corpora", corpora.n());

            this.SetFields("files(copyRequiresWriterPermission,createdTime,description,fullFileExtension,iconLink,id,md5Checksum,mimeType,modifiedTime,name,originalFilename,owners(displayName,emailAddress),parents,driveId,resourceKey,size,starred,trashed,viewedByMe,webViewLink),nextPageToken,incompleteSearch");
            AddExtraHeaderIfValid("pageToken", listings ? fileListPageToken.n() : filesPageToken.n());
            AddExtraHeaderIf(!(maxResults == -1), "pageSize", maxResults);
            // Scopes 2 (a shared drive) and 3 (all drives) always include shared drive items
            // whatever includeItemsFromAllDrives says.
            AddExtraHeaderStringIf(listResourcesScope >= 2 || includeItemsFromAllDrives, "includeItemsFromAllDrives", "true");
            AddExtraHeaderStringIf(listResourcesScope == 2, "driveId", sharedDriveId.n());

            // These filters are added as separate q entries, which BuildQueryParams joins with a
            // parent query from ListByParents and any user-supplied q.
            if (listResourcesMode == 1)
                AddHeaderEntry(ExtraHeaders, "q", "mimeType != 'application/vnd.google-apps.folder'", true);
            else if (listResourcesMode == 2)
                AddHeaderEntry(ExtraHeaders, "q", "mimeType = 'application/vnd.google-apps.folder'", true);

            SendRequestText("/drive/v3/files", 1, "");

            // If we are not resuming a list here, clear the return collection.
            if (listings)
            {
                // Accumulation only continues while a page token from the earlier page exists;
                // otherwise the previous list is discarded before reading.
                if (!AccumulatePages || fileListPageToken.e() == 0)
                    fileListings.Clear();
            }
            else if (!AccumulatePages || filesPageToken.e() == 0)
                resources.Clear();

            // Read the response data and store the results.
            this.ReadResources(listings);

            if (listings)
                SetFileListPageToken(HasPath("/json/nextPageToken") ? base.GetText() : "");
            else
                SetFilesPageToken(HasPath("/json/nextPageToken") ? base.GetText() : "");

            // Reset to false whenever the response lacks incompleteSearch, so the flag only
            // reports the last page.
            searchIncomplete = HasPath("/json/incompleteSearch") && IsTrueLiteral();
        }

        /// <summary>
        /// Sends one update carrying removeParents and addParents as query parameters, with a
        /// client modified time as the only body field.
        /// </summary>
        private void UpdateParents(string resourceId, string removeParents, string addParents)
        {
            TextBuffer removeList = new TextBuffer();
            TextBuffer addList = new TextBuffer();

            GetSplitValues(removeParents, ",", removeList);
            GetSplitValues(addParents, ",", addList);

            // When both lists split to nothing, no request is sent.
            if (removeList.e() == 0 && addList.e() == 0)
                return;

            TextBuffer path = new TextBuffer();
            path.k("/drive/v3/files");
            path.J('/');
            path.Nw(resourceId);

            AddExtraHeader("supportsAllDrives", "true");
            AddExtraHeader("fields", "id,parents");
            AddExtraHeaderIfValid("removeParents", removeList.n());
            AddExtraHeaderIfValid("addParents", addList.n());

            ConfigurePrimary();

            // A client modified time is sent along in the same request.
            if (clientModifiedTime.e() > 0)
            {
                // With no client modified time the body stays unwritten and the request carries
                // only the query parameters.
                base.primaryWriter.WriteStartObject();
                base.WriteStringWithType("modifiedTime", clientModifiedTime.n(), 2);
                base.primaryWriter.WriteEndObject();
            }

            SendRequestText(path.n(), 7, base.primaryWriter.GetOutputData());
        }

        // Read the response data and store the results.
        private void ReadChanges()
        {
            // Appends each element of /json/changes to changeItems and fires FireChangeList for
            // it; the caller decides whether the list was cleared first.
            TextBuffer path = new TextBuffer();
            path.k("/json/changes");
            base.SetAuthorizationValue(path.n());

            // base.GetTotalBytes() gives the element count after base.SetAuthorizationValue is
            // pointed at the array; element paths use 1-based indices, so the first change is
            // /json/changes/[1].
            for (int count = base.GetTotalBytes(), i = 0; i < count; i++)
            {
                ChangeItem change = new ChangeItem();

                path.k("/json/changes");
                path.x("/[");
                path.AppendInt(i + 1);
                path.J(']');

                this.ReadChange(path.n(), change);

                changeItems.Add(change);
                this.FireChangeList(change.GetFileId(), change.GetDriveId(), change.IsRemoved(), change.GetTime(), change.GetChangeType());
            }
        }

        // Read the response data into the specified object.
        private void ReadChange(string path, ChangeItem change)
        {
            // Every field is optional; a missing one leaves the new ChangeItem's own default.
            if (base.HasPathWithSuffix(path, "/removed"))
                change.SetRemoved(IsTrueLiteral());

            if (base.HasPathWithSuffix(path, "/fileId"))
                change.SetFileId(base.GetText());

            if (base.HasPathWithSuffix(path, "/driveId"))
                change.SetDriveId(base.GetText());

            if (base.HasPathWithSuffix(path, "/time"))
                change.SetTime(base.GetText());

            if (base.HasPathWithSuffix(path, "/changeType"))
                change.SetChangeType(this.ParseChangeType(base.GetText()));
        }

        // Read the response data and store the results.
        private void ReadPermissions()
        {
            // Same pattern as ReadChanges for /json/permissions, appending to permissionItems.
            TextBuffer path = new TextBuffer();
            path.k("/json/permissions");
            base.SetAuthorizationValue(path.n());

            for (int count = base.GetTotalBytes(), i = 0; i < count; i++)
            {
                PermissionItem permission = new PermissionItem();

                path.k("/json/permissions");
                path.x("/[");
                path.AppendInt(i + 1);
                path.J(']');

                this.ReadPermission(path.n(), permission);

                // Add the collection item to the result collection, then fire the event.
                permissionItems.Add(permission);
                this.FirePermissionList(permission.GetId(), permission.GetRole(), permission.GetPermissionType(), permission.GetEmail(), permission.GetDomain(), permission.GetAllowFileDiscovery());
            }
        }

        // Read the response data into the specified object.
        private void ReadPermission(string path, PermissionItem permission)
        {
            // Items read from the server are marked as already applied, so CreatePermissions never
            // resends them.
            permission.SetAction(0);

            if (base.HasPathWithSuffix(path, "/allowFileDiscovery"))
                permission.SetAllowFileDiscovery(IsTrueLiteral());

            if (base.HasPathWithSuffix(path, "/domain"))
                permission.SetDomain(base.GetText());

            if (base.HasPathWithSuffix(path, "/emailAddress"))
                permission.SetEmail(base.GetText());

            if (base.HasPathWithSuffix(path, "/id"))
                permission.SetId(base.GetText());

            // Role and type names go through ParseRole and ParsePermissionType, so unknown names
            // become 0.
            if (base.HasPathWithSuffix(path, "/role"))
                permission.SetRole(this.ParseRole(base.GetText()));

            if (base.HasPathWithSuffix(path, "/type"))
                permission.SetPermissionType(this.ParsePermissionType(base.GetText()));
        }

        // Read the response data and store the results.
        private void ReadRevisions()
        {
            // Revisions are appended to resources, the same list file listings use, and fired
            // through FireResourceList like files.
            TextBuffer path = new TextBuffer();
            path.k("/json/revisions");
            base.SetAuthorizationValue(path.n());

            for (int count = base.GetTotalBytes(), i = 0; i < count; i++)
            {
                DriveFile revision = new DriveFile();

                path.k("/json/revisions");
                path.x("/[");
                path.AppendInt(i + 1);
                path.J(']');

                this.ReadRevision(path.n(), revision);

                // Add the collection item to the result collection, then fire the event.
                resources.Add(revision);
                this.FireResourceList(revision.GetId(), revision.GetName(), revision.GetExtension(), revision.GetDescription(), revision.GetResourceType(), revision.GetSharedDriveId(),
                                      revision.GetCreatedTime(), revision.GetModifiedTime(), revision.GetSize(), revision.IsTrashed());
            }
        }

        // Read the response data into the specified object.
        private void ReadRevision(string path, DriveFile revision)
        {
            // Resource type 2 marks revisions, apart from files (0) and folders (1) set by
            // ReadResource.
            revision.SetResourceType(2);

            if (base.HasPathWithSuffix(path, "/id"))
                revision.SetId(base.GetText());

            if (base.HasPathWithSuffix(path, "/mimeType"))
                revision.SetMimeType(base.GetText());

            if (base.HasPathWithSuffix(path, "/modifiedTime"))
                revision.SetModifiedTime(base.GetText());

            if (base.HasPathWithSuffix(path, "/originalFilename"))
                revision.SetOriginalFilename(base.GetText());

            if (base.HasPathWithSuffix(path, "/md5Checksum"))
                revision.SetMd5Checksum(base.GetText());

            if (base.HasPathWithSuffix(path, "/size"))
                revision.SetSize(ReadLong());
        }

        // Read the response data and store the results.
        private void ReadResources(bool listings)
        {
            // Reads /json/files into fileListings or resources depending on listings;
            // FireResourceList fires in both cases.
            TextBuffer path = new TextBuffer();
            path.k("/json/files");
            base.SetAuthorizationValue(path.n());

            for (int count = base.GetTotalBytes(), i = 0; i < count; i++)
            {
                DriveFile resource = new DriveFile();

                path.k("/json/files");
                path.x("/[");
                path.AppendInt(i + 1);
                path.J(']');

                this.ReadResource(path.n(), resource);
                if (listings)
                {
                    fileListings.Add(resource);
                }
                else
                {
                    resources.Add(resource);
                }
                this.FireResourceList(resource.GetId(), resource.GetName(), resource.GetExtension(), resource.GetDescription(), resource.GetResourceType(), resource.GetSharedDriveId(),
                                      resource.GetCreatedTime(), resource.GetModifiedTime(), resource.GetSize(), resource.IsTrashed());
            }
        }

        // Read the response data into the resource.
        private void ReadResource(string path, DriveFile resource)
        {
            // The stored value is the negation of copyRequiresWriterPermission, so a true from the
            // server is stored as not copyable.
            if (base.HasPathWithSuffix(path, "/copyRequiresWriterPermission"))
                resource.SetCopyable(!IsTrueLiteral());

            if (base.HasPathWithSuffix(path, "/createdTime"))
                resource.SetCreatedTime(base.GetText());

            if (base.HasPathWithSuffix(path, "/description"))
                resource.SetDescription(base.GetText());

            if (base.HasPathWithSuffix(path, "/fullFileExtension"))
                resource.SetExtension(base.GetText());

            if (base.HasPathWithSuffix(path, "/iconLink"))
                resource.SetIconLink(base.GetText());

            if (base.HasPathWithSuffix(path, "/id"))
                resource.SetId(base.GetText());

            if (base.HasPathWithSuffix(path, "/md5Checksum"))
                resource.SetMd5Checksum(base.GetText());

            if (base.HasPathWithSuffix(path, "/mimeType"))
            {
                resource.SetMimeType(base.GetText());
                // Folder MIME type gives resource type 1 and anything else 0; DownloadFile and
                // BuildResourceMetadata rely on this.
                resource.SetResourceType((CompareOrdinal(resource.GetMimeType(), "application/vnd.google-apps.folder") != 0) ? 0 : 1);
            }

            if (base.HasPathWithSuffix(path, "/modifiedTime"))
                resource.SetModifiedTime(base.GetText());

            if (base.HasPathWithSuffix(path, "/name"))
                resource.SetName(base.GetText());

            if (base.HasPathWithSuffix(path, "/originalFilename"))
                resource.SetOriginalFilename(base.GetText());

            // Only the first owner is read; further owners in the array are ignored.
            if (base.HasPathWithSuffix(path, "/owners/[1]/displayName"))
                resource.SetOwnerName(base.GetText());

            if (base.HasPathWithSuffix(path, "/owners/[1]/emailAddress"))
                resource.SetOwnerEmail(base.GetText());

            if (base.HasPathWithSuffix(path, "/parents"))
            {
                // The response holds an array of Ids; they are joined into a comma-delimited string.
                TextBuffer parentsPath = new TextBuffer();
                parentsPath.k(path);
                parentsPath.x("/parents");

                StringList2 parents = new StringList2();
                // Parent Ids are joined with commas, the format UpdateParents,
                // BuildResourceMetadata and ListParentFolders split again; for two parents p1 and
                // p2 the stored value is p1,p2.
                for (int count = base.GetTotalBytes(), index = 1; index <= count; index++)
                {
                    this.AppendIndex(parentsPath.n(), index);
                    parents.Add(base.GetText());
                }
                JoinValues(parents, ",", parentsPath);
                resource.SetParentIds(parentsPath.n());
            }

            if (base.HasPathWithSuffix(path, "/driveId"))
                resource.SetSharedDriveId(base.GetText());

            if (base.HasPathWithSuffix(path, "/resourceKey"))
                resource.SetResourceKey(base.GetText());

            if (base.HasPathWithSuffix(path, "/size"))
                resource.SetSize(ReadLong());

            if (base.HasPathWithSuffix(path, "/starred"))
                resource.SetStarred(IsTrueLiteral());

            if (base.HasPathWithSuffix(path, "/trashed"))
                resource.SetTrashed(IsTrueLiteral());

            if (base.HasPathWithSuffix(path, "/viewedByMe"))
                resource.SetViewedByMe(IsTrueLiteral());

            if (base.HasPathWithSuffix(path, "/webViewLink"))
                resource.SetWebViewLink(base.GetText());
        }

        // Read the response data and store the results.
        private void ReadSharedDrives()
        {
            TextBuffer path = new TextBuffer();
            path.k("/json/drives");
            base.SetAuthorizationValue(path.n());

            for (int count = base.GetTotalBytes(), i = 0; i < count; i++)
            {
                SharedDriveItem drive = new SharedDriveItem();

                path.k("/json/drives");
                path.x("/[");
                path.AppendInt(i + 1);
                path.J(']');

                this.ReadSharedDrive(path.n(), drive);

                sharedDrives.Add(drive);
                this.FireSharedDriveList(drive.GetId(), drive.GetName(), drive.GetCreatedTime(), drive.IsHidden(), drive.GetCapabilities(), drive.GetRestrictions());
            }
        }

        // Read the response data into the shared drive.
        private void ReadSharedDrive(string path, SharedDriveItem drive)
        {
            // Each true capability sets one bit, from 1 for canAddChildren up to 131072 for
            // canTrashChildren; absent or false ones leave their bit clear.
            if (base.HasPathWithSuffix(path, "/capabilities"))
            {
                TextBuffer capabilitiesPath = new TextBuffer();
                capabilitiesPath.k(path);
                capabilitiesPath.x("/capabilities");

                int capabilities = 0;

                // For example canAddChildren and canComment true with all others false gives 1 |
                // 32 = 33.
                if (base.HasPathWithSuffix(capabilitiesPath.n(), "/canAddChildren") && IsTrueLiteral()) capabilities |= 1;
                if (base.HasPathWithSuffix(capabilitiesPath.n(), "/canChangeCopyRequiresWriterPermissionRestriction") && IsTrueLiteral()) capabilities |= 2;
                if (base.HasPathWithSuffix(capabilitiesPath.n(), "/canChangeDomainUsersOnlyRestriction") && IsTrueLiteral()) capabilities |= 4;
                if (base.HasPathWithSuffix(capabilitiesPath.n(), "/canChangeDriveBackground") && IsTrueLiteral()) capabilities |= 8;
                if (base.HasPathWithSuffix(capabilitiesPath.n(), "/canChangeDriveMembersOnlyRestriction") && IsTrueLiteral()) capabilities |= 16;
                if (base.HasPathWithSuffix(capabilitiesPath.n(), "/canComment") && IsTrueLiteral()) capabilities |= 32;
                if (base.HasPathWithSuffix(capabilitiesPath.n(), "/canCopy") && IsTrueLiteral()) capabilities |= 64;
                if (base.HasPathWithSuffix(capabilitiesPath.n(), "/canDeleteChildren") && IsTrueLiteral()) capabilities |= 128;
                if (base.HasPathWithSuffix(capabilitiesPath.n(), "/canDeleteDrive") && IsTrueLiteral()) capabilities |= 256;
                if (base.HasPathWithSuffix(capabilitiesPath.n(), "/canDownload") && IsTrueLiteral()) capabilities |= 512;
                if (base.HasPathWithSuffix(capabilitiesPath.n(), "/canEdit") && IsTrueLiteral()) capabilities |= 1024;
                if (base.HasPathWithSuffix(capabilitiesPath.n(), "/canListChildren") && IsTrueLiteral()) capabilities |= 2048;
                if (base.HasPathWithSuffix(capabilitiesPath.n(), "/canManageMembers") && IsTrueLiteral()) capabilities |= 4096;
                if (base.HasPathWithSuffix(capabilitiesPath.n(), "/canReadRevisions") && IsTrueLiteral()) capabilities |= 8192;
                if (base.HasPathWithSuffix(capabilitiesPath.n(), "/canRename") && IsTrueLiteral()) capabilities |= 16384;
                if (base.HasPathWithSuffix(capabilitiesPath.n(), "/canRenameDrive") && IsTrueLiteral()) capabilities |= 32768;
                if (base.HasPathWithSuffix(capabilitiesPath.n(), "/canShare") && IsTrueLiteral()) capabilities |= 65536;
                if (base.HasPathWithSuffix(capabilitiesPath.n(), "/canTrashChildren") && IsTrueLiteral()) capabilities |= 131072;

                drive.SetCapabilities(capabilities);
            }

            if (base.HasPathWithSuffix(path, "/createdTime"))
                drive.SetCreatedTime(base.GetText());

            if (base.HasPathWithSuffix(path, "/hidden"))
                drive.SetHidden(IsTrueLiteral());

            if (base.HasPathWithSuffix(path, "/id"))
                drive.SetId(base.GetText());

            if (base.HasPathWithSuffix(path, "/name"))
                drive.SetName(base.GetText());

            if (base.HasPathWithSuffix(path, "/restrictions"))
            {
                TextBuffer restrictionsPath = new TextBuffer();
                restrictionsPath.k(path);
                restrictionsPath.x("/restrictions");

                int restrictions = 0;

                // These four bits match the flags UpdateSharedDriveRestrictions accepts, so a
                // value read here can be passed back unchanged.
                if (base.HasPathWithSuffix(restrictionsPath.n(), "/adminManagedRestrictions") && IsTrueLiteral()) restrictions |= 1;
                if (base.HasPathWithSuffix(restrictionsPath.n(), "/copyRequiresWriterPermission") && IsTrueLiteral()) restrictions |= 2;
                if (base.HasPathWithSuffix(restrictionsPath.n(), "/domainUsersOnly") && IsTrueLiteral()) restrictions |= 4;
                if (base.HasPathWithSuffix(restrictionsPath.n(), "/driveMembersOnly") && IsTrueLiteral()) restrictions |= 8;

                drive.SetRestrictions(restrictions);
            }
        }

        // Implementation for resumable uploads.
        private int CheckUploadRange()
        {
            // Read the number of bytes that have been uploaded from the response.
            TextBuffer range = new TextBuffer();
            // Returns 0 after updating StartByte when the reply is a 308 with a Range header, and
            // 600 otherwise; callers rethrow on a non-zero result.
            TextBuffer statusLine = new TextBuffer();

            statusLine.k(GetStatusLine());

            // The status code is searched after position 0, where it sits behind the protocol text
            // of the status line.
            if (statusLine.IndexOf("308") > 0)
            {
                range.k(GetHeaderValue("Range"));

                if (range.e() > 0)
                {
                    // For Range bytes=0-524287 the dash is at index 7, the last stored byte is
                    // 524287, and StartByte becomes 524288.
                    int index = range.IndexOf("-");

                    if (index > 0)
                    {
                        range.SliceFrom(index + 1);
                        StartByte = range.ToLong() + 1L;
                        return 0;
                    }
                }
            }

            return 600;
        }

        // Create a resumable upload session and store its URL.
        private void CreateUploadSession(long length, string mimeType, string resourceId)
        {
            // Opens a resumable upload session and stores its URL in resumeUrl; the metadata
            // already in primaryWriter is sent as the request body.
            TextBuffer path = new TextBuffer();
            TextBuffer headers = new TextBuffer();
            TextBuffer oldHeaders = new TextBuffer();

            oldHeaders.k(GetOtherHeaders());
            // The session headers are appended to the caller's headers, which are restored after
            // the request.
            headers.k(GetOtherHeaders());

            if (headers.e() > 0 && !headers.EndsWith("\r\n"))
                headers.x("\r\n");

            // The total length is announced only for fragmented uploads; the simple path sends the
            // length with its single upload request instead.
            if (DeferRequest)
            {
                headers.x("X-Upload-Content-Length");
                headers.x(": ");
                headers.AppendLong(length);
                headers.x("\r\n");
            }

            if (GetLength(mimeType) != 0)
            {
                headers.x("X-Upload-Content-Type");
                headers.x(": ");
                headers.x(mimeType);
                headers.x("\r\n");
            }

            // No resource Id creates a new file with method code 2; an Id updates that file with
            // method code 7.
            path.k("/upload/drive/v3/files");

            if (GetLength(resourceId) > 0)
            {
                path.J('/');
                path.Nw(resourceId);
            }

            AddExtraHeader("supportsAllDrives", "true");
            AddExtraHeader("uploadType", "resumable");
            SetOtherHeaders(headers.n());

            try
            {
                SendRequestBytes(path.n(), (GetLength(resourceId) == 0) ? 2 : 7, base.primaryWriter.GetOutputData(), false);
            }
            finally
            {
                SetOtherHeaders(oldHeaders.n());
            }

            // Store the response value. We need this in case of interruption.
            resumeUrl.k(GetHeaderValue("Location"));
            // A reply without a Location header leaves no way to continue, so error 600 is thrown.
            if (resumeUrl.e() == 0)
                throw new MailProtocolException(600, "Failed to create upload session.");
        }

        /// <summary>
        /// Uploads or updates a resource: metadata only when there is no content, otherwise through
        /// a resumable session in one request or in fragments.
        /// </summary>
        private void UploadResource(string name, string mimeType, DriveFile resource, bool update)
        {
            // Resuming a fragmented upload from a non-zero StartByte needs the session URL from an
            // earlier attempt.
            if (DeferRequest && StartByte > 0L && resumeUrl.e() == 0)
                throw new MailProtocolException(609, "ResumeURL must be set before attempting to resume an upload.");

            ValidateLocalFileReadable();

            TextBuffer tempFile = new TextBuffer();
            bool transformed = false;

            // Length comes from uploadContent, and is recomputed from the temporary file when
            // encryption transforms the data.
            long length = GetContentLength(uploadContent);

            // When encryption is required, the content is written transformed to a temporary file,
            // and that file is uploaded and deleted in the finally block.
            if ((length > 0L || UploadStream != null) && this.IsEncryptionRequired())
            {
                WriteLocalFileName(tempFile);
                this.TransformData(tempFile.n(), true, uploadContent, UploadStream);
                transformed = true;
                length = GetFileLength(tempFile.n());
            }

            TextBuffer oldContentType = new TextBuffer();
            TextBuffer oldHeaders = new TextBuffer();
            // Content type, extra headers and redirect setting are saved because the upload
            // changes all three and the finally block restores them.
            int oldFollowRedirects = GetFollowRedirects();

            try
            {
                oldContentType.k(GetContentType());
                oldHeaders.k(GetOtherHeaders());

                ClearLogBuffers();
                LogEnabled = true;

                // Updates keep the resource's own name and send its MIME type only when content is
                // uploaded; creation uses the given name and MIME type.
                if (update)
                    this.BuildResourceMetadata(resource.GetName(), (length > 0L) ? resource.GetMimeType() : "", resource, true);
                else
                    this.BuildResourceMetadata(name, mimeType, resource, false);

                // Send the metadata only if there is no content.
                if (length == 0L)
                {
                    // A content-less update goes to the file or its revision with method code 7;
                    // creation posts to the files collection with method code 2.
                    TextBuffer path = new TextBuffer();
                    path.k("/drive/v3/files");

                    if (update)
                    {
                        path.J('/');
                        path.Nw(resource.GetId());

                        if (revisionId.e() > 0)
                        {
                            path.x("/revisions/");
                            path.Nw(revisionId.n());
                        }
                    }
                    else
                        BeginFragmentProgress(0L);

                    AddExtraHeader("supportsAllDrives", "true");

                    SendRequestText(path.n(), update ? 7 : 2, base.primaryWriter.GetOutputData());
                }
                else
                {
                    // A new session is created unless a fragmented upload is resuming from a
                    // non-zero StartByte, in which case the stored resumeUrl is reused.
                    if (!DeferRequest || !(StartByte > 0L))
                        this.CreateUploadSession(length, mimeType, update ? resource.GetId() : "");

                    SetContentType(mimeType);

                    // Fragmented uploads turn off redirects so each chunk's 308 reply reaches
                    // OnFragmentData and CheckUploadRange.
                    if (DeferRequest)
                    {
                        SetFollowRedirects(0);
                        this.RunFragmentedTransfer(length, uploadContent, tempFile.n());
                    }
                    else
                        this.UploadSimple(length, tempFile.n());
                }
            }
            finally
            {
                // Restore the settings.
                if (transformed)
                    DeleteFileQuietly(tempFile.n());

                // Restoring happens even after a failure, so the upload's content type and range
                // headers do not leak into later requests.
                SetContentType(oldContentType.n());
                SetOtherHeaders(oldHeaders.n());
                SetFollowRedirects(oldFollowRedirects);
                LogEnabled = false;

                // Internal cleanup.
                CompleteTransfer();
            }
        }

        /// <summary>
        /// Sets or clears trashed with method code 7 and asks only for id and trashed in the reply.
        /// </summary>
        private void SetTrashed(string resourceId, bool trashed)
        {
            TextBuffer path = new TextBuffer();
            path.k("/drive/v3/files");
            path.J('/');
            path.Nw(resourceId);

            AddExtraHeader("supportsAllDrives", "true");
            AddExtraHeader("fields", "id,trashed");

            ConfigurePrimary();
            base.primaryWriter.WriteStartObject();
            this.BuildRequest("trashed", trashed);
            base.primaryWriter.WriteEndObject();

            SendRequestText(path.n(), 7, base.primaryWriter.GetOutputData());
        }

        // Maps a Google document type to its export MIME type and file extension.
        private void GetExportFormat(TextBuffer mimeType, TextBuffer extension)
        {
            // For Google-native types, turns the configured export format into an export MIME type
            // and an extension with a leading dot. Forms and scripts have fixed formats, and an
            // unknown format throws error 202.
            TextBuffer format = new TextBuffer();

            if (mimeType.IsEqual("application/vnd.google-apps.document"))
            {
                format.k(docsExportFormat.n());
                if (format.IndexOf('.') == 0)
                    format.SliceFrom(1);

                int comma;
                // A comma splits the setting into extension and explicit MIME type:
                // .pdf,application/pdf loses its leading dot, the comma is at 3, so the MIME type
                // is application/pdf and the extension .pdf.
                if (!((comma = format.IndexOf(',')) == -1))
                {
                    mimeType.k(format.SubstringFrom(comma + 1));
                    format.Slice(0, comma);
                }
                else
                {
                    // Without a comma the extension must be one of the known names, compared
                    // ignoring case, so PDF and pdf both map to application/pdf.
                    if (CompareIgnoreCase(format.n(), "docx") == 0)
                        mimeType.k("application/vnd.openxmlformats-officedocument.wordprocessingml.document");
                    else if (CompareIgnoreCase(format.n(), "epub") == 0)
                        mimeType.k("application/epub+zip");
                    else if (CompareIgnoreCase(format.n(), "htm") == 0 || CompareIgnoreCase(format.n(), "html") == 0)
                        mimeType.k("text/html");
                    else if (CompareIgnoreCase(format.n(), "odt") == 0)
                        mimeType.k("application/vnd.oasis.opendocument.text");
                    else if (CompareIgnoreCase(format.n(), "pdf") == 0)
                        mimeType.k("application/pdf");
                    else if (CompareIgnoreCase(format.n(), "rtf") == 0)
                        mimeType.k("application/rtf");
                    else if (CompareIgnoreCase(format.n(), "txt") == 0)
                        mimeType.k("text/plain");
                    else if (CompareIgnoreCase(format.n(), "zip") == 0)
                        mimeType.k("application/zip");
                    else
                        throw new MailProtocolException(202, "Invalid value set for DocsExportFormat setting.");
                }
            }
            else if (mimeType.IsEqual("application/vnd.google-apps.drawing"))
            {
                format.k(drawingsExportFormat.n());
                if (format.IndexOf('.') == 0)
                    format.SliceFrom(1);

                int comma;
                if (!((comma = format.IndexOf(',')) == -1))
                {
                    mimeType.k(format.SubstringFrom(comma + 1));
                    format.Slice(0, comma);
                }
                else
                {
                    if (CompareIgnoreCase(format.n(), "jpg") == 0 || CompareIgnoreCase(format.n(), "jpeg") == 0)
                        mimeType.k("image/jpeg");
                    else if (CompareIgnoreCase(format.n(), "pdf") == 0)
                        mimeType.k("application/pdf");
                    else if (CompareIgnoreCase(format.n(), "png") == 0)
                        mimeType.k("image/png");
                    else if (CompareIgnoreCase(format.n(), "svg") == 0)
                        mimeType.k("image/svg+xml");
                    else
                        throw new MailProtocolException(202, "Invalid value set for DrawingsExportFormat setting.");
                }
            }
            else if (mimeType.IsEqual("application/vnd.google-apps.form"))
            {
                mimeType.k("application/zip");
                format.k("zip");
            }
            else if (mimeType.IsEqual("application/vnd.google-apps.script"))
            {
                mimeType.k("application/vnd.google-apps.script+json");
                format.k("json");
            }
            else if (mimeType.IsEqual("application/vnd.google-apps.spreadsheet"))
            {
                format.k(sheetsExportFormat.n());
                if (format.IndexOf('.') == 0)
                    format.SliceFrom(1);

                int comma;
                if (!((comma = format.IndexOf(',')) == -1))
                {
                    mimeType.k(format.SubstringFrom(comma + 1));
                    format.Slice(0, comma);
                }
                else
                {
                    if (CompareIgnoreCase(format.n(), "csv") == 0)
                        mimeType.k("text/csv");
                    else if (CompareIgnoreCase(format.n(), "ods") == 0)
                        mimeType.k("application/vnd.oasis.opendocument.spreadsheet");
                    else if (CompareIgnoreCase(format.n(), "pdf") == 0)
                        mimeType.k("application/pdf");
                    else if (CompareIgnoreCase(format.n(), "tsv") == 0)
                        mimeType.k("text/tab-separated-values");
                    else if (CompareIgnoreCase(format.n(), "xlsx") == 0)
                        mimeType.k("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
                    else if (CompareIgnoreCase(format.n(), "zip") == 0)
                        mimeType.k("application/zip");
                    else
                        throw new MailProtocolException(202, "Invalid value set for SheetsExportFormat setting.");
                }
            }
            else if (mimeType.IsEqual("application/vnd.google-apps.presentation"))
            {
                format.k(slidesExportFormat.n());
                if (format.IndexOf('.') == 0)
                    format.SliceFrom(1);

                int comma;
                if (!((comma = format.IndexOf(',')) == -1))
                {
                    mimeType.k(format.SubstringFrom(comma + 1));
                    format.Slice(0, comma);
                }
                else
                {
                    if (CompareIgnoreCase(format.n(), "odp") == 0)
                        mimeType.k("application/vnd.oasis.opendocument.presentation");
                    else if (CompareIgnoreCase(format.n(), "pdf") == 0)
                        mimeType.k("application/pdf");
                    else if (CompareIgnoreCase(format.n(), "pptx") == 0)
                        mimeType.k("application/vnd.openxmlformats-officedocument.presentationml.presentation");
                    else if (CompareIgnoreCase(format.n(), "txt") == 0)
                        mimeType.k("text/plain");
                    else
                        throw new MailProtocolException(202, "Invalid value set for SlidesExportFormat setting.");
                }
            }
            else
            {
                // Other MIME types get no export format, so callers download the raw bytes and
                // leave file names unchanged.
                mimeType.o();
                extension.o();
            }

            // The extension is only produced when a format was chosen, for example png becomes
            // .png.
            if (format.e() > 0)
            {
                extension.k(".");
                extension.x(format.n());
            }
        }

        // Sends the request to upload the specified bytes.
        private void UploadSimple(long length, string fileName)
        {
            // The whole content goes in one request, so the range covers bytes 0 to length-1; for
            // 1000 bytes that is 0-999/1000.
            this.SetContentRangeHeaders(length, 0L, length - 1L, length);

            // The result decides between sending uploadContent's bytes and letting
            // TryTransferFile's setup supply the body.
            bool fromMemory = TryTransferFile(fileName);

            // Don't upload anything if we are supplying zero bytes.
            if (fromMemory && uploadContent.J() == 0)
                return;

            try
            {
                BeginFragmentProgress(length);

                // Set only for this request, since the upload goes to the complete session URL.
                useAbsoluteUrl = true;

                if (fromMemory)
                    SendRequestRaw(resumeUrl.n(), 5, uploadContent.Q(), uploadContent.J(), true);
                else
                    SendRequestText(resumeUrl.n(), 5, "");
            }
            finally
            {
                // Internal cleanup.
                this.EndProgress();
            }
        }

        // Sends the request to upload the specified bytes.
        protected internal override void OnFragmentData(ByteBuffer4 fragment, long totalLength)
        {
            // Sends one chunk of a fragmented upload to the session URL; a 308 reply is not
            // treated as a failure but updates StartByte for the next chunk.
            useAbsoluteUrl = true;

            // Update the range to fit this chunk.
            this.SetContentRangeHeaders((long) fragment.J(), StartByte, StartByte + fragment.J() - 1L, totalLength);

            try
            {
                SendRequestRaw(resumeUrl.n(), 5, fragment.Q(), fragment.J(), true);
                StartByte = totalLength;
            }
            catch (MailProtocolException)
            {
                useAbsoluteUrl = false;

                // Only a 308 with a Range header is swallowed; any other failure propagates and
                // stops the upload.
                if (this.CheckUploadRange() > 0)
                    throw;
            }
        }

        // Set up the Content-Length and Content-Range headers for the request.
        private void SetContentRangeHeaders(long length, long first, long last, long total)
        {
            // Replaces the extra headers with the two range headers; for a 262144-byte chunk at
            // offset 0 of 1000000 bytes they carry 262144 and bytes 0-262143/1000000.
            TextBuffer headers = new TextBuffer();

            headers.k("Content-Length: ");
            headers.AppendLong(length);
            headers.x("\r\nContent-Range: bytes ");
            headers.AppendLong(first);
            headers.J('-');
            headers.AppendLong(last);
            headers.J('/');
            headers.AppendLong(total);
            headers.x("\r\n");

            SetOtherHeaders(headers.n());
        }

        // Build the query string for the API method call.
        private void BuildQueryParams()
        {
            // Merges every q parameter queued for this request into one, then appends the user
            // parameters from extraQueryParams.
            TextBuffer query = new TextBuffer();

            // Combine all "q" parameters into one.
            for (int i = ExtraHeaders.Count - 1; i >= 0; i--)
            {
                // Walks backwards so RemoveAt does not shift entries still to be visited; entries
                // added later therefore come first, for example q values A then B become (B) and
                // (A).
                TextPair param = (TextPair) (ExtraHeaders[i]);

                if (CompareOrdinal(param.GetName(), "q") != 0)
                    continue;

                if (query.e() > 0)
                    query.x(" and ");

                query.J('(');
                query.x(param.GetValue());
                query.J(')');

                ExtraHeaders.RemoveAt(i);
            }

            // Remembers where the merged q sits so a user q can be joined to it instead of
            // producing a second q parameter.
            int queryIndex = -1;

            if (query.e() > 0)
            {
                queryIndex = ExtraHeaders.Count;
                AddExtraHeader("q", query.n());
            }

            // Add each of the supplied params.
            for (int j = 0; j < extraQueryParams.Count; j++)
            {
                // A user q is joined as ((existing)) and (user); an empty user q adds nothing, and
                // without an existing q the first user q is added normally and later ones join it.
                TextPair param = (TextPair) (extraQueryParams[j]);
                if (CompareOrdinal(param.GetName(), "q") == 0)
                {
                    if (queryIndex >= 0)
                    {
                        // Combine the existing "q" parameter with this one.
                        if (GetLength(param.GetValue()) > 0)
                        {
                            TextPair existing = (TextPair) (ExtraHeaders[queryIndex]);

                            TextBuffer combined = new TextBuffer();
                            combined.J('(');
                            combined.x(existing.GetValue());
                            combined.x(") and (");
                            combined.x(param.GetValue());
                            combined.J(')');

                            existing.SetValue(combined.n());
                        }
                        continue;
                    }

                    queryIndex = ExtraHeaders.Count;
                }

                AddExtraHeader(param.GetName(), param.GetValue());
            }
        }

        // Construct the request string.
        private void BuildRequestUrl(string path, TextBuffer url)
        {
            // Upload session URLs are already complete, so the server URL is not prepended to them.
            if (!useAbsoluteUrl)
            {
                // A trailing slash is dropped from serverUrl so joining it with a path that starts
                // with a slash does not produce a double slash.
                url.k(serverUrl.n());
                if (url.EndsWith("/"))
                    url.Slice(0, url.e() - 1);
            }
            else
                url.o();

            // Append the request path.
            url.x(path);

            url.Trim();
            // Query parameters are merged before the path's own query string is split, so q values
            // inside the path are added afterwards and not merged.
            this.BuildQueryParams();

            // Move any query string in the path into the parameters.
            int queryStart = url.IndexOf('?');
            // A query string written into the path is moved into the parameter list: a=1&b=&c
            // gives a=1, b and c with empty values, while a pair starting with = is dropped.
            if (queryStart > -1)
            {
                StringList2 pairs = new StringList2();
                SplitValues(url.SubstringFrom(queryStart + 1), "&", pairs);
                url.Slice(0, queryStart);

                TextBuffer name = new TextBuffer();
                TextBuffer value = new TextBuffer();

                for (int index = 0; index < pairs.GetCount(); index++)
                {
                    name.k(pairs.GetItem(index));
                    int separator = name.IndexOf('=');

                    if (separator < 0 || !(separator < name.e() - 1))
                    {
                        value.o();
                        if (separator > 0) name.Slice(0, separator);
                    }
                    else if (separator > 0)
                    {
                        value.k(name.SubstringFrom(separator + 1));
                        name.Slice(0, separator);
                    }
                    else
                    {
                        continue;
                    }

                    AddExtraHeader(name.n(), value.n());
                }
            }

            // Encode each query param into the request Uri.
            for (int index = 0; index < ExtraHeaders.Count; index++)
            {
                // Every queued parameter is appended in list order, the first after a question
                // mark and the rest after ampersands.
                TextPair param = (TextPair) (ExtraHeaders[index]);
                url.J((index > 0) ? '&' : '?');
                url.Nw(param.GetName());
                url.J('=');
                url.Nw(param.GetValue());
            }
        }

        protected internal override void SendRequestRaw(string path, int method, byte[] data, int length, bool hasData)
        {
            // A negative length means the whole array is sent.
            if (length < 0)
                length = data.Length;

            // The OAuth token is injected through the base only when no explicit authorization is
            // stored, refreshing first when auto-refresh is on.
            if (oauth.IsRequestReady() && authorization.e() == 0)
            {
                if (oauth.IsAutoRefresh())
                    oauth.Authorize(false);

                base.SetAuthorization(oauth.GetAccessToken());
            }

            TextBuffer url = new TextBuffer();
            try
            {
                this.BuildRequestUrl(path, url);
                base.SetUrl(url.n());

                // The URL is built before the body is attached, and BuildRequestUrl also consumes
                // the queued query parameters.
                this.AppendPostData(data, 0, length);
                PerformRequest(method, hasData);
            }
            finally
            {
                // Internal cleanup.
                if (!LogEnabled)
                    ClearLogBuffers();

                // Log buffers are cleared after each request unless a caller has kept logging on
                // for a multi-request operation; cleanup runs even when the request throws.
                this.LogTransferDetails();
                CompleteTransfer();
            }
        }

        // Override to clear local flags.
        protected internal override void CompleteTransfer()
        {
            // While holdTransferState is set, both the base cleanup and the reset of
            // useAbsoluteUrl are skipped, keeping state between ExportContent's two requests.
            if (!holdTransferState)
            {
                useAbsoluteUrl = false;
                base.CompleteTransfer();
            }
        }

        // Get and parse the error string in the response, and throw the error.
        protected internal override void OnResponseError(TextBuffer response)
        {
            // Turns an error response into an exception: error 603 for credential problems and 600
            // otherwise, with the message taken from /json/error/message.
            TextBuffer message = new TextBuffer();

            base.ConfigureSecondary();

            try
            {
                secondaryWriter.SetInput(response.n());
                secondaryWriter.Process();
                secondaryWriter.SetXPath("/json/error/message");

                message.k(secondaryWriter.GetXText());
            }
            catch (Exception)
            {
                // A body that cannot be parsed still produces an exception, with a fixed message
                // in place of the server's.
                message.k("Unable to parse the response error from the received data.");
            }

            // Only these two messages get the authentication code 603; any other error message
            // gets 600.
            if (message.Contains("Invalid Credentials") || message.Contains("Login Required"))
            {
                throw new MailProtocolException(603, message.n());
            }

            throw new MailProtocolException(600, message.n());
        }

        public void FireChangeList(string fileId, string driveId, bool removed, string time, int changeType)
        {
            if (events != null)
            {
                events.FireChangeList(fileId, driveId, removed, time, changeType);
            }
        }

        /// <summary>
        /// The cancel array is passed through unchanged so the owner can set it to stop a
        /// fragmented transfer.
        /// </summary>
        public override void FireFragmentComplete(int fragmentIndex, int fragmentCount, bool[] cancel)
        {
            if (events != null)
            {
                events.FireFragmentComplete(fragmentIndex, fragmentCount, cancel);
            }
        }

        public void FirePermissionList(string id, int role, int permissionType, string email, string domain, bool allowFileDiscovery)
        {
            if (events != null)
            {
                events.FirePermissionList(id, role, permissionType, email, domain, allowFileDiscovery);
            }
        }

        public void FireResourceList(string id, string name, string firstDetail, string description, int resourceType, string secondDetail,
                                     string createdTime, string modifiedTime, long size, bool trashed)
        {
            if (events != null)
            {
                events.FireResourceList(id, name, firstDetail, description, resourceType, secondDetail,
                                        createdTime, modifiedTime, size, trashed);
            }
        }

        public void FireSharedDriveList(string id, string name, string createdTime, bool hidden, int capabilities, int restrictions)
        {
            if (events != null)
            {
                events.FireSharedDriveList(id, name, createdTime, hidden, capabilities, restrictions);
            }
        }
    }
}
