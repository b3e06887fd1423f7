using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Cymetra;
using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Controllers;
using Cyvetix.Ios;
using MData;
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

		private static ShellController _shell;

		// Loads the configuration and content (installing packages first when needed); progress gets (total, current, file)
		public static void Init(string deviceId, Context context, Action<AppConfig> configure, Action<bool> done, Action<int, int, string> progress)
		{
			DeviceID = deviceId;
			GPSLocation = new LLocation();
			AppManager.Config = ContentLoader.LoadConfig(context);
			configure(AppManager.Config);

			AppController app = (AppController)Activator.CreateInstance(AppManager.Config.Controllers[UIControllerType.Custom]);
			Cyvetix.Folio.Controllers.StartupController startup = (Cyvetix.Folio.Controllers.StartupController)Activator.CreateInstance(AppManager.Config.Controllers[UIControllerType.Startup]);
			_shell = (ShellController)Activator.CreateInstance(AppManager.Config.Controllers[UIControllerType.Primary]);
			app.OnLoadModuleDefinitions();

			MPackages packages = new MPackages(context);
			// Callers append relative paths to it (ContentPath + Url)
			ContentPath = Path.Combine(MPackages.PackageInstallPath(context), AppManager.Config.ShellPackageKey) + "/";
			AppManager.Packages = new PackageManager { PackageServerUrl = packages.PackageServer };
			AppManager.Packages.PackagesChanged += (sender, e) =>
			{
				LoadContent();
				AppManager.Events.FirePackagesChanged();
			};

			bool loaded = false, reported = false;
			Exception error = null;
			Threading.InvokeOnWorkerThread(() =>
			{
				try
				{
					loaded = startup.Load(() => packages.EnsurePackagesAreInstalled(false, false, (text, current, total) =>
					{
						reported |= current == -1;
						AppManager.Packages.WriteLogMessage("{0}", text);
						progress(total, current, text);
					}), LoadContent);
				}
				catch (Exception ex)
				{
					error = ex;
				}
			}, () =>
			{
				if (error != null)
				{
					startup.Fail(error);
				}
				else if (loaded)
				{
					IsInitialized = true;
					done(true);
				}
				else if (!reported)
				{
					// The splash tells the user that no content could be had
					progress(-1, -1, "Unable to install data packages");
				}
			});
		}

		// Starts the background checks for content updates
		public static void HandleUpdates()
		{
			AppManager.Packages.StartBackgroundUpdateChecks();
		}

		// Reads the main package's content.xml and the items of its modules
		private static void LoadContent()
		{
			AppManager.Events.FireContentLoadingUpdate(0);
			ContentLoader loader = new ContentLoader();
			loader.Load(ContentPath.TrimEnd('/'));
			Dashboard = loader.Dashboard;
			Locations = loader.Locations;
			AppManager.Events.FireContentLoadingUpdate(50);
			AppManager.Content.ReloadModuleItems();
			_shell.OnThemeChanged(loader.Theme);
			AppManager.Events.FireContentLoadingUpdate(100);
		}

		#endregion

		#region Notifications

		// Calls the notification service for this device on a worker thread: GET {NotificationRootURL}/vanity/1.0/notifications/{gid}
		// lists its notifications, POST .../{action} changes them; done gets the list it answers on the main thread, or null when the call failed
		private static void CallNotificationService(string action, Action<List<ANotification>> done)
		{
			string url = Services.Factory.NotificationRootURL + "/vanity/1.0/notifications/" + (string.IsNullOrEmpty(DeviceID) ? "nil" : DeviceID);
			List<ANotification> notifications = null;
			Threading.InvokeOnWorkerThread(() =>
			{
				try
				{
					using (var client = new System.Net.WebClient())
					{
						string reply = action == null ? client.DownloadString(url) : client.UploadString(url + "/" + action, "");
						notifications = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ANotification>>(reply);
					}
				}
				catch (Exception ex)
				{
					Android.Util.Log.Debug("Vanity", "Notification service: " + ex.Message);
				}
			}, () => done(notifications));
		}

		// Fetches the notifications in the background, then reports the unread count
		public static void GetNotifications()
		{
			CallNotificationService(null, (notifications) =>
			{
				if (notifications == null)
					return;
				Notifications = notifications;
				if (NotificationIconUpdate != null)
					NotificationIconUpdate(notifications.FindAll(n => !n.DateAcknowledged.HasValue).Count);
			});
		}

		public static void GetNotificationsNow(Action<List<ANotification>> done)
		{
			CallNotificationService(null, (notifications) =>
			{
				if (notifications != null)
					Notifications = notifications;
				done(Notifications ?? new List<ANotification>());
			});
		}

		public static void AckNotification(long id)
		{
			CallNotificationService("ack/" + id, (notifications) => { });
		}

		public static void DismissNotification(long id, Action done)
		{
			CallNotificationService("dismiss/" + id, (notifications) =>
			{
				if (notifications != null)
					Notifications = notifications;
				done();
			});
		}

		public static void DismissAllNotifications(Action done)
		{
			CallNotificationService("dismissall", (notifications) =>
			{
				if (notifications != null)
					Notifications = notifications;
				done();
			});
		}

		#endregion
	}
}
