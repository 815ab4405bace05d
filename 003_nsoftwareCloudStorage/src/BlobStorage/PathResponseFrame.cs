/*
 * Carries an eight-byte data value under frame type 27, in the same layout as the challenge frame.
 * ReadPayload always takes exactly eight bytes, so Data must be eight bytes long to read back.
 */
namespace BlobStorage
{
	// A PATH_RESPONSE Frame.
	internal sealed class PathResponseFrame : Frame
	{
		// Constructor for PATH_RESPONSE Frames with no fields.
		public PathResponseFrame()
		{
			this.FrameType = 27;
		}
		public override void ReadPayload(VarIntBuffer r)
		{
			this.Data = r.ReadBytes(8);
		}
		public override void WritePayload(VarIntBuffer m)
		{
			m.WriteByteValue(27);
			m.WriteBytes(this.Data);
		}
		public override string ToString()
		{
			return "PATH_RESPONSE: (Data: " + RandomHelper.ToHexString(this.Data) + ")";
		}

		public byte[] Data;
	}
}
