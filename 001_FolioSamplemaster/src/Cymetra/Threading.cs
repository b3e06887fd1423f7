using System;
using System.Threading.Tasks;
using Android.App;

namespace Cymetra
{
	public static class Threading
	{
		/// <summary>
		/// Runs the action on the UI thread of the current activity (at once when no activity is shown yet).
		/// </summary>
		public static void InvokeOnMainThread(Action action)
		{
			Activity activity = App.CurrentActivity;
			if (activity != null)
			{
				activity.RunOnUiThread(action);
			}
			else
			{
				action();
			}
		}

		/// <summary>
		/// Runs the work on a worker thread, then the optional done action on the main thread.
		/// </summary>
		public static void InvokeOnWorkerThread(Action work, Action done = null)
		{
			Task.Run(() =>
			{
				try
				{
					work();
				}
				finally
				{
					if (done != null)
					{
						InvokeOnMainThread(done);
					}
				}
			});
		}

		public static void Sleep(int milliseconds)
		{
			System.Threading.Thread.Sleep(milliseconds);
		}
	}
}
