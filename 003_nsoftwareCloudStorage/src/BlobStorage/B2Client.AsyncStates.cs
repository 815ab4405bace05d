/*
 * Runs the B2 API calls for copying a file, copying a part of a large file, creating an
 * application key and creating a bucket as hand-written async state machines nested in B2Client.
 * Each machine authorizes first, validates its inputs, builds the API URL into Request, writes a
 * JSON body field by field through Owner.Builder and finally sends URL and body with
 * SendHeaderAsync. It suspends whenever a step's awaiter is not yet complete. State holds the step
 * to resume at, or a negative value when starting or finished, and Awaiter holds the pending
 * awaiter across the suspension. The machines read and write Owner's builder, range, metadata and
 * scratch buffer, so their steps rely on that state staying put while they run.
 */
using System;
using System.Runtime.CompilerServices;

namespace BlobStorage {
internal partial class B2Client : ElementAccessor, IFileListEventsV2, IBaseTransferEvents, ISslEvents {

    private sealed partial class CopyFileAsyncState : IAsyncStateMachine {
        /// <summary>
        /// Drives the copy call by stepping through BeginStep and NextStep. After the last step it
        /// reads /json/fileId from the response and completes the task with it, or with the
        /// exception thrown by any step.
        /// </summary>
        void IAsyncStateMachine.MoveNext() {
            string result;
            try {
                int step = State;
                // A non-negative State is the step that was suspended, so the loop first collects
                // that step's awaiter instead of starting the step again; a negative State starts
                // at step 0.
                bool resuming = step >= 0;
                if (!resuming) {
                    step = 0;
                }
                // Loops until NextStep returns -1; a step whose awaiter is already complete runs
                // straight on without suspending.
                while (step >= 0) {
                    TaskAwaiter awaiter;
                    if (resuming) {
                        awaiter = Awaiter;
                        Awaiter = default(TaskAwaiter);
                        // Setting State to -1 marks the machine as running again before the stored
                        // awaiter is consumed.
                        State = -1;
                        resuming = false;
                    } else {
                        awaiter = BeginStep(step);
                        // When the step has not finished, the step number and awaiter are stored
                        // and the builder schedules MoveNext to run again on completion; returning
                        // here hands control back to the caller.
                        if (!awaiter.IsCompleted) {
                            State = step;
                            Awaiter = awaiter;
                            CopyFileAsyncState machine = this;
                            Builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
                            return;
                        }
                    }
                    // GetResult rethrows any failure of the finished step, so it reaches the catch
                    // below and faults the task.
                    awaiter.GetResult();
                    step = NextStep(step);
                }
                // Reached only once NextStep returns -1 after step 11, that is, after the request
                // has been sent.
                Owner.SetPath("/json/fileId");
                result = ((ElementAccessor)Owner).FinishAsync();
            } catch (Exception ex) {
                // -2 marks the machine finished; clearing Request drops the URL buffer on both the
                // failure and the success path.
                State = -2;
                Request = null;
                Builder.SetException(ex);
                return;
            }
            State = -2;
            Request = null;
            Builder.SetResult(result);
        }

        /// <summary>
        /// Starts one step and returns its awaiter. Steps 2 to 10 add the JSON body fields in
        /// order; the default case, reached as step 11, sends the URL in Request with the builder
        /// output as the body.
        /// </summary>
        private TaskAwaiter BeginStep(int step) {
            switch (step) {
                case 0:
                    return Owner.AuthorizeIfNeededAsync().GetAwaiter();
                case 1:
                    // Both ids are checked after authorization but before the request is built, so
                    // a missing value fails before anything is sent.
                    Owner.ValidateNonEmpty(SourceFileId, "SrcFileId must be specified when calling this method.", true);
                    Owner.ValidateNonEmpty(DestinationFileName, "DestFileName must be specified when calling this method.", true);
                    Request = new TextBuffer3();
                    Owner.BuildApiUrl("b2_copy_file", Request);
                    Owner.ConfigureBuilder();
                    return Owner.Builder.WriteOpenBraceAsync().GetAwaiter();
                case 2:
                    return Owner.SendHeadersAsync("sourceFileId", SourceFileId).GetAwaiter();
                case 3:
                    return Owner.AddPairAsync("destinationBucketId", DestinationBucketId, 2).GetAwaiter();
                case 4:
                    return Owner.SendHeadersAsync("fileName", DestinationFileName).GetAwaiter();
                case 5:
                    return Owner.AddPairAsync("range", Owner.Range.GetText(), 2).GetAwaiter();
                case 6:
                    return Owner.SendHeadersAsync("metadataDirective", "REPLACE").GetAwaiter();
                case 7:
                    // An empty content type is sent as b2/x-auto.
                    return Owner.SendHeadersAsync("contentType", Owner.contentType.GetLength() > 0 ? Owner.contentType.GetText() : "b2/x-auto").GetAwaiter();
                case 8:
                    return Owner.WriteInfoAsync("fileInfo", false).GetAwaiter();
                case 9:
                    return Owner.SendHeadersAsync("metadataDirective", "COPY").GetAwaiter();
                case 10:
                    return Owner.Builder.WriteCloseBraceAsync().GetAwaiter();
                default:
                    return Owner.SendHeaderAsync(Request.GetText(), 2, Owner.Builder.GetOutput()).GetAwaiter();
            }
        }

        /// <summary>
        /// Picks the step after the one just finished, which decides whether the copy keeps or
        /// replaces the source metadata.
        /// </summary>
        private int NextStep(int step) {
            switch (step) {
                case 5:
                    // REPLACE is chosen only when updateMetadata is set and there is a content
                    // type, a last-modified value or a file-info entry. Example: updateMetadata
                    // true with one FileInfoEntries item gives steps 5, 6, 7, 8, 10;
                    // updateMetadata false gives 5, 9, 10 and sends COPY with no contentType or
                    // fileInfo.
                    bool replace = Owner.updateMetadata
                        && (Owner.contentType.GetLength() > 0 || Owner.LastModified.GetLength() > 0 || Owner.FileInfoEntries.Count > 0);
                    return replace ? 6 : 9;
                case 8:
                    // Skips step 9, so REPLACE and COPY are never both written.
                    return 10;
                case 11:
                    // -1 ends the loop in MoveNext after the send in step 11.
                    return -1;
                default:
                    return step + 1;
            }
        }

        /// <summary>
        /// Left empty; the builder is handed this same instance by reference, so nothing needs
        /// recording.
        /// </summary>
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
        }
    }

    /// <summary>
    /// Same suspend-and-resume scheme for copying a byte range into a numbered part of a large
    /// file, but with a fixed sequence of steps 0 to 7 and no result value.
    /// </summary>
    private sealed class CopyPartAsyncState : IAsyncStateMachine {
        /// <summary>
        /// Negative to start or when finished, otherwise the step whose awaiter is pending.
        /// </summary>
        public int State;
        public AsyncTaskMethodBuilder Builder;
        public string SourceFileId;
        public string LargeFileId;
        public int PartNumber;
        public B2Client Owner;
        /// <summary>
        /// URL buffer built in step 1 and read by the send step; cleared on either outcome.
        /// </summary>
        private TextBuffer3 Request;
        private TaskAwaiter Awaiter;
        public CopyPartAsyncState() {
        }
        void IAsyncStateMachine.MoveNext() {
            try {
                int step = State;
                bool resuming = step >= 0;
                if (!resuming) {
                    step = 0;
                }
                // Steps run strictly in order; step 7 sends the request, and leaving the loop
                // completes the task.
                while (step <= 7) {
                    TaskAwaiter awaiter;
                    if (resuming) {
                        awaiter = Awaiter;
                        Awaiter = default(TaskAwaiter);
                        State = -1;
                        resuming = false;
                    } else {
                        awaiter = BeginStep(step);
                        if (!awaiter.IsCompleted) {
                            State = step;
                            Awaiter = awaiter;
                            CopyPartAsyncState machine = this;
                            Builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
                            return;
                        }
                    }
                    awaiter.GetResult();
                    step++;
                }
            } catch (Exception ex) {
                State = -2;
                Request = null;
                Builder.SetException(ex);
                return;
            }
            State = -2;
            Request = null;
            Builder.SetResult();
        }

        /// <summary>
        /// Step 4 writes PartNumber and step 5 takes the range from Owner.Range, so the range must
        /// be set on the client before the call.
        /// </summary>
        private TaskAwaiter BeginStep(int step) {
            switch (step) {
                case 0:
                    return Owner.AuthorizeIfNeededAsync().GetAwaiter();
                case 1:
                    Owner.ValidateNonEmpty(SourceFileId, "SrcFileId must be specified when calling this method.", true);
                    Owner.ValidateNonEmpty(LargeFileId, "MultipartFileId must be specified when calling this method.", true);
                    Request = new TextBuffer3();
                    Owner.BuildApiUrl("b2_copy_part", Request);
                    Owner.ConfigureBuilder();
                    return Owner.Builder.WriteOpenBraceAsync().GetAwaiter();
                case 2:
                    return Owner.SendHeadersAsync("sourceFileId", SourceFileId).GetAwaiter();
                case 3:
                    return Owner.SendHeadersAsync("largeFileId", LargeFileId).GetAwaiter();
                case 4:
                    return Owner.AddIntAsync("partNumber", PartNumber).GetAwaiter();
                case 5:
                    return Owner.AddPairAsync("range", Owner.Range.GetText(), 2).GetAwaiter();
                case 6:
                    return Owner.Builder.WriteCloseBraceAsync().GetAwaiter();
                default:
                    return Owner.SendHeaderAsync(Request.GetText(), 2, Owner.Builder.GetOutput()).GetAwaiter();
            }
        }

        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
        }
    }

    /// <summary>
    /// Creates an application key; the task result is the new key's id and key joined by a newline.
    /// </summary>
    private sealed class CreateKeyAsyncState : IAsyncStateMachine {
        public int State;
        public AsyncTaskMethodBuilder<string> Builder;
        public string KeyName;
        public string Capabilities;
        public string BucketId;
        public string NamePrefix;
        /// <summary>
        /// Zero or negative leaves validDurationInSeconds out of the request.
        /// </summary>
        public long ValidDurationInSeconds;
        public B2Client Owner;
        private TextBuffer3 Request;
        private StringList CapabilitiesWriter;
        private TaskAwaiter Awaiter;
        public CreateKeyAsyncState() {
        }
        void IAsyncStateMachine.MoveNext() {
            string result;
            try {
                int step = State;
                bool resuming = step >= 0;
                if (!resuming) {
                    step = 0;
                }
                while (step >= 0) {
                    TaskAwaiter awaiter;
                    if (resuming) {
                        awaiter = Awaiter;
                        Awaiter = default(TaskAwaiter);
                        State = -1;
                        resuming = false;
                    } else {
                        awaiter = BeginStep(step);
                        if (!awaiter.IsCompleted) {
                            State = step;
                            Awaiter = awaiter;
                            CreateKeyAsyncState machine = this;
                            Builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
                            return;
                        }
                    }
                    awaiter.GetResult();
                    step = NextStep(step);
                }
                // Both values go through Owner's shared ScratchBuffer: the id, then a newline,
                // then the key, and the combined text becomes the result.
                Owner.SetPath("/json/applicationKeyId");
                Owner.ScratchBuffer.SetText(((ElementAccessor)Owner).FinishAsync());
                Owner.ScratchBuffer.AppendChar('\n');
                Owner.SetPath("/json/applicationKey");
                Owner.ScratchBuffer.AppendText(((ElementAccessor)Owner).FinishAsync());
                result = Owner.ScratchBuffer.GetText();
            } catch (Exception ex) {
                State = -2;
                Request = null;
                // CapabilitiesWriter is released together with Request on either outcome.
                CapabilitiesWriter = null;
                Builder.SetException(ex);
                return;
            }
            State = -2;
            Request = null;
            CapabilitiesWriter = null;
            Builder.SetResult(result);
        }

        private TaskAwaiter BeginStep(int step) {
            switch (step) {
                case 0:
                    return Owner.AuthorizeIfNeededAsync().GetAwaiter();
                case 1:
                    Owner.RequireNonEmpty(KeyName, "KeyName must be specified when calling this method.");
                    Owner.RequireNonEmpty(Capabilities, "Capabilities cannot be empty.");
                    // A name prefix is rejected unless a bucket id accompanies it, tested with
                    // Defaults.o on both values before any buffer is created.
                    if (Defaults.o(BucketId) == 0 && Defaults.o(NamePrefix) > 0) throw new MailException(202, "A value must be specified for AllowedBucketId in order to specify a value for AllowedPrefix.");
                    Request = new TextBuffer3();
                    CapabilitiesWriter = new StringList();
                    Owner.BuildApiUrl("b2_create_key", Request);
                    // The comma-separated Capabilities text is split into CapabilitiesWriter,
                    // which step 3 writes as the capabilities node.
                    Owner.SplitInto(Capabilities, ",", CapabilitiesWriter);
                    Owner.ConfigureBuilder();
                    return Owner.Builder.WriteOpenBraceAsync().GetAwaiter();
                case 2:
                    return Owner.SendHeadersAsync("accountId", Owner.credentials.GetAccountId()).GetAwaiter();
                case 3:
                    return Owner.AppendNodesAsync("capabilities", CapabilitiesWriter, 2).GetAwaiter();
                case 4:
                    return Owner.SendHeadersAsync("keyName", KeyName).GetAwaiter();
                case 5:
                    return Owner.AddLongAsync("validDurationInSeconds", ValidDurationInSeconds).GetAwaiter();
                case 6:
                    return Owner.AddPairAsync("bucketId", BucketId, 2).GetAwaiter();
                case 7:
                    return Owner.AddPairAsync("namePrefix", NamePrefix, 2).GetAwaiter();
                case 8:
                    return Owner.Builder.WriteCloseBraceAsync().GetAwaiter();
                default:
                    return Owner.SendHeaderAsync(Request.GetText(), 2, Owner.Builder.GetOutput()).GetAwaiter();
            }
        }

        /// <summary>
        /// Example: ValidDurationInSeconds 3600 gives steps 4, 5, 6, while 0 gives 4, 6 and skips
        /// the duration field. Step 9 sends the request and then returns -1.
        /// </summary>
        private int NextStep(int step) {
            switch (step) {
                case 4:
                    return ValidDurationInSeconds > 0L ? 5 : 6;
                case 9:
                    return -1;
                default:
                    return step + 1;
            }
        }

        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
        }
    }

    /// <summary>
    /// Creates a bucket and completes with the bucketId read from the response.
    /// </summary>
    private sealed class CreateBucketAsyncState : IAsyncStateMachine {
        public int State;
        public AsyncTaskMethodBuilder<string> Builder;
        public string BucketName;
        public string BucketType;
        public B2Client Owner;
        private TextBuffer3 Request;
        private TaskAwaiter Awaiter;
        public CreateBucketAsyncState() {
        }
        void IAsyncStateMachine.MoveNext() {
            string result;
            try {
                int step = State;
                bool resuming = step >= 0;
                if (!resuming) {
                    step = 0;
                }
                // Steps 0 to 7 run in order, with step 7 sending the request.
                while (step <= 7) {
                    TaskAwaiter awaiter;
                    if (resuming) {
                        awaiter = Awaiter;
                        Awaiter = default(TaskAwaiter);
                        State = -1;
                        resuming = false;
                    } else {
                        awaiter = BeginStep(step);
                        if (!awaiter.IsCompleted) {
                            State = step;
                            Awaiter = awaiter;
                            CreateBucketAsyncState machine = this;
                            Builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
                            return;
                        }
                    }
                    awaiter.GetResult();
                    step++;
                }
                Owner.SetPath("/json/bucketId");
                result = ((ElementAccessor)Owner).FinishAsync();
            } catch (Exception ex) {
                State = -2;
                Request = null;
                Builder.SetException(ex);
                return;
            }
            State = -2;
            Request = null;
            Builder.SetResult(result);
        }

        private TaskAwaiter BeginStep(int step) {
            switch (step) {
                case 0:
                    return Owner.AuthorizeIfNeededAsync().GetAwaiter();
                case 1:
                    Owner.ValidateNonEmpty(this.BucketName, "BucketName must be specified when calling this method.", true);
                    // An empty bucket type defaults to allPrivate, and the default is written back
                    // into the field before step 4 sends it.
                    if (Defaults.o(this.BucketType) == 0) this.BucketType = "allPrivate";
                    Request = new TextBuffer3();
                    Owner.BuildApiUrl("b2_create_bucket", Request);
                    Owner.ConfigureBuilder();
                    return Owner.Builder.WriteOpenBraceAsync().GetAwaiter();
                case 2:
                    return Owner.SendHeadersAsync("accountId", Owner.credentials.GetAccountId()).GetAwaiter();
                case 3:
                    return Owner.SendHeadersAsync("bucketName", this.BucketName).GetAwaiter();
                case 4:
                    return Owner.SendHeadersAsync("bucketType", this.BucketType).GetAwaiter();
                case 5:
                    return Owner.WriteInfoAsync("bucketInfo", false).GetAwaiter();
                case 6:
                    return Owner.Builder.WriteCloseBraceAsync().GetAwaiter();
                default:
                    return Owner.SendHeaderAsync(Request.GetText(), 2, Owner.Builder.GetOutput()).GetAwaiter();
            }
        }

        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
        }
    }

    private sealed partial class DeleteKeyStateMachine : IAsyncStateMachine {
        /// <summary>
        /// Fields for the delete-key machine, following the same State, Builder, Request and
        /// Awaiter pattern as the machines above.
        /// </summary>
        public int State;
        public AsyncTaskMethodBuilder Builder;
        public string KeyId;
        public B2Client Owner;
        private TextBuffer3 Request;
        private TaskAwaiter Awaiter;
        public DeleteKeyStateMachine() {
        }
    }
}
}
