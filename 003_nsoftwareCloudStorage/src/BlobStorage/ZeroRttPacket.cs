/*
 * Builds and parses early-data long-header packets. WriteBody seals the frames with
 * GetZeroRttKeys, and ParseBody opens them with GetEarlyKeys. Neither step derives keys first.
 */
using System.Text;

namespace BlobStorage
{
	// A 0-RTT Packet.
	internal sealed class ZeroRttPacket : LongHeaderPacket
	{
		public ZeroRttPacket()
		{
			this.HeaderFlags = 208;
		}
		public override int GetPacketTypeCode()
		{
			// Returns 2, the same code the short-header packet returns.
			return 2;
		}
		public override void WriteBody(VarIntBuffer q, TlsHandler rk)
		{
			int ip = ((PacketBuffer)q).GetPosition();
			WriteLongHeader(q);
			WriteEncryptedPayload(q, ip, rk.GetZeroRttKeys());
			PayloadLength = ((PacketBuffer)q).GetPosition() - ip;
		}

		public override void ParseBody(VarIntBuffer q, TlsHandler rk)
		{
			int ip = ((PacketBuffer)q).GetPosition();
			this.ReadLongHeader(q);
			ReadProtectedPayload(q, ip, rk.GetEarlyKeys());
			PayloadLength = ((PacketBuffer)q).GetPosition() - ip;
		}

		public override string ToString()
		{
			StringBuilder sS = new StringBuilder();
			sS.Append("[0-RTT      ] ");
			AppendLongHeaderDescription(sS);

			sS.Append(", PkNum(" + PacketNumber.ToString() + ")");

			AppendFrameDescriptions(sS);
			return sS.ToString();
		}
	}
}
