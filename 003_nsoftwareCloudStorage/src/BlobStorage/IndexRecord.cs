/*
 * Parses one length-prefixed record from a PacketBuffer into public fields, in a fixed order:
 * counts, key text, field names, integers and payload.
 */
using BlobStorage;

namespace BlobStorage
{
	internal sealed class IndexRecord
	{
		public int recordLength;
		public int fieldCount;
		public int header;
		public int identifier;
		public int flags;
		public int trailer;
		public int index;
		public TextBuffer keyText = new TextBuffer();
		public StringList2 fieldNames = new StringList2();
		public ByteBuffer4 payload = new ByteBuffer4();

		public IndexRecord()
		{
			recordLength = 0;
			fieldCount = 0;
			this.header = 0;
			this.identifier = 0;
			flags = 0;
			trailer = 0;
			this.index = 0;
		}

		// reads one record off the stream
		public void Read(int protocol, PacketBuffer s)
		{
			this.recordLength = s.ReadInt32();
			int recordStart = s.GetPosition();
			fieldCount = s.ReadInt16();
			int i;
			int extraLength;
			keyText.SetBytes(s.ReadBytes(s.ReadInt16()));
			for (i = 0; i < fieldCount; i++)
			{
				fieldNames.Add(ByteSlicer.GetDefaultString(s.ReadBytes(s.ReadInt16())));
			}
			// Protocol 1 records carry no header, so it stays at its prior value.
			if (protocol != 1)
				this.header = s.ReadInt32();
			this.identifier = s.ReadInt32();
			flags = s.ReadByte();
			this.index = s.ReadInt16();
			extraLength = s.ReadInt16();
			payload.o(s.ReadBytes(extraLength), extraLength);
			// recordLength counts bytes after its own prefix; e.g. length 40 with 36 consumed
			// leaves 4, so a trailer is read.
			if (this.recordLength - s.GetPosition() + recordStart >= 4)
			{
				trailer = s.ReadInt32();
			}
		}
	}
}
