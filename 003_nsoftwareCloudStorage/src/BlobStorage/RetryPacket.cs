/*
 * Represents a retry packet, which carries no encrypted frames. After the long header comes a
 * token of any length, then a 16-byte integrity tag. ParseBody splits the remaining bytes into
 * these two parts and keeps a copy of the header and token bytes, exposed through GetRetryHeader.
 */
using System.Text;

namespace BlobStorage
{
	// A RETRY Packet.
	internal sealed class RetryPacket : LongHeaderPacket
	{
		public RetryPacket()
		{
			this.HeaderFlags = 240;
		}

		public byte[] GetRetryHeader() { return retryHeader; }
		public byte[] GetRetryToken() { return retryToken; }
		public byte[] GetRetryIntegrityTag() { return integrityTag; }

		// Writes the packet to an array.
		public override void WriteBody(VarIntBuffer d, TlsHandler rk)
		{
			WriteLongHeader(d);

			d.WriteBytes(this.retryToken);
			d.WriteBytes(this.integrityTag);

			// Here PayloadLength is the absolute buffer position, not a length measured from where
			// the packet began.
			PayloadLength = ((PacketBuffer)d).GetPosition();
		}

		// Parses the packet from the buffer q.
		public override void ParseBody(VarIntBuffer d, TlsHandler rk)
		{
			int startIndex = ((PacketBuffer)d).GetPosition();
			this.ReadLongHeader(d);
			
			//Retried Token
			if (d.GetRemaining() < 16)
				throw new MailProtocolException("Invalid RETRY packet length");
			// Everything except the final 16 bytes is the token. For example, 40 bytes left after
			// the header give a 24-byte token and a 16-byte tag.
			this.retryToken = d.ReadBytes(d.GetRemaining() - 16);
			// Copies from the packet start through the end of the token, so the retry header
			// covers the long header and token but not the tag.
			this.retryHeader = d.CopyRange(startIndex, ((PacketBuffer)d).GetPosition() - startIndex);
			//Retried Token Integrity Tag
			this.integrityTag = d.ReadRemainingBytes();

			PayloadLength = ((PacketBuffer)d).GetPosition() - startIndex;
		}

		// Returns a string representation of the packet.
		public override string ToString()
		{
			StringBuilder sS = new StringBuilder();
			sS.Append("[RETRY      ] ");
			AppendLongHeaderDescription(sS);

			sS.Append(", Token(" + RandomHelper.ToHexString(retryToken) + ")");

			return sS.ToString();
		}

		private byte[] retryHeader = ProviderBase.EmptyBytes;
		private byte[] retryToken = ProviderBase.EmptyBytes;
		private byte[] integrityTag = ProviderBase.EmptyBytes;
	}
}
