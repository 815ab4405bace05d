namespace BlobStorage
{
	// A STREAM_DATA_BLOCKED Frame.
	internal sealed class StreamDataBlockedFrame : Frame
	{

		// Constructor for STREAM_DATA_BLOCKED Frames with no fields.
		public StreamDataBlockedFrame()
		{
			// 21 is 0x15, STREAM_DATA_BLOCKED.
			this.FrameType = 21;
		}

		// Constructor for STREAM_DATA_BLOCKED Frames where all data is known.
		public StreamDataBlockedFrame(long streamId, long maxStreamData)
		{
			this.FrameType = 21;

			this.StreamId = streamId;
			this.MaxStreamData = maxStreamData;
		}

		public override void ReadPayload(VarIntBuffer r)
		{
			// Read order matches WritePayload: stream ID first, then the limit.
			this.StreamId = r.GetLength();
			this.MaxStreamData = r.GetLength();
		}
		public override void WritePayload(VarIntBuffer m)
		{
			m.WriteByteValue(21);
			m.WriteVarInt(this.StreamId);
			m.WriteVarInt(this.MaxStreamData);
		}

		public override string ToString()
		{
			return "STREAM_DATA_BLOCKED: (StreamID: " + this.StreamId.ToString() + ", MaxStreamData: " + this.MaxStreamData.ToString() + ")";
		}

		public long StreamId;
		public long MaxStreamData;
	}
}
