/*
 * Sends requests to a storage account's file service to create, delete, list and inspect shares,
 * directories and files. It also reads and writes metadata, writes, clears and lists byte ranges,
 * copies files, downloads, uploads and builds shared access signatures. Each request method checks
 * its inputs, builds the target URL with BuildUrl, collects query values through SetExtraHeader
 * and headers through SetRequestHeader, then sends through SendHeaderAsync or SendRequest.
 * SendRequest merges query parameters, builds the final URL, adds standard headers, gets an
 * authorization value from signer and clears per-request state in a finally block. Results are
 * kept in shared fields (fileEntries, shares, ranges, metadata, copy fields, markers) and are
 * raised as events to an owner that implements IShareEvents.
 */
using System;
using System.IO;
using System.Threading.Tasks;
namespace BlobStorage {
  /// <summary>
  /// State lives in fields and in inherited buffers such as ScratchBuffer, ExtraHeaders and
  /// RequestHeaders. Calls that overlap on one instance would therefore share that state.
  /// </summary>
  internal class FileClient : RequestBase, IShareEvents, IBaseTransferEvents, ISslEvents {
    /// <summary>
    /// Sent as x-ms-share-quota by CreateShareAsync only when above 0. It is set through the
    /// CreateShareQuota option.
    /// </summary>
    private int createShareQuota;
    /// <summary>
    /// When true, DeleteShareAsync adds the header x-ms-delete-snapshots: include.
    /// </summary>
    private bool deleteShareSnapshots;
    /// <summary>
    /// -1 means list calls send no maxresults query value. SetMaxResults admits only -1 or 1 to
    /// 5000, and list calls send the value only when it is above 0.
    /// </summary>
    private int maxResults;
    /// <summary>
    /// When true, CreateFileAsync, CreateDirectoryAsync and CreateShareAsync attach the metadata
    /// list as request headers.
    /// </summary>
    private bool sendMetadata;
    /// <summary>
    /// Does the same as sendMetadata, but only for CopyFileAsync.
    /// </summary>
    private bool sendMetadataOnCopy;
    private bool useHttps;
    /// <summary>
    /// Given the account name and access key before each use. Its output becomes the authorization
    /// value in AuthorizeRequest and the "sig" value in GetSharedAccessSignatureAsync, and the
    /// LastStringToSign option reads it through Cp.
    /// </summary>
    private PathEncoder signer;
    /// <summary>
    /// Holds outgoing metadata for the create, copy and SetMetadataAsync calls. ReadMetadata
    /// replaces it with received headers, so a property fetch overwrites anything queued with
    /// AddMetadata.
    /// </summary>
    private ObjectList metadata = new ObjectList();
    /// <summary>
    /// User query parameters. SendRequest merges them into every request, and
    /// GetSharedAccessSignatureAsync merges them into the SAS URL.
    /// </summary>
    private ObjectList queryParameters = new ObjectList();
    private ObjectList ranges = new ObjectList();
    /// <summary>
    /// Filled by ListFilesAndDirectoriesAsync and by the property fetches. After a property fetch
    /// it holds exactly one entry.
    /// </summary>
    private ObjectList fileEntries = new ObjectList();
    /// <summary>
    /// Filled by ListSharesAsync. After FetchShareStatsAsync it holds exactly one entry.
    /// </summary>
    private ObjectList shares = new ObjectList();
    private TextBuffer3 accessKey = new TextBuffer3();
    private TextBuffer3 accountName = new TextBuffer3();
    private TextBuffer3 copyId = new TextBuffer3();
    private TextBuffer3 copyProgress = new TextBuffer3();
    private TextBuffer3 copyStatus = new TextBuffer3();
    private TextBuffer3 copyStatusDescription = new TextBuffer3();
    private TextBuffer3 endpoint = new TextBuffer3();
    private TextBuffer3 prefix = new TextBuffer3();
    /// <summary>
    /// DownloadAsync hands this to SendFragmentsAsync. Uploads size it with GetRemainingLength and
    /// send from it.
    /// </summary>
    private ByteBuffer3 content = new ByteBuffer3();
    /// <summary>
    /// Continuation value for file listing. Share listing keeps its own marker in listMarker.
    /// </summary>
    private TextBuffer3 nextMarker = new TextBuffer3();
    private TextBuffer3 shareName = new TextBuffer3();
    private TextBuffer3 sasToken = new TextBuffer3();
    private TextBuffer3 listMarker = new TextBuffer3();
    private TextBuffer3 connectionString = new TextBuffer3();
    /// <summary>
    /// Set only when the owner implements IShareEvents. Each Fire method checks it for null before
    /// forwarding.
    /// </summary>
    private IShareEvents events = null;
    /// <summary>
    /// UploadFileAsync sets this before SendFileAsync runs. Each OnFragmentAsync call then sends to
    /// it.
    /// </summary>
    private TextBuffer3 uploadUrl = new TextBuffer3();
    /// <summary>
    /// signer is created before ResetFields runs, because ResetFields calls into signer.
    /// </summary>
    public FileClient(object owner, object context) : base(owner, context) {
      if (owner is IShareEvents) events = (IShareEvents)owner;
      signer = new PathEncoder(context);
      this.ResetFields();
    }

    /// <summary>
    /// Restores every setting to its default. It runs at construction and after each
    /// RunSessionAsync, so share name, keys, endpoint and options do not carry over from one
    /// session to the next.
    /// </summary>
    private void ResetFields() {
      createShareQuota = 0;
      deleteShareSnapshots = false;
      // 4194304 is 4 × 1024 × 1024, the default FragmentSize.
      FragmentSize = 4194304;
      maxResults = -1;
      sendMetadata = false;
      sendMetadataOnCopy = false;
      useHttps = true;
      accessKey.L();
      accountName.L();
      signer.Cq();
      copyId.L();
      copyProgress.L();
      copyStatus.L();
      copyStatusDescription.L();
      // Default endpoint suffix. BuildUrl writes it right after the account name and the ".file"
      // literal.
      endpoint.m(".core.windows.net");
      this.metadata.Clear();
      prefix.L();
      queryParameters.Clear();
      ranges.Clear();
      fileEntries.Clear();
      content.Clear();
      nextMarker.L();
      shareName.L();
      this.sasToken.L();
      shares.Clear();
      listMarker.L();
      uploadUrl.L();
      connectionString.L();
    }
    public string GetAccessKey() {
      return accessKey.T();
    }
    public void SetAccessKey(string value) {
      accessKey.m(value);
    }
    public string GetAccountName() {
      return accountName.T();
    }
    public void SetAccountName(string value) {
      accountName.m(value);
    }
    public string GetEndpoint() {
      return endpoint.T();
    }
    /// <summary>
    /// The H() == 0 branch restores the ".core.windows.net" default. The Ta("/") branch cuts the
    /// buffer to H() - 1 because BuildUrl adds its own '/' right after the endpoint.
    /// </summary>
    public void SetEndpoint(string value) {
      endpoint.m(value);
      endpoint.r();
      if (endpoint.H() == 0) {
        endpoint.m(".core.windows.net");
      } else if (endpoint.Ta("/")) {
        endpoint.L(0, endpoint.H() - 1);
      }
    }
    private int GetMaxResults() {
      return maxResults;
    }
    private void SetMaxResults(int value) {
      // Admits -1 or 1 to 5000. For example, 0 and -2 fail the first test and 5001 fails the
      // second, each with MailException 202.
      if (!(value == -1 || value >= 1) || value > 5000) throw new MailException(202, "Valid values for MaxResults are -1 or 1-5000 (inclusive).");
      maxResults = value;
    }
    public ObjectList GetMetadata() {
      return this.metadata;
    }
    public string GetConnectionString() {
      return connectionString.T();
    }
    public void SetConnectionString(string value) {
      connectionString.m(value);
    }
    public string GetPrefix() {
      return prefix.T();
    }
    public void SetPrefix(string value) {
      prefix.m(value);
    }
    public ObjectList GetQueryParameters() {
      return queryParameters;
    }
    /// <summary>
    /// Reads through to the inherited TransferEngine Range value, which DownloadAsync checks before
    /// adding its own resume range.
    /// </summary>
    public override string CC() {
      return ((TransferEngine)this).Range.T();
    }
    public override void bX(string value) {
      ((TransferEngine)this).Range.m(value);
    }
    /// <summary>
    /// Refilled by each GetRangeListAsync call.
    /// </summary>
    public ObjectList GetRangeList() {
      return ranges;
    }
    public byte[] GetContentBytes() {
      return content.GetBytes();
    }
    public void SetContentBytes(byte[] value) {
      content.SetBytes(value);
    }
    public string GetNextMarker() {
      return nextMarker.T();
    }
    public void SetNextMarker(string value) {
      nextMarker.m(value);
    }
    public ObjectList GetFileEntries() {
      return fileEntries;
    }
    public string GetShareName() {
      return shareName.T();
    }
    /// <summary>
    /// EnsureShare rejects request methods while this is empty.
    /// </summary>
    public void SetShareName(string value) {
      shareName.m(value);
      shareName.k("/", "");
      shareName.J();
    }
    public string GetSasToken() {
      return this.sasToken.T();
    }
    public string GetListMarker() {
      return listMarker.T();
    }
    public void SetListMarker(string value) {
      listMarker.m(value);
    }
    public ObjectList GetShareEntries() {
      return shares;
    }
    public bool GetUseHttps() {
      return useHttps;
    }
    public void SetUseHttps(bool value) {
      useHttps = value;
    }
    /// <summary>
    /// ResetFields runs only after the base session returns. If the base throws, no finally block
    /// runs it.
    /// </summary>
    public override async System.Threading.Tasks.Task RunSessionAsync() {
      await base.RunSessionAsync();
      ResetFields();
    }
    /// <summary>
    /// A key-only option returns the current value, and an option with a value stores it and
    /// returns "". Keys not matched here go to the base class. APIVersion reports "2018-03-28", the
    /// same string sent as x-ms-version and as the SAS sv value.
    /// </summary>
    protected internal override async System.Threading.Tasks.Task<string> HandleOptionAsync(ConfigEntry2 option) {
      if (option.MatchesKey("APIVersion") && option.IsKeyOnly()) {
        return "2018-03-28";
      } else if (option.MatchesKey("CopyId") && option.IsKeyOnly()) {
        return copyId.T();
      } else if (option.MatchesKey("CopyProgress") && option.IsKeyOnly()) {
        return copyProgress.T();
      } else if (option.MatchesKey("CopyStatus") && option.IsKeyOnly()) {
        return copyStatus.T();
      } else if (option.MatchesKey("CopyStatusDesc") && option.IsKeyOnly()) {
        return copyStatusDescription.T();
      } else if (option.MatchesKey("CreateShareQuota")) {
        // Reads "0" until set. The value only affects later CreateShareAsync calls.
        if (option.IsKeyOnly()) return createShareQuota.ToString() ?? "";
        createShareQuota = option.AsInt();
      } else if (option.MatchesKey("DeleteShareSnapshots")) {
        if (option.IsKeyOnly()) return deleteShareSnapshots ? "True" : "False";
        deleteShareSnapshots = option.AsBool();
      } else if (option.MatchesKey("Endpoint")) {
        if (option.IsKeyOnly()) return GetEndpoint();
        // Goes through SetEndpoint, so the empty-value and trailing-slash handling applies here
        // too.
        SetEndpoint(option.RawValue());
      } else if (option.MatchesKey("FragmentSize") && !option.IsKeyOnly()) {
        // Assigning FragmentSize returns "" here and never reaches the base class. Reading
        // FragmentSize falls through to the base.
        return "";
      } else if (option.MatchesKey("LastStringToSign") && option.IsKeyOnly()) {
        return signer.Cp();
      } else if (option.MatchesKey("MaxResults")) {
        if (option.IsKeyOnly()) return GetMaxResults().ToString() ?? "";
        // SetMaxResults throws MailException 202 for values outside -1 or 1 to 5000.
        SetMaxResults(option.AsInt());
      } else if (option.MatchesKey("SendMetadata")) {
        if (option.IsKeyOnly()) return sendMetadata ? "True" : "False";
        sendMetadata = option.AsBool();
      } else if (option.MatchesKey("SendMetadataOnCopy")) {
        if (option.IsKeyOnly()) return sendMetadataOnCopy ? "True" : "False";
        sendMetadataOnCopy = option.AsBool();
      } else if (option.MatchesKey("SharedAccessSignature")) {
        if (option.IsKeyOnly()) return sasToken.T();
        // AppendSasToken drops everything up to and including the first '?' of the stored token.
        sasToken.m(option.RawValue());
      } else {
        string result = await base.HandleOptionAsync(option);
        return result;
      }
      return "";
    }
    /// <summary>
    /// The id comes from CopyFileAsync or the CopyId option. The request carries comp=copy, copyid
    /// and x-ms-copy-action: abort, and is sent with action code 5.
    /// </summary>
    public async System.Threading.Tasks.Task AbortCopyAsync(string destPath, string id) {
      EnsureShare();
      ValidateNonEmpty(destPath, "DestFilePath must be specified when calling this method.", true);
      RequireNonEmpty(id, "CopyId must be specified when calling this method.");
      TextBuffer3 url = new TextBuffer3();
      // Built before the query values are set. BuildRequestUrl later merges comp and copyid with
      // whatever BuildUrl put on the URL.
      BuildUrl(shareName.T(), destPath, url);
      SetExtraHeader("comp", "copy");
      SetExtraHeader("copyid", id);
      SetRequestHeader("x-ms-copy-action", "abort");
      await SendHeaderAsync(url.T(), 5, "");
    }
    /// <summary>
    /// Does the same as AddMetadata. It contains no await, so it finishes synchronously.
    /// </summary>
    public async System.Threading.Tasks.Task AddMetadataAsync(string name, string value) {
      FileRangeList item = new FileRangeList();
      item.a(name);
      item.P(value);
      metadata.Add(item);
    }
    public void AddMetadata(string name, string value) {
      FileRangeList item = new FileRangeList();
      item.a(name);
      item.P(value);
      this.metadata.Add(item);
    }
    /// <summary>
    /// Parameters stay in queryParameters for all later requests and SAS URLs until ResetFields
    /// clears them at session end.
    /// </summary>
    public async System.Threading.Tasks.Task AddQueryParameterAsync(string name, string value) {
      AddHeader(queryParameters, name, value, false);
    }
    /// <summary>
    /// Requires 0 &lt;= first &lt;= last. Both ends are inclusive in the HTTP range form, so first
    /// 0 and last 511 produce "bytes=0-511" and clear 512 bytes.
    /// </summary>
    public async System.Threading.Tasks.Task ClearRangeAsync(string path, long first, long last) {
      EnsureShare();
      ValidateNonEmpty(path, "DestFilePath must be specified when calling this method.", true);
      if (first < 0) throw new MailException(202, "First must be greater than or equal to 0.");
      if (last < 0) throw new MailException(202, "Last must be greater than or equal to 0.");
      if (last < first) throw new MailException(202, "Last must be greater than or equal to First.");
      TextBuffer3 url = new TextBuffer3();
      BuildUrl(shareName.T(), path, url);
      SetExtraHeader("comp", "range");
      SetRequestHeader("x-ms-write", "clear");
      ScratchBuffer.U("bytes=%lld-%lld", first, last);
      SetRequestHeader("x-ms-range", ScratchBuffer.T());
      await SendHeaderAsync(url.T(), 5, "");
    }
    /// <summary>
    /// The source is always on the current share. The destination uses destShare when it is
    /// non-empty and the current share otherwise. The copy id is returned only when the copy status
    /// matches "pending", so a copy reported in any other state returns "".
    /// </summary>
    public async System.Threading.Tasks.Task<string> CopyFileAsync(string fromPath, string toPath, string destShare) {
      EnsureShare();
      ValidateNonEmpty(fromPath, "FromFilePath must be specified when calling this method.", true);
      ValidateNonEmpty(toPath, "ToFilePath must be specified when calling this method.", true);
      TextBuffer3 share = new TextBuffer3();
      share.m(((Defaults)this).o(destShare) > 0 ? destShare : shareName.T());
      share.J();
      TextBuffer3 url = new TextBuffer3();
      BuildUrl(share.T(), toPath, url);
      // The source URL is built in ScratchBuffer, including any SAS token BuildUrl adds, and is
      // sent as x-ms-copy-source.
      BuildUrl(shareName.T(), fromPath, ScratchBuffer);
      SetRequestHeader("x-ms-copy-source", ScratchBuffer.T());
      if (sendMetadataOnCopy) {
        AddMetadataHeaders();
      }
      await SendHeaderAsync(url.T(), 5, "");
      // The copy headers are also exposed through the CopyId, CopyProgress, CopyStatus and
      // CopyStatusDesc options.
      ReadCopyStatus();
      return copyStatus.o("pending") ? copyId.T() : "";
    }
    /// <summary>
    /// Sends x-ms-type: file with the requested size in x-ms-content-length, without a body. It
    /// returns the normalized path from ScratchBuffer rather than the caller's text.
    /// UploadFileAsync calls this first when StartByte is 0.
    /// </summary>
    public async System.Threading.Tasks.Task<string> CreateFileAsync(string path, long length) {
      EnsureShare();
      ValidateNonEmpty(path, "NewFilePath must be specified when calling this method.", true);
      // A length of 0 is allowed. Only negative lengths fail, with MailException 202.
      if (length < 0) throw new MailException(202, "FileLength must be greater than or equal to 0.");
      NormalizePath(path, ScratchBuffer);
      TextBuffer3 url = new TextBuffer3();
      BuildUrl(shareName.T(), ScratchBuffer.T(), url);
      SetRequestHeader("x-ms-type", "file");
      SetRequestHeaderLong("x-ms-content-length", length);
      if (sendMetadata) {
        AddMetadataHeaders();
      }
      await SendHeaderAsync(url.T(), 5, "");
      return ScratchBuffer.T();
    }
    /// <summary>
    /// Differs from the file create only in the restype=directory query value and the absence of
    /// type and length headers.
    /// </summary>
    public async System.Threading.Tasks.Task<string> CreateDirectoryAsync(string path) {
      EnsureShare();
      ValidateNonEmpty(path, "NewFolderPath must be specified when calling this method.", true);
      NormalizePath(path, ScratchBuffer);
      TextBuffer3 url = new TextBuffer3();
      BuildUrl(shareName.T(), ScratchBuffer.T(), url);
      SetExtraHeader("restype", "directory");
      if (sendMetadata) {
        AddMetadataHeaders();
      }
      await SendHeaderAsync(url.T(), 5, "");
      return ScratchBuffer.T();
    }
    /// <summary>
    /// The URL names only the share, because the path argument to BuildUrl is "".
    /// </summary>
    public async System.Threading.Tasks.Task CreateShareAsync() {
      EnsureShare();
      TextBuffer3 url = new TextBuffer3();
      BuildUrl(shareName.T(), "", url);
      SetExtraHeader("restype", "share");
      if (createShareQuota > 0) {
        SetRequestHeaderInt("x-ms-share-quota", createShareQuota);
      }
      if (sendMetadata) {
        AddMetadataHeaders();
      }
      await SendHeaderAsync(url.T(), 5, "");
    }
    /// <summary>
    /// Deletes use action code 6, while create and set calls use 5.
    /// </summary>
    public async System.Threading.Tasks.Task DeleteFileAsync(string path) {
      EnsureShare();
      ValidateNonEmpty(path, "FilePath must be specified when calling this method.", true);
      TextBuffer3 url = new TextBuffer3();
      BuildUrl(shareName.T(), path, url);
      await SendHeaderAsync(url.T(), 6, "");
    }
    public async System.Threading.Tasks.Task DeleteDirectoryAsync(string path) {
      EnsureShare();
      ValidateNonEmpty(path, "FilePath must be specified when calling this method.", true);
      TextBuffer3 url = new TextBuffer3();
      BuildUrl(shareName.T(), path, url);
      // restype=directory is the only difference from DeleteFileAsync.
      SetExtraHeader("restype", "directory");
      await SendHeaderAsync(url.T(), 6, "");
    }
    public async System.Threading.Tasks.Task DeleteShareAsync() {
      EnsureShare();
      TextBuffer3 url = new TextBuffer3();
      BuildUrl(shareName.T(), "", url);
      SetExtraHeader("restype", "share");
      if (deleteShareSnapshots) {
        SetRequestHeader("x-ms-delete-snapshots", "include");
      }
      await SendHeaderAsync(url.T(), 6, "");
    }
    /// <summary>
    /// When Range.H() is 0 and StartByte &gt; 0, an open-ended x-ms-range continues from StartByte,
    /// so StartByte 1024 gives "bytes=1024-". ResetTransfer runs even if the request fails.
    /// SendFragmentsAsync(content, true) runs only after a successful request.
    /// </summary>
    public async System.Threading.Tasks.Task DownloadAsync(string path) {
      EnsureShare();
      ValidateNonEmpty(path, "FilePath must be specified when calling this method.", true);
      TextBuffer3 url = new TextBuffer3();
      BuildUrl(shareName.T(), path, url);
      try {
        ResumeOrCleanup(true);
        if (((TransferEngine)this).Range.H() == 0 && StartByte > 0L) {
          TextBuffer3 range = new TextBuffer3();
          range.m("bytes=");
          range.n(StartByte);
          range.W('-');
          SetRequestHeader("x-ms-range", range.T());
        }
        StartTransferDefault(true);
        await SendStringAsync(url.T(), 1, "", false);
      } finally {
        ResetTransfer();
      }
      await SendFragmentsAsync(content, true);
    }
    /// <summary>
    /// Resource type 0 marks a file. FetchResourceAsync also reads copy status for this type.
    /// </summary>
    public async System.Threading.Tasks.Task GetFilePropertiesAsync(string path) {
      EnsureShare();
      ValidateNonEmpty(path, "FilePath must be specified when calling this method.", true);
      await FetchResourceAsync(path, 0);
    }
    /// <summary>
    /// Resource type 1 adds restype=directory and skips the copy status.
    /// </summary>
    public async System.Threading.Tasks.Task GetDirectoryPropertiesAsync(string path) {
      EnsureShare();
      ValidateNonEmpty(path, "FilePath must be specified when calling this method.", true);
      await FetchResourceAsync(path, 1);
    }
    /// <summary>
    /// Builds the SAS URL locally and returns it. It needs the account name and access key, and no
    /// request is sent to the service.
    /// </summary>
    public async System.Threading.Tasks.Task<string> GetSharedAccessSignatureAsync(string path, string permissions, string startTime, string expiryTime) {
      EnsureShare();
      RequireNonEmpty(accountName.T(), "The Account property must be set before calling this method.");
      RequireNonEmpty(accessKey.T(), "The AccessKey property must be set before calling this method.");
      int siIndex = FindHeaderIndex(queryParameters, "si");
      // Without a non-empty "si" query parameter, both permissions and expiryTime are required.
      // With one, either may be empty.
      if (siIndex < 0 || ((Defaults)this).o(((ErrorBase)queryParameters[siIndex]).r()) == 0) {
        RequireNonEmpty(permissions, "Permissions must be specified when calling this method unless a non-empty \"si\" query parameter is present.");
        RequireNonEmpty(expiryTime, "ExpiryTime must be specified when calling this method unless a non-empty \"si\" query parameter is present.");
      }
      TextBuffer3 filePath = new TextBuffer3();
      NormalizePath(path, filePath);
      // A path that normalizes to "/" is treated as no path, which yields a share-level signature
      // (sr=s) instead of a file-level one (sr=f).
      if (filePath.o("/")) {
        filePath.L();
      }
      // ScratchBuffer first receives the signature from signer.M and is then reused for the
      // finished URL that the method returns.
      ScratchBuffer.L();
      try {
        TextBuffer3 resource = new TextBuffer3();
        SetExtraHeader("sv", "2018-03-28");
        SetExtraHeaderIfNotEmpty("sp", permissions);
        SetExtraHeaderIfNotEmpty("st", startTime);
        SetExtraHeaderIfNotEmpty("se", expiryTime);
        SetExtraHeader("sr", filePath.H() > 0 ? "f" : "s");
        resource.m(shareName.T());
        if (filePath.H() > 0) {
          resource.a(filePath.T());
        }
        // true keeps the sv, sp, st, se and sr values already set from being replaced by user
        // parameters of the same name.
        ApplyQueryParameters(true);
        signer.T(accountName.T(), accessKey.T());
        // Signs with the query values collected so far. For that reason sig is added afterwards
        // and is not covered by its own signature.
        signer.M("file", resource.T(), ExtraHeaders, ScratchBuffer);
        SetExtraHeader("sig", ScratchBuffer.T());
        // resource is reused to hold the plain URL. BuildRequestUrl then appends every collected
        // value, now including sig.
        BuildUrl(shareName.T(), filePath.T(), resource);
        BuildRequestUrl(resource.T(), ScratchBuffer);
      } finally {
        // Runs whether or not signing succeeds.
        ResetSession2();
      }
      return ScratchBuffer.T();
    }
    /// <summary>
    /// Replaces the ranges list with the Start/End pairs from the /Ranges response. Entries are
    /// indexed from 1 to the count f() returns.
    /// </summary>
    public async System.Threading.Tasks.Task GetRangeListAsync(string path) {
      EnsureShare();
      ValidateNonEmpty(path, "FilePath must be specified when calling this method.", true);
      TextBuffer3 url = new TextBuffer3();
      BuildUrl(shareName.T(), path, url);
      SetExtraHeader("comp", "rangelist");
      await SendHeaderAsync(url.T(), 1, "");
      T("/Ranges");
      ranges.Clear();
      int count = f();
      if (count > 0) {
        RangeEntry range = null;
        for (int index = 1; index <= count; index++) {
          range = new RangeEntry();
          S("/Ranges", index, "/Start");
          range.n(iP());
          S("/Ranges", index, "/End");
          range.L(iP());
          ranges.Add(range);
        }
      }
    }
    /// <summary>
    /// Sends two requests to the share: one for its properties (action 3) and one with comp=stats
    /// (action 1). SendRequest skips ResetBuffers while DebugLogging is true, and ResetBuffers is
    /// called once here at the start.
    /// </summary>
    public async System.Threading.Tasks.Task FetchShareStatsAsync() {
      EnsureShare();
      ShareProperties stats = new ShareProperties();
      try {
        DebugLogging = true;
        ResetBuffers();
        TextBuffer3 url = new TextBuffer3();
        BuildUrl(shareName.T(), "", url);
        SetExtraHeader("restype", "share");
        await SendHeaderAsync(url.T(), 3, "");
        // Reads the first response's headers before the second request can replace them.
        FillShareProperties(shareName.T(), stats);
        ReadMetadata();
        SetExtraHeader("restype", "share");
        SetExtraHeader("comp", "stats");
        await SendHeaderAsync(url.T(), 1, "");
        T("/ShareStats/ShareUsage");
        stats.x(Z());
        // After this, shares holds only this share. The event fires after DebugLogging is
        // restored.
        shares.Clear();
        shares.Add(stats);
      } finally {
        DebugLogging = false;
      }
      FireShareList(stats.V(), stats.I(), stats.c(), stats.o());
    }
    /// <summary>
    /// Lists one page of entries under a folder on the current share, continuing from nextMarker.
    /// Callers page by calling again while GetNextMarker is non-empty.
    /// </summary>
    public async System.Threading.Tasks.Task ListFilesAndDirectoriesAsync(string path) {
      EnsureShare();
      TextBuffer3 folder = new TextBuffer3();
      TextBuffer3 url = new TextBuffer3();
      NormalizePath(path, folder);
      BuildUrl(shareName.T(), folder.T(), url);
      SetExtraHeader("restype", "directory");
      SetExtraHeader("comp", "list");
      SetExtraHeaderIfNotEmpty("marker", nextMarker.T());
      SetExtraHeaderIfNotEmpty("prefix", prefix.T());
      if (maxResults > 0) {
        SetExtraHeaderInt("maxresults", maxResults);
      }
      await SendHeaderAsync(url.T(), 1, "");
      // With AccumulatePages on and a marker sent, earlier pages are kept. A call without a marker
      // always starts a fresh list.
      if (!AccumulatePages || nextMarker.H() == 0) {
        fileEntries.Clear();
      }
      ParseEntries(shareName.T(), folder.T());
      // A response with no NextMarker element empties nextMarker, which ends a paging loop.
      if (!await n("/EnumerationResults/NextMarker", nextMarker)) {
        nextMarker.L();
      }
    }
    public async System.Threading.Tasks.Task ListSharesAsync() {
      TextBuffer3 url = new TextBuffer3();
      // Empty share and path give the account root URL, which is where comp=list returns shares.
      BuildUrl("", "", url);
      SetExtraHeader("comp", "list");
      SetExtraHeaderIfNotEmpty("marker", listMarker.T());
      SetExtraHeaderIfNotEmpty("prefix", prefix.T());
      if (maxResults > 0) {
        SetExtraHeaderInt("maxresults", maxResults);
      }
      await SendHeaderAsync(url.T(), 1, "");
      if (!AccumulatePages || listMarker.H() == 0) {
        shares.Clear();
      }
      ParseShares();
      if (!await n("/EnumerationResults/NextMarker", listMarker)) {
        listMarker.L();
      }
    }
    /// <summary>
    /// Passing null makes UploadRangeAsync take its bytes and length from content.
    /// </summary>
    public async System.Threading.Tasks.Task WriteRangeAsync(string path, long offset) {
      EnsureShare();
      ValidateNonEmpty(path, "FilePath must be specified when calling this method.", true);
      if (offset < 0) throw new MailException(202, "WriteOffset must be greater than or equal to 0.");
      TextBuffer3 url = new TextBuffer3();
      BuildUrl(shareName.T(), path, url);
      await UploadRangeAsync(url.T(), offset, null);
    }
    public async System.Threading.Tasks.Task ResizeFileAsync(string path, long newSize) {
      EnsureShare();
      ValidateNonEmpty(path, "FilePath must be specified when calling this method.", true);
      if (newSize < 0) throw new MailException(202, "NewSize must be greater than or equal to 0.");
      TextBuffer3 url = new TextBuffer3();
      BuildUrl(shareName.T(), path, url);
      SetExtraHeader("comp", "properties");
      SetRequestHeaderLong("x-ms-content-length", newSize);
      await SendHeaderAsync(url.T(), 5, "");
    }
    /// <summary>
    /// Quota must be at least 1. CreateShareAsync, by contrast, omits the quota header when
    /// createShareQuota is 0.
    /// </summary>
    public async System.Threading.Tasks.Task SetShareQuotaAsync(int quota) {
      EnsureShare();
      if (quota < 1) throw new MailException(202, "Quota must be greater than or equal to 1.");
      TextBuffer3 url = new TextBuffer3();
      BuildUrl(shareName.T(), "", url);
      SetExtraHeader("restype", "share");
      SetExtraHeader("comp", "properties");
      SetRequestHeaderInt("x-ms-share-quota", quota);
      await SendHeaderAsync(url.T(), 5, "");
    }
    /// <summary>
    /// resourceType 0 is a file, 1 a directory and 2 the share. The whole metadata list is sent, so
    /// values left there by a property fetch are sent back too.
    /// </summary>
    public async System.Threading.Tasks.Task SetMetadataAsync(string path, int resourceType) {
      EnsureShare();
      if (resourceType < 0 || resourceType > 2) throw new MailException(202, "ResourceType must be 0, 1, or 2.");
      // Only file and directory targets need a path. A missing one raises MailException 604 with
      // the type number in its text.
      if (resourceType < 2 && (path == null || ((Defaults)this).o(path) == 0)) {
        TextBuffer3 message = new TextBuffer3();
        message.U("Path must be specified when calling this method with a ResourceType of %d.", resourceType);
        throw new MailException(604, message.T());
      }
      TextBuffer3 url = new TextBuffer3();
      BuildUrl(shareName.T(), resourceType < 2 ? path : "", url);
      AddMetadataHeaders();
      SetExtraHeader("comp", "metadata");
      if (resourceType == 1) {
        SetExtraHeader("restype", "directory");
      } else if (resourceType == 2) {
        SetExtraHeader("restype", "share");
      }
      await SendHeaderAsync(url.T(), 5, "");
    }
    /// <summary>
    /// Uploads the local source through UploadFileAsync to the normalized path and returns that
    /// path.
    /// </summary>
    public async System.Threading.Tasks.Task<string> RenameFileAsync(string path) {
      EnsureShare();
      ValidateNonEmpty(path, "NewFilePath must be specified when calling this method.", true);
      TextBuffer3 filePath = new TextBuffer3();
      NormalizePath(path, filePath);
      await UploadFileAsync(filePath.T());
      ScratchBuffer.Ts(filePath);
      return ScratchBuffer.T();
    }
    /// <summary>
    /// Turns each metadata item into a request header. Names that fail the TT("x-ms-meta-") check
    /// are rebuilt with "x-ms-meta-" in front, and names that pass are sent unchanged.
    /// </summary>
    private void AddMetadataHeaders() {
      FileRangeList item;
      TextBuffer3 name = new TextBuffer3();
      for (int index = 0; index < metadata.Count; index++) {
        item = (FileRangeList)metadata[index];
        name.m(item.T());
        if (!name.TT("x-ms-meta-")) {
          name.m("x-ms-meta-");
          name.a(item.T());
        }
        SetRequestHeader(name.T(), item.n());
      }
    }
    /// <summary>
    /// Parts are written in this order: scheme, account name, ".file", endpoint, '/', share, path
    /// through PathEncoder.u, then the SAS token. The path is used only when the share is
    /// non-empty.
    /// </summary>
    private void BuildUrl(string share, string path, TextBuffer3 url) {
      url.m(useHttps ? "https://" : "http://");
      url.a(accountName.T());
      url.a(".file");
      url.a(endpoint.T());
      url.W('/');
      if (((Defaults)this).o(share) > 0) {
        url.a(share);
        if (((Defaults)this).o(path) > 0) {
          if (o("/", path, 1) != 0) {
            url.W('/');
          }
          PathEncoder.u(path, url);
          if (url.Ta("/")) {
            url.L(0, url.H() - 1);
          }
        }
      }
      AppendSasToken(url);
    }
    /// <summary>
    /// Writes into the buffer passed in, so callers such as CreateFileAsync and FetchResourceAsync
    /// that pass ScratchBuffer lose its previous contents. Trimming is skipped when the result is
    /// at most one character long.
    /// </summary>
    private void NormalizePath(string path, TextBuffer3 result) {
      result.L();
      if (o("/", path, 1) != 0) {
        result.W('/');
      }
      result.a(path);
      if (result.H() > 1 && result.Ta("/")) {
        result.L(0, result.H() - 1);
      }
    }
    /// <summary>
    /// Sends a properties request (action 3) and turns the response headers into one FileProperties
    /// entry. That entry replaces fileEntries and is raised through FireResourceList.
    /// </summary>
    private async System.Threading.Tasks.Task FetchResourceAsync(string path, int resourceType) {
      TextBuffer3 url = new TextBuffer3();
      NormalizePath(path, ScratchBuffer);
      BuildUrl(shareName.T(), ScratchBuffer.T(), url);
      if (resourceType == 1) {
        SetExtraHeader("restype", "directory");
      }
      FileProperties properties = new FileProperties();
      await SendHeaderAsync(url.T(), 3, "");
      FillFileProperties(shareName.T(), ScratchBuffer.T(), resourceType, properties);
      ReadMetadata();
      // Copy status is read only for files (resourceType 0).
      if (resourceType == 0) {
        ReadCopyStatus();
      }
      fileEntries.Clear();
      fileEntries.Add(properties);
      FireResourceList(properties.f(), properties.P(), properties.c(), properties.o(), properties.V(), properties.y(), properties.J());
    }
    private void ReadCopyStatus() {
      copyId.m(GetHeaderValue("x-ms-copy-id"));
      copyProgress.m(GetHeaderValue("x-ms-copy-progress"));
      copyStatus.m(GetHeaderValue("x-ms-copy-status"));
      copyStatusDescription.m(GetHeaderValue("x-ms-copy-status-description"));
    }
    /// <summary>
    /// Clears the list first, so metadata queued for sending is lost. 10 is the length of the
    /// "x-ms-meta-" prefix. Entries are added through AddMetadata.
    /// </summary>
    private void ReadMetadata() {
      this.metadata.Clear();
      TextBuffer3 name = new TextBuffer3();
      ObjectList headers = IV();
      for (int index = 0; index < headers.Count; index++) {
        NameValueEntry header = (NameValueEntry)headers[index];
        name.m(header.GetName());
        if (name.TT("x-ms-meta-")) {
          name.U(10);
          AddMetadata(name.T(), header.GetValue());
        }
      }
    }
    /// <summary>
    /// Takes content type, MD5, ETag, Last-Modified and length from the last response's headers. A
    /// missing Content-Length gives a size of 0.
    /// </summary>
    private void FillFileProperties(string share, string path, int resourceType, FileProperties properties) {
      TextBuffer3 text = new TextBuffer3();
      properties.I(GetHeaderValue("Content-MD5"));
      properties.V(GetHeaderValue("Content-Type"));
      properties.r(GetHeaderValue("ETag"));
      properties.a(GetHeaderValue("Last-Modified"));
      text.m(path);
      // Ty('/') + 1 is the position just after the last '/' match in the path.
      text.U(text.Ty('/') + 1);
      properties.D(text.T());
      properties.H(path);
      properties.Q(share);
      text.m(GetHeaderValue("Content-Length"));
      properties.U(text.H() > 0 ? text.x() : 0L);
      properties.o(resourceType);
    }
    /// <summary>
    /// Appends entries without clearing, because the caller decides whether pages accumulate.
    /// Elements matching "File" get type 0 and a Content-Length size, and all others get type 1.
    /// Each entry's path is the folder joined to its name with one '/'.
    /// </summary>
    private void ParseEntries(string share, string folder) {
      T("/EnumerationResults/Entries");
      int count = f();
      int resourceType;
      TextBuffer3 path = new TextBuffer3();
      for (int index = 1; index <= count; index++) {
        y("/EnumerationResults/Entries", index);
        resourceType = ((Defaults)this).B("File", U()) == 0 ? 0 : 1;
        path.m(folder);
        if (!path.Ta("/")) {
          path.W('/');
        }
        S("/EnumerationResults/Entries", index, "/Name");
        path.a(base.Q());
        FileProperties entry = new FileProperties();
        entry.D(base.Q());
        entry.H(path.T());
        entry.Q(share);
        entry.o(resourceType);
        if (resourceType == 0) {
          S("/EnumerationResults/Entries", index, "/Properties/Content-Length");
          entry.U(iP());
        }
        fileEntries.Add(entry);
        FireResourceList(entry.f(), entry.P(), entry.c(), entry.o(), entry.V(), entry.y(), entry.J());
      }
    }
    private void FillShareProperties(string share, ShareProperties properties) {
      TextBuffer3 quota = new TextBuffer3();
      properties.B(GetHeaderValue("ETag"));
      properties.J(GetHeaderValue("Last-Modified"));
      properties.G(share);
      quota.m(GetHeaderValue("x-ms-share-quota"));
      properties.e(quota.a());
    }
    /// <summary>
    /// Appends one ShareProperties entry per /EnumerationResults/Shares element, indexed from 1,
    /// and fires FireShareList for each. ListSharesAsync handles clearing.
    /// </summary>
    private void ParseShares() {
      T("/EnumerationResults/Shares");
      for (int count = f(), index = 1; index <= count; index++) {
        ShareProperties share = new ShareProperties();
        S("/EnumerationResults/Shares", index, "/Properties/Etag");
        share.B(base.Q());
        S("/EnumerationResults/Shares", index, "/Properties/Last-Modified");
        share.J(base.Q());
        S("/EnumerationResults/Shares", index, "/Name");
        share.G(base.Q());
        S("/EnumerationResults/Shares", index, "/Properties/Quota");
        share.e(Z());
        shares.Add(share);
        FireShareList(share.V(), share.I(), share.c(), share.o());
      }
    }
    /// <summary>
    /// The range is inclusive. For example, 10 bytes at offset 100 give "bytes=100-109". A length
    /// of 0 gives "bytes=100-100", because the decrement is skipped.
    /// </summary>
    private async System.Threading.Tasks.Task UploadRangeAsync(string url, long offset, ByteBuffer3 data) {
      TextBuffer3 range = new TextBuffer3();
      long length = data != null ? data.GetLength() : GetRemainingLength(content);
      long last = length;
      if (last > 0) {
        last--;
      }
      last += offset;
      SetExtraHeader("comp", "range");
      SetRequestHeader("x-ms-write", "update");
      range.m("bytes=");
      range.n(offset);
      range.W('-');
      range.n(last);
      SetRequestHeader("x-ms-range", range.T());
      try {
        BeginProgressOnce(length);
        // Bytes come from three sources in turn: an explicit fragment, then content when
        // TryPrepareSourceAsync succeeds, and otherwise a header-only send with the length passed
        // to signer.B.
        if (data != null) {
          await SendRequest(url, 5, data.GetBytes(), data.GetLength(), false);
        } else if (await TryPrepareSourceAsync("")) {
          await SendRequest(url, 5, content.GetBytes(), content.GetLength(), false);
        } else {
          signer.B(length);
          await SendHeaderAsync(url, 5, "");
        }
      } finally {
        // EndProgress runs even if sending fails, which pairs it with BeginProgressOnce.
        EndProgress();
      }
    }
    /// <summary>
    /// When data is pending, the source is first passed through EncryptFileAsync into a temporary
    /// file, and the upload length becomes that file's size. The file is created only when
    /// StartByte is 0, so a resumed upload does not recreate it. uploadUrl must be set before
    /// SendFileAsync, because OnFragmentAsync reads it.
    /// </summary>
    private async System.Threading.Tasks.Task UploadFileAsync(string path) {
      ValidateLocalFileReadable();
      TextBuffer3 tempPath = new TextBuffer3();
      bool encrypted = false;
      long length = GetRemainingLength(content);
      // HasPendingData2 is consulted only when content has remaining bytes or UploadStream is set.
      if (!(length > 0 || UploadStream != null) ? false : HasPendingData2()) {
        ReadTempPath(tempPath);
        await EncryptFileAsync(tempPath.T(), true, content, UploadStream);
        encrypted = true;
        length = GetFileLength(tempPath.T());
      }
      try {
        DebugLogging = true;
        ResetBuffers();
        if (StartByte == 0L) {
          await CreateFileAsync(path, length);
        }
        BuildUrl(shareName.T(), path, uploadUrl);
        await SendFileAsync(length, content, tempPath.T());
      } finally {
        DebugLogging = false;
        // The temporary file is deleted whether the upload succeeds or fails.
        if (encrypted) DeleteLocalFile(tempPath.T());
        ResetSession2();
      }
    }
    /// <summary>
    /// Raises MailException 604 when the share name is empty.
    /// </summary>
    private void EnsureShare() {
      if (shareName.H() == 0) throw new MailException(604, "Share must be set before calling this method.");
    }
    /// <summary>
    /// Each fragment is written at StartByte, which then moves past it. With 4194304-byte
    /// fragments, the second one is written at offset 4194304.
    /// </summary>
    protected internal override async System.Threading.Tasks.Task OnFragmentAsync(ByteBuffer3 data, long position) {
      await UploadRangeAsync(uploadUrl.T(), StartByte, data);
      StartByte = StartByte + data.GetLength();
    }
    /// <summary>
    /// Joins with '?' when the URL has no query yet and '&amp;' otherwise. Text up to the token's
    /// own first '?' is dropped, so a token with or without a leading '?' is added the same way.
    /// </summary>
    private void AppendSasToken(TextBuffer3 url) {
      if (((Defaults)this).o(GetSasToken()) > 0) {
        TextBuffer3 token = new TextBuffer3();
        token.m(GetSasToken());
        int position = token.TE('?');
        if (position > -1) {
          token.U(position + 1);
        }
        position = url.TE('?');
        if (position == -1) {
          url.a("?");
        } else {
          url.a("&");
        }
        url.a(token.T());
      }
    }
    /// <summary>
    /// With skipExisting false, user parameters overwrite values of the same name already set. With
    /// true, existing values win.
    /// </summary>
    private void ApplyQueryParameters(bool skipExisting) {
      int index = 0;
      while (index < queryParameters.Count) {
        ErrorBase parameter = (ErrorBase)queryParameters[index];
        if (skipExisting && ContainsHeader(ExtraHeaders, parameter.P())) {
        } else SetExtraHeader(parameter.P(), parameter.r());
        index++;
      }
    }
    /// <summary>
    /// First adds the user parameters. It then takes any query already on baseUrl, such as a SAS
    /// token, splits it on '&amp;' and moves each piece into ExtraHeaders. Finally it writes all
    /// ExtraHeaders back as '?' then '&amp;'-joined pairs. A piece with no '=' or with '=' as its
    /// last character gets an empty value, and a piece starting with '=' followed by more text is
    /// skipped.
    /// </summary>
    private void BuildRequestUrl(string baseUrl, TextBuffer3 url) {
      url.m(baseUrl);
      url.y();
      int queryStart;
      for (int index = 0; index < queryParameters.Count; index++) {
        ErrorBase parameter = (ErrorBase)queryParameters[index];
        SetExtraHeader(parameter.P(), parameter.r());
      }
      queryStart = url.TE('?');
      if (queryStart > -1) {
        StringList parts = new StringList();
        SplitInto(url.Th(queryStart + 1), "&", parts);
        url.L(0, queryStart);
        TextBuffer3 name = new TextBuffer3();
        TextBuffer3 value = new TextBuffer3();
        for (int index = 0; index < parts.GetCount(); index++) {
          name.m(parts.GetString(index));
          int separator = name.TE('=');
          if (separator < 0 || separator >= name.H() - 1) {
            value.L();
            if (separator > 0) name.L(0, separator);
          } else if (separator > 0) {
            value.m(name.Th(separator + 1));
            value.TT();
            name.L(0, separator);
          } else {
            continue;
          }
          SetExtraHeader(name.T(), value.T());
        }
      }
      for (int index = 0; index < ExtraHeaders.Count; index++) {
        ErrorBase parameter = (ErrorBase)ExtraHeaders[index];
        url.W(index > 0 ? '&' : '?');
        url.TF(parameter.P());
        url.W('=');
        url.TF(parameter.r());
      }
    }
    /// <summary>
    /// Adds x-ms-version, then reads connectionString as CRLF-separated header lines. A line with
    /// ':' starts a new header split at its first colon. A line without ':' is added to the
    /// previous header after a space, and is ignored when no header comes before it.
    /// </summary>
    private void AddStandardHeaders() {
      TextBuffer3 line = new TextBuffer3();
      SetRequestHeader("x-ms-version", "2018-03-28");
      ValueSplitter lines = new ValueSplitter();
      ErrorDetail2 header = null;
      lines.I(connectionString.T(), "\r\n");
      lines.a(true);
      while (lines.P()) {
        line.m(lines.T());
        int colon = line.TE(':');
        if (colon >= 0) {
          header = new ErrorDetail2();
          header.T(line.T(), colon);
          line.TW(colon + 1);
          line.r();
          header.V(line.T());
          RequestHeaders.Add(header);
        } else if (header != null) {
          line.r();
          header.D(" ");
          header.D(line.T());
        }
      }
    }
    /// <summary>
    /// Must run after every header and query value is in place, because signer.i receives both
    /// ExtraHeaders and RequestHeaders.
    /// </summary>
    private void AuthorizeRequest(int action, string url) {
      TextBuffer3 method = new TextBuffer3();
      TextBuffer3 authorization = new TextBuffer3();
      WriteHttpAction(action, method);
      signer.T(accountName.T(), accessKey.T());
      signer.i(method.T(), url, ExtraHeaders, RequestHeaders, authorization);
      ((HttpClientSession)this).bE(authorization.T());
    }
    /// <summary>
    /// Writes each request header as "Name: value" followed by CRLF.
    /// </summary>
    private void PublishHeaders() {
      TextBuffer3 text = new TextBuffer3();
      ErrorBase header = null;
      for (int index = 0; index < RequestHeaders.Count; index++) {
        header = (ErrorBase)RequestHeaders[index];
        text.a(header.P());
        text.a(": ");
        text.a(header.r());
        text.a("\r\n");
      }
      base.cD(text.T());
    }
    /// <summary>
    /// A negative length means the whole data array is sent. Order matters: query values, final
    /// URL, standard headers, length for signer, authorization, headers, then body. Signing needs
    /// everything before it.
    /// </summary>
    protected internal override async System.Threading.Tasks.Task SendRequest(string url, int action, byte[] data, int length, bool flag) {
      TextBuffer3 requestUrl = new TextBuffer3();
      if (length < 0) length = data.Length;
      try {
        ApplyQueryParameters(false);
        BuildRequestUrl(url, requestUrl);
        AddStandardHeaders();
        if (length > 0) {
          signer.B(length);
        }
        AuthorizeRequest(action, requestUrl.T());
        PublishHeaders();
        base.BF(requestUrl.T());
        U(data, 0, length);
        await ExecuteRequestAsync(action, flag);
      } finally {
        // FetchShareStatsAsync and UploadFileAsync set DebugLogging so buffers survive across
        // their several requests. They call ResetBuffers themselves.
        if (!DebugLogging) ResetBuffers();
        LogTransfer();
        ResetSession2();
      }
    }
    /// <summary>
    /// After the base reset, clears four base values with "". Every SendRequest and every SAS build
    /// ends here.
    /// </summary>
    protected internal override void ResetSession2() {
      base.ResetSession2();
      base.bE("");
      base.cN("");
      base.cD("");
      base.bX("");
    }
    /// <summary>
    /// Does nothing unless an x-ms-error-code header has a non-empty value. A failure while adding
    /// the body text is swallowed, leaving the code-only message. "AuthenticationFailed" maps to
    /// 603 and anything else to 600.
    /// </summary>
    protected internal override void OnRetry() {
      string code = GetHeaderValue("x-ms-error-code");
      if (((Defaults)this).o(code) <= 0) return;
      TextBuffer3 message = new TextBuffer3();
      try {
        message.U("Server Error [%s]: ", code);
        message.a(Bl(It()));
      } catch (System.Exception) {
      }
      if (message.H() == 0) return;
      if (message.Tn("AuthenticationFailed")) {
        throw new MailException(603, message.T());
      }
      throw new MailException(600, message.T());
    }
    /// <summary>
    /// Parses the error body for Code and, when present, Message, Reason and HeaderName. For
    /// example: "Server Error [X]: text (Reason: r)". If parsing fails, the message becomes a fixed
    /// text that does not contain "AuthenticationFailed", so the error is always 600.
    /// </summary>
    protected internal override async System.Threading.Tasks.Task HandleError(TextBuffer3 response) {
      TextBuffer3 message = new TextBuffer3();
      base.e();
      try {
        iiu.n(response.T());
        await iiu.pX();
        T("/Error/Code");
        message.U("Server Error [%s]", base.Q());
        if (await L("/Error/Message")) {
          message.a(": ");
          message.a(base.Q());
        }
        if (await L("/Error/Reason")) {
          message.a(" (Reason: ");
          message.a(base.Q());
          message.W(')');
        }
        if (await L("/Error/HeaderName")) {
          message.a(" (HeaderName: ");
          message.a(base.Q());
          message.W(')');
        }
      } catch (System.Exception) {
        message.m("Unable to parse the response error from the received data.");
      }
      if (message.Tn("AuthenticationFailed")) {
        throw new MailException(603, message.T());
      }
      throw new MailException(600, message.T());
    }
    /// <summary>
    /// Forwards to the owner when it implements IShareEvents, passing the interrupt array through
    /// unchanged.
    /// </summary>
    public override void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
      if (events != null) {
        events.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt);
      }
    }

    /// <summary>
    /// Raised once per entry by ParseEntries and once per fetch by FetchResourceAsync.
    /// </summary>
    public void FireResourceList(string name, string path, string share, int resourceType, string contentType, long size, string lastModified) {
      if (events != null) {
        events.FireResourceList(name, path, share, resourceType, contentType, size, lastModified);
      }
    }

    /// <summary>
    /// Raised once per share by ParseShares and once by FetchShareStatsAsync.
    /// </summary>
    public void FireShareList(string name, string etag, string lastModified, int quota) {
      if (events != null) {
        events.FireShareList(name, etag, lastModified, quota);
      }
    }
  }
}
