/*
 * Callback signature for location changes, receiving the sender and LocationChangedArgs.
 */
namespace Norralor
{
	public delegate void LocationChangedHandler(object sender, LocationChangedArgs args);
}
