using System;
using System.Threading;

namespace BlobStorage
{
	/// <summary>
	/// The UI synchronization context of the calling thread, when it has one.
	/// </summary>
	internal static class SyncContextHelper
	{
		// whether the calling thread runs a UI message loop
		public static bool a()
		{
			SynchronizationContext context = SynchronizationContext.Current;
			return context != null && context.GetType() != typeof(SynchronizationContext);
		}

		// let the UI loop run the work queued to it
		public static void T()
		{
			Thread.Sleep(0);
		}
	}
}
