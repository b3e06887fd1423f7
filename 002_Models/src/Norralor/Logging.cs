using System;
using Android.Util;

namespace Norralor
{
	public static class Logging
	{
		// Writes the user's action to the device log
		public static void LogAction(LoggingActionEnum action, string detail = "")
		{
			if (action == LoggingActionEnum.None)
				return;

			Log.Debug("Vanity", "LogAction " + action + " " + detail);
		}

		// The device id goes into the service urls (Factory); a push token can arrive before Globals.Init set it
		public static void EnsureDeviceId()
		{
			if (string.IsNullOrEmpty(Globals.DeviceID))
				Globals.DeviceID = Android.Provider.Settings.Secure.GetString(Cymetra.App.Current.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
		}

		public static ExceptionEvent NewExceptionEvent(Exception ex)
		{
			return new ExceptionEvent(ex);
		}

		public class ExceptionEvent
		{
			Exception m_exception;

			public ExceptionEvent(Exception ex)
			{
				m_exception = ex;
			}

			// Writes the exception to the device log
			public void Post(bool bWait)
			{
				Log.Debug("Vanity", "Exception " + m_exception);
			}
		}
	}
}
