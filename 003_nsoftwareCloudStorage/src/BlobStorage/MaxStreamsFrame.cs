/*
 * Holds the stream-count limit carried by frame type 18. It is written after the type byte as one
 * variable-length integer and read back the same way.
 */
namespace BlobStorage
{
	// A MAX_STREAM Frame.
	internal sealed class MaxStreamsFrame : Frame
	{
		// Constructor for MAX_STREAMS Frames with no fields.
		public MaxStreamsFrame()
		{
			this.FrameType = 18;
		}
		public override void ReadPayload(VarIntBuffer r)
		{
			this.MaxStreams = r.GetLength();
		}
		public override void WritePayload(VarIntBuffer m)
		{
			// Writes FrameType rather than a literal, so the type byte always matches the field.
			m.WriteByteValue(this.FrameType);
			m.WriteVarInt(this.MaxStreams);
		}
		public override string ToString()
		{
			return "MAX_STREAMS: (MaxStreams: " + this.MaxStreams.ToString() + ")";
		}

		public long MaxStreams;
	}
}
