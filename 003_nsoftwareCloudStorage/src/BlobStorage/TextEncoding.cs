using System;
using System.Text;

namespace BlobStorage
{
	/// <summary>
	/// Byte/text conversion in a component's charset (the Charset setting; empty means the default charset).
	/// </summary>
	internal static class TextEncoding
	{
		private static Encoding Resolve(string charset)
		{
			if (charset == null || charset.Length == 0) return ByteSlicer.DefaultEncoding();
			try
			{
				return Encoding.GetEncoding(charset);
			}
			catch (ArgumentException)
			{
				return ByteSlicer.DefaultEncoding();
			}
		}

		// bytes to text
		public static string T(byte[] data, string charset)
		{
			return data == null ? null : Resolve(charset).GetString(data);
		}

		public static string Decode(byte[] data, string charset) { return T(data, charset); }
		public static string GetString(byte[] data, string charset) { return T(data, charset); }
		public static string BytesToString(byte[] data, string charset) { return T(data, charset); }

		// text to bytes
		public static byte[] a(string text, string charset)
		{
			return text == null ? null : Resolve(charset).GetBytes(text);
		}

		public static byte[] Encode(string text, string charset) { return a(text, charset); }
		public static byte[] GetBytes(string text, string charset) { return a(text, charset); }
		public static byte[] StringToBytes(string text, string charset) { return a(text, charset); }
	}
}
