/*
 * Manages one QUIC stream's send and receive state. Write buffers application data after limiting
 * it to GetNewLine. CreateStreamFrame later cuts frames from that buffer, resends lost frames
 * first, and counts bytes against the stream flow controller; OnFrameAcked and OnFrameLost settle
 * each frame by its offset in inFlight. Incoming frames go through ProcessStreamFrame into a
 * reassembly buffer, while HandleStopSending, HandleResetStream and Abort set flags that
 * CheckWritable and BuildControlFrames consult. The low two bits of the id decide which side may
 * write and which control frames are due.
 */
using System;
using System.Collections;

namespace BlobStorage {
    /// <summary>
    /// A QUIC stream: buffers outgoing data, tracks frames in flight and
    /// reassembles incoming stream frames.
    /// </summary>
    internal sealed partial class QuicStream2 : CloneableBase {
        private const int CLIENT_BIDI = 0;
        private const int SERVER_BIDI = 1;
        private const int CLIENT_UNI = 2;
        private const int SERVER_UNI = 3;

        private long streamId = 0;
        private int streamType = 0;
        private bool aborted = false;
        private int lastWritten = 0;
        private bool written = false;
        private bool writeBlocked = false;
        private ChunkBuffer sendBuffer = new ChunkBuffer();
        private ObjectList lostFrames = new ObjectList();
        private Hashtable inFlight = new Hashtable();
        private int pendingBytes = 0;
        private long sendOffset = 0;
        private bool stopSending = false;
        private bool finPending = false;
        private SparseBuffer receiveBuffer = new SparseBuffer();
        private bool resetReceived = false;
        private bool finReceived = false;
        private long errorCode = 0;

        public QuicStream2(QuicConnection f, long id) {
            // The low two bits of the id give the type: id 6 is CLIENT_UNI (2) and id 5 is
            // SERVER_BIDI (1).
            streamType = (int)(id & 3);
            streamId = id;
            
            hto = f;

            TransportParameters p = f.GetTlsSession().GetSessionTicket();
            long m = p.InitialMaxStreamDataUni;
            if (streamType == CLIENT_BIDI || streamType == SERVER_BIDI) {
                // A bidirectional stream opened by this side (client-bidi on a client, server-bidi
                // on a server) takes InitialMaxStreamDataBidiRemote, and any other bidirectional
                // stream takes InitialMaxStreamDataBidiLocal. Unidirectional streams keep
                // InitialMaxStreamDataUni.
                m = ((streamType==CLIENT_BIDI && f.IsClient()) || (streamType==SERVER_BIDI && !f.IsClient())) ? p.InitialMaxStreamDataBidiRemote : p.InitialMaxStreamDataBidiLocal;
            }
            // htn holds the StreamFlow built from the connection's window sizes and the per-stream
            // limit m.
            htn = new StreamFlow(f, streamId, f.GetInitialWindowSize(), f.GetConnectionWindowSize(), m);
        }

        public int Write(byte[] buff, int offset, int len, bool fin) {
            CheckWritable();
            // Only as much as GetNewLine allows is buffered. lastWritten, which GetFrameworkName
            // returns, records that amount.
            lastWritten = (int)Math.Min(len, GetNewLine());
            if (lastWritten > 0) {
                sendBuffer.Write(buff, offset, lastWritten);
            }
            pendingBytes += lastWritten;
            // On a short write, the accepted prefix is already buffered and counted in
            // pendingBytes before the exception, so a caller that retries must resend only the
            // bytes after lastWritten. writeBlocked is set only when hto.r() returns 0, and in
            // that case a later OnFrameAcked calls OnMaxDataUpdated.
            if (lastWritten < len) {
                writeBlocked = hto.r() == 0;
                throw new MailException(135, "Operation would block.");
            }
            written = true;
            // finPending is set only on a full write, because a partial write throws before
            // reaching here.
            finPending = fin;
            return lastWritten;
        }
        
        public byte[] ProcessStreamFrame(StreamFrame2 bif) {
            written = true;
            // FIN is sticky: once any frame carried it, later frames cannot clear it.
            finReceived = finReceived || bif.IsFinished();
			
            long off = bif.HasOffset() ? bif.Offset : 0;
            // Results of -1 (duplicate) and 1 (out of order) are only logged. The full contents of
            // receiveBuffer are returned on every call.
            int result = receiveBuffer.Write(off, bif.Data);
            switch (result) {
                case -1:
                    hto.LogDebug("Duplicated Stream Frame received: stream id: "+bif.StreamId+", offset: "+off+", expected offset: "+receiveBuffer.GetLength());
                    break;
                case 1:
                    hto.LogDebug("Out of order Stream Frame received: stream id: "+bif.StreamId+", offset: "+off+", expected offset: "+receiveBuffer.GetLength());
                    break;
            }
            return receiveBuffer.GetData();
        }

        public void HandleStopSending(StopSendingFrame2 f) { // Reset stream
            // All unsent, lost and in-flight data is dropped, but sendOffset keeps its value.
            // stopSending makes later Write calls fail in CheckWritable.
            sendBuffer = new ChunkBuffer();
            lostFrames.Clear();
            inFlight.Clear();
            pendingBytes = 0;
            stopSending = true;
        }

        public void HandleResetStream(ResetStreamFrame2 htb) { // Resets stream created by a remote peer
            receiveBuffer.Reset();
            resetReceived = true;
        }

        /// <summary>
        /// Sets both direction flags. BuildControlFrames later uses errorCode to choose a reset
        /// over an empty FIN.
        /// </summary>
        public void Abort(long ec) {
            resetReceived = true;
            stopSending = true;
            aborted = true;
            errorCode = ec;
        }

        public StreamFrame2 CreateStreamFrame(int len) {
            // Stops sending data once the stream is aborted or has nothing to send.
            if (IsAborted() || !this.HasDataToSend()) return null;
            
            // The request is capped by the stream flow controller's window, so len 1200 with 500
            // available becomes 500.
            if (len > htn.GetAvailableWindow()) len = (int)htn.GetAvailableWindow(); // Upper bound for flow control
			
            StreamFrame2 ret = null;
            // Lost frames are resent whole and never split. The first one no larger than len is
            // taken, and if none fits, new data is read from the buffer instead.
            if (lostFrames.Count > 0) { // Has outstanding data
                for (int i=0; i<lostFrames.Count; i++) {
                    StreamFrame2 r = (StreamFrame2)lostFrames[i];
                    if (len >= r.Data.Length) {
                        lostFrames.RemoveAt(i);
                        ret = r;
                        break;
                    }
                }
            }
            if (ret == null && sendBuffer.GetBufferedLength() > 0) {
                byte[] buff = sendBuffer.Read(len);
                // New data is numbered from sendOffset, which advances by the bytes read, so fresh
                // frames never reuse an offset.
                ret = new StreamFrame2(streamId, sendOffset, buff.Length, buff, false);
                sendOffset += buff.Length;
            }
            if (ret != null) {
                htn.AddBytesSent(ret.Data.Length);
                // inFlight is given the frame under its offset, and OnFrameAcked and OnFrameLost
                // remove it by that same offset.
                ThreadUtil.i(inFlight, ret.Offset, ret);
            }
            // FIN goes only on a frame that ends at sendOffset while the buffer is empty. A resent
            // earlier frame, such as offset 200 with length 300 when sendOffset is 1000, never
            // carries it.
            if (ret != null && finPending && sendBuffer.GetBufferedLength() == 0 && ret.Offset + ret.Data.Length == sendOffset) ret.SetFinished(true); // Sets FIN bit for last stream frame
            return ret;
        }

        public bool HasDataToSend() {
            return (sendBuffer.GetBufferedLength() > 0) || (lostFrames.Count > 0);
        }
        
        public int GetBufferedBytes() {
            // Counts both unsent buffer data and lost frames waiting to be resent; GetNewLine
            // subtracts this total from the available window.
            int len = sendBuffer.GetBufferedLength();
            if (lostFrames.Count > 0) {
                for (int i=0; i<lostFrames.Count; i++) {
                    StreamFrame2 r = (StreamFrame2)lostFrames[i];
                    len += r.Data.Length;
                }
            }
            return len;
        }

        public ObjectList BuildControlFrames() {
            ObjectList ret = new ObjectList();
            // When no FIN is already pending, a sending side adds an empty FIN stream frame at
            // sendOffset if errorCode is 0, or a reset carrying that code otherwise.
            if (ShouldSendFinal()) {
                if (errorCode == 0) {
                    ret.Add(new StreamFrame2(streamId, sendOffset, 0, Defaults.bbw, true));
                } else {
                    ret.Add(new ResetStreamFrame2(streamId, errorCode, sendOffset));
                }
            }
            // A stop-sending frame with the same errorCode is added whenever this side receives on
            // the stream.
            if (ShouldSendStopSending()) {
                ret.Add(new StopSendingFrame2(streamId, errorCode));
            }
            return ret;
        }
        
        public void OnFrameAcked(StreamFrame2 f) {
            // pendingBytes drops only on acknowledgement, so data counts against the 1MB limit in
            // GetNewLine until it is acked.
            inFlight.Remove(f.Offset);
            pendingBytes -= f.Data.Length;
            if (writeBlocked) {
                writeBlocked = false;
                hto.OnMaxDataUpdated(streamId);
            }
        }

        public void OnFrameLost(StreamFrame2 bif) {
            inFlight.Remove(bif.Offset);
            lostFrames.Add(bif);
            // The bytes are taken back out of the flow controller, so the resend in
            // CreateStreamFrame counts them again exactly once.
            htn.AddBytesSent(-1*bif.Data.Length);
        }

        public StreamFlow GetFlowController() {
            return htn;
        }
		
        private bool ShouldSendFinal() {
            if (finPending) return false; // The final frame is already pending
            // Only a side that can send on the stream gets a final frame: both sides for
            // bidirectional streams, the client for CLIENT_UNI, and the server for SERVER_UNI.
            if (streamType == CLIENT_BIDI || streamType == SERVER_BIDI) return true;
            if (streamType == CLIENT_UNI) return hto.IsClient();
            if (streamType == SERVER_UNI) return !hto.IsClient();
            return false;
        }

        private bool ShouldSendStopSending() {
            // The mirror of ShouldSendFinal: on a unidirectional stream, only the receiving side
            // asks the peer to stop.
            if (streamType == CLIENT_BIDI || streamType == SERVER_BIDI) return true;
            if (streamType == CLIENT_UNI) return !hto.IsClient();
            if (streamType == SERVER_UNI) return hto.IsClient();
            return false;
        }

        private void CheckWritable() {
            if (aborted) throw new MailException(1003, "Cannot write to a closed stream");
            if (stopSending) throw new MailException(1003, "Cannot write to a stop sending stream");

            // Bidirectional streams pass. A unidirectional stream throws code 1003 when this side
            // is only its receiver.
            switch (streamType) {
                case CLIENT_BIDI: 
                    break; // Do nothing
                case SERVER_BIDI: 
                    break; //Do nothing
                case CLIENT_UNI:
                    if (!hto.IsClient()) throw new MailException(1003, "Server cannot write to a Client-Initiated Unidirectional Stream");
                    break;
                case SERVER_UNI:
                    if (hto.IsClient()) throw new MailException(1003, "Client cannot write to a Server-Initiated Unidirectional Stream");
                    break;
            }
        }

        /// <summary>
        /// Returns the number of bytes that this could write right now.
        /// </summary>
        /// <returns></returns>
        public long GetNewLine() {
            // According to RFC 9000, application are responsible for any buffering policy. 
            // This library uses a safeguard policy:
            // 1MB is the amount of data that can be buffered for sending per stream.
            long sendWindow = htn.GetAvailableWindow();
            // Example: a stream window of 5000, a connection send window of 3000, 1000 bytes
            // buffered and 200 pending give min(5000, 3000) - 1000 = 2000. The min with 1048376
            // keeps 2000, and a negative result would become 0.
            int currBytesBuffered = this.GetBufferedBytes();
            int safeguardPolicy = 1048576 - pendingBytes;
            long sockBufLimit = hto.GetAvailableSendWindow();
            sendWindow = Math.Min(sendWindow, sockBufLimit);
            sendWindow -= currBytesBuffered;
            sendWindow = Math.Min(sendWindow, safeguardPolicy);

            return Math.Max(sendWindow, 0);
        }
        /// <summary>
        /// Leaves htn and hto null, so they must be set before any member that uses the connection
        /// or flow controller is called.
        /// </summary>
        public QuicStream2() {
            streamId = 0;
            streamType = 0;
            aborted = false;
            lastWritten = 0;
            written = false;
            writeBlocked = false;
            sendBuffer = new ChunkBuffer();
            lostFrames = new ObjectList();
            inFlight = new Hashtable();
            pendingBytes = 0;
            sendOffset = 0;
            stopSending = false;
            finPending = false;
            receiveBuffer = new SparseBuffer();
            resetReceived = false;
            finReceived = false;
            errorCode = 0;
            htn = null;
            hto = null;
        }

        public long GetStreamId() {
            return streamId;
        }

        public int GetStreamType() {
            return streamType;
        }

        public int GetFrameworkName() {
            return lastWritten;
        }

        public bool IsAborted() {
            return aborted;
        }

        /// <summary>
        /// Provides optimistic detections for probing for a stream that can send data and send blocked okay
        /// </summary>
        /// <returns>Whether the stream might be appropriate to use for probing.</returns>
        public bool CanSendMore() {
            // Returns false for an inactive connection before the windows are checked.
            if (!hto.IsActive()) return false; // Connection is not active.
            return GetNewLine() > 0;
        }

        public bool HasWritten() {
            return written;
        }
        
        public bool HasBufferedData() {
            return pendingBytes > 0;
        }

        public bool IsFinReceived() {
            return finReceived;
        }
    }
}
