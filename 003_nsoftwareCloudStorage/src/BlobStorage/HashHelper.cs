using System;

namespace BlobStorage
{
	/// <summary>
	/// Byte and hash helpers of the engines.
	/// </summary>
	internal static class HashHelper
	{
		// set length bytes of data from offset to zero
		public static void a(byte[] data, int offset, int length)
		{
			Array.Clear(data, offset, length);
		}
	}
}
