using System;
using System.Text;

namespace BlobStorage
{
	/// <summary>
	/// Mutable string buffer (the TextBuffer3 dialect: T() read, m() assign, a() append, H() length, L() clear).
	/// Its byte conversions (n, Q, J, x) treat the text as a byte string, one char a byte (ISO-8859-1), so
	/// binary values such as RequestSigner's digests and HMAC keys pass through it unchanged.
	/// </summary>
	internal sealed class TextBuffer3
	{
		private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
		private string text = "";

		public TextBuffer3()
		{
		}

		public static string Format(string format, params object[] args)
		{
			return TextBuffer.FormatText(format, args);
		}

		// ---- read
		public string T() { return text; }
		public string GetText() { return text; }
		public string GetValue() { return text; }
		public string GetString() { return text; }
		public string ToText() { return text; }
		public override string ToString() { return text; }
		public int H() { return text.Length; }
		public int a() { return text.Length; }
		public int GetLength() { return text.Length; }
		public int Length() { return text.Length; }
		public char Tl(int index) { return text[index]; }
		public char CharAt(int index) { return text[index]; }
		public string Th(int start) { return start >= text.Length ? "" : text.Substring(start); }
		public byte[] n() { return Latin1.GetBytes(text); }
		public long x() { long v; return long.TryParse(text.Trim(), out v) ? v : 0L; }
		public int GetInt() { int v; return int.TryParse(text.Trim(), out v) ? v : 0; }
		public int ToInt() { return GetInt(); }

		// ---- search and compare
		public int TE(char c) { return text.IndexOf(c); }
		public int Ty(char c) { return text.LastIndexOf(c); }
		public int Tr(string s) { return text.IndexOf(s, StringComparison.Ordinal); }
		public int TP(string s) { return text.LastIndexOf(s, StringComparison.Ordinal); }
		public bool Tn(string s) { return text.IndexOf(s, StringComparison.Ordinal) >= 0; }
		public bool Contains(string s) { return Tn(s); }
		public bool Ta(string s) { return text.EndsWith(s, StringComparison.Ordinal); }
		public bool EndsWith(string s) { return Ta(s); }
		public bool TT(string s) { return text.StartsWith(s, StringComparison.Ordinal); }
		public bool StartsWith(string s) { return TT(s); }
		public bool o(string s) { return text.Equals(s); }
		public bool IsEqual(string s) { return o(s); }
		public bool TextEquals(string s) { return o(s); }
		public bool Matches(string s) { return o(s); }
		public bool Z(string s) { return string.Equals(text, s, StringComparison.OrdinalIgnoreCase); }

		// ---- write
		public void m(string s) { text = s ?? ""; }
		public void Set(string s) { m(s); }
		public void SetText(string s) { m(s); }
		public void SetValue(string s) { m(s); }
		public void Assign(string s) { m(s); }
		public void Ts(TextBuffer3 other) { text = other.text; }
		public void CopyFrom(TextBuffer3 other) { Ts(other); }
		public void k(long value) { text = value.ToString(); }
		public void r(int value) { text = value.ToString(); }
		public int e(string s, int length) { m(s == null ? "" : s.Substring(0, Math.Min(length, s.Length))); return text.Length; }
		public void Q(byte[] data) { text = data == null ? "" : Latin1.GetString(data); }
		public void J(byte[] data, int length) { text = data == null ? "" : Latin1.GetString(data, 0, length); }
		public void x(byte[] data, int length) { J(data, length); }
		public void U(string format, object[] args) { text = TextBuffer.FormatText(format, args); }
		public void L() { text = ""; }
		public void Clear() { text = ""; }
		public void Reset() { text = ""; }

		public int a(string s) { text += s; return 0; }
		public void Append(string s) { text += s; }
		public void AppendText(string s) { text += s; }
		public void AppendSegment(string s) { text += s; }
		public void W(char c) { text += c; }
		public void Tm(char c) { text += c; }
		public void AppendChar(char c) { text += c; }
		public void AppendInt(int value) { text += value.ToString(); }
		public void n(long value) { text += value.ToString(); }
		public void y(long value) { text += value.ToString(); }
		public void B(string s, int length) { if (s != null) text += s.Substring(0, Math.Min(length, s.Length)); }
		public void G(string format, params object[] args) { text += TextBuffer.FormatText(format, args); }
		public void AppendFormat(string format, string value) { text += TextBuffer.FormatText(format, new object[] { value }); }
		public void TF(string s) { text += TextBuffer.UrlEncode(s); }
		public void AppendUrlEncoded(string s) { TF(s); }
		public void AppendEncoded(string s) { TF(s); }
		public void AppendEscaped(string s) { TF(s); }
		public void Tb(byte[] data) { text += TextBuffer.ToHex(data); }
		public void EnsureTrailingSlash() { if (!text.EndsWith("/")) text += "/"; }

		// ---- edit in place
		public void L(int start, int end) { text = text.Substring(start, end - start); }
		public void Slice(int start, int end) { L(start, end); }
		public void Substring(int start, int length) { text = text.Substring(start, length); }
		public void Substring(int start) { text = Th(start); }
		public void TW(int start) { text = Th(start); }
		public void U(int start) { text = Th(start); }
		public void RemoveStart(int count) { text = Th(count); }
		public void SetLength(int length) { text = length < text.Length ? text.Substring(0, Math.Max(0, length)) : text; }
		public void k(string oldValue, string newValue) { if (!string.IsNullOrEmpty(oldValue)) text = text.Replace(oldValue, newValue ?? ""); }
		public void Replace(string oldValue, string newValue) { k(oldValue, newValue); }
		public void r() { text = text.Trim(); }
		public void y() { text = text.Trim(); }
		public void TT() { text = text.Trim(); }
		public void TrimStart() { text = text.TrimStart(); }
		public void J() { text = text.ToLowerInvariant(); }
		public void m() { text = text.ToLowerInvariant(); }

		// RequestSigner (s3compat): appends value percent-encoded (%XX of its UTF-8 bytes), keeping the characters
		// the safe table marks (indexed from ' ', 32) and those in keep
		public void n(string value, bool[] safe, string keep)
		{
			StringBuilder sb = new StringBuilder(text);
			foreach (byte b in Encoding.UTF8.GetBytes(value ?? ""))
			{
				bool kept = (b >= 32 && b - 32 < safe.Length && safe[b - 32]) || (keep ?? "").IndexOf((char)b) >= 0;
				if (kept) sb.Append((char)b);
				else sb.Append('%').Append(b.ToString("X2"));
			}
			text = sb.ToString();
		}

		// ---- CertificateBuilder's name reader
		public void Assign(TextBuffer3 other) { Ts(other); }
}
}
