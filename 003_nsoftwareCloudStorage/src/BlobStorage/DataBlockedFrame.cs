namespace BlobStorage
{
	// A DATA_BLOCKED Frame.
	internal sealed class DataBlockedFrame : Frame
	{

		// Constructor for DATA_BLOCKED Frames with no fields.
		public DataBlockedFrame()
		{
			// 20 is 0x14, the QUIC DATA_BLOCKED type; WritePayload repeats the same value.
			this.FrameType = 20;
		}

		// Constructor for DATA_BLOCKED Frames where all data is known.
		public DataBlockedFrame(long maxData)
		{
			this.FrameType = 20;

			this.MaximumData = maxData;
		}

		public override void ReadPayload(VarIntBuffer r)
		{
			// Reading starts after the type byte, which WritePayload writes itself.
			this.MaximumData = r.GetLength();
		}
		public override void WritePayload(VarIntBuffer m)
		{
			m.WriteByteValue(20);
			m.WriteVarInt(this.MaximumData);
		}

		public override string ToString()
		{
			return "DATA_BLOCKED: (Maximum Data: " + this.MaximumData.ToString() + ")";
		}

		public long MaximumData;
	}
}
