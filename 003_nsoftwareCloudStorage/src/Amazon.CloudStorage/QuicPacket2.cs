/*
 * Parses and builds protected QUIC packets. ParsePacket tests the flags value htpf to choose a
 * subclass for version negotiation, initial, 0-RTT, handshake, retry or short-header packets. The
 * subclass's ReadFrom reads its header, and the protected types then call the shared base helpers,
 * which unmask the header, widen the packet number and decrypt the frames. WriteTo runs the
 * reverse path: write the header, serialize the frames, write the truncated packet number,
 * encrypt, and apply header protection last. Flags is shared state: unmasking rewrites it, and the
 * packet-number length and key-phase bits are read from it afterwards, so the order of these steps
 * matters.
 */
using System;
using System.Text;

namespace BlobStorage {
    /// <summary>
    /// Base class for all the different types of Packets.
    /// </summary>
    internal class QuicPacket2 {
        /// <summary>
        /// Bit 0x80 marks a long header, and the long types are compared on the top four bits:
        /// INITIAL 192 is 0xC0 and ONE_RTT 64 is 0x40. VERSION_NEG has the same value 128 as
        /// HEADER_FORM_LONG, so the parsers tell it apart only by the zero version check.
        /// </summary>
        protected internal const int HEADER_FORM_LONG = 128;
        protected internal const int VERSION_NEG = 128;
        protected internal const int INITIAL = 192;
        protected internal const int ZERO_RTT_PROTECTED = 208;
        protected internal const int HANDSHAKE = 224;
        protected internal const int RETRY = 240;
        protected internal const int ONE_RTT = 64;

        /// <summary>
        /// Starts as a long-header value. Subclass constructors overwrite it with their type, and
        /// reading, writing and unmasking later add or strip the packet-number length bits and the
        /// key-phase bit in place.
        /// </summary>
        protected internal int Flags = HEADER_FORM_LONG;
        protected internal long PacketNumber = 0;
        protected internal ObjectList Frames = null;
        /// <summary>
        /// Stays -1 until ReadFrom or WriteTo sets it.
        /// </summary>
        protected internal int PayloadLength = -1;

        public int GetFlags() {
            return Flags;
        }

        public long GetPacketNumber() {
            return PacketNumber;
        }

        public void SetPacketNumber(long pkNum) {
            PacketNumber = pkNum;
        }

        // Returns the number of frames contained in the packet.
        public int GetFrameCount() {
            return Frames == null ? 0 : Frames.Count;
        }

        // Returns the serialized size in bytes of the packet.
        public int GetPayloadLength() {
            return PayloadLength;
        }

        public ObjectList GetFrames() {
            return Frames;
        }

        // Returns whether the 'Header Form' bit of this packet is set.
        public bool IsLongHeader() {
            // Short-header packets such as ONE_RTT (64) lack this bit, so they return false. The
            // header protection code uses this result to mask four or five low flag bits.
            return (Flags & HEADER_FORM_LONG) == HEADER_FORM_LONG;
        }

        public void AddFrame(Frame2 f) {
            if (Frames == null) Frames = new ObjectList();
            Frames.Add(f);
        }

        /// <summary>
        /// Stays -1 here. InitialPacket2 uses 0, HandshakePacket2 uses 1, and both ZeroRttPacket2
        /// and ShortHeaderPacket2 use 2.
        /// </summary>
        public virtual int GetSpaceId() { // level
            return -1;
        }

        // Returns whether the packet contains any frames that could generate an ACK Frame.
        public bool HasAckElicitingFrame() {
            // A null Frames list counts as having no frames, so a packet with nothing added
            // returns false.
            for (int i = 0; Frames != null && i < Frames.Count; i++) {
                if (((Frame2)Frames[i]).IsAckEliciting()) return true;
            }
            return false;
        }

        // Returns whether the packet contains frames other than ACK and CONNECTION_CLOSE
        public virtual bool HasNonAckOrCloseFrames() {
            for (int i = 0; Frames != null && i < Frames.Count; i++) {
                Frame2 f = (Frame2)Frames[i];
                // The check is on the runtime type, so subclasses of AckFrame2 or
                // ConnectionCloseFrame2 are excluded too.
                if (!(f is AckFrame2) && !(f is ConnectionCloseFrame2)) return true;
            }
            return false;
        }

        // Gets the packet type
        public static int ReadHeaderType(VarIntBuffer2 buff) {
            // Must stay in step with ParsePacket, which repeats the same tests. With the long-form
            // bit set, a ver of zero means version negotiation whatever the other bits are.
            // Otherwise the top four bits choose the type: htpf 0xE1 masks to 0xE0, which is
            // HANDSHAKE.
            int cur = buff.U();
            int htpf = buff.J(cur)&0xFF;
            if ((htpf & HEADER_FORM_LONG)==HEADER_FORM_LONG) {
                int ver = buff.e(cur+1);
                if (ver == 0) {
                    return VERSION_NEG; 
                } else { // Long Header Packet
                    if ((htpf&0xF0)==INITIAL) {
                        return INITIAL;
                    } else if ((htpf&0xF0)==ZERO_RTT_PROTECTED) {
                        return ZERO_RTT_PROTECTED;
                    } else if ((htpf&0xF0)==HANDSHAKE) {
                        return HANDSHAKE;
                    } else if ((htpf&0xF0)==RETRY) {
                        return RETRY;
                    }
                }
            } else { // One-RTT Packet
                return ONE_RTT;
            }
            // Long-form values whose top four bits are 0x80, 0x90, 0xA0 or 0xB0 match no type and
            // end here with -1.
            return -1;
        }

        /// <summary>
        /// Each branch creates the matching subclass and lets its ReadFrom consume the packet from
        /// buff, so length, key and decryption failures surface from here as MailException.
        /// </summary>
        public static QuicPacket2 ParsePacket(VarIntBuffer2 buff, QuicConnection4 crypto) {
            int cur = buff.U();
            int htpf = buff.J(cur)&0xFF;
            if ((htpf & HEADER_FORM_LONG)==HEADER_FORM_LONG) {
                int ver = buff.e(cur+1);
                if (ver == 0) {
                    VersionNegotiationPacket2 ret = new VersionNegotiationPacket2(); // Version Negotiation Packet
                    ret.ReadFrom(buff, crypto);
                    return ret;
                } else { // Long Header Packet
                    if ((htpf&0xF0)==INITIAL) {
                        InitialPacket2 ret = new InitialPacket2(); // Initial Packet
                        ret.ReadFrom(buff, crypto);
                        return ret;
                    } else if ((htpf&0xF0)==ZERO_RTT_PROTECTED) {
                        ZeroRttPacket2 ret = new ZeroRttPacket2(); // 0-RTT Packet
                        ret.ReadFrom(buff, crypto);
                        return ret;
                    } else if ((htpf&0xF0)==HANDSHAKE) {
                        HandshakePacket2 ret = new HandshakePacket2(); // Handshake Packet
                        ret.ReadFrom(buff, crypto);
                        return ret;
                    } else if ((htpf&0xF0)==RETRY) {
                        RetryPacket2 ret = new RetryPacket2(); // Retry Packet
                        ret.ReadFrom(buff, crypto);
                        return ret;
                    }
                }
            } else { // One-RTT Packet
                ShortHeaderPacket2 ret = new ShortHeaderPacket2();
                ret.ReadFrom(buff, crypto);
                return ret;
            }
            // Returns null for the same unmatched long-form values for which ReadHeaderType gives
            // -1, so callers have to check for null.
            return null;
        }

        /// <summary>
        /// Parses a UDP datagram.
        /// </summary>
        /// <param name="buff">Reference to buffer of the UDP datagram.</param>
        /// <param name="crypto">Reference to the connection.</param>
        public virtual void ReadFrom(VarIntBuffer2 buff, QuicConnection4 crypto) {
        }

        /// <summary>
        /// Serializes this packet into buffer.
        /// </summary>
        /// <param name="buff"></param>
        /// <param name="crypto"></param>
        public virtual void WriteTo(VarIntBuffer2 buff, QuicConnection4 crypto) {
        }

        /// <summary>
        /// Decrypts the payload.
        /// </summary>
        /// <param name="buff">Reference to buffer of the UDP datagram.</param>
        /// <param name="pndOffset">Current offset in the datagram where the packet number are located.</param>
        /// <param name="crypto">Reference to the connection.</param>
        protected internal void ReadProtectedPayload(VarIntBuffer2 buff, int pndOffset, PacketKeys2 crypto) {
            // The length is checked before the try, so a bad length reports its own message.
            // Anything thrown while unmasking or decrypting, including ParsePayload's own length
            // check, is rewrapped as a parse failure.
            long len = buff.ReadVarInt();
            if (len < 0 || len > buff.c()) {
                throw new MailException("Invalid packet length: " + len);
            }
            int pktLength = (int)len;
            try {
                ParsePayload(buff, pndOffset, pktLength, crypto);
            } catch (Exception e) {
                throw new MailException("Failed to parse payload: " + MailException.DescribeError(e));
            }
        }

        // Removes header protection and reads the packet number.
        protected internal void ReadPacketNumber(VarIntBuffer2 buff, int pndOffset, PacketKeys2 crypto) {
            // Besides setting the number, unmasking rewrites Flags, so Flags & 3 and the key-phase
            // bit are reliable only after this call.
            PacketNumber = this.UnprotectPacketNumber(buff, pndOffset, crypto);
        }

        // Decrypts the payload and parses its frames.
        protected internal void DecryptPayload(VarIntBuffer2 buff, int pndOffset, int pktLength, PacketKeys2 crypto) {
            // The two low flag bits hold the packet-number length minus one, so a value of 1 means
            // two bytes. pktLength covers the packet number, the ciphertext and the 16-byte tag:
            // for pktLength 50 with a two-byte number, 32 bytes are ciphertext.
            int pndLen = (Flags&3) + 1;
            if (pktLength < pndLen + 16 || pktLength - pndLen > buff.c()) {
                throw new MailException("Invalid packet length: " + pktLength);
            }
            // The header bytes and the nonce built from the recovered packet number must both
            // match what the sender used, or TransformWithAad cannot check the tag.
            byte[] header = buff.U(pndOffset, buff.U() - pndOffset); // Packet Header
            byte[] nonce = BuildNonce(crypto.iv, PacketNumber); // iv || pn

            byte[] cipher = buff.ix(pktLength - pndLen - 16); // Ciphertext
            byte[] tag = buff.ix(16); // Auth Tag

            byte[] plain = crypto.TransformWithAad(cipher, header, nonce, tag);
            Frames = Frame2.ParseFrames(plain);
        }

        /// <summary>
        /// Encrypts the payload.
        /// <para>
        /// # Packet Payload (Client/Server) <para/>
        /// Packet Number (1..4 bytes) <para/>
        /// Frame(s) <para/>
        /// </para>
        /// </summary>
        /// <param name="buff">Reference to buffer of the UDP datagram being serialized.</param> 
        /// <param name="pndOffset">Current offset in the datagram where the packet number should be located.</param>
        /// <param name="crypto">Reference to the keys used to encrypt the payload.</param>
        protected internal void WriteWithLength(VarIntBuffer2 buff, int pndOffset, PacketKeys2 crypto) {
            // The length written before the payload counts the packet-number bytes, the frames and
            // the 16-byte tag: 40 bytes of frames with a 2-byte number gives 58. It has to be
            // written first, because ProtectPayload works out the same packet-number length from
            // the same inputs and appends the number and ciphertext after it.
            byte[] pld = SerializeFrames();
            int pktLength = pld.Length + GetPacketNumberLength(PacketNumber, crypto) + 16;
            buff.WriteVarInt(pktLength);
            try {
                ProtectPayload(buff, pndOffset, pld, crypto);
            } catch (Exception e) {
                throw new MailException(e);
            }

        }

        /// <summary>
        /// Encrypts the payload.
        /// <para>
        /// # Packet Payload (Client/Server) <para/>
        /// Packet Number (1..4 bytes) <para/>
        /// Frame(s) <para/>
        /// </para>
        /// </summary>
        /// <param name="buff">Reference to buffer of the UDP datagram being serialized.</param> 
        /// <param name="pndOffset">Current offset in the datagram where the packet number should be located.</param>
        /// <param name="crypto">Reference to the keys used to encrypt the payload.</param>
        protected internal void WriteWithoutLength(VarIntBuffer2 buff, int pndOffset, PacketKeys2 crypto) {
            // Used by ShortHeaderPacket2, whose header has no length field, so the packet number
            // and ciphertext follow the connection ID directly.
            byte[] pld = SerializeFrames();
            int pktLength = pld.Length + GetEncodedPacketNumberLength() + 16;
            try {
                ProtectPayload(buff, pndOffset, pld, crypto);
            } catch (Exception e) {
                throw new MailException(e);
            }

        }


        protected internal void AppendFrames(StringBuilder sb) {
            if (Frames != null && Frames.Count > 0) {
                for (int i=0;i<Frames.Count;i++) {
                    Frame2 f = (Frame2)Frames[i];
                    sb.Append(" "+f.ToString());
                }
            }
        }

        // Removes packet protection and parses the frames.
        private void ParsePayload(VarIntBuffer2 buff, int pndOffset, int pktLength, PacketKeys2 crypto) {
            // Does the same steps as ReadPacketNumber followed by DecryptPayload, in one call for
            // the long-header path through ReadProtectedPayload.
            PacketNumber = this.UnprotectPacketNumber(buff, pndOffset, crypto);
            				
            int pndLen = (Flags&3) + 1;
            if (pktLength < pndLen + 16 || pktLength - pndLen > buff.c()) {
                throw new MailException("Invalid packet length: " + pktLength);
            }
            byte[] header = buff.U(pndOffset, buff.U() - pndOffset); // Packet Header
            byte[] nonce = BuildNonce(crypto.iv, PacketNumber); // iv || pn

            byte[] cipher = buff.ix(pktLength - pndLen - 16); // Ciphertext
            byte[] tag = buff.ix(16); // Auth Tag

            byte[] plain = crypto.TransformWithAad(cipher, header, nonce, tag);
            Frames = Frame2.ParseFrames(plain);
        }

        /// <summary>
        /// # Packet Payload (Client/Server) <para/>
        /// Frame(s) <para/>
        /// </summary>
        private byte[] SerializeFrames() {
            // Frames are encoded in list order into a fresh buffer. Frames must be non-null here,
            // so a packet with no frames added cannot be written.
            VarIntBuffer2 buff = new VarIntBuffer2();
            for (int i=0;i<Frames.Count;i++) {
                Frame2 f = (Frame2)Frames[i];
                f.Encode(buff);
            }
            return buff.e();
        }

        // Encrypts the payload.
        private void ProtectPayload(VarIntBuffer2 buff, int pndOffset, byte[] pld, PacketKeys2 crypto) {
            // frameStart marks where the packet number begins. ApplyHeaderProtection later takes
            // its sample four bytes past it and masks the number bytes there.
            int frameStart = buff.U();
            int pndLen = this.GetPacketNumberLength(PacketNumber, crypto);
            // Only the low pndLen bytes of the number are written: PacketNumber 0x1234 with pndLen
            // 1 writes 0x34, and the reader rebuilds the rest in DecodePacketNumber.
            switch (pndLen) {
                case 1: buff.iN((int)(PacketNumber & 0xFF)); break;
                case 2: buff.iR((int)(PacketNumber & 0xFFFF)); break;
                case 3: buff.iB((int)(PacketNumber & 0xFFFFFF)); break;
                case 4: buff.iC(PacketNumber); break;
            }
            // The first byte is rewritten before the header bytes are copied, so the length bits
            // are included in the header used for encryption. For example, INITIAL 192 with a
            // two-byte number becomes 193.
            int htpf = Flags | (byte)(pndLen-1);
            buff.P(pndOffset, (byte)(htpf&0xFF)); // Update HeaderFormBit and PacketNumberLen
            
            byte[] header = buff.U(pndOffset, buff.U() - pndOffset); // Packet Header
            
            byte[] nonce = BuildNonce(crypto.iv, PacketNumber); // iv || pn
            byte[] cipher = crypto.TransformWithoutAad(pld, header, nonce);

            // Header protection has to come after this append, because its sample is taken from
            // the ciphertext.
            buff.T(cipher);

            // Header Protection			
            ApplyHeaderProtection(buff, pndOffset, frameStart, crypto);
        }

        // Returns packet number
        private long UnprotectPacketNumber(VarIntBuffer2 buff, int offset, PacketKeys2 crypto) {
            // The sample is 16 bytes starting four past the packet-number position, the same place
            // ApplyHeaderProtection sampled from, whatever the actual number length is.
            int pnOff = buff.U();
            byte[] sample = buff.U(pnOff + 4, 16); // Sample for HP
			
            byte[] htp_pn = crypto.EncryptPayload(sample); // First byte is htpf(Mask)

            // Removes mask from htpf
            if (IsLongHeader()) {
                // Long headers unmask the low four bits and short headers the low five. The five
                // bits include the key-phase bit that ShortHeaderPacket2 checks.
                Flags ^= (htp_pn[0] & 0x0F); // Long Header
            } else {
                Flags ^= (htp_pn[0] & 0x1F); // Short Header
            }
            // The unmasked flags are written back at offset, so the header later passed to
            // decryption matches the bytes the sender encrypted.
            buff.P(offset, (byte)(Flags & 0xFF));
	
            // Descrambles packet number
            int pndLen = (Flags & 3);
            pnOff = buff.U();
            // pndLen here is the raw two-bit field, so the loop unmasks pndLen+1 bytes with mask
            // bytes 1 onward. It must read Flags only after the unmasking above.
            for (int i=0;i<=pndLen;i++) {
                buff.P(pnOff + i, (byte)((buff.J(pnOff + i) ^ htp_pn[1 + i]) & 0xFF));
            }

            long id = 0;
            // Each value of the field picks a different read of the now-unmasked number, masked to
            // 8 or 16 bits in the first two cases.
            if (pndLen == 0) {
               id = buff.S()&0xFF;
            } else if (pndLen == 1) {
               id = buff.tM()&0xFFFF;
            } else if (pndLen == 2) {
               id = buff.tq();
            } else if (pndLen == 3) {
               id = buff.tj();
            }

            // The truncated value is widened against crypto.packetNumber; the byte count passed is
            // the field plus one.
            return DecodePacketNumber(id, pndLen+1, crypto);
        }

        private void ApplyHeaderProtection(VarIntBuffer2 buff, int pndOffset, int frmOffset, PacketKeys2 crypto) {
            // pndLen is taken before the first byte is masked. Reading it afterwards would give a
            // scrambled length and mask the wrong number of bytes.
            int htp = buff.J(pndOffset);
            int pndLen = htp & 3;

            byte[] sample = buff.U(frmOffset + 4, 16); // Sample for HP
            byte[] mask = crypto.EncryptPayload(sample);

            // Masks htp
            if (IsLongHeader()) {
                htp ^= (mask[0] & 0x0F);
            } else {
                htp ^= (mask[0] & 0x1F);
            }
            buff.P(pndOffset, (byte)(htp & 0xFF)); // Update HeaderFormBit and PacketNumberLen

            for (int i=0;i<=pndLen;i++) {
                buff.P(frmOffset + i, (byte)((buff.J(frmOffset + i) ^ mask[1 + i])&0xFF));
            }
        }

        // Protected Packet Number
        private int GetPacketNumberLength(long pn, PacketKeys2 crypto) {
            // The distance from crypto.packetNumber is doubled, its bit count is taken, and that
            // count is rounded up to whole bytes; pn+1 is used when crypto.packetNumber is
            // negative. For pn 300 with a negative crypto.packetNumber, id is 602, which has ten
            // bits, so two bytes are used. For pn 5 and crypto.packetNumber 3, id is 4, which has
            // three bits, so one byte is used.
            long id = 2 * (crypto.packetNumber >= 0 ? pn - crypto.packetNumber : pn+1);
            int bc = 1;
            while (id > 1) {
                id >>= 1;
                bc++;
            }
            return (bc + 7) / 8;
        }

        private long DecodePacketNumber(long pn, int pndLen, PacketKeys2 crypto) {
            int shift = pndLen * 8;
            // The candidate keeps the high bits of expId and puts pn in the low pndLen bytes, then
            // moves one window up or down to land within half a window of expId. With one byte and
            // crypto.packetNumber 299 (expId 300), pn 46 gives 302 unchanged. pn 240 gives 496,
            // which is above 428, so 240 is returned.
            long expId = crypto.packetNumber + 1;
            long window = (long)1 << shift;
            long halfWin = window / 2;
            long mask = window - 1;
            long candidateId = (expId & ~mask) | pn;
            // The bound 0x4000000000000000, which is 2^62, stops the upward move from going past
            // that limit.
            if ((candidateId <= expId - halfWin) && candidateId < (0x4000000000000000 - window)) {
                return candidateId + window;
            } else if (candidateId > expId + halfWin) {
                return candidateId - window;
            }
            return candidateId;
        }

        private byte[] BuildNonce(byte[] iv, long pn) {
            // v has the iv's length. StringUtil.L receives pn along with the last eight positions
            // of v, and then every byte is XORed with iv, so the nonce differs for each packet
            // number.
            byte[] v = new byte[iv.Length];

            StringUtil.L(pn, v, v.Length - 8, 8);

            for (int i=0;i<v.Length;i++) v[i] ^= iv[i];
            return v;
        }
			
        private int GetEncodedPacketNumberLength() {
            // Numbers up to 0xFF give 1, up to 0xFFFF give 2, up to 0xFFFFFF give 3 and up to
            // 0xFFFFFFFF give 4; anything larger gives -1.
            if (PacketNumber <= 0xFF) {
                return 1;
            } else if (PacketNumber <= 0xFFFF) {
                return 2;
            } else if (PacketNumber <= 0xFFFFFF) {
                return 3;
            } else if (PacketNumber <= 0xFFFFFFFFL) {
                return 4;
            }
            return -1;
        }
    }


    internal class LongHeaderPacket2 : QuicPacket2 {
        /// <summary>
        /// Holds the 32-bit header field that AppendHeaderInfo prints as Ver.
        /// </summary>
        protected internal long LongPacketNumber = 0;
        protected internal byte[] DestConnectionId = Defaults.bbw;
        protected internal byte[] SrcConnectionId = Defaults.bbw;

        public byte[] GetSrcConnectionId() {
            return SrcConnectionId;
        }

        public byte[] GetDestConnectionId() {
            return DestConnectionId;
        }

        public void UpdatePacketNumber(long v) {
            LongPacketNumber = v;
        }

        public void SetSrcConnectionId(byte[] cIDs) {
            SrcConnectionId = cIDs;
        }

        public void SetDestConnectionId(byte[] cIDs) {
            DestConnectionId = cIDs;
        }
        
        /// <summary>
        /// Reads the flags, then the 32-bit field into LongPacketNumber, then two connection IDs,
        /// each after a one-byte length. A zero length keeps Defaults.bbw rather than reading
        /// bytes. WriteLongHeader writes the same fields in the same order.
        /// </summary>
        protected internal void ReadLongHeader(VarIntBuffer2 buff) {
            Flags = buff.S()&0xFF;
            LongPacketNumber = buff.tj()&0xFFFFFFFF;
            int len = buff.S()&0xFF;
            if (len==0) DestConnectionId = Defaults.bbw; else DestConnectionId = buff.ix(len);
            len = buff.S()&0xFF;
            if (len==0) SrcConnectionId = Defaults.bbw; else SrcConnectionId = buff.ix(len);
        }

        protected internal void WriteLongHeader(VarIntBuffer2 buff) {
            buff.iN(Flags);
            buff.iC(LongPacketNumber);
            buff.iN(DestConnectionId.Length);
            buff.T(DestConnectionId);
            buff.iN(SrcConnectionId.Length);
            buff.T(SrcConnectionId);
        }

        protected internal void AppendHeaderInfo(StringBuilder sb) {
            sb.Append("Ver(0x"+StringUtil.XE(LongPacketNumber, 4)+"), Src("+TokenUtil.ToHex(SrcConnectionId)+"), Dest("+TokenUtil.ToHex(DestConnectionId)+")");
        }
    }

    /// <summary>
    /// Carries a plain list of 32-bit entries after the long header, with no packet number and no
    /// encryption.
    /// </summary>
    internal sealed class VersionNegotiationPacket2 : LongHeaderPacket2 {
        private long[] SupportedVersions = null;

        public VersionNegotiationPacket2() {
        }

        public override void WriteTo(VarIntBuffer2 out1, QuicConnection4 crypto) {
            WriteLongHeader(out1);
            for (int i=0; i<SupportedVersions.Length; i++) out1.iC(SupportedVersions[i]);
            PayloadLength = out1.U();
        }

        public override void ReadFrom(VarIntBuffer2 in1, QuicConnection4 crypto) {
            ReadLongHeader(in1);	
            // The array size is buff.c() divided by 4, so a value of 10 yields two entries and the
            // leftover bytes are not read.
            SupportedVersions = new long[in1.c()/4];
            for (int i=0; i<SupportedVersions.Length; i++) SupportedVersions[i] = in1.tj()&0xFFFFFFFF;
            PayloadLength = in1.U();
        }

        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            sb.Append("[VERSION_NEG] ");
            AppendHeaderInfo(sb);
            sb.Append(", SupportedVers(");
            for (int i=0;i<SupportedVersions.Length;i++) {
                sb.Append(i>0?", ":"");
                sb.Append(StringUtil.XE(SupportedVersions[i], 4));
            }
            sb.Append(")");
            return sb.ToString();

        }
    }

    /// <summary>
    /// Written with client initial keys and read with server initial keys. A length-prefixed token
    /// comes before the protected payload.
    /// </summary>
    internal sealed class InitialPacket2 : LongHeaderPacket2 {
        private byte[] token = Defaults.bbw; // Initial Token

        public InitialPacket2() {
            Flags = INITIAL;
        }

        public void SetToken(byte[] val) {
            token = val;
        }

        public override int GetSpaceId() {
            return 0;
        }

        public override void WriteTo(VarIntBuffer2 out1, QuicConnection4 crypto) {
            // start is both the packet's first byte and pndOffset, so the length bits go into the
            // flags byte at start, and the header that gets protected begins there.
            int start = out1.U();
            WriteLongHeader(out1); // Serialize headers and pktNum

            out1.WriteLengthPrefixedBytes(token);

            // Encrypts the payload and protects packet number
            base.WriteWithLength(out1, start, crypto.GetClientInitialKeys());

            PayloadLength = out1.U() - start; // Total length of packet
        }

        public override void ReadFrom(VarIntBuffer2 in1, QuicConnection4 crypto) {
            int start = in1.U();
            ReadLongHeader(in1); // Parse headers and pktNum

            long pesLen = in1.ReadVarInt();
            // A token length below zero or above buff.c() is rejected before any bytes are read.
            if (pesLen < 0 || pesLen > in1.c()) {
                throw new MailException("Invalid token length: " + pesLen);
            }
            token = in1.ix((int)pesLen);
            
            // Decrypts the payload and unprotects the packet number
            base.ReadProtectedPayload(in1, start, crypto.GetServerInitialKeys());
            PayloadLength = in1.U() - start; // Total length of packet
        }

        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            sb.Append("[INITIAL    ] ");
            AppendHeaderInfo(sb);
            sb.Append(", Token("+TokenUtil.ToHex(token)+")");
            sb.Append(", PkNum("+PacketNumber+")");
            AppendFrames(sb);
            return sb.ToString();
        }
    }

    /// <summary>
    /// Has no encrypted payload: the token fills everything between the header and a final 16-byte
    /// integrity tag.
    /// </summary>
    internal sealed class RetryPacket2 : LongHeaderPacket2 {
        private byte[] header = Defaults.bbw;
        private byte[] token = Defaults.bbw;
        private byte[] integrityTag = Defaults.bbw;	// Retry integrity tag
        public RetryPacket2() {
            Flags = RETRY;
        }

        public byte[] GetPseudoHeader() {
            return header;
        }

        public byte[] GetToken() {
            return token;
        }

        public new void SetSrcConnectionId(byte[] val) {
            token = val;
        }

        public new byte[] HasAckElicitingFrame() {
            return integrityTag;
        }

        public override void WriteTo(VarIntBuffer2 buff, QuicConnection4 crypto) {
            WriteLongHeader(buff); // Serialize header and version
            buff.T(token);

            buff.T(integrityTag);
            PayloadLength = buff.U();
        }

        public override void ReadFrom(VarIntBuffer2 buff, QuicConnection4 crypto) {
            int start = buff.U();
            ReadLongHeader(buff); // Parse header and version

            // Fewer than 16 remaining bytes cannot hold the tag, so the packet is rejected.
            if (buff.c() < 16) {
                throw new MailException("Invalid retry packet length: " + buff.c());
            }
            // The token takes all but the last 16 bytes. header then copies the bytes from start
            // through the end of the token, which GetPseudoHeader returns, and what remains goes
            // to integrityTag through buff.W().
            token = buff.ix(buff.c()-16);
            header = buff.U(start, buff.U()-start); // Header
            integrityTag = buff.W();
			
            PayloadLength = buff.U() - start;
        }

        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            sb.Append("[RETRY      ] ");
            AppendHeaderInfo(sb);
            sb.Append(", Token("+TokenUtil.ToHex(token)+")");
            return sb.ToString();
        }
    }

    /// <summary>
    /// Written with client traffic keys and read with server traffic keys. EnsureTrafficKeys must
    /// succeed before the payload can be unmasked.
    /// </summary>
    internal sealed class HandshakePacket2 : LongHeaderPacket2 {

        public HandshakePacket2() {
            Flags = HANDSHAKE;
        }

        public override int GetSpaceId() {
            return 1;
        }

        public override void WriteTo(VarIntBuffer2 out1, QuicConnection4 crypto) {
            int start = out1.U();
            WriteLongHeader(out1);

            // Encrypts the payload and protects packet number
            base.WriteWithLength(out1, start, crypto.GetClientTrafficKeys());
            PayloadLength = out1.U()-start;
        }

        public override void ReadFrom(VarIntBuffer2 in1, QuicConnection4 crypto) {
            int start = in1.U();
            ReadLongHeader(in1);	// Parse headers and pktNum

            // A key derivation failure is rewrapped as MailException with a message about
            // handshake keys.
            try {
                crypto.EnsureTrafficKeys();
            } catch (Exception e) {
                throw new MailException("Failed to compute handshake keys: "+MailException.DescribeError(e));
            }

            // Decrypts the payload and unprotects the packet number
            base.ReadProtectedPayload(in1, start, crypto.GetServerTrafficKeys());
            PayloadLength = in1.U()-start;
        }
        
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            sb.Append("[HANDSHAKE  ] ");
            AppendHeaderInfo(sb);
            sb.Append(", PkNum("+PacketNumber+")");
            AppendFrames(sb);
            return sb.ToString();
        }
    }

    /// <summary>
    /// Shares space id 2 with short-header packets.
    /// </summary>
    internal sealed class ZeroRttPacket2 : LongHeaderPacket2 {
        public ZeroRttPacket2() {
            Flags = ZERO_RTT_PROTECTED;
        }

        public override int GetSpaceId() {
            return 2;
        }

        public override void WriteTo(VarIntBuffer2 out1, QuicConnection4 crypto) {
            int start = out1.U();
            WriteLongHeader(out1);

            // Encrypts the payload and protects packet number
            base.WriteWithLength(out1, start, crypto.GetEarlyKeys());
            PayloadLength = out1.U()-start; // Total length of packet
        }

        public override void ReadFrom(VarIntBuffer2 in1, QuicConnection4 crypto) {
            int start = in1.U();
            ReadLongHeader(in1); // Parse headers and pktNum

            // Decrypts the payload and unprotects the packet number
            base.ReadProtectedPayload(in1, start, crypto.GetEarlyKeysForWrite());
            PayloadLength = in1.U()-start; // Total length of packet

        }

        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            sb.Append("[0-RTT      ] ");
            AppendHeaderInfo(sb);
            sb.Append(", PkNum("+PacketNumber+")");
            AppendFrames(sb);
            return sb.ToString();
        }
    }

    /// <summary>
    /// Short-header packet: a flags byte, the destination connection ID, then the protected packet
    /// number and payload. It has no length field, so it runs to the end of the datagram.
    /// </summary>
    internal sealed class ShortHeaderPacket2 : QuicPacket2 {
        protected internal byte[] ShortDestConnectionId = Defaults.bbw;
        public ShortHeaderPacket2() {
            Flags = ONE_RTT;
        }

        public override int GetSpaceId() {
            return 2;
        }

        public void SetDestConnectionId(byte[] val) {
            ShortDestConnectionId = val;
        }

        public override void WriteTo(VarIntBuffer2 buff, QuicConnection4 crypto) {
            int start = buff.U();
            // The key phase goes into bit 2, so phase 1 on ONE_RTT 64 gives 68. It is set before
            // the flags are written, so it is part of the header bytes used when protecting.
            Flags |= (crypto.GetKeyPhase() << 2);

            buff.iN(Flags);
            buff.T(ShortDestConnectionId);
            try {
                crypto.EnsureUpdateKeys();
            } catch (Exception) {
            }
            // Encrypts the payload and protects packet number
            WriteWithoutLength(buff, start, crypto.GetClientUpdateKeys());
            PayloadLength = buff.U() - start;
        }

        public override void ReadFrom(VarIntBuffer2 buff, QuicConnection4 crypto) {
            int start = buff.U();
            Flags = buff.S()&0xFF; // Parses htpf
            // The header carries no length for the connection ID, so exactly eight bytes are taken
            // here.
            ShortDestConnectionId = buff.ix(8);
			
            try {
                crypto.EnsureUpdateKeys();
            } catch (Exception e) {
                throw new MailException("Failed to compute app keys: "+MailException.DescribeError(e));
            }

            PacketKeys2 c0 = crypto.GetServerUpdateKeys();

            // Everything buff.c() reports is treated as this packet's packet number, ciphertext
            // and tag.
            int pktLength = buff.c();

            try {
                // Unprotects the packet number
                ReadPacketNumber(buff, start, c0);

                // Runs after ReadPacketNumber, because the key-phase bit in Flags is unmasked only
                // there.
                if (crypto.IsKeyUpdating()) { // Initiating key update
                    // Once the deadline passes, the update ends and the current keys are used.
                    // Before the deadline, packets numbered below the update point are decrypted
                    // with the previous keys.
                    if (Clock.a() >= crypto.GetKeyUpdateDeadline()) {
                        crypto.EndKeyUpdate(); // Key update period has elapsed
                    } else {
                        // See https://quicwg.org/base-drafts/draft-ietf-quic-tls.html#rfc.section.6.5
                        c0 = (this.PacketNumber < crypto.GetKeyUpdatePacketNumber()) ? crypto.GetPreviousKeys() : c0; // Keeps previous key for packets received close to the key phase boundary
                    }
                } else if (((Flags & 4) >> 2) != crypto.GetKeyPhase()) {
                    // If the phase bit differs from the local phase outside an update period, the
                    // peer changed keys. The keys rotate, the update starts at this packet number,
                    // and c0 is fetched again so this packet decrypts with the new keys.
                    crypto.RotateKeys(); // Clears stored packet protection keys because they have since been updated by the peer
                    crypto.StartKeyUpdate(PacketNumber, ((Flags & 4) >> 2)); // Updates keys when we detect that server initiated key update
                    c0 = crypto.GetServerUpdateKeys();
                }

                // Decrypts the payload
                DecryptPayload(buff, start, pktLength, c0);
            } catch (Exception e) {
                throw new MailException(e);
            }

            PayloadLength = buff.U() - start;
        }

        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            sb.Append("[APP        ] ");
            sb.Append("PkNum("+PacketNumber+") ");
            sb.Append("KeyPhaseBit("+((Flags & 4)>>2)+")");
            AppendFrames(sb);
            return sb.ToString();
        }
    }
}
