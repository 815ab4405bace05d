using System;
using System.Text;

namespace BlobStorage
{
	/// <summary>
	/// Text and bytes conversion of the engines in their configured charset (UTF-8 unless set).
	/// </summary>
	internal static class Base64Util
	{
		private static Encoding inputCharset = new UTF8Encoding(false);
		private static Encoding outputCharset = new UTF8Encoding(false);

		private static Encoding Find(string charset)
		{
			try
			{
				return Encoding.GetEncoding(charset);
			}
			catch (ArgumentException)
			{
				throw new MailProtocolException(202, "Unsupported charset: " + charset);
			}
		}

		// the charset text is encoded in when sent
		public static void Kh(string charset) { outputCharset = Find(charset); }

		// the charset received bytes are decoded from
		public static void KM(string charset) { inputCharset = Find(charset); }

		// both charsets
		public static void Kv(string charset) { outputCharset = inputCharset = Find(charset); }

		public static string n() { return inputCharset.WebName; }
		public static string e() { return outputCharset.WebName; }

		// text to bytes
		public static byte[] Kw(string text) { return outputCharset.GetBytes(text ?? ""); }
		public static byte[] GetBytes(string text) { return Kw(text); }

		// bytes to text
		public static string KX(byte[] data) { return data == null ? "" : inputCharset.GetString(data); }
		public static string o(byte[] data, int offset, int length) { return inputCharset.GetString(data, offset, length); }
	}
}
