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
	}
}
