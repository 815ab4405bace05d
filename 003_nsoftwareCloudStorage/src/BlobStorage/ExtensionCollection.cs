using System;

namespace BlobStorage
{
	/// <summary>
	/// X.509 Extensions (SEQUENCE OF Extension) as a list of ExtensionEntry. The async code calls it
	/// ExtensionList (ExtensionList.cs).
	/// </summary>
	internal sealed class ExtensionCollection
	{
		private readonly ObjectList2 entries = new ObjectList2();

		public ExtensionCollection()
		{
		}

		public void AddEntry(ExtensionEntry entry) { this.entries.Add(entry); }
		public void Nh(ExtensionEntry entry) { this.AddEntry(entry); }
		public void Add(ExtensionEntry entry) { this.AddEntry(entry); }
		public void AddExtension(ExtensionEntry entry) { this.AddEntry(entry); }

		// the entries
		internal ObjectList2 Entries { get { return this.entries; } }

		// the encoding (the certificate helper's name)
		public byte[] c() { return this.Encode(); }

		public byte[] Encode()
		{
			Asn1Detector writer = new Asn1Detector();
			writer.BeginSequence();
			foreach (ExtensionEntry entry in this.entries)
			{
				writer.AddEncoded(entry.Encode());
			}
			writer.EndSequence();
			return writer.GetEncoded();
		}

		public void Decode(byte[] data)
		{
			this.entries.Clear();
			Asn1Detector reader = new Asn1Detector(data);
			reader.Decode();
			for (int i = 0; i < reader.GetChildCount(); i++)
			{
				ExtensionEntry entry = new ExtensionEntry();
				entry.Decode(reader.GetChild(i).Encoded);
				this.entries.Add(entry);
			}
		}
	}
}
