using System;

namespace BlobStorage
{
	/// <summary>
	/// File mask matching of CloudFileClient's directory listing: '*' stands for any run of characters, '?' for one.
	/// </summary>
	internal static class FileMaskMatcher
	{
		public static bool Matches(string name, string mask, bool ignoreCase)
		{
			if (ignoreCase)
			{
				name = name.ToLowerInvariant();
				mask = mask.ToLowerInvariant();
			}
			int n = 0, m = 0, starMask = -1, starName = 0;
			while (n < name.Length)
			{
				if (m < mask.Length && (mask[m] == '?' || mask[m] == name[n]))
				{
					n++;
					m++;
				}
				else if (m < mask.Length && mask[m] == '*')
				{
					starMask = m++;
					starName = n;
				}
				else if (starMask >= 0)
				{
					m = starMask + 1;
					n = ++starName;
				}
				else
				{
					return false;
				}
			}
			while (m < mask.Length && mask[m] == '*') m++;
			return m == mask.Length;
		}
	}
}
