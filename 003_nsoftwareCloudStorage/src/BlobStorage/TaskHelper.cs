using System;
using System.Threading.Tasks;

namespace BlobStorage
{
	/// <summary>
	/// Task helpers of the async transport.
	/// </summary>
	internal static class TaskHelper
	{
		// run a task without waiting for it; its failure is observed, not thrown
		public static void a(Task task)
		{
			task.ContinueWith(done => { Exception ignored = done.Exception; }, TaskContinuationOptions.OnlyOnFaulted);
		}

		// ---- the key store's synchronous calls of async members: the task's result
		public static T H<T>(Task<T> task)
		{
			return task.GetAwaiter().GetResult();
		}
}
}
