/*
 * Nested IAsyncStateMachine classes, each carrying its inputs in public fields next to State, a
 * method builder and the owning B2Client, run one B2 file operation against that client. In each
 * class, MoveNext starts Run, which awaits the work and then completes Builder with the result or
 * the exception, setting State to -2 either way. The operations are: uploading a whole file and
 * returning its id, uploading one part, writing file info as a JSON object, authorizing on demand,
 * ranged download, existence check, reading file info, and paged listing. All of them work through
 * shared client state such as ScratchBuffer, request headers, markers, DebugLogging and authStage,
 * so two of them must not run on one client at the same time.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace BlobStorage
{
  internal partial class B2Client : ElementAccessor, IFileListEventsV2, IBaseTransferEvents, ISslEvents {
    private sealed partial class UnusedStateMachine : IAsyncStateMachine {
      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) { }
    }

    /// <summary>
    /// Returns a file id in one of two ways. Once authorized and with both arguments non-empty, it
    /// hands a file larger than LargeFileThreshold to uploadLargeFile and returns that id.
    /// Otherwise it uploads in a single request and returns the value read at /json/fileId.
    /// </summary>
    private sealed class FileIdResolverState : IAsyncStateMachine {
      public int State;
      public AsyncTaskMethodBuilder<string> Builder;
      public string BucketId;
      public string FileName;
      public B2Client Client;
      private long partSize;
      private string largeFileId;
      private TextBuffer3 fileInfoBuilder;
      private TextBuffer3 metadataBuilder;
      private TextBuffer3 requestBuilder;
      private MetadataItem fileInfoItem;
      private int index;

      /// <summary>
      /// Each call starts a fresh Run and ExecuteAsync, so the work repeats if MoveNext is invoked
      /// again on the same instance.
      /// </summary>
      void IAsyncStateMachine.MoveNext() {
        Run();
      }

      /// <summary>
      /// Builder is completed exactly once per Run, with either the result or the caught exception,
      /// after State is set to -2.
      /// </summary>
      private async void Run() {
        string result;
        try {
          result = await ExecuteAsync();
        } catch (Exception ex) {
          State = -2;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Builder.SetResult(result);
      }

      private async Task<string> ExecuteAsync() {
        await Client.AuthorizeIfNeededAsync();
        // Authorization comes first, so an empty BucketId or FileName is reported only after
        // AuthorizeIfNeededAsync has finished.
        Client.ValidateNonEmpty(BucketId, "BucketId must be specified when calling this method.", true);
        Client.ValidateNonEmpty(FileName, "FileName must be specified when calling this method.", true);
        // A threshold of -1 skips the size check and ValidateLocalFileReadable altogether, so
        // every upload goes through the single-request path.
        if (Client.LargeFileThreshold != -1L) {
          Client.ValidateLocalFileReadable();
          // partSize holds the whole remaining length of the transport. The comparison is strict:
          // with a threshold of 100, a length of 250 takes the large-file path, while exactly 100
          // stays on the single-request path.
          partSize = Client.GetRemainingLength(Client.transport);
          if (partSize > Client.LargeFileThreshold) {
            largeFileId = await Client.uploadLargeFile(BucketId, FileName, partSize);
            return largeFileId;
          }
        }
        try {
          // The finally block turns DebugLogging off and calls ResetSession2 even when the upload
          // throws, so these settings never outlive this request.
          Client.DebugLogging = true;
          Client.ResetBuffers();
          fileInfoBuilder = new TextBuffer3();
          metadataBuilder = new TextBuffer3();
          requestBuilder = new TextBuffer3();
          // The two buffers filled here are passed to UploadSmallFile below. The false argument
          // differs from the true passed in UploadPartState, which gives a file id instead of a
          // bucket id.
          await Client.b2_get_upload_url(BucketId, false, fileInfoBuilder, metadataBuilder);
          // The file name is URL-encoded before it becomes the X-Bz-File-Name header.
          requestBuilder.AppendUrlEncoded(FileName);
          Client.SetRequestHeader("X-Bz-File-Name", requestBuilder.GetString());
          // SetBucketId receives the content type when contentType is non-empty, and "b2/x-auto"
          // otherwise.
          Client.SetBucketId((Client.contentType.GetLength() > 0) ? Client.contentType.GetString() : "b2/x-auto");
          Client.SetRequestHeaderIfNotEmpty("X-Bz-Info-src_last_modified_millis", Client.LastModified.GetString());
          fileInfoItem = null;
          // Every FileInfoEntries item becomes a header named "X-Bz-Info-" plus the item name,
          // with the URL-encoded value. requestBuilder is reset for each item so the values do not
          // run together. ScratchBuffer is overwritten on every pass.
          for (index = 0; index < Client.FileInfoEntries.Count; index++) {
            fileInfoItem = (MetadataItem)(Client.FileInfoEntries[index]);
            Client.ScratchBuffer.Assign("X-Bz-Info-");
            Client.ScratchBuffer.Append(fileInfoItem.GetName());
            requestBuilder.Reset();
            requestBuilder.AppendUrlEncoded(fileInfoItem.GetValue());
            Client.SetRequestHeader(Client.ScratchBuffer.GetString(), requestBuilder.GetString());
          }
          // authStage is set to 2 just before the upload call, and UploadPartState does the same.
          Client.authStage = 2;
          await Client.UploadSmallFile(fileInfoBuilder.GetString(), metadataBuilder.GetString(), true);
          // These buffers are released only on success; the finally block does not clear them.
          fileInfoBuilder = null;
          metadataBuilder = null;
          requestBuilder = null;
          fileInfoItem = null;
        } finally {
          Client.DebugLogging = false;
          Client.ResetSession2();
        }
        // The path is set only after the session reset, and the value FinishAsync returns for
        // /json/fileId is the method's result.
        Client.SetPath("/json/fileId");
        return ((ElementAccessor)Client).FinishAsync();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) { }
    }

    /// <summary>
    /// Uploads one part of a large file: it authorizes if needed, requires a non-empty PartFileId,
    /// obtains upload data for that id and sends the part with an X-Bz-Part-Number header taken
    /// from PartNumber. There is no result value.
    /// </summary>
    private sealed class UploadPartState : IAsyncStateMachine {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public string PartFileId;
      public int PartNumber;
      public B2Client Client;
      private TextBuffer3 dataBuilder;
      private TextBuffer3 metadataBuilder;

      void IAsyncStateMachine.MoveNext() {
        Run();
      }

      private async void Run() {
        try {
          await ExecuteAsync();
        } catch (Exception ex) {
          State = -2;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Builder.SetResult();
      }

      private async Task ExecuteAsync() {
        await Client.AuthorizeIfNeededAsync();
        // The error text names MultipartFileId, which is the PartFileId field here.
        Client.ValidateNonEmpty(PartFileId, "MultipartFileId must be specified when calling this method.", true);
        try {
          Client.DebugLogging = true;
          Client.ResetBuffers();
          dataBuilder = new TextBuffer3();
          metadataBuilder = new TextBuffer3();
          await Client.b2_get_upload_url(PartFileId, true, dataBuilder, metadataBuilder);
          Client.SetRequestHeaderInt("X-Bz-Part-Number", PartNumber);
          Client.authStage = 2;
          // The false final argument is the only difference from the whole-file call in
          // FileIdResolverState.
          await Client.UploadSmallFile(dataBuilder.GetString(), metadataBuilder.GetString(), false);
          dataBuilder = null;
          metadataBuilder = null;
        } finally {
          Client.DebugLogging = false;
          Client.ResetSession2();
        }
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) { }
    }

    /// <summary>
    /// Writes a JSON property named FileName whose object holds src_last_modified_millis, when
    /// present, followed by every FileInfoEntries pair, each sent through SendHeadersAsync.
    /// </summary>
    private sealed class SetFileInfoState : IAsyncStateMachine {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public string FileName;
      public bool ForceSync;
      public B2Client Client;
      private bool hasModifiedTime;
      private MetadataItem currentItem;
      private int index;

      void IAsyncStateMachine.MoveNext() {
        Run();
      }

      private async void Run() {
        try {
          await ExecuteAsync();
        } catch (Exception ex) {
          State = -2;
          // currentItem is cleared on both the success and failure paths so the instance does not
          // keep the last entry.
          currentItem = null;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        currentItem = null;
        Builder.SetResult();
      }

      private async Task ExecuteAsync() {
        // The modified time is included only when Defaults.c returns 0 for "fileInfo" and
        // FileName, and LastModified is non-empty.
        hasModifiedTime = Defaults.c("fileInfo", FileName) == 0 && Client.LastModified.GetLength() > 0;

        // if no info or parts to save, don't save stream
        if (!ForceSync && Client.FileInfoEntries.Count == 0 && !hasModifiedTime) return;

        // With ForceSync set, no entries and no modified time, only the property name and an empty
        // pair of braces are written.
        await Client.Builder.WritePropertyAsync(FileName);
        await Client.Builder.WriteOpenBraceAsync();

        // The modified time is always written before the FileInfoEntries pairs.
        if (hasModifiedTime) {
          await Client.SendHeadersAsync("src_last_modified_millis", Client.LastModified.GetString());
        }

        currentItem = null;
        for (index = 0; index < Client.FileInfoEntries.Count; index++) {
          currentItem = (MetadataItem)(Client.FileInfoEntries[index]);
          await Client.SendHeadersAsync(currentItem.GetName(), currentItem.GetValue());
        }

        await Client.Builder.WriteCloseBraceAsync();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) { }
    }

    /// <summary>
    /// Calls AuthorizeAsync only when requestBody is empty; a non-empty requestBody skips
    /// authorization. FileIdResolverState and UploadPartState await this step first.
    /// </summary>
    private sealed class AuthorizeIfNeededState : IAsyncStateMachine {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public B2Client Client;

      void IAsyncStateMachine.MoveNext() {
        Run();
      }

      private async void Run() {
        try {
          if (Client.requestBody.GetLength() == 0) {
            await Client.AuthorizeAsync();
          }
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

    /// <summary>
    /// Downloads RemotePath with an optional Range header, then streams the response through
    /// SendFragmentsAsync on the client transport.
    /// </summary>
    private sealed class DownloadRangeState : IAsyncStateMachine {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public string RemotePath;
      public string Source;
      public B2Client Client;

      void IAsyncStateMachine.MoveNext() {
        Run();
      }

      private async void Run() {
        try {
          await ExecuteAsync();
        } catch (Exception ex) {
          State = -2;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Builder.SetResult();
      }

      private async Task ExecuteAsync() {
        // BuildRangeHeader writes into the shared ScratchBuffer, and its contents become the Range
        // header.
        Client.BuildRangeHeader(Client.ScratchBuffer);
        Client.SetRequestHeaderIfNotEmpty("Range", Client.ScratchBuffer.GetString());
        try {
          Client.ResumeOrCleanup(true);
          Client.StartTransferDefault(true);
          Client.SetAccountName(Source);
          await Client.SendStringAsync(RemotePath, 1, "", false);
        } finally {
          Client.ResetTransfer();
        }
        await Client.SendFragmentsAsync(Client.transport, true);
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) { }
    }

    /// <summary>
    /// Checks whether a file exists by sending a request to downloadUrl + "/file/" + the encoded
    /// BucketId + "/" + the encoded FileName. For bucket "b" and file "x.txt" that is the download
    /// URL followed by /file/b/x.txt.
    /// </summary>
    private sealed class FileExistsState : IAsyncStateMachine {
      public int State;
      public AsyncTaskMethodBuilder<bool> Builder;
      public string BucketId;
      public string FileName;
      public B2Client Client;
      private TextBuffer3 pathBuilder;
      private MailException caughtError;

      void IAsyncStateMachine.MoveNext() {
        Run();
      }

      private async void Run() {
        bool result;
        try {
          result = await ExecuteAsync();
        } catch (Exception ex) {
          State = -2;
          pathBuilder = null;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        pathBuilder = null;
        Builder.SetResult(result);
      }

      private async Task<bool> ExecuteAsync() {
        pathBuilder = new TextBuffer3();
        pathBuilder.Assign(Client.downloadUrl.GetString());
        pathBuilder.Append("/file/");
        pathBuilder.AppendUrlEncoded(BucketId);
        pathBuilder.AppendChar('/');
        pathBuilder.AppendUrlEncoded(FileName);
        try {
          // Completing without an exception means true, a MailException means false, and any other
          // exception reaches Builder through Run.
          await Client.SendHeaderAsync(pathBuilder.GetString(), 3, "");
          return true;
        } catch (MailException ex) {
          caughtError = ex;
        }
        return false;
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) { }
    }

    /// <summary>
    /// Reads file info for FileId by calling the b2_get_file_info API with fileId as an extra
    /// header, then fills Request from the /json node.
    /// </summary>
    private sealed class GetFileInfoState : IAsyncStateMachine {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public string FileId;
      public FileEntry Request;
      public B2Client Client;
      private TextBuffer3 requestBuilder;

      void IAsyncStateMachine.MoveNext() {
        Run();
      }

      private async void Run() {
        try {
          await ExecuteAsync();
        } catch (Exception ex) {
          State = -2;
          requestBuilder = null;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        requestBuilder = null;
        Builder.SetResult();
      }

      private async Task ExecuteAsync() {
        requestBuilder = new TextBuffer3();
        Client.BuildApiUrl("b2_get_file_info", requestBuilder);
        Client.SetExtraHeader("fileId", FileId);
        await Client.SendHeaderAsync(requestBuilder.GetString(), 1, "");
        await Client.ReadFileInfo("/json", Request);
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) { }
    }

    /// <summary>
    /// Lists one page for BucketId. Mode 0 lists file names, 1 lists unfinished large files and 2
    /// lists file versions. uploadCount records the mode of the last finished call, so paging
    /// markers carry over only between calls in the same mode.
    /// </summary>
    private sealed class ListFileNamesState : IAsyncStateMachine {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public int Mode;
      public string BucketId;
      public B2Client Client;
      private TextBuffer3 requestBuilder;
      private bool hasStartName;
      private int listMode;
      private StringList versionParser;
      private int nextKind;
      private bool hasNextName;
      private bool hasNextId;
      private bool hasNextVersion;
      private bool hasNextFileId;

      void IAsyncStateMachine.MoveNext() {
        Run();
      }

      private async void Run() {
        try {
          await ExecuteAsync();
        } catch (Exception ex) {
          State = -2;
          requestBuilder = null;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        requestBuilder = null;
        Builder.SetResult();
      }

      private async Task ExecuteAsync() {
        requestBuilder = new TextBuffer3();
        // && binds tighter than ||, so a start marker is used when uploadCount equals Mode and
        // either Mode is 2 with a non-empty NextVersionMarker or NextMarker is non-empty. For
        // example, after a mode 0 call that left NextMarker set, another mode 0 call continues
        // from it.
        hasStartName = Client.uploadCount == Mode && ((Mode == 2 && Client.NextVersionMarker.GetLength() > 0) || Client.NextMarker.GetLength() > 0);

        // When Defaults.o of the allowed name prefix is positive and Prefix is empty, Prefix takes
        // the allowed name prefix and keeps it for later calls.
        if (Defaults.o(Client.credentials.GetAllowedNamePrefix()) > 0 && Client.Prefix.GetLength() == 0)
          Client.Prefix.Assign(Client.credentials.GetAllowedNamePrefix());

        Client.SetExtraHeader("bucketId", BucketId);
        // Mode 1 sends the prefix as "namePrefix" and the other modes as "prefix".
        Client.SetExtraHeaderIfNotEmpty(Mode == 1 ? "namePrefix" : "prefix", Client.Prefix.GetString());

        listMode = Mode;
        switch (listMode) {
          case 0:
            Client.BuildApiUrl("b2_list_file_names", requestBuilder);
            Client.SetExtraHeaderIfNotEmpty("delimiter", Client.Delimiter.GetString());
            // timeoutMs is sent as maxFileCount, and -1 leaves it out.
            Client.SetExtraHeaderIfInt(!(Client.timeoutMs == -1), "maxFileCount", Client.timeoutMs);
            if (hasStartName)
              Client.SetExtraHeader("startFileName", Client.NextMarker.GetString());
            break;
          case 1:
            Client.BuildApiUrl("b2_list_unfinished_large_files", requestBuilder);
            if (hasStartName)
              Client.SetExtraHeader("startFileId", Client.NextMarker.GetString());
            break;
          case 2:
            Client.BuildApiUrl("b2_list_file_versions", requestBuilder);
            Client.SetExtraHeaderIfNotEmpty("delimiter", Client.Delimiter.GetString());
            Client.SetExtraHeaderIfInt(!(Client.timeoutMs == -1), "maxFileCount", Client.timeoutMs);
            if (hasStartName) {
              versionParser = new StringList();
              // The version marker holds a file name and, optionally, a file id joined by
              // "<#[|]#>". "a.txt<#[|]#>id1" gives startFileName a.txt and startFileId id1, while
              // "a.txt" alone gives only startFileName.
              Client.SplitInto(Client.NextVersionMarker.GetString(), "<#[|]#>", versionParser);
              Client.SetExtraHeader("startFileName", versionParser.GetString(0));
              Client.SetExtraHeaderIf(versionParser.GetCount() == 2, "startFileId", versionParser.GetString(1));
              versionParser = null;
            }
            break;
        }

        await Client.SendHeaderAsync(requestBuilder.GetString(), 1, "");

        // files is kept, and the new page appended to it, only when AccumulatePages is set, the
        // mode matches the previous call and a start marker was used. A first page therefore
        // always starts from an empty list.
        if (!(Client.AccumulatePages && Client.uploadCount == Mode) || !hasStartName)
          Client.files.Clear();

        await Client.ParseFilesAsync();

        nextKind = Mode;
        switch (nextKind) {
          case 0:
            // A missing nextFileName clears NextMarker, so the next call in this mode starts from
            // the beginning.
            hasNextName = await Client.ReadNodeAsync("/json/nextFileName", true, Client.NextMarker);
            if (!hasNextName)
              Client.NextMarker.Reset();
            break;
          case 1:
            hasNextId = await Client.ReadNodeAsync("/json/nextFileId", true, Client.NextMarker);
            if (!hasNextId)
              Client.NextMarker.Reset();
            break;
          case 2:
            hasNextVersion = await Client.ReadNodeAsync("/json/nextFileName", true, Client.NextVersionMarker);
            if (hasNextVersion) {
              // The file id is appended only when nextFileId exists and GetUseCustomEventQueue is
              // false. This builds the joined form that the mode 2 request branch splits.
              hasNextFileId = await ((ElementAccessor)Client).ExtractHeader("/json/nextFileId");
              if (hasNextFileId && !((ElementAccessor)Client).GetUseCustomEventQueue()) {
                Client.NextVersionMarker.Append("<#[|]#>");
                Client.NextVersionMarker.Append(((ElementAccessor)Client).FinishAsync());
              }
            } else {
              Client.NextVersionMarker.Reset();
            }
            break;
        }

        // uploadCount changes only after a successful page; a failure leaves the previous mode in
        // place.
        Client.uploadCount = Mode;
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) { }
    }

    private sealed partial class ListFileVersionsState : IAsyncStateMachine {
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public string BucketId;
      public string FileName;
      public StringList Parser;
      public B2Client Client;
      private TextBuffer3 Options;
      private TextBuffer3 StartFileName;
      private TextBuffer3 StartFileId;
      private int FileCount;
      private int Index;
      private bool HasMoreNames;
      private bool HasMoreIds;
      private TaskAwaiter Awaiter;
      private TaskAwaiter<bool> BoolAwaiter;
    }
  }
}
