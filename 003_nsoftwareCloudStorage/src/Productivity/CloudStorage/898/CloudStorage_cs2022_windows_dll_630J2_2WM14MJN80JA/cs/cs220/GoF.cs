/*
 * Frame classes that each hold one QUIC frame's fields, write them to a Got writer through AT and,
 * where they override wz, fill them from a Got reader. Every class stores its frame type in the
 * inherited T field, which its constructor sets. Some classes write a literal type value. Others
 * write whatever base.T holds. wz reads only the fields and never the type byte that AT writes
 * first, so a reader must already have consumed that byte before calling it. ToString gives a
 * one-line trace named after the frame kind.
 */
namespace cs220U {
    /// <summary>
    /// STREAM frame whose type starts at 8 and gains flag bits: 4 when an offset is carried, 2 when
    /// a length is carried and 1 for FIN. M, K and Y test these bits, and N sets or clears the FIN
    /// bit.
    /// </summary>
    internal sealed class Goq : GoF {
        /// <summary>
        /// Stream id; it is the first field read and written.
        /// </summary>
        public long E;

        /// <summary>
        /// Stream offset; wz sets it to 0 when bit 4 is absent.
        /// </summary>
        public long P;

        /// <summary>
        /// Data length, or -1 when the frame has no length field; in that case wz takes the data
        /// from reader.v().
        /// </summary>
        public int U;

        /// <summary>
        /// Payload bytes; this T hides the inherited type field, which is reached as base.T.
        /// </summary>
        public byte[] T;

        // The default constructor
        public Goq() {
            base.T = 8;
        }

        /// <summary>
        /// A negative offset or length leaves its flag bit clear; for example, offset 100, length
        /// -1 and fin true give type 8|4|1 = 13.
        /// </summary>
        public Goq(long streamId, long offset, int length, byte[] data, bool fin){
            
            this.E = streamId;
            base.T = 8;
            
            if (offset >= 0)
                base.T |= 4;
            
            if (length >= 0)
                base.T |= 2;
            
            if (fin) {
                base.T |= 1;
            }
            this.P = offset;
            this.U = length;
            this.T = data;
        }

        public bool M() {
            return (base.T & 4) > 0;
        }

        public bool K() {
            return (base.T & 2) > 0;
        }

        public bool Y() {
            return (base.T & 1) > 0;
        }

        public void N(bool fin){
            if (fin) {
                base.T |= 1;
                return;
            }
            // -2 has every bit set except the lowest, so this clears only the FIN bit.
            base.T &= -2;
        }

        public override void wz(Got reader) {
            this.E = reader.N();
            this.P = this.M() ? reader.N() : 0L;
            // Without the length flag the length is -1, which skips the check below and leads to
            // reader.v().
            long length = this.K() ? reader.N() : -1L;
            // A length below zero or above reader.I() is rejected with GFF before any payload
            // bytes are read.
            if (this.K() && (length < 0L || length > reader.I())) {
                throw new GFF("Invalid stream frame length: " + length.ToString());
            }
            this.U = (int)length;
            if (this.U >= 0) {
                this.T = reader.dC((int)this.U);
                return;
            }
            this.T = reader.v();
        }

        public override void AT(Got writer) {
            writer.a(base.T);
            writer.p(this.E);
            // Offset and length are written when non-negative, which is the same test the
            // parameterized constructor uses for flag bits 4 and 2, so for such frames the written
            // fields agree with the type byte.
            if (this.P >= 0L) {
                writer.p(this.P);
            }
            if (this.U >= 0L) {
                writer.p(this.U);
            }
            writer.p(this.T);
        }

        public override string ToString() {
            string text = "STREAM: (StreamID: " + this.E.ToString();
            if (this.E + this.P >= 0L) {
                text = text + ", Offset: " + this.P.ToString();
            }
            // The reported length comes from the data array, not from U.
            text = text + ", Length: " + this.T.Length.ToString();
            if (this.Y()) {
                text += ", Finished";
            }
            text += ")";
            return text;
        }
    }
    /// <summary>
    /// MAX_DATA frame with the single value M, which the constructor takes as maxData.
    /// </summary>
    internal sealed class GoV : GoF {
        public long M;

        public GoV() {
            this.T = 16;
        }

        public GoV(long maxData) {
            this.T = 16;
            this.M = maxData;
        }

        public override void wz(Got reader) {
            this.M = reader.N();
        }

        public override void AT(Got writer) {
            writer.a(16);
            writer.p(this.M);
        }

        public override string ToString() {
            return "MAX_DATA: (MaxData: " + this.M.ToString() + ")";
        }
    }
    /// <summary>
    /// MAX_STREAM_DATA frame: stream id j followed by limit d, read and written in that order.
    /// </summary>
    internal sealed class Goy : GoF {
        public long j;

        public long d;

        public Goy() {
            this.T = 17;
        }

        public Goy(long streamId, long maxStreamData) {
            this.T = 17;
            this.j = streamId;
            this.d = maxStreamData;
        }

        public override void wz(Got reader) {
            this.j = reader.N();
            this.d = reader.N();
        }

        public override void AT(Got writer) {
            writer.a(17);
            writer.p(this.j);
            writer.p(this.d);
        }

        public override string ToString() {
            return "MAX_STREAM_DATA: (StreamID: " + this.j.ToString() + ", MaxStreamData: " + this.d.ToString() + ")";
        }
    }
    /// <summary>
    /// MAX_STREAMS frame that writes whatever type base.T holds, 18 by default, followed by U.
    /// </summary>
    internal sealed class Gos : GoF {
        public long U;

        public Gos() {
            this.T = 18;
        }

        public override void wz(Got reader) {
            this.U = reader.N();
        }

        public override void AT(Got writer) {
            writer.a(this.T);
            writer.p(this.U);
        }

        public override string ToString() {
            return "MAX_STREAMS: (MaxStreams: " + this.U.ToString() + ")";
        }
    }
    /// <summary>
    /// DATA_BLOCKED frame carrying the single value X.
    /// </summary>
    internal sealed class Goo : GoF {
        public long X;

        public Goo() {
            this.T = 20;
        }

        public Goo(long maxData) {
            this.T = 20;
            this.X = maxData;
        }

        public override void wz(Got reader) {
            this.X = reader.N();
        }

        public override void AT(Got writer) {
            writer.a(20);
            writer.p(this.X);
        }

        public override string ToString() {
            return "DATA_BLOCKED: (Maximum Data: " + this.X.ToString() + ")";
        }
    }
    /// <summary>
    /// STREAM_DATA_BLOCKED frame: stream id U, then limit N.
    /// </summary>
    internal sealed class GoL : GoF {
        public long U;

        public long N;

        public GoL() {
            this.T = 21;
        }

        public GoL(long streamId, long maxStreamData) {
            this.T = 21;
            this.U = streamId;
            this.N = maxStreamData;
        }

        public override void wz(Got reader) {
            this.U = reader.N();
            this.N = reader.N();
        }

        public override void AT(Got writer) {
            writer.a(21);
            writer.p(this.U);
            writer.p(this.N);
        }

        public override string ToString() {
            return "STREAM_DATA_BLOCKED: (StreamID: " + this.U.ToString() + ", MaxStreamData: " + this.N.ToString() + ")";
        }
    }
    /// <summary>
    /// STREAMS_BLOCKED frame; the long field T hides the inherited type, so base.T is the type byte
    /// and this.T is the stream count.
    /// </summary>
    internal sealed class Goz : GoF {
        public long T;
        public Goz() {
            base.T = 22;
        }

        public override void wz(Got reader) {
            this.T = reader.N();
        }

        public override void AT(Got writer) {
            writer.a(base.T);
            writer.p(this.T);
        }
        public override string ToString() {
            // Bidirectional is printed as true only while the type is 22.
            return "STREAMS_BLOCKED: (MaxStreams: " + this.T.ToString() + ", Bidirectional: " + (base.T == 22 ? true : false).ToString() + ")";
        }
    }
    /// <summary>
    /// NEW_CONN_ID frame: this.T is the sequence number, c the retire-prior-to value, h the
    /// connection id and C a fixed 16-byte trailer.
    /// </summary>
    internal sealed class GLt : GoF {
        public long T;

        public long c;

        public byte[] h;

        public byte[] C;

        public GLt() {
            base.T = 24;
        }

        public override void wz(Got reader) {
            this.T = reader.N();
            this.c = reader.N();
            // The id length is a single byte masked to 0-255, and AT writes h.Length back in that
            // position.
            int length = (int)reader.H() & 255;
            this.h = reader.dC(length);
            // The trailer is always 16 bytes and has no length field.
            this.C = reader.dC((int)16);
        }

        public override void AT(Got writer) {
            writer.a((int)24);
            writer.p(this.T);
            writer.p(this.c);
            writer.a(this.h.Length);
            writer.p(this.h);
            writer.p(this.C);
        }

        public override string ToString() {
            return string.Concat(new string[]
            {
                    "NEW_CONN_ID: (SeqNum: ",
                    this.T.ToString(),
                    ", RetirePriorTo: ",
                    this.c.ToString(),
                    ", ConnId: ",
                    GLM.K(this.h),
                    ")"
                    });
        }
    }
    /// <summary>
    /// RETIRE_CONN_ID frame with the single value E.
    /// </summary>
    internal sealed class GLG : GoF {
        public long E;

        public GLG() {
            this.T = 25;
        }

        public override void wz(Got reader) {
            this.E = reader.N();
        }

        public override void AT(Got writer) {
            writer.a(25);
            writer.p(this.E);
        }

        public override string ToString() {
            return "RETIRE_CONN_ID: (PkNum: " + this.E.ToString() + ")";
        }
    }
    /// <summary>
    /// PATH_CHALLENGE frame whose data is read as exactly 8 bytes; AT writes whatever U holds.
    /// </summary>
    internal sealed class GLa : GoF {
        public byte[] U;

        public GLa() {
            this.T = 26;
        }

        public override void wz(Got reader) {
            this.U = reader.dC(8);
        }

        public override void AT(Got writer) {
            writer.a(26);
            writer.p(this.U);
        }

        public override string ToString() {
            return "PATH_CHALLENGE: (Data: " + GLM.K(this.U) + ")";
        }
    }
    /// <summary>
    /// PATH_RESPONSE frame with the same 8-byte layout, kept in X.
    /// </summary>
    internal sealed class GLk : GoF {
        public byte[] X;

        public GLk() {
            this.T = 27;
        }

        public override void wz(Got reader) {
            this.X = reader.dC(8);
        }

        public override void AT(Got writer) {
            writer.a(27);
            writer.p(this.X);
        }

        public override string ToString() {
            return "PATH_RESPONSE: (Data: " + GLM.K(this.X) + ")";
        }
    }
    /// <summary>
    /// CONN_CLOSE frame for type 28 or any other type given to the constructor. Type 28 adds a
    /// frame-type field h, and AT writes every other type as 29. this.T is the error code and E
    /// holds the reason bytes.
    /// </summary>
    internal sealed class GLN : GoF {
        public long T;

        public int h;

        public byte[] E;

        public GLN(int type) {
            base.T = type;
        }

        public GLN(int type, long errorCode, string reason, int frameType) {
            base.T = type;
            this.T = errorCode;
            this.h = frameType;
            // The reason is turned into bytes with GFh.Ci, and N() and ToString turn it back with
            // GFh.Cd.
            this.E = GFh.Ci(reason);
        }

        public override void wz(Got reader) {
            this.T = reader.N();
            if (base.T == 28) {
                this.h = (int)reader.N();
            }
            long reasonLength = reader.N();
            // Same bound as the STREAM length: a value that is negative or beyond reader.I()
            // raises GFF.
            if (reasonLength < 0L || reasonLength > reader.I()) {
                throw new GFF("Invalid reason phrase length: " + reasonLength.ToString());
            }
            this.E = reader.dC((int)reasonLength);
        }

        public override void AT(Got writer) {
            if (base.T != 28) {
                writer.a(29);
                writer.p(this.T);
                writer.M(this.E);
            } else {
                writer.a(28);
                writer.p(this.T);
                writer.p(this.h);
                writer.M(this.E);
            }
        }

        /// <summary>
        /// Returning false keeps a packet that holds only this frame from making GLe.t() true,
        /// because that method looks for any frame whose AX() is true.
        /// </summary>
        public override bool AX() {
            return false;
        }

        /// <summary>
        /// Reason text is returned when present. Otherwise a non-28 type gets a fixed text, while
        /// for type 28 codes 256-511 go to GxL.K with 256 subtracted (296 becomes 40). Codes 0-16
        /// map to fixed texts, and anything else gives the unknown-error text.
        /// </summary>
        public string N() {
            if (this.E != null && this.E.Length != 0) {
                return GFh.Cd(this.E);
            }
            if (base.T != 28) {
                return "No error description";
            }
            if (this.T >= 256L && this.T <= 511L) {
                return GxL.K((int)(this.T - 256L), true);
            }
            if (this.T == 0L) {
                return "No error";
            }
            if (this.T == 1L) {
                return "Implementation error";
            }
            if (this.T == 2L) {
                return "Server refuses a connection";
            }
            if (this.T == 3L) {
                return "Flow control error";
            }
            if (this.T == 4L) {
                return "Too many streams opened";
            }
            if (this.T == 5L) {
                return "Frame received in invalid stream state";
            }
            if (this.T == 6L) {
                return "Change to final size";
            }
            if (this.T == 7L) {
                return "Frame encoding error";
            }
            if (this.T == 8L) {
                return "Error in transport parameters";
            }
            if (this.T == 9L) {
                return "Too many connection IDs received";
            }
            if (this.T == 10L) {
                return "Generic protocol violation";
            }
            if (this.T == 11L) {
                return "Invalid Token received";
            }
            if (this.T == 12L) {
                return "Application error";
            }
            if (this.T == 13L) {
                return "CRYPTO data buffer overflowed";
            }
            if (this.T == 14L) {
                return "Invalid packet protection update";
            }
            if (this.T == 15L) {
                return "Excessive use of packet protection keys";
            }
            if (this.T == 16L) {
                return "No viable network path exists";
            }
            return "Unknown QUIC error";
        }
        
        public override string ToString() {
            string text = "CONN_CLOSE(" + ((base.T == 28) ? "QUIC" : "Application") + "): (ErrCode: " + this.T.ToString();
            // FrameType appears only when h is positive, so a frame type of 0 is not shown.
            if (this.h > 0) {
                text = text + ", FrameType: " + this.h.ToString();
            }
            if (this.E != null && this.E.Length != 0) {
                text = text + ", Reason: " + GFh.Cd(this.E);
            } else {
                text = text + " Description: " + this.N();
            }
            text += ")";
            return text;
        }
    }
    /// <summary>
    /// HANDSHAKE_DONE frame: only the type byte 30, with no fields and no wz override.
    /// </summary>
    internal sealed class GLp : GoF {
        public GLp() {
            this.T = 30;
        }

        public override void AT(Got writer) {
            writer.a((int)30);
        }

        public override string ToString() {
            return "HANDSHAKE_DONE: ";
        }
    }
}
