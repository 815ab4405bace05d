using System;
using System.Text;

namespace BlobStorage
{
	/// <summary>
	/// String and byte helpers of the engines (the StringUtil dialect of ByteSlicer's conversions).
	/// </summary>
	internal class StringUtil
	{
		// default charset
		public static Encoding U() { return ByteSlicer.c(); }

		// ---- text to bytes
		public static byte[] Pd(string text) { return ByteSlicer.Ta(text); }
		public static byte[] Py(string text) { return ByteSlicer.Ta(text); }
		public static byte[] PA(string text) { return ByteSlicer.Ta(text); }
		public static byte[] Xf(string text, string charset) { return ByteSlicer.gs(text, charset); }
		public static byte[] I(int value) { return ByteSlicer.Tw(value); }

		// ---- bytes to text
		public static string PL(byte[] data) { return ByteSlicer.TK(data); }
		public static string PW(byte[] data) { return ByteSlicer.TK(data); }
		public static string XR(byte[] data, int offset, int length) { return ByteSlicer.QT(data, offset, length); }
		public static string a(byte[] data, int offset, int length, string charset) { return ByteSlicer.r(data, offset, length, charset); }

		// ---- slices
		public static byte[] a(byte[] data, int offset, int length) { return ByteSlicer.T(data, offset, length); }
		public static byte[] SubArray(byte[] data, int offset, int length) { return ByteSlicer.T(data, offset, length); }
		public static string XP(string text, int start, int end) { return ByteSlicer.Z(text, start, end); }
		public static string XU(string text, int start) { return ByteSlicer.gX(text, start); }

		// hexadecimal text to number
		public static long Pv(string hex) { return ByteSlicer.TE(hex); }
		public static long PQ(string hex) { return ByteSlicer.TE(hex); }

		public static bool PU(string text) { return string.IsNullOrEmpty(text); }
		public static bool pH(string text) { return string.IsNullOrEmpty(text); }

		// unsigned integer as length bytes, big endian (Xp), and back (Xj)
		public static byte[] Xp(long value, int length)
		{
			byte[] data = new byte[length];
			ByteSlicer.U(value, data, 0, length);
			return data;
		}

		public static long Xj(byte[] data, int offset, int length)
		{
			long value = 0;
			for (int i = 0; i < length; i++) value = (value << 8) | data[offset + i];
			return value;
		}

		public static bool Xd(string first, string second) { return ByteSlicer.gw(first, second); }
		// the pieces of text between the separators
		public static string[] Xn(string text, string separator) { return text.Split(new string[] { separator }, System.StringSplitOptions.None); }

		// RequestSigner (s3compat): bytes as text of a charset; bytes base64-encoded
		public static string XG(byte[] data, string charset) { return ByteSlicer.r(data, 0, data.Length, charset); }
		public static byte[] e(byte[] data) { return Encoding.ASCII.GetBytes(Convert.ToBase64String(data)); }

		// --- Amazonglacier (the names the XML reader ContentWriter calls; the same as ByteSlicer's) ---
		public static string gX(string text, int start) { return ByteSlicer.gX(text, start); }
		public static string Z(string text, int start, int end) { return ByteSlicer.Z(text, start, end); }
		public static long TE(string hex) { return ByteSlicer.TE(hex); }
		public static bool gw(string first, string second) { return ByteSlicer.gw(first, second); }
		// bytes as text in the named encoding (UTF-8 when the name is empty or unknown)
		public static string gi(byte[] data, string encoding)
		{
			System.Text.Encoding enc = System.Text.Encoding.UTF8;
			try { if (!string.IsNullOrEmpty(encoding)) enc = System.Text.Encoding.GetEncoding(encoding); }
			catch (System.ArgumentException) { }
			return enc.GetString(data);
		}

		// --- p7b: XmlDocumentLoader reads the lengths of the saved document tree (big endian, as Xp writes them) ---
		public static int y(byte[] data, int offset, int length) { return (int)Xj(data, offset, length); }
		// text of bytes in the default charset (TextProcessor's written XML); text as bytes of a charset (StreamProcessor's JSON)
		public static string Pe(byte[] data) { return ByteSlicer.T(data); }
		public static byte[] GetBytes(string text, string charset) { return string.IsNullOrEmpty(charset) ? ByteSlicer.Ta(text) : ByteSlicer.gs(text, charset); }
		// MimeReader: a path setting (null as empty); the bytes of an int (big endian); bytes as digits
		// (format 1: hexadecimal); text split at a separator (each piece trimmed when asked)
		public static byte[] PX(int value) { return ByteSlicer.pL(value); }
		public static byte[] c(int format, byte[] data)
		{
			if (format != 1) throw new MailException(202, "Unsupported encoding format: " + format);
			return Encoding.ASCII.GetBytes(BitConverter.ToString(data).Replace("-", "").ToLowerInvariant());
		}
		public static string[] m(string text, string separator, bool trim)
		{
			string[] pieces = text.Split(new string[] { separator }, System.StringSplitOptions.None);
			if (trim) for (int i = 0; i < pieces.Length; i++) pieces[i] = pieces[i].Trim();
			return pieces;
		}
		// --- p7a: the text helpers of the async transport (ProxyConnection)
		public static string SafeTrim(string text) { return text == null ? "" : text.Trim(); }
		public static string SubstringRange(string text, int start, int end) { return text.Substring(start, end - start); }
		public static string SubstringFrom(string text, int start) { return text.Substring(start); }
		public static bool EqualsIgnoreCase(string first, string second) { return string.Equals(first, second, StringComparison.OrdinalIgnoreCase); }
		public static string BytesToHex(byte[] data) { return data == null ? "" : BitConverter.ToString(data).Replace("-", ""); }

		public static byte[] HexToBytes(string hex)
		{
			hex = SafeTrim(hex);
			byte[] data = new byte[hex.Length / 2];
			for (int i = 0; i < data.Length; i++) data[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
			return data;
		}

		// two hex digits of a byte (an IPv6 address read from a SOCKS5 reply)
		public static string Z(byte value) { return value.ToString("x2"); }

		// a text that may be null, as a text (TransferClient's paths)
		public static string P(string text) { return text ?? ""; }
	}
}
