/*
 * Represents a version negotiation packet, whose body after the long header is a list of 32-bit
 * versions with no encryption or packet number. ParseBody reads as many whole versions as the
 * remaining bytes allow. ToString lists them through ByteSlicer.gu.
 */
using System.Text;

namespace BlobStorage
{
	// A VERSION_NEGOTIATION Packet.
	internal sealed class VersionNegotiationPacket : LongHeaderPacket
	{
		// Writes the packet to an array.
		public override void WriteBody(VarIntBuffer q, TlsHandler rk)
		{
			WriteLongHeader(q);

			for (int i = 0; i < supportedVersions.Length; i++)
				q.WriteUInt32(supportedVersions[i]);

			// PayloadLength here is the absolute buffer position after writing, not measured from
			// the packet start.
			PayloadLength = ((PacketBuffer)q).GetPosition();
		}

		// Parses the packet from the buffer q.
		public override void ParseBody(VarIntBuffer q, TlsHandler rk)
		{
			this.ReadLongHeader(q);

			// Integer division drops a trailing partial group. For example, 10 bytes left give two
			// versions and leave 2 bytes unread.
			supportedVersions = new long[q.GetRemaining() / 4];
			for (int i = 0; i < supportedVersions.Length; i++)
				supportedVersions[i] = q.ReadInt32() & 0xFFFFFFFFL;

			PayloadLength = ((PacketBuffer)q).GetPosition();
		}

		// Returns a string representation of the packet.
		public override string ToString()
		{
			StringBuilder sS = new StringBuilder();
			sS.Append("[VERSION_NEG] ");
			AppendLongHeaderDescription(sS);

			sS.Append(", SupportedVers(");
			for (int i = 0; i < supportedVersions.Length; i++)
			{
				sS.Append((i > 0 ? ", " : ""));
				sS.Append(ByteSlicer.gu(supportedVersions[i], 4));
			}
			sS.Append(")");

			return sS.ToString();
		}

		private long[] supportedVersions = null;
	}
}
