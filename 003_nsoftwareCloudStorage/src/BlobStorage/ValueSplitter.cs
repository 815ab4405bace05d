using System;

namespace BlobStorage
{
	/// <summary>
	/// Splits a text at a separator: I sets text and separator, a(true) skips empty parts, P advances, T is the current part.
	/// </summary>
	internal sealed class ValueSplitter
	{
		private string text = "";
		private string separator = "";
		private bool skipEmpty;
		private int position;
		private string current = "";

		public ValueSplitter()
		{
		}

		public ValueSplitter(string text, string separator, bool skipEmpty)
		{
			this.skipEmpty = skipEmpty;
			I(text, separator);
		}

		public void I(string text, string separator)
		{
			this.text = text ?? "";
			this.separator = separator ?? "";
			position = 0;
			current = "";
		}

		public void a(bool skipEmptyParts)
		{
			skipEmpty = skipEmptyParts;
		}

		// move to the next part; false when there is none
		public bool P()
		{
			while (position <= text.Length)
			{
				int end = separator.Length == 0 ? -1 : text.IndexOf(separator, position, StringComparison.Ordinal);
				if (end < 0) end = text.Length;
				current = text.Substring(position, end - position);
				position = end + Math.Max(separator.Length, 1);
				if (end == text.Length) position = text.Length + 1;
				if (skipEmpty && current.Length == 0) continue;
				return true;
			}
			current = "";
			return false;
		}

		public string T()
		{
			return current;
		}
	}
}
