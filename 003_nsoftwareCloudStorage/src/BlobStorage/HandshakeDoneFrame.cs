namespace BlobStorage
{
	// A HANDSHAKE_DONE frame.
	internal sealed class HandshakeDoneFrame : Frame
	{
		// Constructor for HANDSHAKE_DONE Frames with no fields.
		public HandshakeDoneFrame()
		{
			// 30 is 0x1e, HANDSHAKE_DONE; the frame has no fields, so only the type byte goes out.
			this.FrameType = 30;
		}
		public override void WritePayload(VarIntBuffer m)
		{
			m.WriteByteValue(30);
		}
		public override string ToString()
		{
			return "HANDSHAKE_DONE: ";
		}
	}
}
