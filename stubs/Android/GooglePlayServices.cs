// Stand-in for Google Play Services (Android.Gms.Common; no Google services here): always available.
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

		/// <summary>
		/// Always false here, unlike the library, where some codes are resolvable.
		/// </summary>
		public bool IsUserResolvableError(int errorCode)
		{
			return false;
		}

		public string GetErrorString(int errorCode)
		{
			return errorCode == ConnectionResult.Success ? "SUCCESS" : "UNKNOWN_ERROR_CODE";
		}
	}
}
