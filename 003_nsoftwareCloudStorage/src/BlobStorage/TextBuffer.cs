using System;
using System.Text;
using System.Text.RegularExpressions;

namespace BlobStorage
{
	/// <summary>
	/// Mutable string buffer shared by the engines; its callers use a readable and a short member dialect.
	/// </summary>
	internal sealed class TextBuffer
	{
		private string text = "";

		public TextBuffer()
		{
		}

		// ---- C-style formatting (%s, %d, %lld, %x, %c, %%) shared with TextBuffer3
		internal static string FormatText(string format, object[] args)
		{
			if (format == null) return "";
			int next = 0;
			return Regex.Replace(format, @"%(-?)(0?)(\d*)(?:ll|l|h)?([sdiuxXc%])", m =>
			{
				char kind = m.Groups[4].Value[0];
				if (kind == '%') return "%";
				object arg = (args != null && next < args.Length) ? args[next++] : null;
				string value;
				switch (kind)
				{
					case 'x': value = Convert.ToInt64(arg).ToString("x"); break;
					case 'X': value = Convert.ToInt64(arg).ToString("X"); break;
					case 'c': value = arg is char ? arg.ToString() : ((char)Convert.ToInt32(arg)).ToString(); break;
					case 'd': case 'i': case 'u': value = arg == null ? "0" : Convert.ToString(arg, System.Globalization.CultureInfo.InvariantCulture); break;
					default: value = arg == null ? "" : Convert.ToString(arg, System.Globalization.CultureInfo.InvariantCulture); break;
				}
				int width = m.Groups[3].Value.Length > 0 ? int.Parse(m.Groups[3].Value) : 0;
				if (value.Length < width)
				{
					if (m.Groups[1].Value == "-") value = value.PadRight(width);
					else value = value.PadLeft(width, m.Groups[2].Value == "0" ? '0' : ' ');
				}
				return value;
			});
		}

		internal static string UrlEncode(string value)
		{
			return value == null ? "" : Uri.EscapeDataString(value);
		}

		internal static string ToHex(byte[] data)
		{
			StringBuilder hex = new StringBuilder();
			if (data != null) foreach (byte b in data) hex.Append(b.ToString("x2"));
			return hex.ToString();
		}

		// compare ignoring case
		public static int CompareIgnoreCase(string first, string second)
		{
			return string.Compare(first ?? "", second ?? "", StringComparison.OrdinalIgnoreCase);
		}

		// compare ordinally
		public static int CompareOrdinal(string first, string second)
		{
			return string.CompareOrdinal(first ?? "", second ?? "");
		}

		// ---- read
		public string n() { return text; }
		public string GetString() { return text; }
		public string GetText() { return text; }
		public string GetValue() { return text; }
		public override string ToString() { return text; }
		public int e() { return text.Length; }
		public int GetLength() { return text.Length; }
		public int Length() { return text.Length; }
		public char CharAt(int index) { return text[index]; }
		public string Substring(int start) { return SubstringFrom(start); }
		public string SubstringFrom(int start) { return start >= text.Length ? "" : text.Substring(start); }
		public byte[] GetBytes() { return binary != null && (object)binaryText == (object)text ? (byte[])binary.Clone() : Encoding.UTF8.GetBytes(text); }

		// binary contents (keys, IVs): GetBytes() gives these bytes back while the text is not changed
		private byte[] binary;
		private string binaryText;
		public void SetBytes(byte[] data) { binary = data == null ? new byte[0] : (byte[])data.Clone(); text = binaryText = Encoding.UTF8.GetString(binary); }
		public long ToLong() { long v; return long.TryParse(text.Trim(), out v) ? v : 0L; }
		public int ToInt() { int v; return int.TryParse(text.Trim(), out v) ? v : 0; }

		// ---- search and compare
		public int IndexOf(char c) { return text.IndexOf(c); }
		public int LastIndexOf(char c) { return text.LastIndexOf(c); }
		public int IndexOf(string s) { return text.IndexOf(s, StringComparison.Ordinal); }
		public int LastIndexOf(string s) { return text.LastIndexOf(s, StringComparison.Ordinal); }
		public bool Contains(string s) { return text.IndexOf(s, StringComparison.Ordinal) >= 0; }
		public bool EndsWith(string s) { return text.EndsWith(s, StringComparison.Ordinal); }
		public bool StartsWith(string s) { return text.StartsWith(s, StringComparison.Ordinal); }
		public bool IsEqual(string s) { return text.Equals(s); }
		public bool EqualsText(string s) { return IsEqual(s); }
		public bool EqualsIgnoreCase(string s) { return string.Equals(text, s, StringComparison.OrdinalIgnoreCase); }

		// ---- write
		public void k(string s) { text = s ?? ""; }
		public void Assign(string s) { k(s); }
		public void Set(string s) { k(s); }
		public void SetText(string s) { k(s); }
		public void SetValue(string s) { k(s); }
		public void CopyFrom(TextBuffer other) { text = other.text; }
		public void AssignFrom(TextBuffer other) { CopyFrom(other); }
		public void SetNumber(long value) { text = value.ToString(); }
		public void SetLeft(string s, int length) { k(s == null ? "" : s.Substring(0, Math.Min(length, s.Length))); }
		public void SetFromUtf8(byte[] data, int length) { text = data == null ? "" : Encoding.UTF8.GetString(data, 0, length); }
		// append length bytes, one char a byte (GlacierRequest, its only caller, reads an archive in 64 KB chunks into it and sends it as ByteSlicer.ToBytes gives the chars back)
		public void n(byte[] data, int length) { if (data != null) text += Encoding.GetEncoding(28591).GetString(data, 0, length); }
		public void Format(string format, params object[] args) { text = FormatText(format, args); }
		public void o() { text = ""; }
		public void Clear() { text = ""; }

		public int x(string s) { text += s; return 0; }
		public void Append(string s) { text += s; }
		public void J(char c) { text += c; }
		// trim c from both ends (GlacierRequest, its only caller, unquotes a JSON string value so)
		public void TrimChar(char c) { text = text.Trim(c); }
		public void AppendChar(char c) { text += c; }
		public void AppendInt(int value) { text += value.ToString(); }
		public void AppendLong(long value) { text += value.ToString(); }
		public void AppendFormat(string format, params object[] args) { text += FormatText(format, args); }
		public void Nw(string s) { text += UrlEncode(s); }
		public void AppendUrlEncoded(string s) { Nw(s); }
		public void AppendEncoded(string s) { Nw(s); }
		public void AppendHex(byte[] data) { text += ToHex(data); }
		public void EncodeBase64(string s, int length) { text += Convert.ToBase64String(Encoding.UTF8.GetBytes(s.Substring(0, Math.Min(length, s.Length)))); }

		// ---- edit in place
		public void Slice(int start, int end) { text = text.Substring(start, end - start); }
		public void SetSubstring(int start, int end) { Slice(start, end); }
		public void SubstringInPlace(int start, int length) { text = text.Substring(start, length); }
		public void SliceFrom(int start) { text = SubstringFrom(start); }
		public void RemoveFirst(int count) { SliceFrom(count); }
		public void RemoveStart(int count) { SliceFrom(count); }
		public void SkipChars(int count) { SliceFrom(count); }
		public void RemoveAt(int index) { if (index >= 0 && index < text.Length) text = text.Remove(index, 1); }
		public void TrimEndChar(char c) { text = text.TrimEnd(c); }
		public void Replace(string oldValue, string newValue) { if (!string.IsNullOrEmpty(oldValue)) text = text.Replace(oldValue, newValue ?? ""); }
		public void x() { text = text.Trim(); }
		public void Trim() { text = text.Trim(); }
		public void TrimText() { text = text.Trim(); }
		public void TrimWhitespace() { text = text.Trim(); }
		public void Normalize() { text = text.Trim(); }
		public void ToLowerInPlace() { text = text.ToLowerInvariant(); }
		public void UrlDecode() { text = Uri.UnescapeDataString(text.Replace('+', ' ')); }

		// Onedrive (OneDriveClient): the query re-encoding (UrlDecode() decodes in place; SetFromUtf8(bytes) takes UTF-8 bytes) and the Range header (o(bytes) appends)
		public void SetFromUtf8(byte[] data) { text = data == null ? "" : Encoding.UTF8.GetString(data); }
		public void o(byte[] data) { if (data != null) text += Encoding.UTF8.GetString(data); }
	
		// Azureblob: Append(text, length) appends the first length characters base64-encoded, as EncodeBase64 (KeyedSlot.CopyTo of the block ids)
		public void Append(string s, int length) { EncodeBase64(s, length); }
		public void DecodeBase64() { text = Encoding.UTF8.GetString(Convert.FromBase64String(text)); }

		// Googlestorage (S3ClientBase): SetString sets the text
		public void SetString(string s) { k(s); }

		// --- Amazonglacier (GlacierRequest gathers its tree hashes with it) ---
		// append the first length chars of s
		public void AppendPrefix(string s, int length) { text += s == null ? "" : s.Substring(0, Math.Min(length, s.Length)); }
	}
}
