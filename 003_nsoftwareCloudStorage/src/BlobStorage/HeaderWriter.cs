using System;
using System.Text;

namespace BlobStorage
{
	/// <summary>
	/// Text builder of the header and regex writers (pq appends, I reads, pF sets the length).
	/// </summary>
	internal sealed class HeaderWriter
	{
		private readonly StringBuilder text;

		public HeaderWriter()
		{
			text = new StringBuilder();
		}

		public HeaderWriter(string value)
		{
			text = new StringBuilder(value ?? "");
		}

		public HeaderWriter pq(string value) { text.Append(value); return this; }
		public HeaderWriter pq(char value) { text.Append(value); return this; }
		public void Append(string value) { text.Append(value); }
		public void Append(char value) { text.Append(value); }
		public string I() { return text.ToString(); }
		public string GetText() { return text.ToString(); }
		public override string ToString() { return text.ToString(); }
		public void pF(int length) { text.Length = length; }
	}
}
