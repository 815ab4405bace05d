/*
 * Static helpers sharing one System.Random: NextRandom returns 0 up to but excluding maxNumber,
 * and ToHexString writes each byte as two uppercase digits, high nibble first, so 0x3C becomes
 * "3C".
 */
using System;
using BlobStorage;

namespace BlobStorage
{
	internal sealed class RandomHelper
	{
		public static int NextRandom(int maxNumber)
		{
			return random.Next(0, maxNumber);
		}

		private static char[] hexchars = {'0','1','2','3','4','5','6','7',
			                                 '8','9','A','B','C','D','E','F'};

		public static string ToHexString(byte[] array)
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder();
			for (int i=0; i < array.Length; i++)
			{
				result.Append(hexchars[(array[i] & 0xFF) >> 4]);    // high nibble
				result.Append(hexchars[array[i] & 0x0F]);       // low nibble
			}
			return result.ToString();
		}

		private static System.Random random = new System.Random();
	}
}
