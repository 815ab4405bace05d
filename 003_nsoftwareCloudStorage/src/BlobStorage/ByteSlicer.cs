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

		// default charset of the engines
		public static Encoding c() { return Encoding.Default; }

		// ---- charset conversions
		public static byte[] Tx(string text) { return Latin1.GetBytes(text ?? ""); }
		public static string Tm(byte[] data) { return data == null ? "" : Latin1.GetString(data); }
		public static byte[] Ta(string text) { return c().GetBytes(text ?? ""); }
		public static string TK(byte[] data) { return data == null ? "" : c().GetString(data); }
		public static string QT(byte[] data, int offset, int length) { return c().GetString(data, offset, length); }
		public static byte[] gs(string text, string charset) { return Encoding.GetEncoding(charset).GetBytes(text ?? ""); }
		public static string gR(byte[] data, string charset) { return data == null ? "" : Encoding.GetEncoding(charset).GetString(data); }
		public static string r(byte[] data, int offset, int length, string charset) { return Encoding.GetEncoding(charset).GetString(data, offset, length); }
		public static byte[] TO(string text) { return Encoding.UTF8.GetBytes(text ?? ""); }
		public static string TJ(byte[] data) { return data == null ? "" : Encoding.UTF8.GetString(data); }
		public static byte[] Tw(int value) { return Ta(value.ToString()); }

		// ---- slices
		public static string Z(string text, int start, int end) { return text.Substring(start, end - start); }
		public static string gX(string text, int start) { return start >= text.Length ? "" : text.Substring(start); }
		public static byte[] T(byte[] data, int offset, int length)
		{
			byte[] result = new byte[length];
			Array.Copy(data, offset, result, 0, length);
			return result;
		}

		// hexadecimal text to number
		public static long TE(string hex) { return Convert.ToInt64(hex, 16); }
		public static long Tz(string hex) { return Convert.ToInt64(hex, 16); }

		public static bool gw(string first, string second) { return string.Equals(first, second, StringComparison.OrdinalIgnoreCase); }

		// ---- 32-bit integers packed big endian (U/Qb) and little endian (L/Qn)
		public static void U(long value, byte[] data, int offset, int length)
		{
			for (int i = 0; i < length; i++) data[offset + i] = (byte)(value >> (8 * (length - 1 - i)));
		}

		public static int Qb(byte[] data, int offset, int length)
		{
			int value = 0;
			for (int i = 0; i < length; i++) value = (value << 8) | data[offset + i];
			return value;
		}

		public static void L(long value, byte[] data, int offset, int length)
		{
			for (int i = 0; i < length; i++) data[offset + i] = (byte)(value >> (8 * i));
		}

		public static int Qn(byte[] data, int offset, int length)
		{
			int value = 0;
			for (int i = length - 1; i >= 0; i--) value = (value << 8) | data[offset + i];
			return value;
		}
	
		// hex digits of data, as ASCII bytes (upper or lower case)
		public static byte[] Od(byte[] data, bool upperCase)
		{
			StringBuilder hex = new StringBuilder(data.Length * 2);
			foreach (byte b in data) hex.Append(b.ToString(upperCase ? "X2" : "x2"));
			return Encoding.ASCII.GetBytes(hex.ToString());
		}

		// the current time as an HTTP date (RFC 1123)
		public static string I()
		{
			return DateTime.UtcNow.ToString("r", System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
