using System;

namespace BlobStorage
{
	/// <summary>
	/// The async components' name for charset conversion; the conversion itself is TextEncoding's.
	/// </summary>
	internal static class TextConverter
	{
		public static string J(byte[] data, string charset) { return TextEncoding.T(data, charset); }
		public static string Decode(byte[] data, string charset) { return TextEncoding.T(data, charset); }
		public static string GetString(byte[] data, string charset) { return TextEncoding.T(data, charset); }
		public static byte[] B(string text, string charset) { return TextEncoding.a(text, charset); }
		public static byte[] Encode(string text, string charset) { return TextEncoding.a(text, charset); }
		public static byte[] GetBytes(string text, string charset) { return TextEncoding.a(text, charset); }
	}
}
