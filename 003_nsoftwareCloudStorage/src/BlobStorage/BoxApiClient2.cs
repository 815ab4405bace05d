/*
 * Client for the Box REST API, built on JsonNodeBase's HTTP and JSON-path machinery. Public
 * methods check the prefixed Ids ("f:" for files, "d:" for folders), build a JSON body in
 * primaryWriter and send it through the base send methods. Requests that reach the SendRequestRaw
 * override get an OAuth token when the caller set no authorization, and get a query string from
 * queryParams and ExtraHeaders via BuildRequestUrl; CompleteTransfer then resets the one-shot
 * omitContentType and rawUrl flags unless fetchingResource is set. Responses are read through path
 * lookups into ItemMetadata, ListFilter and RequestState objects kept in resources, metadataItems
 * and account, and are reported to the owner through the Fire* callbacks. Paging markers,
 * upload-session state (resumeUrl, FragmentSize, StartByte) and settings from HandleProperty
 * persist between calls until Reset.
 */
using System;

namespace BlobStorage {

    internal class BoxApiClient2 : JsonNodeBase, IMetadataListEvents, IBaseTransferEvents, ISslEvents {

        /// <summary>
        /// Shared-link access level, kept in 0..2 by SetCreateLinkAccess. FormatLinkAccess maps 1
        /// to "company", 2 to "collaborators" and anything else to "open", and UpdateSharedLink
        /// leaves out the permissions object when it is 2.
        /// </summary>
        private int createLinkAccess;
        /// <summary>
        /// Written as permissions.can_download by UpdateSharedLink; it has no effect when
        /// createLinkAccess is 2, because that branch writes no permissions object.
        /// </summary>
        private bool createLinkAllowDownloads;
        /// <summary>
        /// 0 downloads file content from the /content path; 1 downloads a thumbnail whose extension
        /// and minimum size come from thumbnailFormat and thumbnailSize.
        /// </summary>
        private int downloadType;
        /// <summary>
        /// When true, UploadMultipart adds a Content-MD5 header whose value comes from ComputeSha1
        /// over the local file; chunked uploads send their own Digest headers whatever this is set
        /// to.
        /// </summary>
        private bool hashSimpleUploads;
        /// <summary>
        /// Page size for folder, trash and version listings: -1 sends no limit parameter, otherwise
        /// a value in 1..1000 is sent as limit.
        /// </summary>
        private int maxResults;
        /// <summary>
        /// Page size for SearchItems: -1 sends no limit, otherwise a value in 1..200 is sent as
        /// limit.
        /// </summary>
        private int maxSearchResults;
        /// <summary>
        /// 0 requests thumbnail.jpg and 1 requests thumbnail.png, through FormatThumbnailType.
        /// </summary>
        private int thumbnailFormat;
        /// <summary>
        /// Index 0..6 into the pixel sizes of FormatThumbnailSize, from 32 up to 320; DownloadFile
        /// sends the chosen size as both min_height and min_width.
        /// </summary>
        private int thumbnailSize;
        /// <summary>
        /// MIME builder reused by UploadMultipart; it is cleared at the start of each multipart
        /// upload and by InitDefaults.
        /// </summary>
        private MimeMessage multipart;
        private OAuthSettings2 oauth;
        /// <summary>
        /// One-shot flag: when set, SendRequestRaw sends the next request without a Content-Type
        /// and puts the saved type back afterwards; CompleteTransfer resets it.
        /// </summary>
        private bool omitContentType;
        /// <summary>
        /// One-shot flag: when set, BuildRequestUrl does not merge the caller's queryParams into
        /// the URL. Several methods set it just before sending to session, upload or item URLs, and
        /// CompleteTransfer resets it.
        /// </summary>
        private bool rawUrl;
        /// <summary>
        /// List type of the previous ListResources call (0 folder, 1 search, 2 trash, 3 versions),
        /// or -1 after InitDefaults; it decides whether listMarker belongs to the current listing
        /// and whether pages accumulate.
        /// </summary>
        private int lastListType;
        /// <summary>
        /// True only while FetchResource is sending; CompleteTransfer does nothing then, so the
        /// state prepared for the first GET is still in place if that GET is repeated against
        /// /trash.
        /// </summary>
        private bool fetchingResource;

        /// <summary>
        /// Account details rebuilt by ParseAccount after IsTrueLiteral loads /users/me; returned by
        /// RemoveExpiredCookies and read by the AccountMaxFileSize setting.
        /// </summary>
        private RequestState account = new RequestState();
        /// <summary>
        /// ListFilter entries: GetMetadata fills it from responses, and SendMetadata sends the
        /// caller's edits from it according to each entry's operation code, key and value.
        /// </summary>
        private ObjectList2 metadataItems = new ObjectList2();
        /// <summary>
        /// Caller-supplied TextPair query parameters; BuildRequestUrl copies them into ExtraHeaders
        /// for each request that is not flagged rawUrl.
        /// </summary>
        private ObjectList2 queryParams = new ObjectList2();
        /// <summary>
        /// ItemMetadata results of the last listing or LoadResource; the Resource* settings in
        /// HandleProperty index into it, and UpdateItem and DeleteResource look items up in it by
        /// prefixed Id.
        /// </summary>
        private ObjectList2 resources = new ObjectList2();
        /// <summary>
        /// Authorization value given through SetAuthorization; SendRequestRaw consults it to decide
        /// whether to apply the OAuth access token instead.
        /// </summary>
        private TextBuffer authorizationHeader = new TextBuffer();
        private TextBuffer linkExpiration = new TextBuffer();
        private TextBuffer linkPassword = new TextBuffer();
        private TextBuffer accountFields = new TextBuffer();
        private TextBuffer resourceFields = new TextBuffer();
        /// <summary>
        /// Optional comma-separated list of metadataItems indices; when present, a patch from
        /// SendMetadata sends only those entries, in that order.
        /// </summary>
        private TextBuffer metadataUpdateOrder = new TextBuffer();
        /// <summary>
        /// Byte buffer passed to ProcessRequestData after downloads and custom requests, used as
        /// the in-memory upload source, and handed to ComputeFileHash by ComputeSha1.
        /// </summary>
        private ByteBuffer4 contentBuffer = new ByteBuffer4();
        /// <summary>
        /// Paging marker shared by folder listings (sent as "marker") and trash listings (sent as
        /// "offset"); the lastListType check in ListResources keeps one kind from being sent with
        /// the other.
        /// </summary>
        private TextBuffer listMarker = new TextBuffer();
        /// <summary>
        /// Upload-session endpoint read from session_endpoints/status; fragments are PUT to it, its
        /// /parts and /commit sub-paths finish a chunked upload, and ResumeUpload and
        /// RefreshUploadSession require it.
        /// </summary>
        private TextBuffer resumeUrl = new TextBuffer();
        /// <summary>
        /// Retry-After header of the last thumbnail download, also readable through the RetryAfter
        /// setting; DownloadFile throws 700 when one came back.
        /// </summary>
        private TextBuffer retryAfter = new TextBuffer();
        /// <summary>
        /// Offset of the next search page, computed by UpdateOffsetMarker and sent as "offset" by
        /// the next SearchItems.
        /// </summary>
        private TextBuffer searchMarker = new TextBuffer();
        private TextBuffer clientCreatedTime = new TextBuffer();
        private TextBuffer clientModifiedTime = new TextBuffer();
        /// <summary>
        /// session_expires_at of the current upload session, exposed read-only through the
        /// UploadExpDate setting.
        /// </summary>
        private TextBuffer uploadExpDate = new TextBuffer();
        /// <summary>
        /// File version used by DownloadFile, GetFileSize and CopyItem; set through the VersionId
        /// setting.
        /// </summary>
        private TextBuffer versionId = new TextBuffer();
        /// <summary>
        /// Offset of the next page of ListFileVersions results, computed by UpdateOffsetMarker.
        /// </summary>
        private TextBuffer versionsMarker = new TextBuffer();

        // Receives the events raised while listing resources and metadata
        private IMetadataListEvents eventSink = null;

        /// <summary>
        /// Path where UploadMultipart stages the multipart body when set; the body is then sent
        /// from that file and the file is deleted afterwards.
        /// </summary>
        private TextBuffer uploadTempFile = new TextBuffer();

        /// <summary>
        /// The MIME builder and OAuth settings are created before InitDefaults runs, because
        /// InitDefaults clears the one and configures the other.
        /// </summary>
        public BoxApiClient2(object owner, object context) : base(owner, context) {
            // Without an owner implementing IMetadataListEvents, eventSink stays null and the
            // Fire* methods drop their events.
            if (owner is IMetadataListEvents) eventSink = (IMetadataListEvents) owner;
            multipart = new MimeMessage(owner, context);
            this.oauth = new OAuthSettings2(null, context, this);
            // Authorization and token endpoints for the OAuth flow; InitDefaults configures them
            // again so that Reset restores them too.
            this.oauth.ConfigureRequest("https://app.box.com/api/oauth2/authorize", "https://api.box.com/oauth2/token", "");
            InitDefaults();
        }

        /// <summary>
        /// Shared by the constructor and Reset: restores the settings to their defaults (no page
        /// limits, JPEG 32-pixel thumbnails, JSON content type, redirects followed, built-in field
        /// lists) and reconfigures the OAuth endpoints.
        /// </summary>
        private void InitDefaults()
        {
            createLinkAccess = 0;
            createLinkAllowDownloads = true;
            downloadType = 0;
            // -1 means no fragment size is chosen yet; ParseUploadSession later takes the
            // session's part_size.
            FragmentSize = -1;
            hashSimpleUploads = false;
            omitContentType = false;
            rawUrl = false;
            // -1 matches no list type, so after a reset a folder or trash listing never treats an
            // old listMarker as its own.
            lastListType = -1;
            maxResults = -1;
            maxSearchResults = -1;
            fetchingResource = false;
            thumbnailFormat = 0;
            thumbnailSize = 0;

            // Default request Content-Type; individual requests replace it (no type, json-patch,
            // multipart, octet-stream) and put the saved type back afterwards.
            SetContentType("application/json");
            SetFollowRedirects(1);

            account.Reset();
            linkExpiration.o();
            linkPassword.o();

            // Fields requested from /users/me by IsTrueLiteral; ParseAccount reads the matching
            // members of the response.
            accountFields.k("address,created_at,enterprise,id,login,max_upload_size,modified_at,my_tags,name,phone,role,space_amount,space_used,status,type");
            // Fields requested for items by listings other than versions, by FetchResource and by
            // UpdateResourceInfo; ParseResource reads members with these names.
            resourceFields.k("content_created_at,content_modified_at,created_at,created_by,description,etag,expires_at,file_version,id,item_status,modified_at,modified_by,name,owned_by,parent,purged_at,sha1,shared_link,size,sync_state,tags,trashed_at,type");

            metadataItems.Clear();
            metadataUpdateOrder.o();

            multipart.ClearMessage();

            queryParams.Clear();
            resources.Clear();
            contentBuffer.e();
            listMarker.o();
            resumeUrl.o();
            retryAfter.o();
            searchMarker.o();
            this.uploadTempFile.o();
            clientCreatedTime.o();
            clientModifiedTime.o();
            uploadExpDate.o();
            versionId.o();
            versionsMarker.o();
            authorizationHeader.o();
            // Repeats the constructor's OAuth endpoint setup so Reset brings it back as well.
            this.oauth.ConfigureRequest("https://app.box.com/api/oauth2/authorize", "https://api.box.com/oauth2/token", "");
        }

        /// <summary>
        /// Returns the live account object; IsTrueLiteral resets and refills this same instance, so
        /// a held reference sees later loads.
        /// </summary>
        public RequestState RemoveExpiredCookies()
        {
            return account;
        }

        /// <summary>
        /// Keeps a copy for GetAuthorization and for SendRequestRaw's token decision, then hands
        /// the value to the base class for use on requests.
        /// </summary>
        public override void SetAuthorization(string value)
        {
            authorizationHeader.k(value);
            base.SetAuthorization(value);
        }
        /// <summary>
        /// Returns the value stored by this override, not a token applied internally through
        /// base.SetAuthorization.
        /// </summary>
        public override string GetAuthorization()
        {
            return authorizationHeader.n();
        }

        /// <summary>
        /// Returns createLinkAccess, the access level UpdateSharedLink uses for new shared links.
        /// </summary>
        public int ClientId()
        {
            return createLinkAccess;
        }
        public void SetCreateLinkAccess(int value)
        {
            // Values outside 0..2 throw 202 before anything is stored.
            if (value < 0 || value > 2) throw new MailProtocolException(202, "CreateLinkAccess must be set to 0, 1, or 2.");
            createLinkAccess = value;
        }

        public int GetDownloadType()
        {
            return downloadType;
        }
        public void SetDownloadType(int value)
        {
            if (value < 0 || value > 1) throw new MailProtocolException(202, "DownloadType must be set to 0 or 1.");
            downloadType = value;
        }

        public int GetResponseState()
        {
            return maxResults;
        }
        public void SetMaxResults(int value)
        {
            // -1 means no limit; 0, other negatives and values above 1000 throw 202. For example
            // 500 is stored, while 0 and 1001 are rejected.
            if ((value != -1 && value < 1) || value > 1000) throw new MailProtocolException(202, "Valid values for MaxResults are -1 or 1-1000 (inclusive).");
            maxResults = value;
        }

        public int GetTotalBytes()
        {
            return maxSearchResults;
        }
        public void SetMaxSearchResults(int value)
        {
            // Same rule as SetMaxResults with an upper bound of 200: 200 is stored, 201 throws
            // 202.
            if ((value != -1 && value < 1) || value > 200) throw new MailProtocolException(202, "Valid values for MaxSearchResults are -1 or 1-200 (inclusive).");
            maxSearchResults = value;
        }

        /// <summary>
        /// Returns the live metadataItems list; callers edit its ListFilter entries before
        /// CreateMetadata or UpdateMetadata send them.
        /// </summary>
        public ObjectList2 GetText()
        {
            return metadataItems;
        }

        /// <summary>
        /// Returns the live list; entries added here or through AddQueryParam apply to every later
        /// request not flagged rawUrl until they are removed.
        /// </summary>
        public ObjectList2 GetQueryParams()
        {
            return queryParams;
        }

        public byte[] GetContentBuffer()
        {
            return contentBuffer.Q();
        }
        public void SetContentBuffer(byte[] value)
        {
            contentBuffer.k(value);
        }

        /// <summary>
        /// Updated after each folder or trash listing, and a folder listing without a next_marker
        /// stores ""; setting it lets the next listing of the same type continue from a chosen
        /// page.
        /// </summary>
        public string GetListMarker()
        {
            return listMarker.n();
        }
        public void SetListMarker(string value)
        {
            listMarker.k(value);
        }

        public ObjectList2 GetResources()
        {
            return resources;
        }

        public string GetResumeUrl()
        {
            return resumeUrl.n();
        }
        /// <summary>
        /// Setting this lets RefreshUploadSession, ResumeUpload or a resumed UploadResource work
        /// with an existing session.
        /// </summary>
        public void SetResumeUrl(string value)
        {
            resumeUrl.k(value);
        }

        public string GetSearchMarker()
        {
            return searchMarker.n();
        }
        /// <summary>
        /// Sets searchMarker, the offset the next SearchItems sends.
        /// </summary>
        public void Head(string value)
        {
            searchMarker.k(value);
        }

        public int GetThumbnailFormat()
        {
            return thumbnailFormat;
        }
        public void SetThumbnailFormat(int value)
        {
            if (value < 0 || value > 1) throw new MailProtocolException(202, "ThumbnailFormat must be set to 0 or 1");
            thumbnailFormat = value;
        }

        public int GetThumbnailSize()
        {
            return thumbnailSize;
        }
        public void SetThumbnailSize(int value)
        {
            if (value < 0 || value > 6) throw new MailProtocolException(202, "ThumbnailSize must be set to a value in the range 0-6 (inclusive).");
            thumbnailSize = value;
        }

        public string GetFileVersionsMarker()
        {
            return versionsMarker.n();
        }
        /// <summary>
        /// Sets versionsMarker, the offset the next ListFileVersions sends.
        /// </summary>
        public void Put(string value)
        {
            versionsMarker.k(value);
        }

        /// <summary>
        /// Returns whatever the OAuth settings report through AccessTokenLifetime.
        /// </summary>
        public ClientConfig ReadLong()
        {
            return this.oauth.AccessTokenLifetime();
        }

        /// <summary>
        /// InitDefaults runs after base.Reset, so its values are the last ones applied.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            InitDefaults();
        }

        /// <summary>
        /// Named configuration settings. When entry.IsFlag() is true the current value is returned
        /// as text; otherwise the value is stored and control falls through to the final return of
        /// "". Branches tested together with IsFlag() are read-only: a write to one of them matches
        /// no branch and goes on to the OAuth settings or the base class. Names not listed here
        /// reach the OAuth settings first and the base class last.
        /// </summary>
        protected internal override string HandleProperty(ConfigEntry entry)
        {
            if (entry.NameEquals("AccountMaxFileSize") && entry.IsFlag())
            {
                return account.GetSize().ToString();
            }
            else if (entry.NameEquals("ClientCreatedTime"))
            {
                if (entry.IsFlag()) return clientCreatedTime.n();
                clientCreatedTime.k(entry.GetValue());
            }
            else if (entry.NameEquals("ClientModifiedTime"))
            {
                if (entry.IsFlag()) return clientModifiedTime.n();
                clientModifiedTime.k(entry.GetValue());
            }
            else if (entry.NameEquals("CreateLinkAccess"))
            {
                // Reads through ClientId and writes through SetCreateLinkAccess, so the 0..2 range
                // check applies to settings as well.
                if (entry.IsFlag()) return ClientId().ToString();
                this.SetCreateLinkAccess(entry.AsInt());
            }
            else if (entry.NameEquals("CreateLinkAllowDownloads"))
            {
                if (entry.IsFlag()) return createLinkAllowDownloads ? "True" : "False";
                createLinkAllowDownloads = entry.AsBool();
            }
            else if (entry.NameEquals("CreateLinkExpiration"))
            {
                if (entry.IsFlag()) return linkExpiration.n();
                linkExpiration.k(entry.GetValue());
            }
            else if (entry.NameEquals("CreateLinkPassword"))
            {
                if (entry.IsFlag()) return linkPassword.n();
                linkPassword.k(entry.GetValue());
            }
            else if (entry.NameEquals("DefaultAccountFields"))
            {
                if (entry.IsFlag()) return accountFields.n();
                accountFields.k(entry.GetValue());
            }
            else if (entry.NameEquals("DefaultResourceFields"))
            {
                if (entry.IsFlag()) return resourceFields.n();
                resourceFields.k(entry.GetValue());
            }
            else if (entry.NameEquals("HashSimpleUploads"))
            {
                if (entry.IsFlag()) return hashSimpleUploads ? "True" : "False";
                hashSimpleUploads = entry.AsBool();
            }
            else if (entry.NameEquals("MaxResults"))
            {
                // Goes through the getter and setter so the -1 or 1..1000 check runs here too.
                if (entry.IsFlag()) return this.GetResponseState().ToString();
                this.SetMaxResults(entry.AsInt());
            }
            else if (entry.NameEquals("MaxSearchResults"))
            {
                if (entry.IsFlag()) return this.GetTotalBytes().ToString();
                this.SetMaxSearchResults(entry.AsInt());
            }
            else if (entry.NameEquals("MetadataUpdateOrder"))
            {
                if (entry.IsFlag()) return metadataUpdateOrder.n();
                metadataUpdateOrder.k(entry.GetValue());
            }
            else if (entry.NameEquals("ResourceClientCreatedTime") && entry.IsFlag())
            {
                // ItemMetadata keeps these values in general-purpose fields chosen by
                // ParseResource: content_created_at in Path, content_modified_at in ParentPath,
                // expires_at in Alias, purged_at in Mode, and the shared link's can_download,
                // download_url and unshared_at in Recursive, Checksum and Etag. The qualifier must
                // lie in 0..Count-1; with three resources, index 3 throws 605.
                int index = entry.GetQualifierInt();
                if (index < 0 || !(index < resources.Count)) throw new MailProtocolException(605, "Invalid index.");
                return ((ItemMetadata)resources[index]).GetPath();
            }
            else if (entry.NameEquals("ResourceClientModifiedTime") && entry.IsFlag())
            {
                int index = entry.GetQualifierInt();
                if (index < 0 || !(index < resources.Count)) throw new MailProtocolException(605, "Invalid index.");
                return ((ItemMetadata)resources[index]).GetParentPath();
            }
            else if (entry.NameEquals("ResourceExpirationTime") && entry.IsFlag())
            {
                int index = entry.GetQualifierInt();
                if (index < 0 || !(index < resources.Count)) throw new MailProtocolException(605, "Invalid index.");
                return ((ItemMetadata)resources[index]).GetAlias();
            }
            else if (entry.NameEquals("ResourcePurgeTime") && entry.IsFlag())
            {
                int index = entry.GetQualifierInt();
                if (index < 0 || !(index < resources.Count)) throw new MailProtocolException(605, "Invalid index.");
                return ((ItemMetadata)resources[index]).GetMode();
            }
            else if (entry.NameEquals("ResourceSharedLinkCanDownload") && entry.IsFlag())
            {
                int index = entry.GetQualifierInt();
                if (index < 0 || !(index < resources.Count)) throw new MailProtocolException(605, "Invalid index.");
                return ((ItemMetadata)resources[index]).IsRecursive() ? "True" : "False";
            }
            else if (entry.NameEquals("ResourceSharedLinkDownloadURL") && entry.IsFlag())
            {
                int index = entry.GetQualifierInt();
                if (index < 0 || !(index < resources.Count)) throw new MailProtocolException(605, "Invalid index.");
                return ((ItemMetadata)resources[index]).GetChecksum();
            }
            else if (entry.NameEquals("ResourceSharedLinkExpiration") && entry.IsFlag())
            {
                int index = entry.GetQualifierInt();
                if (index < 0 || !(index < resources.Count)) throw new MailProtocolException(605, "Invalid index.");
                return ((ItemMetadata)resources[index]).GetEtag();
            }
            else if (entry.NameEquals("RetryAfter"))
            {
                if (entry.IsFlag()) return retryAfter.n();
                retryAfter.k(entry.GetValue());
            }
            else if (entry.NameEquals("ThumbnailFormat"))
            {
                if (entry.IsFlag()) return GetThumbnailFormat().ToString();
                SetThumbnailFormat(entry.AsInt());
            }
            else if (entry.NameEquals("ThumbnailSize"))
            {
                if (entry.IsFlag()) return GetThumbnailSize().ToString();
                SetThumbnailSize(entry.AsInt());
            }
            else if (entry.NameEquals("UploadExpDate") && entry.IsFlag())
            {
                return uploadExpDate.n();
            }
            else if (entry.NameEquals("UploadFragmentSize") || entry.NameEquals("FragmentSize"))
            {
                // Only reading is handled; a written value matches this branch but is ignored,
                // since ParseUploadSession and InitDefaults set FragmentSize.
                if (entry.IsFlag()) return FragmentSize.ToString();
            }
            else if (entry.NameEquals("UploadTempFile"))
            {
                if (entry.IsFlag()) return this.uploadTempFile.n();
                this.uploadTempFile.k(entry.GetValue());
            }
            else if (entry.NameEquals("VersionId"))
            {
                if (entry.IsFlag()) return versionId.n();
                versionId.k(entry.GetValue());
            }
            else
            {
                // The OAuth settings get the first chance at any name not handled above.
                if (this.oauth != null && this.oauth.IsOAuthSetting(entry))
                {
                    return this.oauth.ProcessSetting(entry);
                }
                if (entry.NameEquals("LogLevel"))
                {
                    if (entry.IsFlag()) return base.HandleProperty(entry);
                    // pass the log level on to the OAuth settings as well
                    this.oauth.ProcessSetting(entry);
                    return base.HandleProperty(entry);
                }
                else
                {
                    return base.HandleProperty(entry);
                }
            }
            // Writes handled above end here and return "".
            return "";
        }

        /// <summary>
        /// Sends method 6 (DELETE in SendCustomRequest's mapping) to the stored session URL, then
        /// forgets the session: resumeUrl and its expiry are cleared, StartByte goes to 0 and
        /// FragmentSize to -1. rawUrl keeps the caller's query parameters off the session URL.
        /// </summary>
        public void ResumeUpload()
        {
            this.CheckValuePresent(resumeUrl.n(), "ResumeURL must be set before calling this method.");

            rawUrl = true;
            this.SendRequestBytes(resumeUrl.n(), 6, "", false);
            resumeUrl.o();
            uploadExpDate.o();
            StartByte = 0;
            FragmentSize = -1;
        }

        /// <summary>
        /// Stored in queryParams; BuildRequestUrl adds them to each later request not flagged
        /// rawUrl.
        /// </summary>
        public void AddQueryParam(string name, string value)
        {
            AddHeaderEntry(queryParams, name, value, false);
        }

        /// <summary>
        /// Forces an OAuth authorization and applies the new token through base.SetAuthorization,
        /// bypassing the override so authorizationHeader keeps its value and SendRequestRaw's token
        /// handling is unchanged.
        /// </summary>
        public void RefreshAccessToken()
        {
            this.oauth.Authorize(true);
            base.SetAuthorization(this.oauth.GetAccessToken());
        }

        /// <summary>
        /// Copies a file or folder into parentId (the root when empty) with a POST to {item}/copy.
        /// The body holds name, parent.id and, for files only, versionId; CopyItem("f:12", "",
        /// "b.txt") posts to files/12/copy with parent id "0". The new Id is returned with the
        /// source's prefix.
        /// </summary>
        public string CopyItem(string resourceId, string parentId, string newName)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, false);
            ValidateResourceId("ParentId", parentId, false, true, true);

            TextBuffer url = new TextBuffer();
            bool isFile = this.IsFileId(resourceId);
            BuildResourceUrl("/copy", resourceId, url);

            ConfigurePrimary();
            base.primaryWriter.WriteStartObject();
            WriteStringWithType("name", newName, 2);
            base.primaryWriter.WritePropertyName("parent");
            base.primaryWriter.WriteStartObject();
            // An empty parentId becomes "d:0", which StripIdPrefix turns into "0".
            WriteString("id", this.StripIdPrefix((GetLength(parentId) > 0) ? parentId : "d:0"));
            base.primaryWriter.WriteEndObject();
            WriteStringWithType("version", isFile ? versionId.n() : "", 2);
            base.primaryWriter.WriteEndObject();

            SendRequestText(url.n(), 2, base.primaryWriter.GetOutputData());

            return this.ParseCreatedId(isFile);
        }

        /// <summary>
        /// POSTs name and parent.id to the folders collection and returns the new Id with a "d:"
        /// prefix; an empty parentId means the root "d:0".
        /// </summary>
        public string CreateFolder(string folderName, string parentId)
        {
            this.CheckValuePresent(folderName, "FolderName must be specified when calling this method.");
            ValidateResourceId("ParentId", parentId, false, true, true);

            ConfigurePrimary();
            base.primaryWriter.WriteStartObject();
            WriteString("name", folderName);
            base.primaryWriter.WritePropertyName("parent");
            base.primaryWriter.WriteStartObject();
            WriteString("id", this.StripIdPrefix((GetLength(parentId) > 0) ? parentId : "d:0"));
            base.primaryWriter.WriteEndObject();
            base.primaryWriter.WriteEndObject();

            SendRequestText("https://api.box.com/2.0/folders", 2, base.primaryWriter.GetOutputData());

            return this.ParseCreatedId(false);
        }

        /// <summary>
        /// Sets a shared link on the item (the root folder when the Id is empty) from the
        /// CreateLink* settings, then returns shared_link.url from the PUT response.
        /// </summary>
        public string CreateSharedLink(string resourceId)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, true);

            UpdateSharedLink((GetLength(resourceId) > 0) ? resourceId : "d:0", false);
            this.SetAuthorizationValue("/json/shared_link/url");

            return base.GetText();
        }

        /// <summary>
        /// POSTs the metadataItems entries that match this item and template and carry operation 1
        /// as a new metadata instance; scope and template default to global and properties.
        /// </summary>
        public void CreateMetadata(string resourceId, string scope, string template)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, false);
            SendMetadata(resourceId, (GetLength(scope) > 0) ? scope : "global", (GetLength(template) > 0) ? template : "properties", false);
        }

        /// <summary>
        /// Files only. Requests just the expiring_embed_link field; rawUrl keeps the caller's
        /// queryParams out, while the fields pair still reaches the query string through
        /// ExtraHeaders.
        /// </summary>
        public string CreateEmbedLink(string fileId)
        {
            ValidateResourceId("FileId", fileId, true, false, false);

            TextBuffer url = new TextBuffer();
            BuildResourceUrl("", fileId, url);

            AddExtraHeader("fields", "expiring_embed_link");

            rawUrl = true;
            SendRequestText(url.n(), 1, "");
            this.SetAuthorizationValue("/json/expiring_embed_link/url");

            return base.GetText();
        }

        public void DeleteMetadata(string resourceId, string scope, string template)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, false);

            TextBuffer url = new TextBuffer();
            BuildResourceUrl("/metadata", resourceId, url);
            // Scope and template default to global and properties, so "f:7" with both empty gives
            // files/7/metadata/global/properties.
            url.AppendFormat("/%s/%s", new object[] { (GetLength(scope) > 0) ? scope : "global", (GetLength(template) > 0) ? template : "properties" });

            SendRequestText(url.n(), 6, "");
        }

        /// <summary>
        /// Deletes a file or folder. Its details come from resources when the Id is cached there,
        /// otherwise from a GET; an item whose item_status was not "active" is deleted under its
        /// /trash path, a known etag becomes an If-Match header, and folders add recursive=true.
        /// </summary>
        public void DeleteResource(string resourceId)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, false);

            ItemMetadata info = new ItemMetadata();
            TextBuffer url = new TextBuffer();
            TextBuffer headers = new TextBuffer();
            TextBuffer savedHeaders = new TextBuffer();

            GetResourceInfo(resourceId, info);

            BuildResourceUrl("", resourceId, url);

            // The caller's other headers are saved and put back in finally, because the If-Match
            // header replaces them for this one request.
            savedHeaders.k(GetOtherHeaders());

            try
            {
                if (info.IsReadOnly())
                {
                    // IsReadOnly holds ParseResource's item_status != "active" result.
                    url.x("/trash");
                }
                if (GetLength(info.GetDestination()) > 0)
                {
                    headers.Format("If-Match: %s\r\n", new object[] { info.GetDestination() });
                }
                if (this.IsFolderId(resourceId))
                {
                    AddExtraHeader("recursive", "true");
                }

                SetOtherHeaders(headers.n());
                SendRequestText(url.n(), 6, "");
            }
            finally
            {
                SetOtherHeaders(savedHeaders.n());
                CompleteTransfer();
            }
        }

        /// <summary>
        /// Downloads content (downloadType 0) or a thumbnail (1) through DownloadResource. For
        /// content, the file size is looked up first and passed on, and versionId selects the
        /// version. For thumbnails, thumbnailFormat picks the extension and thumbnailSize the
        /// minimum dimensions: format 1 with size 3 requests thumbnail.png with min_height and
        /// min_width of 128.
        /// </summary>
        public void DownloadFile(string fileId)
        {
            if (GetLength(fileId) == 0) throw new MailProtocolException(604, "FileId must be specified when calling this method.");
            if (!this.IsFileId(fileId)) throw new MailProtocolException(607, "The specified resource is a folder and cannot be downloaded.");

            TextBuffer path = new TextBuffer();
            bool isContent;
            long fileSize = -1;
            if (downloadType == 0)
            {
                // -1 when the lookup fails, because GetFileSize swallows request errors; the
                // download still goes ahead.
                fileSize = GetFileSize(fileId, versionId.n());

                path.k("/content");
                AddExtraHeaderIfValid("version", versionId.n());
                isContent = true;
            }
            else
            {
                TextBuffer value = new TextBuffer();
                FormatThumbnailType(thumbnailFormat, value);
                path.Format("/thumbnail.%s", new object[] { value.n() });
                FormatThumbnailSize(thumbnailSize, value);
                AddExtraHeader("min_height", value.n());
                AddExtraHeader("min_width", value.n());

                retryAfter.o();

                isContent = false;
            }

            TextBuffer url = new TextBuffer();
            BuildResourceUrl(path.n(), fileId, url);
            DownloadResource(url.n(), isContent, fileSize);

            if (downloadType == 1)
            {
                // Stored from the thumbnail response so the RetryAfter setting can report it.
                retryAfter.k(GetHeaderValue("Retry-After"));

                // a Retry-After header means the thumbnail has not been generated yet
                if (retryAfter.e() > 0) throw new MailProtocolException(700, "The thumbnail is not ready yet; retry the request later.");
            }
        }

        /// <summary>
        /// Loads the current user with GET /users/me, requesting accountFields and sending no
        /// Content-Type, then rebuilds account from the response.
        /// </summary>
        public void IsTrueLiteral()
        {
            omitContentType = true;

            AddExtraHeader("fields", accountFields.n());
            SendRequestText("https://api.box.com/2.0/users/me", 1, "");

            // Reset before parsing, because ParseAccount only sets members that the response
            // contains.
            account.Reset();
            this.ParseAccount(account);
        }

        /// <summary>
        /// Fetches one item (the root folder when the Id is empty), makes it the only entry in
        /// resources, and reports it through FireResourceList like a one-item listing.
        /// </summary>
        public void LoadResource(string resourceId)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, true);

            ItemMetadata item = new ItemMetadata();
            FetchResource((GetLength(resourceId) > 0) ? resourceId : "d:0", item);

            resources.Clear();
            resources.Add(item);

            FireResourceList(item.GetContainer(), item.GetEndpoint(), item.GetTarget(), item.GetPriority(), item.GetSource(), item.GetRegion(), item.GetLength(), item.GetNotes(), item.GetDestination(), item.GetBucket(), item.IsReadOnly(), item.GetVersion());
        }

        /// <summary>
        /// Reads metadata: with neither scope nor template, every instance attached to the item;
        /// with both, one instance. The results replace metadataItems and each key is reported
        /// through FireMetadataList; giving only one of the pair throws 202.
        /// </summary>
        public void GetMetadata(string resourceId, string scope, string template)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, false);
            if ((GetLength(scope) > 0 && GetLength(template) == 0) || (GetLength(scope) == 0 && GetLength(template) > 0)) throw new MailProtocolException(202, "Scope and Schema must be specified together or not at all when calling this method.");

            bool listAll = GetLength(scope) == 0;
            TextBuffer url = new TextBuffer();
            BuildResourceUrl("/metadata", resourceId, url);
            if (!listAll)
            {
                url.AppendFormat("/%s/%s", new object[] { scope, template });
            }
            SendRequestText(url.n(), 1, "");

            metadataItems.Clear();
            if (listAll)
            {
                ParseMetadataEntries();
            }
            else
            {
                this.ParseMetadataObject("/json");
            }
        }

        /// <summary>
        /// The word "trash" in any letter case lists the trash as list type 2, and BuildResourceUrl
        /// turns "d:trash" into folders/trash/items. Any other value must be a folder Id, or empty
        /// for the root.
        /// </summary>
        public void ListFolderItems(string folderId)
        {
            if (this.CompareIgnoreCase("trash", folderId) == 0)
            {
                ListResources(2, "d:trash");
            }
            else
            {
                ValidateResourceId("ResourceId", folderId, false, true, true);
                ListResources(0, (GetLength(folderId) > 0) ? folderId : "d:0");
            }
        }

        public void ListFileVersions(string fileId)
        {
            ValidateResourceId("FileId", fileId, true, false, false);

            ListResources(3, fileId);
        }

        /// <summary>
        /// PUTs a lock object onto the file; expires_at comes from expiresAt and
        /// is_download_prevented is the inverse of allowDownload.
        /// </summary>
        public void LockFile(string fileId, string expiresAt, bool allowDownload)
        {
            ValidateResourceId("FileId", fileId, true, false, false);

            TextBuffer url = new TextBuffer();
            BuildResourceUrl("", fileId, url);

            ConfigurePrimary();
            base.primaryWriter.WriteStartObject();
            base.primaryWriter.WritePropertyName("lock");
            base.primaryWriter.WriteStartObject();
            WriteString("type", "lock");
            WriteStringWithType("expires_at", expiresAt, 2);
            this.BuildRequest("is_download_prevented", !allowDownload);
            base.primaryWriter.WriteEndObject();
            base.primaryWriter.WriteEndObject();

            SendRequestText(url.n(), 5, base.primaryWriter.GetOutputData());
        }

        /// <summary>
        /// Moves or renames through UpdateResourceInfo with nameOnly, so only parent (the root when
        /// empty) and name are sent. The ItemMetadata is built locally without an etag, so no
        /// If-Match header goes out.
        /// </summary>
        public void MoveResource(string resourceId, string parentId, string newName)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, false);
            ValidateResourceId("ParentId", parentId, false, true, true);

            ItemMetadata item = new ItemMetadata();
            item.SetContainer(resourceId);
            item.SetPriority(this.IsFileId(resourceId) ? 0 : 1);
            item.SetGroup((GetLength(parentId) > 0) ? parentId : "d:0");
            item.SetEndpoint(newName);

            UpdateResourceInfo(item, true);
        }

        /// <summary>
        /// GETs the session URL and parses it again, refreshing resumeUrl, the expiry, FragmentSize
        /// and StartByte from the server's count of processed parts.
        /// </summary>
        public void RefreshUploadSession()
        {
            this.CheckValuePresent(resumeUrl.n(), "ResumeURL must be set before calling this method.");

            rawUrl = true;
            SendRequestText(resumeUrl.n(), 1, "");

            ParseUploadSession();
        }

        /// <summary>
        /// POSTs a file_version object to {file}/versions/current so the given version becomes the
        /// current one; fileVersionId is inserted into the JSON text as given.
        /// </summary>
        public void PromoteFileVersion(string fileId, string fileVersionId)
        {
            ValidateResourceId("FileId", fileId, true, false, false);
            this.CheckValuePresent(fileVersionId, "VersionId must be specified when calling this method.");

            TextBuffer url = new TextBuffer();
            TextBuffer body = new TextBuffer();
            BuildResourceUrl("/versions/current", fileId, url);
            body.Format("{\"type\":\"file_version\",\"id\":\"%s\"}", new object[] { fileVersionId });
            SendRequestText(url.n(), 2, body.n());
        }

        /// <summary>
        /// Sends name and, when given, parent.id to the item's URL with method 2 (POST in
        /// SendCustomRequest's mapping).
        /// </summary>
        public void MoveItem(string resourceId, string parentId, string newName)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, false);
            ValidateResourceId("ParentId", parentId, false, true, true);

            TextBuffer url = new TextBuffer();
            BuildResourceUrl("", resourceId, url);

            ConfigurePrimary();
            base.primaryWriter.WriteStartObject();
            WriteStringWithType("name", newName, 2);
            if (GetLength(parentId) > 0)
            {
                base.primaryWriter.WritePropertyName("parent");
                base.primaryWriter.WriteStartObject();
                WriteString("id", this.StripIdPrefix(parentId));
                base.primaryWriter.WriteEndObject();
            }
            base.primaryWriter.WriteEndObject();

            // With neither a name nor a parent the body is "{}"; the writer is prepared again with
            // ConfigurePrimary and the request goes without a Content-Type.
            if (CompareOrdinal("{}", base.primaryWriter.GetOutputData()) == 0)
            {
                ConfigurePrimary();
                omitContentType = true;
            }

            SendRequestText(url.n(), 2, base.primaryWriter.GetOutputData());
        }

        /// <summary>
        /// PUTs shared_link as null on the item, the root folder when the Id is empty.
        /// </summary>
        public void RemoveSharedLink(string resourceId)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, true);

            UpdateSharedLink((GetLength(resourceId) > 0) ? resourceId : "d:0", true);
        }

        /// <summary>
        /// The query text goes out as the query parameter; paging continues from searchMarker.
        /// </summary>
        public void SearchItems(string query)
        {
            ListResources(1, query);
        }

        /// <summary>
        /// Sends any request under the API base path. The method text must parse to GET, HEAD,
        /// POST, PUT or DELETE and the path must not be empty; a missing leading '/' is added, so
        /// "folders/0" and "/folders/0" reach the same URL. The response is processed into
        /// contentBuffer and may also be passed to OnResponseReceived.
        /// </summary>
        public void SendCustomRequest(string httpMethod, string requestPath, string body)
        {
            int method = ParseHttpMethod(httpMethod, 1); // Pass the method string through for parsing
            switch (method)
            {
                case 1:     // GET
                case 3:     // HEAD
                case 2:     // POST
                case 5:     // PUT
                case 6:     // DELETE
                    break;
                default:
                    throw new MailProtocolException(202, "HttpMethod must be GET, HEAD, POST, PUT, or DELETE.");
            }

            if (GetLength(requestPath) == 0) throw new MailProtocolException(202, "RequestPath must not be empty.");

            TextBuffer url = new TextBuffer();
            url.k("https://api.box.com/2.0");
            if (requestPath[0] != '/') // add a leading forward slash if the caller didn't specify one
            {
                url.J('/');
            }
            url.x(requestPath);

            // A request without a body is sent without a Content-Type.
            if (GetLength(body) == 0) omitContentType = true;

            BeginTransferCore(false, -1, false);

            this.SendRequestBytes(url.n(), method, body, false);
            ProcessRequestData(contentBuffer, false);

            // Only when base.GetResponseState() is true is the response text also handed to
            // OnResponseReceived.
            if (base.GetResponseState())
            {
                TextBuffer response = new TextBuffer();
                GetResponseText(response);
                this.OnResponseReceived(response);
            }
        }

        /// <summary>
        /// PUTs {"lock":null} to remove the file's lock.
        /// </summary>
        public void UnlockFile(string fileId)
        {
            ValidateResourceId("FileId", fileId, true, false, false);

            TextBuffer url = new TextBuffer();
            BuildResourceUrl("", fileId, url);
            SendRequestText(url.n(), 5, "{\"lock\":null}");
        }

        /// <summary>
        /// Sends metadataItems as a JSON Patch with PUT; SendMetadata decides which entries go and
        /// in what order.
        /// </summary>
        public void UpdateMetadata(string resourceId, string scope, string template)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, false);
            SendMetadata(resourceId, (GetLength(scope) > 0) ? scope : "global", (GetLength(template) > 0) ? template : "properties", true);
        }

        /// <summary>
        /// Writes a cached item's name, description, tags and, for folders, sync state back to the
        /// server. The item must be in resources, so a listing or LoadResource has to come first,
        /// otherwise 604. For a file, the PUT response is parsed and any pending content is
        /// uploaded as a new version.
        /// </summary>
        public void UpdateItem(string resourceId)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, true);

            ItemMetadata item = this.FindResource((GetLength(resourceId) > 0) ? resourceId : "d:0");
            if (item == null)
            {
                TextBuffer message = new TextBuffer();
                message.k("Could not find an item in the Resource");
                message.x("s collection property");
                message.x(" with the specified resource Id.");
                throw new MailProtocolException(604, message.n());
            }

            UpdateResourceInfo(item, false);

            // Folders stop here; only files go on to the content upload.
            if (item.GetPriority() != 0) return;

            // The PUT response carries the item's new etag, which UploadResource sends as
            // If-Match.
            ItemMetadata updated = new ItemMetadata();
            ParseResource("/json", updated);
            UploadResource(updated, true);
        }

        /// <summary>
        /// Uploads the current upload source as a new file named fileName in parentId (the root
        /// when empty) and returns its Id with an "f:" prefix; UploadResource chooses between a
        /// single multipart POST and an upload session.
        /// </summary>
        public string UploadFile(string fileName, string parentId)
        {
            this.CheckValuePresent(fileName, "FileName must be specified when calling this method.");
            ValidateResourceId("ParentId", parentId, false, true, true);

            ItemMetadata item = new ItemMetadata();
            item.SetEndpoint(fileName);
            item.SetGroup((GetLength(parentId) > 0) ? parentId : "d:0");

            UploadResource(item, false);

            return this.ParseCreatedId(true);
        }

        /// <summary>
        /// Helper functions
        /// </summary>

        private void WritePatchOperation(ListFilter item, bool plainValues)
        {
            // Writes one JSON Patch operation for a ListFilter: op from FormatOperation, path "/"
            // plus the escaped key, then value for add, replace and test or from for copy and
            // move; remove (5) carries only op and path. Key "a/b" with operation 2 becomes
            // {"op":"replace","path":"/a~1b","value":...}.
            TextBuffer value = new TextBuffer();

            base.primaryWriter.WriteStartObject();
            this.FormatOperation(item.GetMaxItems(), value);
            WriteString("op", value.n());
            value.k("/");
            value.x(this.EscapeJsonPointer(item.GetPrefix()));
            WriteString("path", value.n());
            switch (item.GetMaxItems())
            {
                case 1:     // add
                case 2:     // replace
                case 6:     // test
                    base.primaryWriter.WritePropertyName("value");
                    WriteMetadataValue(item, plainValues);
                    break;
                case 3:     // copy
                case 4:     // move
                    value.k("/");
                    value.x(this.EscapeJsonPointer(item.GetExtension()));
                    WriteString("from", value.n());
                    break;
            }
            base.primaryWriter.WriteEndObject();
        }

        private void WriteMetadataValue(ListFilter item, bool plainValues)
        {
            // GetSkip holds the value kind set by ParseMetadataValue: 2 for lists, 1 for the other
            // typed kind; plainValues is set for the global/properties template.
            if (!plainValues && item.GetSkip() == 2)
            {
                // a list value is written as a JSON array unless plain values are required
                StringList2 values = new StringList2();
                SplitValues(item.GetContentType(), ",", values);
                this.WriteArray("", values, 2);
            }
            else
            {
                // Kind 1 is written with value type 3 and everything else with type 2; with
                // plainValues every value, lists included, is written as type 2 text.
                int valueType = !plainValues && item.GetSkip() == 1 ? 3 : 2;
                base.primaryWriter.WriteValue(item.GetContentType(), valueType);
            }
        }

        /// <summary>
        /// Maps a prefixed Id to its collection URL: ("/metadata", "f:42") gives files/42/metadata
        /// under the API base. An Id without "f:" or "d:" throws 604.
        /// </summary>
        private void BuildResourceUrl(string suffix, string resourceId, TextBuffer url)
        {
            if (this.IsFileId(resourceId))
            {
                url.k("https://api.box.com/2.0/files");
            }
            else if (this.IsFolderId(resourceId))
            {
                url.k("https://api.box.com/2.0/folders");
            }
            else throw new MailProtocolException(604, "Invalid resource Id; missing resource type prefix (\"f:\" or \"d:\").");

            url.J('/');
            url.x(this.StripIdPrefix(resourceId));
            url.x(suffix);
        }

        /// <summary>
        /// Offset paging: next = offset + limit, stored only when it is above 0 and below
        /// total_count. With offset 0, limit 100 and total 250 the marker becomes 100; at offset
        /// 200 the sum is 300, which is not below 250, so nothing is stored.
        /// </summary>
        private void UpdateOffsetMarker(TextBuffer marker)
        {
            // Computes the offset of the next page from the response
            marker.o();
            // The first ReadInt relies on the offset check being the last one evaluated; limit and
            // total_count are then read after their own SetAuthorizationValue calls.
            if (this.PathExists("/json/total_count") && this.PathExists("/json/limit") && base.HasPath("/json/offset"))
            {
                int next = ReadInt();
                this.SetAuthorizationValue("/json/limit");
                next += ReadInt();
                this.SetAuthorizationValue("/json/total_count");
                if (next > 0 && next < ReadInt()) marker.AppendInt(next);
            }
        }

        /// <summary>
        /// Accepts an empty value only with allowEmpty, an "f:" Id only with allowFile and a "d:"
        /// Id only with allowFolder; the prefix alone, such as "d:", fails because IsFolderId needs
        /// more than two characters. Rejections throw 604 naming the parameter.
        /// </summary>
        private void ValidateResourceId(string paramName, string value, bool allowFile, bool allowFolder, bool allowEmpty)
        {
            if ((allowEmpty && GetLength(value) == 0) || (allowFile && this.IsFileId(value)) || (allowFolder && this.IsFolderId(value))) return;

            TextBuffer message = new TextBuffer();
            message.Format("Invalid value \"%s\" provided for the '%s' parameter.", new object[] { value, paramName });
            throw new MailProtocolException(604, message.n());
        }

        /// <summary>
        /// Builds either a create (POST of one object of key/value pairs) or a patch (PUT of an
        /// array of JSON Patch operations) from metadataItems and sends it to
        /// {item}/metadata/{scope}/{template}. The global/properties template gets plain values.
        /// Sent entries have their operation code set to 0 only after the request returns, so a
        /// failed send leaves them to be sent again.
        /// </summary>
        private void SendMetadata(string resourceId, string scope, string template, bool patch)
        {
            TextBuffer url = new TextBuffer();
            bool isGlobalProperties = (CompareOrdinal("global", scope) == 0 && CompareOrdinal("properties", template) == 0);

            BuildResourceUrl("/metadata", resourceId, url);
            url.AppendFormat("/%s/%s", new object[] { scope, template });

            ConfigurePrimary();

            IntList2 sentItems = new IntList2();
            if (patch)
            {
                base.primaryWriter.WriteStartArray();
            }
            else
            {
                base.primaryWriter.WriteStartObject();
            }

            // With MetadataUpdateOrder "2,0" a patch sends entry 2 and then entry 0 and no others;
            // indices out of range or not matching this item are skipped by GetMetadataItem.
            if (patch && metadataUpdateOrder.e() > 0)
            {
                StringList2 order = new StringList2();
                SplitValues(metadataUpdateOrder.n(), ",", order);

                ListFilter item = null;
                for (int i = 0; i < order.GetCount(); i++)
                {
                    int index = order.GetInt(i);

                    item = GetMetadataItem(index, resourceId, scope, template, true);
                    if (item != null)
                    {
                        this.WritePatchOperation(item, isGlobalProperties);
                        sentItems.Add(index);
                    }
                }
            }
            else
            {
                ListFilter item = null;
                for (int i = 0; i < metadataItems.Count; i++)
                {
                    // Without an order, entries go in list order; for a create only operation-1
                    // entries pass GetMetadataItem.
                    item = GetMetadataItem(i, resourceId, scope, template, patch);
                    if (item != null)
                    {
                        if (patch)
                        {
                            this.WritePatchOperation(item, isGlobalProperties);
                        }
                        else
                        {
                            base.primaryWriter.WritePropertyName(item.GetPrefix());
                            WriteMetadataValue(item, isGlobalProperties);
                        }
                        sentItems.Add(i);
                    }
                }
            }

            if (patch)
            {
                base.primaryWriter.WriteEndArray();
            }
            else
            {
                base.primaryWriter.WriteEndObject();
            }

            if (CompareOrdinal("[]", base.primaryWriter.GetOutputData()) == 0) throw new MailProtocolException(701, "No valid metadata item modification operations to send.");

            TextBuffer savedContentType = new TextBuffer();
            savedContentType.k(GetContentType());

            try
            {
                // The json-patch type applies to this request only; finally puts the saved type
                // back even when sending throws.
                if (patch)
                {
                    SetContentType("application/json-patch+json");
                }
                SendRequestText(url.n(), patch ? 5 : 2, base.primaryWriter.GetOutputData());

                // Setting operation 0 on sent entries keeps a later UpdateMetadata from repeating
                // them, because GetMetadataItem passes no code-0 entry.
                for (int i = 0; i < sentItems.GetCount(); i++)
                {
                    ((ListFilter)metadataItems[sentItems.GetAt(i)]).SetMaxItems(0);
                }
            }
            finally
            {
                SetContentType(savedContentType.n());
            }
        }

        /// <summary>
        /// GETs url after ResumeDownloadIfNeeded; a positive StartByte adds a Range header for the
        /// rest of the data, so StartByte 1024 sends "Range: bytes=1024-". Headers are restored and
        /// RestartTransfer runs in finally, and ProcessRequestData handles the received data only
        /// when the request did not throw.
        /// </summary>
        private void DownloadResource(string url, bool isContent, long fileSize)
        {
            TextBuffer headers = new TextBuffer();
            TextBuffer savedHeaders = new TextBuffer();

            try
            {
                savedHeaders.k(GetOtherHeaders());
                ResumeDownloadIfNeeded(isContent);

                if (StartByte > 0)
                {
                    headers.k(GetOtherHeaders());

                    // The Range line goes after the caller's other headers, with a CRLF added
                    // first when they don't end in one.
                    if (headers.e() > 0 && !headers.EndsWith("\r\n"))
                    {
                        headers.x("\r\n");
                    }

                    headers.x("Range: bytes=");
                    headers.AppendLong(StartByte);
                    headers.x("-\r\n");

                    SetOtherHeaders(headers.n());
                }

                // The GET carries no body, so no Content-Type is sent.
                omitContentType = true;

                this.StartTransfer(isContent, fileSize);
                this.SendRequestBytes(url, 1, "", false);
            }
            finally
            {
                SetOtherHeaders(savedHeaders.n());
                this.RestartTransfer();
            }

            ProcessRequestData(contentBuffer, isContent);
        }

        /// <summary>
        /// Linear search of resources for an item whose prefixed Id compares equal through
        /// CompareOrdinal; an empty Id or no match returns null.
        /// </summary>
        private ItemMetadata FindResource(string resourceId)
        {
            if (GetLength(resourceId) == 0) return null;
            for (int i = 0; i < resources.Count; i++)
            {
                ItemMetadata item = (ItemMetadata)resources[i];
                if (CompareOrdinal(resourceId, item.GetContainer()) == 0)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the cached details when the item is in resources and fetches them otherwise, so
        /// DeleteResource needs no extra request for listed items.
        /// </summary>
        private void GetResourceInfo(string resourceId, ItemMetadata info)
        {
            ItemMetadata known = this.FindResource(resourceId);

            if (known != null)
            {
                info.CopyFrom(known);
            }
            else
            {
                FetchResource(resourceId, info);
            }
        }

        /// <summary>
        /// "admin" gives 2, "coadmin" 1, any other value 0.
        /// </summary>
        private int ParseRole(string value)
        {
            if (CompareOrdinal(value, "admin") == 0)
            {
                return 2;
            }
            else if (CompareOrdinal(value, "coadmin") == 0)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// "cannot_delete_edit_upload" gives 3, "cannot_delete_edit" 2, "inactive" 1, and "active"
        /// or any unknown value 0.
        /// </summary>
        private int ParseStatus(string value)
        {
            if (CompareOrdinal(value, "cannot_delete_edit_upload") == 0)
            {
                return 3;
            }
            else if (CompareOrdinal(value, "cannot_delete_edit") == 0)
            {
                return 2;
            }
            else if (CompareOrdinal(value, "inactive") == 0)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Inverse of FormatLinkAccess: "collaborators" gives 2, "company" 1, "open" or anything
        /// else 0.
        /// </summary>
        private int ParseLinkAccess(string value)
        {
            if (CompareOrdinal(value, "collaborators") == 0)
            {
                return 2;
            }
            else if (CompareOrdinal(value, "company") == 0)
            {
                return 1;
            }

            return 0;
        }

        private void FormatLinkAccess(int access, TextBuffer result)
        {
            switch (access)
            {
                case 1:
                    result.k("company");
                    break;
                case 2:
                    result.k("collaborators");
                    break;
                default:
                    result.k("open");
                    break;
            }
        }

        /// <summary>
        /// An entry qualifies when it matches the item, scope and template and its operation code
        /// is 1, or, for patches, any positive code. So a create sends only add entries: code 2
        /// returns null there but is sent in a patch. Out-of-range indices return null.
        /// </summary>
        private ListFilter GetMetadataItem(int index, string resourceId, string scope, string template, bool patch)
        {
            if (index < 0 || !(index < metadataItems.Count)) return null;

            ListFilter item = (ListFilter)metadataItems[index];
            return !((!patch || item.GetMaxItems() <= 0) && item.GetMaxItems() != 1 || !item.Matches(resourceId, scope, template)) ? item : null;
        }

        /// <summary>
        /// JSON Patch operation names for codes 1..6; other codes take the default branch.
        /// </summary>
        private void FormatOperation(int operation, TextBuffer result)
        {
            switch (operation)
            {
                case 1:
                    result.k("add");
                    break;
                case 2:
                    result.k("replace");
                    break;
                case 3:
                    result.k("copy");
                    break;
                case 4:
                    result.k("move");
                    break;
                case 5:
                    result.k("remove");
                    break;
                case 6:
                    result.k("test");
                    break;
                default:
                    result.o();
                    break;
            }
        }

        /// <summary>
        /// GETs one item, requesting resourceFields unless the caller already added a fields
        /// parameter, and parses the response into item. When OnResponseError reports the item as
        /// trashed (702), the same request is repeated under /trash; any other error propagates.
        /// </summary>
        protected internal void FetchResource(string resourceId, ItemMetadata item)
        {
            TextBuffer url = new TextBuffer();

            BuildResourceUrl("", resourceId, url);

            if (!this.ContainsHeader(ExtraHeaders, "fields"))
            {
                AddExtraHeader("fields", resourceFields.n());
            }

            try
            {
                try
                {
                    // Set before the first send, so a failure there leaves the request state in
                    // place for the /trash retry.
                    fetchingResource = true;
                    SendRequestText(url.n(), 1, "");
                }
                catch (MailProtocolException ex)
                {
                    if (ex.GetErrorCode() == 702)
                    {
                        url.x("/trash");
                        SendRequestText(url.n(), 1, "");
                    }
                    else throw;
                }
            }
            finally
            {
                // Cleared before CompleteTransfer, which would otherwise skip its reset.
                fetchingResource = false;
                CompleteTransfer();
            }

            ParseResource("/json", item);
        }

        /// <summary>
        /// "partially_synced" gives 3, "not_synced" 2, "synced" 1, anything else 0.
        /// </summary>
        private int ParseSyncState(string value)
        {
            if (CompareOrdinal(value, "partially_synced") == 0)
            {
                return 3;
            }
            else if (CompareOrdinal(value, "not_synced") == 0)
            {
                return 2;
            }
            else if (CompareOrdinal(value, "synced") == 0)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Only codes 1 and 2 have names here; 0 and 3 (partially_synced) take the default branch.
        /// </summary>
        private void FormatSyncState(int state, TextBuffer result)
        {
            switch (state)
            {
                case 1:
                    result.k("synced");
                    break;
                case 2:
                    result.k("not_synced");
                    break;
                default:
                    result.o();
                    break;
            }
        }

        private void FormatThumbnailType(int format, TextBuffer result)
        {
            if (format == 1) result.k("png");
            else result.k("jpg");
        }

        /// <summary>
        /// 0 or any unlisted value gives 32, and 6 gives 320.
        /// </summary>
        private void FormatThumbnailSize(int size, TextBuffer result)
        {
            switch (size)
            {
                case 1:
                    result.k("64");
                    break;
                case 2:
                    result.k("94");
                    break;
                case 3:
                    result.k("128");
                    break;
                case 4:
                    result.k("160");
                    break;
                case 5:
                    result.k("256");
                    break;
                case 6:
                    result.k("320");
                    break;
                default:
                    result.k("32");
                    break;
            }
        }

        /// <summary>
        /// SHA-1 through ComputeFileHash over data, fileName or contentBuffer; encode is true for
        /// the Digest headers of session uploads and false for the multipart hash header.
        /// </summary>
        private void ComputeSha1(ByteBuffer4 data, string fileName, bool option, bool encode, TextBuffer result)
        {
            ComputeFileHash("sha1", fileName, data, contentBuffer, option, encode, result);
        }

        /// <summary>
        /// True for "d:" followed by at least one character; "d:" alone is false. IsFileId below
        /// follows the same rule for "f:".
        /// </summary>
        private bool IsFolderId(string id)
        {
            return GetLength(id) > 2 && this.ComparePrefix("d:", id, 2) == 0;
        }

        private bool IsFileId(string id)
        {
            return GetLength(id) > 2 && this.ComparePrefix("f:", id, 2) == 0;
        }

        /// <summary>
        /// JSON Pointer escaping: "~" is replaced before "/", otherwise the "~1" written for a
        /// slash would be escaped again. "a~/b" becomes "a~0~1b". The result is built in the shared
        /// ScratchBuffer.
        /// </summary>
        private string EscapeJsonPointer(string value)
        {
            ScratchBuffer.k(value);
            ScratchBuffer.Replace("~", "~0");
            ScratchBuffer.Replace("/", "~1");
            return ScratchBuffer.n();
        }

        /// <summary>
        /// Sends one page of a listing and stores its items in resources. Folder listings (0) page
        /// with usemarker and next_marker; search (1), trash (2) and versions (3) use offsets from
        /// UpdateOffsetMarker. Each type stores its continuation marker, which the next call of the
        /// same type sends. resources is replaced unless AccumulatePages is on and this call
        /// continues the previous listing of the same type.
        /// </summary>
        private void ListResources(int listType, string id)
        {
            // Common subroutine for retrieving a flat list of resources
            TextBuffer url = new TextBuffer();
            bool continuing = false;

            switch (listType)
            {
                case 0:     // folder listing
                case 2:
                    BuildResourceUrl("/items", id, url);

                    if (maxResults > 0)
                    {
                        AddExtraHeaderInt("limit", maxResults);
                    }
                    if (listType == 0 /* folder list */)
                    {
                        AddExtraHeader("usemarker", "true");
                    }

                    // listMarker serves both folders and trash, so it is used only when the
                    // previous listing was of the same type; folders send it as marker, trash as
                    // offset.
                    continuing = (lastListType == listType && listMarker.e() > 0);
                    if (continuing)
                    {
                        AddExtraHeader((listType == 0) ? "marker" : "offset", listMarker.n());
                    }
                    break;
                case 1:     // search
                    url.k("https://api.box.com/2.0/search");

                    AddExtraHeader("query", id);
                    if (maxSearchResults > 0)
                    {
                        AddExtraHeaderInt("limit", maxSearchResults);
                    }

                    // Search and version markers have their own buffers, so they continue without
                    // checking lastListType.
                    continuing = searchMarker.e() > 0;
                    if (continuing)
                    {
                        AddExtraHeader("offset", searchMarker.n());
                    }

                    // Folder Ids in an ancestor_folder_ids parameter lose their "d:" prefixes, so
                    // "d:1,d:2" becomes "1,2". The stored parameter is changed in place and stays
                    // stripped.
                    int index = this.IndexOfHeader(queryParams, "ancestor_folder_ids");
                    if (index > -1)
                    {
                        TextPair param = (TextPair)queryParams[index];
                        TextBuffer value = new TextBuffer();
                        value.k(param.GetValue());
                        value.Replace("d:", "");
                        param.SetValue(value.n());
                    }
                    break;
                case 3:     // resource versions
                    BuildResourceUrl("/versions", id, url);

                    if (maxResults > 0)
                    {
                        AddExtraHeaderInt("limit", maxResults);
                    }

                    continuing = versionsMarker.e() > 0;
                    if (continuing)
                    {
                        AddExtraHeader("offset", versionsMarker.n());
                    }
                    break;
            }

            // Version listings use the service's default fields; the other types request
            // resourceFields.
            if (listType != 3)
            {
                AddExtraHeader("fields", resourceFields.n());
            }

            // Listing GETs carry no body, so no Content-Type is sent.
            omitContentType = true;

            SendRequestText(url.n(), 1, "");

            // Earlier pages are kept only when AccumulatePages is on, this call continues, and the
            // previous listing was of the same type; a listing that does not continue always
            // starts over.
            if (!(AccumulatePages && lastListType == listType) || !continuing)
            {
                resources.Clear();
            }
            // For versions the file Id is passed so each version entry keeps its file's Id.
            this.ParseResourceEntries((listType == 3) ? id : "");

            switch (listType)
            {
                case 0:     // folder
                    // A missing or null next_marker stores "".
                    SetListMarker((base.HasPath("/json/next_marker") && !IsNullLiteral()) ? base.GetText() : "");
                    break;
                case 1:     // search
                    this.UpdateOffsetMarker(searchMarker);
                    break;
                case 2:     // trash
                    this.UpdateOffsetMarker(listMarker);
                    break;
                case 3:     // versions
                    this.UpdateOffsetMarker(versionsMarker);
                    break;
            }

            // Recorded last, after the send and parse succeed, so a failed call leaves the
            // previous type in place.
            lastListType = listType;
        }

        private string StripIdPrefix(string id)
        {
            // Strip the leading resource type flag (the first character and colon) if it's
            // present in the file or folder Id; the service doesn't recognize it as part of an Id.

            ScratchBuffer.k(id);
            // Any single character followed by ':' is removed: "f:12" gives "12", while "12"
            // passes through unchanged.
            if (ScratchBuffer.CharAt(1) == ':') ScratchBuffer.SliceFrom(2);

            return ScratchBuffer.n();
        }

        /// <summary>
        /// Copies /users/me members into RequestState's general-purpose fields: address to Name,
        /// created_at to Id, login to Key, enterprise id to Location, id to Owner, max_upload_size
        /// to Size, modified_at to Tag, name to Label, phone to Kind, role and status as codes
        /// through ParseRole and ParseStatus, my_tags joined with commas to Note, and space_amount
        /// and space_used to Position and Timestamp. Members absent from the response are left
        /// untouched.
        /// </summary>
        private void ParseAccount(RequestState info)
        {
            if (base.HasPath("/json/address"))
            {
                info.SetName(base.GetText());
            }
            if (base.HasPath("/json/created_at"))
            {
                info.SetId(base.GetText());
            }
            if (base.HasPath("/json/login"))
            {
                info.SetKey(base.GetText());
            }
            if (base.HasPath("/json/enterprise/id"))
            {
                info.SetLocation(base.GetText());
            }
            if (base.HasPath("/json/id"))
            {
                info.SetOwner(base.GetText());
            }
            if (base.HasPath("/json/max_upload_size"))
            {
                info.SetSize(base.ReadLong());
            }
            if (base.HasPath("/json/modified_at"))
            {
                info.SetTag(base.GetText());
            }
            if (base.HasPath("/json/name"))
            {
                info.SetLabel(base.GetText());
            }
            if (base.HasPath("/json/phone"))
            {
                info.SetKind(base.GetText());
            }
            if (base.HasPath("/json/role"))
            {
                info.SetCount(this.ParseRole(base.GetText()));
            }
            if (base.HasPath("/json/status"))
            {
                info.SetLevel(this.ParseStatus(base.GetText()));
            }
            if (base.HasPath("/json/my_tags"))
            {
                StringList2 tags = new StringList2();

                this.CopyChildrenTo(tags);
                this.JoinValues(tags, ",", ScratchBuffer);
                info.SetNote(ScratchBuffer.n());
            }
            if (base.HasPath("/json/space_amount"))
            {
                info.SetPosition(base.ReadLong());
            }
            if (base.HasPath("/json/space_used"))
            {
                info.SetTimestamp(base.ReadLong());
            }
        }

        /// <summary>
        /// Parses each element of the entries array; element paths are 1-based, so two entries are
        /// read at [1] and [2], and the count comes from base.GetTotalBytes() after the entries
        /// path is set.
        /// </summary>
        private void ParseMetadataEntries()
        {
            TextBuffer path = new TextBuffer();

            this.SetAuthorizationValue("/json/entries");
            for (int count = base.GetTotalBytes(), i = 1; i <= count; i++)
            {
                path.Format("/json/entries/[%d]", new object[] { i });
                this.ParseMetadataObject(path.n());
            }
        }

        /// <summary>
        /// Turns one metadata instance into ListFilter entries: $parent, $scope and $template
        /// become each entry's item Id, scope and template, and every key not starting with '$'
        /// becomes one entry holding that key and its value. Each entry is added to metadataItems
        /// and reported through FireMetadataList.
        /// </summary>
        private void ParseMetadataObject(string path)
        {
            TextBuffer parent = new TextBuffer();
            TextBuffer scope = new TextBuffer();
            TextBuffer template = new TextBuffer();

            this.AppendPath(path, "/$parent");
            parent.k(base.GetText());
            // Parents arrive as "file_123" or "folder_0" and become the "f:123" and "d:0" forms
            // callers pass, so later matching compares like with like.
            parent.Replace("file_", "f:");
            parent.Replace("folder_", "d:");

            this.AppendPath(path, "/$scope");
            scope.k(base.GetText());

            this.AppendPath(path, "/$template");
            template.k(base.GetText());

            this.SetAuthorizationValue(path);
            for (JsonItem node = base.secondaryWriter.GetCurrentNode().S(); node != null; node = node.c())
            {
                if (this.ComparePrefix("$", node.a(), 1) != 0)
                {
                    ListFilter item = new ListFilter();

                    item.SetSuffix(parent.n());
                    item.SetPathFilter(scope.n());
                    item.SetNameFilter(template.n());
                    item.SetPrefix(node.a());

                    ParseMetadataValue(node, item);

                    metadataItems.Add(item);

                    FireMetadataList(item.GetPrefix(), item.GetContentType(), item.GetSkip(), item.GetPathFilter(), item.GetNameFilter(), item.GetSuffix());
                }
            }
        }

        /// <summary>
        /// Stores the value and its kind on the entry according to the node's type code. Codes 2
        /// and 4 reach the final SetContentType with no kind set; 3 sets kind 1 first; 1 sets kind
        /// 2 and stores a comma-joined list that leaves out zero-length values; 5 stores nothing;
        /// any other code throws 600.
        /// </summary>
        private void ParseMetadataValue(JsonItem node, ListFilter item)
        {
            switch (node.n())
            {
                case 2:
                case 4:
                    break;
                case 5:
                    return;
                case 3:
                    item.SetSkip(1);
                    break;
                case 1:
                    // convert the JSON list to a comma delimited string
                    item.SetSkip(2);
                    TextBuffer list = new TextBuffer();
                    for (JsonItem child = node.S(); child != null; child = child.c())
                    {
                        if (GetLength(child.W()) > 0)
                        {
                            if (list.e() > 0)
                            {
                                list.J(',');
                            }
                            list.x(child.W());
                        }
                    }
                    item.SetContentType(list.n());
                    return;
                default:
                    throw new MailProtocolException(600, "Could not parse metadata item type.");
            }

            item.SetContentType(node.W());
        }

        /// <summary>
        /// Adds an ItemMetadata for each element of entries except web_link ones and reports each
        /// through FireResourceList. The Id is preset to parentFileId; version entries keep it,
        /// because ParseResource stores a version's own id with SetNotes, so every version stays
        /// tied to its file.
        /// </summary>
        private void ParseResourceEntries(string parentFileId)
        {
            TextBuffer path = new TextBuffer();

            this.SetAuthorizationValue("/json/entries");
            int count = base.GetTotalBytes();

            for (int i = 1; i <= count; i++)
            {
                path.Format("/json/entries/[%d]", new object[] { i });
                this.AppendPath(path.n(), "/type");
                if (CompareOrdinal("web_link", base.GetText()) == 0)
                {
                    // ignore bookmark resources
                    continue;
                }

                ItemMetadata item = new ItemMetadata();
                item.SetContainer(parentFileId);
                ParseResource(path.n(), item);

                resources.Add(item);
                FireResourceList(item.GetContainer(), item.GetEndpoint(), item.GetTarget(), item.GetPriority(), item.GetSource(), item.GetRegion(), item.GetLength(), item.GetNotes(), item.GetDestination(), item.GetBucket(), item.IsReadOnly(), item.GetVersion());
            }
        }

        /// <summary>
        /// Fills item from the object at path. A type of "file_version" or any type starting with
        /// "file" makes a file (0), "folder" a folder (1), and anything else throws 600. Item Ids
        /// get their "f:" or "d:" prefix back and parent ids "d:"; several timestamps are skipped
        /// when null, and shared-link members are read only when shared_link itself is not null.
        /// </summary>
        private void ParseResource(string path, ItemMetadata item)
        {
            TextBuffer value = new TextBuffer();

            this.AppendPath(path, "/type");
            value.k(base.GetText());

            bool isVersion = value.IsEqual("file_version");
            if (isVersion || value.StartsWith("file"))
            {
                item.SetPriority(0);
            }
            else if (value.IsEqual("folder"))
            {
                item.SetPriority(1);
            }
            else throw new MailProtocolException(600, "Couldn't parse resource; unsupported type.");

            if (HasPathWithSuffix(path, "/content_created_at") && !IsNullLiteral())
            {
                item.SetPath(base.GetText());
            }
            if (HasPathWithSuffix(path, "/content_modified_at") && !IsNullLiteral())
            {
                item.SetParentPath(base.GetText());
            }
            if (HasPathWithSuffix(path, "/created_by/login"))
            {
                item.SetPrefix(base.GetText());
            }
            if (HasPathWithSuffix(path, "/created_at") && !IsNullLiteral())
            {
                item.SetSource(base.GetText());
            }
            if (HasPathWithSuffix(path, "/description"))
            {
                item.SetTarget(base.GetText());
            }
            if (HasPathWithSuffix(path, "/etag") && !IsNullLiteral())
            {
                item.SetDestination(base.GetText());
            }
            if (HasPathWithSuffix(path, "/expires_at") && !IsNullLiteral())
            {
                item.SetAlias(base.GetText());
            }
            if (HasPathWithSuffix(path, "/sha1"))
            {
                item.SetBucket(base.GetText());
            }
            if (HasPathWithSuffix(path, "/id"))
            {
                if (isVersion)
                {
                    item.SetNotes(base.GetText());
                }
                else
                {
                    // A file id "123" becomes "f:123"; a version's id went to Notes above, so the
                    // preset file Id stays.
                    item.SetContainer(AddIdPrefix(base.GetText(), item.GetPriority() == 0));
                }
            }
            if (HasPathWithSuffix(path, "/modified_by/login"))
            {
                item.SetFolder(base.GetText());
            }
            if (HasPathWithSuffix(path, "/modified_at"))
            {
                item.SetRegion(base.GetText());
            }
            if (HasPathWithSuffix(path, "/name"))
            {
                item.SetEndpoint(base.GetText());
            }
            if (HasPathWithSuffix(path, "/owned_by/login"))
            {
                item.SetOwnerName(base.GetText());
            }
            if (HasPathWithSuffix(path, "/parent/id"))
            {
                item.SetGroup(AddIdPrefix(base.GetText(), false));
            }
            if (HasPathWithSuffix(path, "/purged_at") && !IsNullLiteral())
            {
                item.SetMode(base.GetText());
            }
            if (HasPathWithSuffix(path, "/shared_link") && !IsNullLiteral())
            {
                if (HasPathWithSuffix(path, "/shared_link/url"))
                {
                    item.SetVersion(base.GetText());
                }
                if (HasPathWithSuffix(path, "/shared_link/effective_access"))
                {
                    item.SetDepth(this.ParseLinkAccess(base.GetText()));
                }
                if (HasPathWithSuffix(path, "/shared_link/permissions/can_download"))
                {
                    item.SetRecursive(base.IsTrueLiteral());
                }
                if (HasPathWithSuffix(path, "/shared_link/download_url") && !IsNullLiteral())
                {
                    item.SetChecksum(base.GetText());
                }
                if (HasPathWithSuffix(path, "/shared_link/unshared_at") && !IsNullLiteral())
                {
                    item.SetEtag(base.GetText());
                }
                if (HasPathWithSuffix(path, "/shared_link/is_password_enabled"))
                {
                    item.SetLocked(base.IsTrueLiteral());
                }
            }
            if (HasPathWithSuffix(path, "/size"))
            {
                item.SetLength(base.ReadLong());
            }
            if (HasPathWithSuffix(path, "/sync_state"))
            {
                item.SetAttempts(this.ParseSyncState(base.GetText()));
            }
            if (HasPathWithSuffix(path, "/tags"))
            {
                StringList2 tags = new StringList2();

                this.CopyChildrenTo(tags);
                // value is reused for the join; the type text it held is no longer needed.
                this.JoinValues(tags, ",", value);
                item.SetComment(value.n());
            }
            if (HasPathWithSuffix(path, "/item_status"))
            {
                // Any status other than "active" sets ReadOnly, which DeleteResource uses to
                // choose the /trash path.
                item.SetReadOnly(CompareOrdinal("active", base.GetText()) != 0);
            }
            if (HasPathWithSuffix(path, "/trashed_at") && !IsNullLiteral())
            {
                item.SetDescription(base.GetText());
            }
            if (HasPathWithSuffix(path, "/file_version/id"))
            {
                item.SetNotes(base.GetText());
            }
        }

        /// <summary>
        /// Reads the new Id from /json/id or, failing that, from the first element of entries, and
        /// adds the prefix: "123" with isFile true gives "f:123". When neither exists, 600 is
        /// thrown.
        /// </summary>
        private string ParseCreatedId(bool isFile)
        {
            // Box's POST responses don't prefix the resource Id with the resource type
            if (base.HasPath("/json/id"))
            {
                return AddIdPrefix(base.GetText(), isFile);
            }
            else if (HasPathWithSuffix("/json/entries", "/[1]/id"))
            {
                return AddIdPrefix(base.GetText(), isFile);
            }
            else throw new MailProtocolException(600, "Cannot parse resource Id from response.");
        }

        /// <summary>
        /// Reads the session: resumeUrl from session_endpoints.status, the expiry, FragmentSize
        /// from part_size, and StartByte as part_size times num_parts_processed. With part_size
        /// 8,388,608 and 3 parts processed, StartByte becomes 25,165,824, the offset of the next
        /// fragment.
        /// </summary>
        private void ParseUploadSession()
        {
            this.SetAuthorizationValue("/json/session_endpoints/status");
            resumeUrl.k(base.GetText());
            this.SetAuthorizationValue("/json/session_expires_at");
            uploadExpDate.k(base.GetText());
            this.SetAuthorizationValue("/json/part_size");
            FragmentSize = ReadInt();

            this.SetAuthorizationValue("/json/num_parts_processed");
            StartByte = FragmentSize * base.ReadLong();
        }

        /// <summary>
        /// Builds the result in the shared ScratchBuffer.
        /// </summary>
        private string AddIdPrefix(string id, bool isFile)
        {
            ScratchBuffer.k(isFile ? "f:" : "d:");
            ScratchBuffer.x(id);
            return ScratchBuffer.n();
        }

        /// <summary>
        /// POSTs the attributes JSON to the upload_sessions URL as application/json with rawUrl
        /// set, then loads the new session's details.
        /// </summary>
        private void CreateUploadSession(string url, string attributes)
        {
            rawUrl = true;

            SetContentType("application/json");
            SendRequestText(url, 2, attributes);

            ParseUploadSession();
        }

        /// <summary>
        /// Gathers the part objects the server has received so UploadResource can write them into
        /// the commit's parts array. Each page's entries array is read as text, its outer brackets
        /// cut away, and pages are joined with commas; the loop runs again while UpdateOffsetMarker
        /// leaves a next offset in page.
        /// </summary>
        private void GetUploadedParts(TextBuffer parts)
        {
            // Collects the parts already uploaded in the session as a comma-separated list.

            TextBuffer url = new TextBuffer();
            this.CheckValuePresent(resumeUrl.n(), "ResumeURL must be set before attempting to retrieve list of already uploaded fragments.");
            url.k(resumeUrl.n());
            url.x("/parts");

            // The GET for parts goes without a Content-Type.
            SetContentType("");

            // the list is paged; loop until all values have been retrieved
            parts.o();
            TextBuffer page = new TextBuffer();

            do
            {
                rawUrl = true;
                if (page.e() > 0)
                {
                    AddExtraHeader("offset", page.n());
                }
                SendRequestText(url.n(), 1, "");

                base.secondaryWriter.SetShowXText(true);
                if (!TryReadString("/json/entries", page)) throw new MailProtocolException(600, "Failed to commit resumable upload.");

                // Keeps what lies between the first '[' and the last ']', so "[{a},{b}]" gives
                // "{a},{b}".
                page.Slice(page.IndexOf('[') + 1, page.LastIndexOf(']'));
                page.x();
                if (parts.e() > 0)
                {
                    parts.J(',');
                }
                parts.x(page.n());

                // page is reused: its text has already been copied into parts, and
                // UpdateOffsetMarker now writes the next offset into it.
                this.UpdateOffsetMarker(page);
            } while (page.e() > 0);
        }

        /// <summary>
        /// Uploads content as a new file (update false) or a new version (update true). A deferred
        /// request with data, or a resume with StartByte above 0, goes through an upload session:
        /// create it, send fragments through RunFragmentedTransfer and OnFragmentData, hash the
        /// whole content, list the parts and commit. Other uploads go as one multipart POST to
        /// /content.
        /// </summary>
        private void UploadResource(ItemMetadata item, bool update)
        {
            bool resuming = (DeferRequest && StartByte > 0);
            // A resume without a session URL throws 609 before anything is read or sent.
            if (resuming && resumeUrl.e() == 0) throw new MailProtocolException(609, "UploadSessionId must be set before attempting to resume an upload.");

            ValidateLocalFileReadable();

            TextBuffer tempFile = new TextBuffer();
            bool encrypted = false;
            long length = GetContentLength(contentBuffer);

            // Folders return here, and so does an update with no content, in which case
            // UpdateItem's metadata PUT is all that happens.
            if (item.GetPriority() != 0 || (length == 0 && update)) return;

            // When encryption is required, the transformed data is written to a temp file and that
            // file's size becomes the length from here on.
            if ((length > 0 || UploadStream != null) && this.IsEncryptionRequired())
            {
                WriteLocalFileName(tempFile);
                this.TransformData(tempFile.n(), true, contentBuffer, UploadStream);
                encrypted = true;
                length = GetFileLength(tempFile.n());
            }

            // A non-resumed upload of zero length is never chunked and takes the multipart path.
            bool chunked = resuming || (DeferRequest && length > 0);
            long streamPosition = -1;

            // The stream position is remembered so SeekUploadStream can return to it for the
            // whole-content SHA-1 after the fragments.
            if (chunked && !encrypted && UploadStream != null)
            {
                streamPosition = GetUploadPosition();
            }

            bool savedState = GetCloseStreamAfterTransfer();

            TextBuffer savedContentType = new TextBuffer();
            TextBuffer savedHeaders = new TextBuffer();
            try
            {
                savedContentType.k(GetContentType());
                savedHeaders.k(GetOtherHeaders());

                // LogEnabled keeps SendRequestRaw from clearing the log buffers between the
                // several requests of one upload; finally switches it off.
                ClearLogBuffers();
                LogEnabled = true;

                TextBuffer attributes = new TextBuffer();
                if (!resuming)
                {
                    ConfigurePrimary();
                    base.primaryWriter.WriteStartObject();
                    if (!update)
                    {
                        WriteString(chunked ? "file_name" : "name", item.GetEndpoint());
                    }
                    if (chunked)
                    {
                        WriteLong("file_size", length);
                        if (!update)
                        {
                            WriteString("folder_id", this.StripIdPrefix(item.GetGroup()));
                        }
                    }
                    else
                    {
                        WriteStringWithType("content_modified_at", clientModifiedTime.n(), 2);
                        if (!update)
                        {
                            WriteStringWithType("content_created_at", clientCreatedTime.n(), 2);
                            base.primaryWriter.WritePropertyName("parent");
                            base.primaryWriter.WriteStartObject();
                            WriteString("id", this.StripIdPrefix(item.GetGroup()));
                            base.primaryWriter.WriteEndObject();
                        }
                    }
                    base.primaryWriter.WriteEndObject();
                    attributes.k(base.primaryWriter.GetOutputData());
                    if (attributes.IsEqual("{}"))
                    {
                        attributes.o(); // do not provide a blank JSON ('{}') string
                    }
                }

                TextBuffer url = new TextBuffer();
                url.k("https://upload.box.com/api/2.0/files");
                // A new version is sent to files/{id}; a resumed session needs no URL here because
                // it uses resumeUrl.
                if (update && !resuming)
                {
                    url.AppendFormat("/%s", new object[] { this.StripIdPrefix(item.GetContainer()) });
                }

                // ready to upload the data
                if (chunked)
                {
                    // Resumable uploads through an upload session

                    if (!resuming)
                    {
                        url.x("/upload_sessions");

                        CreateUploadSession(url.n(), attributes.n());
                    }

                    // The stream is kept open after the fragments so it can be read again for the
                    // digest.
                    if (streamPosition > -1)
                    {
                        SetCloseStreamAfterTransfer(false);
                    }

                    // upload the fragments
                    RunFragmentedTransfer(length, contentBuffer, tempFile.n());

                    TextBuffer headers = new TextBuffer();
                    TextBuffer digest = new TextBuffer();

                    SeekUploadStream(streamPosition);
                    // The Digest header covers the whole content, hashed after seeking back to the
                    // remembered stream position.
                    ComputeSha1(null, tempFile.n(), savedState, true, digest);
                    headers.Format("Digest: sha=%s\r\n", new object[] { digest.n() });
                    if (update && GetLength(item.GetDestination()) > 0)
                    {
                        headers.AppendFormat("If-Match: %s\r\n", new object[] { item.GetDestination() });
                    }
                    SetOtherHeaders(headers.n());

                    SetContentType("application/json");

                    // digest is reused: its hash already sits in the headers, and it now receives
                    // the uploaded parts for the commit body.
                    this.GetUploadedParts(digest);

                    // commit the resumable upload
                    ConfigurePrimary();
                    base.primaryWriter.WriteStartObject();
                    if (clientModifiedTime.e() > 0)
                    {
                        base.primaryWriter.WritePropertyName("attributes");
                        base.primaryWriter.WriteStartObject();
                        WriteString("content_modified_at", clientModifiedTime.n());
                        base.primaryWriter.WriteEndObject();
                    }
                    base.primaryWriter.WritePropertyName("parts");
                    base.primaryWriter.WriteStartArray();
                    // Written raw because GetUploadedParts returns the parts as JSON object text.
                    base.primaryWriter.WriteRaw(digest.n());
                    base.primaryWriter.WriteEndArray();
                    base.primaryWriter.WriteEndObject();

                    url.k(resumeUrl.n());
                    url.x("/commit");
                    rawUrl = true;
                    SendRequestText(url.n(), 2, base.primaryWriter.GetOutputData());
                }
                else
                {
                    url.x("/content");

                    // For updates the item's etag becomes If-Match; new files pass "".
                    UploadMultipart(url.n(), item.GetEndpoint(), update ? item.GetDestination() : "", attributes, tempFile.n());
                }
            }
            finally
            {
                // Runs on failure too: the encrypted temp file is deleted and the saved content
                // type, headers and stream-closing setting are put back.
                if (encrypted) DeleteFileQuietly(tempFile.n());
                SetContentType(savedContentType.n());
                SetOtherHeaders(savedHeaders.n());
                LogEnabled = false;

                CompleteTransfer();
                SetCloseStreamAfterTransfer(savedState);
            }
        }

        /// <summary>
        /// Sends a GET with fields=size and the optional version; returns -1 for a non-file Id or
        /// any request error.
        /// </summary>
        private long GetFileSize(string fileId, string version)
        {
            // Retrieves the size of the requested version of a file.
            // A failed request is not reported as an error.

            long size = -1;

            if (!this.IsFileId(fileId)) return size;

            TextBuffer url = new TextBuffer();
            BuildResourceUrl("", fileId, url);

            AddExtraHeaderIfValid("version", version);
            AddExtraHeader("fields", "size");

            try
            {
                SendRequestText(url.n(), 1, "");
                if (base.HasPath("/json/size")) size = base.ReadLong();
            }
            catch (MailProtocolException)
            {
            }

            return size;
        }

        /// <summary>
        /// PUTs the item's details with resourceFields and its etag as If-Match. nameOnly sends
        /// just parent and name; otherwise name, description, tags split from the comma list and,
        /// for folders, sync state, so a Comment of "a,b" goes out as tags ["a","b"].
        /// </summary>
        private void UpdateResourceInfo(ItemMetadata item, bool nameOnly)
        {
            // Sends the resource's parent, name and other info with a PUT request.
            TextBuffer value = new TextBuffer();

            ConfigurePrimary();
            base.primaryWriter.WriteStartObject();

            value.k(this.StripIdPrefix(item.GetGroup()));
            if (value.e() > 0)
            {
                base.primaryWriter.WritePropertyName("parent");
                base.primaryWriter.WriteStartObject();
                WriteString("id", value.n());
                base.primaryWriter.WriteEndObject();
            }

            if (nameOnly)
            {
                WriteStringWithType("name", item.GetEndpoint(), 2);
            }
            else
            {
                StringList2 tags = new StringList2();

                WriteString("name", item.GetEndpoint());
                WriteString("description", item.GetTarget());

                SplitValues(item.GetComment(), ",", tags);
                this.WriteArray("tags", tags, 2);

                if (item.GetPriority() == 1)
                {
                    FormatSyncState(item.GetAttempts(), value);
                    WriteStringWithType("sync_state", value.n(), 2);
                }
            }
            base.primaryWriter.WriteEndObject();

            TextBuffer url = new TextBuffer();
            TextBuffer headers = new TextBuffer();
            TextBuffer savedHeaders = new TextBuffer();
            BuildResourceUrl("", item.GetContainer(), url);

            savedHeaders.k(GetOtherHeaders());

            if (GetLength(item.GetDestination()) > 0)
            {
                headers.Format("If-Match: %s\r\n", new object[] { item.GetDestination() });
            }

            try
            {
                // rawUrl keeps the caller's query parameters off this request; the fields pair
                // still reaches the URL through ExtraHeaders.
                rawUrl = true;
                SetOtherHeaders(headers.n());
                AddExtraHeader("fields", resourceFields.n());

                SendRequestText(url.n(), 5, base.primaryWriter.GetOutputData());
            }
            finally
            {
                SetOtherHeaders(savedHeaders.n());
                CompleteTransfer();
            }
        }

        /// <summary>
        /// Writes the shared_link object as null to remove it; otherwise with access from
        /// createLinkAccess, unshared_at from CreateLinkExpiration, password and download
        /// permission. It is PUT with fields=shared_link so the response carries the link.
        /// </summary>
        private void UpdateSharedLink(string resourceId, bool remove)
        {
            // Helper subroutine to create and retrieve or remove a shared link.

            ConfigurePrimary();
            base.primaryWriter.WriteStartObject();

            if (remove)
            {
                this.WriteEmpty("shared_link");
            }
            else
            {
                TextBuffer access = new TextBuffer();
                this.FormatLinkAccess(createLinkAccess, access);
                base.primaryWriter.WritePropertyName("shared_link");
                base.primaryWriter.WriteStartObject();
                WriteString("access", access.n());
                WriteStringWithType("unshared_at", linkExpiration.n(), 2);

                // The literal text "null" sends a JSON null for password; any other non-empty
                // value is sent as the password.
                if (linkPassword.IsEqual("null"))
                {
                    this.WriteEmpty("password");
                }
                else if (linkPassword.e() > 0)
                {
                    WriteString("password", linkPassword.n());
                }

                // Access 2 (collaborators) sends no permissions object.
                if (!(createLinkAccess == 2))
                {
                    base.primaryWriter.WritePropertyName("permissions");
                    base.primaryWriter.WriteStartObject();
                    this.BuildRequest("can_download", createLinkAllowDownloads);
                    base.primaryWriter.WriteEndObject();
                }

                base.primaryWriter.WriteEndObject();
            }
            base.primaryWriter.WriteEndObject();
            TextBuffer url = new TextBuffer();

            BuildResourceUrl("", resourceId, url);
            AddExtraHeader("fields", "shared_link");

            rawUrl = true;
            SendRequestText(url.n(), 5, base.primaryWriter.GetOutputData());
        }

        /// <summary>
        /// Builds a multipart/form-data body with an optional JSON "attributes" part and a "file"
        /// part and POSTs it. The file part takes the first source available: the given local or
        /// temp file, UploadStream, the base LocalFile, or contentBuffer. The body is staged in
        /// uploadTempFile when that is set and built in memory otherwise.
        /// </summary>
        private void UploadMultipart(string url, string fileName, string etag, TextBuffer attributes, string localFile)
        {
            // Helper subroutine to handle multi-part file uploads.

            TextBuffer headers = new TextBuffer();

            if (hashSimpleUploads)
            {
                TextBuffer hash = new TextBuffer();

                ComputeSha1(null, localFile, false, false, hash);
                headers.Format("Content-MD5: %s\r\n", new object[] { hash.n() });
            }
            if (GetLength(etag) > 0)
            {
                headers.AppendFormat("If-Match: %s\r\n", new object[] { etag });
            }

            // Parts from an earlier upload are discarded; the attributes part is added before the
            // file part.
            multipart.ClearMessage();
            if (attributes.e() > 0)
            {
                MimePart2 attributesPart = new MimePart2();

                attributesPart.SetEncodingIndex(4);
                attributesPart.ParseHeaders("Content-Disposition: form-data; name=\"attributes\"\r\nContent-Type: application/json\r\n");
                attributesPart.SetContent(attributes.GetBytes());

                multipart.GetParts().Add(attributesPart);
            }
            MimePart2 filePart = new MimePart2();

            if (GetLength(localFile) > 0)
            {
                filePart.SetText(localFile);
            }
            else if (UploadStream != null)
            {
                filePart.SetContentStream(UploadStream);
            }
            else if (base.LocalFile.x() > 0) // seek-ability required for multi-part requests
            {
                filePart.SetText(GetLocalFilePath());
            }
            else if (contentBuffer.J() > 0)
            {
                filePart.Content = contentBuffer.Q();
            }

            TextBuffer partHeaders = new TextBuffer();
            partHeaders.Format("Content-Disposition: form-data; name=\"file\"; filename=\"%s\"\r\nContent-Type: application/octet-stream\r\n", new object[] { fileName });

            filePart.SetEncodingIndex(4);
            filePart.ParseHeaders(partHeaders.n());

            multipart.GetParts().Add(filePart);

            bool useTempFile = false;
            try
            {
                // The staged file is attached as the request body and deleted in finally whether
                // or not the send succeeds.
                if (this.uploadTempFile.e() > 0)
                {
                    useTempFile = true;
                    multipart.SetTempFilePath(this.uploadTempFile.n());
                    multipart.WriteMessage();

                    SetAttachedFile(this.uploadTempFile.n());
                }
                else
                {
                    multipart.WriteMessageToMemory();
                }

                TextBuffer contentType = new TextBuffer();
                // The builder's boundary goes into the Content-Type, which UploadResource puts
                // back afterwards.
                contentType.Format("multipart/form-data; boundary=\"%s\"", new object[] { multipart.GetBoundary() });
                SetContentType(contentType.n());

                SetOtherHeaders(headers.n());
                rawUrl = true;

                if (useTempFile)
                {
                    // Progress is measured against the whole multipart file, part headers and
                    // boundaries included.
                    BeginFragmentProgress(GetFileLength(this.uploadTempFile.n()));
                    SendRequestText(url, 2, "");
                }
                else
                {
                    byte[] body = multipart.GetBodyBytes();
                    BeginFragmentProgress(body.Length);
                    SendRequestRaw(url, 2, body, body.Length, true);
                }
            }
            finally
            {
                if (useTempFile) DeleteFileQuietly(this.uploadTempFile.n());
            }
        }

        /// <summary>
        /// Sends one fragment of a session upload: a PUT to resumeUrl with Content-Range and an
        /// encoded SHA-1 Digest of the fragment, then StartByte advances. The range end is the new
        /// StartByte minus one, so StartByte moving from 2000 to 3000 in a 5000-byte upload gives
        /// "bytes 2000-2999/5000".
        /// </summary>
        protected internal override void OnFragmentData(ByteBuffer4 fragment, long totalLength)
        {
            rawUrl = true;

            TextBuffer digest = new TextBuffer();
            TextBuffer headers = new TextBuffer();
            ComputeSha1(fragment, "", false, true, digest);
            headers.Format("Content-Range: bytes %lld-%lld/%lld\r\nDigest: sha=%s\r\n", new object[] { StartByte, StartByte + fragment.J() - 1, totalLength, digest.n() });
            SetOtherHeaders(headers.n());

            SetContentType("application/octet-stream");
            SendRequestRaw(resumeUrl.n(), 5, fragment.Q(), fragment.J(), true);

            StartByte += fragment.J();
        }

        /// <summary>
        /// Produces the final URL: the trimmed base plus a query built from ExtraHeaders. Unless
        /// rawUrl is set the caller's queryParams are added first; a query already in url is split
        /// into pairs and moved into ExtraHeaders after them. A url ending in "?a=1&amp;b" is cut
        /// at '?' and adds a=1 and b; pairs starting with '=' are dropped.
        /// </summary>
        private void BuildRequestUrl(string url, TextBuffer result)
        {
            result.k(url);
            result.Trim();

            // user-defined query parameters are not added to raw URLs
            if (!rawUrl)
            {
                for (int i = 0; i < queryParams.Count; i++)
                {
                    TextPair param = (TextPair)queryParams[i];
                    AddExtraHeader(param.GetName(), param.GetValue());
                }
            }

            int queryStart = result.IndexOf('?');
            if (queryStart > -1)
            {
                StringList2 pairs = new StringList2();
                SplitValues(result.SubstringFrom(queryStart + 1), "&", pairs);
                result.Slice(0, queryStart);

                TextBuffer name = new TextBuffer();
                TextBuffer value = new TextBuffer();
                int i = 0;
                while (i < pairs.GetCount())
                {
                    name.k(pairs.GetItem(i));
                    int separator = name.IndexOf('=');
                    // A pair with no '=' or with '=' as its last character keeps only its name, so
                    // "b=" gives name "b".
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
                        i++;
                        continue;
                    }

                    AddExtraHeader(name.n(), value.n());
                    i++;
                }
            }

            for (int i = 0; i < ExtraHeaders.Count; i++)
            {
                TextPair param = (TextPair)ExtraHeaders[i];

                // '?' goes before the first pair and '&' before each later one.
                result.J((i > 0) ? '&' : '?');
                result.Nw(param.GetName());
                result.J('=');
                result.Nw(param.GetValue());
            }
        }

        /// <summary>
        /// Sends a request with a byte body; a negative length means the whole array. Applies the
        /// OAuth token when needed, builds the URL, sends, and always completes the transfer in
        /// finally, even when the send throws.
        /// </summary>
        protected internal override void SendRequestRaw(string url, int method, byte[] data, int length, bool flag)
        {
            if (length < 0) length = data.Length;

            // OAuth is applied only when its settings are ready and no caller authorization is
            // stored; with auto-refresh, Authorize(false) runs first.
            if (this.oauth.IsRequestReady() && authorizationHeader.e() == 0)
            {
                if (this.oauth.IsAutoRefresh()) this.oauth.Authorize(false);
                base.SetAuthorization(this.oauth.GetAccessToken());
            }

            TextBuffer fullUrl = new TextBuffer();
            TextBuffer savedContentType = new TextBuffer();

            try
            {
                if (omitContentType)
                {
                    savedContentType.k(GetContentType());
                    SetContentType("");
                }

                BuildRequestUrl(url, fullUrl);

                SetUrl(fullUrl.n());
                this.AppendPostData(data, 0, length);
                PerformRequest(method, flag);
            }
            finally
            {
                // The type is restored only when one was saved by the omitContentType branch.
                if (savedContentType.e() > 0)
                {
                    SetContentType(savedContentType.n());
                }
                // Log buffers are cleared per request unless LogEnabled, which UploadResource sets
                // to keep logs across its requests.
                if (!LogEnabled) ClearLogBuffers();
                this.LogTransferDetails();

                CompleteTransfer();
            }
        }

        /// <summary>
        /// Resets the one-shot flags and the base transfer state after each request; skipped
        /// entirely while fetchingResource, so a retried resource GET keeps them.
        /// </summary>
        protected internal override void CompleteTransfer()
        {
            if (!fetchingResource)
            {
                // the parent state is kept while a resource lookup is in progress
                omitContentType = false;
                rawUrl = false;
                base.CompleteTransfer();
            }
        }

        /// <summary>
        /// Turns an error response into a MailProtocolException. The message is "Server Error
        /// [code]" plus ": message" when present; texts containing unauthorized, invalid_grant or
        /// access_denied_insufficient_permissions give 603, "[trashed]" gives 702, which
        /// FetchResource retries under /trash, and anything else, unparseable bodies included,
        /// gives 600.
        /// </summary>
        protected internal override void OnResponseError(TextBuffer response)
        {
            TextBuffer message = new TextBuffer();

            ConfigureSecondary();
            try
            {
                base.secondaryWriter.SetInput(response.n());
                base.secondaryWriter.Process();
                base.secondaryWriter.SetXPath("/json/code");
                message.Format("Server Error [%s]", new object[] { base.GetText() });
                if (base.HasPath("/json/message"))
                {
                    message.AppendFormat(": %s", new object[] { base.GetText() });
                }
            }
            catch (System.Exception)
            {
                message.k("Unable to parse the response error from the received data.");
            }

            if (message.Contains("unauthorized") || message.Contains("invalid_grant") || message.Contains("access_denied_insufficient_permissions"))
            {
                throw new MailProtocolException(603, message.n());
            }
            else if (message.Contains("[trashed]"))
            {
                throw new MailProtocolException(702, message.n());
            }

            throw new MailProtocolException(600, message.n());
        }

        // Event callbacks

        public override void FireFragmentComplete(int fragment, int fragmentCount, bool[] interrupt)
        {
            // Forwards to the owner only when it implements IMetadataListEvents; otherwise the
            // event is dropped.
            if (eventSink != null)
            {
                eventSink.FireFragmentComplete(fragment, fragmentCount, interrupt);
            }
        }

        /// <summary>
        /// Receives an entry's key, value, value kind, scope, template and item Id from
        /// ParseMetadataObject.
        /// </summary>
        public void FireMetadataList (string key, string value, int valueType, string scope, string template, string resourceId)
        {
            if (eventSink != null)
            {
                eventSink.FireMetadataList(key, value, valueType, scope, template, resourceId);
            }
        }

        /// <summary>
        /// Called by listings and LoadResource with ItemMetadata fields in a fixed order; deleted
        /// is IsReadOnly, true when item_status was not "active".
        /// </summary>
        public void FireResourceList (string resourceId, string name, string description, int resourceType, string info1, string info2, long size, string info3, string etag, string info4, bool deleted, string info5)
        {
            if (eventSink != null)
            {
                eventSink.FireResourceList(resourceId, name, description, resourceType, info1, info2, size, info3, etag, info4, deleted, info5);
            }
        }
    }
}
