using System;
using System.Text;

namespace BlobStorage
{
	/// <summary>
	/// Character builder (hs appends, r reads, a is the length).
	/// </summary>
	internal sealed class CharBuilder
	{
		private readonly StringBuilder text;

		public CharBuilder()
		{
			text = new StringBuilder();
		}

		public CharBuilder(string value)
		{
			text = new StringBuilder(value ?? "");
		}

		public CharBuilder hs(string value) { text.Append(value); return this; }
		public void hs(char value) { text.Append(value); }
		public void Append(char value) { text.Append(value); }
		public string r() { return text.ToString(); }
		public string GetText() { return text.ToString(); }
		public override string ToString() { return text.ToString(); }
		public int a() { return text.Length; }
		public void S(int length) { text.Length = length; }
		public char H(int index) { return text[index]; }
		public void H(int index, char value) { text[index] = value; }
		public void SetLength(int length) { text.Length = length; }
	}
}
