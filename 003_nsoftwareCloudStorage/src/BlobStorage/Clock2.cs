using System;

namespace BlobStorage
{
	/// <summary>
	/// Time and copy helpers of the engines: milliseconds since 1970 UTC and array copies.
	/// </summary>
	internal class Clock2
	{
		private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		// the current time in milliseconds since 1970 UTC (compared with file times and stored token times)
		public static long J()
		{
			return (long)(DateTime.UtcNow - epoch).TotalMilliseconds;
		}

		public static long GetTicks()
		{
			return J();
		}

		public static long GetTickCount()
		{
			return J();
		}

		// copy length items from source at sourceIndex to target at targetIndex
		public static void T(Array source, int sourceIndex, Array target, int targetIndex, int length)
		{
			Array.Copy(source, sourceIndex, target, targetIndex, length);
		}
	
		// Azureblob: a date read with a .NET pattern, written with another
		private DateTime date;

		public Clock2(string value, string pattern)
		{
			date = DateTime.ParseExact(value, pattern, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
		}

		public string Format(string pattern)
		{
			return date.ToString(pattern, System.Globalization.CultureInfo.InvariantCulture);
		}

		// Dropbox (FileSystemCore): the date written in another format
		public string FormatAs(string format)
		{
			return Format(format);
		}

		// Cloudfiles: a date read with the first of CloudFileClient's patterns that fits (milliseconds since
		// 1970 UTC), moved by the local offset and written with the DateFormat setting
		public Clock2(long milliseconds)
		{
			date = epoch.AddMilliseconds(milliseconds);
		}

		public static long J(string value, string[] patterns, bool universal)
		{
			System.Globalization.DateTimeStyles styles = System.Globalization.DateTimeStyles.AdjustToUniversal |
				(universal ? System.Globalization.DateTimeStyles.AssumeUniversal : System.Globalization.DateTimeStyles.AssumeLocal);
			DateTime parsed = DateTime.ParseExact(value, patterns, System.Globalization.CultureInfo.InvariantCulture, styles);
			return (long)(parsed - epoch).TotalMilliseconds;
		}

		// the local time zone's offset from UTC at this date, in milliseconds
		public int H()
		{
			return (int)TimeZoneInfo.Local.GetUtcOffset(date).TotalMilliseconds;
		}

		public void o(int milliseconds)
		{
			date = date.AddMilliseconds(milliseconds);
		}

		public string r(string pattern)
		{
			return Format(pattern);
		}
	}
}
