/*
 * Builds and parses initial long-header packets, which add a token between the long header and the
 * protected payload. WriteBody seals with the client initial keys, and ParseBody opens with the
 * server initial keys.
 */
using System.Text;

namespace BlobStorage
{
	// A INITIAL Packet.
	internal sealed class InitialPacket : LongHeaderPacket
	{

		public InitialPacket()
		{
			this.HeaderFlags = 192;
		}
		public override int GetPacketTypeCode()
		{
			return 0;
		}

		public override void WriteBody(VarIntBuffer q, TlsHandler rk)
		{
			int ip = ((PacketBuffer)q).GetPosition();
			WriteLongHeader(q);
			// ParseBody reads this token back by taking a variable-length integer length and then
			// that many bytes.
			q.WriteLengthPrefixedBytes2(Token);
			WriteEncryptedPayload(q, ip, rk.GetClientInitialKeys());
			PayloadLength = ((PacketBuffer)q).GetPosition() - ip;
		}
		public override void ParseBody(VarIntBuffer q, TlsHandler rk)
		{
			int ip = ((PacketBuffer)q).GetPosition();
			this.ReadLongHeader(q);
			// The length is checked against the bytes left, so a negative or oversized value fails
			// before any read.
			long length = q.GetLength();
			if (length < 0L || length > q.GetRemaining())
				throw new MailProtocolException("Invalid token length");
			Token = q.ReadBytes((int)length);
			ReadProtectedPayload(q, ip, rk.GetServerInitialKeys());
			PayloadLength = ((PacketBuffer)q).GetPosition() - ip;
		}

		// Returns a string representation of the packet.
		public override string ToString()
		{
			StringBuilder sS = new StringBuilder();
			 sS.Append("[INITIAL    ] ");
			 AppendLongHeaderDescription(sS);

			sS.Append(", Token(" + RandomHelper.ToHexString(Token) + ")");
			sS.Append(", PkNum(" + PacketNumber.ToString() + ")");

			AppendFrameDescriptions(sS);
			return sS.ToString();
		}

		public void SetToken(byte[] d)
		{
			Token = d;
		}

		private byte[] Token = ProviderBase.EmptyBytes;
	}
}
