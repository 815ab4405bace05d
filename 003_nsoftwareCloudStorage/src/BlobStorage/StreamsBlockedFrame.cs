/*
 * Holds a stream-count limit under frame type 22. It is written after the type byte as one
 * variable-length integer.
 */
namespace BlobStorage
{
	// An STREAM_BLOCKED Frame.
	internal sealed class StreamsBlockedFrame : Frame
	{

		// Constructor for STREAM_BLOCKED Frames with no fields.
		public StreamsBlockedFrame()
		{
			this.FrameType = 22;
		}

		public override void ReadPayload(VarIntBuffer r)
		{
			this.MaxStreams = r.GetLength();
		}
		public override void WritePayload(VarIntBuffer m)
		{
			m.WriteByteValue(this.FrameType);
			m.WriteVarInt(this.MaxStreams);
		}

		public override string ToString()
		{
			// Bidirectional is reported true only while FrameType is 22, which the constructor
			// sets.
			return "STREAMS_BLOCKED: (MaxStreams: " + this.MaxStreams.ToString() + ", Bidirectional: " + (this.FrameType == 22).ToString() + ")";
		}
		public long MaxStreams;
	}
}
