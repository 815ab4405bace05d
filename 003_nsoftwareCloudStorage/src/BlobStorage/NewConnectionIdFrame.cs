/*
 * Carries a new connection id with its sequence number, retire-prior-to value and stateless reset
 * token. ReadPayload and WritePayload use the same field order.
 */
namespace BlobStorage
{
	// A NEW_CONNECTION_ID Frame.
	internal sealed class NewConnectionIdFrame : Frame
	{

		// Constructor for NEW_CONNECTION_ID Frames with no fields.
		public NewConnectionIdFrame()
		{
			this.FrameType = 24;
		}
		public override void ReadPayload(VarIntBuffer r)
		{
			this.SequenceNumber = r.GetLength();
			this.RetirePriorTo = r.GetLength();
			// The id length is one unsigned byte, read before the id itself.
			int v = r.ReadByte() & 255;
			this.ConnectionId = r.ReadBytes(v);
			// The reset token is always read as exactly 16 bytes with no length prefix.
			// WritePayload writes the array as is, so it must hold 16 bytes to read back the same.
			this.StatelessResetToken = r.ReadBytes(16);
		}
		public override void WritePayload(VarIntBuffer m)
		{
			m.WriteByteValue(24);
			m.WriteVarInt(this.SequenceNumber);
			m.WriteVarInt(this.RetirePriorTo);
			m.WriteByteValue(this.ConnectionId.Length);
			m.WriteBytes(this.ConnectionId);
			m.WriteBytes(this.StatelessResetToken);
		}

		public override string ToString()
		{
			return "NEW_CONN_ID: (SeqNum: " + this.SequenceNumber.ToString() + ", RetirePriorTo: " + this.RetirePriorTo.ToString() + ", ConnId: " + RandomHelper.ToHexString(this.ConnectionId) + ")";
		}

		public long SequenceNumber;
		public long RetirePriorTo;
		public byte[] ConnectionId;
		public byte[] StatelessResetToken;
	}
}
