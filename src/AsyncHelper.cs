/*
 * Queues an action on a thread-pool thread, calling SetThreadCultureInfo there first, and returns
 * without waiting for it.
 */
using System;
using System.Threading;

namespace Box
{
	internal static class AsyncHelper
	{
		public static void SetThreadCultureInfo()
		{
		}

		public static void Invoke(Action action)
		{
			ThreadPool.QueueUserWorkItem(
				_ =>
				{
					SetThreadCultureInfo();
					action();
				});
		}
	}
}
