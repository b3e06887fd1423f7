/*
 * Base for disposable types: Dispose() calls the overridable Dispose(true), then suppresses
 * finalization.
 */
using System;

namespace Cymetra
{
	public abstract class Disposable : IDisposable
	{
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
