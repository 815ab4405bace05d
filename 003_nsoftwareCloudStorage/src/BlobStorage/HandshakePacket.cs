/*
 * Builds and parses handshake-level long-header packets. WriteBody writes the long header and
 * seals the frames with the client handshake keys. ParseBody reads the header, derives the
 * handshake keys, then opens the payload with the server handshake keys.
 */
using System;
using System.Text;

namespace BlobStorage
{
	// A HANDSHAKE Packet.
	internal sealed class HandshakePacket : LongHeaderPacket
	{
		public HandshakePacket()
		{
			this.HeaderFlags = 224;
		}
		public override int GetPacketTypeCode()
		{
			return 1;
		}

		public override void WriteBody(VarIntBuffer q, TlsHandler rk)
		{
			// Start offset of the packet. WriteEncryptedPayload uses it to rewrite the first byte
			// under header protection, and PayloadLength is measured from it.
			int ip = ((PacketBuffer)q).GetPosition();
			WriteLongHeader(q);
			WriteEncryptedPayload(q, ip, rk.GetClientHandshakeKeys());
			PayloadLength = ((PacketBuffer)q).GetPosition() - ip;
		}
		public override void ParseBody(VarIntBuffer q, TlsHandler rk)
		{
			int ip = ((PacketBuffer)q).GetPosition();
			this.ReadLongHeader(q);
			try
			{
				// Keys must exist before the payload can be opened. Any failure is rethrown as a
				// protocol error carrying the cause's description.
				rk.DeriveHandshakeKeys();
			}
			catch (Exception e)
			{
				throw new MailProtocolException("Failed to compute handshake keys: " + MailProtocolException.DescribeError(e));
			}
			ReadProtectedPayload(q, ip, rk.GetServerHandshakeKeys());
			PayloadLength = ((PacketBuffer)q).GetPosition() - ip;
		}

		// Returns a string representation of the packet.
		public override string ToString()
		{
			StringBuilder sS = new StringBuilder();
			sS.Append("[HANDSHAKE  ] ");
			AppendLongHeaderDescription(sS);

			sS.Append(", PkNum(" + PacketNumber.ToString() + ")");

			AppendFrameDescriptions(sS);
			return sS.ToString();
		}
	}
}
