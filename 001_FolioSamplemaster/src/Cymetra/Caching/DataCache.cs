using System;

namespace Cymetra.Caching
{
	/// <summary>
	/// Data filled on demand by the subclass and kept for a while before it is filled again.
	/// </summary>
	public abstract class DataCache<T>
	{
		private readonly bool _requiresAuthentication;
		private readonly TimeSpan _lifetime;
		private DateTime _filled = DateTime.MinValue;

		protected DataCache(bool requiresAuthentication, int lifetimeSeconds)
		{
			_requiresAuthentication = requiresAuthentication;
			_lifetime = TimeSpan.FromSeconds(lifetimeSeconds);
		}

		protected abstract bool IsAuthenticated { get; }

		protected abstract void FillCache(Action<T> callback);

		public void Update(bool forceReload, Action<bool> callback)
		{
			Update(forceReload, callback, null);
		}

		/// <summary>
		/// Fills the cache when forced or stale; the callback tells whether new data came.
		/// </summary>
		public virtual void Update(bool forceReload, Action<bool> callback, DataCacheOptions options)
		{
			if ((_requiresAuthentication && !IsAuthenticated) || (!forceReload && DateTime.Now - _filled < _lifetime))
			{
				if (callback != null)
				{
					callback(false);
				}
				return;
			}

			FillCache(data =>
			{
				bool refreshed = data != null;
				if (refreshed)
				{
					_filled = DateTime.Now;
				}

				if (callback != null)
				{
					callback(refreshed);
				}
			});
		}
	}

	public class DataCacheOptions
	{
	}
}
