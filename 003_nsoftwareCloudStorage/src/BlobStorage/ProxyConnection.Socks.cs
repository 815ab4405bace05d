/*
 * Drives the proxy-firewall side of ProxyConnection through nested IAsyncStateMachine classes,
 * each of which builds one request or reacts to one reply and then awaits the next step.
 * ConnectionLoop picks a path by proxy.GetFirewallType(), sets the connection's line mode,
 * end-of-line bytes and record length, and starts that type's first send. GreetingSender,
 * AuthRequestSender, DomainConnectSender, BindSender and Socks4ConnectSender lay out request bytes
 * and pass them to OF. AuthNegotiator, ReplyErrorReporter and ReplyAddressReader read replies and
 * move Owner.sendState, which holds the negotiation stage between calls. SessionResetter clears
 * serverName and, when suspended, the host and port fields that ReplyAddressReader checks later.
 * Every MailException raised here carries code 118, and ConnectionLoop catches those from the
 * firewall step.
 */
using System.Runtime.CompilerServices;
using System;
using System.Threading.Tasks;
namespace BlobStorage
{
    internal partial class ProxyConnection : ExpectClient, ISslEvents
    {
        /// <summary>
        /// Puts the connection back to a fresh handshake state: it clears serverName and sets
        /// record length 5, then either wipes the host and port fields and awaits gg() when
        /// isSuspended is set, or awaits gE() otherwise.
        /// </summary>
        private sealed class SessionResetter : IAsyncStateMachine
        {
            /// <summary>
            /// A negative value on entry starts from the top, 0 or 1 means an await on gg() or gE()
            /// is pending, and -2 is set once the builder has been completed.
            /// </summary>
            public int State;

            /// <summary>
            /// Completes the Task the caller sees; every exit from MoveNext ends in SetResult or
            /// SetException.
            /// </summary>
            public AsyncTaskMethodBuilder Builder;

            /// <summary>
            /// Connection whose fields are read and written directly; the machine keeps no copies
            /// of them.
            /// </summary>
            public ProxyConnection Owner;

            /// <summary>
            /// Holds the pending awaiter from the suspend until the resume call, and is reset to
            /// default once it is taken back so the machine stops referring to the finished task.
            /// </summary>
            private TaskAwaiter Awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int state = this.State;
                try
                {
                    TaskAwaiter awaiter;
                    // Both awaited tasks end the method the same way, so a resume only takes back
                    // the stored awaiter and checks its result.
                    if (state >= 0)
                    {
                        awaiter = this.Awaiter;
                        this.Awaiter = default(TaskAwaiter);
                        this.State = state = -1;
                    }
                    else
                    {
                        int awaitState;
                        // ReplyAddressReader reads a null serverName as nothing to parse, so a
                        // reply handled after this reset goes straight to FirewallCompleteAsync.
                        this.Owner.serverName = null;
                        // Set before the branch, so the next reads use record length 5 whatever
                        // isSuspended holds.
                        this.Owner.connection.SetRecordLength(5);
                        if (this.Owner.isSuspended)
                        {
                            // An empty localHost makes ReplyAddressReader store the next parsed
                            // address as the local end and set sendState to 3, instead of
                            // overwriting remoteHost.
                            this.Owner.localHost = "";
                            this.Owner.localPort = 0;
                            this.Owner.remoteHost = "";
                            this.Owner.remotePort = 0;
                            // awaitState only records which task is pending; both values resume
                            // along the same path.
                            awaiter = this.Owner.gg().GetAwaiter();
                            awaitState = 0;
                        }
                        else
                        {
                            awaiter = this.Owner.gE().GetAwaiter();
                            awaitState = 1;
                        }
                        // A task that has already finished skips the suspend and falls through to
                        // GetResult, so a synchronous completion never hands control back to the
                        // caller early.
                        if (!awaiter.IsCompleted)
                        {
                            this.State = state = awaitState;
                            this.Awaiter = awaiter;
                            SessionResetter self = this;
                            // State is stored before this call so that the builder's later
                            // MoveNext takes the resume branch.
                            this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, SessionResetter>(ref awaiter, ref self);
                            return;
                        }
                    }
                    // Rethrows any failure of the awaited task into the catch below, which faults
                    // the returned Task.
                    awaiter.GetResult();
                }
                catch (Exception ex)
                {
                    this.State = -2;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult();
            }

            /// <summary>
            /// Left empty; the builder already receives this instance through
            /// AwaitUnsafeOnCompleted.
            /// </summary>
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }

        private sealed partial class ReplyErrorReporter : IAsyncStateMachine
        {
            /// <summary>
            /// Checks the status byte Reply[1]. A value of 90 lets the handshake finish through
            /// FirewallCompleteAsync, and any other value becomes a MailException that carries the
            /// code and a text looked up in bno.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                int state = this.State;
                TaskAwaiter awaiter;
                try
                {
                    // State 0 is the only suspend point, which is the await on
                    // FirewallCompleteAsync.
                    if (state == 0)
                    {
                        awaiter = this.Awaiter;
                        this.Awaiter = default(TaskAwaiter);
                        this.State = state = -1;
                    }
                    else
                    {
                        // 90 is the only status accepted. The check runs before any await, so a
                        // rejected reply never reaches FirewallCompleteAsync.
                        if (this.Reply[1] != 90)
                        {
                            try
                            {
                                // bno is indexed from 90, so reply code 91 reads bno[1] and yields
                                // "91: " followed by that entry.
                                this.ErrorText = string.Concat(this.Reply[1].ToString(), ": ", ProxyConnection.bno[this.Reply[1] - 90]);
                            }
                            catch (Exception lookupError)
                            {
                                // A code below 90 gives a negative index, and a code past the end
                                // of the table overruns it. Either failure lands here, and the
                                // message falls back to "<not known>" so an unexpected code still
                                // produces a readable error.
                                this.CaughtError = lookupError;
                                this.ErrorText = string.Concat(this.Reply[1].ToString(), ": <not known>");
                            }
                            // Thrown inside the outer try, so the catch below passes it to
                            // SetException and the caller's await sees it.
                            throw new MailException(118, string.Concat("Firewall error. ", this.ErrorText, "."));
                        }
                        awaiter = this.Owner.FirewallCompleteAsync().GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            this.State = state = 0;
                            this.Awaiter = awaiter;
                            ReplyErrorReporter self = this;
                            this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, ReplyErrorReporter>(ref awaiter, ref self);
                            return;
                        }
                    }
                    awaiter.GetResult();
                }
                catch (Exception ex)
                {
                    this.State = -2;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult();
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Builds a connect request for Owner.remoteHost and Owner.remotePort and passes it to OF.
        /// Bytes 0 to 2 are 5, 1 and 0, then come the bytes dx returns for remoteHost, then the
        /// port in two bytes with the high byte first.
        /// </summary>
        private sealed class DomainConnectSender : IAsyncStateMachine
        {
            public int State;

            public AsyncTaskMethodBuilder Builder;

            public ProxyConnection Owner;
            /// <summary>
            /// HostBytes and Request are fields so they survive a suspend; both are set to null on
            /// the success and the failure exit.
            /// </summary>
            private byte[] HostBytes;

            private int HostLength;

            private byte[] Request;

            private TaskAwaiter Awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int state = this.State;
                try
                {
                    TaskAwaiter awaiter;
                    if (state == 0)
                    {
                        awaiter = this.Awaiter;
                        this.Awaiter = default(TaskAwaiter);
                        this.State = state = -1;
                    }
                    else
                    {
                        // Whatever dx returns is copied whole as the host section; no length byte
                        // is added here.
                        this.HostBytes = this.Owner.dx(this.Owner.remoteHost);
                        this.HostLength = this.HostBytes.Length;
                        // Three header bytes and two port bytes surround the host section, so a
                        // 10-byte host section gives a 15-byte request with the port at offsets 13
                        // and 14.
                        this.Request = new byte[this.HostLength + 5];
                        this.Request[0] = 5;
                        this.Request[1] = 1;
                        this.Request[2] = 0;
                        Array.Copy(this.HostBytes, 0, this.Request, 3, this.HostLength);
                        // Port 1080 (0x0438) is written as 4 and then 56; only the low 16 bits of
                        // remotePort reach the request.
                        this.Request[3 + this.HostLength] = (byte)(this.Owner.remotePort >> 8);
                        this.Request[4 + this.HostLength] = (byte)(this.Owner.remotePort & 255);
                        // OF receives the whole array; this machine reads no reply.
                        awaiter = this.Owner.OF(this.Request).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            this.State = state = 0;
                            this.Awaiter = awaiter;
                            DomainConnectSender self = this;
                            this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, DomainConnectSender>(ref awaiter, ref self);
                            return;
                        }
                    }
                    awaiter.GetResult();
                }
                catch (Exception ex)
                {
                    this.State = -2;
                    // Both exits drop the arrays, so a finished machine holds no request bytes.
                    this.HostBytes = null;
                    this.Request = null;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.HostBytes = null;
                this.Request = null;
                this.Builder.SetResult();
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Builds a user and password message from proxy.GetUser() and proxy.GetPassword() and
        /// passes it to OF; a refused user is reported later by AuthNegotiator at stage 2.
        /// </summary>
        private sealed class AuthRequestSender : IAsyncStateMachine
        {
            public int State;

            public AsyncTaskMethodBuilder Builder;

            public ProxyConnection Owner;

            private byte[] UserBytes;

            private byte[] PasswordBytes;

            private byte[] Request;

            private TaskAwaiter Awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int state = this.State;
                try
                {
                    TaskAwaiter awaiter;
                    if (state == 0)
                    {
                        awaiter = this.Awaiter;
                        this.Awaiter = default(TaskAwaiter);
                        this.State = state = -1;
                    }
                    else
                    {
                        this.UserBytes = ByteSlicer.GetDefaultBytes(this.Owner.proxy.GetUser());
                        this.PasswordBytes = ByteSlicer.GetDefaultBytes(this.Owner.proxy.GetPassword());
                        // The layout is byte 1, user length, user bytes, password length, password
                        // bytes. User "ab" and password "xyz" give 3+2+3 = 8 bytes: [1, 2, 'a',
                        // 'b', 3, 'x', 'y', 'z'].
                        this.Request = new byte[3 + this.UserBytes.Length + this.PasswordBytes.Length];
                        this.Request[0] = 1;
                        this.Request[1] = (byte)this.UserBytes.Length;
                        Array.Copy(this.UserBytes, 0, this.Request, 2, this.UserBytes.Length);
                        // The password length follows the user bytes, so its offset moves with the
                        // user length: 2 + 2 = 4 for user "ab".
                        this.Request[2 + this.UserBytes.Length] = (byte)this.PasswordBytes.Length;
                        Array.Copy(this.PasswordBytes, 0, this.Request, 3 + this.UserBytes.Length, this.PasswordBytes.Length);
                        awaiter = this.Owner.OF(this.Request).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            this.State = state = 0;
                            this.Awaiter = awaiter;
                            AuthRequestSender self = this;
                            this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, AuthRequestSender>(ref awaiter, ref self);
                            return;
                        }
                    }
                    awaiter.GetResult();
                }
                catch (Exception ex)
                {
                    this.State = -2;
                    // The credential arrays are cleared on failure as well as success, so the
                    // password bytes are not held after the send.
                    this.UserBytes = null;
                    this.PasswordBytes = null;
                    this.Request = null;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.UserBytes = null;
                this.PasswordBytes = null;
                this.Request = null;
                this.Builder.SetResult();
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Sends the four-byte opening message [5, 2, 0, 2]: byte 0 is the version and byte 1
        /// counts the two method codes that follow, 0 and 2. These are the two choices
        /// AuthNegotiator stage 1 goes on with.
        /// </summary>
        private sealed class GreetingSender : IAsyncStateMachine
        {
            public int State;

            public AsyncTaskMethodBuilder Builder;

            public ProxyConnection Owner;
            private byte[] Greeting;

            private TaskAwaiter Awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int state = this.State;
                try
                {
                    TaskAwaiter awaiter;
                    if (state == 0)
                    {
                        awaiter = this.Awaiter;
                        this.Awaiter = default(TaskAwaiter);
                        this.State = state = -1;
                    }
                    else
                    {
                        // The size is fixed at four because exactly two method codes are offered.
                        this.Greeting = new byte[4];
                        this.Greeting[0] = 5;
                        this.Greeting[1] = 2;
                        this.Greeting[2] = 0;
                        this.Greeting[3] = 2;
                        awaiter = this.Owner.OF(this.Greeting).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            this.State = state = 0;
                            this.Awaiter = awaiter;
                            GreetingSender self = this;
                            this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, GreetingSender>(ref awaiter, ref self);
                            return;
                        }
                    }
                    awaiter.GetResult();
                }
                catch (Exception ex)
                {
                    this.State = -2;
                    this.Greeting = null;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.Greeting = null;
                this.Builder.SetResult();
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Builds a version-4 connect request that carries the host name in place of a real
        /// address, and passes it to OF.
        /// </summary>
        private sealed class Socks4ConnectSender : IAsyncStateMachine
        {
            public int State;

            public AsyncTaskMethodBuilder Builder;

            public ProxyConnection Owner;
            private byte[] UserBytes;

            private byte[] HostBytes;

            private int HostLength;

            private byte[] Request;

            private TaskAwaiter Awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int state = this.State;
                try
                {
                    TaskAwaiter awaiter;
                    if (state == 0)
                    {
                        awaiter = this.Awaiter;
                        this.Awaiter = default(TaskAwaiter);
                        this.State = state = -1;
                    }
                    else
                    {
                        this.UserBytes = ByteSlicer.GetDefaultBytes(this.Owner.proxy.GetUser());
                        this.HostBytes = ByteSlicer.GetDefaultBytes(this.Owner.remoteHost);
                        this.HostLength = this.HostBytes.Length;
                        // The request holds eight fixed bytes, the user bytes, a zero terminator,
                        // the host bytes and a final zero. User "ab" and host "h.io" give
                        // 8+2+1+4+1 = 16 bytes, with the user at 8–9, a zero at 10, the host at
                        // 11–14 and a zero at 15.
                        this.Request = new byte[8 + this.UserBytes.Length + 1 + this.HostLength + 1];
                        this.Request[0] = 4;
                        this.Request[1] = 1;
                        // The port goes high byte first at offsets 2 and 3, ahead of the address,
                        // whereas the version-5 requests put it at the end.
                        this.Request[2] = (byte)(this.Owner.remotePort >> 8);
                        this.Request[3] = (byte)(this.Owner.remotePort & 255);
                        // Offsets 4–7 hold the address 0.0.0.1. With a host name appended after
                        // the user field, this is the version-4 form that asks the proxy to
                        // resolve the name itself.
                        this.Request[4] = this.Request[5] = this.Request[6] = 0;
                        this.Request[7] = 1;
                        Array.Copy(this.UserBytes, 0, this.Request, 8, this.UserBytes.Length);
                        // A new byte array is already zero-filled; the two terminator writes make
                        // the separators explicit.
                        this.Request[8 + this.UserBytes.Length] = 0;
                        Array.Copy(this.HostBytes, 0, this.Request, 9 + this.UserBytes.Length, this.HostLength);
                        this.Request[this.Request.Length - 1] = 0;
                        awaiter = this.Owner.OF(this.Request).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            this.State = state = 0;
                            this.Awaiter = awaiter;
                            Socks4ConnectSender self = this;
                            this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, Socks4ConnectSender>(ref awaiter, ref self);
                            return;
                        }
                    }
                    awaiter.GetResult();
                }
                catch (Exception ex)
                {
                    this.State = -2;
                    this.UserBytes = null;
                    this.HostBytes = null;
                    this.Request = null;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.UserBytes = null;
                this.HostBytes = null;
                this.Request = null;
                this.Builder.SetResult();
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Builds a version-5 request with command byte 2 and passes it to OF. The host section is
        /// what dx returns for an empty string, and both port bytes are 0.
        /// </summary>
        private sealed class BindSender : IAsyncStateMachine
        {
            public int State;

            public AsyncTaskMethodBuilder Builder;

            public ProxyConnection Owner;

            private byte[] HostBytes;

            private int HostLength;
            private byte[] Request;

            private TaskAwaiter Awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int state = this.State;
                try
                {
                    TaskAwaiter awaiter;
                    if (state == 0)
                    {
                        awaiter = this.Awaiter;
                        this.Awaiter = default(TaskAwaiter);
                        this.State = state = -1;
                    }
                    else
                    {
                        // dx is given an empty string, so the address section holds only what dx
                        // yields for no host.
                        this.HostBytes = this.Owner.dx("");
                        this.HostLength = this.HostBytes.Length;
                        this.Request = new byte[this.HostLength + 5];
                        this.Request[0] = 5;
                        this.Request[1] = 2;
                        this.Request[2] = 0;
                        Array.Copy(this.HostBytes, 0, this.Request, 3, this.HostLength);
                        // The two trailing bytes give port 0.
                        this.Request[3 + this.HostLength] = 0;
                        this.Request[4 + this.HostLength] = 0;
                        awaiter = this.Owner.OF(this.Request).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            this.State = state = 0;
                            this.Awaiter = awaiter;
                            BindSender self = this;
                            this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, BindSender>(ref awaiter, ref self);
                            return;
                        }
                    }
                    awaiter.GetResult();
                }
                catch (Exception ex)
                {
                    this.State = -2;
                    this.HostBytes = null;
                    this.Request = null;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.HostBytes = null;
                this.Request = null;
                this.Builder.SetResult();
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Advances the version-5 negotiation by one reply, choosing the step from Owner.sendState.
        /// Stage 1 reads the method the server picked, stage 2 the result of the user check, stage
        /// 3 the connect reply, and stage 4 hands the reply to dv. Stages 1 and 2 write the next
        /// stage into sendState before starting their task, so the following reply lands in the
        /// right case.
        /// </summary>
        private sealed class AuthNegotiator : IAsyncStateMachine
        {
            public int State;

            public AsyncTaskMethodBuilder Builder;

            /// <summary>
            /// The reply read from the proxy. Index 1 is inspected in stages 1 to 3, and stage 3
            /// also reads indices 3 and 4.
            /// </summary>
            public byte[] ReplyBytes;

            public bool ResultFlag;

            public ProxyConnection Owner;
            /// <summary>
            /// A copy of sendState taken at entry, so the switch works on the stage the reply
            /// arrived under even though the cases overwrite sendState.
            /// </summary>
            private int Stage;

            /// <summary>
            /// ErrorText is the code-and-text part of a stage 3 error message.
            /// </summary>
            private string ErrorText;
            /// <summary>
            /// Keeps the lookup failure that made ErrorText fall back to "Unassigned".
            /// </summary>
            private Exception CaughtError;

            private TaskAwaiter Awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int state = this.State;
                try
                {
                    TaskAwaiter awaiter;
                    // Every suspend point resumes the same way: the awaited task's outcome is
                    // checked and the machine completes.
                    if (state >= 0)
                    {
                        awaiter = this.Awaiter;
                        this.Awaiter = default(TaskAwaiter);
                        this.State = state = -1;
                        awaiter.GetResult();
                    }
                    else
                    {
                        // pending stays null for a stage 3 success and for any stage outside 1 to
                        // 4, and in those cases the machine completes with nothing awaited.
                        Task pending = null;
                        int awaitState = 0;
                        this.Stage = this.Owner.sendState;
                        switch (this.Stage)
                        {
                            case 1:
                                // Method 2 is the credentials method offered by GreetingSender,
                                // and the next reply is read as stage 2.
                                if (this.ReplyBytes[1] == 2)
                                {
                                    this.Owner.sendState = 2;
                                    pending = this.Owner.gp();
                                    awaitState = 0;
                                }
                                else if (this.ReplyBytes[1] == 0)
                                {
                                    // Method 0 needs no credentials, so the flow skips stage 2 and
                                    // moves to stage 3.
                                    this.Owner.sendState = 3;
                                    pending = this.Owner.gI();
                                    awaitState = 1;
                                }
                                else
                                {
                                    // For 255 the stage is set back to 0 before throwing. Any
                                    // other unexpected value also throws, but leaves sendState at
                                    // 1.
                                    if (this.ReplyBytes[1] == 255)
                                    {
                                        this.Owner.sendState = 0;
                                    }
                                    throw new MailException(118, "Firewall error. Authentication method not accepted by server.");
                                }
                                break;
                            case 2:
                                // Any nonzero status rejects the credentials. The message names
                                // proxy.GetUser() but never the password.
                                if (this.ReplyBytes[1] != 0)
                                {
                                    throw new MailException(118, string.Concat("Firewall error. User ", this.Owner.proxy.GetUser(), " not accepted."));
                                }
                                this.Owner.sendState = 3;
                                pending = this.Owner.gI();
                                awaitState = 2;
                                break;
                            case 3:
                                if (this.ReplyBytes[1] == 0)
                                {
                                    // Status 0 passes bytes 3 and 4 to m and leaves sendState
                                    // unchanged.
                                    this.Owner.m(this.ReplyBytes[3], this.ReplyBytes[4]);
                                }
                                else
                                {
                                    try
                                    {
                                        // bnn is indexed directly by the status byte, and a code
                                        // past the end of the table makes the lookup throw, which
                                        // falls back to "Unassigned".
                                        this.ErrorText = string.Concat(this.ReplyBytes[1].ToString(), ": ", ProxyConnection.bnn[this.ReplyBytes[1]]);
                                    }
                                    catch (Exception lookupError)
                                    {
                                        this.CaughtError = lookupError;
                                        this.ErrorText = string.Concat(this.ReplyBytes[1].ToString(), ": Unassigned");
                                    }
                                    throw new MailException(118, string.Concat("Firewall error.", this.ErrorText, "."));
                                }
                                break;
                            case 4:
                                // Stage 4 keeps sendState as it is and leaves the whole reply to
                                // dv.
                                pending = this.Owner.dv(this.ReplyBytes);
                                awaitState = 3;
                                break;
                        }
                        if (pending != null)
                        {
                            awaiter = pending.GetAwaiter();
                            if (!awaiter.IsCompleted)
                            {
                                this.State = state = awaitState;
                                this.Awaiter = awaiter;
                                AuthNegotiator self = this;
                                this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, AuthNegotiator>(ref awaiter, ref self);
                                return;
                            }
                            // A task that finished at once is checked here, and the machine
                            // completes without suspending.
                            awaiter.GetResult();
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.State = -2;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult();
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Runs the firewall step of a connection. When DisconnectError is set, it only reports the
        /// disconnect through h, V and dF. Otherwise it updates the input timestamp and starts
        /// recording, then either awaits FirewallCompleteAsync when no enabled proxy is configured
        /// or prepares the connection for the proxy's firewall type and awaits that type's first
        /// send. A MailException from that step goes to V and is followed by an await on
        /// RunSessionAsync(false, false), and it is never rethrown.
        /// </summary>
        private sealed class ConnectionLoop : IAsyncStateMachine
        {
            public int State;

            public AsyncTaskMethodBuilder Builder;

            /// <summary>
            /// Non-null at start selects the disconnect-report path and skips the handshake
            /// entirely.
            /// </summary>
            public MailException DisconnectError;

            public ProxyConnection Owner;
            /// <summary>
            /// Holds the caught MailException from the catch until the cleanup block, and is
            /// cleared at the end of the main path.
            /// </summary>
            private object CaughtObject;

            /// <summary>
            /// Set to 1 once the firewall step has thrown a MailException, and reset to 0 on each
            /// fresh start.
            /// </summary>
            private int HadError;

            /// <summary>
            /// The firewall type, read once from proxy.GetFirewallType() and switched on.
            /// </summary>
            private int Phase;

            /// <summary>
            /// PendingError is the error handed to V during cleanup, and it is nulled once cleanup
            /// ends.
            /// </summary>
            private MailException PendingError;

            /// <summary>
            /// Keeps a MailException raised during cleanup; it is not rethrown.
            /// </summary>
            private MailException CaughtError;

            private TaskAwaiter Awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int state = this.State;
                try
                {
                    TaskAwaiter awaiter;
                    ConnectionLoop self;
                    // State 0 is used only by the dF await, so a resume with 0 belongs to the
                    // disconnect path. A fresh start takes that path only when DisconnectError is
                    // set.
                    if (state == 0 || (state < 0 && this.DisconnectError != null))
                    {
                        if (state == 0)
                        {
                            awaiter = this.Awaiter;
                            this.Awaiter = default(TaskAwaiter);
                            this.State = state = -1;
                        }
                        else
                        {
                            // The disconnect is reported through h and V before dF is awaited, and
                            // dF's outcome ends the machine; no handshake or cleanup runs on this
                            // path.
                            this.Owner.h("Remote host disconnected.", this.DisconnectError);
                            this.Owner.V(this.DisconnectError);
                            awaiter = this.Owner.dF(this.DisconnectError).GetAwaiter();
                            if (!awaiter.IsCompleted)
                            {
                                this.State = state = 0;
                                this.Awaiter = awaiter;
                                self = this;
                                this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, ConnectionLoop>(ref awaiter, ref self);
                                return;
                            }
                        }
                        awaiter.GetResult();
                    }
                    else
                    {
                        // State 8 is the await inside the cleanup block, and resuming there must
                        // skip the firewall step and its catch.
                        bool resumeCleanup = state == 8;
                        // These calls run only on a fresh start, never on resumes from states 1 to
                        // 8.
                        if (state < 0)
                        {
                            this.Owner.UpdateInputTimestamp();
                            this.Owner.StartRecording();
                            this.HadError = 0;
                        }
                        if (!resumeCleanup)
                        {
                            try
                            {
                                // States 1 to 7 are the firewall-step awaits. Taking their result
                                // inside this try means a MailException from the awaited task is
                                // caught exactly like one thrown before the await.
                                if (state >= 1)
                                {
                                    awaiter = this.Awaiter;
                                    this.Awaiter = default(TaskAwaiter);
                                    this.State = state = -1;
                                    awaiter.GetResult();
                                }
                                else
                                {
                                    Task pending = null;
                                    // 1 stands for the FirewallCompleteAsync await. Each firewall
                                    // type below overwrites it with its own state from 2 to 7, and
                                    // all of them resume the same way.
                                    int awaitState = 1;
                                    // With no proxy, firewall type 0 or a disabled proxy, nothing
                                    // is negotiated and the connection goes straight to
                                    // FirewallCompleteAsync.
                                    if (this.Owner.proxy == null || this.Owner.proxy.GetFirewallType() == 0 || !this.Owner.proxy.GetEnabled())
                                    {
                                        pending = this.Owner.FirewallCompleteAsync();
                                    }
                                    else
                                    {
                                        // The single-line flag and end-of-line bytes are saved
                                        // into isRenegotiating and inputBuffer before the switch
                                        // below changes them.
                                        this.Owner.isRenegotiating = this.Owner.connection.IsSingleLine();
                                        this.Owner.inputBuffer = this.Owner.connection.GetEol();
                                        this.Owner.connection.SetSingleLine(false);
                                        // A type not listed below leaves pending null, so the
                                        // machine finishes with single-line mode already off and
                                        // nothing awaited.
                                        this.Phase = this.Owner.proxy.GetFirewallType();
                                        switch (this.Phase)
                                        {
                                            case 1:
                                                // Type 1 reads with BlankLineBytes as its end of
                                                // line and starts from an emptied recvQueue and
                                                // tempBuffer.
                                                this.Owner.connection.SetEol(Defaults.BlankLineBytes);
                                                this.Owner.recvQueue.Reset();
                                                this.Owner.tempBuffer = null;
                                                pending = this.Owner.SendProxyConnectAsync();
                                                awaitState = 2;
                                                break;
                                            case 8:
                                                // Types 8, 4 and 5 return to single-line mode and
                                                // empty recvQueue and tempBuffer before their first
                                                // send; type 8 also calls n on handshakeState first.
                                                this.Owner.connection.SetSingleLine(true);
                                                this.Owner.recvQueue.Reset();
                                                this.Owner.tempBuffer = null;
                                                this.Owner.handshakeState.n();
                                                pending = this.Owner.EN();
                                                awaitState = 3;
                                                break;
                                            case 4:
                                            case 5:
                                                this.Owner.connection.SetSingleLine(true);
                                                this.Owner.recvQueue.Reset();
                                                this.Owner.tempBuffer = null;
                                                pending = this.Owner.Es();
                                                awaitState = 4;
                                                break;
                                            case 2:
                                                // Types 2 and 10 share the bbw end of line and
                                                // record length 8, and differ only in the task they
                                                // start.
                                                this.Owner.connection.SetEol(Defaults.bbw);
                                                this.Owner.connection.SetRecordLength(8);
                                                pending = this.Owner.EL();
                                                awaitState = 5;
                                                break;
                                            case 10:
                                                this.Owner.connection.SetEol(Defaults.bbw);
                                                this.Owner.connection.SetRecordLength(8);
                                                pending = this.Owner.EW();
                                                awaitState = 6;
                                                break;
                                            case 3:
                                                // Type 3 sets sendState to 1, the stage under which
                                                // AuthNegotiator reads the next reply, and uses
                                                // record length 2.
                                                this.Owner.sendState = 1;
                                                this.Owner.connection.SetEol(Defaults.bbw);
                                                this.Owner.connection.SetRecordLength(2);
                                                pending = this.Owner.EZ();
                                                awaitState = 7;
                                                break;
                                        }
                                    }
                                    if (pending != null)
                                    {
                                        awaiter = pending.GetAwaiter();
                                        if (!awaiter.IsCompleted)
                                        {
                                            this.State = state = awaitState;
                                            this.Awaiter = awaiter;
                                            self = this;
                                            this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, ConnectionLoop>(ref awaiter, ref self);
                                            return;
                                        }
                                        // A task that finished at once is checked here, inside the
                                        // try, so its MailException is still caught.
                                        awaiter.GetResult();
                                    }
                                }
                            }
                            catch (MailException error)
                            {
                                // Only MailException is caught. Any other exception skips the
                                // cleanup and faults the returned Task through the outer catch.
                                this.CaughtObject = error;
                                this.HadError = 1;
                            }
                        }
                        if (resumeCleanup || this.HadError == 1)
                        {
                            if (!resumeCleanup)
                            {
                                // V receives the error, and connectionState is reset to 0 only
                                // when recvState is 1.
                                this.PendingError = (MailException)this.CaughtObject;
                                this.Owner.V(this.PendingError);
                                if (this.Owner.recvState == 1)
                                {
                                    this.Owner.connectionState = 0;
                                }
                            }
                            try
                            {
                                if (resumeCleanup)
                                {
                                    awaiter = this.Awaiter;
                                    this.Awaiter = default(TaskAwaiter);
                                    this.State = state = -1;
                                }
                                else
                                {
                                    // The cleanup await. A MailException it raises is stored in
                                    // CaughtError and not rethrown, so the returned Task completes
                                    // normally even after a failed firewall step.
                                    awaiter = this.Owner.connection.RunSessionAsync(false, false).GetAwaiter();
                                    if (!awaiter.IsCompleted)
                                    {
                                        this.State = state = 8;
                                        this.Awaiter = awaiter;
                                        self = this;
                                        this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, ConnectionLoop>(ref awaiter, ref self);
                                        return;
                                    }
                                }
                                awaiter.GetResult();
                            }
                            catch (MailException closeError)
                            {
                                this.CaughtError = closeError;
                            }
                            // The firewall error is not rethrown; apart from the V call above, the
                            // returned Task shows no sign of it.
                            this.PendingError = null;
                        }
                        this.CaughtObject = null;
                    }
                }
                catch (Exception ex)
                {
                    this.State = -2;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult();
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Reads an address and a port from AddressBytes into Owner.serverName and Port, in one of
        /// three forms chosen by the text already in serverName. It then stores them as the local
        /// end when localHost is empty, or otherwise as the remote end followed by an await on
        /// FirewallCompleteAsync.
        /// </summary>
        private sealed class ReplyAddressReader : IAsyncStateMachine
        {
            public int State;

            public AsyncTaskMethodBuilder Builder;

            /// <summary>
            /// Raw reply bytes. The chosen form decides which indices are read, up to index 16 for
            /// the colon-separated form.
            /// </summary>
            public byte[] AddressBytes;

            public ProxyConnection Owner;

            /// <summary>
            /// Built from the two bytes at Index and Index + 1.
            /// </summary>
            private int Port;

            /// <summary>
            /// Ends at the offset of the two port bytes in every form.
            /// </summary>
            private int Index;
            private Exception CaughtError;

            private TaskAwaiter Awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int state = this.State;
                try
                {
                    TaskAwaiter awaiter;
                    ReplyAddressReader self;
                    // A null serverName means there is nothing to parse, so the reply only
                    // triggers FirewallCompleteAsync, and state 0 marks that await.
                    if (state == 0 || (state < 0 && this.Owner.serverName == null))
                    {
                        if (state == 0)
                        {
                            awaiter = this.Awaiter;
                            this.Awaiter = default(TaskAwaiter);
                            this.State = state = -1;
                        }
                        else
                        {
                            awaiter = this.Owner.FirewallCompleteAsync().GetAwaiter();
                            if (!awaiter.IsCompleted)
                            {
                                this.State = state = 0;
                                this.Awaiter = awaiter;
                                self = this;
                                this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, ReplyAddressReader>(ref awaiter, ref self);
                                return;
                            }
                        }
                        awaiter.GetResult();
                    }
                    else
                    {
                        if (state == 1)
                        {
                            awaiter = this.Awaiter;
                            this.Awaiter = default(TaskAwaiter);
                            this.State = state = -1;
                            awaiter.GetResult();
                        }
                        else
                        {
                            try
                            {
                                if (this.Owner.serverName.EndsWith(".", StringComparison.Ordinal))
                                {
                                    this.Index = 3;
                                    this.Owner.serverName = string.Concat(new string[]
                                    {
                                        this.Owner.serverName,
                                        (this.AddressBytes[0] & 255).ToString(),
                                        ".",
                                        (this.AddressBytes[1] & 255).ToString(),
                                        ".",
                                        (this.AddressBytes[2] & 255).ToString()
                                    });
                                }
                                else if (this.Owner.serverName.Length == 0)
                                {
                                    // With an empty serverName, every byte except the last two is
                                    // read as text, and those two bytes are the port. The bytes
                                    // 'h', 'o', 's', 't', 0, 80 give "host" and port 80.
                                    this.Index = this.AddressBytes.Length - 2;
                                    this.Owner.serverName = ByteSlicer.GetDefaultString(this.AddressBytes, 0, this.Index);
                                }
                                else
                                {
                                    // Otherwise the StringUtil.ToHexByte text of bytes 0–14 is
                                    // appended with ':' between entries and none after the
                                    // fifteenth. Index ends at 15, so the port comes from bytes 15
                                    // and 16 and the array must hold at least 17 bytes.
                                    for (this.Index = 0; this.Index < 15; this.Index++)
                                    {
                                        this.Owner.serverName = string.Concat(this.Owner.serverName, StringUtil.ToHexByte(this.AddressBytes[this.Index]));
                                        if (this.Index < 14)
                                        {
                                            this.Owner.serverName = string.Concat(this.Owner.serverName, ":");
                                        }
                                    }
                                }
                                // The & 255 keeps each byte in 0–255 before the high byte is
                                // shifted left by 8.
                                this.Port = (this.AddressBytes[this.Index] & 255) << 8 | (this.AddressBytes[this.Index + 1] & 255);
                            }
                            catch (Exception parseError)
                            {
                                // An array too short for the chosen form throws here. The
                                // MailException that replaces the error takes its text from
                                // Owner.tempBuffer, not from AddressBytes.
                                this.CaughtError = parseError;
                                throw new MailException(118, string.Concat("Firewall error. ", ByteSlicer.GetDefaultString(this.Owner.tempBuffer), "."));
                            }
                            // An empty localHost, as SessionResetter leaves it when suspended,
                            // stores this address as the local end and sets sendState to 3 without
                            // awaiting anything.
                            if (this.Owner.localHost.Length == 0)
                            {
                                this.Owner.localHost = this.Owner.serverName;
                                this.Owner.localPort = this.Port;
                                this.Owner.sendState = 3;
                            }
                            else
                            {
                                // Otherwise the address replaces the remote end, and
                                // FirewallCompleteAsync is awaited as state 1.
                                this.Owner.remoteHost = this.Owner.serverName;
                                this.Owner.remotePort = this.Port;
                                awaiter = this.Owner.FirewallCompleteAsync().GetAwaiter();
                                if (!awaiter.IsCompleted)
                                {
                                    this.State = state = 1;
                                    this.Awaiter = awaiter;
                                    self = this;
                                    this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, ReplyAddressReader>(ref awaiter, ref self);
                                    return;
                                }
                                awaiter.GetResult();
                            }
                        }
                        // Runs on both branches, including after a resume from state 1, so the
                        // next call finds a null serverName unless something sets it again.
                        this.Owner.serverName = null;
                    }
                }
                catch (Exception ex)
                {
                    this.State = -2;
                    this.Builder.SetException(ex);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult();
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }
    }
}
