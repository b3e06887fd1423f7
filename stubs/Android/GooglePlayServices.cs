// Stand-in for Google Play Services (Android.Gms.Common; no Google services here): always available.
using System;
using Android.Content;

namespace Android.Gms.Common
{
	public class ConnectionResult
	{
		public const int Success = 0;
	}

	public class GoogleApiAvailability
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

		public int IsGooglePlayServicesAvailable(Context context)
		{
			return ConnectionResult.Success;
		}

		public bool IsUserResolvableError(int errorCode)
		{
			throw new NotImplementedException();
		}

		public string GetErrorString(int errorCode)
		{
			throw new NotImplementedException();
		}
	}
}
