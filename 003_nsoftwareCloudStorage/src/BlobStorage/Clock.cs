using System;

namespace BlobStorage
{
	/// <summary>
	/// Time and copy helpers (the Clock dialect of Clock2): milliseconds since 1970 UTC, array copies.
	/// </summary>
	internal static class Clock
	{
		public static long a() { return Clock2.J(); }
		public static long Now() { return Clock2.J(); }
		public static long GetMilliseconds() { return Clock2.J(); }

		public static void Ot(Array source, int sourceIndex, Array target, int targetIndex, int length)
		{
			Clock2.T(source, sourceIndex, target, targetIndex, length);
		}
	}
}
