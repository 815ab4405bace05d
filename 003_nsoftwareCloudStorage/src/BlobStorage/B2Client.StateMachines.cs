/*
 * Runs several B2Client operations as hand-written async state machines: listing application keys
 * and buckets, listing a bucket's files in three modes, listing a multipart file's parts, sending
 * an arbitrary API request, starting a large file, and updating a bucket. Each machine keeps its
 * arguments and Owner in public fields, and its MoveNext runs up to the next await that has not
 * finished. At that point it stores the awaiter, records the resume point in State and hands
 * itself to Builder, then re-enters later and carries on from the same step. Apart from
 * SendRequestStateMachine, each begins by awaiting Owner.AuthorizeIfNeededAsync, so validation and
 * requests happen only after authorization. They share the Owner's headers, its JSON writer
 * Owner.Builder and its result collections, so two of these operations running at once on one
 * client would write into the same state.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

namespace BlobStorage {
  partial class B2Client : ElementAccessor, IFileListEventsV2, IBaseTransferEvents, ISslEvents {

    private sealed partial class ListKeysStateMachine : IAsyncStateMachine {
      /// <summary>
      /// Authorizes, sends b2_list_keys with accountId and the optional maxKeyCount and
      /// startApplicationKeyId headers, and parses the returned keys into Owner.appKeys. It then
      /// reads /json/nextApplicationKeyId into Owner.ddw, so the next call's start header continues
      /// from the key that ended this page.
      /// </summary>
      void IAsyncStateMachine.MoveNext() {
        // resumeAt is the State seen on entry: a negative value means a first run, and 0 to 3
        // names the await being resumed. Each later "resumeAt <= k" block lets a resumed run skip
        // the steps already done and fall through into the ones still ahead.
        int resumeAt = State;
        try {
          // Two awaiter locals are needed because only the last step awaits a Task<bool>, and
          // every earlier step awaits a plain Task.
          TaskAwaiter pending = default(TaskAwaiter);
          TaskAwaiter<bool> pendingBool = default(TaskAwaiter<bool>);
          ListKeysStateMachine machine;
          if (resumeAt < 0) {
            pending = Owner.AuthorizeIfNeededAsync().GetAwaiter();
            if (!pending.IsCompleted) {
              // State is set before the continuation is registered, so a re-entry, which can
              // happen as soon as the task completes, lands in the branch for this await.
              State = 0;
              awaiter = pending;
              machine = this;
              // Registers this machine to have MoveNext called again when the task completes;
              // returning here leaves State as the resume point.
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, ListKeysStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 0) {
            // On resume the stored awaiter is taken back and the field cleared, so the machine
            // holds no completed task. State -1 marks it as running again.
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          if (resumeAt <= 0) {
            // GetResult rethrows any failure of the awaited task, and the catch below turns that
            // into a faulted task for the caller.
            pending.GetResult();
            this.request = new TextBuffer3();
            Owner.BuildApiUrl("b2_list_keys", this.request);
            Owner.SetExtraHeader("accountId", Owner.credentials.GetAccountId());
            // maxKeyCount is added only when pendingCount is not -1. For example, a pendingCount
            // of 100 sends maxKeyCount 100, while -1 leaves the header out.
            Owner.SetExtraHeaderIfInt((Owner.pendingCount != -1), "maxKeyCount", Owner.pendingCount);
            // The value comes from ddw.T(), and the same ddw receives nextApplicationKeyId at the
            // end of this run, which chains successive pages.
            Owner.SetExtraHeaderIfNotEmpty("startApplicationKeyId", Owner.ddw.T());
            // The request goes out with method code 1 and an empty body; the headers set above
            // travel with it.
            pending = Owner.SendHeaderAsync(this.request.T(), 1, "").GetAwaiter();
            if (!pending.IsCompleted) {
              State = 1;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, ListKeysStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 1) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          if (resumeAt <= 1) {
            pending.GetResult();
            // appKeys is cleared unless AccumulatePages is set and ddw.H() is non-zero. With
            // accumulation on, a call made while ddw.H() is non-zero appends to keys from earlier
            // pages, and any other call starts from an empty list.
            if (!Owner.AccumulatePages || Owner.ddw.H() == 0) {
              Owner.appKeys.Clear();
            }
            pending = Owner.ParseKeysAsync().GetAwaiter();
            if (!pending.IsCompleted) {
              State = 2;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, ListKeysStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 2) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          if (resumeAt <= 2) {
            pending.GetResult();
            // The bool that ReadNodeAsync returns becomes hasMore, and the node's value is read
            // into Owner.ddw.
            pendingBool = Owner.ReadNodeAsync("/json/nextApplicationKeyId", true, Owner.ddw).GetAwaiter();
            if (!pendingBool.IsCompleted) {
              State = 3;
              boolAwaiter = pendingBool;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter<bool>, ListKeysStateMachine>(ref pendingBool, ref machine);
              return;
            }
          } else if (resumeAt == 3) {
            pendingBool = boolAwaiter;
            boolAwaiter = default(TaskAwaiter<bool>);
            State = -1;
          }
          hasMore = pendingBool.GetResult();
          // When no next key is reported, ddw.L() is called, so the next call does not send a
          // stale start key.
          if (!hasMore) {
            Owner.ddw.L();
          }
        } catch (Exception ex) {
          // State -2 marks the machine finished, and the request buffer is dropped before the task
          // is faulted.
          State = -2;
          this.request = null;
          Builder.SetException(ex);
          return;
        }
        // The success path ends the same way as the failure path: finished state, buffer released,
        // then the task completes.
        State = -2;
        this.request = null;
        Builder.SetResult();
      }

      /// <summary>
      /// Left empty because the machine is a class instance already referenced by Builder, so
      /// nothing needs to be handed back.
      /// </summary>
      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
      }
    }

    /// <summary>
    /// Lists buckets: it authorizes, sends b2_list_buckets, then replaces Owner.buckets with the
    /// parsed response.
    /// </summary>
    private sealed class ListBucketsStateMachine : IAsyncStateMachine {
      /// <summary>
      /// -1 while running, 0 to 2 while suspended at that await, -2 once finished.
      /// </summary>
      public int State;

      /// <summary>
      /// Completes the Task seen by the caller, with either a result or an exception.
      /// </summary>
      public AsyncTaskMethodBuilder Builder;

      public B2Client Owner;

      /// <summary>
      /// URL buffer for the request; it is cleared in both exit paths.
      /// </summary>
      private TextBuffer3 request;

      /// <summary>
      /// Holds the pending awaiter across a suspension, and is cleared on resume.
      /// </summary>
      private TaskAwaiter awaiter;

      void IAsyncStateMachine.MoveNext() {
        int resumeAt = State;
        try {
          TaskAwaiter pending = default(TaskAwaiter);
          ListBucketsStateMachine machine;
          if (resumeAt < 0) {
            pending = Owner.AuthorizeIfNeededAsync().GetAwaiter();
            if (!pending.IsCompleted) {
              State = 0;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, ListBucketsStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 0) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          if (resumeAt <= 0) {
            pending.GetResult();
            request = new TextBuffer3();
            Owner.BuildApiUrl("b2_list_buckets", request);
            Owner.SetExtraHeader("accountId", Owner.credentials.GetAccountId());
            // The bucketId header is added only when the credentials return a non-empty allowed
            // bucket id; otherwise all buckets for the account are requested.
            Owner.SetExtraHeaderIfNotEmpty("bucketId", Owner.credentials.GetAllowedBucketId());
            pending = Owner.SendHeaderAsync(request.T(), 1, "").GetAwaiter();
            if (!pending.IsCompleted) {
              State = 1;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, ListBucketsStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 1) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          if (resumeAt <= 1) {
            pending.GetResult();
            // Unlike the key listing, buckets are cleared every time, so results never carry over
            // between calls.
            Owner.buckets.Clear();
            // Owner.listFileInfo is passed through to the parser together with false.
            pending = Owner.ParseBucketsAsync(Owner.listFileInfo, false).GetAwaiter();
            if (!pending.IsCompleted) {
              State = 2;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, ListBucketsStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 2) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          // Consumes the parse result or rethrows its failure. This is reached either straight
          // through or on resume from state 2.
          pending.GetResult();
        } catch (Exception ex) {
          State = -2;
          request = null;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        request = null;
        Builder.SetResult();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
      }
    }

    /// <summary>
    /// Authorizes, checks bucketId, then awaits Owner.ListFilesCoreAsync with mode 0. The next two
    /// classes are identical apart from passing mode 2 and mode 1.
    /// </summary>
    private sealed class BucketIdCheckStateMachine : IAsyncStateMachine {
      public int State;

      public AsyncTaskMethodBuilder Builder;

      /// <summary>
      /// Argument copied in by the caller; it is checked only after authorization completes.
      /// </summary>
      public string bucketId;

      public B2Client Owner;

      private TaskAwaiter awaiter;

      void IAsyncStateMachine.MoveNext() {
        int resumeAt = State;
        try {
          TaskAwaiter pending = default(TaskAwaiter);
          BucketIdCheckStateMachine machine;
          if (resumeAt < 0) {
            pending = Owner.AuthorizeIfNeededAsync().GetAwaiter();
            if (!pending.IsCompleted) {
              State = 0;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, BucketIdCheckStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 0) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          if (resumeAt <= 0) {
            pending.GetResult();
            // The check runs after the authorization await, so an empty bucketId still waits for
            // authorization before it fails.
            Owner.ValidateNonEmpty(bucketId, "BucketId must be specified when calling this method.", true);
            // Mode 0 is the only difference from the two sibling machines that follow.
            pending = Owner.ListFilesCoreAsync(0, bucketId).GetAwaiter();
            if (!pending.IsCompleted) {
              State = 1;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, BucketIdCheckStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 1) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          // Completes once the listing task finishes; any failure in it faults this task.
          pending.GetResult();
        } catch (Exception ex) {
          State = -2;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Builder.SetResult();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
      }
    }

    /// <summary>
    /// Same sequence as BucketIdCheckStateMachine, but it calls ListFilesCoreAsync with mode 2.
    /// </summary>
    private sealed class BucketIdCheckWithModeStateMachine : IAsyncStateMachine {
      public int State;

      public AsyncTaskMethodBuilder Builder;

      public string bucketId;

      public B2Client Owner;

      private TaskAwaiter awaiter;

      void IAsyncStateMachine.MoveNext() {
        int resumeAt = State;
        try {
          TaskAwaiter pending = default(TaskAwaiter);
          BucketIdCheckWithModeStateMachine machine;
          if (resumeAt < 0) {
            pending = Owner.AuthorizeIfNeededAsync().GetAwaiter();
            if (!pending.IsCompleted) {
              State = 0;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, BucketIdCheckWithModeStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 0) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          if (resumeAt <= 0) {
            pending.GetResult();
            Owner.ValidateNonEmpty(bucketId, "BucketId must be specified when calling this method.", true);
            // Mode 2 selects the listing variant; the bucket check and authorization above are the
            // same as in the sibling machines.
            pending = Owner.ListFilesCoreAsync(2, bucketId).GetAwaiter();
            if (!pending.IsCompleted) {
              State = 1;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, BucketIdCheckWithModeStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 1) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          pending.GetResult();
        } catch (Exception ex) {
          State = -2;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Builder.SetResult();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
      }
    }

    /// <summary>
    /// Same sequence again, this time calling ListFilesCoreAsync with mode 1.
    /// </summary>
    private sealed class BucketIdCheckWithTypeStateMachine : IAsyncStateMachine {
      public int State;

      public AsyncTaskMethodBuilder Builder;

      public string bucketId;

      public B2Client Owner;

      private TaskAwaiter awaiter;

      void IAsyncStateMachine.MoveNext() {
        int resumeAt = State;
        try {
          TaskAwaiter pending = default(TaskAwaiter);
          BucketIdCheckWithTypeStateMachine machine;
          if (resumeAt < 0) {
            pending = this.Owner.AuthorizeIfNeededAsync().GetAwaiter();
            if (!pending.IsCompleted) {
              State = 0;
              this.awaiter = pending;
              machine = this;
              this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, BucketIdCheckWithTypeStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 0) {
            pending = this.awaiter;
            this.awaiter = default(TaskAwaiter);
            State = -1;
          }
          if (resumeAt <= 0) {
            pending.GetResult();
            this.Owner.ValidateNonEmpty(bucketId, "BucketId must be specified when calling this method.", true);
            // Mode 1, which is the only difference from the two machines above.
            pending = this.Owner.ListFilesCoreAsync(1, bucketId).GetAwaiter();
            if (!pending.IsCompleted) {
              State = 1;
              this.awaiter = pending;
              machine = this;
              this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, BucketIdCheckWithTypeStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 1) {
            pending = this.awaiter;
            this.awaiter = default(TaskAwaiter);
            State = -1;
          }
          pending.GetResult();
        } catch (Exception ex) {
          State = -2;
          this.Builder.SetException(ex);
          return;
        }
        State = -2;
        this.Builder.SetResult();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
      }
    }

    /// <summary>
    /// Authorizes, requires a non-empty fileId, then awaits Owner.ListPartsAsync for that file.
    /// </summary>
    private sealed class GetUploadPartUrlStateMachine : IAsyncStateMachine {
      public int State;

      public AsyncTaskMethodBuilder Builder;

      /// <summary>
      /// Identifier of the multipart file; the error message for an empty value calls it
      /// MultipartFileId.
      /// </summary>
      public string fileId;

      public B2Client Owner;

      private TaskAwaiter awaiter;

      void IAsyncStateMachine.MoveNext() {
        int resumeAt = State;
        try {
          TaskAwaiter pending = default(TaskAwaiter);
          GetUploadPartUrlStateMachine machine;
          if (resumeAt < 0) {
            pending = Owner.AuthorizeIfNeededAsync().GetAwaiter();
            if (!pending.IsCompleted) {
              State = 0;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, GetUploadPartUrlStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 0) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          if (resumeAt <= 0) {
            pending.GetResult();
            Owner.ValidateNonEmpty(this.fileId, "MultipartFileId must be specified when calling this method.", true);
            // Passes Owner.maxRetries, true, and the shared Owner.parts collection and
            // Owner.partMarker, so results land on the client rather than in this machine.
            pending = Owner.ListPartsAsync(this.fileId, Owner.maxRetries, true, Owner.parts, Owner.partMarker).GetAwaiter();
            if (!pending.IsCompleted) {
              State = 1;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, GetUploadPartUrlStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 1) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          pending.GetResult();
        } catch (Exception ex) {
          State = -2;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        Builder.SetResult();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
      }
    }

    /// <summary>
    /// Sends a caller-named API operation. There is no authorization step here: it validates the
    /// HTTP method and operation, builds the URL, sends the request and its fragments, then hands
    /// any response body to HandleSuccess.
    /// </summary>
    private sealed class SendRequestStateMachine : IAsyncStateMachine {
      public int State;

      public AsyncTaskMethodBuilder Builder;

      /// <summary>
      /// Text form of the HTTP method; ParseHttpAction turns it into a numeric code.
      /// </summary>
      public string methodName;

      public string operation;

      /// <summary>
      /// Sent along with the request through SendStringAsync.
      /// </summary>
      public string path;

      public B2Client Owner;

      /// <summary>
      /// Code returned by ParseHttpAction; only 1, 2 and 3 get past the check.
      /// </summary>
      private int methodCode;

      private TextBuffer3 request;

      /// <summary>
      /// Buffer for the response body; it exists only while HandleSuccess runs.
      /// </summary>
      private TextBuffer3 responseRequest;

      private TaskAwaiter awaiter;

      void IAsyncStateMachine.MoveNext() {
        int resumeAt = State;
        try {
          TaskAwaiter pending = default(TaskAwaiter);
          SendRequestStateMachine machine;
          if (resumeAt < 0) {
            // Validation happens on the first entry, before any await, so a bad method faults the
            // task without touching the network.
            methodCode = Owner.ParseHttpAction(this.methodName, 1);
            if (methodCode != 1 && methodCode != 3 && methodCode != 2)
            {
              // Any code other than 1, 2 or 3 is rejected with error 202, whose message names GET,
              // HEAD and POST.
              throw new MailException(202, "HttpMethod must be GET, HEAD, or POST.");
            }
            Owner.RequireNonEmpty(operation, "Operation must be specified when calling this method.");
            request = new TextBuffer3();
            Owner.BuildApiUrl(operation, request);
            // StartTransfer(false, -1L, false) runs before the send.
            Owner.StartTransfer(false, -1L, false);
            pending = Owner.SendStringAsync(request.T(), methodCode, path, false).GetAwaiter();
            if (!pending.IsCompleted) {
              State = 0;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, SendRequestStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 0) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          if (resumeAt <= 0) {
            pending.GetResult();
            // Sends over Owner.transport once the initial send has completed.
            pending = Owner.SendFragmentsAsync(Owner.transport, false).GetAwaiter();
            if (!pending.IsCompleted) {
              State = 1;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, SendRequestStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 1) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          // handlingResponse records whether the HandleSuccess task is pending in 'pending': true
          // when resuming at state 2, or when it finished synchronously. Without it, a run with no
          // response data would call GetResult a second time on the already consumed awaiter from
          // step 1.
          bool handlingResponse = resumeAt == 2;
          if (resumeAt <= 1) {
            pending.GetResult();
            // The cast reaches ElementAccessor's HasPendingData. When it returns false, no body is
            // read and HandleSuccess is skipped.
            if (((ElementAccessor) Owner).HasPendingData()) {
              responseRequest = new TextBuffer3();
              Owner.ReadResponseBody(responseRequest);
              pending = Owner.HandleSuccess(responseRequest).GetAwaiter();
              if (!pending.IsCompleted) {
                State = 2;
                awaiter = pending;
                machine = this;
                Builder.AwaitUnsafeOnCompleted<TaskAwaiter, SendRequestStateMachine>(ref pending, ref machine);
                return;
              }
              handlingResponse = true;
            }
          } else if (resumeAt == 2) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          if (handlingResponse) {
            pending.GetResult();
            // Releases the response buffer once it has been handled.
            responseRequest = null;
          }
        } catch (Exception ex) {
          State = -2;
          request = null;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        request = null;
        Builder.SetResult();
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
      }
    }

    /// <summary>
    /// Starts a large file: it authorizes, writes a JSON body of bucketId, fileName, contentType
    /// and fileInfo, posts it to b2_start_large_file, and returns the fileId read from the response
    /// as the task's string result.
    /// </summary>
    private sealed class StartLargeFileStateMachine : IAsyncStateMachine {
      public int State;

      /// <summary>
      /// Generic builder, because this operation produces a string.
      /// </summary>
      public AsyncTaskMethodBuilder<string> Builder;

      public string bucketId;

      public string fileName;

      public B2Client Owner;

      private TextBuffer3 request;

      private TaskAwaiter awaiter;

      void IAsyncStateMachine.MoveNext() {
        int resumeAt = this.State;
        // Declared outside the try so that SetResult, which runs after the try, can use it.
        string result;
        try {
          TaskAwaiter pending = default(TaskAwaiter);
          StartLargeFileStateMachine machine;
          if (resumeAt < 0) {
            pending = Owner.AuthorizeIfNeededAsync().GetAwaiter();
            if (!pending.IsCompleted) {
              this.State = 0;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, StartLargeFileStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 0) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            this.State = -1;
          }
          if (resumeAt <= 0) {
            pending.GetResult();
            // Both arguments are checked before any body is written, so a missing one fails
            // without writing to the shared JSON writer.
            Owner.ValidateNonEmpty(bucketId, "BucketId must be specified when calling this method.", true);
            Owner.ValidateNonEmpty(fileName, "FileName must be specified when calling this method.", true);
            this.request = new TextBuffer3();
            Owner.BuildApiUrl("b2_start_large_file", this.request);
            // Owner.Builder is configured before the opening brace, because every following field
            // write goes to that shared writer.
            Owner.ConfigureBuilder();
            pending = Owner.Builder.WriteOpenBraceAsync().GetAwaiter();
            if (!pending.IsCompleted) {
              this.State = 1;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, StartLargeFileStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 1) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            this.State = -1;
          }
          if (resumeAt <= 1) {
            pending.GetResult();
            pending = Owner.SendHeadersAsync("bucketId", bucketId).GetAwaiter();
            if (!pending.IsCompleted) {
              this.State = 2;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, StartLargeFileStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 2) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            this.State = -1;
          }
          if (resumeAt <= 2) {
            pending.GetResult();
            pending = Owner.SendHeadersAsync("fileName", fileName).GetAwaiter();
            if (!pending.IsCompleted) {
              this.State = 3;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, StartLargeFileStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 3) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            this.State = -1;
          }
          if (resumeAt <= 3) {
            pending.GetResult();
            // The content type is contentType.T() when contentType.H() is greater than zero;
            // otherwise the literal b2/x-auto is sent.
            pending = Owner.SendHeadersAsync("contentType", (Owner.contentType.H() > 0) ? Owner.contentType.T() : "b2/x-auto").GetAwaiter();
            if (!pending.IsCompleted) {
              this.State = 4;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, StartLargeFileStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 4) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            this.State = -1;
          }
          if (resumeAt <= 4) {
            pending.GetResult();
            // Adds the fileInfo member with false, from Owner's own state.
            pending = Owner.WriteInfoAsync("fileInfo", false).GetAwaiter();
            if (!pending.IsCompleted) {
              this.State = 5;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, StartLargeFileStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 5) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            this.State = -1;
          }
          if (resumeAt <= 5) {
            pending.GetResult();
            // Closes the JSON object; GetOutput below depends on the body being complete.
            pending = Owner.Builder.WriteCloseBraceAsync().GetAwaiter();
            if (!pending.IsCompleted) {
              this.State = 6;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, StartLargeFileStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 6) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            this.State = -1;
          }
          if (resumeAt <= 6) {
            pending.GetResult();
            // Posts with method code 2, using the finished body as the payload.
            pending = Owner.SendHeaderAsync(this.request.T(), 2, Owner.Builder.GetOutput()).GetAwaiter();
            if (!pending.IsCompleted) {
              this.State = 7;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, StartLargeFileStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 7) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            this.State = -1;
          }
          pending.GetResult();
          // SetPath points at /json/fileId before FinishAsync, whose string becomes the task's
          // result.
          Owner.SetPath("/json/fileId");
          result = ((ElementAccessor) Owner).FinishAsync();
        } catch (Exception ex) {
          this.State = -2;
          this.request = null;
          Builder.SetException(ex);
          return;
        }
        // State -2 and the buffer release come before SetResult, so the caller sees a machine that
        // has already finished.
        this.State = -2;
        this.request = null;
        Builder.SetResult(result);
      }

      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
      }
    }

    private sealed partial class UnusedStateMachine : IAsyncStateMachine {
      /// <summary>
      /// -1 while running, 0 to 8 while suspended at that await, -2 once finished or after the
      /// early exit.
      /// </summary>
      public int State;

      public AsyncTaskMethodBuilder Builder;

      /// <summary>
      /// Target bucket; it is required once the early exit is passed.
      /// </summary>
      public string bucketId;

      /// <summary>
      /// Sent as the bucketType pair and used in the early-exit test.
      /// </summary>
      public string bucketType;

      /// <summary>
      /// When true, a bucketInfo member is written into the body.
      /// </summary>
      public bool fetchInfo;

      public B2Client Owner;

      private TextBuffer3 request;

      private TaskAwaiter awaiter;

      /// <summary>
      /// Updates a bucket through b2_update_bucket with a JSON body of accountId, bucketId,
      /// bucketType, an optional bucketInfo and an optional ifRevisionIs. It returns without any
      /// request when there is nothing to change.
      /// </summary>
      void IAsyncStateMachine.MoveNext() {
        int resumeAt = State;
        try {
          TaskAwaiter pending = default(TaskAwaiter);
          UnusedStateMachine machine;
          if (resumeAt < 0) {
            // When Defaults.o(bucketType) is 0 and fetchInfo is false, the task completes at once,
            // without authorizing or sending anything.
            if (Defaults.o(bucketType) == 0 && !fetchInfo) {
              State = -2;
              request = null;
              Builder.SetResult();
              return;
            }
            pending = this.Owner.AuthorizeIfNeededAsync().GetAwaiter();
            if (!pending.IsCompleted) {
              State = 0;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, UnusedStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 0) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          if (resumeAt <= 0) {
            pending.GetResult();
            // Checked only after authorization, and only when the early exit above did not apply.
            this.Owner.ValidateNonEmpty(bucketId, "BucketId must be specified when calling this method.", true);
            request = new TextBuffer3();
            this.Owner.BuildApiUrl("b2_update_bucket", request);
            this.Owner.ConfigureBuilder();
            pending = this.Owner.Builder.WriteOpenBraceAsync().GetAwaiter();
            if (!pending.IsCompleted) {
              State = 1;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, UnusedStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 1) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          if (resumeAt <= 1) {
            pending.GetResult();
            pending = this.Owner.SendHeadersAsync("accountId", this.Owner.credentials.GetAccountId()).GetAwaiter();
            if (!pending.IsCompleted) {
              State = 2;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, UnusedStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 2) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          if (resumeAt <= 2) {
            pending.GetResult();
            pending = this.Owner.SendHeadersAsync("bucketId", bucketId).GetAwaiter();
            if (!pending.IsCompleted) {
              State = 3;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, UnusedStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 3) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          if (resumeAt <= 3) {
            pending.GetResult();
            // bucketType is written through AddPairAsync with 2.
            pending = this.Owner.AddPairAsync("bucketType", bucketType, 2).GetAwaiter();
            if (!pending.IsCompleted) {
              State = 4;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, UnusedStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 4) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          // infoSent tells the code below whether a WriteInfoAsync result is waiting in 'pending':
          // true when resuming at state 5, or when the write finished synchronously. With
          // fetchInfo false, GetResult is skipped because the AddPairAsync awaiter has already
          // been consumed.
          bool infoSent = resumeAt == 5;
          if (resumeAt <= 4) {
            pending.GetResult();
            // Only when fetchInfo is set is the bucketInfo member written, with true.
            if (fetchInfo) {
              pending = this.Owner.WriteInfoAsync("bucketInfo", true).GetAwaiter();
              if (!pending.IsCompleted) {
                State = 5;
                awaiter = pending;
                machine = this;
                Builder.AwaitUnsafeOnCompleted<TaskAwaiter, UnusedStateMachine>(ref pending, ref machine);
                return;
              }
              infoSent = true;
            }
          } else if (resumeAt == 5) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          if (infoSent) {
            pending.GetResult();
          }
          // Same flag pattern as infoSent: true only when an ifRevisionIs write is pending or is
          // being resumed at state 6.
          bool revisionSent = resumeAt == 6;
          if (resumeAt <= 5) {
            // ifRevisionIs is added from dee.x() only when dee.H() is greater than zero; otherwise
            // the body has no revision condition.
            if (this.Owner.dee.H() > 0) {
              pending = this.Owner.AddLongAsync("ifRevisionIs", this.Owner.dee.x()).GetAwaiter();
              if (!pending.IsCompleted) {
                State = 6;
                awaiter = pending;
                machine = this;
                Builder.AwaitUnsafeOnCompleted<TaskAwaiter, UnusedStateMachine>(ref pending, ref machine);
                return;
              }
              revisionSent = true;
            }
          } else if (resumeAt == 6) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          if (revisionSent) {
            pending.GetResult();
          }
          // Reached by every path through the optional members, so the object is closed whether or
          // not they were written.
          if (resumeAt <= 6) {
            pending = this.Owner.Builder.WriteCloseBraceAsync().GetAwaiter();
            if (!pending.IsCompleted) {
              State = 7;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, UnusedStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 7) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          if (resumeAt <= 7) {
            pending.GetResult();
            // Posts with method code 2, using the completed body from Owner.Builder.
            pending = this.Owner.SendHeaderAsync(request.T(), 2, this.Owner.Builder.GetOutput()).GetAwaiter();
            if (!pending.IsCompleted) {
              State = 8;
              awaiter = pending;
              machine = this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter, UnusedStateMachine>(ref pending, ref machine);
              return;
            }
          } else if (resumeAt == 8) {
            pending = awaiter;
            awaiter = default(TaskAwaiter);
            State = -1;
          }
          // Consumes the send result; a failure here faults the task, and the catch releases the
          // request buffer.
          pending.GetResult();
        } catch (Exception ex) {
          State = -2;
          request = null;
          Builder.SetException(ex);
          return;
        }
        State = -2;
        request = null;
        Builder.SetResult();
      }
    }
  }
}
