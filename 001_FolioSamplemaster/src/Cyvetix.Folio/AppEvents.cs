/*
 * Holds the framework's three app-wide events; each Fire method raises its event only when a
 * handler is subscribed, so firing with no handlers does nothing.
 */
using System;

namespace Cyvetix.Folio
{
	public class AppEvents
	{
		public event EventHandler PackagesChanged;

		public event EventHandler<ProgressUpdateEventArgs> ContentLoadingUpdate;

		public event EventHandler ModuleItemsChanged;

		public void FirePackagesChanged()
		{
			if (PackagesChanged != null)
			{
				PackagesChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Globals.LoadContent calls this with 0, 50 and then 100 as content loading advances.
		/// </summary>
		public void FireContentLoadingUpdate(int percentComplete)
		{
			if (ContentLoadingUpdate != null)
			{
				ContentLoadingUpdate(this, new ProgressUpdateEventArgs(percentComplete));
			}
		}

		public void FireModuleItemsChanged()
		{
			if (ModuleItemsChanged != null)
			{
				ModuleItemsChanged(this, EventArgs.Empty);
			}
		}
	}

	public class ProgressUpdateEventArgs : EventArgs
	{
		public ProgressUpdateEventArgs(int percentComplete)
		{
			PercentComplete = percentComplete;
		}

		public int PercentComplete { get; private set; }
	}
}
