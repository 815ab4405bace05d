/*
 * Tracks one QUIC stream's send and receive state on top of a Gsd connection. Application writes
 * go into sendBuffer. Q slices them into Goq frames within flow-control credit, and each frame it
 * hands out sits in inFlight, keyed by offset, until j releases it or u moves it to
 * retransmitQueue for a later Q. Incoming Goq frames pass through E into receiveBuffer. The low
 * two bits of the stream id give the stream type, which together with connection.As() decides
 * which sides exist and whether writes are allowed, while Am sets how much a write may accept.
 */
namespace cs220U {
using System;
using System.Collections;
    internal sealed class GLR : GFa {
        public GLR(Gsd connection, long id) {
            // The stream type is the id's low two bits, 0-3; for example, id 6 gives type 2.
            this.streamType = (int)(id & 3L);
            this.streamId = id;
            this.qdv = connection;
            GsM settings = connection.sg().wM();
            long limit = settings.qbz;
            // For types 0 and 1 the limit is settings.X when the type is 0 with connection.As()
            // true, or 1 with it false, and settings.qby otherwise. Types 2 and 3 keep
            // settings.qbz.
            if (this.streamType == 0 || this.streamType == 1) {
                limit = (((this.streamType != 0 || !connection.As()) && (this.streamType != 1 || connection.As())) ? settings.qby : settings.X);
            }
            this.flowControl = new Goe(connection, this.streamId, connection.Ai(), connection.AP(), limit);
        }

        public int M(byte[] buffer, int offset, int count, bool fin) {
            this.CheckWritable();
            // At most Am() bytes are accepted; for example, count 4000 with Am() 2500 buffers 2500
            // bytes and then throws below.
            this.lastWriteCount = (int)System.Math.Min((long)count, this.Am());
            if (this.lastWriteCount > 0) {
                this.sendBuffer.C(buffer, offset, this.lastWriteCount);
            }
            this.bufferedBytes += this.lastWriteCount;
            // A short write keeps the bytes already buffered and their count, readable through
            // Ay(), then throws code 135. writeBlocked is set only when the connection's GFz l()
            // is 0, and j later clears it and calls qdv.wL.
            if (this.lastWriteCount < count) {
                this.writeBlocked = (((GFz)this.qdv).l() == 0);
                throw new GFF(135, "Operation would block.");
            }
            // active and finPending change only on a full write, so a FIN requested in a blocked
            // call is not recorded.
            this.active = true;
            this.finPending = fin;
            return this.lastWriteCount;
        }

        public byte[] E(Goq frame) {
            this.active = true;
            // finReceived stays true once any frame has carried FIN.
            this.finReceived = this.finReceived || frame.Y();
            // A frame without an offset field is placed at offset 0.
            long offset = frame.M() ? frame.P : 0L;
            int result = this.receiveBuffer.N(offset, frame.T);
            // receiveBuffer.N reports -1 for a duplicate and 1 for an out-of-order frame, both
            // logged through qdv.o. All three results still return receiveBuffer.v().
            switch (result) {
                case -1:
                    this.qdv.o(string.Concat(new string[]
                    {
                        "Duplicated Stream Frame received: stream id: ",
                        frame.E.ToString(),
                        ", offset: ",
                        offset.ToString(),
                        ", expected offset: ",
                        this.receiveBuffer.C().ToString()
                    }));
                    break;
                case 0:
                    break;
                case 1:
                    this.qdv.o(string.Concat(new string[]
                    {
                        "Out of order Stream Frame received: stream id: ",
                        frame.E.ToString(),
                        ", offset: ",
                        offset.ToString(),
                        ", expected offset: ",
                        this.receiveBuffer.C().ToString()
                    }));
                    break;
            }
            return this.receiveBuffer.v();
        }

        /// <summary>
        /// Drops all unsent, queued and in-flight data and sets stopSending. After this
        /// CheckWritable rejects writes, and Q returns null because AP() is false.
        /// </summary>
        public void t(GoM frame) {
            this.sendBuffer = new GLq();
            this.retransmitQueue.Clear();
            this.inFlight.Clear();
            this.bufferedBytes = 0;
            this.stopSending = true;
        }

        public void W(God frame) {
            this.receiveBuffer.S();
            this.receiveClosed = true;
        }

        /// <summary>
        /// Closes both directions and keeps errorCode, which Aw uses to choose between a FIN frame
        /// and a God frame.
        /// </summary>
        public void b(long errorCode) {
            this.receiveClosed = true;
            this.stopSending = true;
            this.closed = true;
            this.resetErrorCode = errorCode;
        }

        public Goq Q(int maxLength) {
            // Nothing is produced for a closed stream or when neither buffer holds data.
            if (this.AL() || !this.AP()) return null;

            // maxLength is reduced to the stream's flow-control credit from flowControl.AV().
            if (maxLength > flowControl.AV()) maxLength = (int)flowControl.AV();

            Goq frame = null;
            // Queued retransmissions go first. The first one whose data fits maxLength is taken
            // whole; none is split, so a larger one waits.
            if (this.retransmitQueue.Count > 0) {
                for (int i = 0; i < this.retransmitQueue.Count; i++) {
                    Goq queued = (Goq)this.retransmitQueue[i];
                    if (maxLength >= queued.T.Length) {
                        this.retransmitQueue.I(i);
                        frame = queued;
                        break;
                    }
                }
            }
            if (frame == null && this.sendBuffer.N() > 0) {
                byte[] data = this.sendBuffer.Ac(maxLength);
                // New data starts at sendOffset, which then advances, so successive new frames
                // have contiguous offsets.
                frame = new Goq(this.streamId, this.sendOffset, data.Length, data, false);
                this.sendOffset += data.Length;
            }
            if (frame != null) {
                // Credit is charged for every frame handed out; u returns it when the frame goes
                // back to the queue.
                flowControl.wh(frame.T.Length);
                GFC.M(this.inFlight, frame.P, frame);
            }
            // FIN is set only on the frame ending exactly at sendOffset once the buffer is empty;
            // for example, 100 bytes taken at offset 200, with sendOffset now 300, get FIN.
            if (frame != null && this.finPending && this.sendBuffer.N() == 0 && frame.P + frame.T.Length == this.sendOffset) frame.N(true);
            return frame;
        }

        public bool AP() {
            return this.sendBuffer.N() > 0 || this.retransmitQueue.Count > 0;
        }

        /// <summary>
        /// Bytes waiting to be sent: the send buffer plus every queued retransmission.
        /// </summary>
        public int Ae() {
            int total = this.sendBuffer.N();
            if (this.retransmitQueue.Count > 0) {
                for (int i = 0; i < this.retransmitQueue.Count; i++) {
                    Goq frame = (Goq)this.retransmitQueue[i];
                    total += frame.T.Length;
                }
            }
            return total;
        }

        /// <summary>
        /// Builds the closing frames. A send side gets an empty FIN Goq at sendOffset when no error
        /// code is set, or a God carrying the code. A receive side gets a GoM with the same code.
        /// </summary>
        public aet Aw() {
            aet frames = new aet();
            if (this.HasSendSide()) {
                if (this.resetErrorCode == 0L) {
                    frames.Add(new Goq(this.streamId, this.sendOffset, 0, GFe.X, true));
                } else {
                    frames.Add(new God(this.streamId, this.resetErrorCode, this.sendOffset));
                }
            }
            if (this.HasReceiveSide()) {
                frames.Add(new GoM(this.streamId, this.resetErrorCode));
            }
            return frames;
        }

        /// <summary>
        /// Removes a frame from inFlight and frees its bytes from bufferedBytes. If a write had
        /// blocked, it clears that flag and notifies the connection through qdv.wL.
        /// </summary>
        public void j(Goq frame) {
            this.inFlight.Remove(frame.P);
            this.bufferedBytes -= frame.T.Length;
            if (this.writeBlocked) {
                this.writeBlocked = false;
                this.qdv.wL(this.streamId);
            }
        }

        /// <summary>
        /// Returns a sent frame to the queue so Q resends it at its original offset, and gives back
        /// its credit.
        /// </summary>
        public void u(Goq frame) {
            this.inFlight.Remove(frame.P);
            this.retransmitQueue.Add(frame);
            this.flowControl.wh(-1 * frame.T.Length);
        }

        public Goe AA() {
            return this.flowControl;
        }

        /// <summary>
        /// There is no send side once a FIN is pending, so Aw adds no second FIN. Otherwise types 0
        /// and 1 have one, type 2 when qdv.As() is true and type 3 when it is false.
        /// </summary>
        private bool HasSendSide() {
            if (this.finPending) return false;
            if (this.streamType == 0 || this.streamType == 1) {
                return true;
            }
            if (this.streamType == 2) {
                return this.qdv.As();
            }
            if (this.streamType == 3) {
                return !this.qdv.As();
            }
            return false;
        }

        /// <summary>
        /// Mirror of HasSendSide: type 2 receives when qdv.As() is false, and type 3 when it is
        /// true.
        /// </summary>
        private bool HasReceiveSide() {
            if (this.streamType == 0 || this.streamType == 1) {
                return true;
            }
            if (this.streamType == 2) {
                return !this.qdv.As();
            }
            if (this.streamType == 3) {
                return this.qdv.As();
            }
            return false;
        }

        /// <summary>
        /// Throws GFF 1003 for a closed or stop-sending stream, and for a unidirectional type whose
        /// sending side belongs to the other end.
        /// </summary>
        private void CheckWritable() {
            if (this.closed) {
                throw new GFF(1003, "Cannot write to a closed stream");
            }
            if (this.stopSending) {
                throw new GFF(1003, "Cannot write to a stop sending stream");
            }
            switch (this.streamType) {
                case 0:
                case 1:
                    break;
                case 2:
                    if (!this.qdv.As()) {
                        throw new GFF(1003, "Server cannot write to a Client-Initiated Unidirectional Stream");
                    }
                    break;
                case 3:
                    if (this.qdv.As()) {
                        throw new GFF(1003, "Client cannot write to a Server-Initiated Unidirectional Stream");
                    }
                    break;
            }
        }

        /// <summary>
        /// Example: AV 5000, qdv.se() 3000, pending 1000 and bufferedBytes 1048000 give min(5000,
        /// 3000) - 1000 = 2000, then min with 1048576 - 1048000 = 576, so 576. A negative result
        /// becomes 0.
        /// </summary>
        public long Am() {
            long streamLimit = this.flowControl.AV();
            int pending = this.Ae();
            int bufferRoom = 1048576 - this.bufferedBytes;
            long available = this.qdv.se();
            available = System.Math.Min(streamLimit, available);
            available -= pending;
            available = System.Math.Min(available, bufferRoom);
            return System.Math.Max(available, 0L);
        }

        public GLR() {
            this.streamId = 0L;
            this.streamType = 0;
            this.closed = false;
            this.lastWriteCount = 0;
            this.active = false;
            this.writeBlocked = false;
            this.sendBuffer = new GLq();
            this.retransmitQueue = new aet();
            this.inFlight = new Hashtable();
            this.bufferedBytes = 0;
            this.sendOffset = 0L;
            this.stopSending = false;
            this.finPending = false;
            this.receiveBuffer = new GLV();
            this.receiveClosed = false;
            this.finReceived = false;
            this.resetErrorCode = 0L;
        }

        public long An() {
            return this.streamId;
        }

        public int Ak() {
            return this.streamType;
        }

        public int Ay() {
            return this.lastWriteCount;
        }

        public bool AL() {
            return this.closed;
        }

        /// <summary>
        /// Writable only when qdv.sV() holds and Am() leaves room.
        /// </summary>
        public bool AR() {
            if (!this.qdv.sV()) return false;
            return this.Am() > 0L;
        }

        public bool Ad() {
            return this.active;
        }

        /// <summary>
        /// bufferedBytes counts bytes accepted by M and not yet released by j, so this stays true
        /// for data that is already in flight.
        /// </summary>
        public bool AU() {
            return this.bufferedBytes > 0;
        }

        public bool Ah() {
            return this.finReceived;
        }

        private long streamId;

        private int streamType;

        private bool closed = false;

        private int lastWriteCount = 0;

        private bool active = false;

        private bool writeBlocked = false;

		private GLq sendBuffer = new GLq();

		private aet retransmitQueue = new aet();

		/// <summary>
		/// Frames handed out by Q, keyed by offset; j and u remove them by that key.
		/// </summary>
		private Hashtable inFlight = new Hashtable();

		/// <summary>
		/// Bytes counted against the 1048576 cap in Am; M raises the count, j lowers it and t
		/// resets it.
		/// </summary>
		private int bufferedBytes;

		private long sendOffset;

		private bool stopSending = false;

		private bool finPending = false;

		private GLV receiveBuffer = new GLV();

		private bool receiveClosed = false;

		private bool finReceived = false;

		private long resetErrorCode = 0L;

		private Goe flowControl = null;
    }
}
