using System;
using System.Text;

namespace BlobStorage
{
	/// <summary>
	/// Byte and text conversion helpers: slices, charsets and integer packing.
	/// </summary>
	internal class ByteSlicer
	{
		private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

		// ---- used by the TLS connection
		// seconds since 1970
		public static long UnixSeconds() { return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds; }
		// big-endian integer of length bytes
		public static int ReadBigEndianInt(byte[] data, int offset, int length) { int value = 0; for (int i = 0; i < length; i++) value = (value << 8) | data[offset + i]; return value; }
		// split on a separator, trimming (trim) and dropping empty items (skipEmpty)
		public static string[] Tokenize(string text, string separator, bool trim, bool skipEmpty)
		{
			string[] parts = (text ?? "").Split(new string[] { separator }, StringSplitOptions.None);
			System.Collections.Generic.List<string> result = new System.Collections.Generic.List<string>();
			foreach (string part in parts) { string item = trim ? part.Trim() : part; if (item.Length > 0 || !skipEmpty) result.Add(item); }
			if (result.Count == 1 && result[0].Length == 0) return new string[0];
			return result.ToArray();
		}
		// lower-case hex text as bytes
		public static byte[] ToLowerHexBytes(byte[] data) { return ToBytes(BitConverter.ToString(data ?? new byte[0]).Replace("-", "").ToLowerInvariant()); }
		public static string ToHexString(int value) { return value.ToString("X"); }
		// hex of a value, bytes wide
		public static string ToHexString(int value, int bytes) { return ((uint)value).ToString("X" + (2 * bytes)); }
		public static string ToHexString(uint value, int bytes, bool upper) { string hex = value.ToString("x" + (2 * bytes)); return upper ? hex.ToUpperInvariant() : hex; }
		public static byte[] Concat(byte[] first, byte[] second) { byte[] result = new byte[first.Length + second.Length]; Array.Copy(first, result, first.Length); Array.Copy(second, 0, result, first.Length, second.Length); return result; }
		public static bool AreEqual(byte[] first, byte[] second)
		{
			if (first == null || second == null || first.Length != second.Length) return first == second;
			int diff = 0; for (int i = 0; i < first.Length; i++) diff |= first[i] ^ second[i];
			return diff == 0;
		}
		public static bool IsEmpty(string text) { return text == null || text.Length == 0; }
		// PEM text of DER bytes
		public static byte[] ToPem(byte[] der, string label)
		{
			string body = Convert.ToBase64String(der, Base64FormattingOptions.InsertLineBreaks).Replace("\r\n", "\n");
			return ToBytes("-----BEGIN " + label + "-----\n" + body + "\n-----END " + label + "-----\n");
		}

		// default charset of the engines
		public static Encoding DefaultEncoding() { return Encoding.Default; }

		// ---- charset conversions
		public static byte[] ToBytes(string text) { return Latin1.GetBytes(text ?? ""); }
		public static string ToText(byte[] data) { return data == null ? "" : Latin1.GetString(data); }
		public static byte[] GetDefaultBytes(string text) { return DefaultEncoding().GetBytes(text ?? ""); }
		public static string GetDefaultString(byte[] data) { return data == null ? "" : DefaultEncoding().GetString(data); }
		public static string GetDefaultString(byte[] data, int offset, int length) { return DefaultEncoding().GetString(data, offset, length); }
		public static byte[] GetCharsetBytes(string text, string charset) { return (string.IsNullOrEmpty(charset) ? Encoding.UTF8 : Encoding.GetEncoding(charset)).GetBytes(text ?? ""); }
		public static string GetCharsetString(byte[] data, string charset) { return data == null ? "" : Encoding.GetEncoding(charset).GetString(data); }
		public static string GetCharsetString(byte[] data, int offset, int length, string charset) { return Encoding.GetEncoding(charset).GetString(data, offset, length); }
		public static byte[] ToUtf8Bytes(string text) { return Encoding.UTF8.GetBytes(text ?? ""); }
		// the network-order bytes of an integer, without leading zero bytes (one byte for 0..255: HeaderParameter's
		// decoded bytes, EdDSA's context length)
		public static byte[] ToMinimalBytes(int value) { byte[] data = { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }; int start = 0; while (start < 3 && data[start] == 0) start++; return T(data, start, 4 - start); }

		// ---- slices
		public static string Slice(string text, int start, int end) { return text.Substring(start, end - start); }
		public static string SubstringFrom(string text, int start) { return start >= text.Length ? "" : text.Substring(start); }
		public static byte[] T(byte[] data, int offset, int length)
		{
			byte[] result = new byte[length];
			Array.Copy(data, offset, result, 0, length);
			return result;
		}

		// hexadecimal text to number
		public static long ParseHex(string hex) { return Convert.ToInt64(hex, 16); }


		public static string ToHex(byte[] data) { return TextBuffer.ToHex(data); }

		public static byte[] CopyOf(byte[] data) { return data == null ? null : (byte[])data.Clone(); }

		public static bool EqualsIgnoreCase(string first, string second) { return string.Equals(first, second, StringComparison.OrdinalIgnoreCase); }

		// ---- 32-bit integers packed big endian (WriteBigEndian/ReadBigEndian) and little endian (WriteLittleEndian/ReadLittleEndian)
		public static void WriteBigEndian(long value, byte[] data, int offset, int length)
		{
			for (int i = 0; i < length; i++) data[offset + i] = (byte)(value >> (8 * (length - 1 - i)));
		}

		public static long ReadBigEndian(byte[] data, int offset, int length)
		{
			long value = 0;
			for (int i = 0; i < length; i++) value = (value << 8) | data[offset + i];
			return value;
		}

		public static void WriteLittleEndian(long value, byte[] data, int offset, int length)
		{
			for (int i = 0; i < length; i++) data[offset + i] = (byte)(value >> (8 * i));
		}

		public static long ReadLittleEndian(byte[] data, int offset, int length)
		{
			long value = 0;
			for (int i = length - 1; i >= 0; i--) value = (value << 8) | data[offset + i];
			return value;
		}
	
		// base64 of data, as ASCII bytes (TransferEngine2's encoded digest: Box's "Digest: sha=...")
		public static byte[] Base64Encode(byte[] data, bool lineBreaks)
		{
			return Encoding.ASCII.GetBytes(Convert.ToBase64String(data, lineBreaks ? Base64FormattingOptions.InsertLineBreaks : Base64FormattingOptions.None));
		}

		// a value of its own for each call, of one length (Azureblob's block ids, each fragment's own)
		public static string NewUniqueId()
		{
			return Guid.NewGuid().ToString("N");
		}
	
		// base64 (ToBase64Text) and base64url without padding (ToBase64Url) of data
		public static string ToBase64Text(byte[] data) { return Convert.ToBase64String(data); }
		public static string ToBase64Url(byte[] data) { return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_'); }

		// bytes of base64url text
		public static byte[] FromBase64Url(string text)
		{
			string value = (text ?? "").Replace('-', '+').Replace('_', '/');
			switch (value.Length % 4) { case 2: value += "=="; break; case 3: value += "="; break; }
			return Convert.FromBase64String(value);
		}

		// whether data is base64url text
		public static bool IsBase64Url(byte[] data)
		{
			foreach (byte b in data)
			{
				if (!((b >= 'A' && b <= 'Z') || (b >= 'a' && b <= 'z') || (b >= '0' && b <= '9') || b == '-' || b == '_' || b == '=')) return false;
			}
			return data.Length > 0;
		}

		// bytes of hex text
		public static byte[] FromHex(string hex)
		{
			string digits = (hex ?? "").Replace(" ", "").Replace(":", "");
			byte[] data = new byte[digits.Length / 2];
			for (int i = 0; i < data.Length; i++) data[i] = Convert.ToByte(digits.Substring(i * 2, 2), 16);
			return data;
		}

		// encode text (EncodeText) or bytes (EncodeBytes): 3 URL encoding, 14 base64url
		public static string EncodeText(int kind, string text)
		{
			if (kind == 3) return Uri.EscapeDataString(text ?? "");
			if (kind == 14) return ToBase64Url(Encoding.UTF8.GetBytes(text ?? ""));
			throw new MailProtocolException(202, "Unsupported encoding: " + kind);
		}

		public static byte[] EncodeBytes(int kind, byte[] data)
		{
			if (kind == 1) return Encoding.ASCII.GetBytes(Convert.ToBase64String(data));
			if (kind == 14) return Encoding.ASCII.GetBytes(ToBase64Url(data));
			if (kind == 3) return Encoding.ASCII.GetBytes(Uri.EscapeDataString(Encoding.UTF8.GetString(data)));
			throw new MailProtocolException(202, "Unsupported encoding: " + kind);
		}

		// URL-decoded text
		public static string UrlDecode(string text) { return Uri.UnescapeDataString((text ?? "").Replace('+', ' ')); }

		// whether a URL is already percent-encoded
		public static bool IsPercentEncoded(string url) { return url != null && System.Text.RegularExpressions.Regex.IsMatch(url, "%[0-9A-Fa-f]{2}"); }

		// the address text of a host, as bytes
		public static byte[] GetHostBytes(string host) { return Encoding.ASCII.GetBytes(host ?? ""); }

		// the parts of text between separators, optionally trimmed
		public static string[] SplitAt(string text, string separator, bool trim)
		{
			string[] parts = (text ?? "").Split(new string[] { separator }, StringSplitOptions.None);
			if (trim) for (int i = 0; i < parts.Length; i++) parts[i] = parts[i].Trim();
			return parts;
		}

		public static bool IsNullOrEmpty(string text) { return string.IsNullOrEmpty(text); }
		public static string BytesToString(byte[] data) { return data == null ? "" : Encoding.UTF8.GetString(data); }
		public static byte[] StringToBytes(string text) { return Encoding.UTF8.GetBytes(text ?? ""); }

		// Onedrive (OneDriveClient): whether the bytes are well-formed UTF-8
		public static bool IsUtf8(byte[] data) { try { new UTF8Encoding(false, true).GetString(data ?? new byte[0]); return true; } catch (ArgumentException) { return false; } }

		// Azureblob
		// Amazonglacier (ArchiveData), Hadoopdfs (ResourceData): the length bytes of data from offset
		public static byte[] Slice(byte[] data, int offset, int length) { byte[] part = new byte[length]; Array.Copy(data, offset, part, 0, length); return part; }
		public static byte[] CopyBytes(byte[] data, int offset, int length) { return Slice(data, offset, length); }

		// Box (HeaderParser): the text from start up to end
		public static string Substring(string text, int start, int end) { return Slice(text, start, end); }
		// transport (MIME: MimeMessage, MimePart2): the four bytes of a number, high byte first
		public static byte[] IntToBytes(int value) { return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }; }
		// ---- Pkcs12Archive
		// true when the data is binary DER (a SEQUENCE), not base64 text
		public static bool IsDer(byte[] data) { return data != null && data.Length > 0 && data[0] == 0x30; }
		// the data decoded: 1 from base64 text
		public static byte[] DecodeData(int encoding, byte[] data) { return encoding == 1 ? Convert.FromBase64String(ToText(data).Replace("\r", "").Replace("\n", "").Trim()) : data; }
		// the bytes as hexadecimal text
		public static string ToUpperHex(byte[] data, int offset, int length) { return BitConverter.ToString(data, offset, length).Replace("-", ""); }

		// ---- certificate helper, certificate manager, OCSP
		public static byte[] Copy(byte[] data) { return CopyOf(data); }
		public static byte[] Clone(byte[] data) { return CopyOf(data); }
		// text as bytes and back, one byte a character
		public static byte[] GetBytes(string text) { return ToBytes(text); }
		public static byte[] EncodeString(string text) { return ToBytes(text); }
		public static string GetString(byte[] data) { return ToText(data); }
		public static string ToFileName(byte[] data) { return ToText(data); }
		public static string GetStringRange(byte[] data, int offset, int end) { return Latin1.GetString(data, offset, (end < 0 ? data.Length : end) - offset); }
		public static string SliceFrom(string text, int start) { return SubstringFrom(text, start); }
		public static string[] Split(string text, string separator) { return Tokenize(text, separator, false, false); }
		public static string[] Split(string text, string separator, bool trim) { return Tokenize(text, separator, trim, false); }
		public static string[] SplitOn(string text, string separator) { return Tokenize(text, separator, true, true); }
		// a system store's name as the registry keeps it
		public static string DecodeStoreName(string name) { return name ?? ""; }
		// a serial number given as hex text
		public static byte[] SerialToBytes(string hex) { return FromHex(hex); }
		public static byte[] FromBase64(string text) { return Convert.FromBase64String((text ?? "").Replace("\r", "").Replace("\n", "").Trim()); }
		public static byte[] ToBase64(byte[] data) { return Base64Encode(data, false); }
		// PEM of DER bytes under a label
		public static byte[] PemEncode(byte[] der, string label) { return ToPem(der, label); }
		// bytes that are not printable text
		public static bool IsBinary(byte[] data)
		{
			if (data == null) return false;
			foreach (byte b in data)
			{
				if (b < 0x20 && b != '\r' && b != '\n' && b != '\t') return true;
				if (b > 0x7E) return true;
			}
			return false;
		}
		// bytes (ConvertBytes) or text (ConvertText) encoded: 1 base64, 8 hex
		public static byte[] ConvertBytes(int kind, byte[] data)
		{
			if (kind == 1) return Base64Encode(data, false);
			if (kind == 8) return ToBytes(BitConverter.ToString(data ?? new byte[0]).Replace("-", ""));
			throw new MailProtocolException(202, "Unsupported encoding: " + kind);
		}
		public static string ConvertText(int kind, string text) { return ToText(ConvertBytes(kind, ToUtf8Bytes(text))); }
		// the first length bytes, zero-padded
		public static byte[] Resize(int length, byte[] data)
		{
			byte[] result = new byte[length];
			Array.Copy(data, result, Math.Min(length, data.Length));
			return result;
		}
		// the key usage flags as BIT STRING bytes (first byte the low flags, then the high ones)
		public static byte[] ToBitBytes(int flags, int length)
		{
			if (length > 1 && (flags & 0xFF00) != 0) return new byte[] { (byte)(flags & 0xFF), (byte)((flags >> 8) & 0xFF) };
			return new byte[] { (byte)(flags & 0xFF) };
		}
		// --- XmlWriterCore takes the text after a position ---
		public static string Substring(string text, int start) { return SubstringFrom(text, start); }

		// ---- SchannelSession, SSLPipeline.cs: PEM text of base64 text (lines of 64 characters)
		public static byte[] WrapPem(byte[] base64, string label)
		{
			string text = Encoding.ASCII.GetString(base64);
			StringBuilder pem = new StringBuilder("-----BEGIN " + label + "-----\n");
			for (int i = 0; i < text.Length; i += 64) pem.Append(text.Substring(i, Math.Min(64, text.Length - i))).Append('\n');
			pem.Append("-----END " + label + "-----\n");
			return Encoding.ASCII.GetBytes(pem.ToString());
		}
	}
}
