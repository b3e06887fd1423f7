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
