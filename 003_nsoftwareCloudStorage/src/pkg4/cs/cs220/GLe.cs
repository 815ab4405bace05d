/*
 * Models QUIC packets. GLe holds the first byte T, the packet number qdl and the frame list X, and
 * performs header protection, packet-number coding and payload sealing with a Goi key set. GLB
 * adds the long-header version and connection ids, and the sealed subclasses are the concrete
 * packet kinds. The static E inspects the first byte, and for long headers the next byte, then
 * builds the matching subclass. That subclass's On parses the header, takes keys from the Goh and
 * decrypts the frames into X, while Ok writes the header and encrypts X. Protection is removed
 * before the payload is opened and applied after the ciphertext is written, because the mask
 * sample comes from encrypted bytes.
 */
namespace cs220U {
using System;
using System.Text;
    internal class GLe {
        public int M() {
            return this.T;
        }

        public long K() {
            return this.qdl;
        }

        public void E(long packetNumber) {
            this.qdl = packetNumber;
        }

        /// <summary>
        /// Frame count, 0 while X is null.
        /// </summary>
        public int Y() {
            return (this.X == null) ? 0 : this.X.Count;
        }

        public int b() {
            return this.c;
        }

        public aet D() {
            return this.X;
        }

        /// <summary>
        /// Bit 128 of the first byte marks a long header.
        /// </summary>
        public bool I() {
            return (this.T & 128) == 128;
        }

        public void t(GoF frame) {
            // создаёт список если его нет
            if (this.X == null) this.X = new aet();
            this.X.Add(frame);
        }

        /// <summary>
        /// Index per packet kind, -1 in the base class; GLh returns 0, GLF 1, and both GLC and GLu
        /// 2.
        /// </summary>
        public virtual int Ai() {
            return -1;
        }

        /// <summary>
        /// True when at least one frame's AX() is true; GLN always answers false.
        /// </summary>
        public bool t() {
            for (int i = 0; this.X != null && i < this.X.Count; i++) {
                if (((GoF)this.X[i]).AX()) return true;
            }
            return false;
        }

        /// <summary>
        /// True when at least one frame is neither GoR nor GLN; an empty or null list gives false.
        /// </summary>
        public virtual bool f() {
            for (int i = 0; this.X != null && i < this.X.Count; i++) {
                GoF frame = (GoF)this.X[i];
                if (!(frame is GoR) && !(frame is GLN)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Classifies a packet from its first byte without building it. Any byte with bit 128 clear
        /// gives 64, a zero byte at start+1 gives 128, and otherwise the top four bits select 192,
        /// 208, 224 or 240. A byte such as 0x85 with a nonzero next byte matches none of these and
        /// gives -1.
        /// </summary>
        public static int W(Got reader) {
            int start = reader.K();
            byte type = (byte)((GFw)reader).M(start);
            if ((type & 128) == 128) {
                int versionByte = reader.r(start + 1);
                if (versionByte == 0) return 128;
                if ((type & 240) == 192) return 192;
                if ((type & 240) == 208) return 208;
                if ((type & 240) == 224) return 224;
                if ((type & 240) == 240) return 240;
            } else {
                return 64;
            }
            return -1;
        }

        /// <summary>
        /// Uses the same dispatch as W but builds the matching subclass and lets its On parse the
        /// packet; the unmatched long-header case returns null.
        /// </summary>
        public static GLe E(Got reader, Goh crypto) {
            int start = reader.K();
            byte type = (byte)((GFw)reader).M(start);
            if ((type & 128) == 128) {
                int versionByte = reader.r(start + 1);
                if (versionByte == 0) {
                    GLj versionNegotiation = new GLj();
                    versionNegotiation.On(reader, crypto);
                    return versionNegotiation;
                }
                if ((type & 240) == 192) {
                    GLh initial = new GLh();
                    initial.On(reader, crypto);
                    return initial;
                }
                if ((type & 240) == 208) {
                    GLC zeroRtt = new GLC();
                    zeroRtt.On(reader, crypto);
                    return zeroRtt;
                }
                if ((type & 240) == 224) {
                    GLF handshake = new GLF();
                    handshake.On(reader, crypto);
                    return handshake;
                }
                if ((type & 240) == 240) {
                    GLi retry = new GLi();
                    retry.On(reader, crypto);
                    return retry;
                }
            } else {
                GLu app = new GLu();
                app.On(reader, crypto);
                return app; 
            }
            return null;
        }

        public virtual void On(Got reader, Goh crypto) {
        }

        public virtual void Ok(Got writer, Goh crypto) {
        }

        /// <summary>
        /// Reads the length that covers the packet number, ciphertext and 16-byte tag, and rejects
        /// it if negative or beyond reader.I(). Failures inside decryption come back as GFF
        /// carrying GFF.j of the cause, while the length error itself is thrown unwrapped.
        /// </summary>
        protected internal void M(Got reader, int start, Goi keys) {
            long packetLength = reader.N();
            if (packetLength < 0L || packetLength > reader.I()) {
                throw new GFF("Failed to parse payload: invalid packet length " + packetLength.ToString());
            }
            int length = (int)packetLength;
            try {
                this.DecryptPayload(reader, start, length, keys);
            } catch (Exception ex) {
                throw new GFF("Failed to parse payload: " + GFF.j(ex));
            }
        }

        /// <summary>
        /// Only removes header protection and stores the packet number, leaving the payload for b
        /// so that GLu can choose keys from that number first.
        /// </summary>
        protected internal void K(Got reader, int start, Goi keys) {
            this.qdl = this.RemoveHeaderProtection(reader, start, keys);
        }

        protected internal void b(Got reader, int start, int length, Goi keys) {
            // Valid only after K, because the packet-number length comes from the unmasked low two
            // bits of T.
            int packetNumberLength = (this.T & 3) + 1;
            // Associated data is every header byte from start to the current position just past
            // the packet number. For example, length 50 with a 2-byte number leaves 32 ciphertext
            // bytes and a 16-byte tag.
            byte[] header = reader.C(start, reader.K() - start);
            byte[] nonce = this.BuildNonce(keys.L, this.qdl);
            byte[] ciphertext = reader.dC(length - packetNumberLength - 16);
            byte[] tag = reader.dC(16);
            byte[] plaintext = keys.M(ciphertext, header, nonce, tag);
            // The decrypted plaintext is parsed into frames by GoF.p, replacing X.
            this.X = GoF.p(plaintext);
        }

        protected internal void E(Got writer, int start, Goi keys) {
            byte[] payload = this.SerializeFrames();
            // The length field counts the payload, the packet-number bytes and the 16-byte tag,
            // matching what the reading side subtracts.
            int length = payload.Length + this.PacketNumberLength(this.qdl, keys) + 16;
            writer.p(length);
            try {
                this.EncryptPayload(writer, start, payload, keys);
            } catch (Exception ex) {
                throw new GFF(ex);
            }
        }

        /// <summary>
        /// Same as E but without a length field; GLu uses it.
        /// </summary>
        protected internal void I(Got writer, int start, Goi keys) {
            byte[] payload = this.SerializeFrames();
            try {
                this.EncryptPayload(writer, start, payload, keys);
            } catch (Exception ex) {
                throw new GFF(ex);
            }
        }

        protected internal void b(StringBuilder sb) {
            if (this.X != null && this.X.Count > 0) {
                for (int i = 0; i < this.X.Count; i++) {
                    GoF frame = (GoF)this.X[i];
                    sb.Append(" " + frame.ToString());
                }
            }
        }

        private void DecryptPayload(Got reader, int start, int length, Goi keys) {
            this.qdl = this.RemoveHeaderProtection(reader, start, keys);
            int packetNumberLength = (this.T & 3) + 1;
            // The length must cover at least the packet-number bytes plus the 16 tag bytes, or GFF
            // is thrown.
            if (length < packetNumberLength + 16) {
                throw new GFF("Invalid packet length: " + length.ToString());
            }
            byte[] header = reader.C(start, reader.K() - start);
            byte[] nonce = this.BuildNonce(keys.L, this.qdl);
            byte[] ciphertext = reader.dC(length - packetNumberLength - 16);
            byte[] tag = reader.dC(16);
            byte[] plaintext = keys.M(ciphertext, header, nonce, tag);
            this.X = GoF.p(plaintext);
        }

        private void EncryptPayload(Got writer, int start, byte[] payload, Goi keys) {
            // The packet-number offset is recorded here for ApplyHeaderProtection.
            int packetNumberOffset = writer.K();
            int packetNumberLength = this.PacketNumberLength(this.qdl, keys);
            if (packetNumberLength == 1) {
                writer.a((int)(this.qdl & 255L));
            }
            else if (packetNumberLength == 2) {
                writer.dj((int)(this.qdl & 65535L));
            }
            else if (packetNumberLength == 3) {
                writer.dX((int)(this.qdl & 16777215L));
            }
            else if (packetNumberLength == 4) {
                writer.dM(this.qdl);
            }
            // Subtraction binds tighter than |, so the low two bits receive the length minus one
            // (3 for a 4-byte number); this.T itself is unchanged.
            int firstByte = this.T | packetNumberLength - 1;
            writer.l(start, (byte)(firstByte & 255));
            // The header is captured after the packet number, so it matches the associated data
            // the reading side rebuilds.
            byte[] header = writer.C(start, writer.K() - start);
            byte[] nonce = this.BuildNonce(keys.L, this.qdl);
            byte[] encrypted = keys.E(payload, header, nonce);
            writer.p(encrypted);
            // Protection is applied last because its sample is taken from the ciphertext just
            // written.
            this.ApplyHeaderProtection(writer, start, packetNumberOffset, keys);
        }

        private long RemoveHeaderProtection(Got reader, int start, Goi keys) {
            int packetNumberOffset = reader.K();
            // The 16-byte sample starts 4 bytes past the packet-number offset whatever the
            // number's length, so both sides sample the same bytes before that length is known.
            byte[] sample = reader.C(packetNumberOffset + 4, 16);
            byte[] mask = keys.N(sample);
            // Long headers have their low 4 bits unmasked and short headers their low 5 bits.
            if (this.I()) { // long header
                this.T ^= mask[0] & 15;
            }
            else {
                this.T ^= (mask[0] & 31);
            }
            // The unmasked first byte is written back into the buffer so that later header slices
            // for associated data contain it.
            reader.l(start, (byte)(this.T & 255));
            int packetNumberBits = this.T & 3;
            packetNumberOffset = reader.K();
            int n;
            // Each of the 1-4 packet-number bytes is XORed in place with mask bytes starting at
            // index 1.
            for (n = 0; n <= packetNumberBits; n++) {
                reader.l(packetNumberOffset + n, (byte)((((GFw)reader).M(packetNumberOffset + n) ^ mask[1 + n]) & 255));
            }
            long truncated = 0;
            if (packetNumberBits == 0) {
                truncated = reader.H() & 255;
            }
            else if (packetNumberBits == 1) {
                truncated = (reader.AX() & 65535);
            }
            else if (packetNumberBits == 2) {
                truncated = reader.AA();
            }
            else if (packetNumberBits == 3) {
                truncated = reader.Aw();
            }
            return this.DecodePacketNumber(truncated, packetNumberBits + 1, keys);
        }

        private void ApplyHeaderProtection(Got writer, int start, int packetNumberOffset, Goi keys) {
            int firstByte = ((GFw)writer).M(start);
            // The packet-number length is read before the first byte is masked, because masking
            // scrambles those low bits.
            int packetNumberBits = firstByte & 3;
            byte[] sample = writer.C(packetNumberOffset + 4, 16);
            byte[] mask = keys.N(sample);
            if (this.I()) {
                firstByte ^= (mask[0] & 15);
            }
            else {
                firstByte ^= (mask[0] & 31);
            }
            writer.l(start, (byte)(firstByte & 255));
            int n;
            for (n = 0; n <= packetNumberBits; n++) {
                writer.l(packetNumberOffset + n, (byte)((((GFw)writer).M(packetNumberOffset + n) ^ mask[1 + n]) & 255));
            }
        }

        private int PacketNumberLength(long packetNumber, Goi keys) {
            // Takes the bit length of twice the distance from keys.qdk, measured from -1 when qdk
            // is negative. Number 200 with qdk -1 gives 402, which is 9 bits and so 2 bytes;
            // number 0 gives 2, which is 2 bits and so 1 byte.
            long range = 2L * ((keys.qdk < 0) ? (packetNumber + 1) : (packetNumber - keys.qdk));
            int bits = 1;
            while (range > 1L) {
                range >>= 1;
                bits++;
            }
            return (bits + 7) / 8;
        }

        /// <summary>
        /// Rebuilds the full number nearest keys.qdk + 1 from its low bytes. With qdk 0x10FE and
        /// the single byte 0x01, expected is 0x10FF and the candidate is 0x1001, which is at or
        /// below expected minus 128, so 0x1101 is returned. The 2^62 test stops the upward step
        /// from crossing that bound.
        /// </summary>
        private long DecodePacketNumber(long truncated, int length, Goi keys) {
            int bits = length * 8;
            long expected = keys.qdk + 1;
            long window = 1L << bits;
            long halfWindow = window / 2;
            long windowMask = window - 1;
            long candidate = (expected & ~windowMask) | truncated;
            if (candidate <= expected - halfWindow && candidate < 4611686018427387904L - window) {
                return candidate + window;
            }
            // A candidate more than half a window above the expected number is moved one window
            // down.
            if (candidate <= expected + halfWindow) {
                return candidate;
            }
            return candidate - window;
        }

        /// <summary>
        /// The nonce is the IV XORed with the packet number, which GFh.cw places in the last 8
        /// bytes of a zeroed array of IV length.
        /// </summary>
        private byte[] BuildNonce(byte[] iv, long packetNumber) {
            byte[] array = new byte[iv.Length];
            GFh.cw(packetNumber, array, array.Length - 8, 8);
            for (int i = 0; i < array.Length; i++) {
                array[i] ^= iv[i];
            }
            return array;
        }

        /// <summary>
        /// Smallest size from 1 to 4 bytes that holds qdl, or -1 above 32 bits.
        /// </summary>
        private int PacketNumberSize() {
            if (this.qdl <= 255L) {
                return 1;
            }
            if (this.qdl <= 65535L) {
                return 2;
            }
            if (this.qdl <= 16777215L) {
                return 3;
            }
            if (this.qdl <= uint.MaxValue) {
                return 4;
            }
            return -1;
        }

        /// <summary>
        /// Concatenates each frame's AT output in list order; X must not be null here.
        /// </summary>
        private byte[] SerializeFrames() {
            Got writer = new Got();
            for (int i = 0; i < this.X.Count; i++) {
                GoF frame = (GoF)this.X[i];
                frame.AT(writer);
            }
            return writer.u();
        }

        /// <summary>
        /// First byte of the packet: 128 by default, replaced by each subclass and by the unmasked
        /// value on read.
        /// </summary>
        protected internal int T = 128;
        
        /// <summary>
        /// Full packet number, set by header-protection removal on read or by E(long) before
        /// writing.
        /// </summary>
        protected internal long qdl = 0;
        
        protected internal aet X = null;

        /// <summary>
        /// Stays -1 until On or Ok records a byte count or position.
        /// </summary>
        protected internal int c = -1;

        public GLe() {
        }
    }
    /// <summary>
    /// Long-header fields shared by its subclasses: version X, destination id n and source id U,
    /// each id preceded by a one-byte length.
    /// </summary>
    internal class GLB : GLe {
        public byte[] N() {
            return this.U;
        }

        public byte[] l() {
            return this.n;
        }

        public void M(long version) {
            this.X = version;
        }

        public void K(byte[] sourceId) {
            this.U = sourceId;
        }

        public void Y(byte[] destinationId) {
            this.n = destinationId;
        }

        protected internal void b(Got reader) {
            // Reads in order: first byte, version masked to an unsigned 32-bit value, then each id
            // after its length byte; a zero length gives GFe.X.
            this.T = reader.H() & 255;

            this.X = (reader.Aw() & 4294967295L);
            
            int dcil = reader.H() & 255;
            if (dcil == 0) {
                this.n = GFe.X;
            } else {
                this.n =  reader.dC(dcil);
            }
            
            int scil = reader.H() & 255;
            if (scil == 0) {
                this.U = GFe.X;
            } else {
                this.U = reader.dC(scil);
            }
        }

        protected internal void D(Got writer) {
            writer.a(this.T);
            writer.dM(this.X);
            writer.a(this.n.Length);
            writer.p(this.n);
            writer.a(this.U.Length);
            writer.p(this.U);
        }

        protected internal void I(StringBuilder sb) {
            sb.Append("Ver(0x" + GFh.Ns(this.X, 4) + "), Src(" + GLM.K(this.U) + "), Dest(" + GLM.K(this.n) + ")");
        }

        protected internal long X = 0L;
        protected internal byte[] n = GFe.X;
        protected internal byte[] U = GFe.X;

        public GLB() {
        }
    }
    /// <summary>
    /// Version negotiation packet: the common header followed by 4-byte version entries, with no
    /// payload protection.
    /// </summary>
    internal sealed class GLj : GLB {
        public GLj() {
        }

        public override void Ok(Got writer, Goh crypto) {
            this.D(writer);
            for (int i = 0; i < this.supportedVersions.Length; i++) {
                writer.dM(this.supportedVersions[i]);
            }
            this.c = writer.K();
        }

        public override void On(Got reader, Goh crypto) {
            this.b(reader);
            // Entries fill the rest of the reader; trailing bytes beyond a multiple of 4 are not
            // read.
            this.supportedVersions = new long[reader.I() / 4];
            for (int i = 0; i < this.supportedVersions.Length; i++) {
                this.supportedVersions[i] = (reader.Aw() & 4294967295L);
            }
            // Here c is the reader's position rather than a count from start.
            this.c = reader.K();
        }
        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("[VERSION_NEG] ");
            this.I(stringBuilder);
            stringBuilder.Append(", SupportedVers(");
            for (int i = 0; i < this.supportedVersions.Length; i++) {
                stringBuilder.Append((i > 0) ? ", " : "");
                stringBuilder.Append(GFh.Ns(this.supportedVersions[i], 4));
            }
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

		private long[] supportedVersions = null;
    }
    /// <summary>
    /// Initial packet: header, token, then a protected payload that is sealed with crypto.Y() and
    /// opened with crypto.b().
    /// </summary>
    internal sealed class GLh : GLB {
        public void b(byte[] newToken) {
            this.token = newToken;
        }

        private byte[] token = GFe.X;

        public GLh() {
            base.T = 192;
        }

        public override int Ai() {
            return 0;
        }

        public override void Ok(Got writer, Goh crypto) {
            int start = writer.K();

            this.D(writer);
            writer.M(this.token);
            this.E(writer, start, crypto.Y());
            this.c = (writer.K() - start);
        }

        public override void On(Got reader, Goh crypto) {
            int start = reader.K();
            base.b(reader);
            long tokenLength = reader.N();
            // The token length is bounded by reader.I(), like the other length fields.
            if (tokenLength < 0L || tokenLength > reader.I()) {
                throw new GFF("Invalid token length: " + tokenLength.ToString());
            }
            this.token = reader.dC((int)tokenLength);
            this.M(reader, start, crypto.b());
            this.c = reader.K() - start;
        }
        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("[INITIAL    ] ");
            this.I(stringBuilder);
            stringBuilder.Append(", Token(" + GLM.K(this.token) + ")");
            stringBuilder.Append(", PkNum(" + this.qdl.ToString() + ")");
            base.b(stringBuilder);
            return stringBuilder.ToString();
        }
    }
    /// <summary>
    /// Retry packet without payload protection: after the header, everything except the last 16
    /// bytes is the token, and those 16 bytes are the integrity tag.
    /// </summary>
    internal sealed class GLi : GLB {
        public GLi() {
            this.T = 240;
        }

        public byte[] E() {
            return this.headerAndToken;
        }

        public byte[] t() {
            return this.token;
        }

        public byte[] W() {
            return this.integrityTag;
        }

        public override void Ok(Got writer, Goh crypto) {
            this.D(writer);
            writer.p(this.token);
            writer.p(this.integrityTag);
            this.c = writer.K();
        }

        public override void On(Got reader, Goh crypto) {
            int start = reader.K();
            this.b(reader);
            this.token = reader.dC(reader.I() - 16);
            // Keeps the raw bytes from start through the token, without the tag, and returns them
            // through E().
            this.headerAndToken = reader.C(start, reader.K() - start);
            this.integrityTag = reader.v();
            this.c = (reader.K() - start);
        }

        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("[RETRY      ] ");
            this.I(stringBuilder);
            stringBuilder.Append(", Token(" + GLM.K(this.token) + ")");
            return stringBuilder.ToString();
        }
        
		private byte[] headerAndToken = GFe.X;
		private byte[] token = GFe.X;
		private byte[] integrityTag = GFe.X;
    }
    /// <summary>
    /// Handshake packet, sealed with crypto.D() and opened with crypto.I().
    /// </summary>
    internal sealed class GLF : GLB {
        public GLF() {
            this.T = 224;
        }

        public override int Ai() {
            return 1;
        }

        public override void Ok(Got writer, Goh crypto) {
            int start = writer.K();
            this.D(writer);
            this.E(writer, start, crypto.D());
            this.c = writer.K() - start;
        }

        public override void On(Got reader, Goh crypto) {
            int start = reader.K();
            this.b(reader);
            try {
                // crypto.wb() runs before decryption; a failure there is reported as a GFF that
                // names the handshake keys.
                crypto.wb();
            } catch (Exception ex) {
                throw new GFF("Failed to compute handshake keys: " + GFF.j(ex));
            }
            this.M(reader, start, crypto.I());
            this.c = reader.K() - start;
        }
        
        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("[HANDSHAKE  ] ");
            this.I(stringBuilder);
            stringBuilder.Append(", PkNum(" + this.qdl.ToString() + ")");
            base.b(stringBuilder);
            return stringBuilder.ToString();
        }
    }
    /// <summary>
    /// 0-RTT packet, sealed with crypto.M() and opened with crypto.K().
    /// </summary>
    internal sealed class GLC : GLB {
        public GLC() {
            this.T = 208;
        }

        public override int Ai() {
            return 2;
        }

        public override void Ok(Got writer, Goh crypto) {
            int start = writer.K();
            this.D(writer);
            this.E(writer, start, crypto.M());
            this.c = writer.K() - start;
        }

        public override void On(Got reader, Goh crypto) {
            int start = reader.K();
            this.b(reader);
            this.M(reader, start, crypto.K());
            this.c = reader.K() - start;
        }

        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("[0-RTT      ] ");
            this.I(stringBuilder);
            stringBuilder.Append(", PkNum(" + this.qdl.ToString() + ")");
            base.b(stringBuilder);
            return stringBuilder.ToString();
        }
    }
    /// <summary>
    /// Short-header packet: first byte, then a destination id with no length field, then a
    /// protected payload. The reader takes exactly 8 id bytes.
    /// </summary>
    internal sealed class GLu : GLe {
        public GLu() {
            this.T = 64;
        }

        public override int Ai() {
            return 2;
        }

        public void b(byte[] destinationId) {
            this.h = destinationId;
        }

        public override void Ok(Got writer, Goh crypto) {
            int start = writer.K();
            // Bit 2 of the first byte is set from crypto.E(); ToString shows it as the key-phase
            // bit.
            this.T |= crypto.E() << 2;
            writer.a(this.T);
            writer.p(this.h);

            // A failure in crypto.wD() is ignored on write but becomes GFF on read.
            try {
                crypto.wD();
            } catch (Exception) {
            }
            
            this.I(writer, start, crypto.t());
            this.c = (writer.K() - start);
        }

        public override void On(Got reader, Goh crypto) {
            int start = reader.K();
            this.T = (reader.H() & 255);
            this.h = reader.dC(8);
            
            try {
                crypto.wD();
            } catch (Exception ex) {
                throw new GFF("Failed to compute app keys: " + GFF.j(ex));
            }
            Goi keys = crypto.f();
            // The remaining length is taken before K consumes the packet-number bytes, so it
            // includes them, as b expects when it subtracts their length.
            int length = reader.I();
            try {
                // Header protection comes off first because the key choice below needs the packet
                // number and the key-phase bit.
                this.K(reader, start, keys);
                
                // While crypto.p() holds, crypto.wt() is called once aps.C() reaches crypto.o();
                // before that, packets numbered below crypto.N() use keys from crypto.S().
                // Otherwise a key-phase bit that differs from crypto.E() triggers crypto.wI() and
                // crypto.p(qdl, bit), and the keys are fetched again.
                if (crypto.p()) {
                    if (aps.C() >= crypto.o()) {
                        crypto.wt();
                    } else {
                        if (this.qdl < crypto.N())
                            keys = crypto.S();
                    }
                } else {
                    if (((this.T & 4) >> 2) != crypto.E()) {
                        crypto.wI();
                        crypto.p(this.qdl, (this.T & 4) >> 2);
                        keys = crypto.f();
                    }
                }
                this.b(reader, start, length, keys);
            } catch (Exception ex) {
                // Any failure during unmasking, key choice or decryption is wrapped in GFF.
                throw new GFF(ex);
            }
            
            this.c = reader.K() - start;
        }

        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("[APP        ] ");
            stringBuilder.Append("PkNum(" + this.qdl.ToString() + ") ");
            stringBuilder.Append("KeyPhaseBit(" + ((this.T & 4) >> 2).ToString() + ")");
            base.b(stringBuilder);
            return stringBuilder.ToString();
        }

		protected internal byte[] h = GFe.X;
    }
}
