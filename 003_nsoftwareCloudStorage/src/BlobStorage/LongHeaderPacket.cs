using System;
using System.Text;

namespace BlobStorage
{
	// A generic format of any type of long packet.
	internal class LongHeaderPacket : QuicPacket
	{
		// Returns the Source Connection Id of the packet.
		public byte[] GetSourceConnectionId()
		{
			return SourceConnectionId;
		}

		// Returns the Destination Connection Id of the packet.
		public byte[] GetDestinationConnectionId()
		{
			return DestinationConnectionId;
		}

		public void SetPacketNumber(long l)
		{
			Version = l;
		}

		public void SetSourceConnectionId(byte[] i)
		{
			SourceConnectionId = i;
		}

		public void SetDestinationConnectionId(byte[] i)
		{
			DestinationConnectionId = i;
		}

		// Reads in the header of a long packet from a buffer.
		protected internal void ReadLongHeader(VarIntBuffer q)
		{
			this.HeaderFlags = q.ReadByte() & 0xFF;
			// Masked to an unsigned 32-bit value, so a read of -1 becomes 4294967295.
			Version = q.ReadInt32() & 0xFFFFFFFFL;

			// A zero length yields the shared empty array and no read.
			int cL = q.ReadByte() & 0xFF;
			if (cL == 0)
				DestinationConnectionId = ProviderBase.EmptyBytes;
			else
				DestinationConnectionId = q.ReadBytes(cL);

			cL = q.ReadByte() & 0xFF;
			if (cL == 0)
				SourceConnectionId = ProviderBase.EmptyBytes;
			else
				SourceConnectionId = q.ReadBytes(cL);
		}

		// Writes the header of a long packet to a buffer.
		protected internal void WriteLongHeader(VarIntBuffer q)
		{
			// Field order must mirror ReadLongHeader: flags, version, destination length and ID,
			// then source length and ID.
			q.WriteByteValue(this.HeaderFlags);
			q.WriteUInt32(Version);
			q.WriteByteValue(DestinationConnectionId.Length);
			q.WriteBytes(DestinationConnectionId);
			q.WriteByteValue(SourceConnectionId.Length);
			q.WriteBytes(SourceConnectionId);
		}

		protected internal void AppendLongHeaderDescription(StringBuilder s)
		{
			s.Append("Ver(0x" + ByteSlicer.gu(Version, 4) + "), Src(" + RandomHelper.ToHexString(SourceConnectionId) + "), Dest(" + RandomHelper.ToHexString(DestinationConnectionId) + ")");
		}

		protected internal long Version = 0L;
		protected internal byte[] DestinationConnectionId = ProviderBase.EmptyBytes;
		protected internal byte[] SourceConnectionId = ProviderBase.EmptyBytes;
	}
}
