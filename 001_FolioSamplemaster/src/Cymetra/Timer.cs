using System;

namespace Cymetra
{
	/// <summary>
	/// Calls back once on the main thread after the given number of seconds, unless invalidated first.
	/// </summary>
	public class Timer : IDisposable
	{
		private readonly System.Threading.Timer _timer;

		public Timer(int seconds, Action callback)
		{
			_timer = new System.Threading.Timer(state => Threading.InvokeOnMainThread(callback), null, seconds * 1000, System.Threading.Timeout.Infinite);
		}

		public void Invalidate()
		{
			_timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
		}

		public void Dispose()
		{
			_timer.Dispose();
		}
	}
}
