using System;
namespace Norralor
{
	// A simple interface to send location updates over
	// location events.
	public interface ILLocation
	{
		/// <summary>
		/// A plain EventHandler, so the event arguments carry no location data.
		/// </summary>
		event EventHandler LocationChanged;
	}
}
