/*
 * Parses a binary index held in source into IndexRecord entries, then selects one by its index
 * number and optional key text, copying its payload, key and field-name path into the selected*
 * buffers.
 */
using System;
using BlobStorage;

namespace BlobStorage
{
	internal sealed class RecordIndex
	{
		public ObjectList2 records = new ObjectList2(); // list of IndexRecord
		public int version;
		public int recordType;
		public TextBuffer source = new TextBuffer();
		public TextBuffer selectedData = new TextBuffer();
		public TextBuffer selectedKeys = new TextBuffer();
		public TextBuffer selectedPath = new TextBuffer();

		public void Load()
		{
			// Layout: a version byte, a record-type byte, then records, each read with that type,
			// until no bytes remain. Records are appended; the list is not cleared here.
			byte[] bytes = CertificateHelper.br(source.n());
			PacketBuffer s = new PacketBuffer(bytes);
			version = s.ReadByte();
			recordType = s.ReadByte();

			while (s.GetRemaining() > 0)
			{
				IndexRecord map = new IndexRecord();
				map.Read(recordType, s);
				records.Add((System.Object)map); // add to list
			}
		}

		public bool Select(int triple, string extra)
		{
			if (this.source.e() > 0)
			{
				// first loop determines all valid indices - first is returned
				ObjectList2 validIndex = new ObjectList2();
				for (int i = 0; i < records.Count; i++)
				{
					IndexRecord cm = (IndexRecord)records[i];
					if (triple == cm.index)
					{
						validIndex.Add((System.Object)i);
					}
				}
				// second loop weeds out records whose keys do not match the extra string
				if (validIndex.Count > 1 && !ByteSlicer.IsEmpty(extra))
				{
					// Goes from last to first and stops at one candidate. Example: candidates 2,
					// 5, 7 and only record 2's key matches: 7 and then 5 are removed. If no key
					// matches, record 2 still stays, so the list never becomes empty.
					for (int i = validIndex.Count - 1; 0 <= i && 1 < validIndex.Count; i--)
					{
						IndexRecord cm = (IndexRecord)records.W((int)(validIndex[i]));
						if (!cm.keyText.EqualsIgnoreCase(extra)) validIndex.RemoveAt(i);
					}
				}
				// copy the first remaining record into the selected fields
				if (validIndex.Count > 0)
				{
					IndexRecord cm = (IndexRecord)records.W((int)(validIndex[0]));
					selectedData.SetFromUtf8(cm.payload.Q(), cm.payload.J());
					selectedKeys.CopyFrom(cm.keyText);
					this.selectedPath.o();
					// Field names are joined with "/", e.g. fieldCount 2 with names "a" and "b"
					// appends "a/b".
					for (int i = 0; i < cm.fieldCount; i++)
					{
						if (i != 0)
						{
							this.selectedPath.x("/");
						}
						this.selectedPath.x(cm.fieldNames.GetItem(i));
					}
					return true;
				}
			}
			return false;
		}
	}
}
