using System;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace BlobStorage {
    /// <summary>
    /// Received bytes live in the circular ReceiveBuffer. BufferStart..WritePosition is unconsumed
    /// data and ReadPosition is the scan cursor inside it. The buffer is empty when BufferStart
    /// equals WritePosition, so one slot always stays unused to tell full from empty.
    /// </summary>
    internal abstract class BufferedSocket : ProviderBase, IDataSink {
        /// <summary>
        /// These are the values of State2.
        /// </summary>
        private const int StateClosed = 0;
        private const int StateConnected = 1;
        private const int StateForcedClose = 2;

        private int connectMode; // Zero if the connect call waits for the connection to complete
        private bool closing;
        protected ISslCertificateSettings Handler = null; // Object's container
        protected Socket ActiveSocket = null; // Network socket used for sending/receiving data
        protected Socket Connection = null; // Listening socket
        protected bool WouldBlock = false; // Argument to blocking operation
        protected bool BlockingEnabled = true; // Blocking (true) or non-blocking interface?
        protected int PendingSize = 0; // used to store the command code
        protected bool AutoFlush = true; // Auto-read enabled?
        protected byte[] ReceiveBuffer=null; // incoming data buffer
        protected byte[] UserBuffer=null; // internal buffer for Read/Match/ReadLine/ReadToBuffer/ReadBytes/ReadToFile
        protected int BufferStart = 0; // Inclusive beginning index of input data
        protected int ReadPosition = 0; // Exclusive end index of extracted data
        protected int WritePosition = 0; // Exclusive end index of input data
        protected int State2 = 0; // 0 = closed, 1 = connected, 2 = closed by peer
        protected bool HasData2 = false; // Data has ever been received
        protected bool Disposed2 = false; // True if the OnReadyToSend event is pending
        protected Thread WorkerThread = null; // invokeEvent thread
        protected MailProtocolException LastError = null; // exception to be passed to invokeEvent thread
        protected bool Paused = false; // whether remote host has closed connection
        protected bool Pending = false; // whether a disconnect is pending
        protected bool Flushing = false;
        protected bool Enabled = true; // Indicates whether data is currently available but Readable has already triggered
        private bool receiving;
        private bool dirty;
        private bool verbose = false; // Use line mode?
        private int bufferSize = 2048; // Default read buffer size
        private int maxRead = 0; // Amount of data to return to caller. Zero to mean newly received data
        private int lastNewline = -1; // First char in CRLF
        protected long bytesInWindow = 0; // count of bytes transferred
        protected long totalBytes = 0; // count of total bytes transferred
        private long bandwidthLimit; // Bandwidth limit in bytes per second
        private long intervalStart; // time of last interval start in milliseconds
        protected long LastTick = 0;
        private bool processing = false;
        private byte[] delimiter=ProviderBase.EmptyBytes; // Custom end of message (EOM) delimiter
        private bool autoClose = false;
        private bool keepOpen; // whether to cause arriving data to read-to-file
        protected bool NeedsCopy; // whether to read-to-file from saved socket buffer data
        protected bool Draining=false; // true to write to input buffer after read-to-file completes
        protected ISecureChannel Sink=null; // used for file transfers
        protected byte[] SinkBuffer=null; // contains rest of packet data as read from socket (excess)
        private Hashtable lastStatistics=null; // last read-to-buffer statistics

        public BufferedSocket(ISslCertificateSettings handler, Socket connection, Object tag) : base(tag) {
            Handler = handler;
            Connection = connection;
            // One byte over 65536, because the unused slot means the buffer holds at most Length-1
            // bytes.
            ReceiveBuffer = new byte[65537];
        } // Constructor

        override public void DisposeCore(bool disposing) {
            Handler = null;
            Connection = null;
            base.DisposeCore(disposing);
        }//DisposeCore()

        // Reassigns socket used for sending/receiving data
        public void AttachSocket(Object socket) {
            SetConnected(false, false);
            ActiveSocket = null;
            Connection = (Socket)socket;
        }

        public Object GetSocket() {
            return ActiveSocket;
        }

        public void SetAutoFlush(bool enabled) {
            lock (SyncRoot) {
                AutoFlush = enabled;
                if (enabled)
                    ProcessIncoming();
            }
        }

        public bool IsReceiving() {
            return receiving;
        }
        
        public void SetReceiving(bool value) {
            receiving = value;
        }

        public bool IsDirty() {
            return dirty;
        }

        public void SetDirty(bool value) {
            dirty = value;
        }

        public bool IsVerbose() {
            return this.verbose;
        }

        public void SetVerbose(bool value) {
            lock (SyncRoot) {
                this.verbose = value;
                if (AutoFlush)
                    ProcessIncoming(); // reinvoke eventually
            }
        }

        public byte[] GetDelimiter() {
            lock (SyncRoot) {
                return delimiter;
            }
        }

        public void SetDelimiter(byte[] value) {
            lock (SyncRoot) {
                delimiter = value;
                if (AutoFlush)
                    ProcessIncoming(); // reinvoke eventually
            }
        }

        public int GetBufferSize() {
            lock (SyncRoot) {
                return bufferSize;
            }
        }

        public void SetBufferSize(int size) {
            lock (SyncRoot) {
                // The buffer only ever grows, and the new array is size+1 for the spare slot. A
                // smaller size just lowers the read limit.
                if (size >= ReceiveBuffer.Length) {
                    byte[] grown = new byte[size+1];
                    // Offsets are rebased to BufferStart so the unread data can be laid out from
                    // index 0. For example, Length 10, BufferStart 8, WritePosition 3 gives count
                    // 5.
                    int count = WrapIndex(WritePosition, -BufferStart);
                    int read = WrapIndex(ReadPosition, -BufferStart);
                    CopyOut(grown, count);
                    ReceiveBuffer = grown;
                    BufferStart = 0;
                    ReadPosition = read;
                    WritePosition = count;
                }
                bufferSize = size;
                if (AutoFlush)
                    ProcessIncoming(); // reinvoke eventually
            }
        }

        public int GetMaxRead() {
            lock (SyncRoot) {
                return maxRead;
            }
        }

        public void SetMaxRead(int value) {
            lock (SyncRoot) {
                maxRead = value;
                if (AutoFlush)
                    ProcessIncoming(); // reinvoke eventually
            }
        }

        public bool IsPaused() {
            return Paused;
        }
        
        public void SetPaused(bool value) {
            // Changing the pause state always drops a pending disconnect.
            Pending = false;
            Paused = value; 
        }

        public bool IsFlushing() {
            return Flushing;
        }

        public void SetFlushing(bool value) {
            Flushing = value;
        }

        public int GetPendingSize() {
            return PendingSize;
        }

        public bool IsClosing() {
            return closing;
        }

        public void SetClosing(bool value) {
            closing = value;
        }

        /// <summary>
        /// GetDeadline and SetDeadline read and write the bandwidth limit in bytes per second used
        /// by WaitForLimit. Zero or less disables the limit.
        /// </summary>
        public long GetDeadline() {
            return bandwidthLimit;
        }
        
        public void SetDeadline(long value) {
            bandwidthLimit = value;
        }

        public bool IsEnabled() {
            return Enabled;
        }

        public void SetEnabled(bool value) {
            Enabled = value; 
        }

        public Hashtable GetPendingError() {
            // The statistics are refreshed from a live sink. Otherwise the value saved when the
            // sink was released is returned.
            if (Sink != null)
                lastStatistics = Sink.GetStatistics();
            return lastStatistics;
        }
        
        // This method causes the instance to scan for new data right away.
        // Used mainly in auto-read situations, calling this method prevents
        // unnecessary waiting and polling upon being switched into auto-read mode
        public void ProcessIncoming() {
            DispatchIncoming(true);
        }

        // Attempts to establish or drop a connection to the specified host,
        // depending on the value of the first parameter.
        public void SetConnected(bool open, bool isActive) {
            if (open) {
                // connectMode 0 makes this call wait for the connection, and OnClosed and
                // HandleError wake only that mode.
                connectMode = isActive ? 0 : 1;
                WouldBlock = false; // Set blocking flag to false
                // Attempt to connect (throws exception if fails)
                try {
                    BeginConnect(); // Throws exceptions on error
                    if (connectMode == 0) { // Connecting
                        // Pumps handler events until the connection state turns connected. A null
                        // socket means the attempt was dropped.
                        while (!IsReadyState()) {
                            if (ActiveSocket == null)
                                throw new MailProtocolException(1120, "Connection dropped by remote host.");
                            Handler.ProcessEvents();
                        }
                    }
                } catch (MailProtocolException e) {
                    // This is captured before ResetSink, so a disconnect is reported only when a
                    // forced close still left unread data.
                    bool inForcedFinalize = State2 == StateForcedClose && HasPendingBytes();
                    ResetSink(); // release connection
                    if (inForcedFinalize)
                        ReportError2(LastError);
                    throw e;
                }
            } else {
                // Closing an unconnected instance raises no disconnected event.
                if (ActiveSocket == null) // the socket was already closed
                    return;
                ResetSink(); // release connection
                ReportError2(LastError);
            } // if-else
        } // SetConnected()

        // Writes the whole buffer to the internal socket implementation.
        public void SendAll(byte[] data) {
            SendRange(data, 0, data.Length);
        } // SendAll()

        // Writes data to the Internet connection. This is the low-level
        // version of write(), allows writing starting at arbitrary location
        // within data array.
        public void SendRange(byte[] data, int offset, int length) {
            lock (SyncRoot) {
                if (ActiveSocket == null) // not connected
                    throw new MailProtocolException(1117, "Action impossible while not connected.");
            }
            Transmit(data, offset, length, 1, BlockingEnabled);
        } // SendRange()

        // Writes data to the Internet connection. This overload provides the ability to write
        // 4-byte values through the 'sizeInFrame' parameter
        public void SendChunk(byte[] data, int offset, int length, int sizeInFrame) {
            // Chunks are always written in blocking mode.
            Transmit(data, offset, length, sizeInFrame, true);
        } // SendChunk()

        // Writes data to the Internet connection. This method contains the
        // actual implementation of the write() methods.
        public void Transmit(byte[] data, int offset, int length, int sizeInFrame, bool blocking) {
            lock (SyncRoot) {
                // A non-blocking write goes through only after WouldBlock was set. The flag is
                // cleared on every call, so each such write needs it set again.
                if (!WouldBlock && !blocking) {
                    NotifyWouldBlock();
                    throw new MailProtocolException(135, "Operation would block.");
                }
                WouldBlock = false;
            }
            // Data is logged before it is sent, whether it goes through the sink or the socket.
            Handler.LogData(0, data, offset, length);
            if (Sink != null)
                Sink.Write(data, offset, length, sizeInFrame);
            else
                WriteRaw(data, offset, length, sizeInFrame, blocking);
        }

        // This method copies the specified number of bytes from the internal buffer,
        // starting at the buffer start, to the external buffer specified. It takes into
        // account the fact that the internal buffer is circular in nature and properly
        // handles cases where the data is wrapped around the end of the buffer.
        protected void CopyOut(byte[] target, int count) {
            // Copy from start to end of buffer (no wrap condition)
            if (WritePosition > BufferStart) { // new data from network
                // Copies from BufferStart, not from ReadPosition, and count must not exceed the
                // buffered data. For example, Length 10, BufferStart 8, count 5 copies indexes 8
                // and 9, then 0 to 2.
                System.Array.Copy(ReceiveBuffer, BufferStart, target, 0, count);

            // Copy from start to end of buffer (wrap condition)
            } else if (BufferStart+count <= ReceiveBuffer.Length) {
                System.Array.Copy(ReceiveBuffer, BufferStart, target, 0, count);

            // Two part copy (wrap condition)
            } else {
                System.Array.Copy(ReceiveBuffer, BufferStart, target, 0, ReceiveBuffer.Length-BufferStart);
                int rest = count - (ReceiveBuffer.Length - BufferStart);
                System.Array.Copy(ReceiveBuffer, 0, target, (ReceiveBuffer.Length - BufferStart), rest);
            } // if
        } // CopyOut()

        // This method extracts incoming data from the buffer, but only when
        // there is 'delim' sequence of bytes present.
        protected byte[] SearchDelimiter(byte[] delim, ref bool found) {
            int match;
            int skip = 0;
            int delimLength = delim.Length;
            byte[] result = null;
            int limit;
            // Take the minimum between the maximum read amount
            // and the buffer size
            limit = GetBufferSize();

            // The limit is the buffer size, capped by maxRead when maxRead is positive.
            if(GetMaxRead() > 0)
                 limit = Math.Min(GetMaxRead(), limit);


            // Search for 'delim' sequence
            while ((match = FindMatch(ReadPosition, skip, delimLength)) != -1) {

                // set current position to the candidate position
                ReadPosition = match;

                // Is the position of delimeter greater than our amount to return
                if (limit > 0 && WrapIndex(ReadPosition, -BufferStart) == limit) {

                    // we have found the specified amount of data in buffer, so return for it
                    if (UserBuffer != null) {
                        // When UserBuffer is set, the data goes into it and the real length is in
                        // Handler.ReturnedCount, not the array length.
                        result = UserBuffer;
                        Handler.ReturnedCount = limit;
                    } else {
                        result = new byte[limit];
                    }
                    CopyOut(result, limit);
                    break;
                }
                // See if the data is there
                int scan = ReadPosition, matched = 0;
                while (matched < delimLength && ReceiveBuffer[scan] == delim[matched]) {
                    scan = WrapIndex(scan, 1);
                    matched++;
                }
                if (matched == delimLength) {

                    // Dont include delim sequence in returned data
                    int length = WrapIndex(scan, -BufferStart) - delimLength;


                    // we have found delim, so return for it
                    if (UserBuffer != null) {
                        result = UserBuffer;
                        Handler.ReturnedCount = length;
                    } else {
                        result = new byte[length];
                    }
                    CopyOut(result, length);
                    ReadPosition = scan;
                    found = true;
                    break;
                }
                skip = 1;
            }
            return result;
        } // SearchDelimiter()

        // Returns the buffer index at 'offset' from 'index' if at least
        // 'minLength' bytes of input data follow it, otherwise -1.
        protected int FindMatch(int index, int offset, int minLength) {
            // Length 10, pos 8, WritePosition 2 counts 4 available bytes. With minLength 0, the
            // wrapped position is always returned.
            int pos = WrapIndex(index, offset);
            return WrapIndex(WritePosition, -pos) >= minLength ? pos : -1;
        } // FindMatch()

        // Adds value 'offset' to 'index', properly handling the modulus in the
        // context of a circular buffer. 'offset' can be positive or negative.
        protected int WrapIndex(int index, int offset) {
            // Only one wrap is corrected, so the magnitude of offset must stay below
            // ReceiveBuffer.Length.
            int result = index + offset;

            // handle wrapped case
            if (result < 0)
                result += ReceiveBuffer.Length;

            // handle wrapped case
            else if (result >= ReceiveBuffer.Length)
                result -= ReceiveBuffer.Length;
            return result;
        } // WrapIndex()

        // Extracts incoming data from the internal buffer as delimited by
        // either CR or LF characters.
        protected byte[] ThrowPendingErrors() {
            // Line mode returns the bytes before the first CR or LF and consumes that one
            // character. lastNewline lets DispatchIncoming drop an LF that follows a CR.
            int pos = ReadPosition, skip = 0;
            byte[] result = null;

            // Search for first newline (LF or CR)
            while ((pos = FindMatch(ReadPosition, skip, 1)) != -1) {

                // Skip to newline
                ReadPosition = pos;
                int ch = ReceiveBuffer[ReadPosition];
                if (ch == 10 || ch == 13) { // if (data[pos]=='\n' || data[pos]='\r')

                    // Skip past newline char
                    ReadPosition = WrapIndex(ReadPosition, 1);

                    // length of packet excluding newline character
                    int length = WrapIndex(ReadPosition, -BufferStart) - 1;

                    // we have found LF, so return for it
                    if (UserBuffer != null) {
                        result = UserBuffer;
                        Handler.ReturnedCount = length;
                    } else {
                        result = new byte[length];
                    }
                    CopyOut(result, length);

                    // Store CRLF info
                    lastNewline = ch; // 10 if LF, 13 if CR

                    break;
                } // if
                skip = 1;
            } // while
            return result;
        } // ThrowPendingErrors()

        // Returns a full block of data from the internal buffer.
        protected byte[] ReadAvailable() {
            // If no end of message delimiter, read whatever binary data is available

            byte[] result;
            int limit;
            // Track with buffer size

            limit = GetBufferSize(); // buffer size

            if (GetMaxRead() > 0)
                 limit = Math.Min(GetMaxRead(), limit);

            // Exactly limit bytes are returned once that many are buffered. Below that, everything
            // buffered is returned only when no delimiter is set. Otherwise the result is null and
            // the call waits for the delimiter or the limit.
            if (WrapIndex(WritePosition, -BufferStart) >= limit) {

                // we have enough data to fill buffer, so return for it
                if (UserBuffer != null) {
                    result = UserBuffer;
                    Handler.ReturnedCount = limit;
                } else {
                    result = new byte[limit];
                }
                CopyOut(result, limit);
                ReadPosition = WrapIndex(BufferStart, limit);
                return result;
            } else { // insufficient data to fill readAhead buffer

                byte[] delim = GetDelimiter();
                if (delim.Length == 0) { // if only readAhead setting relevant
                    int length = WrapIndex(WritePosition, -BufferStart);
                    if (UserBuffer != null) {
                        result = UserBuffer;
                        Handler.ReturnedCount = length;
                    } else {
                        result = new byte[length];
                    }
                    CopyOut(result, length);
                    ReadPosition = WritePosition;
                    return result;
                } // if
            } // if-else
            return null;
        } // ReadAvailable()

        // Returns the amount of contiguous space remaining in the socket buffer.
        protected int GetFreeSpace() {
            int free;
            // Returns the contiguous free space only. With Length 10: BufferStart 0 and
            // WritePosition 4 gives 5; BufferStart 3 and WritePosition 7 gives 3 up to the end;
            // WritePosition 1 and BufferStart 5 gives 3.
            if (WritePosition < BufferStart) {
                free = BufferStart - WritePosition - 1;
            } else {
                free = ReceiveBuffer.Length - WritePosition;
                if (BufferStart == 0)
                    free--;
            }
            return free;
        } // GetFreeSpace()

        // Determines if there are at least one payload ready to be returned from
        // the circular buffer.
        protected bool HasPendingBytes() {
            // Bytes already scanned but not yet consumed count as pending.
            return BufferStart != WritePosition;
        } // HasPendingBytes()

        // Determines whether there is a connection
        protected bool IsReadyState() {
            lock (SyncRoot) {
                return State2 == StateConnected;
            }
        } // IsReadyState

        // Terminates the connection and cleans up our internal objects
        protected void ResetSink() {
            lock (SyncRoot) {
                if (Sink != null) {
                    // The sink is completed only while still connected. Its statistics are kept
                    // before it is dropped so GetPendingError can still return them.
                    if (State2 != StateClosed && State2 != StateForcedClose) // don't complete on forced connection close
                        Sink.Complete();
                    lastStatistics = Sink.GetStatistics();
                    Sink = null;
                    SinkBuffer = null;
                    Draining = NeedsCopy = false;
                }
                // ResetState must be overridden, because the base version throws.
                ResetState();
            }
        } // ResetSink()

        // Indicate that we have connected successfully through the OnConnected event
        protected void OnClosed() {
            // Only a waiting connect has blocked threads to wake.
            if (connectMode == 0) {
                PlatformUtil.PulseAllWaiters(SyncRoot); // wake up any threads blocked in Connect
            }
            ((ITimeoutSettings)Handler).SetReturnedCount(0);
            NotifyError(null); // invoke event synchronously
            // Ready-to-send is raised only if the socket survived the connected event.
            if (ActiveSocket != null)
                NotifyDisconnect(); // Report that the instance is ready to send data
        } // OnClosed()

        // Indicate that the Connect has failed through the OnConnected event
        protected void HandleError(MailProtocolException e) {
            if (connectMode == 0) {
                // Only the first connect error is kept.
                if (Handler.ConnectError == null) {
                    Handler.ConnectError = e;
                }
            }
            NotifyError(e); // invoke event synchronously
            PlatformUtil.PulseAllWaiters(SyncRoot); // wake up any threads blocked in Connect
        } // HandleError()

        // This methods blocks until the bandwidth usage drops to the bandwidth limit.
        protected void WaitForLimit() {

            long rate = GetCurrentRate();

            // No bandwidth limit set
            if (rate < 0) return;

            // No limit gives -1, which returns at once. Otherwise this pumps events until the
            // measured rate falls to the limit.
            while (rate > bandwidthLimit) {
                Handler.ProcessEvents();
                rate = GetCurrentRate();
            } // while
        } // WaitForLimit()

        // Handles all the bookkeeping when data is received asynchronously.
        protected void CommitWrite(int count) {
            try {
                // process TCP data
                if (count > 0) {
                    // With a sink attached, received bytes are forwarded to it and count is
                    // zeroed, so nothing enters ReceiveBuffer. NeedsCopy means the first bytes
                    // landed in ReceiveBuffer at BufferStart rather than in SinkBuffer.
                    totalBytes += count;

                    if (Sink != null) {
                        if (NeedsCopy) {
                            Sink.Receive(ReceiveBuffer, BufferStart, count);
                            NeedsCopy = false;
                        } else {
                            Sink.Receive(SinkBuffer, 0, count);
                        }
                        count = 0;
                    }

                    // After a detach, bytes read into SinkBuffer are moved into ReceiveBuffer, and
                    // the sink state is cleared so later reads go to the buffer.
                    if (Draining) {
                        if (SinkBuffer != null)
                            System.Array.Copy(SinkBuffer, 0, ReceiveBuffer, WritePosition, count);
                        else count = 0;
                        Draining = false;
                        lastStatistics = null;
                        Sink = null;
                        SinkBuffer = null;

                    }

                    if (Sink == null)
                        Handler.LogData(1, ReceiveBuffer, WritePosition, count);
                    WritePosition = WrapIndex(WritePosition, count);
                    HasData2 = true;
                // process end of input signal
                } else { // count=0
                    // Zero bytes means the peer closed. A forced close lets the remaining data
                    // drain before the disconnect is reported.
                    if (State2 != StateClosed) // don't force close if already graceful close
                        State2 = StateForcedClose; // Need to treat forced close as half-close to prevent write
                } // if-else

                ProcessIncoming();
            } catch {} // the instance may have disconnected already
        } // CommitWrite()

        private void DispatchIncoming(bool notify) {
            if (notify && State2 == StateClosed)
                return;
            // This is a reentrancy guard. A nested call, or a call off the event thread, only
            // wakes waiters and leaves the work to the running pass.
            if (processing || Handler.EventThread!=null && Thread.CurrentThread != Handler.EventThread) {
                PlatformUtil.PulseAllWaiters(SyncRoot);
                return;
            }
            processing = true;
            try {
                Object socket = ActiveSocket;
                // Stops if an event handler replaced or cleared the socket.
                while (socket == ActiveSocket) {
                    // Following a CR? Move past the LF and clear the flag
                    if (lastNewline != -1) {
                        if (!HasPendingBytes()) break;

                        // Drops an LF that follows a CR, so CRLF gives one line and no extra empty
                        // one. The flag is kept until a byte arrives.
                        if (lastNewline == 13 && ReceiveBuffer[ReadPosition] == '\n') {
                             ReadPosition = BufferStart = FindMatch(ReadPosition, 1, 0);
                        }
                        lastNewline = -1;
                    }

                    // If auto-read not enabled, get out of here
                    if (!AutoFlush)
                        break;

                    if (HasPendingBytes()) {
                        byte[] packet;
                        // Looking for new line stuff?
                        if (IsVerbose()) {

                            // Extract new line delimited bytes
                            packet = ThrowPendingErrors();

                            // Current packet extracted
                            if (packet != null) {

                                BufferStart = ReadPosition;

                                // set returned count, usually, just the length of byte[]
                                ((ITimeoutSettings)Handler).SetReturnedCount(packet == UserBuffer ? Handler.ReturnedCount : packet.Length);

                                // Notify whoever is listening
                                DeliverData(packet, true);

                                // Start over
                                continue;
                            } // if
                        } // if

                        // Looking for EOM stuff?
                        if (GetDelimiter().Length > 0) {
                            Boolean found = false;

                            // Extract new EOM delimited bytes
                            packet = SearchDelimiter(GetDelimiter(), ref found);

                            // Current packet extracted
                            if (packet != null) {

                                BufferStart = ReadPosition;

                                // set returned count, usually, just the length of byte[]
                                ((ITimeoutSettings)Handler).SetReturnedCount(packet == UserBuffer ? Handler.ReturnedCount : packet.Length);

                                // Notify whoever is listening
                                DeliverData(packet, found);

                                // Start over
                                continue;
                            }
                        } // if

                        // Extract new bytes
                        packet = ReadAvailable();
                        // Current packet extracted
                        if (packet != null) {
                            BufferStart = ReadPosition;

                            // set returned count, usually, just the length of byte[]
                            ((ITimeoutSettings)Handler).SetReturnedCount(packet == UserBuffer ? Handler.ReturnedCount : packet.Length);

                            // Notify whoever is listening
                            DeliverData(packet, false);

                            // Start over
                            continue;
                        } // if

                    } // if

                    // On a forced close, data that can no longer form a packet is discarded.
                    if (notify && State2 == StateForcedClose)
                        ReadPosition = BufferStart = WritePosition;

                    break; // get out of loop

                } // while
            } finally {
                processing = false;
                // A disconnect deferred while paused runs only once the buffer is empty.
                if (Paused && Pending && !HasPendingBytes()) { // prevent additional reads
                    Pending = false;
                    SetConnected(false,false);
                }
            } // try/finally
            // The disconnect after a peer close is reported only when all buffered data has been
            // delivered.
            if (notify && State2 == StateForcedClose && !HasPendingBytes()) {
                ResetSink();
                ReportError2(LastError); // normal graceful closure without a FIN on the other end
                LastError = null;
            }
            if (notify && State2 == StateConnected)
                OnReady(); // complete the read-to file operation, if any
        } // DispatchIncoming()

        // Calculates the bytes per seconds of the bandwidth usage.
        private long GetCurrentRate() {
            lock (SyncRoot) {
                long now = Clock2.GetTickCount();
                // The measuring window restarts after more than 60000 ms. 5000 bytes over 2500 ms
                // gives 2000 bytes per second.
                if (now - LastTick > 60000) { // Reset every minute
                    LastTick = intervalStart = now;
                    bytesInWindow = 0;
                } // if

                if (bandwidthLimit <= 0) return -1;

                // Within the same millisecond the rate is 0, which avoids division by zero.
                if (now - intervalStart <= 0) return 0;
                if (bytesInWindow < 0) bytesInWindow = 0; // clean up overflow conditions

                return (long)(bytesInWindow / ((now - intervalStart)/(double)1000));
            }
        } // GetCurrentRate()

        // Default implementations of derived-class function

        // tells whether any useful work can be done
        virtual protected bool ProtocolCheck() {
            // Derived classes must override these, because the base versions throw.
            throw new NotSupportedException();
        }

        // Attempts to establish a connection with the specified host
        virtual protected void BeginConnect() {
            throw new NotSupportedException();
        }

        // Cleans up system resources
        virtual protected void ResetState() {
            throw new NotSupportedException();
        }

        // Used to complete the read-to-file operation
        virtual public void OnReady() {
            throw new NotSupportedException();
        }

        // Sends data to a remote host
        virtual public void WriteRaw(byte[] data, int offset, int length, int sizeInFrame, bool blocking) {
            throw new NotSupportedException();
        }

        // Raises the OnConnected event
        virtual public void NotifyError(MailProtocolException error) {
            Handler.FireConnected(error);
        }

        // Raises the OnDisconnected event
        virtual public void ReportError2(MailProtocolException error) {
            if (Handler != null)
                Handler.FireDisconnected(error);
        }

        // Raises the OnDataIn event
        virtual public void DeliverData(byte[] data, bool endOfMessage) {
            Handler.FireDataIn(data, endOfMessage);
        }

        // Raises the error event
        virtual public void ReportError(MailProtocolException error) {
            Handler.FireError(error);
        }

        // Raises the OnReadyToSend event
        virtual public void NotifyDisconnect() {
            Handler.FireReadyToSend();
        }
        
        // Reports that a write would block
        virtual public void NotifyWouldBlock() {
            Handler.FireWouldBlock(); 
        }

        // Raises the OnDataOut event
        virtual public void NotifyCommand(int command, byte[] data) {
            Handler.FireDataOut(command, data);
        }

        // Copies data into the internal socket buffer and processes it.
        public int WriteToBuffer(byte[] data, int offset, int length) {
            // Accepts only the contiguous free space and returns how many bytes were taken. With 3
            // free and length 5, 3 are copied and the caller must resend the rest.
            int count = Math.Min(length, GetFreeSpace());
            System.Array.Copy(data, offset, ReceiveBuffer, WritePosition, count);
            Handler.LogData(1, data, offset, count);
            WritePosition = WrapIndex(WritePosition, count);
            ProcessIncoming();
            return count;
        }

        public void WriteWithCommand(byte[] data, int offset, int length, int sizeInFrame, int command) {
            WriteRaw(data, offset, length, sizeInFrame, true);
            // The command code is stored after the write, and SendCommand reports it with the
            // data-out event.
            PendingSize = command;
        }
        public void SendCommand(byte[] data) {
            NotifyCommand(PendingSize, data);
        }

        public void OnError(MailProtocolException error) {
            return;
        }
        public void OnIdle() {
            return;
        }
        public void Detach(bool close) {
            lock (SyncRoot) {
                // Draining makes the next CommitWrite move SinkBuffer data back into
                // ReceiveBuffer.
                Draining = true;
                NeedsCopy = false;
                if (Sink != null) {
                    lastStatistics = Sink.GetStatistics();
                    Sink = null;
                }
                PlatformUtil.PulseAllWaiters(SyncRoot);
            }
            // A forced close needs both the close request and autoClose.
            if (close && autoClose)
                State2 = StateForcedClose;
        }
        public void Poll() {
            Handler.ProcessEvents();
        }

        public ISecureChannel GetSink() {
            return Sink;
        }
        public void SetAutoClose(bool value) {
            autoClose = value;
        }
        public bool IsAutoClose() {
            return autoClose;
        }
        public void SetKeepOpen(bool value) {
            keepOpen = value;
        }
        public bool IsKeepOpen() {
            return keepOpen;
        }
        public void AttachSink(ISecureChannel sink) {
            // The sink reads in blocking mode. DetachSink restores BlockingEnabled afterwards.
            ActiveSocket.Blocking = true;
            SinkBuffer = new byte[20480];
            // With no data received yet, the first received block is forwarded from ReceiveBuffer
            // instead of SinkBuffer.
            NeedsCopy = !HasData2; // socket has not read-in new data
            Draining = false;
            Sink = sink;
            Sink.Attach(this);
            // Data already buffered is pushed to the sink at once through OnReady.
            if (HasData2) {  // socket has read-in new data, read it into the file
                processing = false;
                OnReady();
            }
        }
        public void DetachSink() {
            lock (SyncRoot) {
                if (Sink != null) {
                    // With keepOpen, the sink is completed and this call waits, pumping events
                    // while holding SyncRoot, until the sink is cleared elsewhere.
                    if (keepOpen) {
                        Sink.Complete();
                    } else {
                        lastStatistics = Sink.GetStatistics();
                        Sink = null;
                        Draining = true;
                        NeedsCopy = false;
                    }
                }
                while (Sink != null)
                    Handler.ProcessEvents();
            }
            if (ActiveSocket != null)
                ActiveSocket.Blocking = BlockingEnabled;
        }
        public bool HasData() {
            return HasData2;
        }
        public void SetHasData (bool value) {
            HasData2 = value;
        }
    }
}
