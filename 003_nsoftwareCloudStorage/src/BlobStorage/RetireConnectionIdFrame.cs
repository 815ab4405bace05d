/*
 * Names one connection id by its sequence number, which follows type byte 25 as a single
 * variable-length integer.
 */
namespace BlobStorage
{
	// A RETIRE_CONNECTION_ID Frame.
	internal sealed class RetireConnectionIdFrame : Frame
	{

		// Constructor for RETIRE_CONNECTION_ID Frames with no fields.
		public RetireConnectionIdFrame()
		{
			this.FrameType = 25;
		}
		public override void ReadPayload(VarIntBuffer r)
		{
			this.SequenceNumber = r.GetLength();
		}
		public override void WritePayload(VarIntBuffer m)
		{
			m.WriteByteValue(25);
			m.WriteVarInt(this.SequenceNumber);
		}

		public override string ToString()
		{
			// Prints SequenceNumber under the label PkNum.
			return "RETIRE_CONN_ID: (PkNum: " + this.SequenceNumber.ToString() + ")";
		}

		public long SequenceNumber;
	}
}
