using System;
using System.Text;

namespace BlobStorage
{
	/// <summary>
	/// String and byte helpers of the engines (the StringUtil dialect of ByteSlicer's conversions).
	/// </summary>
	internal class StringUtil
	{
		// ---- text to bytes
		public static byte[] Pd(string text) { return ByteSlicer.GetDefaultBytes(text); }

		// ---- bytes to text

		// ---- slices
		public static byte[] SubArray(byte[] data, int offset, int length) { return ByteSlicer.T(data, offset, length); }

		// hexadecimal text to number


		// unsigned integer as length bytes, big endian (ToBigEndianBytes), and back (ReadBigEndian)
		public static byte[] ToBigEndianBytes(long value, int length)
		{
			byte[] data = new byte[length];
			ByteSlicer.WriteBigEndian(value, data, 0, length);
			return data;
		}

		public static long ReadBigEndian(byte[] data, int offset, int length)
		{
			long value = 0;
			for (int i = 0; i < length; i++) value = (value << 8) | data[offset + i];
			return value;
		}

		public static bool Xd(string first, string second) { return ByteSlicer.EqualsIgnoreCase(first, second); }
		// the pieces of text between the separators
		public static string[] SplitText(string text, string separator) { return text.Split(new string[] { separator }, System.StringSplitOptions.None); }

		// RequestSigner (s3compat): bytes as text of a charset
		public static string GetCharsetString(byte[] data, string charset) { return ByteSlicer.GetCharsetString(data, 0, data.Length, charset); }

		// --- Amazonglacier (the names the XML reader ContentWriter calls; the same as ByteSlicer's) ---
		// bytes as text in the named encoding (UTF-8 when the name is empty or unknown)
		public static string GetStringOrUtf8(byte[] data, string encoding)
		{
			System.Text.Encoding enc = System.Text.Encoding.UTF8;
			try { if (!string.IsNullOrEmpty(encoding)) enc = System.Text.Encoding.GetEncoding(encoding); }
			catch (System.ArgumentException) { }
			return enc.GetString(data);
		}

		// --- XmlDocumentLoader reads the lengths of the saved document tree (big endian, as ToBigEndianBytes writes them) ---
		// text of bytes in the default charset (TextProcessor's written XML); text as bytes of a charset (StreamProcessor's JSON)
		public static byte[] GetBytes(string text, string charset) { return string.IsNullOrEmpty(charset) ? ByteSlicer.GetDefaultBytes(text) : ByteSlicer.GetCharsetBytes(text, charset); }
		// MimeReader: a path setting (null as empty); the bytes of an int (big endian); bytes as digits
		// (format 1: hexadecimal); text split at a separator (each piece trimmed when asked)
		public static byte[] ToLowerHexBytes(int format, byte[] data)
		{
			if (format != 1) throw new MailException(202, "Unsupported encoding format: " + format);
			return Encoding.ASCII.GetBytes(BitConverter.ToString(data).Replace("-", "").ToLowerInvariant());
		}
		public static string[] SplitAt(string text, string separator, bool trim)
		{
			string[] pieces = text.Split(new string[] { separator }, System.StringSplitOptions.None);
			if (trim) for (int i = 0; i < pieces.Length; i++) pieces[i] = pieces[i].Trim();
			return pieces;
		}
		// --- the text helpers of the async transport (ProxyConnection)
		public static string SafeTrim(string text) { return text == null ? "" : text.Trim(); }
		public static string SubstringRange(string text, int start, int end) { return text.Substring(start, end - start); }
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
		public static string ToHexByte(byte value) { return value.ToString("x2"); }

		// ---- CertificateBuilder
		public static string Slice(string text, int start, int end) { return text.Substring(start, end - start); }
		public static string SubstringFrom(string text, int start) { return start >= text.Length ? "" : text.Substring(start); }
		public static bool IsNullOrEmpty(string text) { return string.IsNullOrEmpty(text); }
		public static int ParseInt(string text) { return int.Parse(text, System.Globalization.CultureInfo.InvariantCulture); }
		public static byte[] GetUtf8Bytes(string text) { return Encoding.UTF8.GetBytes(text ?? ""); }
		public static byte[] GetAsciiBytes(string text) { return Encoding.ASCII.GetBytes(text ?? ""); }
		public static byte[] GetPasswordBytes(string password) { return Encoding.UTF8.GetBytes(password ?? ""); }
		public static string GetString(byte[] data) { return data == null ? "" : Encoding.UTF8.GetString(data); }
		public static string BytesToString(byte[] data) { return data == null ? "" : ByteSlicer.ToText(data); }
		public static string ToAsciiString(byte[] data) { return data == null ? "" : ByteSlicer.ToText(data); }
		public static string DecodeUtf8(byte[] data) { return data == null ? "" : Encoding.UTF8.GetString(data); }
		public static string DecodeString(byte[] data, string charset) { return data == null ? "" : Encoding.GetEncoding(charset).GetString(data); }
		public static byte[] EncodeString(string text, string charset) { return Encoding.GetEncoding(charset).GetBytes(text ?? ""); }
		public static string ToHexString(byte[] data) { return BitConverter.ToString(data ?? new byte[0]).Replace("-", ""); }
		public static byte[] FromHex(string hex)
		{
			byte[] result = new byte[hex.Length / 2];
			for (int i = 0; i < result.Length; i++) result[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
			return result;
		}
		// the bytes as hexadecimal text (encoding 8), upper case
		public static byte[] Encode(int encoding, byte[] data, int offset, int length) { return ToHexBytes(encoding, ByteSlicer.T(data, offset, length), true); }
		public static byte[] ToHexBytes(int encoding, byte[] data, bool upperCase)
		{
			string hex = BitConverter.ToString(data).Replace("-", "");
			return Encoding.ASCII.GetBytes(upperCase ? hex : hex.ToLowerInvariant());
		}
		public static byte[] Base64Encode(byte[] data, bool lineBreaks) { return Encoding.ASCII.GetBytes(Convert.ToBase64String(data, lineBreaks ? Base64FormattingOptions.InsertLineBreaks : Base64FormattingOptions.None)); }
		// four bytes, high byte first
		public static byte[] IntToBytes(int value) { return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }; }
		public static bool StartsWithZero(byte[] data) { return data != null && data.Length > 0 && data[0] == 0; }
		public static byte[] PrependZeros(int count, byte[] data)
		{
			byte[] result = new byte[data.Length + count];
			Array.Copy(data, 0, result, count, data.Length);
			return result;
		}
		public static byte[] ToPem(byte[] der, string label) { return ByteSlicer.ToPem(der, label); }
		// PEM text of data with headers, its base64 in lines of lineLength
		public static byte[] EncodePem(byte[] data, string label, int encoding, int lineLength, string headers)
		{
			string body = Convert.ToBase64String(data);
			StringBuilder text = new StringBuilder("-----BEGIN " + label + "-----\r\n" + (headers ?? ""));
			for (int i = 0; i < body.Length; i += lineLength) text.Append(body.Substring(i, Math.Min(lineLength, body.Length - i))).Append("\r\n");
			text.Append("-----END " + label + "-----\r\n");
			return Encoding.ASCII.GetBytes(text.ToString());
		}

		// ---- the key store: KeyStore.cs, CertificateBuilder.ParseAndVerify.cs
		// the parts of text between separators, trimmed, empty parts left out when asked
		public static string[] SplitParts(string text, string separator, bool trim, bool removeEmpty)
		{
			System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
			foreach (string part in text.Split(new string[] { separator }, StringSplitOptions.None))
			{
				string value = trim ? part.Trim() : part;
				if (!removeEmpty || value.Length > 0) parts.Add(value);
			}
			return parts.ToArray();
		}
		// data decoded: 1 base64 text, 8 hexadecimal text
		public static byte[] Decode(int encoding, byte[] data)
		{
			string text = Encoding.ASCII.GetString(data).Replace("\r", "").Replace("\n", "").Trim();
			return encoding == 8 ? FromHex(text) : Convert.FromBase64String(text);
		}
		public static byte[] FromBase64(string base64) { return Convert.FromBase64String(base64.Replace("\r", "").Replace("\n", "").Trim()); }
		// true when data is binary DER (a SEQUENCE), not text
		// a serial number in hexadecimal text as bytes
		public static byte[] SerialToBytes(string hex) { hex = (hex ?? "").Replace(" ", ""); return FromHex(hex.Length % 2 == 1 ? "0" + hex : hex); }
	
		// ---- CertStoreManager: store data, paths and texts as the certificate manager converts them
		public static byte[] CopyRange(byte[] data, int offset, int length) { return ByteSlicer.Slice(data, offset, length); }
		public static string Encode(int kind, string text) { return ByteSlicer.ConvertText(kind, text); }
		public static byte[] EncodeBytes(int kind, byte[] data) { return ByteSlicer.ConvertBytes(kind, data); }
		public static string GetText(byte[] data) { return ByteSlicer.GetString(data); }
		public static string GetTextRange(byte[] data, int offset, int end) { return ByteSlicer.GetStringRange(data, offset, end); }
		public static bool IsBinary(byte[] data) { return ByteSlicer.IsBinary(data); }
		public static string ToPath(byte[] data) { return ByteSlicer.ToText(data); }
		public static byte[] ParseData(string text) { return ByteSlicer.EncodeString(text); }
		public static byte[] ToBytes(string text) { return ByteSlicer.ToBytes(text); }
		public static string ToHex(byte[] data) { return ByteSlicer.ToHex(data); }
		public static byte[] IntToBytes(int flags, int length) { return ByteSlicer.ToBitBytes(flags, length); }
		public static byte[] Clone(byte[] data) { return ByteSlicer.Copy(data); }
		public static byte[] ToBase64(byte[] data, bool lineBreaks) { return ByteSlicer.Base64Encode(data, lineBreaks); }
		public static byte[] Base64Encode(byte[] data) { return ByteSlicer.ToBase64(data); }
		public static byte[] PemEncode(byte[] der, string label) { return ByteSlicer.PemEncode(der, label); }
		public static string[] Split(string text, string separator) { return ByteSlicer.Split(text, separator); }
		public static string NormalizeName(string name) { return ByteSlicer.DecodeStoreName(name); }

		// ---- async TLS engine
		// a number as hexadecimal text of (at least) the given number of bytes
		public static string ToHexString(long value, int bytes, bool lowerCase)
		{
			return value.ToString((lowerCase ? "x" : "X") + (bytes * 2).ToString());
		}

		// bytes as hexadecimal text (the key log's form)
		public static string ToLowerHex(byte[] data)
		{
			return data == null ? "" : BitConverter.ToString(data).Replace("-", "").ToLowerInvariant();
		}

		// HttpClientSession: a text's bytes in base64 (the Basic credentials; mode 1: UTF-8), count bytes at
		// offset, and their text (the request body logged)
		public static string ToBase64Utf8(int mode, string text) { return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text)); }
		public static string Xd(byte[] data, int offset, int count) { return ByteSlicer.GetDefaultString(data, offset, count); }

		// a big-endian number of length bytes at offset
		public static int ReadBigEndianInt(byte[] data, int offset, int length)
		{
			return (int)ReadBigEndian(data, offset, length);
		}

		// a number as hexadecimal text of (at least) the given number of digits
		public static string ToHexDigits(int value, int digits)
		{
			return value.ToString("X" + digits.ToString());
		}

		// first followed by second
		public static byte[] Concat(byte[] first, byte[] second)
		{
			return ProtocolConstants.Concat(first, second);
		}

		// the time now in seconds (session tickets' issue time)
		public static long NowInSeconds()
		{
			return DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond;
		}

		// ---- OcspRequestor.cs: the OCSP client and proxy settings
		public static byte[] CopyBytes(byte[] data) { return data == null ? null : (byte[])data.Clone(); }
		public static bool IsEmpty(string text) { return string.IsNullOrEmpty(text); }
		public static string Substring(string text, int start, int end) { return text.Substring(start, end - start); }
		public static bool BytesEqual(byte[] first, byte[] second) { return ByteSlicer.AreEqual(first, second); }
		public static string EmptyIfNull(string text) { return text ?? ""; }
	}
}
