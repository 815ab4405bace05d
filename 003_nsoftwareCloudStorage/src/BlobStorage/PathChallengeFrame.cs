/*
 * Carries an eight-byte data value under frame type 26. ReadPayload always takes exactly eight
 * bytes and WritePayload writes Data with no prefix, so Data must be eight bytes long to read
 * back.
 */
namespace BlobStorage
{
	// A PATH_CHALLENGE Frame.
	internal sealed class PathChallengeFrame : Frame
	{
		// Constructor for PATH_CHALLENGE Frames with no fields.
		public PathChallengeFrame()
		{
			this.FrameType = 26;
		}
		public override void ReadPayload(VarIntBuffer r)
		{
			this.Data = r.ReadBytes(8);
		}
		public override void WritePayload(VarIntBuffer m)
		{
			m.WriteByteValue(26);
			m.WriteBytes(this.Data);
		}
		public override string ToString()
		{
			return "PATH_CHALLENGE: (Data: " + RandomHelper.ToHexString(this.Data) + ")";
		}

		public byte[] Data;
	}
}
