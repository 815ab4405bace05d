using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
#pragma warning disable 1998

namespace BlobStorage {
  // B2Client's state, constructor and the methods its pieces call that no piece holds (modelled on the sync
  // engine StorageClient), and the halves of the pieces' state machines that no piece holds.
  internal partial class B2Client : ElementAccessor, IFileListEventsV2, IBaseTransferEvents, ISslEvents {

    private sealed partial class ListKeysStateMachine : IAsyncStateMachine {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public B2Client Owner;
      private TextBuffer3 request;
      private TaskAwaiter awaiter;
      private TaskAwaiter<bool> boolAwaiter;
      private bool hasMore;
    }

    private sealed partial class CopyFileAsyncState : IAsyncStateMachine {
      public int State;
      public AsyncTaskMethodBuilder<string> Builder;
      public string SourceFileId;
      public string DestinationBucketId;
      public string DestinationFileName;
      public B2Client Owner;
      private TextBuffer3 Request;
      private TaskAwaiter Awaiter;
    }

    private sealed partial class ListFileVersionsState : IAsyncStateMachine {
      void IAsyncStateMachine.MoveNext() {
        Run();
      }

      private async void Run() {
        try {
          await Client.ListFileVersionIdsAsync(BucketId, FileName, Parser);
        } catch (Exception ex) {
          State = -2;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Builder.SetResult();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) { }
    }

    private sealed partial class DeleteKeyStateMachine : IAsyncStateMachine {
      void IAsyncStateMachine.MoveNext() {
        Run();
      }

      private async void Run() {
        try {
          await Owner.DeleteKeyAsync(KeyId);
        } catch (Exception ex) {
          State = -2;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Builder.SetResult();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) { }
    }

    IFileListEventsV2 eventSink = null;
    B2AccountInfo credentials = new B2AccountInfo();
    ObjectList appKeys = new ObjectList();
    ObjectList buckets = new ObjectList();
    ObjectList files = new ObjectList();
    ObjectList metadataList = new ObjectList();
    ObjectList parts = new ObjectList();
    ObjectList queryParams = new ObjectList();
    ObjectList FileInfoEntries = new ObjectList();
    TextBuffer3 requestBody = new TextBuffer3();       // the account's authorization token
    TextBuffer3 apiUrl = new TextBuffer3();
    TextBuffer3 downloadUrl = new TextBuffer3();
    TextBuffer3 downloadAuthToken = new TextBuffer3();
    TextBuffer3 applicationKeyId = new TextBuffer3();
    TextBuffer3 applicationKey = new TextBuffer3();
    TextBuffer3 ddw = new TextBuffer3();               // AppKeyMarker
    TextBuffer3 NextMarker = new TextBuffer3();        // FileMarker
    TextBuffer3 NextVersionMarker = new TextBuffer3(); // VersionMarker
    TextBuffer3 Prefix = new TextBuffer3();
    TextBuffer3 Delimiter = new TextBuffer3();
    TextBuffer3 contentType = new TextBuffer3();
    TextBuffer3 LastModified = new TextBuffer3();      // src_last_modified_millis sent with an upload
    TextBuffer3 dee = new TextBuffer3();               // ifRevisionIs of UpdateBucket
    TextBuffer3 headerText = new TextBuffer3();        // OtherHeaders
    TextBuffer3 partMarker = new TextBuffer3();
    TextBuffer3 dem = new TextBuffer3();               // the large file being uploaded
    TextBuffer3 den = new TextBuffer3();               // its upload part URL
    TextBuffer3 del = new TextBuffer3();               // and that URL's token
    ByteBuffer3 transport = new ByteBuffer3();         // FileData
    int deo;                                           // the next part number of the large file
    int authStage;                                     // which token the request carries: 0 account, 1 download, 2 upload, 3 upload part
    int uploadCount;                                   // the kind of the last file listing
    int timeoutMs;                                     // maxFileCount
    int pendingCount;                                  // maxKeyCount
    int maxRetries;                                    // maxPartCount
    bool updateMetadata;
    bool clearOnReset;
    bool isAuthorized;                                 // the credentials changed since the last authorization
    bool listFileInfo;
    long LargeFileThreshold;

    public B2Client(object owner, object context) : base(owner, context) {
      if (owner is IFileListEventsV2) eventSink = (IFileListEventsV2)owner;
      isAuthorized = false;
      authStage = 0;
      FragmentSize = -1;
      uploadCount = -1;
      listFileInfo = false;
      pendingCount = -1;
      maxRetries = -1;
      timeoutMs = -1;
      deo = 0;
      IgnoreRange = true;
      updateMetadata = false;
      LargeFileThreshold = -1L;
      clearOnReset = false;
      cG(2);  // AuthScheme Proprietary: the requests carry the token in Authorization as it is
    }

    void BuildApiUrl(string operation, TextBuffer3 url) {
      url.Assign(apiUrl.GetText());
      url.Append("/b2api/");
      url.Append("v2");
      url.AppendChar('/');
      url.Append(operation);
    }

    public async Task AuthorizeAsync() {
      RequireNonEmpty(applicationKeyId.GetText(), "The ApplicationKeyId property must be set before calling this method.");
      RequireNonEmpty(applicationKey.GetText(), "The ApplicationKey property must be set before calling this method.");

      cG(0);  // AuthScheme Basic, for the key id and key
      SetApplicationKeyId(applicationKeyId.GetText());
      SetApplicationKey(applicationKey.GetText());
      authStage = -1;

      try {
        await SendHeaderAsync("https://api.backblazeb2.com/b2api/v2/b2_authorize_account", 1, "");
      } finally {
        cG(2);
      }
      await ParseAuthorizationAsync();
    }

    // the name/value pairs of the info object at path, kept in target and fired as MetadataList for the owner
    void ApplyInfoEntries(string path, string ownerId, string fileId, ObjectList target) {
      bool fireEvents = Defaults.o(ownerId) > 0;
      SetPath(path);
      for (int count = GetTimeout(), index = 1; !(index > count); index++) {
        AppendIndex(path, index);
        if (target != null) {
          MetadataItem item = new MetadataItem();
          item.SetName(GetThreadCulture());
          item.SetValue(FinishAsync());
          target.Add(item);
        }
        if (fireEvents) {
          FireMetadataList(ownerId, fileId, GetThreadCulture(), FinishAsync());
        }
      }
    }

    public async Task AbortMultipartUploadAsync(string multipartFileId) {
      await AuthorizeIfNeededAsync();
      ValidateNonEmpty(multipartFileId, "MultipartFileId must be specified when calling this method.", true);

      TextBuffer3 url = new TextBuffer3();
      BuildApiUrl("b2_cancel_large_file", url);
      SetExtraHeader("fileId", multipartFileId);
      await SendHeaderAsync(url.GetText(), 1, "");
    }

    public async Task CompleteMultipartUploadAsync(string multipartFileId) {
      await AuthorizeIfNeededAsync();
      ValidateNonEmpty(multipartFileId, "MultipartFileId must be specified when calling this method.", true);

      try {
        DebugLogging = true;
        ResetBuffers();

        ObjectList allParts = new ObjectList();
        ScratchBuffer.Clear();
        do {
          await ListPartsAsync(multipartFileId, 1000, false, allParts, ScratchBuffer);
        } while (ScratchBuffer.GetLength() > 0);

        TextBuffer3 url = new TextBuffer3();
        BuildApiUrl("b2_finish_large_file", url);
        ConfigureBuilder();
        await Builder.WriteOpenBraceAsync();
        await SendHeadersAsync("fileId", multipartFileId);
        await Builder.WritePropertyAsync("partSha1Array");
        await Builder.WriteOpenBracketAsync();
        for (int index = 0; index < allParts.Count; index++) {
          await Builder.WriteTokenAsync(((PartEntry)allParts[index]).GetContentSha1(), 2);
        }
        await Builder.WriteCloseBracketAsync();
        await Builder.WriteCloseBraceAsync();
        await SendHeaderAsync(url.GetText(), 2, Builder.GetOutput());
      } finally {
        DebugLogging = false;
        ResetSession2();
      }
    }


    // the settings the component's properties read and write
    System.Threading.CancellationToken cancellationToken = System.Threading.CancellationToken.None;
    System.Threading.CancellationTokenRegistration cancellationRegistration;

    public void SetCancellationToken(System.Threading.CancellationToken token) {
      cancellationRegistration.Dispose();
      cancellationToken = token;
      if (token.CanBeCanceled) cancellationRegistration = token.Register(() => { TaskHelper.a(InterruptSessionAsync()); });
    }

    public System.Threading.CancellationToken GetCancellationToken() {
      return cancellationToken;
    }

    public B2AccountInfo GetAccount() { return credentials; }
    public string GetAppKeyMarker() { return ddw.GetText(); }
    public void SetAppKeyMarker(string value) { ddw.Assign(value); }
    public ObjectList GetAppKeys() { return appKeys; }
    public ObjectList GetBuckets() { return buckets; }
    public ObjectList GetFiles() { return files; }
    public ObjectList GetParts() { return parts; }
    public ObjectList GetMetadata() { return FileInfoEntries; }
    public ObjectList GetQueryParams() { return queryParams; }
    public ObjectList GetParsedHeaders() { return Headers; }
    public string GetContentType() { return contentType.GetText(); }
    public void SetContentType(string value) { contentType.Assign(value); }
    public string GetDelimiter() { return Delimiter.GetText(); }
    public void SetDelimiter(string value) { Delimiter.Assign(value); }
    public string GetFileMarker() { return NextMarker.GetText(); }
    public void SetFileMarker(string value) { NextMarker.Assign(value); }
    public string GetVersionMarker() { return NextVersionMarker.GetText(); }
    public void SetVersionMarker(string value) { NextVersionMarker.Assign(value); }
    public string GetPartMarker() { return partMarker.GetText(); }
    public void SetPartMarker(string value) { partMarker.Assign(value); }
    public string GetPrefix() { return Prefix.GetText(); }
    public void SetPrefix(string value) { Prefix.Assign(value); }
    public string GetRange() { return Range.GetText(); }
    public void SetRange(string value) { Range.Assign(value); }
    public string GetOtherHeaders() { return headerText.GetText(); }
    public void SetOtherHeaders(string value) { headerText.Assign(value); }
    public byte[] GetFileData() { return transport.GetBytes(); }
    public void SetFileData(byte[] value) { transport.SetBytes(value); }
    public ProxyCredential GetProxy() { return fwh; }
    public void SetProxy(ProxyCredential value) { fwh = value ?? new ProxyCredential(); }

    public string GetApplicationKeyId() { return applicationKeyId.GetText(); }
    public void SetApplicationKeyIdValue(string value) {
      if (applicationKeyId.GetLength() > 0 && !applicationKeyId.IsEqual(value)) isAuthorized = true;
      applicationKeyId.Assign(value);
    }

    public string GetApplicationKey() { return applicationKey.GetText(); }
    public void SetApplicationKeyValue(string value) {
      if (applicationKey.GetLength() > 0 && !applicationKey.IsEqual(value)) isAuthorized = true;
      applicationKey.Assign(value);
    }

    public async Task AddMetadataAsync(string name, string value) {
      RequireNonEmpty(name, "Name must be specified when calling this method.");
      MetadataItem item = new MetadataItem();
      item.SetName(name);
      item.SetValue(value);
      FileInfoEntries.Add(item);
    }

    public async Task AddQueryParamAsync(string name, string value) {
      AddHeader(queryParams, name, value, false);
    }

    public Task<string> ConfigAsync(string setting) {
      return GetSettingAsync(new ConfigEntry2(setting));
    }

    // the kick-off of each state machine the pieces hold
    Task AuthorizeIfNeededAsync() {
      AuthorizeIfNeededState machine = new AuthorizeIfNeededState();
      machine.Client = this;
      machine.Builder = AsyncTaskMethodBuilder.Create();
      machine.State = -1;
      machine.Builder.Start(ref machine);
      return machine.Builder.Task;
    }

    public Task ListAppKeysAsync() {
      ListKeysStateMachine machine = new ListKeysStateMachine();
      machine.Owner = this;
      machine.Builder = AsyncTaskMethodBuilder.Create();
      machine.State = -1;
      machine.Builder.Start(ref machine);
      return machine.Builder.Task;
    }

    public Task ListBucketsAsync() {
      ListBucketsStateMachine machine = new ListBucketsStateMachine();
      machine.Owner = this;
      machine.Builder = AsyncTaskMethodBuilder.Create();
      machine.State = -1;
      machine.Builder.Start(ref machine);
      return machine.Builder.Task;
    }

    public Task ListFilesAsync(string bucketId) {
      BucketIdCheckStateMachine machine = new BucketIdCheckStateMachine();
      machine.Owner = this;
      machine.bucketId = bucketId;
      machine.Builder = AsyncTaskMethodBuilder.Create();
      machine.State = -1;
      machine.Builder.Start(ref machine);
      return machine.Builder.Task;
    }

    Task ListFilesCoreAsync(int mode, string bucketId) {
      ListFileNamesState machine = new ListFileNamesState();
      machine.Client = this;
      machine.Mode = mode;
      machine.BucketId = bucketId;
      machine.Builder = AsyncTaskMethodBuilder.Create();
      machine.State = -1;
      machine.Builder.Start(ref machine);
      return machine.Builder.Task;
    }

    public Task ListMultipartPartsAsync(string multipartFileId) {
      GetUploadPartUrlStateMachine machine = new GetUploadPartUrlStateMachine();
      machine.Owner = this;
      machine.fileId = multipartFileId;
      machine.Builder = AsyncTaskMethodBuilder.Create();
      machine.State = -1;
      machine.Builder.Start(ref machine);
      return machine.Builder.Task;
    }

    public Task SendCustomRequest(string httpMethod, string operation, string requestBody) {
      SendRequestStateMachine machine = new SendRequestStateMachine();
      machine.Owner = this;
      machine.methodName = httpMethod;
      machine.operation = operation;
      machine.path = requestBody;
      machine.Builder = AsyncTaskMethodBuilder.Create();
      machine.State = -1;
      machine.Builder.Start(ref machine);
      return machine.Builder.Task;
    }

    public Task<string> StartMultipartUpload(string bucketId, string fileName) {
      StartLargeFileStateMachine machine = new StartLargeFileStateMachine();
      machine.Owner = this;
      machine.bucketId = bucketId;
      machine.fileName = fileName;
      machine.Builder = AsyncTaskMethodBuilder<string>.Create();
      machine.State = -1;
      machine.Builder.Start(ref machine);
      return machine.Builder.Task;
    }

    public Task UpdateBucket(string bucketId, string newKind, bool newMetadata) {
      UnusedStateMachine machine = new UnusedStateMachine();
      machine.Owner = this;
      machine.bucketId = bucketId;
      machine.bucketType = newKind;
      machine.fetchInfo = newMetadata;
      machine.Builder = AsyncTaskMethodBuilder.Create();
      machine.State = -1;
      machine.Builder.Start(ref machine);
      return machine.Builder.Task;
    }

    public Task<string> CopyFileAsync(string srcFileId, string destBucketId, string destFileName) {
      CopyFileAsyncState machine = new CopyFileAsyncState();
      machine.Owner = this;
      machine.SourceFileId = srcFileId;
      machine.DestinationBucketId = destBucketId;
      machine.DestinationFileName = destFileName;
      machine.Builder = AsyncTaskMethodBuilder<string>.Create();
      machine.State = -1;
      machine.Builder.Start(ref machine);
      return machine.Builder.Task;
    }

    public Task CopyPartAsync(string srcFileId, string multipartFileId, int partNumber) {
      CopyPartAsyncState machine = new CopyPartAsyncState();
      machine.Owner = this;
      machine.SourceFileId = srcFileId;
      machine.LargeFileId = multipartFileId;
      machine.PartNumber = partNumber;
      machine.Builder = AsyncTaskMethodBuilder.Create();
      machine.State = -1;
      machine.Builder.Start(ref machine);
      return machine.Builder.Task;
    }

    public Task<string> CreateAppKeyAsync(string keyName, string capabilities, string allowedBucketId, string allowedPrefix, long validityDuration) {
      CreateKeyAsyncState machine = new CreateKeyAsyncState();
      machine.Owner = this;
      machine.KeyName = keyName;
      machine.Capabilities = capabilities;
      machine.BucketId = allowedBucketId;
      machine.NamePrefix = allowedPrefix;
      machine.ValidDurationInSeconds = validityDuration;
      machine.Builder = AsyncTaskMethodBuilder<string>.Create();
      machine.State = -1;
      machine.Builder.Start(ref machine);
      return machine.Builder.Task;
    }

    public Task<string> CreateBucketAsync(string bucketName, string kind) {
      CreateBucketAsyncState machine = new CreateBucketAsyncState();
      machine.Owner = this;
      machine.BucketName = bucketName;
      machine.BucketType = kind;
      machine.Builder = AsyncTaskMethodBuilder<string>.Create();
      machine.State = -1;
      machine.Builder.Start(ref machine);
      return machine.Builder.Task;
    }

    public Task<string> UploadFile(string bucketId, string fileName) {
      FileIdResolverState machine = new FileIdResolverState();
      machine.Client = this;
      machine.BucketId = bucketId;
      machine.FileName = fileName;
      machine.Builder = AsyncTaskMethodBuilder<string>.Create();
      machine.State = -1;
      machine.Builder.Start(ref machine);
      return machine.Builder.Task;
    }

    public Task UploadPart(string multipartFileId, int partNumber) {
      UploadPartState machine = new UploadPartState();
      machine.Client = this;
      machine.PartFileId = multipartFileId;
      machine.PartNumber = partNumber;
      machine.Builder = AsyncTaskMethodBuilder.Create();
      machine.State = -1;
      machine.Builder.Start(ref machine);
      return machine.Builder.Task;
    }

    Task WriteInfoAsync(string name, bool force) {
      SetFileInfoState machine = new SetFileInfoState();
      machine.Client = this;
      machine.FileName = name;
      machine.ForceSync = force;
      machine.Builder = AsyncTaskMethodBuilder.Create();
      machine.State = -1;
      machine.Builder.Start(ref machine);
      return machine.Builder.Task;
    }

    Task DownloadAsync(string url, string token) {
      DownloadRangeState machine = new DownloadRangeState();
      machine.Client = this;
      machine.RemotePath = url;
      machine.Source = token;
      machine.Builder = AsyncTaskMethodBuilder.Create();
      machine.State = -1;
      machine.Builder.Start(ref machine);
      return machine.Builder.Task;
    }

    Task FetchFileInfoAsync(string fileId, FileEntry fileInfo) {
      GetFileInfoState machine = new GetFileInfoState();
      machine.Client = this;
      machine.FileId = fileId;
      machine.Request = fileInfo;
      machine.Builder = AsyncTaskMethodBuilder.Create();
      machine.State = -1;
      machine.Builder.Start(ref machine);
      return machine.Builder.Task;
    }
  }
}
