using System;
using System.Threading;

namespace BlobStorage
{
	/// <summary>
	/// Thread helpers of the async transport.
	/// </summary>
	internal static class ThreadUtil
	{
		// wake every thread waiting on monitor
		public static void u(object monitor)
		{
			lock (monitor)
			{
				Monitor.PulseAll(monitor);
			}
		}

		// copy length bytes of source from sourceIndex into destination at destinationIndex
		public static void T(byte[] source, int sourceIndex, byte[] destination, int destinationIndex, int length)
		{
			PlatformUtil.CopyBytes(source, sourceIndex, destination, destinationIndex, length);
		}
	}
}
