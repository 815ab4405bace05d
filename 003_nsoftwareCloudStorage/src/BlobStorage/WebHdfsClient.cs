/*
 * Implements a WebHDFS REST client on top of JsonNodeBase. Each public operation builds a path URL
 * under the base path, records the operation name and its arguments in ExtraHeaders, sends the
 * request, and reads the JSON reply by XPath into ContentSummary or FileStatus objects.
 * BuildRequestUrl later joins ExtraHeaders, the caller's query parameters and any query already in
 * the URL into one query string. Uploads take two hops: the name node is asked with
 * noredirect=true for a data-node Location, then the data is sent there with dataNodeRequest set,
 * so no parameters are added a second time. Downloads instead let the HTTP layer follow the
 * redirect. Changing the user name, password, delegation token or authMechanism reapplies the auth
 * scheme through ApplyAuthMechanism.
 */
using System;			
using System.IO;

namespace BlobStorage {
/// <summary>
/// Holds the per-client settings and the results of the last operation: the content summary, the
/// cached file statuses and the downloaded payload. It forwards listing events to an owner that
/// implements IResourceCountEventsV2.
/// </summary>
class WebHdfsClient: JsonNodeBase, IResourceCountEventsV2, IBaseTransferEvents, ISslEvents {

    /// <summary>
    /// Selects the auth scheme in ApplyAuthMechanism; SetAuthMechanism keeps it in the range 0 to
    /// 5.
    /// </summary>
    private int authMechanism; 
    private ContentSummary contentSummary = new ContentSummary();	 
    /// <summary>
    /// Caller-supplied query parameters, added by AddQueryParam and copied into every name-node
    /// request URL by AddQueryParams.
    /// </summary>
    private ObjectList2 queryParams = new ObjectList2(); 
    /// <summary>
    /// -1 means no length parameter is sent on OPEN, so the rest of the file is read.
    /// </summary>
    private long readLength; 
    private bool recursiveDelete; 
    /// <summary>
    /// True only while the upload body goes to the data-node Location. It makes BuildRequestUrl use
    /// the URL as is, and CompleteTransfer clears it.
    /// </summary>
    private bool dataNodeRequest; 
    /// <summary>
    /// Statuses from the last ListStatus or Post. LoadFileStatus uses them as a cache before it
    /// asks the server.
    /// </summary>
    private ObjectList2 fileStatuses = new ObjectList2(); 
    private TextBuffer createPermission = new TextBuffer();
    private TextBuffer delegationToken = new TextBuffer();
    private TextBuffer password = new TextBuffer();
    private TextBuffer basePath = new TextBuffer();
    private TextBuffer userName = new TextBuffer();

    private ByteBuffer4 payload = new ByteBuffer4();
    /// <summary>
    /// Stays null unless the owner implements the event interface, and FireResourceList then does
    /// nothing.
    /// </summary>
    private IResourceCountEventsV2 resourceEvents = null;

    internal static byte[] EmptyBuffer;

    public WebHdfsClient(Object owner, Object context) : base(owner, context) {
      if (owner is IResourceCountEventsV2) resourceEvents = (IResourceCountEventsV2) owner; 
      InitState();
    }

    /// <summary>
    /// Restores every setting to its default. The auth scheme set here matches what
    /// ApplyAuthMechanism chooses for mechanism 0, so state stays consistent without calling it.
    /// </summary>
    private void InitState() {
    dataNodeRequest = false;
    contentSummary.ResetContentSummary();
    queryParams.Clear();

    authMechanism = 0;
    createPermission.o();

    readLength = -1;
    // Deletes are recursive unless the RecursiveDelete property is set to false.
    recursiveDelete = true;

    delegationToken.o();
    SetAuthScheme(3);

    password.o();
    basePath.o();
    userName.o();

    fileStatuses.Clear();
    payload.e();
    }

    public string GetDelegationToken() {
      return delegationToken.n();
    }

    /// <summary>
    /// Reapplies authentication only when the value changes. The token is used only under mechanism
    /// 5.
    /// </summary>
    public void SetDelegationToken(String token) {
     if (!delegationToken.IsEqual(token)) {
      delegationToken.k(token);
      ApplyAuthMechanism();
     }
    }

    public override int GetAuthMechanism() {
      return authMechanism;
    }

    /// <summary>
    /// Values outside 0 to 5 throw code 202 and leave the current mechanism unchanged. Setting the
    /// same value again skips ApplyAuthMechanism.
    /// </summary>
    public void SetAuthMechanism(int mechanism) {
      if (mechanism < 0 || mechanism > 5) throw new MailProtocolException(202, "AuthMechanism must be set to 0, 1, 2, 3, 4, or 5.");
      if (authMechanism != mechanism) {
        authMechanism = mechanism;
        ApplyAuthMechanism();
      }
    }

    public ContentSummary LastContentSummary() {
      return contentSummary;
    }

    public String GetPassword2() {
      return password.n();
    }
    /// <summary>
    /// Like the other credential setters, it refreshes the auth scheme only on a real change, so
    /// repeated identical sets cost nothing.
    /// </summary>
    public void SetPassword2(String value) {
     if (!password.IsEqual(value)) {
      password.k(value);
      ApplyAuthMechanism();
     }
    }

    public ObjectList2 GetResponseState() {
      return queryParams;
    }

    public long GetReadLength() {
      return readLength;
    }

    /// <summary>
    /// Any value is stored. DownloadFile sends it only when it is above -1, so 0 is sent as a
    /// length of zero.
    /// </summary>
    public void SetReadLength(long length) {
      readLength = length;
    }

    public byte[] GetBodyMode() {
      return payload.Q();
    }

    public void SetPayload(byte[] data) {
      payload.k(data);
    }

    public ObjectList2 GetFileStatuses() {
      return fileStatuses;
    }

    public String GetBasePath() {
      return basePath.n();
    }

    /// <summary>
    /// Normalizes the prefix that BuildOperationUrl puts before every operation path. A trailing
    /// '/' is cut off here because BuildOperationUrl adds its own separator. For example,
    /// "/webhdfs/v1/" plus "dir" gives "/webhdfs/v1/dir" and not a double slash.
    /// </summary>
    public void SetBasePath(String path) {
      basePath.k(path);

      if (basePath.e() > 0) {
        if (basePath.EndsWith("/")) {
          basePath.Slice(0, basePath.e() -1);
        }
        if (!basePath.Contains("")) {
          basePath.x("");
        }
      }
    }

    public String GetUserName() {
      return userName.n();
    }

    /// <summary>
    /// Stores the user name for mechanisms 1 to 4 and reapplies authentication only when the value
    /// differs from the current one.
    /// </summary>
    public void Delete(String name) {
     if (!userName.IsEqual(name)) {
      userName.k(name);
      ApplyAuthMechanism();
     }
    }

    /// <summary>
    /// Clears the base state first, then this client's own fields.
    /// </summary>
    public override void Reset() {
      base.Reset();
      InitState();
    }

    /// <summary>
    /// Handles three configuration names. When IsFlag is true the current value is returned;
    /// otherwise the entry's value is stored and an empty string is returned. HomeDir has only the
    /// read form, and reading it sends a GETHOMEDIRECTORY request. Every other name goes to the
    /// base class.
    /// </summary>
    protected internal override String HandleProperty(ConfigEntry entry) {
      if (entry.NameEquals("CreatePermission")) {
        if (entry.IsFlag()) return createPermission.n();
        createPermission.k(entry.GetValue());
      }
      else if (entry.NameEquals("HomeDir") && entry.IsFlag()) {
        FetchHomeDirectory(ScratchBuffer);
        return ScratchBuffer.n();
      }
      else if (entry.NameEquals("RecursiveDelete")) {
        if (entry.IsFlag()) return recursiveDelete ? "True" : "False";
        recursiveDelete = entry.AsBool();
      }
      else {
        return base.HandleProperty(entry);
      }
      return "";
    }

    /// <summary>
    /// The entry goes into queryParams, not ExtraHeaders, so it is added again to each later
    /// name-node request by BuildRequestUrl.
    /// </summary>
    public void AddQueryParam(String name, String value) {
      AddHeaderEntry(queryParams, name, value, false); 
    }

    /// <summary>
    /// Runs the upload path as APPEND with create false, so the encryption temp-file step in
    /// UploadFile is skipped.
    /// </summary>
    public void WriteEmpty(String filePath) {
      CheckValue(filePath, "FilePath must be specified when calling this method.", true); 
      UploadFile(filePath, true, false);
    } 

    /// <summary>
    /// The recursive flag is always sent, as true or false from recursiveDelete, on the DELETE
    /// request (method code 6).
    /// </summary>
    public void DeleteFile(String path) {
      CheckValue(path, "Path must be specified when calling this method.", true);
      TextBuffer url = new TextBuffer(); 
      BuildOperationUrl("DELETE", path, url); 
      AddExtraHeader("recursive", recursiveDelete ? "true" : "false"); 
      SendRequestText(url.n(), 6, ""); 
    } 

    /// <summary>
    /// Looks up the status first, from the cache if possible, so that a directory fails with code
    /// 607 before any download starts.
    /// </summary>
    public void OpenFile(String filePath) {
      CheckValue(filePath, "FilePath must be specified when calling this method.", true); 
      FileStatus status = new FileStatus(); 
      LoadFileStatus(filePath, status); 
      if (status.GetFileType() == 1) throw new MailProtocolException(607, "The specified resource is a folder and cannot be downloaded"); 

      DownloadFile(filePath); 
    } 

    /// <summary>
    /// Sends an arbitrary WebHDFS op. The method text is parsed with 1 as the default, and only
    /// codes 1, 2, 5 and 6 pass; the error message names these as GET, POST, PUT and DELETE. When
    /// base.GetResponseState() is true, the reply text goes to OnResponseReceived.
    /// </summary>
    public void CallOperation(String httpMethod, String path, String op) {
      CheckValuePresent(op, "Op must be specified when calling this method."); 

      int method = ParseHttpMethod(httpMethod, 1);
      if (method != 1 && method != 2 && method != 5 && method != 6) throw new MailProtocolException(202, "HttpMethod must be GET, POST, PUT, or DELETE."); 

      TextBuffer url = new TextBuffer(); 
      BuildOperationUrl(op, path, url); 

      SendRequestText(url.n(), method, ""); 

      if (base.GetResponseState()) {
        TextBuffer response = new TextBuffer(); 
        GetResponseText(response); 
        OnResponseReceived(response); 
      }
    }

    /// <summary>
    /// The summary is reset only after the request returns, so a failing request leaves the
    /// previous summary readable. Fields missing from the reply keep their reset defaults.
    /// </summary>
    public void GetContentSummary(String path) {
      TextBuffer url = new TextBuffer();
      BuildOperationUrl("GETCONTENTSUMMARY", path, url);
     
      SendRequestText(url.n(), 1, "");
      contentSummary.ResetContentSummary(); 

      ReadContentSummary(contentSummary);
    }

    /// <summary>
    /// Fetches the status of one path from the server. It replaces the cached list with that single
    /// entry and raises one listing event for it.
    /// </summary>
    public void Post(String path) {
      fileStatuses.Clear();
      FileStatus status = new FileStatus(); 
      FetchFileStatus(path, status); 
      fileStatuses.Add(status);
 
      FireResourceList(status.GetPathSuffix(), status.GetPath(), status.GetFileType(), status.GetModificationTime(), status.GetAccessTime(), status.GetFileLength(), status.GetPermission(), status.GetOwner(), status.GetGroup(), status.GetReplication());
    }

    /// <summary>
    /// The target and each source are given a leading '/', and the sources are split on commas and
    /// then joined again for the sources parameter of a CONCAT POST.
    /// </summary>
    public void ConcatFiles(String targetPath, String sourcePaths) {
      CheckValue(targetPath, "TargetFilePath must be specified when calling this method", true); 
      CheckValue(sourcePaths, "SourceFilePaths must be specified when calling this method", true);
 
      TextBuffer target = new TextBuffer();

      if (ComparePrefix("/", targetPath, 1) != 0) {
        target.J('/');
      }
      target.x(targetPath);

      StringList2 paths = new StringList2(); 
      SplitValuesInto(sourcePaths, ",", paths, true, false, true); 
      // Splitting drops empty items, so an input such as "," leaves no paths and is rejected with
      // code 202.
      if (paths.GetCount() == 0) throw new MailProtocolException(202, "Invalid SourceFilePaths value; must contain at least one non-empty path."); 

      for (int index = 0; index < paths.GetCount(); index++) {
        if (ComparePrefix("/", paths.GetItem(index), 1) != 0) {
          ScratchBuffer.k("/");
          ScratchBuffer.x(paths.GetItem(index));
          paths.InsertAt(index, ScratchBuffer.n());
        }
      }

      JoinValues(paths, ",", ScratchBuffer); 

      TextBuffer url = new TextBuffer();
      BuildOperationUrl("CONCAT", target.n(), url); 
      AddExtraHeader("sources", ScratchBuffer.n());

      SendRequestText(url.n(), 2, "");
    }

    /// <summary>
    /// Reads the whole listing into fileStatuses and raises one event per entry. The old list is
    /// cleared only after the request succeeds.
    /// </summary>
    public void ListStatus(String path) {
      TextBuffer url = new TextBuffer();
      BuildOperationUrl("LISTSTATUS", path, url);
     
      SendRequestText(url.n(), 1, "");

      fileStatuses.Clear(); 
      ReadFileStatuses(path); 
    } 

    /// <summary>
    /// Returns the normalized path that was actually created. For example, "a/b/" is sent and
    /// returned as "/a/b". The permission comes from the CreatePermission property.
    /// </summary>
    public String MakeDirectories(String dirPath) {
      CheckValue(dirPath, "NewDirPath must be specified when calling this method.", true); 

      NormalizePath(dirPath, ScratchBuffer); 
      TextBuffer url = new TextBuffer(); 
      BuildOperationUrl("MKDIRS", ScratchBuffer.n(), url); 
      AddExtraHeaderIfValid("permission", createPermission.n());

      SendRequestText(url.n(), 5, "");
      // MKDIRS replies with a JSON boolean, and false is turned into exception 600.
      EnsureTrueResult(); 
      return ScratchBuffer.n(); 
    } 

    public void RenameFile(String fromPath, String toPath) {
      CheckValue(fromPath, "FromPath must be specified when calling this method.", true); 
      CheckValue(toPath, "ToPath must be specified when calling this method.", true);

      TextBuffer url = new TextBuffer();
      BuildOperationUrl("RENAME", fromPath, url);
      AddExtraHeader("destination", toPath);

      SendRequestText(url.n(), 5, "");
      EnsureTrueResult(); 
    } 

    /// <summary>
    /// Replication 0 passes the range check but sends no replication parameter. Values from 1 to
    /// 32767 are sent.
    /// </summary>
    public void SetReplication(String filePath, int replication) {
     
      CheckValue(filePath, "FilePath must be specified when calling this method.", true);
      if (replication < 0 || replication > 32767) throw new MailProtocolException(202, "Replication must be a value in the range 0-32767 (inclusive).");

      TextBuffer url = new TextBuffer();
      BuildOperationUrl("SETREPLICATION", filePath, url);
      if (replication > 0) {
        AddExtraHeaderInt("replication", replication);
      }

      SendRequestText(url.n(), 5, "");
      EnsureTrueResult(); 
    } 

    public void SetOwner(String path, String owner, String group) {
      CheckValue(path, "Path must be specified when calling this method.", true);
      // When both owner and group are empty, nothing is sent.
      if (GetLength(owner) == 0 && GetLength(group) == 0) return; 

      TextBuffer url = new TextBuffer();
      BuildOperationUrl("SETOWNER", path, url);
      AddExtraHeaderIfValid("owner", owner);
      AddExtraHeaderIfValid("group", group);

      SendRequestText(url.n(), 5, "");
    } 

    public void SetPermission(String path, String permission) {
      CheckValue(path, "Path must be specified when calling this method.", true); 

      TextBuffer url = new TextBuffer(); 
      BuildOperationUrl("SETPERMISSION", path, url); 
      AddExtraHeaderIfValid("permission", permission); 

      SendRequestText(url.n(), 5, ""); 
    } 

    /// <summary>
    /// A negative time means "leave unchanged", and that parameter is left out. With both negative,
    /// no request is made. For example, (1000, -1) sends only modificationtime=1000.
    /// </summary>
    public void SetTimes(String path, long modificationTime, long accessTime) {
      CheckValue(path, "Path must be specified when calling this method.", true); 
      if (modificationTime < 0 && accessTime < 0) return; 

      TextBuffer url = new TextBuffer(); 
      BuildOperationUrl("SETTIMES", path, url); 

      if (modificationTime >= 0) {
        AddExtraHeaderLong("modificationtime", modificationTime); 
      }

      if (accessTime >= 0) {
        AddExtraHeaderLong("accesstime", accessTime); 
      }

      SendRequestText(url.n(), 5, "");
    } 

    /// <summary>
    /// Unlike the other boolean operations, a false reply is returned to the caller rather than
    /// thrown.
    /// </summary>
    public bool TruncateFile(String filePath, long newSize) {
      CheckValue(filePath, "FilePath must be specified when calling this method.", true); 
      if (newSize < 0) throw new MailProtocolException(202, "NewSize must be greater than or equal to 0."); 
 
      TextBuffer url = new TextBuffer(); 
      BuildOperationUrl("TRUNCATE", filePath, url); 
      AddExtraHeaderLong("newlength", newSize); 

      SendRequestText(url.n(), 2, ""); 
      SetAuthorizationValue("/json/boolean"); 
      return IsTrueLiteral(); 
    } 

    /// <summary>
    /// Uploads to the normalized path with create set, so encryption may apply, and returns that
    /// path.
    /// </summary>
    public String CreateFile(String filePath) {
      CheckValue(filePath, "NewFilePath must be specified when calling this method.", true);

      NormalizePath(filePath, ScratchBuffer);
      UploadFile(ScratchBuffer.n(), false, true);

      return ScratchBuffer.n();
    }

    /// <summary>
    /// Builds the name-node URL from the base path and the operation path, and records op in
    /// ExtraHeaders. Each request's other parameters are then added after this call, and all of
    /// them become the query in BuildRequestUrl.
    /// </summary>
    private void BuildOperationUrl(String op, String path, TextBuffer url) {
      TextBuffer encoded = new TextBuffer();
      encoded.k(path);

      url.k(basePath.n()); 

      if (this.ComparePrefix("/", path, 1) != 0) {
        url.J('/');
      }

      url.Nw(encoded.n()); 
      // Turns encoded separators back into '/', so the directory structure of the path stays
      // literal in the URL.
      url.Replace("%2F", "/");
      AddExtraHeader("op", op); 
    } 

    /// <summary>
    /// Gives the path a leading '/' and drops one trailing '/' unless the result is just "/". For
    /// example, "dir/" becomes "/dir", and "/" stays "/".
    /// </summary>
    private void NormalizePath(String path, TextBuffer result) {
      result.o(); 
      if (ComparePrefix("/", path, 1) != 0) {
        result.J('/');
      }

      result.x(path);
      if (result.e() > 1 && result.EndsWith("/")) {
        result.Slice(0, result.e() - 1);
      }
    }

    /// <summary>
    /// Adds offset and length to the OPEN request when resuming or limiting the read, and follows
    /// the data-node redirect. RestartTransfer runs even on failure. The received data goes into
    /// payload only if the request completes.
    /// </summary>
    private void DownloadFile(String path) {
      try {
        TextBuffer url = new TextBuffer();
        BuildOperationUrl("OPEN", path, url);
        ResumeDownloadIfNeeded(true);
        // For example, a resume at byte 100 with readLength 50 sends offset=100&length=50.
        if (StartByte > 0) {
          AddExtraHeaderLong("offset", StartByte);
        }
        if (readLength > -1) {
          AddExtraHeaderLong("length", readLength);
        }
        Download(true);
        SetFollowRedirects(1);

        SendRequestBytes(url.n(), 1, "", false);
      }
      finally {
        RestartTransfer();
      }
      ProcessRequestData(payload, true); 
    }

    /// <summary>
    /// Exact ordinal match against the stored paths, which carry a leading '/'. A path given
    /// without one misses the cache.
    /// </summary>
    private FileStatus FindCachedStatus(String path) {
      for (int index = 0; index < fileStatuses.Count; index++) {
        FileStatus status = (FileStatus)fileStatuses[index];
        if (CompareOrdinal(path, status.GetPath()) == 0) return status;
      }
      return null;
    }

    /// <summary>
    /// Fills the caller's object from the cache when possible, so OpenFile after ListStatus makes
    /// no extra status request.
    /// </summary>
    private void LoadFileStatus(String path, FileStatus status) {
      FileStatus cached = FindCachedStatus(path);
      if (cached != null) {
        status.CopyFrom(cached);
      }
      else {
        FetchFileStatus(path, status);
      }
    }

    private void FetchHomeDirectory(TextBuffer result) {
      TextBuffer url = new TextBuffer();
      BuildOperationUrl("GETHOMEDIRECTORY", "", url);
      SendRequestText(url.n(), 1, "");
      SetAuthorizationValue("/json/Path"); 
      result.k(GetText());
    } 

    /// <summary>
    /// Stores the normalized path in the status and takes the text after the last '/' as its
    /// suffix. For example, "/a/b.txt" gets the suffix "b.txt", while "/" keeps whatever suffix the
    /// JSON supplied.
    /// </summary>
    protected internal void FetchFileStatus(String path, FileStatus status) {
      TextBuffer normalized = new TextBuffer(); 
      TextBuffer url = new TextBuffer(); 
      NormalizePath(path, normalized); 
      BuildOperationUrl("GETFILESTATUS", normalized.n(), url); 

      SendRequestText(url.n(), 1, ""); 
      ReadFileStatus("/json/FileStatus", status); 

      status.SetPath(normalized.n()); 
      int slash; 
      if (normalized.e() > 1 && (slash = normalized.LastIndexOf('/')) > -1) {
        normalized.SliceFrom(slash + 1);
        status.SetPathSuffix(normalized.n());
      }
    }

    /// <summary>
    /// Reads each number only if its node exists. Type quotas are read by 1-based index into three
    /// parallel lists through AddTypeQuota.
    /// </summary>
    private void ReadContentSummary(ContentSummary summary) {
      if (HasPath("/json/ContentSummary/directoryCount")) summary.SetDirectoryCount(ReadLong());

      if (HasPath("/json/ContentSummary/fileCount")) summary.SetFileCount(ReadLong());

      if (HasPath("/json/ContentSummary/quota")) summary.SetQuota(ReadLong());

      if (HasPath("/json/ContentSummary/length")) summary.SetLength(ReadLong());

      if (HasPath("/json/ContentSummary/spaceQuota")) summary.SetSpaceQuota(ReadLong());

      if (HasPath("/json/ContentSummary/spaceConsumed")) summary.SetSpaceConsumed(ReadLong());

      if (HasPath("/json/ContentSummary/typeQuota")) {
        TextBuffer typeName; 
        long quota, consumed; 
        for (int count = GetTotalBytes(), index = 1; index <= count; index++) {
          typeName = new TextBuffer(); 

          AppendIndex("/json/ContentSummary/typeQuota", index); 
          typeName.k(GetText());
         
          AppendIndexed("/json/ContentSummary/typeQuota", index, "/quota"); 
          quota = ReadLong();

          AppendIndexed("/json/ContentSummary/typeQuota", index, "/consumed"); 
          consumed = ReadLong();

          summary.AddTypeQuota(quota, typeName.n(), consumed); 
        }
      }
    }

    /// <summary>
    /// Builds the parent directory with a leading and a trailing '/', so each entry's path becomes
    /// parent plus suffix. For example, listing "dir" gives "/dir/" plus "x.txt", which is
    /// "/dir/x.txt".
    /// </summary>
    private void ReadFileStatuses(String path) {
      TextBuffer parent = new TextBuffer();
      if (ComparePrefix("/", path, 1) != 0) {
        parent.J('/');
      }
      parent.x(path);

      if (!parent.EndsWith("/")) {
        parent.J('/');
      }

      TextBuffer xpath = new TextBuffer();
      SetAuthorizationValue("/json/FileStatuses/FileStatus");
      int count = GetTotalBytes();
      // Entries are addressed by 1-based position. Each one is parsed, cached and reported in
      // reply order.
      for (int index = 1; index <= count; index++) {
        FileStatus status = new FileStatus();

        xpath.Format("/json/FileStatuses/FileStatus/[%d]", new Object[]{index});

        ReadFileStatus(xpath.n(), status);

        status.SetParentPath(parent.n());

        fileStatuses.Add(status);

        FireResourceList(status.GetPathSuffix(), status.GetPath(), status.GetFileType(), status.GetModificationTime(), status.GetAccessTime(), status.GetFileLength(), status.GetPermission(), status.GetOwner(), status.GetGroup(), status.GetReplication());
      }
    }

    /// <summary>
    /// Copies only the fields that are present. The type text maps to 1 for DIRECTORY and 2 for
    /// SYMLINK, ignoring case, and to 0 for anything else.
    /// </summary>
    private void ReadFileStatus(String xpath, FileStatus status) {
      if (HasPathWithSuffix(xpath, "/accessTime")) status.SetAccessTime(ReadLong());

      if (HasPathWithSuffix(xpath, "/blockSize")) status.SetBlockSize(ReadLong());

      if (HasPathWithSuffix(xpath, "/childrenNum")) status.SetChildrenNum(ReadLong());

      if (HasPathWithSuffix(xpath, "/group")) status.SetGroup(GetText());

      if (HasPathWithSuffix(xpath, "/modificationTime")) status.SetModificationTime(ReadLong());

      if (HasPathWithSuffix(xpath, "/pathSuffix")) {
        TextBuffer suffix = new TextBuffer();
        suffix.k(GetText());
        status.SetPathSuffix(suffix.n());
      }

      if (HasPathWithSuffix(xpath, "/owner")) status.SetOwner(GetText());

      if (HasPathWithSuffix(xpath, "/permission")) status.SetPermission(GetText());

      if (HasPathWithSuffix(xpath, "/replication")) status.SetReplication(ReadInt());

      if (HasPathWithSuffix(xpath, "/length")) status.SetFileLength(ReadLong());

      if (HasPathWithSuffix(xpath, "/symlink")) status.SetSymlink(GetText());

      if (HasPathWithSuffix(xpath, "/type")) {
        if (CompareIgnoreCase("DIRECTORY", GetText()) == 0) {
          status.SetFileType(1);
        }
        else if (CompareIgnoreCase("SYMLINK", GetText()) == 0) {
          status.SetFileType(2);
        }
        else {
          status.SetFileType(0);
        }
      }
    }

    /// <summary>
    /// Asks the name node for the data-node URL without following the redirect, and reuses the
    /// location buffer for the returned Location. CREATE uses method code 5, OPEN code 1 and any
    /// other op code 2. A missing or empty Location throws code 600.
    /// </summary>
    protected internal void ResolveRedirect(String path, String op, TextBuffer location) {
      int method = 2;
      if (CompareOrdinal(op, "CREATE") == 0) method = 5; 
      else if (CompareOrdinal(op, "OPEN") == 0) method = 1;

      BuildOperationUrl(op, path, location);

      if (CompareOrdinal(op, "CREATE") == 0) {
        AddExtraHeader("overwrite", Overwrite ? "true" : "false");
        AddExtraHeaderIfValid("permission", createPermission.n());
      }

      AddExtraHeader("noredirect", "true");
      SendRequestText(location.n(), method, "");

      if (!TryReadString("/json/Location", location) || location.e() == 0) throw new MailProtocolException(600, "Server didn't redirect to a data node.");
    }

    /// <summary>
    /// Uploads in two steps: ResolveRedirect gets the data-node Location, then the body is sent
    /// there with method code 2 for append or 5 for create.
    /// </summary>
    private void UploadFile(String path, bool append, bool create) {
      ValidateLocalFileReadable();

      TextBuffer tempFile = new TextBuffer();
      bool tempCreated = false;
      long length = GetContentLength(payload);
      // When creating with data to send and encryption required, the data is first transformed
      // into a temporary local file, and that file's length becomes the progress total.
      if (create && (length > 0 || UploadStream != null) && this.IsEncryptionRequired()) {

        WriteLocalFileName(tempFile);
        TransformData(tempFile.n(), true, payload, UploadStream);
        tempCreated = true;
        length = GetFileLength(tempFile.n());
      }

      try {
        // LogEnabled stays true across both requests, so SendRequestRaw does not clear the log
        // between the redirect lookup and the upload. The buffers are cleared once before the
        // first request.
        LogEnabled = true;
        TextBuffer location = new TextBuffer();

        ClearLogBuffers();
        ResolveRedirect(path, append ? "APPEND" : "CREATE", location);
     
        bool fromFile = TryTransferFile(tempFile.n());
        int method = append ? 2 : 5;
        // Set only after ResolveRedirect, because the name-node request still needs its op
        // parameters in the URL, while the data-node Location already has its own.
        dataNodeRequest = true;

        BeginFragmentProgress(length);
        if (fromFile) {
          SendRequestRaw(location.n(), method, payload.Q(), payload.J(), true);
        }
        else {
          SendRequestText(location.n(), method, "");
        }
      } finally {
        LogEnabled = false;
        EndProgress();

        // The temporary file is removed whether the upload succeeded or not.
        if (tempCreated) DeleteFileQuietly(tempFile.n());
        CompleteTransfer();
      }
    }

    /// <summary>
    /// Throws code 600 when the JSON boolean in the reply is not true.
    /// </summary>
    private void EnsureTrueResult() {
      SetAuthorizationValue("/json/boolean");
      if (!IsTrueLiteral()) throw new MailProtocolException(600, "The operation failed for an unspecified reason (the server returned 'false')"); 
    } 

    /// <summary>
    /// Mechanisms 0 and 1 use scheme 3 with no credentials here; mechanism 1 sends user.name as a
    /// query parameter in BuildRequestUrl instead. Mechanism 5 sends the delegation token.
    /// Mechanisms 2, 3 and 4 use schemes 0, 4 and 5 with the user name and password.
    /// </summary>
    internal void ApplyAuthMechanism() {
      if (authMechanism == 0 || authMechanism == 1) {
        SetAuthScheme(3);
      }
      else if (authMechanism == 5) {
        SetAuthScheme(6);
        SetAuthorization(delegationToken.n());
      }
      else {
        if (authMechanism == 2) {
          SetAuthScheme(0);
        }
        else if (authMechanism == 3) {
          SetAuthScheme(4);
        }
        else if (authMechanism == 4) {
          SetAuthScheme(5);
        }
        else {
          throw new MailProtocolException(202, "Unknown AuthMechanism.");
        }
        SetUsername(userName.n());
        SetPassword(password.n());
      }
    }

    /// <summary>
    /// Copies queryParams into ExtraHeaders. When skipExisting is true, names already present are
    /// left alone.
    /// </summary>
    private void AddQueryParams(bool skipExisting) {
      int index = 0;
      while (index < queryParams.Count) {
        TextPair param = (TextPair)queryParams[index];
        if (skipExisting && ContainsHeader(ExtraHeaders, param.GetName())) {
          index++;
          continue;
        }
        AddExtraHeader(param.GetName(), param.GetValue());

        index++;
      }
    }
   
    /// <summary>
    /// Turns ExtraHeaders into the final query string. Data-node URLs are used unchanged after
    /// trimming. For name-node URLs, any query already in the URL is split into name and value
    /// pairs, added after the other parameters, and then everything is written back in ExtraHeaders
    /// order.
    /// </summary>
    private void BuildRequestUrl(String url, TextBuffer result) {
      result.k(url); 
      result.Trim();

      if (dataNodeRequest) return;

      if (authMechanism == 1 && userName.e() > 0) {
        AddExtraHeader("user.name", userName.n());
      }
      AddQueryParams(false);

      int queryStart = result.IndexOf('?');
      if (queryStart > -1) {

        StringList2 parts = new StringList2();
        SplitValues(result.SubstringFrom(queryStart + 1), "&", parts);
        result.Slice(0, queryStart);

        TextBuffer name = new TextBuffer();
        TextBuffer value = new TextBuffer();

        // Parsing cases: "a=b" gives a with value b. "a" and "a=" give a with an empty value. A
        // part that starts with '=' followed by text, such as "=b", is dropped.
        int index = 0;
        while (index < parts.GetCount()) {
          name.k(parts.GetItem(index));
          int eq = name.IndexOf('=');
          if (eq < 0 || eq >= name.e() - 1) {
            value.o();
            if (eq > 0) name.Slice(0, eq);
          }
          else if (eq > 0) {
            value.k(name.SubstringFrom(eq + 1));
            name.Slice(0, eq);
          }
          else {
            index++;
            continue;
          }

          AddExtraHeader(name.n(), value.n());

          index++;
        }
      }

      // The first pair gets '?' and each later pair gets '&'. For example, op=LISTSTATUS then
      // user.name=u gives "?op=LISTSTATUS&user.name=u".
      for (int index = 0; index < ExtraHeaders.Count; index++) {
        TextPair header = (TextPair)ExtraHeaders[index];
        result.J(index > 0 ? '&' : '?');
        result.Nw(header.GetName()); 
        result.J('=');
        result.Nw(header.GetValue()); 
      }
    }

    /// <summary>
    /// A negative length means the whole data array is sent. URL encoding is turned off when the
    /// built URL already contains percent encoding, so it is not encoded twice. The finally block
    /// always logs and completes the transfer.
    /// </summary>
    protected internal override void SendRequestRaw(String url, int method, byte[] data, int length, bool fromFile) {
      if (length < 0) length = data.Length;

      TextBuffer requestUrl = new TextBuffer();
      try {
        BuildRequestUrl(url, requestUrl);

        ApplyConfig(ByteSlicer.IsPercentEncoded(requestUrl.n()) ? "EncodeURL=FALSE" : "EncodeURL=TRUE");

        SetUrl(requestUrl.n());
        AppendPostData(data, 0, length);
        PerformRequest(method, fromFile);
      }
      finally {
        if (!LogEnabled) ClearLogBuffers();

        LogTransferDetails();

        CompleteTransfer();
      }
    }

    /// <summary>
    /// Clears the data-node flag and redirect following after every request, so the next request
    /// starts in name-node mode.
    /// </summary>
    protected internal override void CompleteTransfer() {
      dataNodeRequest = false;

      SetFollowRedirects(0);
      base.CompleteTransfer();
    }

    /// <summary>
    /// Always throws. The error body is parsed as RemoteException JSON into "Server Error
    /// [exception]: message". If parsing fails, a fixed text is used. Messages that mention
    /// SecurityException or AccessControlException get code 603, and all others get 600.
    /// </summary>
    protected internal override void OnResponseError(TextBuffer response) {
      TextBuffer message = new TextBuffer();
      ConfigureSecondary();
      try {
        secondaryWriter.SetInput(response.n());
        secondaryWriter.Process();
        secondaryWriter.SetXPath("/json/RemoteException/exception");
        message.Format("Server Error [%s]", new Object[]{GetText()});
        if (HasPath("/json/RemoteException/message")) {
          message.x(": ");
          message.x(GetText());
        }
      }
      catch (System.Exception) {
        message.k("Unable to parse the response error from the received data.");
      }

      if (message.Contains("SecurityException") || message.Contains("AccessControlException")) {
        throw new MailProtocolException(603, message.n());
      }
      throw new MailProtocolException(600, message.n());
    }

    public void FireResourceList(string name, string path, int fileType, long modificationTime, long accessTime, long size, string permission, string owner, string group, int replication) {
      if (resourceEvents != null) {
        resourceEvents.FireResourceList(name, path, fileType, modificationTime, accessTime, size, permission, owner, group, replication);
      }
    }
  }

  /// <summary>
  /// Holds the last GETCONTENTSUMMARY result. quota and spaceQuota default to -1, and per-type
  /// quotas are kept in three parallel lists selected by index.
  /// </summary>
  sealed class ContentSummary : System.ICloneable {
    private long directoryCount;
    private long fileCount;
    private long quota;
    private long length;
    private long spaceQuota;
    private long spaceConsumed;
    private int index;
    private LongList2 typeQuotas = new LongList2();
    private StringList2 typeNames = new StringList2();
    private LongList2 typeConsumed = new LongList2();

    public ContentSummary() {
      ResetContentSummary();
    }

    public void ResetContentSummary() {
      directoryCount = 0;
      fileCount = 0;
      quota = -1;
      length = 0;
      spaceQuota = -1;
      spaceConsumed = 0;
      // -1 means no storage type is selected, and the GetCurrent methods then return -1, an empty
      // string or 0.
      index = -1;

      typeNames.Clear();
      typeQuotas.Reset();
      typeConsumed.Reset();
    }

    /// <summary>
    /// Appends to all three lists together, so they keep the same length and one index addresses
    /// one type.
    /// </summary>
    internal void AddTypeQuota(long typeQuota, String typeName, long consumed) {
      typeQuotas.Add(typeQuota);
      typeNames.Add(typeName);
      typeConsumed.Add(consumed);
    }
    public long GetDirectoryCount() {return directoryCount;}
    public void SetDirectoryCount(long value) {directoryCount = value;}

    public long GetFileCount() {return fileCount;}
    public void SetFileCount(long value) {fileCount = value;}

    public long GetQuota() {return quota;}
    public void SetQuota(long value) {quota = value;}

    public long GetLength() {return length;}
    public void SetLength(long value) {length = value;}

    public long GetSpaceQuota() {return spaceQuota;}
    public void SetSpaceQuota(long value) {spaceQuota = value;}

    public long GetSpaceConsumed() {return spaceConsumed;}
    public void SetSpaceConsumed(long value) {spaceConsumed = value;}

    public long GetCurrentQuota() {return (index > -1 ? typeQuotas.GetAt(index) : -1);}
    public int GetTypeCount() {return typeQuotas.GetCount();}

    public int GetIndex() {return index;}
    /// <summary>
    /// Values outside -1 to GetTypeCount()-1 are ignored. For example, with two types, 2 leaves
    /// index unchanged and -1 deselects.
    /// </summary>
    public void SetIndex(int value) {if (value >= -1 && value < GetTypeCount()) index = value;}

    public String GetCurrentTypeName() {return (index > -1 ? typeNames.GetItem(index) : "");}
    public long GetCurrentConsumed() {return (index > -1 ? typeConsumed.GetAt(index) : 0);}

    /// <summary>
    /// MemberwiseClone is shallow, so the clone shares the three list objects with this instance.
    /// </summary>
    public Object Clone() {return this.MemberwiseClone();}
  }

  /// <summary>
  /// Status of one path as read from GETFILESTATUS or LISTSTATUS. fileType is 0, 1 for a directory
  /// or 2 for a symlink, as set by ReadFileStatus.
  /// </summary>
  sealed class FileStatus : System.ICloneable {
    private long accessTime;
    private long blockSize;
    private long childrenNum;
    private long modificationTime;
    private int replication;
    private long fileLength;
    private int fileType;
    private TextBuffer group = new TextBuffer();
    private TextBuffer pathSuffix = new TextBuffer();
    private TextBuffer owner = new TextBuffer();
    private TextBuffer path = new TextBuffer();
    private TextBuffer permission = new TextBuffer();
    private TextBuffer symlink = new TextBuffer();
    public FileStatus() {
      ResetFileStatus();
    }

    public void ResetFileStatus() {
      accessTime = 0;
      blockSize = 0;
      childrenNum = 0;
      modificationTime = 0;
      replication = 0;
      fileLength = 0;
      fileType = 0;

      group.o();
      pathSuffix.o();
      owner.o();
      path.o();
      permission.o();
      symlink.o();
    }

    public long GetAccessTime() {return accessTime;}
    public void SetAccessTime(long value) {accessTime = value;}

    public long GetBlockSize() {return blockSize;}
    public void SetBlockSize(long value) {blockSize = value;}

    public long GetChildrenNum() {return childrenNum;}
    public void SetChildrenNum(long value) {childrenNum = value;}

    public String GetGroup() {return group.n();}
    public void SetGroup(String value) {group.k(value);}

    public long GetModificationTime() {return modificationTime;}
    public void SetModificationTime(long value) {modificationTime = value;}

    public String GetPathSuffix() {return pathSuffix.n();}
    public void SetPathSuffix(String value) {pathSuffix.k(value);}
    public String GetOwner() {return owner.n();}
    public void SetOwner(String value) {owner.k(value);}

    public String GetPath() {return path.n();}
    public void SetPath(String value) {path.k(value);}

    /// <summary>
    /// Builds the full path from the parent and this entry's suffix. Without a suffix the path is
    /// left unchanged.
    /// </summary>
    internal void SetParentPath(String parent) {
      if (pathSuffix.e() == 0) return;
      path.k(parent);
      path.x(pathSuffix.n());
    }

    public String GetPermission() {return permission.n();}
    public void SetPermission(String value) {permission.k(value);}

    public int GetReplication() {return replication;}
    public void SetReplication(int value) {replication = value;}

    public long GetFileLength() {return fileLength;}
    public void SetFileLength(long value) {fileLength = value;}

    public String GetSymlink() {return symlink.n();}
    public void SetSymlink(String value) {symlink.k(value);}

    public int GetFileType() {return fileType;}
    public void SetFileType(int value) {fileType = value;}

    /// <summary>
    /// Shallow copy that shares the TextBuffer fields. CopyFrom instead writes every field into
    /// this instance's own buffers through the setters.
    /// </summary>
    public Object Clone() {return this.MemberwiseClone();}

    public void CopyFrom(FileStatus other) {
      SetAccessTime(other.GetAccessTime());
      SetBlockSize(other.GetBlockSize());
      SetChildrenNum(other.GetChildrenNum());
      SetGroup(other.GetGroup());
      SetModificationTime(other.GetModificationTime());
      SetPathSuffix(other.GetPathSuffix());
      SetOwner(other.GetOwner());
      SetPath(other.GetPath());
      SetPermission(other.GetPermission());
      SetReplication(other.GetReplication());
      SetFileLength(other.GetFileLength());
      SetSymlink(other.GetSymlink());
      SetFileType(other.GetFileType());
    }
  }

  /// <summary>
  /// Holds string and integer client settings. Only ApplyToProfile acts on them, and only when
  /// OAuthSettings2 was given to the constructor.
  /// </summary>
  sealed class ClientConfig : ConfigBase {
    private String serverAddress = "";
    private String userAgent = "";
    private String clientId = "";
    private String deviceName = "";
    private String sessionKey = "";
    private int profile = 0;
    private int readTimeout = 0;
    private String region = "";
    private String endpoint = "";
    private String tenant = "";
    private String locale = "";
    private OAuthSettings2 oauth = null;

    public ClientConfig() {
    }

    public ClientConfig(OAuthSettings2 settings) {
      oauth = settings;
    }

    public String GetServerAddress() {
      return serverAddress;
    }

    public String GetUserAgent() {
      return userAgent;
    }

    public String GetClientId() {
      return clientId;
    }

    public String GetDeviceName() {
      return deviceName;
    }

    public String GetSessionKey() {
      return sessionKey;
    }

    public int GetProfile() {
      return profile;
    }

    public int GetReadTimeout() {
      return readTimeout;
    }

    public String GetRegion() {
      return region;
    }

    public String GetEndpoint() {
      return endpoint;
    }

    public String GetTenant() {
      return tenant;
    }

    public String GetLocale() {
      return locale;
    }

    /// <summary>
    /// Returns an empty string without OAuth settings. Profile 2 throws code 202. Otherwise the
    /// stored fields are passed to the OAuth settings, and the built authorization URL is returned.
    /// </summary>
    public String ApplyToProfile() {
      if (oauth == null) return "";

      if (GetProfile() == 2) {
        throw new MailProtocolException(202, "Unsupported client profile Device.");
      }
      oauth.ClientId(GetDeviceName());
      oauth.Head(GetTenant());
      oauth.AuthMode(GetProfile());
      oauth.GrantType(GetReadTimeout());
      oauth.RedirectUri(GetEndpoint());
      oauth.Scope(GetClientId());

      return oauth.BuildAuthorizationUrl();
    }

    public void SetServerAddress(String value) {
      serverAddress = value;
    }

    public void SetUserAgent(String value) {
      userAgent = value;
    }

    public void SetClientId(String value) {
      clientId = value;
    }

    public void SetDeviceName(String value) {
      deviceName = value;
    }

    public void SetSessionKey(String value) {
      sessionKey = value;
    }

    public void SetProfile(int value) {
      profile = value;  
    }

    public void SetReadTimeout(int value) {
      readTimeout = value;
    }

    public void SetRegion(String value) {
      region = value;
    }

    public void SetEndpoint(String value) {
      endpoint = value;
    }

    public void SetTenant(String value) {
      tenant = value;
    }

    public void SetLocale(String value) {
      locale = value;
    }

    /// <summary>
    /// Resets every setting to its default but keeps the OAuth settings object.
    /// </summary>
    public void ResetClientConfig() {
      serverAddress = "";
      userAgent = "";
      clientId = "";
      deviceName = "";
      sessionKey = "";
      profile = 0;
      readTimeout = 0;
      region = "";
      endpoint = "";
      tenant = "";
      locale = "";
    }
  }
}
