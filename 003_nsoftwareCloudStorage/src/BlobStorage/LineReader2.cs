using System;

namespace BlobStorage
{
	/// <summary>
	/// Splits a text at a separator and steps through the parts: a() moves to the next, V() gives it.
	/// </summary>
	internal sealed class LineReader2
	{
		private string text = "";
		private string separator = "\r\n";
		private bool skipEmpty = false;
		private int position = 0;
		private string current = "";

		public LineReader2()
		{
		}

		public LineReader2(string text, string separator, bool skipEmpty)
		{
			J(text, separator);
			this.skipEmpty = skipEmpty;
		}

		// the text to split and the separator; starts over
		public void J(string text, string separator)
		{
			this.text = text ?? "";
			this.separator = string.IsNullOrEmpty(separator) ? "\r\n" : separator;
			position = 0;
			current = "";
		}

		// skip empty parts
		public void a(bool skip)
		{
			skipEmpty = skip;
		}

		// move to the next part; false when there is none
		public bool a()
		{
			while (position <= text.Length)
			{
				int end = text.IndexOf(separator, position, StringComparison.Ordinal);
				if (end < 0) end = text.Length;
				current = text.Substring(position, end - position);
				position = end == text.Length ? text.Length + 1 : end + separator.Length;
				if (current.Length > 0 || !skipEmpty) return true;
			}
			return false;
		}

		// the current part
		public string V()
		{
			return current;
		}
	
		// Azureblob: readable names of J, a(bool), a() and V()
		public void Load(string text, string separator)
		{
			J(text, separator);
		}

		public void SetSkipEmpty(bool skip)
		{
			a(skip);
		}

		public bool MoveNext()
		{
			return a();
		}

		public string GetCurrent()
		{
			return V();
		}

		// Backblazeb2 (StorageClient) calls these under other readable names
		public void SetText(string text, string separator)
		{
			J(text, separator);
		}

		public string GetLine()
		{
			return V();
		}
	}
}
