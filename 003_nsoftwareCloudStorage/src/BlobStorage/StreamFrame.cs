/*
 * Holds a QUIC STREAM frame whose type starts at 8 and carries three flag bits: 4 for an offset, 2
 * for a length and 1 for end of stream. The constructor sets the flags from its arguments, and
 * ReadPayload reads them back to decide which fields follow.
 */
namespace BlobStorage
{
	// A STREAM Frame.
	internal sealed class StreamFrame : Frame
	{

		// Constructor for STREAM Frames with no fields.
		public StreamFrame()
		{
			base.FrameType = 8;
		}

		// Constructor for STREAM Frames where all data is known.
		public StreamFrame(long streamId, long offset, int length, byte[] data, bool finish)
		{
			this.StreamId = streamId;

			// For example, offset 0, length 10 and finish true give 8|4|2|1 = 15.
			base.FrameType = 8;

			if (offset >= 0)
				base.FrameType = base.FrameType | 4;

			if (length >= 0)
				base.FrameType = base.FrameType | 2;

			if (finish)
				base.FrameType = base.FrameType | 1;

			this.Offset = offset;
			this.Length = length;
			this.Data = data;
		}

		public bool HasOffset()
		{
			return (base.FrameType & 4) > 0;
		}

		public bool HasLength()
		{
			return (base.FrameType & 2) > 0;
		}

		public bool IsFinished()
		{
			return (base.FrameType & 1) > 0;
		}

		public void SetFinished(bool v)
		{
			if (v)
				base.FrameType = base.FrameType | 1;
			else
				base.FrameType = base.FrameType & ~1;
		}

		/// <summary>
		/// FrameType must already hold the received type, because its flag bits decide which fields
		/// are read. A missing offset becomes 0 and a missing length becomes -1.
		/// </summary>
		public override void ReadPayload(VarIntBuffer r)
		{
			this.StreamId = r.GetLength();
			this.Offset = this.HasOffset() ? r.GetLength() : 0L;
			if (this.HasLength())
			{
				long len = r.GetLength();
				if (len < 0L || len > r.GetRemaining())
					throw new MailProtocolException("Invalid STREAM frame length");
				this.Length = (int)len;
			}
			else
				this.Length = -1;
			if (this.Length >= 0)
				this.Data = r.ReadBytes(this.Length);
			else
				this.Data = r.ReadRemainingBytes();
		}
		public override void WritePayload(VarIntBuffer m)
		{
			m.WriteByteValue(base.FrameType);
			m.WriteVarInt(this.StreamId);
			if (this.Offset >= 0)
				m.WriteVarInt(this.Offset);
			if (this.Length >= 0)
				m.WriteVarInt(this.Length);
			m.WriteBytes(this.Data);
		}

		public override string ToString()
		{
			// The Length shown here is the size of Data, not the Length field.
			return "STREAM: (StreamID: " + this.StreamId.ToString() + (this.StreamId + this.Offset >= 0L ? ", Offset: " + this.Offset.ToString() : "") + ", Length: " + this.Data.Length.ToString() + (this.IsFinished() ? ", Finished" : "") + ")";
		}

		public long StreamId;
		public long Offset;
		public int Length;
		public byte[] Data;
	}
}
