using System;
using System.Globalization;

namespace BlobStorage
{
	/// <summary>
	/// The times of certificates: GeneralizedTime and UTCTime text to DateTime (UTC).
	/// </summary>
	internal static class StringTransform
	{
		// text in one of the formats; universal: the time is UTC
		public static DateTime ParseExact(string text, string[] formats, bool universal)
		{
			DateTimeStyles styles = universal ? DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal : DateTimeStyles.None;
			string[] patterns = new string[formats.Length];
			for (int i = 0; i < formats.Length; i++)
			{
				// a trailing Z is the letter Z (UTC)
				patterns[i] = formats[i].EndsWith("Z", StringComparison.Ordinal) ? formats[i].Substring(0, formats[i].Length - 1) + "'Z'" : formats[i];
			}
			return DateTime.ParseExact(text, patterns, CultureInfo.InvariantCulture, styles);
		}

		// a UTCTime (yyMMddHHmm[ss]Z, years 50-99 of the 1900s), or one given its century
		public static DateTime ParseTime(string text)
		{
			if (text.Length <= 13)
			{
				int year = int.Parse(text.Substring(0, 2), CultureInfo.InvariantCulture);
				text = (year < 50 ? "20" : "19") + text;
			}
			return ParseExact(text, new string[] { "yyyyMMddHHmmZ", "yyyyMMddHHmmssZ", "yyyyMMddHHmm", "yyyyMMddHHmmss" }, true);
		}
	}
}
