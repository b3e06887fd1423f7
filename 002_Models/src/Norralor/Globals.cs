using System;
using System.Collections.Generic;
using Android.Content;
using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using Norralor.Models;

namespace Norralor
{
	// The app's state as the screens see it; the configuration and the shell are the framework's (AppManager)
	public static class Globals
	{
		#region State

		public static bool IsInitialized { get; set; }

		public static string DeviceID { get; internal set; }

		// Folder of the installed main content package
		public static string ContentPath { get; private set; }

		public static AppConfig m_config
		{
			get { return AppManager.Config; }
		}

		public static Shell Shell
		{
			get { return AppManager.Content.Shell; }
		}

		public static DashboardSettings Dashboard { get; private set; }

		public static Locations Locations { get; private set; }

		public static LLocation GPSLocation { get; private set; }

		public static List<ANotification> Notifications { get; private set; }

		// Called with the number of unread notifications
		public static Action<int> NotificationIconUpdate { get; set; }

		#endregion

		#region Startup

		// Loads the configuration and content (installing packages first when needed); progress gets (total, current, file)
		public static void Init(string deviceId, Context context, Action<AppConfig> configure, Action<bool> done, Action<int, int, string> progress)
		{
			throw new NotImplementedException();
		}

		public static void HandleUpdates()
		{
			throw new NotImplementedException();
		}

		#endregion

		#region Notifications

		public static void GetNotifications()
		{
			throw new NotImplementedException();
		}

		public static void GetNotificationsNow(Action<List<ANotification>> done)
		{
			throw new NotImplementedException();
		}

		public static void AckNotification(long id)
		{
			throw new NotImplementedException();
		}

		public static void DismissNotification(long id, Action done)
		{
			throw new NotImplementedException();
		}

		public static void DismissAllNotifications(Action done)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
