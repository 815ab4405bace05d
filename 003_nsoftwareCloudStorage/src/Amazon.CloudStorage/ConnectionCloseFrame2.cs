/*
 * Encodes, decodes and describes a connection close frame in two layouts: CONNECTION_CLOSE, which
 * also carries the type of the frame that caused the error, and APPLICATION_CLOSE, which does not.
 * FrameType must be set by a constructor before Decode runs, because Decode uses it to decide
 * whether that extra field is present. GetErrorDescription and ToString turn the error code or
 * reason bytes into readable text.
 */
namespace BlobStorage {
    internal sealed class ConnectionCloseFrame2 : Frame2 {
        private const int CONNECTION_CLOSE = 28;
        private const int APPLICATION_CLOSE = 29;

        public long ErrorCode;
        public int FrameType3;
        public byte[] ReasonPhrase;

        /// <summary>
        /// Used before Decode; t picks the layout Decode expects, since Decode reads no type
        /// itself.
        /// </summary>
        public ConnectionCloseFrame2(int t) {
            this.FrameType = t; // CONNECTION_CLOSE or APPLICATION_CLOSE
        }

        public ConnectionCloseFrame2(int t, long err, string desc, int frame) {
            FrameType = t;
            ErrorCode = err;
            FrameType3 = frame;
            ReasonPhrase = StringUtil.PA(desc);
        }

        public override void Decode(VarIntBuffer2 buff) {
            ErrorCode = buff.ReadVarInt();
            if (FrameType == CONNECTION_CLOSE) {
                FrameType3 = (int)buff.ReadVarInt();
            }
            long len = buff.ReadVarInt();
            // A negative or oversized length from the wire is rejected before the cast to int and
            // the read, so a malformed frame raises MailException instead of reading past
            // buff.c().
            if (len < 0 || len > buff.c()) {
                throw new MailException("Invalid reason phrase length: " + len);
            }
            ReasonPhrase = buff.ix((int)len);
        }

        public override void Encode(VarIntBuffer2 buff) {
            // Both layouts write their own type constant, the error code and the length-prefixed
            // reason. Only the CONNECTION_CLOSE branch adds FrameType3 between them, which matches
            // what Decode reads.
            if (FrameType == APPLICATION_CLOSE) {
                buff.iN(APPLICATION_CLOSE);
                buff.WriteVarInt(ErrorCode);
                buff.WriteLengthPrefixedBytes(ReasonPhrase);
            } else {
                buff.iN(CONNECTION_CLOSE);
                buff.WriteVarInt(ErrorCode);
                buff.WriteVarInt(FrameType3);
                buff.WriteLengthPrefixedBytes(ReasonPhrase);
            }
        }

        /// <summary>
        /// Returning false means a packet holding only ACK-free frames like this one is reported
        /// false by HasAckElicitingFrame.
        /// </summary>
        public override bool IsAckEliciting() {
            return false;
        }

        public string GetErrorDescription() {
            // A non-empty reason phrase always wins over the code table. An application close with
            // no phrase never gets a code lookup.
            if (ReasonPhrase!= null && ReasonPhrase.Length > 0) return StringUtil.Pe(ReasonPhrase);

            if (FrameType != CONNECTION_CLOSE) return "No error description";

            // Codes 256 through 511 are offset by 256 before the lookup, so code 296 is passed as
            // 40.
            if (ErrorCode >= 256 && ErrorCode <= 511) {
                return ProtocolConstants.H((int)(ErrorCode - 256), true); // GetTLSAlertDesc
            }

            // Codes 0 to 16 have fixed texts. Any other value outside 256 to 511, including a
            // negative one, falls to the default.
            switch(ErrorCode) {
                case 0: return "No error";
                case 1: return "Implementation error";
                case 2: return "Server refuses a connection";
                case 3: return "Flow control error";
                case 4: return "Too many streams opened";
                case 5: return "Frame received in invalid stream state";
                case 6: return "Change to final size";
                case 7: return "Frame encoding error";
                case 8: return "Error in transport parameters";
                case 9: return "Too many connection IDs received";
                case 10: return "Generic protocol violation";
                case 11: return "Invalid Token received";
                case 12: return "Application error";
                case 13: return "CRYPTO data buffer overflowed";
                case 14: return "Invalid packet protection update";
                case 15: return "Excessive use of packet protection keys";
                case 16: return "No viable network path exists";
                default: return "Unknown QUIC error";
            };
        }

        public override string ToString() {
            string str = "CONN_CLOSE(" + (FrameType==CONNECTION_CLOSE ? "QUIC" : "Application") + "): (ErrCode: "+ErrorCode;
            // A FrameType3 of zero or less is left out, so an error raised by frame type 0 shows
            // no FrameType part.
            if (FrameType3 > 0) {
                str = str + ", FrameType: " + FrameType3;
            }
            if (ReasonPhrase != null && ReasonPhrase.Length > 0) {
                str = str + ", Reason: " + StringUtil.Pe(ReasonPhrase);
            } else {
                str = str + " Description: " + GetErrorDescription();
            }
            str = str + ")";
            return str;
        }
    }
}
