/*
 * Async state machines that each drive one blob storage request through their owning BlobListing.
 * Most follow the same steps: check inputs, build a blob or container URI into a TextBuffer3, put
 * query values and x-ms-* headers on the owner, await a send, then read the results back from the
 * owner. They all rely on owner state that the caller sets before starting. blobPath names the
 * container, marker feeds x-ms-lease-id, continuationToken feeds If-Match, copyId2 names a
 * snapshot and ScratchBuffer holds short formatted text. State is -1 while running, a non-negative
 * value while suspended on a stored awaiter, and -2 once finished by result or exception. Listing
 * results go back through the owner's Fire* events and collections.
 */
using System;
using System.Runtime.ExceptionServices;

namespace BlobStorage {
internal partial class BlobListing : RequestBase, IBlobEvents, IBaseTransferEvents, ISslEvents
{
  private sealed partial class CreateContainerStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
  {
    /// <summary>
    /// Awaits Owner.extensionHandler.a(true), then passes Owner.extensionHandler.J() to
    /// SetRequestLocation. If the await fails, SetRequestLocation is skipped and the exception goes
    /// to the builder.
    /// </summary>
    void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
    {
      int state = State;
      try
      {
        System.Runtime.CompilerServices.TaskAwaiter awaiter;
        // State 0 means this call is a resume after suspension. Any other value starts the
        // operation from the top.
        if (state != 0)
        {
          awaiter = Owner.extensionHandler.a(true).GetAwaiter();
          if (!awaiter.IsCompleted)
          {
            // State and awaiter are recorded before AwaitUnsafeOnCompleted so that the
            // continuation re-enters MoveNext at the else branch with this same awaiter.
            State = 0;
            Awaiter = awaiter;
            CreateContainerStateMachine self = this;
            Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
            return;
          }
        }
        else
        {
          awaiter = Awaiter;
          // The stored awaiter field is reset to default once taken back, so the machine no longer
          // holds the completed awaiter.
          Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
          State = -1;
        }
        // GetResult rethrows any failure of the awaited task, and the catch block hands that
        // failure to Builder.SetException.
        awaiter.GetResult();
        Owner.SetRequestLocation(Owner.extensionHandler.J());
      }
      catch (System.Exception ex)
      {
        // -2 marks the machine finished, both here on failure and below on success.
        State = -2;
        Builder.SetException(ex);
        return;
      }
      State = -2;
      Builder.SetResult();
    }

    /// <summary>
    /// Nothing to link here: the machine is a class, so the builder keeps working on this same
    /// instance.
    /// </summary>
    void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
    {
    }
  }

  private sealed partial class SasSignatureStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
  {
    /// <summary>
    /// Inputs for an async operation with a string result: a blob name, permission, start and
    /// expiry strings, and the owning BlobListing.
    /// </summary>
    public int State;
    public System.Runtime.CompilerServices.AsyncTaskMethodBuilder<string> Builder;
    public string BlobName;
    public string Permissions;
    public string StartTime;
    public string ExpiryTime;
    public BlobListing Owner;
  
    /// <summary>
    /// Phase and QueryBuilder are fields rather than locals, so their values survive across
    /// suspensions of the machine.
    /// </summary>
    private int Phase;

    private TextBuffer3 QueryBuilder;
  }

  /// <summary>
  /// Clears a run of 512-byte pages in a page blob by sending a page write with x-ms-page-write set
  /// to clear over a computed inclusive byte range. No value is returned.
  /// </summary>
  private sealed class ClearPagesStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
  {
    public int State;
    public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
    public string BlobName;
    /// <summary>
    /// ByteOffset must be a non-negative multiple of 512 and PageCount at least 1. Both are checked
    /// before any header is set.
    /// </summary>
    public long ByteOffset;
    public long PageCount;
    public BlobListing Owner;
  
    private TextBuffer3 Request;
    /// <summary>
    /// Inclusive last byte of the range. It is kept as a field, as Request is, so it outlives an
    /// await.
    /// </summary>
    private long EndOffset;
  
    private System.Runtime.CompilerServices.TaskAwaiter Awaiter;

    void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
    {
      int state = State;
      try
      {
        System.Runtime.CompilerServices.TaskAwaiter awaiter;
        if (state != 0)
        {
          // Every check runs before this method puts any header on the owner, so a rejected call
          // throws MailException 202 without adding headers of its own.
          Owner.EnsureContainerSet();
          Owner.ValidateNonEmpty(BlobName, "PageBlob must be specified when calling this method.", true);
          // For example, ByteOffset 1000 fails because 1000 % 512 is 488, while 1024 passes.
          if (ByteOffset < 0L || ByteOffset % 512L != 0L)
            throw new MailException(202, "ByteOffset must be greater than or equal to 0, and a multiple of 512.");
          if (PageCount < 1L)
            throw new MailException(202, "PageCount must be greater than or equal to 1.");
          Request = new TextBuffer3();
          // The range is inclusive. ByteOffset 1024 with PageCount 2 gives 1024 + 2 * 512 - 1 =
          // 2047, so the header reads bytes=1024-2047.
          EndOffset = ByteOffset + PageCount * 512L - 1L;
          Owner.BuildBlobUri(Owner.blobPath.T(), BlobName, Request);
          Owner.SetExtraHeader("comp", "page");
          Owner.SetRequestHeader("x-ms-page-write", "clear");
          // ScratchBuffer is shared owner state, so its formatted range is taken into x-ms-range
          // on the next line before anything else reuses it.
          Owner.ScratchBuffer.U("bytes=%lld-%lld", new object[] { ByteOffset, EndOffset });
          Owner.SetRequestHeader("x-ms-range", Owner.ScratchBuffer.T());
          // marker and continuationToken may be empty. In that case no lease id or If-Match
          // condition goes with the write.
          Owner.SetRequestHeaderIfNotEmpty("x-ms-lease-id", Owner.marker.T());
          Owner.SetRequestHeaderIfNotEmpty("If-Match", Owner.continuationToken.T());
          awaiter = Owner.SendHeaderAsync(Request.T(), 5, "").GetAwaiter();
          if (!awaiter.IsCompleted)
          {
            State = 0;
            Awaiter = awaiter;
            ClearPagesStateMachine self = this;
            Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
            return;
          }
        }
        else
        {
          awaiter = Awaiter;
          Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
          State = -1;
        }
        awaiter.GetResult();
      }
      catch (System.Exception ex)
      {
        State = -2;
        // Request is dropped on both exit paths, so the finished machine keeps no buffer.
        Request = null;
        Builder.SetException(ex);
        return;
      }
      State = -2;
      Request = null;
      Builder.SetResult();
    }

    void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
    {
    }
  }

  /// <summary>
  /// Creates a blob of type 0, 1 or 2. Type 0 content normally goes through Owner.k in one request.
  /// When its length exceeds a set simpleUploadLimit, a header-only request is sent first and
  /// Owner.z follows. A positive StartByte skips the create and goes straight to Owner.z.
  /// </summary>
  private sealed class AppendBlockStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
  {
    public int State;
    public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
    public string BlobName;
    /// <summary>
    /// 0, 1 and 2 are the only accepted BlobType values. Type 1 also needs PageBlobSize, which is
    /// sent as x-ms-blob-content-length.
    /// </summary>
    public int BlobType;
    public long PageBlobSize;
    public BlobListing Owner;
  
    /// <summary>
    /// ContentLength is a field because it is read again after an await, when it is passed to
    /// Owner.z.
    /// </summary>
    private long ContentLength;
    private TextBuffer3 Request;
    private TextBuffer3 DirectRequest;
  
    private System.Runtime.CompilerServices.TaskAwaiter Awaiter;

    void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
    {
      int state = State;
      try
      {
        System.Runtime.CompilerServices.TaskAwaiter awaiter;
        AppendBlockStateMachine self;
        // Set either on resume from state 1 or when the start path decides that only Owner.z
        // remains. It is acted on after the switch.
        bool uploadRemaining = false;
        switch (state)
        {
          // States 0, 2, 3 and 4 need nothing more after GetResult, so they lead straight to
          // completion.
          case 0:
          case 2:
          case 3:
          case 4:
            awaiter = Awaiter;
            Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
            State = -1;
            awaiter.GetResult();
            break;
          // State 1 follows the header-only request for large type-0 content, so Owner.z still has
          // to run after it.
          case 1:
            awaiter = Awaiter;
            Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
            State = -1;
            awaiter.GetResult();
            uploadRemaining = true;
            break;
          default:
            Owner.EnsureContainerSet();
            Owner.ValidateNonEmpty(BlobName, "Blob must be specified when calling this method.", true);
            // An out-of-range type fails before any request state is touched. For example,
            // BlobType 3 throws MailException 202.
            if (BlobType < 0 || BlobType > 2)
              throw new MailException(202, "BlobType must be 0, 1, or 2.");
            // Only page blobs need a size. PageBlobSize 1024 passes, 1000 fails because 1000 % 512
            // is 488, and negative values always fail.
            if (BlobType == 1 && (PageBlobSize < 0L || PageBlobSize % 512L != 0L))
              throw new MailException(202, "When creating a page blob, PageBlobSize must be greater than or equal to 0, and a multiple of 512.");
            // Reset so that types 1 and 2 pass a length of 0. Only type 0 measures its content.
            ContentLength = 0L;
            if (BlobType == 0)
            {
              Owner.ValidateLocalFileReadable();
              ContentLength = Owner.GetRemainingLength(Owner.ctx);
              // With simpleUploadLimit at -1 the check at the split below never chooses the
              // header-first path, so every type-0 request goes out in one piece. Content over
              // 5368709120 bytes (5 × 1073741824) is therefore rejected up front, with a message
              // assembled in DirectRequest.
              if (Owner.simpleUploadLimit == -1L && ContentLength > 5368709120L)
              {
                DirectRequest = new TextBuffer3();
                DirectRequest.m("When performing a direct upload,  upload data size cannot be greater than ");
                DirectRequest.y(5L);
                DirectRequest.a(" GB.");
                throw new MailException(202, DirectRequest.T());
              }
              // With StartByte above zero no create request is built. Control leaves the switch
              // with ContentLength already measured and goes to Owner.z.
              if (Owner.StartByte > 0L)
              {
                uploadRemaining = true;
                break;
              }
            }
            Request = new TextBuffer3();
            Owner.BuildBlobUri(Owner.blobPath.T(), BlobName, Request);
            // The blob type is written through the shared ScratchBuffer, whose text then becomes
            // x-ms-blob-type.
            Owner.WriteBlobType(BlobType, Owner.ScratchBuffer);
            Owner.SetRequestHeader("x-ms-blob-type", Owner.ScratchBuffer.T());
            Owner.SetRequestHeaderIfNotEmpty("x-ms-lease-id", Owner.marker.T());
            if (BlobType == 1)
              Owner.SetRequestHeaderLong("x-ms-blob-content-length", PageBlobSize);
            if (Owner.cur)
              Owner.WriteMetadataHeaders(Owner.itemMetadata);
            // Without Overwrite, If-None-Match: * makes the request conditional on no blob
            // existing. With Overwrite, continuationToken, if present, is sent as If-Match
            // instead.
            if (!Owner.Overwrite)
              Owner.SetRequestHeader("If-None-Match", "*");
            else
              Owner.SetRequestHeaderIfNotEmpty("If-Match", Owner.continuationToken.T());
            // Worked case: with simpleUploadLimit 4194304 and ContentLength 10000000 the condition
            // holds, so headers go out alone (state 1) and Owner.z follows. With ContentLength
            // 1000 the else branch uses Owner.k (state 3).
            if (BlobType == 0 && ContentLength > Owner.simpleUploadLimit && Owner.simpleUploadLimit != -1L)
            {
              awaiter = Owner.SendHeaderAsync(Request.T(), 5, "").GetAwaiter();
              if (!awaiter.IsCompleted)
              {
                State = 1;
                Awaiter = awaiter;
                self = this;
                Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
                return;
              }
              awaiter.GetResult();
              uploadRemaining = true;
            }
            else
            {
              // nextState records which await is pending: 3 for Owner.k, 4 for SendHeaderAsync.
              // Both resume straight to completion without calling Owner.z.
              int nextState;
              if (BlobType == 0)
              {
                awaiter = Owner.k(Request.T(), true).GetAwaiter();
                nextState = 3;
              }
              else
              {
                awaiter = Owner.SendHeaderAsync(Request.T(), 5, "").GetAwaiter();
                nextState = 4;
              }
              if (!awaiter.IsCompleted)
              {
                State = nextState;
                Awaiter = awaiter;
                self = this;
                Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
                return;
              }
              awaiter.GetResult();
            }
            break;
        }
        if (uploadRemaining)
        {
          // Owner.z receives the blob name and the length measured at the start. A resume from
          // state 2 ends the machine.
          awaiter = Owner.z(BlobName, ContentLength).GetAwaiter();
          if (!awaiter.IsCompleted)
          {
            State = 2;
            Awaiter = awaiter;
            self = this;
            Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
            return;
          }
          awaiter.GetResult();
        }
      }
      catch (System.Exception ex)
      {
        State = -2;
        Request = null;
        Builder.SetException(ex);
        return;
      }
      State = -2;
      Request = null;
      Builder.SetResult();
    }

    void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
    {
    }
  }

  /// <summary>
  /// Sends a container-level request (restype=container, code 6) with the owner's lease id and
  /// If-Match value when present. No value is returned.
  /// </summary>
  private sealed class DeleteContainerStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
  {
    public int State;
    public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
    public BlobListing Owner;
  
    private TextBuffer3 Request;
  
    private System.Runtime.CompilerServices.TaskAwaiter Awaiter;

    void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
    {
      int state = State;
      try
      {
        System.Runtime.CompilerServices.TaskAwaiter awaiter;
        if (state != 0)
        {
          Owner.EnsureContainerSet();
          Request = new TextBuffer3();
          // An empty string takes the place of a blob name, as in the other container operations
          // here, so only blobPath shapes the URI.
          Owner.BuildBlobUri(Owner.blobPath.T(), "", Request);
          Owner.SetExtraHeader("restype", "container");
          Owner.SetRequestHeaderIfNotEmpty("x-ms-lease-id", Owner.marker.T());
          Owner.SetRequestHeaderIfNotEmpty("If-Match", Owner.continuationToken.T());
          awaiter = Owner.SendHeaderAsync(Request.T(), 6, "").GetAwaiter();
          if (!awaiter.IsCompleted)
          {
            State = 0;
            Awaiter = awaiter;
            DeleteContainerStateMachine self = this;
            Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
            return;
          }
        }
        else
        {
          awaiter = Awaiter;
          Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
          State = -1;
        }
        awaiter.GetResult();
      }
      catch (System.Exception ex)
      {
        State = -2;
        Request = null;
        Builder.SetException(ex);
        return;
      }
      State = -2;
      Request = null;
      Builder.SetResult();
    }

    void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
    {
    }
  }

  /// <summary>
  /// Fetches one container's properties and metadata and stores them on the owner, so that
  /// pageRanges holds just this ContainerProperties. It then raises one container event and one
  /// metadata event per entry.
  /// </summary>
  private sealed class ListContainersStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
  {
    public int State;
    public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
    public BlobListing Owner;
  
    private TextBuffer3 Request;
    private ContainerProperties ContainerResult;
    private FileRangeList CurrentItem;
    private int ItemIndex;
  
    private System.Runtime.CompilerServices.TaskAwaiter Awaiter;

    void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
    {
      int state = State;
      try
      {
        System.Runtime.CompilerServices.TaskAwaiter awaiter;
        if (state != 0)
        {
          Owner.EnsureContainerSet();
          Request = new TextBuffer3();
          Owner.BuildBlobUri(Owner.blobPath.T(), "", Request);
          Owner.SetExtraHeader("restype", "container");
          Owner.SetRequestHeaderIfNotEmpty("x-ms-lease-id", Owner.marker.T());
          awaiter = Owner.SendHeaderAsync(Request.T(), 3, "").GetAwaiter();
          if (!awaiter.IsCompleted)
          {
            State = 0;
            Awaiter = awaiter;
            ListContainersStateMachine self = this;
            Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
            return;
          }
        }
        else
        {
          awaiter = Awaiter;
          Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
          State = -1;
        }
        awaiter.GetResult();
        ContainerResult = new ContainerProperties();
        // ContainerResult is filled for the container in blobPath only after the response has
        // arrived.
        Owner.ApplyContainerProperties(Owner.blobPath.T(), ContainerResult);
        // Both lists are cleared first, so afterwards they hold only this call's container and
        // metadata, never entries from an earlier operation.
        Owner.pageRanges.Clear();
        Owner.itemMetadata.Clear();
        Owner.pageRanges.Add(ContainerResult);
        Owner.CollectMetadata(Owner.itemMetadata);
        Owner.FireContainerList(ContainerResult.r(), ContainerResult.y(), ContainerResult.a(), ContainerResult.P(), ContainerResult.D());
        CurrentItem = null;
        // Each metadata entry raises FireMetadataList with ContainerResult.r() and empty strings
        // in the two blob positions. An empty list raises no metadata events.
        for (ItemIndex = 0; ItemIndex < Owner.itemMetadata.Count; ItemIndex++)
        {
          CurrentItem = (FileRangeList)Owner.itemMetadata[ItemIndex];
          Owner.FireMetadataList(ContainerResult.r(), "", "", CurrentItem.T(), CurrentItem.n());
        }
      }
      catch (System.Exception ex)
      {
        State = -2;
        Request = null;
        ContainerResult = null;
        CurrentItem = null;
        Builder.SetException(ex);
        return;
      }
      State = -2;
      Request = null;
      ContainerResult = null;
      CurrentItem = null;
      Builder.SetResult();
    }

    void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
    {
    }
  }

  /// <summary>
  /// Sends a blob request with code 6. It targets one snapshot when copyId2.H() is nonzero, and
  /// otherwise the blob itself, with DeleteAction choosing the x-ms-delete-snapshots value.
  /// </summary>
  private sealed class DeleteBlobStateMachine2 : System.Runtime.CompilerServices.IAsyncStateMachine
  {
    public int State;
    public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
    public string BlobName;
    public int DeleteAction;
    public BlobListing Owner;
  
    private TextBuffer3 Request;
  
    private System.Runtime.CompilerServices.TaskAwaiter Awaiter;

    void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
    {
      int state = State;
      try
      {
        System.Runtime.CompilerServices.TaskAwaiter awaiter;
        if (state != 0)
        {
          Owner.EnsureContainerSet();
          Owner.ValidateNonEmpty(BlobName, "Blob must be specified when calling this method.", true);
          // DeleteAction is validated only when copyId2.H() is 0, because the snapshot branch
          // below ignores it.
          if (Owner.copyId2.H() == 0 && (DeleteAction < 0 || DeleteAction > 2))
            throw new MailException(202, "DeleteAction must be 0, 1, or 2.");
          Request = new TextBuffer3();
          Owner.BuildBlobUri(Owner.blobPath.T(), BlobName, Request);
          Owner.SetRequestHeaderIfNotEmpty("x-ms-lease-id", Owner.marker.T());
          Owner.SetRequestHeaderIfNotEmpty("If-Match", Owner.continuationToken.T());
          // DeleteAction 0 adds no snapshot header, 1 sends only and 2 sends include. For example,
          // DeleteAction 2 yields x-ms-delete-snapshots: include.
          if (Owner.copyId2.H() > 0)
            Owner.SetExtraHeader("snapshot", Owner.copyId2.T());
          else if (DeleteAction >= 1)
            Owner.SetRequestHeader("x-ms-delete-snapshots", DeleteAction == 1 ? "only" : "include");
          awaiter = Owner.SendHeaderAsync(Request.T(), 6, "").GetAwaiter();
          if (!awaiter.IsCompleted)
          {
            State = 0;
            Awaiter = awaiter;
            DeleteBlobStateMachine2 self = this;
            Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
            return;
          }
        }
        else
        {
          awaiter = Awaiter;
          Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
          State = -1;
        }
        awaiter.GetResult();
      }
      catch (System.Exception ex)
      {
        State = -2;
        Request = null;
        Builder.SetException(ex);
        return;
      }
      State = -2;
      Request = null;
      Builder.SetResult();
    }

    void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
    {
    }
  }

  /// <summary>
  /// Starts a copy into DestBlobName and returns copyId's value when the response reports pending,
  /// otherwise an empty string.
  /// </summary>
  private sealed class CopyBlobStateMachine2 : System.Runtime.CompilerServices.IAsyncStateMachine
  {
    public int State;
    public System.Runtime.CompilerServices.AsyncTaskMethodBuilder<string> Builder;
    public string SourceBlobName;
    public string DestBlobName;
    public string DestContainer;
    public BlobListing Owner;
  
    private TextBuffer3 Request;
    private bool SavedRedirect;
    private System.Runtime.CompilerServices.TaskAwaiter Awaiter;

    void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
    {
      int state = State;
      string result;
      try
      {
        System.Runtime.CompilerServices.TaskAwaiter awaiter;
        if (state != 0)
        {
          // When contentTypeValue.H() is 0, the source is SourceBlobName in blobPath, so both must
          // be present. Otherwise a destination container must come from blobPath or
          // DestContainer.
          if (Owner.contentTypeValue.H() == 0)
          {
            Owner.EnsureContainerSet();
            Owner.ValidateNonEmpty(SourceBlobName, "SrcBlob must be specified when calling this method.", true);
          }
          else if (Owner.blobPath.H() == 0 && ((Defaults)Owner).o(DestContainer) == 0)
          {
            throw new MailException(202, "The destination container must be specified using the Container property or DestContainer when CopySourceURL is set.");
          }
          Owner.ValidateNonEmpty(DestBlobName, "DestBlob must be specified when calling this method.", true);
          Request = new TextBuffer3();
          if (Owner.contentTypeValue.H() > 0)
          {
            Owner.SetRequestHeader("x-ms-copy-source", Owner.contentTypeValue.T());
          }
          else
          {
            // useHttps is forced on only while the source URI is built. The finally block restores
            // the owner's setting even if BuildBlobUri throws.
            SavedRedirect = Owner.useHttps;
            Owner.useHttps = true;
            try
            {
              Owner.BuildBlobUri(Owner.blobPath.T(), SourceBlobName, Request);
            }
            finally
            {
              Owner.useHttps = SavedRedirect;
            }
            if (Owner.copyId2.H() > 0)
            {
              // A snapshot in copyId2 is added to the source URI with '?snapshot=' when
              // Request.TE('?') gives -1, and with '&snapshot=' otherwise.
              Request.a(Request.TE('?') == -1 ? "?snapshot=" : "&snapshot=");
              Request.TF(Owner.copyId2.T());
            }
            // The source header is taken from Request before Request is reused for the destination
            // URI below. That order must be kept.
            Owner.SetRequestHeader("x-ms-copy-source", Request.T());
          }
          // The destination container is DestContainer when ((Defaults)Owner).o(DestContainer) is
          // positive, and blobPath otherwise.
          Owner.ScratchBuffer.m(((Defaults)Owner).o(DestContainer) > 0 ? DestContainer : Owner.blobPath.T());
          Owner.ScratchBuffer.J();
          Owner.BuildBlobUri(Owner.ScratchBuffer.T(), DestBlobName, Request);
          Owner.SetRequestHeaderIfNotEmpty("x-ms-lease-id", Owner.marker.T());
          // Metadata is sent only when isAppend is set. The Overwrite rule is the same as for
          // creating a blob: If-None-Match: * without it, If-Match from continuationToken with it.
          if (Owner.isAppend)
            Owner.WriteMetadataHeaders(Owner.itemMetadata);
          if (!Owner.Overwrite)
            Owner.SetRequestHeader("If-None-Match", "*");
          else
            Owner.SetRequestHeaderIfNotEmpty("If-Match", Owner.continuationToken.T());
          awaiter = Owner.SendHeaderAsync(Request.T(), 5, "").GetAwaiter();
          if (!awaiter.IsCompleted)
          {
            State = 0;
            Awaiter = awaiter;
            CopyBlobStateMachine2 self = this;
            Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
            return;
          }
        }
        else
        {
          awaiter = Awaiter;
          Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
          State = -1;
        }
        awaiter.GetResult();
        // ReadCopyProperties runs before the pending test, which then reads cacheControl and
        // copyId from the owner.
        Owner.ReadCopyProperties();
        result = Owner.cacheControl.o("pending") ? Owner.copyId.T() : "";
      }
      catch (System.Exception ex)
      {
        State = -2;
        Request = null;
        Builder.SetException(ex);
        return;
      }
      State = -2;
      Request = null;
      Builder.SetResult(result);
    }

    void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
    {
    }
  }

  /// <summary>
  /// Sends a restype=container request with code 5 and adds itemMetadata as headers when Owner.cur
  /// is set. Unlike the delete, it adds no lease id or If-Match header.
  /// </summary>
  private sealed class CreateContainerStateMachine2 : System.Runtime.CompilerServices.IAsyncStateMachine
  {
    public int State;
    public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
    public BlobListing Owner;
  
    private TextBuffer3 Request;
  
    private System.Runtime.CompilerServices.TaskAwaiter Awaiter;

    void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
    {
      int state = State;
      try
      {
        System.Runtime.CompilerServices.TaskAwaiter awaiter;
        if (state != 0)
        {
          Owner.EnsureContainerSet();
          Request = new TextBuffer3();
          Owner.BuildBlobUri(Owner.blobPath.T(), "", Request);
          Owner.SetExtraHeader("restype", "container");
          if (Owner.cur)
            Owner.WriteMetadataHeaders(Owner.itemMetadata);
          awaiter = Owner.SendHeaderAsync(Request.T(), 5, "").GetAwaiter();
          if (!awaiter.IsCompleted)
          {
            State = 0;
            Awaiter = awaiter;
            CreateContainerStateMachine2 self = this;
            Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
            return;
          }
        }
        else
        {
          awaiter = Awaiter;
          Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
          State = -1;
        }
        awaiter.GetResult();
      }
      catch (System.Exception ex)
      {
        State = -2;
        Request = null;
        Builder.SetException(ex);
        return;
      }
      State = -2;
      Request = null;
      Builder.SetResult();
    }

    void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
    {
    }
  }

  /// <summary>
  /// Sends comp=snapshot for BlobName with code 5 and returns the response's x-ms-snapshot header
  /// value as its string result. Metadata headers go out only when isCopyPending is set.
  /// </summary>
  private sealed class GetLeaseIdStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
  {
    public int State;
    public System.Runtime.CompilerServices.AsyncTaskMethodBuilder<string> Builder;
    public string BlobName;
    public BlobListing Owner;
  
    private TextBuffer3 Request;
  
    private System.Runtime.CompilerServices.TaskAwaiter Awaiter;

    void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
    {
      int state = State;
      string result;
      try
      {
        System.Runtime.CompilerServices.TaskAwaiter awaiter;
        if (state != 0)
        {
          Owner.EnsureContainerSet();
          Owner.ValidateNonEmpty(BlobName, "Blob must be specified when calling this method.", true);
          Request = new TextBuffer3();
          Owner.BuildBlobUri(Owner.blobPath.T(), BlobName, Request);
          Owner.SetExtraHeader("comp", "snapshot");
          Owner.SetRequestHeaderIfNotEmpty("x-ms-lease-id", Owner.marker.T());
          Owner.SetRequestHeaderIfNotEmpty("If-Match", Owner.continuationToken.T());
          if (Owner.isCopyPending)
            Owner.WriteMetadataHeaders(Owner.itemMetadata);
          awaiter = Owner.SendHeaderAsync(Request.T(), 5, "").GetAwaiter();
          if (!awaiter.IsCompleted)
          {
            State = 0;
            Awaiter = awaiter;
            GetLeaseIdStateMachine self = this;
            Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
            return;
          }
        }
        else
        {
          awaiter = Awaiter;
          Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
          State = -1;
        }
        awaiter.GetResult();
        result = Owner.GetHeaderValue("x-ms-snapshot");
      }
      catch (System.Exception ex)
      {
        State = -2;
        Request = null;
        Builder.SetException(ex);
        return;
      }
      State = -2;
      Request = null;
      Builder.SetResult(result);
    }

    void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
    {
    }
  }

  /// <summary>
  /// Sends a read request for BlobName with code 1, optionally naming a snapshot and a byte range,
  /// and then awaits Owner.SendFragmentsAsync on ctx. No value is returned.
  /// </summary>
  private sealed class BreakLeaseStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
  {
    public int State;
    public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
    public string BlobName;
    public BlobListing Owner;
  
    private TextBuffer3 ReadRequest;
    private TextBuffer3 RangeRequest;
  
    private System.Runtime.CompilerServices.TaskAwaiter Awaiter;

    void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
    {
      int state = State;
      try
      {
        // Setup runs only on the first entry. Resumes at state 0 or 1 skip to their awaits and
        // reuse ReadRequest and RangeRequest from the fields.
        if (state != 0 && state != 1)
        {
          Owner.EnsureContainerSet();
          Owner.ValidateNonEmpty(BlobName, "Blob must be specified when calling this method.", true);
          ReadRequest = new TextBuffer3();
          RangeRequest = new TextBuffer3();
          Owner.BuildBlobUri(Owner.blobPath.T(), BlobName, ReadRequest);
          Owner.SetExtraHeaderIfNotEmpty("snapshot", Owner.copyId2.T());
          Owner.SetRequestHeaderIfNotEmpty("x-ms-lease-id", Owner.marker.T());
          Owner.SetRequestHeaderIfNotEmpty("If-Match", Owner.continuationToken.T());
          // RangeRequest is filled by BuildRangeHeader, and x-ms-range is sent only when the
          // resulting text is non-empty.
          Owner.BuildRangeHeader(RangeRequest);
          Owner.SetRequestHeaderIfNotEmpty("x-ms-range", RangeRequest.T());
        }
        System.Runtime.CompilerServices.TaskAwaiter awaiter;
        BreakLeaseStateMachine self;
        if (state != 1)
        {
          try
          {
            if (state != 0)
            {
              // ResumeOrCleanup and then StartTransferDefault run before the first send, on the
              // first entry only, never on resume.
              Owner.ResumeOrCleanup(true);
              Owner.StartTransferDefault(true);
              awaiter = Owner.SendStringAsync(ReadRequest.T(), 1, "", false).GetAwaiter();
              if (!awaiter.IsCompleted)
              {
                // The local state is updated along with the field because the finally block below
                // tests the local. 0 means suspended, so ResetTransfer must not run yet.
                State = state = 0;
                Awaiter = awaiter;
                self = this;
                Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
                return;
              }
            }
            else
            {
              awaiter = Awaiter;
              Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
              State = state = -1;
            }
            awaiter.GetResult();
          }
          finally
          {
            // ResetTransfer runs only when state is negative here: after the first send has
            // finished or thrown, or after an earlier step in this block threw. It does not run
            // when the block is left by suspending at state 0.
            if (state < 0)
              Owner.ResetTransfer();
          }
          // The second await starts only after ResetTransfer. Its resume at state 1 bypasses setup
          // and the first send.
          awaiter = Owner.SendFragmentsAsync(Owner.ctx, true).GetAwaiter();
          if (!awaiter.IsCompleted)
          {
            State = state = 1;
            Awaiter = awaiter;
            self = this;
            Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
            return;
          }
        }
        else
        {
          awaiter = Awaiter;
          Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
          State = state = -1;
        }
        awaiter.GetResult();
      }
      catch (System.Exception ex)
      {
        State = -2;
        ReadRequest = null;
        RangeRequest = null;
        Builder.SetException(ex);
        return;
      }
      State = -2;
      ReadRequest = null;
      RangeRequest = null;
      Builder.SetResult();
    }

    void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
    {
    }
  }

  /// <summary>
  /// Fetches one blob's details through ProcessAsync into a fresh BlobEntry and makes that entry
  /// the only item of Owner.blobs. It then raises one blob event and one metadata event per
  /// metadata entry.
  /// </summary>
  private sealed class DeleteSnapshotStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
  {
    public int State;
    public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
    public string BlobName;
    public BlobListing Owner;
  
    private BlobEntry ListResult;
    private FileRangeList CurrentItem;
    private int ItemIndex;
  
    private System.Runtime.CompilerServices.TaskAwaiter Awaiter;

    void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
    {
      int state = State;
      try
      {
        System.Runtime.CompilerServices.TaskAwaiter awaiter;
        if (state != 0)
        {
          Owner.EnsureContainerSet();
          Owner.ValidateNonEmpty(BlobName, "Blob must be specified when calling this method.", true);
          Owner.SetRequestHeaderIfNotEmpty("If-Match", Owner.continuationToken.T());
          // The lease id is sent only when copyId2 names no snapshot, while If-Match is added in
          // both cases.
          if (Owner.copyId2.H() == 0)
            Owner.SetRequestHeaderIfNotEmpty("x-ms-lease-id", Owner.marker.T());
          ListResult = new BlobEntry();
          awaiter = Owner.ProcessAsync(BlobName, Owner.copyId2.T(), ListResult).GetAwaiter();
          if (!awaiter.IsCompleted)
          {
            State = 0;
            Awaiter = awaiter;
            DeleteSnapshotStateMachine self = this;
            Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
            return;
          }
        }
        else
        {
          awaiter = Awaiter;
          Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
          State = -1;
        }
        awaiter.GetResult();
        Owner.ReadCopyProperties();
        // lastKnownLength comes from the x-ms-blob-committed-block-count response header,
        // converted by ((Defaults)Owner).W, after ReadCopyProperties.
        Owner.lastKnownLength = ((Defaults)Owner).W(Owner.GetHeaderValue("x-ms-blob-committed-block-count"));
        // blobs and itemMetadata are cleared before being refilled, so both reflect only this
        // blob.
        Owner.blobs.Clear();
        Owner.blobs.Add(ListResult);
        Owner.itemMetadata.Clear();
        Owner.CollectMetadata(Owner.itemMetadata);
        Owner.FireBlobList(ListResult.iG(), ListResult.m(), ListResult.iU(), ListResult.ie(), ListResult.k(), ListResult.ii(), ListResult.iR(), ListResult.ip(), ListResult.id(), ListResult.ix(), ListResult.iB(), ListResult.iC());
        CurrentItem = null;
        // Each metadata event carries blobPath and two ListResult values, which ties the entry to
        // this blob. No metadata entries means no metadata events.
        for (ItemIndex = 0; ItemIndex < Owner.itemMetadata.Count; ItemIndex++)
        {
          CurrentItem = (FileRangeList)Owner.itemMetadata[ItemIndex];
          Owner.FireMetadataList(Owner.blobPath.T(), ListResult.iG(), ListResult.ie(), CurrentItem.T(), CurrentItem.n());
        }
      }
      catch (System.Exception ex)
      {
        State = -2;
        ListResult = null;
        CurrentItem = null;
        Builder.SetException(ex);
        return;
      }
      State = -2;
      ListResult = null;
      CurrentItem = null;
      Builder.SetResult();
    }

    void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
    {
    }
  }

  /// <summary>
  /// Sends a request with restype=container and comp=acl using code 1, reads the response, and
  /// returns ParsePublicAccess of x-ms-blob-public-access as an int.
  /// </summary>
  private sealed class GetContainerAclStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
  {
    public int State;
    public System.Runtime.CompilerServices.AsyncTaskMethodBuilder<int> Builder;
    public BlobListing Owner;
  
    private TextBuffer3 Request;
  
    private System.Runtime.CompilerServices.TaskAwaiter Awaiter;

    void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
    {
      int state = State;
      int result;
      try
      {
        System.Runtime.CompilerServices.TaskAwaiter awaiter;
        GetContainerAclStateMachine self;
        // There are two awaits. State 0 resumes after the send and state 1 after
        // ReadResponseAsync, and state 1 skips the whole send block.
        if (state != 1)
        {
          if (state != 0)
          {
            Owner.EnsureContainerSet();
            Request = new TextBuffer3();
            Owner.BuildBlobUri(Owner.blobPath.T(), "", Request);
            Owner.SetExtraHeader("restype", "container");
            Owner.SetExtraHeader("comp", "acl");
            Owner.SetRequestHeaderIfNotEmpty("x-ms-lease-id", Owner.marker.T());
            awaiter = Owner.SendHeaderAsync(Request.T(), 1, "").GetAwaiter();
            if (!awaiter.IsCompleted)
            {
              State = 0;
              Awaiter = awaiter;
              self = this;
              Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
              return;
            }
          }
          else
          {
            awaiter = Awaiter;
            Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
            State = -1;
          }
          awaiter.GetResult();
          // requestHeaders is cleared after the send and before the response is read, so headers
          // set for this request, such as the lease id, are not left on the owner.
          Owner.requestHeaders.Clear();
          awaiter = Owner.ReadResponseAsync().GetAwaiter();
          if (!awaiter.IsCompleted)
          {
            State = 1;
            Awaiter = awaiter;
            self = this;
            Builder.AwaitUnsafeOnCompleted(ref awaiter, ref self);
            return;
          }
        }
        else
        {
          awaiter = Awaiter;
          Awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
          State = -1;
        }
        awaiter.GetResult();
        // The int result depends only on the x-ms-blob-public-access header value as mapped by
        // ParsePublicAccess.
        result = Owner.ParsePublicAccess(Owner.GetHeaderValue("x-ms-blob-public-access"));
      }
      catch (System.Exception ex)
      {
        State = -2;
        Request = null;
        Builder.SetException(ex);
        return;
      }
      State = -2;
      Request = null;
      Builder.SetResult(result);
    }

    void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
    {
    }
  }
}

}
