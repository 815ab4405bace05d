/*
 * Parses, writes and describes a QUIC connection close frame in two forms, chosen by FrameType:
 * type 28 carries an error code, the frame type that failed and a reason, while every other type
 * is written as 29 without the frame type field. ReadPayload and WritePayload move the same fields
 * through VarIntBuffer, and ToString uses GetErrorDescription only when there are no reason bytes.
 */
namespace BlobStorage
{
	// A Connection Close Frame.
	internal sealed class ConnectionCloseFrame : Frame
	{

		public ConnectionCloseFrame(int frameType)
		{
			this.FrameType = frameType;
		}

		/// <summary>
		/// failFrameType goes into FrameType2, which only the type-28 form writes.
		/// </summary>
		public ConnectionCloseFrame(int frameType, long errCode, string reasonStr, int failFrameType)
		{
			this.FrameType = frameType;
			this.ErrorCode = errCode;
			this.FrameType2 = failFrameType;
			this.ReasonPhrase = ByteSlicer.ToUtf8Bytes(reasonStr);
		}
		public override void ReadPayload(VarIntBuffer r)
		{
			// The fields are read in the same order WritePayload writes them: error code, then the
			// failed frame type only for type 28, then the length-prefixed reason.
			this.ErrorCode = r.GetLength();
			if (this.FrameType == 28)
			{
				this.FrameType2 = (int)r.GetLength();
			}
			long len = r.GetLength();
			// A negative or oversized length, such as 50 with only 20 bytes left, throws before
			// any bytes are read.
			if (len < 0L || len > r.GetRemaining())
				throw new MailProtocolException("Invalid reason phrase length");
			this.ReasonPhrase = r.ReadBytes((int)len);
		}
		public override void WritePayload(VarIntBuffer m)
		{
			// Every type other than 28 is sent as 29, so FrameType2 is dropped for those frames.
			if (this.FrameType != 28)
			{
				m.WriteByteValue(29);
				m.WriteVarInt(this.ErrorCode);
				m.WriteLengthPrefixedBytes2(this.ReasonPhrase);
			}
			else
			{
				m.WriteByteValue(28);
				m.WriteVarInt(this.ErrorCode);
				m.WriteVarInt(this.FrameType2);
				m.WriteLengthPrefixedBytes2(this.ReasonPhrase);
			}
		}
		public override bool IsAckEliciting()
		{
			return false;
		}
		public string GetErrorDescription()
		{
			// Reason bytes come first; text based on the error code is used only for type 28, and
			// a frame of any other type with no reason gets the fixed default.
			if (this.ReasonPhrase != null && this.ReasonPhrase.Length != 0)
				return ByteSlicer.BytesToString(this.ReasonPhrase);
			else if (this.FrameType != 28)
				return "No error description";
			else if (this.ErrorCode >= 256L && this.ErrorCode <= 511L)
			{
				// Codes 256 through 511 pass their offset from 256 to AlertName, so code 296 looks
				// up 40.
				return HostNameMatcher.AlertName((int)(this.ErrorCode - 256L), true);
			}
			else if (this.ErrorCode == 0L)
				return "No error";
			else if (this.ErrorCode == 1L)
				return "Implementation error";
			else if (this.ErrorCode == 2L)
				return "Server refuses a connection";
			else if (this.ErrorCode == 3L)
				return "Flow control error";
			else if (this.ErrorCode == 4L)
				return "Too many streams opened";
			else if (this.ErrorCode == 5L)
				return "Frame received in invalid stream state";
			else if (this.ErrorCode == 6L)
				return "Change to final size";
			else if (this.ErrorCode == 7L)
				return "Frame encoding error";
			else if (this.ErrorCode == 8L)
				return "Error in transport parameters";
			else if (this.ErrorCode == 9L)
				return "Too many connection IDs received";
			else if (this.ErrorCode == 10L)
				return "Generic protocol violation";
			else if (this.ErrorCode == 11L)
				return "Invalid Token received";
			else if (this.ErrorCode == 12L)
				return "Application error";
			else if (this.ErrorCode == 13L)
				return "CRYPTO data buffer overflowed";
			else if (this.ErrorCode == 14L)
				return "Invalid packet protection update";
			else if (this.ErrorCode == 15L)
				return "Excessive use of packet protection keys";
			else if (this.ErrorCode == 16L)
				return "No viable network path exists";
			else
				return "Unknown QUIC error";
		}
		public override string ToString()
		{
			var s = "CONN_CLOSE(" + (this.FrameType == 28 ? "QUIC" : "Application") + "): (ErrCode: " + this.ErrorCode.ToString();
			// A FrameType2 of zero is treated as absent and left out.
			if (this.FrameType2 > 0)
			{
				s += ", FrameType: " + this.FrameType2.ToString();
			}
			if (this.ReasonPhrase != null && this.ReasonPhrase.Length != 0)
			{
				s += ", Reason: " + ByteSlicer.BytesToString(this.ReasonPhrase);
			}
			else
			{
				s += " Description: " + this.GetErrorDescription();
			}
			s += ")";
			return s;
		}

		public long ErrorCode;
		public int FrameType2;
		public byte[] ReasonPhrase;
	}
}
