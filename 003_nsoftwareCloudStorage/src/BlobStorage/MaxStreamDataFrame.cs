namespace BlobStorage
{
	// A MAX_STREAM_DATA Frame.
	internal sealed class MaxStreamDataFrame : Frame
	{

		// Constructor for MAX_STREAM_DATA Frames with no fields.
		public MaxStreamDataFrame()
		{
			// 17 is 0x11, MAX_STREAM_DATA.
			this.FrameType = 17;
		}

		// Constructor for MAX_STREAM_DATA Frames where all data is known.
		public MaxStreamDataFrame(long streamId, long maxStreamData)
		{
			this.FrameType = 17;

			this.StreamId = streamId;
			this.MaxStreamData = maxStreamData;
		}

		public override void ReadPayload(VarIntBuffer r)
		{
			// Fields are read in the order WritePayload writes them: stream ID first, then the
			// limit.
			this.StreamId = r.GetLength();
			this.MaxStreamData = r.GetLength();
		}
		public override void WritePayload(VarIntBuffer m)
		{
			m.WriteByteValue(17);
			m.WriteVarInt(this.StreamId);
			m.WriteVarInt(this.MaxStreamData);

		}

		public override string ToString()
		{
			return "MAX_STREAM_DATA: (StreamID: " + this.StreamId.ToString() + ", MaxStreamData: " + this.MaxStreamData.ToString() + ")";
		}

		public long StreamId;
		public long MaxStreamData;
	}
}
