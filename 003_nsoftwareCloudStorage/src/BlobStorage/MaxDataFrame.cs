namespace BlobStorage
{
	// A MAX_DATA Frame.
	internal sealed class MaxDataFrame : Frame
	{

		// Constructor for MAX_DATA Frames with no fields.
		public MaxDataFrame()
		{
			// 16 is 0x10, the QUIC MAX_DATA type; ReadPayload starts after that byte.
			this.FrameType = 16;
		}

		// Constructor for MAX_DATA Frames where all data is known.
		public MaxDataFrame(long maxData)
		{
			this.FrameType = 16;

			this.MaxData = maxData;
		}

		public override void ReadPayload(VarIntBuffer r)
		{
			this.MaxData = r.GetLength();
		}
		public override void WritePayload(VarIntBuffer m)
		{
			m.WriteByteValue(16);
			m.WriteVarInt(this.MaxData);
		}

		public override string ToString()
		{
			return "MAX_DATA: (MaxData: " + this.MaxData.ToString() + ")";
		}

		public long MaxData;
	}
}
