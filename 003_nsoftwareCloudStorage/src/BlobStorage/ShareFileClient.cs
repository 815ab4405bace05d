/*
 * Wraps the ShareFile v3 REST API for items, shares (links), users and access controls. Each
 * public method checks its arguments and the account subdomain, copies them into request fields,
 * and calls PerformOperation with a numeric operation code. That code selects the steps
 * ClearResults, BuildUrl, BuildRequestBody and GetHttpMethod, then SendHttpRequest, then a
 * response parser that fills the item, link, user or permission lists and fires one event per
 * record to the owner. Uploads go through PerformUpload, which opens an upload (operation 7) and
 * posts the data once or as hashed fragments (operation 8). The request fields are shared instance
 * state, so a call can see values left by an earlier call until Reset runs.
 */
using System;

// ShareFile rest service client implementation

namespace BlobStorage {
  /// <summary>
  /// Keeps every request parameter and parsed result in instance fields rather than passing them
  /// along. The public methods, the URL and body builders, and the response readers communicate
  /// only through these fields.
  /// </summary>
  internal sealed class ShareFileClient : JsonNodeBase, IItemListEventsV2, IBaseTransferEvents, ISslEvents {
    private bool createPermissionNotify = false; /* CreatePermissionNotify */
    private bool deleteChildItemsPermanently = false; /* DeleteChildItemsPermanently */
    private bool deleteUserCompletely = false; /* DeleteUserCompletely */
    private bool forceSync = true; /* ForceSync */
    private bool includeDeletedItems = false; /* IncludeDeletedItems */
    private bool includeExpiredLinks = false; /* IncludeExpiredLinks */
    /// <summary>
    /// Sent as the skip query parameter of a search (operation 25). ReadSearchResults advances it
    /// after a partial page and sets it back to 0 otherwise.
    /// </summary>
    private int listStartIndex = 0; /* ListStartIndex */
    /// <summary>
    /// -1 means no maxResults parameter is sent. BuildUrl adds the parameter only when the value is
    /// above 0, and SetSearchPageSize rejects 0 and other negatives.
    /// </summary>
    private int searchPageSize = -1; /* SearchPageSize */
    /// <summary>
    /// Set by OnFragmentData when the current fragment reaches the end of the upload. It drives the
    /// finish and filehash parameters of operation 8.
    /// </summary>
    private bool isLastChunk = false;
    /// <summary>
    /// Zero-based fragment number, derived from StartByte in OnFragmentData and sent as the index
    /// parameter.
    /// </summary>
    private int chunkIndex = 0;
    /// <summary>
    /// Position in the permissions list of the entry that UpdatePermission sends (operation 22).
    /// UpdatePermission checks it against the list count first.
    /// </summary>
    private int permissionIndex = 0;
    private long uploadSize = 0L;
    /// <summary>
    /// Size reported by the item metadata request (operation 28). DownloadItem then passes it to
    /// StartTransfer.
    /// </summary>
    private long downloadSize = 0L;
    private bool recursive = false; /* Recursive */
    private OAuthSettings2 oauth; /* OAuth settings */

    private LinkOptions link = new LinkOptions(); /* Link */
    private PermissionOptions permission = new PermissionOptions(); /* Permission */

    /// <summary>
    /// Name/value pairs added through AddQueryParam. BuildUrl turns them into query parameters for
    /// every operation except chunk posts (operation 8).
    /// </summary>
    private ObjectList2 metadata = new ObjectList2();/* Metadata*/
    private ObjectList2 items = new ObjectList2(); /* Item list */
    private ObjectList2 links = new ObjectList2(); /* Link list */
    private ObjectList2 permissions = new ObjectList2(); /* Permission list */
    private ObjectList2 users = new ObjectList2(); /* User list */

    private TextBuffer createPermissionNotifyMessage = new TextBuffer(); /* CreatePermissionNotifyMessage */
    /// <summary>
    /// File content. Downloads land here after operation 9 clears it, and uploads read it.
    /// </summary>
    private ByteBuffer4 data = new ByteBuffer4(); /* Data */

    private TextBuffer listUsersType = new TextBuffer(); /* ListUsersType */
    /// <summary>
    /// Chunk URL kept so an upload can be resumed. For operation 8, BuildUrl prefers this over
    /// chunkUri when it is not empty.
    /// </summary>
    private TextBuffer resumeUri = new TextBuffer(); /* ResumeUri */
    private TextBuffer accountSubdomain = new TextBuffer(); /* AccountSubdomain */
    /// <summary>
    /// Raw body for chunk posts, share creation and custom requests. Each of these is sent only
    /// when the buffer is not empty.
    /// </summary>
    private ByteBuffer4 requestBody = new ByteBuffer4(); /* Request body */
    /// <summary>
    /// Bytes of the fragment currently being posted. When this is non-empty, PrepareChunk sends it
    /// instead of loading the whole file.
    /// </summary>
    private ByteBuffer4 chunkData = new ByteBuffer4(); /* Buffer data of unfinished chunk */
    private TextBuffer authorization = new TextBuffer(); /* AuthorizationCode */
    private TextBuffer chunkUri = new TextBuffer(); /* ResumeUri for input */
    private TextBuffer userCompany = new TextBuffer(); /* Email.Company */
    private TextBuffer userEmail = new TextBuffer(); /* EmailAddress */
    private TextBuffer emailSubject = new TextBuffer(); /* Email.Subject */
    private TextBuffer emailBody = new TextBuffer(); /* Email.Body */
    private TextBuffer userFirstName = new TextBuffer(); /* Email.FirstName */
    private TextBuffer itemId = new TextBuffer(); /* RequestFolderId */
    private TextBuffer parentId = new TextBuffer(); /* RequestParentId */
    private TextBuffer userLastName = new TextBuffer(); /* Email.LastName */
    private TextBuffer linkId = new TextBuffer(); /* LinkId */
    /// <summary>
    /// Uri of the share created by operations 10, 29, 30 and 31. ClearResults empties it before
    /// each of those requests.
    /// </summary>
    private TextBuffer shareUri = new TextBuffer(); /* ListResponse */
    private TextBuffer userId = new TextBuffer(); /* RequestUserId */
    /// <summary>
    /// Id returned by copy, folder creation, upload and user creation. ClearResults empties it
    /// before the request.
    /// </summary>
    private TextBuffer resultId = new TextBuffer(); /* RequestValueId */
    private TextBuffer folderName = new TextBuffer(); /* RequestFolderName */
    private TextBuffer itemName = new TextBuffer(); /* RequestPath */
    private TextBuffer blockHash = new TextBuffer(); /* BlockHash */
    private TextBuffer fileHash = new TextBuffer(); /* FileHash */
    private TextBuffer requestMethod = new TextBuffer(); /* RequestMethod */
    private TextBuffer itemPath = new TextBuffer(); /* RequestItemPath */
    private TextBuffer searchQuery = new TextBuffer(); /* RequestSearchQuery */
    private TextBuffer requestUriPath = new TextBuffer(); /* RequestUriPath */
    private TextBuffer tempFilePath = new TextBuffer(); /* TempFilePath */

    /// <summary>
    /// Filled by splitting a comma-separated argument. Post and SendItemShare clear it in a finally
    /// block after the request.
    /// </summary>
    private StringList2 itemIds = new StringList2(); /* Request ItemLsit */
    private StringList2 recipients = new StringList2(); /* Request Recipients */

    private UserInfo newUser = new UserInfo(); /* Email */

    /// <summary>
    /// Set only when the owner implements IItemListEventsV2. Each Fire method checks it and does
    /// nothing while it is null.
    /// </summary>
    private IItemListEventsV2 eventSink = null;

    /// <summary>
    /// Creates the OAuth helper with the authorize endpoint, then calls Initialize. Initialize uses
    /// oauth, so oauth must be set up first.
    /// </summary>
    public ShareFileClient(object owner, object context)
      : base(owner, context) {
      if (owner is IItemListEventsV2) eventSink = (IItemListEventsV2)owner;
      oauth = new OAuthSettings2(null, context, this);
      oauth.ConfigureRequest("https://secure.sharefile.com/oauth/authorize", "", "");
      this.Initialize();
    }

    /// <summary>
    /// Restores every option and request field to its default. Reset calls it after the base reset,
    /// so it also clears parsed lists and the authorization value.
    /// </summary>
    private void Initialize() {
      this.createPermissionNotify = false;
      this.deleteChildItemsPermanently = false;
      this.deleteUserCompletely = false;
      this.downloadSize = 0L;
      this.forceSync = true;
      this.isLastChunk = false;
      this.chunkIndex = 0;
      this.includeDeletedItems = false;
      this.includeExpiredLinks = false;
      this.recursive = false;
      this.listStartIndex = 0;
      this.searchPageSize = -1;
      this.uploadSize = 0L;
      // Redirects are followed and bodies are declared as JSON. Every operation except raw chunk
      // data builds a JSON body.
      this.SetFollowRedirects(1);
      this.SetContentType("application/json");
      this.link.Reset();
      this.createPermissionNotifyMessage.Clear();
      this.permission.Reset();
      this.newUser.Reset();
      this.accountSubdomain.Clear();
      this.items.Clear();
      this.links.Clear();
      this.listUsersType.Clear();
      this.permissions.Clear();
      this.resumeUri.Clear();
      this.users.Clear();
      this.userCompany.Clear();
      this.userEmail.Clear();
      this.emailSubject.Clear();
      this.emailBody.Clear();
      this.userFirstName.Clear();
      this.itemId.Clear();
      this.parentId.Clear();
      this.userLastName.Clear();
      this.linkId.Clear();
      this.shareUri.Clear();
      this.userId.Clear();
      this.resultId.Clear();
      this.chunkUri.Clear();
      this.folderName.Clear();
      this.itemName.Clear();
      this.requestBody.Clear();
      this.data.Clear();
      this.chunkData.Clear();
      this.blockHash.Clear();
      this.fileHash.Clear();
      this.requestMethod.Clear();
      this.itemPath.Clear();
      this.searchQuery.Clear();
      this.requestUriPath.Clear();
      this.tempFilePath.Clear();
      this.authorization.Clear();
      // Puts the OAuth endpoint back to its default, because settings applied through
      // HandleProperty may have changed it.
      this.oauth.ConfigureRequest("https://secure.sharefile.com/oauth/authorize", "", "");
      this.itemIds.Clear();
      this.recipients.Clear();
    }

    /* Accessor methods */
    public LinkOptions GetEncryptionKey() {
      return this.link;
    }
    /// <summary>
    /// Replaces the link options used by BuildShareBody and by the notify parameter in BuildUrl.
    /// </summary>
    public void SetShareInfo(LinkOptions value) {
      this.link = value;
    }

    /// <summary>
    /// Returns the stored permission options that CreatePermission sends as the new access control
    /// (operation 21).
    /// </summary>
    public PermissionOptions GetEncryptionPassword() {
      return this.permission;
    }
    /// <summary>
    /// Replaces the permission flags that BuildPermissionBody reads for operation 21.
    /// </summary>
    public void SetPermissionInfo(PermissionOptions value) {
      this.permission = value;
    }

    /// <summary>
    /// Returns the account subdomain that BuildUrl puts in place of [SUBDOMAIN].
    /// </summary>
    public string GetKdfAlgorithm() {
      return this.accountSubdomain.GetString();
    }
    /// <summary>
    /// Every public operation calls CheckAccountSubdomain, which rejects the request while this
    /// value is empty.
    /// </summary>
    public void SetAccountSubdomain(string value) {
      this.accountSubdomain.Assign(value);
    }

    /// <summary>
    /// Stores the trimmed value and passes it to the base as the Authorization value. While this is
    /// non-empty, PerformOperation does not fetch an OAuth token.
    /// </summary>
    public void PathExists(string value) {
      this.authorization.Assign(value);
      this.authorization.Trim();
      base.SetAuthorization(this.authorization.GetString());
    }
    public string GetLocalFileSource() {
      return this.authorization.GetString();
    }

    /// <summary>
    /// Returns the item list filled by item, child, share item and search responses. RenameItem
    /// looks up ids in this list.
    /// </summary>
    public ObjectList2 GetLocalFilePath() {
      return this.items;
    }

    public ObjectList2 GetLocalFileObject() {
      return this.links;
    }

    public ObjectList2 GetOverwrite() {
      return this.permissions;
    }

    public ObjectList2 GetProgressStep() {
      return this.users;
    }

    public ObjectList2 GetStartByte() {
      return this.metadata;
    }

    /// <summary>
    /// Returns the chunk URL stored for resuming an upload.
    /// </summary>
    public string GetDeferRequest() {
      return this.resumeUri.GetString();
    }
    /// <summary>
    /// Lets a caller restore a chunk URL so that the next operation 8 posts to it instead of a
    /// fresh chunkUri.
    /// </summary>
    public void HasPath(string value) {
      this.resumeUri.Assign(value);
    }

    /// <summary>
    /// Returns the current skip offset for searches.
    /// </summary>
    public int ThrowIfInterrupted() {
      return this.listStartIndex;
    }
    public void SetSkip(int value) {
      this.listStartIndex = value;
    }

    /// <summary>
    /// Returns the search page size; -1 means no limit is sent.
    /// </summary>
    public int IsTransferring() {
      return this.searchPageSize;
    }
    /// <summary>
    /// Only -1 or values of 1 and above are accepted. For example, 0 or -5 throws code 202.
    /// </summary>
    public void SetSearchPageSize(int value) {
      if ((value != -1) && (value < 1))
        throw new MailProtocolException(202, "Invalid values.");

      this.searchPageSize = value;
    }

    public byte[] GetUploadPosition() {
      return this.data.ToArray();
    }
    /// <summary>
    /// Sets the bytes that PerformUpload sends. A download through operation 9 replaces them.
    /// </summary>
    public void SetFileContent(byte[] value) {
      this.data.Assign(value);
    }

    /// <summary>
    /// Returns the value of AccessTokenLifetime from the OAuth helper.
    /// </summary>
    public ClientConfig IsEncryptionRequired() {
      return this.oauth.AccessTokenLifetime();
    }

    /* Methods */
    public override void Reset() {
      base.Reset();
      this.Initialize();
    }

    /// <summary>
    /// Each named setting follows one pattern: a flag entry reads the current value as text such as
    /// "True", and any other entry writes the value and returns "". Names not matched here go to
    /// the OAuth helper or the base.
    /// </summary>
    protected internal override string HandleProperty(ConfigEntry entry) {
      if (entry.NameEquals("IncludeDeletedItems")) {
        if (entry.IsFlag())
          return this.includeDeletedItems ? "True" : "False";
        else {
          this.includeDeletedItems = entry.AsBool();
          return "";
        }
      } else if (entry.NameEquals("IncludeExpiredLinks")) {
        if (entry.IsFlag())
          return this.includeExpiredLinks ? "True" : "False";
        else {
          this.includeExpiredLinks = entry.AsBool();
          return "";
        }
      } else if (entry.NameEquals("DeleteUserCompletely")) {
        if (entry.IsFlag())
          return this.deleteUserCompletely ? "True" : "False";
        else {
          this.deleteUserCompletely = entry.AsBool();
          return "";
        }
      } else if (entry.NameEquals("ListUsersType")) {
        if (entry.IsFlag()) {
          return this.listUsersType.GetString();
        } else {
          this.listUsersType.Assign(entry.GetValue());
          return "";
        }
      } else if (entry.NameEquals("CreatePermissionNotify")) {
        if (entry.IsFlag())
          return this.createPermissionNotify ? "True" : "False";
        else {
          this.createPermissionNotify = entry.AsBool();
          return "";
        }
      } else if (entry.NameEquals("CreatePermissionNotifyMessage")) {
        if (entry.IsFlag()) {
          return this.createPermissionNotifyMessage.GetString();
        } else {
          this.createPermissionNotifyMessage.Assign(entry.GetValue());
          return "";
        }
      } else if (entry.NameEquals("DeleteChildItemsPermanently")) {
        if (entry.IsFlag())
          return this.deleteChildItemsPermanently ? "True" : "False";
        else {
          this.deleteChildItemsPermanently = entry.AsBool();
          return "";
        }
      } else if (entry.NameEquals("ForceSync")) {
        if (entry.IsFlag())
          return this.forceSync ? "True" : "False";
        else {
          this.forceSync = entry.AsBool();
          return "";
        }
      } else if (entry.NameEquals("SearchPageSize")) {
        if (entry.IsFlag()) {
          // Reads through IsTransferring, which returns searchPageSize. Writes go through
          // SetSearchPageSize, so invalid sizes throw.
          return this.IsTransferring().ToString() ?? "";
        } else {
          this.SetSearchPageSize(entry.AsInt());
          return "";
        }
      } else if ((this.oauth != null) && this.oauth.IsOAuthSetting(entry)) {
        return this.oauth.ProcessSetting(entry);
      } else if (entry.NameEquals("LogLevel")) {
        if (entry.IsFlag())
          return base.HandleProperty(entry);
        else {
          // A LogLevel write is passed to the OAuth helper and to the base, so both log at the
          // same level.
          this.oauth.ProcessSetting(entry);
          return base.HandleProperty(entry);
        }
      } else
        return base.HandleProperty(entry);
    }

    /// <summary>
    /// Stores a pair that BuildUrl later sends as a query parameter on every non-chunk request.
    /// </summary>
    public void AddQueryParam(string name, string value) {
      this.AddHeaderEntry(this.metadata, name, value, false);
    }

    /// <summary>
    /// Runs OAuth authorization with true and installs the trimmed access token as the
    /// Authorization value. PerformOperation passes false, and only when auto refresh is on.
    /// </summary>
    public void CreateDecryptor() {
      this.oauth.Authorize(true);
      this.ScratchBuffer.Assign(this.oauth.GetAccessToken());
      this.ScratchBuffer.Trim();
      base.SetAuthorization(this.ScratchBuffer.GetString());
    }

    /// <summary>
    /// Copies an item into the target folder with a POST to Items(id)/Copy?targetid=, then returns
    /// the new id read from /json/id. The target id is not checked here.
    /// </summary>
    public string SetCookie(string id, string targetId) {
      string result = "";
      this.CheckAccountSubdomain();
      this.CheckValuePresent(id, "Item id must be set before calling this method.");
      this.itemId.Assign(id);
      this.parentId.Assign(targetId);
      this.PerformOperation(1);

      result = this.resultId.GetString();
      return result;
    }

    /// <summary>
    /// Creates a folder under parent with a POST to Items(parent)/Folder and a {"name":...} body,
    /// then returns the new id. The parent may be empty but not null.
    /// </summary>
    public string AppendPath(string name, string parent) {
      string result = "";
      this.CheckAccountSubdomain();
      this.CheckValuePresent(name, "Folder name must be set before calling this method.");
      if (parent == null)
        throw new MailProtocolException(202, "Parent id can not be null when calling this method.");
      this.folderName.Assign(name);
      this.itemId.Assign(parent);
      this.PerformOperation(2);

      result = this.resultId.GetString();
      return result;
    }

    /// <summary>
    /// Creates a Send share of the comma-separated items (operation 10) and returns its Uri. For
    /// "a,b" the body lists Items as [{"Id":"a"},{"Id":"b"}].
    /// </summary>
    public string Post(string ids) {
      string result = "";
      this.CheckAccountSubdomain();
      this.CheckValuePresent(ids, "ItemIds must be set before calling this method.");
      SplitValues(ids, ",", this.itemIds);
      // The ids are cleared even if the request throws, so the next share call starts from an
      // empty list.
      try {
        this.PerformOperation(10);
      } finally {
        this.itemIds.Clear();
      }
      result = this.shareUri.GetString();
      return result;
    }

    /// <summary>
    /// Creates a share and emails it through Shares/Send (operation 30). In the body, items are
    /// listed as plain id strings and the recipients go in an Emails array. Returns the share Uri.
    /// </summary>
    public string SendItemShare(string ids, string emails, string subject, string body) {
      string result = "";
      this.CheckAccountSubdomain();
      this.CheckValuePresent(ids, "ItemIds must be set before calling this method.");
      this.CheckValuePresent(emails, "Emails must be set before calling this method.");
      this.CheckValuePresent(subject, "Subject must be set before calling this method.");
      this.emailSubject.Assign(subject);
      this.emailBody.Assign(body);
      SplitValues(ids, ",", this.itemIds);
      SplitValues(emails, ",", this.recipients);
      try {
        this.PerformOperation(30);
      } finally {
        this.itemIds.Clear();
      }
      result = this.shareUri.GetString();
      return result;
    }

    /// <summary>
    /// Creates a Request share whose body names the folder as Parent (operation 29), and returns
    /// its Uri.
    /// </summary>
    public string CreateFolderShare(string folderId) {
      string result = "";
      this.CheckAccountSubdomain();
      this.CheckValuePresent(folderId, "FolderId must be set before calling this method.");
      this.parentId.Assign(folderId);
      this.PerformOperation(29);
      result = this.shareUri.GetString();
      return result;
    }

    /// <summary>
    /// Sends a Request share for a folder by email through Shares/Request (operation 31). The
    /// folder appears as FolderId in the body.
    /// </summary>
    public string RequestFolderShare(string folderId, string emails, string subject, string body) {
      string result = "";
      this.CheckAccountSubdomain();
      this.CheckValuePresent(folderId, "FolderId must be set before calling this method.");
      this.CheckValuePresent(emails, "Emails must be set before calling this method.");
      this.CheckValuePresent(subject, "Subject must be set before calling this method.");
      this.parentId.Assign(folderId);
      this.emailSubject.Assign(subject);
      this.emailBody.Assign(body);
      SplitValues(emails, ",", this.recipients);
      this.PerformOperation(31);
      result = this.shareUri.GetString();
      return result;
    }

    /// <summary>
    /// Sends the user fields as a JSON POST to /Users (operation 16) and returns the new id. The
    /// company may be empty but not null.
    /// </summary>
    public string CreateUser(string firstName, string lastName, string email, string company) {
      string result = "";
      this.CheckAccountSubdomain();
      this.CheckValuePresent(firstName, "FirstName must be set before calling this method.");
      this.CheckValuePresent(lastName, "LastName must be set before calling this method.");
      this.CheckValuePresent(email, "Email must be set before calling this method.");
      if (company == null)
        throw new MailProtocolException(202, "Company can not be null when calling this method.");

      this.newUser.SetFirstName(firstName);
      this.newUser.SetLastName(lastName);
      this.newUser.SetEmail(email);
      this.newUser.SetCompany(company);
      // newUser is reset in finally so that the names and email do not stay in memory after the
      // call.
      try {
        this.PerformOperation(16);
      } finally {
        this.newUser.Reset();
      }

      result = this.resultId.GetString();
      return result;
    }

    /// <summary>
    /// Posts an access control for a principal on a folder (operation 21). The flags come from the
    /// stored permission options, and recursive is sent as a query parameter.
    /// </summary>
    public void CreatePermission(string folderId, string principalId, bool isRecursive) {
      this.CheckAccountSubdomain();
      this.CheckValuePresent(folderId, "Folder id must be set before calling this method.");
      this.CheckValuePresent(principalId, "User id must be set before calling this method.");
      this.itemId.Assign(folderId);
      this.userId.Assign(principalId);
      this.recursive = isRecursive;
      this.PerformOperation(21);
    }

    /// <summary>
    /// Deletes an item with DELETE Items(id) and a forceSync parameter (operation 3).
    /// </summary>
    public void Put(string id) {
      this.CheckAccountSubdomain();
      this.CheckValuePresent(id, "Item id must be set before calling this method.");
      this.itemId.Assign(id);
      this.PerformOperation(3);
    }

    /// <summary>
    /// Posts the ids as a JSON string array to Items(parent)/BulkDelete (operation 33), together
    /// with the deletePermanently and forceSync flags.
    /// </summary>
    public void BulkDeleteItems(string parent, string ids) {
      this.CheckAccountSubdomain();
      this.CheckValuePresent(parent, "Parent Id must be set before calling this method.");
      this.CheckValuePresent(ids, "Item ids must be set before calling this method.");
      SplitValues(ids, ",", this.itemIds);
      this.itemId.Assign(parent);
      this.PerformOperation(33);
    }

    /// <summary>
    /// Deletes the share with the given id with DELETE Shares(id) (operation 11).
    /// </summary>
    public void DeleteLink(string id) {
      this.CheckAccountSubdomain();
      this.CheckValuePresent(id, "Link id must be set before calling this method.");
      this.linkId.Assign(id);
      this.PerformOperation(11);
    }

    /// <summary>
    /// Deletes the access control addressed by both ids with DELETE AccessControls(principalid=...,
    /// itemid=...) (operation 32).
    /// </summary>
    public void DeletePermission(string folderId, string principalId) {
      this.CheckAccountSubdomain();
      this.CheckValuePresent(folderId, "Folder id must be set before calling this method.");
      this.CheckValuePresent(principalId, "User id must be set before calling this method.");
      this.itemId.Assign(folderId);
      this.userId.Assign(principalId);
      this.PerformOperation(32);
    }

    /// <summary>
    /// Deletes a user (operation 17). The completely parameter comes from DeleteUserCompletely.
    /// </summary>
    public void DeleteUser(string id) {
      this.CheckAccountSubdomain();
      this.CheckValuePresent(id, "Item id must be set before calling this method.");
      this.userId.Assign(id);
      this.PerformOperation(17);
    }

    /// <summary>
    /// Downloading takes two requests. Operation 28 reads the item metadata to learn FileSizeBytes,
    /// then operation 9 fetches Items(id)/Download into data.
    /// </summary>
    public void DownloadItem(string id) {
      this.CheckAccountSubdomain();
      this.CheckValuePresent(id, "Item id must be set before calling this method.");
      this.itemId.Assign(id);
      this.PerformOperation(28);

      // The size learned from the metadata request starts the transfer so that progress can be
      // reported against it. Logging stays on only for the content request.
      this.StartTransfer(true, this.downloadSize);
      ClearLogBuffers();
      this.LogEnabled = true;
      try {
        this.PerformOperation(9);
      } finally {
        base.RestartTransfer();
        this.LogEnabled = false;
      }
      // Processes the downloaded bytes once the transfer has been restarted and logging turned
      // off.
      ProcessRequestData(this.data, true);
    }

    /// <summary>
    /// Looks up one item by id or by path and replaces the item list with it.
    /// </summary>
    public void GetItem(string id) {
      this.CheckAccountSubdomain();
      if (id == null)
        throw new MailProtocolException(202, "Item id can not be null when calling this method.");

      this.itemId.Clear();
      this.itemPath.Clear();
      // Any '/' makes the argument a path. For example, "/Docs/a.txt" goes to
      // Items/ByPath?path=... and "fo123" goes to Items(fo123). Both fields are cleared first
      // because BuildUrl chooses the branch by whether itemId is empty.
      if (id.IndexOf('/') == -1) {
        this.itemId.Assign(id);
      }
      else {
        this.itemPath.Assign(id);
      }
      this.PerformOperation(5);
    }

    public void GetLink(string id) {
      this.CheckAccountSubdomain();
      this.CheckValuePresent(id, "Link id must be set before calling this method.");
      this.linkId.Assign(id);
      this.PerformOperation(13);
    }

    /// <summary>
    /// Looks up one user and replaces the user list with it.
    /// </summary>
    public void GetUser(string idOrEmail) {
      this.CheckAccountSubdomain();
      if (idOrEmail == null)
        throw new MailProtocolException(202, "user id or email address can not be null when calling this method.");

      this.userEmail.Clear();
      // An '@' marks an email address, which is sent as the emailaddress query. userEmail is
      // cleared afterwards so that a later UpdateUser or lookup by id does not pick it up.
      if (idOrEmail.IndexOf('@') == -1) {
        this.userId.Assign(idOrEmail);
      }
      else {
        this.userEmail.Assign(idOrEmail);
      }
      try {
        this.PerformOperation(19);
      } finally {
        this.userEmail.Clear();
      }
    }

    /// <summary>
    /// Reads a single access control (operation 23) and replaces the permissions list with it.
    /// </summary>
    public void ListPermissions(string folderId, string principalId) {
      this.CheckAccountSubdomain();
      this.CheckValuePresent(folderId, "Folder id must be set before calling this method.");
      this.CheckValuePresent(principalId, "User id must be set before calling this method.");
      this.itemId.Assign(folderId);
      this.userId.Assign(principalId);
      this.PerformOperation(23);
    }

    /// <summary>
    /// Lists the children of a folder (operation 6); includeDeleted comes from IncludeDeletedItems.
    /// The id is not checked for null or empty here.
    /// </summary>
    public void GetChildren(string folderId) {
      this.CheckAccountSubdomain();
      this.itemId.Assign(folderId);
      this.PerformOperation(6);
    }

    /// <summary>
    /// Issues GET /Shares with includeExpired and $expand=Settings (operation 14), then reloads the
    /// link list and fires one event per share.
    /// </summary>
    public void EnsureLocalFileExists() {
      this.CheckAccountSubdomain();
      this.PerformOperation(14);
    }

    /// <summary>
    /// Lists the items of a share with GET Shares(id)/items (operation 15), which reloads the item
    /// list.
    /// </summary>
    public void ListLinkItems(string id) {
      this.CheckAccountSubdomain();
      this.CheckValuePresent(id, "Link id must be set before calling this method.");
      this.linkId.Assign(id);
      this.PerformOperation(15);
    }

    /// <summary>
    /// Lists every access control of a folder (operation 24). An empty id is allowed, a null one is
    /// not.
    /// </summary>
    public void ListFolderPermissions(string folderId) {
      this.CheckAccountSubdomain();
      if (folderId == null)
        throw new MailProtocolException(202, "Folder id can not be null when calling this method.");

      this.itemId.Assign(folderId);
      this.PerformOperation(24);
    }

    /// <summary>
    /// Reads the account address book (operation 20) into the user list. The type parameter is sent
    /// only when ListUsersType is set.
    /// </summary>
    public void ValidateLocalFileReadable() {
      this.CheckAccountSubdomain();
      this.PerformOperation(20);
    }

    /// <summary>
    /// Moves or renames an item with a PATCH (operation 27). The Name field is included only when
    /// name is non-empty, while Parent is always sent.
    /// </summary>
    public void UpdateItem(string id, string parent, string name) {
      this.CheckAccountSubdomain();
      this.CheckValuePresent(id, "Item id must be set before calling this method.");
      if (parent == null)
        throw new MailProtocolException(202, "Parent id can not be null when calling this method.");

      this.itemId.Assign(id);
      this.parentId.Assign(parent);
      this.itemName.Assign(name);
      this.PerformOperation(27);
    }

    /// <summary>
    /// Runs a search (operation 25). skip and maxResults come from listStartIndex and
    /// searchPageSize, so repeated calls page through the results.
    /// </summary>
    public void SearchItems(string query) {
      this.CheckAccountSubdomain();
      this.searchQuery.Assign(query);
      this.PerformOperation(25);
    }

    /// <summary>
    /// Sends a request with a caller-chosen method, path and body. The path is appended to the v3
    /// base URL, and the [ITEMID]-style placeholders are still replaced.
    /// </summary>
    public void ExecuteRequest(string method, string path, string body) {
      this.CheckAccountSubdomain();
      if (method == null)
        throw new MailProtocolException(202, "Invalid HTTP Method.");
      // Only these six method names are accepted, compared with CompareOrdinal. Any other
      // non-empty value throws code 202.
      if (this.CompareOrdinal(method, "GET") == 0 ||
          this.CompareOrdinal(method, "POST") == 0 ||
          this.CompareOrdinal(method, "HEAD") == 0 ||
          this.CompareOrdinal(method, "PUT") == 0 ||
          this.CompareOrdinal(method, "DELETE") == 0 ||
          this.CompareOrdinal(method, "PATCH") == 0) {
        this.requestMethod.Assign(method);
      }
      else if (this.CompareOrdinal(method, "") == 0) {
        // An empty method string is treated as GET.
        this.requestMethod.Assign("GET");
      }
      else {
        throw new MailProtocolException(202, "Invalid HTTP Method.");
      }

      // A null or empty path is rejected because the URL would be only the base address.
      if (this.GetLength(path) == 0)
        throw new MailProtocolException(202, "RequestPath must not be empty.");
      this.requestUriPath.Assign(path);
      this.requestBody.AssignString(body);
      // Begins the transfer before operation 26 so that the response data can be processed through
      // the same path as other transfers.
      this.BeginTransferCore(false, -1L, false);
      this.PerformOperation(26);
      this.ProcessRequestData(this.data, false);
      // When the response state is set, the response text is passed to OnResponseReceived once
      // more after ProcessRequestData.
      if (this.GetResponseState()) {
        TextBuffer response = new TextBuffer();
        this.GetResponseText(response);
        this.OnResponseReceived(response);
      }
    }

    /// <summary>
    /// Sends a PATCH built from the ItemInfo already in the item list. A caller edits that entry,
    /// taken from an earlier listing, and then calls this with its id.
    /// </summary>
    public void RenameItem(string id) {
      this.CheckAccountSubdomain();
      this.CheckIdInList(id, 4);
      this.itemId.Assign(id);
      this.PerformOperation(4);
    }

    /// <summary>
    /// Sends a PATCH built from the LinkOptions already in the link list, so the link must have
    /// come from an earlier listing or lookup.
    /// </summary>
    public void UpdateLink(string id) {
      this.CheckAccountSubdomain();
      this.CheckIdInList(id, 12);
      this.linkId.Assign(id);
      this.PerformOperation(12);
    }

    /// <summary>
    /// Sends the permission at this index of the permissions list, read by an earlier listing, as a
    /// PATCH to Items(itemId)/AccessControls.
    /// </summary>
    public void UpdatePermission(int index, bool isRecursive) {
      this.CheckAccountSubdomain();
      if (!(index < this.permissions.Count))
        throw new MailProtocolException(202, "Invalid index.");
      this.recursive = isRecursive;
      this.permissionIndex = index;
      this.PerformOperation(22);
    }

    /// <summary>
    /// Sends a PATCH to Users(id) in which only the non-empty fields are written (operation 18). An
    /// empty argument leaves that field unchanged on the server.
    /// </summary>
    public void UpdateUser(string id, string firstName, string lastName, string email, string company) {
      this.CheckAccountSubdomain();
      this.CheckValuePresent(id, "User id must be set before calling this method.");
      this.userId.Assign(id);
      this.userFirstName.Assign(firstName);
      this.userLastName.Assign(lastName);
      this.userEmail.Assign(email);
      this.userCompany.Assign(company);
      this.PerformOperation(18);
    }

    /// <summary>
    /// Uploads data as fileName into the parent folder and returns the id that the upload response
    /// reports.
    /// </summary>
    public string UploadFile(string fileName, string parent) {
      string result = "";
      this.CheckAccountSubdomain();
      this.CheckValuePresent(fileName, "File name must be set before calling this method.");
      if (parent == null)
        throw new MailProtocolException(202, "Parent id can not be null when calling this method.");

      this.itemName.Assign(fileName);
      this.itemId.Assign(parent);
      this.PerformUpload();

      result = this.resultId.GetString();
      return result;
    }

    /* Events */
    private void AddItem(string path) {
      ItemInfo item = new ItemInfo();

      this.ReadItem(path, item);
      this.items.Add(item);

      this.FireItemList(item.GetId(), item.GetName(), item.GetPath(), item.GetCreationDate(),
        item.GetCreatorFirstName(), item.GetItemType(), item.GetParentId(), item.GetDescription(), item.GetExpirationDate(), item.GetCreatorLastName(), item.GetSize());
    }

    /// <summary>
    /// Share creation calls this with fireEvent false, so the created link is stored without firing
    /// an event. Link lookups and listings fire one.
    /// </summary>
    private void AddLink(string path, bool fireEvent) {
      LinkOptions share = new LinkOptions();
      this.ReadLink(path, share);
      this.links.Add(share);

      // The event carries the numeric share type and access level produced by ParseShareType and
      // ParseAccessLevel.
      if (fireEvent)
        this.FireLinkList(share.GetId(), share.GetTitle(), share.GetUri(), share.GetShareType(), share.GetAccessLevel(),
          share.GetExpirationDate(), share.GetCreationDate(), share.IsViewOnly(), share.GetMaxDownloads(), share.GetTotalDownloads(), share.GetNotifyOnUse());
    }

    /// <summary>
    /// Reads one user at path into a new UserInfo, appends it, then fires UserList.
    /// </summary>
    private void AddUser(string path) {
      UserInfo user = new UserInfo();
      this.ReadUser(path, user);
      this.users.Add(user);

      this.FireUserList(user.GetId(), user.GetFirstName(), user.GetLastName(), user.GetCompany(), user.GetEmail(), user.GetCreatedDate());
    }

    /// <summary>
    /// Reads one access control at path, appends it to the permissions list, then fires
    /// PermissionList.
    /// </summary>
    private void AddPermission(string path) {
      PermissionOptions info = new PermissionOptions();
      this.ReadPermission(path, info);
      this.permissions.Add(info);

      this.FirePermissionList(info.GetItemId(), info.GetPrincipalId(), info.GetCanDelete(), info.GetCanDownload(), info.GetCanManagePermissions(), info.GetCanUpload(), info.GetCanView(), info.GetIsOwner(), info.GetNotifyOnDownload(), info.GetNotifyOnUpload());
    }

    /// <summary>
    /// Same as AddItem, but uses the field names of search results, such as ItemID and DisplayName.
    /// </summary>
    private void AddSearchItem(string path) {
      ItemInfo item = new ItemInfo();
      this.ReadSearchItem(path, item);
      this.items.Add(item);

      this.FireItemList(item.GetId(), item.GetName(), item.GetPath(), item.GetCreationDate(),
          item.GetCreatorFirstName(), item.GetItemType(), item.GetParentId(), item.GetDescription(), item.GetExpirationDate(), item.GetCreatorLastName(), item.GetSize());
    }

    /* Private methods */
    private void CheckAccountSubdomain() {
      this.CheckValuePresent(this.accountSubdomain.GetString(), "AccountSubdomain must be specified before performing this operation.");
    }

    /// <summary>
    /// Operation 4 looks the id up among items and operation 12 among links. Any other operation,
    /// or an id that is not found, falls through to the throw.
    /// </summary>
    private void CheckIdInList(string id, int operation) {
      switch (operation) {
        case 4:
          if (this.FindItem(id) != null)
            return;
          break;
        case 12:
          if (this.FindLink(id) != null)
            return;
          break;
      }
      TextBuffer message = new TextBuffer();
      // The %s is replaced by the id. For example, the message reads Can't find id: "x1" in the
      // list.
      message.Format("Can't find id: \"%s\" in the list.", new object[] {id});
      throw new MailProtocolException(202, message.GetString());
    }

    /// <summary>
    /// Returns the first entry whose id matches by CompareOrdinal, or null for an empty id or no
    /// match.
    /// </summary>
    private ItemInfo FindItem(string id) {
      if (this.GetLength(id) == 0)
        return null;
      for (int i = 0; i < this.items.Count; i++) {
        ItemInfo item = (ItemInfo)this.items[i];
        if (this.CompareOrdinal(id, item.GetId()) == 0) {
          return item;
        }
      }
      return null;
    }

    private LinkOptions FindLink(string id) {
      if (this.GetLength(id) == 0)
        return null;
      for (int i = 0; i < this.links.Count; i++) {
        LinkOptions share = (LinkOptions)this.links[i];
        if (this.CompareOrdinal(id, share.GetId()) == 0) {
          return share;
        }
      }
      return null;
    }

    /// <summary>
    /// Accepts either the model type name or the lowercase short form. For example, "folder" and
    /// "ShareFile.Api.Models.Folder" both give 1.
    /// </summary>
    private int ParseItemType(string value) {
      if ((this.CompareOrdinal(value, "ShareFile.Api.Models.File") == 0) ||
          (this.CompareOrdinal(value, "file") == 0)) {
        return 0;
      } else if ((this.CompareOrdinal(value, "ShareFile.Api.Models.Folder") == 0) ||
          (this.CompareOrdinal(value, "folder") == 0)){
        return 1;
      } else if ((this.CompareOrdinal(value, "ShareFile.Api.Models.Link") == 0) ||
          (this.CompareOrdinal(value, "link") == 0)) {
        return 2;
      } else if ((this.CompareOrdinal(value, "ShareFile.Api.Models.Note") == 0) ||
          (this.CompareOrdinal(value, "note") == 0)) {
        return 3;
      } else if ((this.CompareOrdinal(value, "ShareFile.Api.Models.SymbolicLink") == 0) ||
          (this.CompareOrdinal(value, "symboliclink") == 0)) {
        return 4;
      }
      // Unknown values give 0, the same code as a file.
      return 0;
    }

    /// <summary>
    /// Maps "Send" to 0 and "Request" to 1; anything else gives 0.
    /// </summary>
    private int ParseShareType(string value) {
      if (this.CompareOrdinal(value, "Send") == 0)
        return 0;
      else if (this.CompareOrdinal(value, "Request") == 0)
        return 1;
      return 0;
    }

    /// <summary>
    /// Gives codes 0 to 3 in the order that BuildShareBody writes them back; unknown values give 0.
    /// </summary>
    private int ParseAccessLevel(string value) {
      if (this.CompareOrdinal(value, "Anonymous") == 0)
        return 0;
      else if (this.CompareOrdinal(value, "RequireUserInfo") == 0)
        return 1;
      else if (this.CompareOrdinal(value, "RequireLoginEmployeesAndClients") == 0)
        return 2;
      else if (this.CompareOrdinal(value, "RequireLoginEmployeesOnly") == 0)
        return 3;
      return 0;
    }


    /// <summary>
    /// The upload method is "streamed" when DeferRequest is set, which is also when fragments are
    /// posted, and "standard" otherwise.
    /// </summary>
    private string GetUploadMethod() {
      if (this.DeferRequest)
        return "streamed";
      return "standard";
    }

    /// <summary>
    /// Called with a null buffer and the temp file path for the whole-file hash, and with a
    /// fragment and an empty name for each block hash.
    /// </summary>
    private void ComputeMd5(ByteBuffer4 buffer, string fileName, TextBuffer hash) {
      this.ComputeFileHash("md5", fileName, buffer, this.data, false, false, hash);
    }

    /// <summary>
    /// Copies each field found under the given JSON path onto the item. HasPathWithSuffix locates
    /// the field and GetText or ReadLong reads it. Field names are matched with the case shown,
    /// such as id, path and Name.
    /// </summary>
    private void ReadItem(string path, ItemInfo item) {
      TextBuffer parentPath = new TextBuffer();
      if (this.HasPathWithSuffix(path, "CreatorFirstName")) {
        item.SetCreatorFirstName(this.GetText());
      }
      if (this.HasPathWithSuffix(path, "CreatorLastName")) {
        item.SetCreatorLastName(this.GetText());
      }

      if (this.HasPathWithSuffix(path, "CreationDate")) {
        item.SetCreationDate(this.GetText());
      }

      if (this.HasPathWithSuffix(path, "Description")) {
        item.SetDescription(this.GetText());
      }

      if (this.HasPathWithSuffix(path, "ExpirationDate")) {
        item.SetExpirationDate(this.GetText());
      }

      if (this.HasPathWithSuffix(path, "id")) {
        item.SetId(this.GetText());
      }

      if (this.HasPathWithSuffix(path, "Name")) {
        item.SetName(this.GetText());
      }

      if (this.HasPathWithSuffix(path, "path")) {
        item.SetPath(this.GetText());
      }

      if (this.HasPathWithSuffix(path, "odata.type")) {
        item.SetItemType(this.ParseItemType(this.GetText()));
      }

      if (this.HasPathWithSuffix(path, "FileSizeBytes")) {
        item.SetSize(this.ReadLong());
      }

      // The parent id is nested, so it is read from path + "Parent/" + "Id", for example
      // /json/value/[2]/Parent/Id.
      parentPath.Assign(path);
      parentPath.Append("Parent/");
      if (this.HasPathWithSuffix(parentPath.GetString(), "Id")) {
        item.SetParentId(this.GetText());
      }
    }

    /// <summary>
    /// Fills a LinkOptions from the share at path. Type and access level are converted to codes,
    /// and the flags are read with IsTrueLiteral.
    /// </summary>
    private void ReadLink(string path, LinkOptions share) {
      if (this.HasPathWithSuffix(path, "Id")) {
        share.SetId(this.GetText());
      }

      if (this.HasPathWithSuffix(path, "Uri")) {
        share.SetUri(this.GetText());
      }

      if (this.HasPathWithSuffix(path, "Title")) {
        share.SetTitle(this.GetText());
      }

      if (this.HasPathWithSuffix(path, "ShareType")) {
        share.SetShareType(this.ParseShareType(this.GetText()));
      }

      if (this.HasPathWithSuffix(path, "ShareAccessLevel")) {
        share.SetAccessLevel(this.ParseAccessLevel(this.GetText()));
      }

      if (this.HasPathWithSuffix(path, "CreationDate")) {
        share.SetCreationDate(this.GetText());
      }

      if (this.HasPathWithSuffix(path, "ExpirationDate")) {
        share.SetExpirationDate(this.GetText());
      }

      if (this.HasPathWithSuffix(path, "IsViewOnly")) {
        share.SetViewOnly(this.IsTrueLiteral());
      }

      if (this.HasPathWithSuffix(path, "MaxDownloads")) {
        share.SetMaxDownloads(this.ReadInt());
      }

      if (this.HasPathWithSuffix(path, "Settings/NotifyOnUse")) {
        share.SetNotifyOnUse(this.IsTrueLiteral());
      }

      if (this.HasPathWithSuffix(path, "TotalDownloads")) {
        share.SetTotalDownloads(this.ReadInt());
      }
    }

    /// <summary>
    /// Reads the permission flags, then splits the composite Id into item and principal ids.
    /// </summary>
    private void ReadPermission(string path, PermissionOptions info) {
      TextBuffer id = new TextBuffer();
      TextBuffer itemPart = new TextBuffer();
      TextBuffer principalPart = new TextBuffer();

      if (this.HasPathWithSuffix(path, "CanUpload")) {
        info.SetCanUpload(this.IsTrueLiteral());
      }

      if (this.HasPathWithSuffix(path, "CanDownload")) {
        info.SetCanDownload(this.IsTrueLiteral());
      }

      if (this.HasPathWithSuffix(path, "CanView")) {
        info.SetCanView(this.IsTrueLiteral());
      }

      if (this.HasPathWithSuffix(path, "CanDelete")) {
        info.SetCanDelete(this.IsTrueLiteral());
      }

      if (this.HasPathWithSuffix(path, "CanManagePermissions")) {
        info.SetCanManagePermissions(this.IsTrueLiteral());
      }

      if (this.HasPathWithSuffix(path, "NotifyOnDownload")) {
        info.SetNotifyOnDownload(this.IsTrueLiteral());
      }

      if (this.HasPathWithSuffix(path, "NotifyOnUpload")) {
        info.SetNotifyOnUpload(this.IsTrueLiteral());
      }

      if (this.HasPathWithSuffix(path, "IsOwner")) {
        info.SetIsOwner(this.IsTrueLiteral());
      }

      // The Id has the form that BuildPermissionBody writes, for example
      // "principalid=u1,itemid=f9".
      this.ReadValue(path, "Id", id);
      itemPart.Assign(id.GetString());
      principalPart.Assign(id.GetString());
      // The principal id is the slice between the first '=' and the first ','. For
      // "principalid=u1,itemid=f9" that is u1.
      principalPart.Slice(id.IndexOf('=') + 1, id.IndexOf(','));
      // The item id is everything after the last '=', which gives f9 in the same example.
      itemPart.SliceFrom(id.LastIndexOf('=') + 1);

      info.SetItemId(itemPart.GetString());
      info.SetPrincipalId(principalPart.GetString());
    }

    /// <summary>
    /// Same result type as ReadItem, but maps the search field names ItemID, DisplayName, Path,
    /// ItemType, Size and ParentID.
    /// </summary>
    private void ReadSearchItem(string path, ItemInfo item) {
      if (this.HasPathWithSuffix(path, "CreatorFirstName")) {
        item.SetCreatorFirstName(this.GetText());
      }
      if (this.HasPathWithSuffix(path, "CreatorLastName")) {
        item.SetCreatorLastName(this.GetText());
      }

      if (this.HasPathWithSuffix(path, "CreationDate")) {
        item.SetCreationDate(this.GetText());
      }

      if (this.HasPathWithSuffix(path, "ItemID")) {
        item.SetId(this.GetText());
      }

      if (this.HasPathWithSuffix(path, "DisplayName")) {
        item.SetName(this.GetText());
      }

      if (this.HasPathWithSuffix(path, "Path")) {
        item.SetPath(this.GetText());
      }

      if (this.HasPathWithSuffix(path, "ItemType")) {
        item.SetItemType(this.ParseItemType(this.GetText()));
      }

      if (this.HasPathWithSuffix(path, "Size")) {
        item.SetSize(this.ReadLong());
      }

      if (this.HasPathWithSuffix(path, "ParentID")) {
        item.SetParentId(this.GetText());
      }
    }

    /// <summary>
    /// Copies the id, names, company, email and created date of a user found under path.
    /// </summary>
    private void ReadUser(string path, UserInfo user) {
      if (this.HasPathWithSuffix(path, "Id")) {
        user.SetId(this.GetText());
      }

      if (this.HasPathWithSuffix(path, "FirstName")) {
        user.SetFirstName(this.GetText());
      }

      if (this.HasPathWithSuffix(path, "LastName")) {
        user.SetLastName(this.GetText());
      }

      if (this.HasPathWithSuffix(path, "Company")) {
        user.SetCompany(this.GetText());
      }

      if (this.HasPathWithSuffix(path, "Email")) {
        user.SetEmail(this.GetText());
      }

      if (this.HasPathWithSuffix(path, "CreatedDate")) {
        user.SetCreatedDate(this.GetText());
      }
    }

    /// <summary>
    /// Rebuilds the item list from an OData collection. odata.count sets how many entries are read,
    /// using 1-based indexes. For count 3 the paths are root + "value/[1]/" through root +
    /// "value/[3]/".
    /// </summary>
    private void ReadItems(string root) {
      this.items.Clear();
      TextBuffer path = new TextBuffer();
      TextBuffer count = new TextBuffer();
      // The count is read into a buffer and converted on each loop test; ReadPathValue leaves the
      // buffer empty when the field is absent.
      this.ReadValue(root, "odata.count", count);

      // Each entry is added and fired in order, so event order follows the response.
      for (int i = 0; i < count.ToInt(); i++) {
        path.Assign(root);
        path.Append("value/[");
        path.AppendInt(i + 1);
        path.Append("]/");
        this.AddItem(path.GetString());
      }
    }

    /// <summary>
    /// Same walk as ReadItems, but over shares, and with an event for each link.
    /// </summary>
    private void ReadLinks(string root) {
      this.links.Clear();
      TextBuffer path = new TextBuffer();
      TextBuffer count = new TextBuffer();
      this.ReadValue(root, "odata.count", count);

      for (int i = 0; i < count.ToInt(); i++) {
        path.Assign(root);
        path.Append("value/[");
        path.AppendInt(i + 1);
        path.Append("]/");
        this.AddLink(path.GetString(), true);
      }
    }

    /// <summary>
    /// Same walk as ReadItems, but over access controls.
    /// </summary>
    private void ReadPermissions(string root) {
      this.permissions.Clear();
      TextBuffer path = new TextBuffer();
      TextBuffer count = new TextBuffer();
      this.ReadValue(root, "odata.count", count);

      for (int i = 0; i < count.ToInt(); i++) {
        path.Assign(root);
        path.Append("value/[");
        path.AppendInt(i + 1);
        path.Append("]/");
        this.AddPermission(path.GetString());
      }
    }

    /// <summary>
    /// Search results are not an OData collection. The count comes from the Results node and
    /// entries are read from /json/Results/[n]/.
    /// </summary>
    private void ReadSearchResults() {
      this.items.Clear();
      TextBuffer path = new TextBuffer();
      this.SetAuthorizationValue("/json/Results");
      // After pointing at /json/Results, GetTotalBytes supplies the number of results.
      int count = this.GetTotalBytes();

      // When PartialResults is true, the skip offset advances by the page just read; for example,
      // skip 0 with 50 results becomes 50, so the next SearchItems call fetches the next page.
      // Otherwise the offset returns to 0.
      this.SetAuthorizationValue("/json/PartialResults");
      if (this.IsTrueLiteral())
        this.listStartIndex += count;
      else
        this.listStartIndex = 0;

      // Each result is read from a 1-based path such as /json/Results/[1]/.
      for (int i = 0; i < count; i++) {
        path.Assign("/json/");
        path.Append("Results/[");
        path.AppendInt(i + 1);
        path.Append("]/");
        this.AddSearchItem(path.GetString());
      }
    }

    /// <summary>
    /// Same walk as ReadItems, but fills the user list from the address book response.
    /// </summary>
    private void ReadUsers(string root) {
      this.users.Clear();

      TextBuffer path = new TextBuffer();
      TextBuffer count = new TextBuffer();
      this.ReadValue(root, "odata.count", count);

      for (int i = 0; i < count.ToInt(); i++) {
        path.Assign(root);
        path.Append("value/[");
        path.AppendInt(i + 1);
        path.Append("]/");
        this.AddUser(path.GetString());
      }
    }

    /// <summary>
    /// Drives an upload. It optionally transforms the data into a temp file, opens the upload with
    /// operation 7, then posts the content either in one request or fragment by fragment.
    /// Per-upload state is cleared afterwards.
    /// </summary>
    private void PerformUpload() {
      // A resume is a deferred (fragmented) upload whose StartByte is already past 0.
      bool resuming = this.DeferRequest && (this.StartByte > 0L);
      this.uploadSize = this.GetContentLength(this.data);

      bool usesTempFile = false;
      // When the base requires encryption, the data is transformed into a temp file and the upload
      // size becomes that file's length. On a resume the file from the earlier attempt is reused
      // rather than rewritten.
      if ((this.uploadSize > 0L) && base.IsEncryptionRequired()) {
        if (!resuming) {
          this.WriteLocalFileName(this.tempFilePath);
          this.TransformData(this.tempFilePath.GetString(), true, this.data, this.UploadStream);
        }
        usesTempFile = true;
        this.uploadSize = this.GetFileLength(this.tempFilePath.GetString());
      }

      this.ClearLogBuffers();
      this.LogEnabled = true;
      try {
        // The upload is opened only at the start. A resume skips operation 7 so that the stored
        // chunk URL is kept.
        if (this.StartByte == 0L) {
          this.PerformOperation(7);
        }
        // In deferred mode the whole-file MD5 is computed once, if not already known, and sent
        // with the last fragment. RunFragmentedTransfer then calls OnFragmentData for each
        // fragment.
        if (this.DeferRequest) {
          if (this.fileHash.Length() == 0) {
            this.ComputeMd5(null, this.tempFilePath.GetString(), this.fileHash);
          }
          this.RunFragmentedTransfer(this.uploadSize, this.data, this.tempFilePath.GetString());
        }
        else {
          this.PerformOperation(8);
        }
      } finally {
        // EndProgress is called here only for the single-request path.
        if (!this.DeferRequest)
          base.EndProgress();
        this.LogEnabled = false;
      }
      // The temp file is deleted only after the transfer, whether it succeeded or not, because
      // fragments are read from it.
      if (usesTempFile) {
        DeleteFileQuietly(tempFilePath.GetString());
        tempFilePath.Clear();
      }
      // The chunk buffer, hashes, last-chunk flag and size are reset so that the next upload does
      // not inherit them.
      CompleteTransfer();
      this.chunkData.Clear();
      this.blockHash.Clear();
      this.fileHash.Clear();
      this.isLastChunk = false;
      this.uploadSize = 0L;
    }

    /// <summary>
    /// Posts one fragment as operation 8 and advances StartByte by its length. The order matters
    /// because BuildUrl reads chunkIndex, StartByte and isLastChunk before StartByte moves.
    /// </summary>
    protected internal override void OnFragmentData(ByteBuffer4 fragment, long totalLength) {
      // For example, with FragmentSize 4 MiB and StartByte 8 MiB the index is 2.
      this.chunkIndex = (int)(this.StartByte / this.FragmentSize);

      // If total 10 MiB and StartByte 8 MiB, the remaining 2 MiB fits in one fragment, so this
      // post carries finish=true and the file hash.
      if (totalLength - this.StartByte <= this.FragmentSize) {
        this.isLastChunk = true;
      }
      this.ComputeMd5(fragment, "", this.blockHash);
      this.chunkData.Assign(fragment.ToArray());
      // chunkData is set just before the post so that PrepareChunk sends this fragment rather than
      // the whole file.
      this.PerformOperation(8);
      this.StartByte += fragment.Length();
    }

    /// <summary>
    /// Empties the result fields of an operation before its request, so a request that returns no
    /// value leaves them empty rather than stale.
    /// </summary>
    private void ClearResults(int operation) {
      switch (operation) {
        case 1:
        case 2:
        case 8:
        case 16:
          this.resultId.Clear();
          break;
        case 10:
        case 29:
        case 30:
        case 31:
          this.shareUri.Clear();
          break;
        case 7:
          this.chunkUri.Clear();
          this.resumeUri.Clear();
          break;
        case 9:
          this.data.Clear();
          break;
        case 28:
          this.downloadSize = 0L;
          break;
      }
    }

    /// <summary>
    /// Builds the request URL into url. ExtraHeaders is used here as the list of query parameters
    /// and is written out at the end as the query string.
    /// </summary>
    private void BuildUrl(int operation, TextBuffer url) {
      // Cleared first because every operation adds its own parameters.
      this.ExtraHeaders.Clear();
      int queryStart;
      // Chunk posts go to the URL returned when the upload was opened, and metadata pairs are not
      // added to them.
      if (operation == 8) {
        if (this.GetLength(this.resumeUri.GetString()) != 0) {
          url.Assign(this.resumeUri.GetString());
        }
        else {
          url.Assign(this.chunkUri.GetString());
        }
      }
      else {
        // Every other operation starts from the v3 base template; placeholders are replaced
        // further down.
        url.Assign("https://[SUBDOMAIN].sf-api.com/sf/v3");
        for (int i = 0; i < metadata.Count; i++) {
          TextPair pair = (TextPair)this.metadata[i];
          this.AddExtraHeader(pair.GetName(), pair.GetValue());
        }
      }

      /* handle custom query */
      queryStart = url.IndexOf('?');
      // Any query already in the URL is moved into the parameter list. For example,
      // "…/chunk?id=ab" is cut at '?', id=ab is added, and it is written back before fmt=json and
      // the other chunk parameters.
      if (queryStart > -1) {
        StringList2 parameters = new StringList2();
        this.SplitValues(url.SubstringFrom(queryStart + 1), "&", parameters);
        url.Slice(0, queryStart); //remove it from url
        TextBuffer name = new TextBuffer();
        TextBuffer value = new TextBuffer();
        for (int i = 0; i < parameters.GetCount(); i++) {
          name.Assign(parameters.GetItem(i));
          int separator = name.IndexOf('=');
          // A pair with nothing after '=' gets an empty value, so "a=" becomes a=.
          if ((separator > 0) && (separator < name.Length() - 1)) {
            value.Assign(name.SubstringFrom(separator + 1));
          }
          else {
            value.Clear();
          }
          name.Slice(0, separator);
          this.AddExtraHeader(name.GetString(), value.GetString());
        }
      }

      // Appends the resource path for the operation and adds its query parameters; the
      // placeholders are filled in afterwards.
      switch (operation) {
        case 1:
          url.Append("/Items([ITEMID])/Copy");
          this.AddExtraHeader("targetid", this.parentId.GetString());
          break;
        case 2:
          url.Append("/Items([ITEMID])/Folder");
          break;
        case 3:
        case 4:
          url.Append("/Items([ITEMID])");
          this.AddExtraHeader("forceSync", this.forceSync ? "true" : "false");
          break;
        case 5:
          // Operation 5 addresses the item by id when one is set, and otherwise looks it up by
          // path.
          if (this.itemId.Length() != 0) {
            url.Append("/Items([ITEMID])");
            this.AddExtraHeader("includeDeleted", this.includeDeletedItems ? "true" : "false");
          }
          else {
            url.Append("/Items/ByPath");
            this.AddExtraHeader("path", this.itemPath.GetString());
          }
          break;
        case 6:
          url.Append("/Items([ITEMID])/Children");
          this.AddExtraHeader("includeDeleted", this.includeDeletedItems ? "true" : "false");
          break;
        case 7:
          url.Append("/Items([ITEMID])/Upload");
          this.AddExtraHeader("method", this.GetUploadMethod());
          this.AddExtraHeader("canResume", this.DeferRequest ? "true" : "false");
          this.AddExtraHeader("fileName", this.itemName.GetString());
          this.AddExtraHeaderLong("fileSize", this.uploadSize);
          this.AddExtraHeader("raw", "true");
          this.AddExtraHeader("overwrite", this.Overwrite ? "true" : "false");
          break;
        case 8:
          this.AddExtraHeader("fmt", "json");
          // Fragmented posts describe the block: index, byte offset, MD5 of the block, and whether
          // it is last. The whole-file hash is added only when it is non-empty.
          if (this.DeferRequest) {
            this.AddExtraHeaderInt("index", this.chunkIndex);
            this.AddExtraHeaderLong("byteOffset", this.StartByte);
            this.AddExtraHeader("hash", this.blockHash.GetString());
            this.AddExtraHeader("finish", this.isLastChunk ? "true" : "false");
            this.AddExtraHeaderIfValid("filehash", this.isLastChunk ? this.fileHash.GetString() : "");
          }
          break;
        case 9:
          url.Append("/Items([ITEMID])/Download");
          break;
        case 10:
        case 29:
          url.Append("/Shares");
          this.AddExtraHeader("notify", this.link.GetNotifyOnUse() ? "true" : "false");
          break;
        case 13:
          url.Append("/Shares([LINKID])");
          this.AddExtraHeader("includeExpired", this.includeExpiredLinks ? "true" : "false");
          this.AddExtraHeader("$expand", "Settings");
          break;
        case 11:
          url.Append("/Shares([LINKID])");
          break;
        case 30:
          url.Append("/Shares/Send");
          this.AddExtraHeader("notify", this.link.GetNotifyOnUse() ? "true" : "false");
          break;
        case 14:
          url.Append("/Shares");
          this.AddExtraHeader("includeExpired", this.includeExpiredLinks ? "true" : "false");
          this.AddExtraHeader("$expand", "Settings");
          break;
        case 15:
          url.Append("/Shares([LINKID])/items");
          break;
        case 31:
          url.Append("/Shares/Request");
          this.AddExtraHeader("notify", this.link.GetNotifyOnUse() ? "true" : "false");
          break;
        case 12:
          url.Append("/Shares([LINKID])");
          break;
        case 16:
          url.Append("/Users");
          break;
        case 17:
          url.Append("/Users([USERID])");
          this.AddExtraHeader("completely", this.deleteUserCompletely ? "true" : "false");
          break;
        case 18:
          url.Append("/Users([USERID])");
          break;
        case 19:
          if (this.GetLength(this.userEmail.GetString()) == 0) {
            url.Append("/Users([USERID])");
          }
          else {
            url.Append("/Users");
            this.AddExtraHeader("emailaddress", this.userEmail.GetString());
          }
          break;
        case 20:
          url.Append("/Accounts/AddressBook");
          this.AddExtraHeaderIfValid("type", this.listUsersType.GetString());
          break;
        case 21:
        case 22:
          url.Append("/Items([ITEMID])/AccessControls");
          this.AddExtraHeader("recursive", this.recursive ? "true" : "false");
          break;
        case 23:
        case 32:
          url.Append("/AccessControls(principalid=[USERID],itemid=[ITEMID])");
          break;
        case 24:
          url.Append("/Items([ITEMID])/AccessControls");
          break;
        case 25:
          url.Append("/Items/Search");
          this.AddExtraHeader("query", this.searchQuery.GetString());
          this.AddExtraHeaderInt("skip", this.listStartIndex);
          if (this.searchPageSize > 0)
            this.AddExtraHeaderInt("maxResults", this.searchPageSize);
          break;
        case 26:
          url.Append(this.requestUriPath.GetString());
          break;
        case 27:
          url.Append("/Items([ITEMID])");
          break;
        case 28:
          url.Append("/Items([ITEMID])");
          break;
        case 33:
          url.Append("/Items([ITEMID])/BulkDelete");
          this.AddExtraHeader("deletePermanently", this.deleteChildItemsPermanently ? "true" : "false");
          this.AddExtraHeader("forceSync", this.forceSync ? "true" : "false");
          break;
      }

      // Placeholders are replaced after the path is appended, so they also work inside a custom
      // path from ExecuteRequest.
      url.Replace("[SUBDOMAIN]", this.accountSubdomain.GetString());
      url.Replace("[ITEMID]", this.itemId.GetString());
      url.Replace("[LINKID]", this.linkId.GetString());
      url.Replace("[USERID]", this.userId.GetString());

      // Writes the parameters as the query string, starting with '?' and then '&'. Names are
      // always URL-encoded.
      for (int i = 0; i < ExtraHeaders.Count; i++) {
        TextPair pair = (TextPair)this.ExtraHeaders[i];
        url.AppendChar((i > 0) ? '&' : '?');
        url.AppendUrlEncoded(pair.GetName());
        url.AppendChar('=');
        // Chunk post values are appended as they are, so the parameters copied from the chunk URL
        // are not encoded a second time.
        if (operation == 8) {
          url.Append(pair.GetValue());
        }
        else {
          url.AppendUrlEncoded(pair.GetValue());
        }
      }

    }

    /// <summary>
    /// Sets the body of the request for each operation. Operations that build their body in
    /// requestBody send it only when it is non-empty, and the others send the text built here.
    /// </summary>
    private void BuildRequestBody(int operation) {
      TextBuffer body = new TextBuffer();
      ItemInfo item = null;
      LinkOptions share = null;
      PermissionOptions access = null;

      switch (operation) {
        case 2:
          body.Append("{\r\n");
          body.Append("\"name\":\"");
          body.Append(this.folderName.GetString());
          body.Append("\"\r\n}");
          this.SetPostData(Base64Util.GetBytes(body.GetString()));
          break;
        case 33:
          // Writes the ids as a JSON string array; for "a,b" the body is ["a","b"].
          body.Append("[");
          for (int i = 0; i < this.itemIds.GetCount(); i++) {
            body.Append("\"");
            body.Append(this.itemIds.GetItem(i));
            body.Append("\"");
            if (i != this.itemIds.GetCount() - 1) {
              body.Append(",");
            }
          }
          body.Append("]");
          this.SetPostData(Base64Util.GetBytes(body.GetString()));
          break;
        case 8:
          // The chunk body is the current fragment, or the whole file when no fragment is set.
          this.PrepareChunk(this.uploadSize, this.tempFilePath.GetString());
          if (this.requestBody.Length() > 0)
            this.SetPostData(this.requestBody.ToArray());
          break;
        case 4:
          // The item is looked up from the stored list. RenameItem has already checked that it
          // exists.
          item = this.FindItem(this.itemId.GetString());
          body.Append("{\r\n");
          body.Append("\"Name\":\"");
          body.Append(item.GetName());
          body.Append("\",\r\n\"Description\":\"");
          body.Append(item.GetDescription());
          body.Append("\",\r\n\"ExpirationDate\":\"");
          body.Append(item.GetExpirationDate());
          body.Append("\",\r\n\"Parent\":{\r\n \"Id\":\"");
          body.Append(item.GetParentId());
          body.Append("\"\r\n}\r\n}");
          this.SetPostData(Base64Util.GetBytes(body.GetString()));
          break;
        case 10:
          share = this.link;
          this.BuildShareBody(0, false, share);
          if (this.requestBody.Length() > 0)
            this.SetPostData(this.requestBody.ToArray());
          break;
        case 30:
          share = this.link;
          this.BuildShareBody(0, true, share);
          if (this.requestBody.Length() > 0)
            this.SetPostData(this.requestBody.ToArray());
          break;
        case 29:
          share = this.link;
          this.BuildShareBody(1, false, share);
          if (this.requestBody.Length() > 0)
            this.SetPostData(this.requestBody.ToArray());
          break;
        case 31:
          share = this.link;
          this.BuildShareBody(1, true, share);
          if (this.requestBody.Length() > 0)
            this.SetPostData(this.requestBody.ToArray());
          break;
        case 12:
          // The link is looked up from the stored list. UpdateLink has already checked that it
          // exists.
          share = this.FindLink(this.linkId.GetString());
          body.Append("{\r\n");
          body.Append("\"Title\":\"");
          body.Append(share.GetTitle());
          body.Append("\",\r\n\"ShareAccessLevel\":\"");
          body.AppendInt(share.GetAccessLevel());
          body.Append("\",\r\n\"ExpirationDate\":\"");
          body.Append(share.GetExpirationDate());
          body.Append("\",\r\n\"IsViewOnly\":\"");
          body.Append(share.IsViewOnly() ? "true" : "false");
          body.Append("\",\r\n\"NotifyOnUse\":\"");
          body.Append(share.GetNotifyOnUse() ? "true" : "false");
          body.Append("\",\r\n\"MaxDownloads\":\"");
          body.AppendInt(share.GetMaxDownloads());
          body.Append("\"\r\n}");
          this.SetPostData(Base64Util.GetBytes(body.GetString()));
          break;
        case 16:
          // Each %s is filled in order with the first name, last name, email and company of
          // newUser.
          body.AppendFormat("{\r\n\"FirstName\":\"%s\",\r\n\"LastName\":\"%s\",\r\n\"Email\":\"%s\",\r\n\"Company\":\"%s\"}",
            new object[] {
              this.newUser.GetFirstName(), this.newUser.GetLastName(), this.newUser.GetEmail(), this.newUser.GetCompany()
            });
          this.SetPostData(Base64Util.GetBytes(body.GetString()));
          break;
        case 18:
          // Builds operation 18's body with the JSON writer, adding only the fields that are set.
          this.ConfigurePrimary();
          base.primaryWriter.StartObject();
          if (this.userFirstName.Length() != 0)
            this.WriteString("FirstName", this.userFirstName.GetString());
          if (this.userLastName.Length() != 0)
            this.WriteString("LastName", this.userLastName.GetString());
          if (this.userEmail.Length() != 0)
            this.WriteString("Email", this.userEmail.GetString());
          if (this.userCompany.Length() != 0)
            this.WriteString("Company", this.userCompany.GetString());
          base.primaryWriter.EndObject();
          body.Append(base.primaryWriter.GetOutput());
          this.SetPostData(Base64Util.GetBytes(body.GetString()));
          break;
        case 21:
          access = this.permission;
          this.BuildPermissionBody(body, access, true);
          this.SetPostData(Base64Util.GetBytes(body.GetString()));
          break;
        case 22:
          // Uses the permission read by an earlier listing, at the index that UpdatePermission
          // checked.
          access = (PermissionOptions)this.permissions[permissionIndex];
          this.BuildPermissionBody(body, access, false);
          this.SetPostData(Base64Util.GetBytes(body.GetString()));
          break;
        case 26:
          if (this.requestBody.Length() > 0)
            this.SetPostData(this.requestBody.ToArray());
          break;
        // Name is written only when given; Parent is always written, with an empty id if parentId
        // is empty.
        case 27:
          body.Append("{\r\n");
          if (this.itemName.Length() > 0) {
            body.Append("\"Name\":\"");
            body.Append(this.itemName.GetString());
            body.Append("\",");
          }
          body.Append("\r\n\"Parent\":{\r\n \"Id\":\"");
          body.Append(this.parentId.GetString());
          body.Append("\"\r\n}\r\n}");
          this.SetPostData(Base64Util.GetBytes(body.GetString()));
          break;
        // Operations without a body of their own, such as GET and DELETE, set empty post data,
        // which also replaces any body left from an earlier request.
        default:
          this.SetPostData(Base64Util.GetBytes(body.GetString()));
          break;
      }
    }

    /// <summary>
    /// Maps each operation code to its HTTP method; an unlisted code falls back to GET.
    /// </summary>
    private void GetHttpMethod(int operation, TextBuffer method) {
      switch (operation) {
        case 1:
          method.Assign("POST");
          break;
        case 2:
          method.Assign("POST");
          break;
        case 3:
          method.Assign("DELETE");
          break;
        case 4:
          method.Assign("PATCH");
          break;
        case 5:
          method.Assign("GET");
          break;
        case 6:
          method.Assign("GET");
          break;
        case 7:
          method.Assign("POST");
          break;
        case 8:
          method.Assign("POST");
          break;
        case 9:
          method.Assign("GET");
          break;
        case 10:
          method.Assign("POST");
          break;
        case 13:
          method.Assign("GET");
          break;
        case 11:
          method.Assign("DELETE");
          break;
        case 12:
          method.Assign("PATCH");
          break;
        case 14:
          method.Assign("GET");
          break;
        case 15:
          method.Assign("GET");
          break;
        case 16:
          method.Assign("POST");
          break;
        case 17:
          method.Assign("DELETE");
          break;
        case 18:
          method.Assign("PATCH");
          break;
        case 19:
          method.Assign("GET");
          break;
        case 20:
          method.Assign("GET");
          break;
        case 21:
          method.Assign("POST");
          break;
        case 22:
          method.Assign("PATCH");
          break;
        case 23:
          method.Assign("GET");
          break;
        case 32:
          method.Assign("DELETE");
          break;
        case 24:
          method.Assign("GET");
          break;
        case 25:
          method.Assign("GET");
          break;
        // Custom requests use the method checked and stored by ExecuteRequest.
        case 26:
          method.Assign(this.requestMethod.GetString());
          break;
        case 27:
          method.Assign("PATCH");
          break;
        case 28:
          method.Assign("GET");
          break;
        case 29:
          method.Assign("POST");
          break;
        case 30:
          method.Assign("POST");
          break;
        case 31:
          method.Assign("POST");
          break;
        case 33:
          method.Assign("POST");
          break;
        default:
          method.Assign("GET");
          break;
      }
    }

    /// <summary>
    /// Sends the request with the matching base call. On a protocol error it builds a readable
    /// message; on success it passes a JSON response to OnResponseReceived before PerformOperation
    /// reads fields from /json/ paths.
    /// </summary>
    private void SendHttpRequest(TextBuffer method, string url) {
      TextBuffer contentType = new TextBuffer();
      TextBuffer response = new TextBuffer();
      try {
        try {
          if (method.EqualsIgnoreCase("GET")) {
            this.Get(url);
          }
          else if (method.EqualsIgnoreCase("POST")) {
            ((HttpComponent)this).Post(url);
          }
          else if (method.EqualsIgnoreCase("PUT")) {
            ((HttpComponent)this).Put(url);
          }
          else if (method.EqualsIgnoreCase("DELETE")) {
            this.Delete(url);
          }
          else if (method.EqualsIgnoreCase("HEAD")) {
            ((HttpComponent)this).Head(url);
          }
          else if (method.EqualsIgnoreCase("PATCH")) {
            // PATCH is sent through the Put call after SetRedirectUrl is given "PATCH". The
            // finally block below sets it back to "" so later requests are not affected.
            this.SetRedirectUrl("PATCH");
            ((HttpComponent)this).Put(url);
          }
        } catch (MailProtocolException ex) {
          // Builds the error message from the response body. For a JSON body the message is
          // "code:" followed by the message field; otherwise it is the whole body text.
          TextBuffer message = new TextBuffer();
          this.ConfigureSecondary();
          this.GetResponseText(response);
          if (response.Length() != 0) {
            if (contentType.Contains("application/json")) {
              this.secondaryWriter.SetInput(response.GetString());
              this.secondaryWriter.Parse();
              TextBuffer code = new TextBuffer();
              this.secondaryWriter.SetXPath("/json/code");
              code.Assign(this.secondaryWriter.GetValue());
              if (code.Length() > 0) {
                message.Assign(code.GetString());
                message.AppendChar(':');
              }
              code.Clear();
              this.secondaryWriter.SetXPath("/json/message");
              message.Append(this.secondaryWriter.GetValue());
            } else {
              message.Assign(response.GetString());
            }
          }
          // When no message could be built, the original exception is rethrown; otherwise the
          // error is raised with code 600 and the built text.
          if (message.Length() == 0) {
            throw ex;
          }
          throw new MailProtocolException(600, message.GetString());
        }
      } finally {
        // Runs whether the request succeeded or failed.
        this.SetRedirectUrl("");
      }
      // The content type is read after the request completes, and only JSON responses are handed
      // to OnResponseReceived.
      contentType.Assign(this.GetReturnedContentType());
      if (contentType.Contains("application/json")) {
        this.GetResponseText(response);
        this.OnResponseReceived(response);
      }
      // Log buffers are kept only while LogEnabled is set, which upload and download turn on
      // around their transfers.
      if (!this.LogEnabled)
        this.ClearLogBuffers();
      this.LogTransferDetails();
    }

    /// <summary>
    /// Fills requestBody for a chunk post. It uses the pending fragment if there is one; otherwise
    /// it starts progress for the full size and loads the file.
    /// </summary>
    private void PrepareChunk(long size, string fileName) {
      this.requestBody.Clear();
      // When the file cannot be loaded, requestBody stays empty, and BuildRequestBody then sets no
      // post data.
      if (this.chunkData.Length() > 0) {
        this.requestBody.Assign(this.chunkData.ToArray());
      }
      else {
        this.BeginFragmentProgress(size);
        bool loaded = this.TryTransferFile(fileName);
        if (loaded) {
          this.requestBody.Assign(this.data.ToArray());
        }
      }
    }

    /// <summary>
    /// Writes a share request body into requestBody. shareType 0 (Send) lists items and 1 (Request)
    /// names a folder; sendEmail adds recipients, subject and body for the Send and Request
    /// endpoints.
    /// </summary>
    private void BuildShareBody(int shareType, bool sendEmail, LinkOptions share) {
      this.requestBody.Clear();
      this.requestBody.Append("{\r\n");
      this.requestBody.Append("\"ShareType\":\"");
      this.requestBody.Append((shareType == 0) ? "Send" : "Request");
      this.requestBody.Append("\",\r\n");

      if (shareType == 0) {
        this.requestBody.Append("\"Items\":[");
        for (int i = 0; i < this.itemIds.GetCount(); i++) {
          // The email endpoints take plain id strings, for example "Items":["a","b"], while plain
          // share creation takes objects such as [{"Id":"a"},{"Id":"b"}].
          this.requestBody.Append(sendEmail ? "\"" : "{\"Id\":\"");
          this.requestBody.Append(this.itemIds.GetItem(i));
          if (i == this.itemIds.GetCount() - 1) {
            this.requestBody.Append(sendEmail ? "\"],\r\n" : "\"}],\r\n");
          }
          else {
            this.requestBody.Append(sendEmail ? "\"," : "\"},\r\n");
          }
        }
      }
      else if (shareType == 1) {
        if (sendEmail) {
          this.requestBody.Append("\"FolderId\":\"");
          this.requestBody.Append(this.parentId.GetString());
          this.requestBody.Append("\",\r\n");
        }
        else {
          this.requestBody.Append("\"Parent\":{\"Id\":\"");
          this.requestBody.Append(this.parentId.GetString());
          this.requestBody.Append("\"},\r\n");
        }
      }

      // Recipients follow the same join pattern; ["x@y","z@w"] becomes "Emails":["x@y","z@w"].
      if (sendEmail) {
        this.requestBody.Append("\"Emails\":[");
        for (int i = 0; i < this.recipients.GetCount(); i++) {
          this.requestBody.Append("\"");
          this.requestBody.Append(this.recipients.GetItem(i));
          this.requestBody.Append("\"");
          if (i == this.recipients.GetCount() - 1) {
            this.requestBody.Append("],\r\n");
          }
          else {
            this.requestBody.Append(",");
          }
        }

        this.requestBody.Append("\"Subject\":\"");
        // Subject and body pass through EscapeString before being placed inside the JSON quotes.
        this.requestBody.Append(ProcessingEngine.EscapeString(this.emailSubject.GetString(), false, false));
        this.requestBody.Append("\",\r\n\"Body\":\"");
        this.requestBody.Append(ProcessingEngine.EscapeString(this.emailBody.GetString(), false, false));
        this.requestBody.Append("\",\r\n");
      }
      // Title and ExpirationDate are written only when they are non-empty.
      if (this.GetLength(share.GetTitle()) != 0) {
        this.requestBody.Append("\"Title\":\"");
        this.requestBody.Append(share.GetTitle());
        this.requestBody.Append("\",\r\n");
      }
      if (this.GetLength(share.GetExpirationDate()) != 0) {
        this.requestBody.Append("\"ExpirationDate\":\"");
        this.requestBody.Append(share.GetExpirationDate());
        this.requestBody.Append("\",\r\n");
      }
      // Writes the access level code back as the name that ParseAccessLevel reads, for example 2
      // gives RequireLoginEmployeesAndClients.
      this.requestBody.Append("\"ShareAccessLevel\":\"");
      switch (share.GetAccessLevel()) {
        case 0:
          this.requestBody.Append("Anonymous");
          break;
        case 1:
          this.requestBody.Append("RequireUserInfo");
          break;
        case 2:
          this.requestBody.Append("RequireLoginEmployeesAndClients");
          break;
        case 3:
          this.requestBody.Append("RequireLoginEmployeesOnly");
          break;
      }
      this.requestBody.Append("\",\r\n");

      // View-only shares add a ShareAccessRight object with type ViewOnline.
      if (share.IsViewOnly()) {
        this.requestBody.Append("\"ShareAccessRight\":{\"ShareAccessRightType\":\"ViewOnline\"},\r\n");
      }

      this.requestBody.Append("\"MaxDownloads\":\"");
      this.requestBody.AppendInt(share.GetMaxDownloads());
      this.requestBody.Append("\"\r\n}");
    }

    /// <summary>
    /// Writes an access control body. For a new permission the principal and item ids come from the
    /// request fields; for an update they come from the stored entry.
    /// </summary>
    private void BuildPermissionBody(TextBuffer body, PermissionOptions info, bool isNew) {
      body.Clear();
      // The Id is composed as principalid=U,itemid=I, which is the form ReadPermission splits.
      body.AppendFormat("{\r\n\"Principal\":{\"Id\":\"%s\"},\r\n\"Id\":\"principalid=%s,itemid=%s\",\r\n", new object[] {
        isNew ? this.userId.GetString() : info.GetPrincipalId(), isNew ? this.userId.GetString() : info.GetPrincipalId(), isNew ? this.itemId.GetString() : info.GetItemId()
      });

      body.AppendFormat("\"CanUpload\":\"%s\",\r\n\"CanDownload\":\"%s\",\r\n\"CanView\":\"%s\",\r\n\"CanDelete\":\"%s\",\r\n\"CanManagePermissions\":\"%s\"", new object[] {
        info.GetCanUpload() ? "true" : "false", info.GetCanDownload() ? "true" : "false", info.GetCanView() ? "true" : "false",
        info.GetCanDelete() ? "true" : "false", info.GetCanManagePermissions() ? "true" : "false"
      });
      body.AppendFormat(",\r\n\"NotifyOnUpload\":\"%s\",\r\n\"NotifyOnDownload\":\"%s\"", new object[] {
        info.GetNotifyOnUpload() ? "true" : "false", info.GetNotifyOnDownload() ? "true" : "false"
      });
      // The Message field is added only when CreatePermissionNotify is on.
      if (createPermissionNotify) {
        body.Append(",\r\n\"Message\":\"");
        body.Append(this.createPermissionNotifyMessage.GetString());
        body.Append("\"");
      }
      body.Append("}");
    }

    /// <summary>
    /// Joins root and name by plain concatenation, so root must end with '/', as in "/json/" +
    /// "odata.count".
    /// </summary>
    private void ReadValue(string root, string name, TextBuffer value) {
      TextBuffer path = new TextBuffer();
      path.Append(root);
      path.Append(name);
      this.ReadPathValue(path.GetString(), value);
    }

    /// <summary>
    /// Clears the target first, so a missing field yields an empty value.
    /// </summary>
    private void ReadPathValue(string path, TextBuffer value) {
      value.Clear();
      if (base.HasPath(path)) {
        value.Assign(this.GetText());
      }
    }

    /// <summary>
    /// Runs one request end to end: token, clearing results, URL, body, method, send, then parsing
    /// the response for the operation. The order matters because ClearResults must run before the
    /// send and the body builders rely on fields set by the caller.
    /// </summary>
    private void PerformOperation(int operation) {
      TextBuffer url = new TextBuffer();
      TextBuffer method = new TextBuffer();

      // An OAuth token is installed only when OAuth is ready and no Authorization value was set
      // directly. With auto refresh on, the token is renewed first.
      if (oauth.IsRequestReady() && (this.authorization.Length() == 0)) {
        if (oauth.IsAutoRefresh())
          oauth.Authorize(false);

        this.ScratchBuffer.Assign(oauth.GetAccessToken());
        this.ScratchBuffer.Trim();
        base.SetAuthorization(ScratchBuffer.GetString());
      }

      // Results are cleared before sending, so a failed request does not leave the previous call's
      // values in place.
      this.ClearResults(operation);
      this.BuildUrl(operation, url);
      this.BuildRequestBody(operation);
      this.GetHttpMethod(operation, method);
      this.SendHttpRequest(method, url.GetString());

      // Reads the fields that each operation returns from the JSON response into result fields or
      // lists.
      switch (operation) {
        case 1:
          this.ReadPathValue("/json/id", this.resultId);
          break;
        case 2:
          this.ReadPathValue("/json/id", this.resultId);
          break;
        // A single-object response is read from the root and replaces the list, so it ends up with
        // one entry.
        case 5:
          this.items.Clear();
          this.AddItem("/json/");
          break;
        case 6:
          this.ReadItems("/json/");
          break;
        // The chunk URL is always kept for posting. It is copied to resumeUri only for deferred
        // uploads, which can be resumed.
        case 7:
          this.ReadPathValue("/json/ChunkUri", this.chunkUri);
          if (this.DeferRequest)
            this.ReadPathValue("/json/ChunkUri", this.resumeUri);
          break;
        case 8:
          this.ReadPathValue("/json/value/[1]/id", this.resultId);
          break;
        // Share creation stores the returned link without an event and keeps its Uri as the
        // result.
        case 10:
        case 29:
        case 30:
        case 31:
          this.links.Clear();
          this.AddLink("/json/", false);
          this.ReadPathValue("/json/Uri", this.shareUri);
          break;
        case 13:
          this.links.Clear();
          this.AddLink("/json/", true);
          break;
        case 14:
          this.ReadLinks("/json/");
          break;
        case 15:
          this.ReadItems("/json/");
          break;
        case 16:
          this.ReadPathValue("/json/id", this.resultId);
          break;
        case 19:
          this.users.Clear();
          this.AddUser("/json/");
          break;
        case 20:
          this.ReadUsers("/json/");
          break;
        case 23:
          this.permissions.Clear();
          this.AddPermission("/json/");
          break;
        case 24:
          this.ReadPermissions("/json/");
          break;
        case 25:
          this.ReadSearchResults();
          break;
        // The reported FileSizeBytes becomes the download size that DownloadItem then uses.
        case 28:
          this.ReadPathValue("/json/FileSizeBytes", this.ScratchBuffer);
          this.downloadSize = this.ScratchBuffer.ToLong();
          break;
      }

      // Transfers of chunk posts and download content are ended by PerformUpload and DownloadItem,
      // so they are skipped here.
      if ((operation != 9) && (operation != 8))
        CompleteTransfer();
    }

    /* Event delegates */
    protected internal override void SendRequestRaw(string method, int action, byte[] body, int length, bool isLast) {
    }

    /// <summary>
    /// Left empty; SendHttpRequest builds its own error messages from the response.
    /// </summary>
    protected internal override void OnResponseError(TextBuffer response) {
    }

    /// <summary>
    /// Each event is forwarded to the owner only when it implements the event interface.
    /// </summary>
    public override void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
      if (eventSink != null) {
        eventSink.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt);
      }
    }

    /// <summary>
    /// Receives the item fields from AddItem and AddSearchItem and forwards them unchanged.
    /// </summary>
    public void FireItemList(string id, string name, string path, string creationDate,
    string creatorFirstName, int itemType, string parentId, string description, string expirationDate, string creatorLastName, long size) {
      if (eventSink != null) {
        eventSink.FireItemList(id, name, path, creationDate, creatorFirstName, itemType, parentId, description, expirationDate, creatorLastName, size);
      }
    }

    public void FireLinkList(string id, string title, string uri, int shareType,
    int accessLevel, string expirationDate, string creationDate, bool viewOnly, int maxDownloads, int totalDownloads, bool notifyOnUse) {
      if (eventSink != null) {
        eventSink.FireLinkList(id, title, uri, shareType, accessLevel, expirationDate, creationDate, viewOnly, maxDownloads, totalDownloads, notifyOnUse);
      }
    }

    public void FirePermissionList(string itemId, string principalId, bool canDelete,
    bool canDownload, bool canManagePermissions, bool canUpload, bool canView, bool isOwner, bool notifyOnDownload, bool notifyOnUpload) {
      if (eventSink != null) {
        eventSink.FirePermissionList(itemId, principalId, canDelete, canDownload, canManagePermissions, canUpload, canView, isOwner, notifyOnDownload, notifyOnUpload);
      }
    }

    public void FireUserList(string id, string firstName, string lastName,
    string company, string email, string createdDate) {
      if (eventSink != null) {
        eventSink.FireUserList(id, firstName, lastName, company, email, createdDate);
      }
    }
  }
}
