/*
 * Writes debug text to the Android log under one fixed tag, and defines three levels of network
 * reachability.
 */
using Android.Util;
using Android.Net;
using Android.Content;
using Java.Lang;

namespace MData
{
	public class Utils
	{
		public Utils ()
		{
		}
			
		public static void DebugOut(string s)
		{
			// Null or empty strings are dropped without logging anything.
			if (string.IsNullOrEmpty (s))
				return;

			Android.Util.Log.Debug ("Vanity", s);
		}
			
	}

	public enum NetworkStatus
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaWiFiNetwork = 2
	}
}
