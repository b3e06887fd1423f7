/*
 * Covers app start-up: a first launch that installs the sample package from the server, later
 * launches with the package already installed or missing, a server with a broken package or none
 * at all, and the package update check. Each test runs in its own AppHost, whose server content in
 * app.Store can be changed before or between launches. Launch returns the screen text, which the
 * tests search for alerts.
 */
using System.IO;
using Android;
using Cyvetix.Folio;
using Xunit;

namespace Folio.Tests
{
	public class StartTests
	{
		[Fact]
		public void AppStartsFromTheSplashToMainWithTheSampleInstalled()
		{
			using (var app = new AppHost())
			{
				app.Launch();

				// Each installed package keeps its description as an mpkg.1.xml file.
				Assert.True(File.Exists(Path.Combine(app.PackagesFolder, "samplepackage10001-v2", "samplepackage10001-v2.mpkg.1.xml")));
				// the client-download part is merged into the main package
				Assert.True(Directory.Exists(Path.Combine(app.PackagesFolder, "samplepackage10001-v2", "contents", "locations")));
				Assert.Equal("Sample Bistro", Norralor.Globals.Shell.Title);
				// The sample shell defines 12 modules.
				Assert.Equal(12, AppManager.Content.Shell.Modules.Count);
				// the dashboard opened (with two locations the first run then asks for one over it)
				var main = ((folio_android.MyApp)Android.App.Application.Context).m_MainActivity;
				Assert.Equal("Sample Bistro", main.FindViewById<Android.Widget.TextView>(folio_android.Resource.Id.orderAtCounterHeaderLabel).Text);
				Assert.IsType<folio_android.Activities.LocationMapActivity>(Host.CurrentActivity);
			}
		}

		[Fact]
		public void ASecondStartFindsThePackagesInstalled()
		{
			using (var app = new AppHost())
			{
				app.Launch();
				// With the server stopped, the second launch must work from the installed packages
				// alone.
				app.StopServer();

				app.Launch();

				Assert.False(Host.Killed);
				Assert.Equal("Sample Bistro", Norralor.Globals.Shell.Title);
				Assert.DoesNotContain("Unable to find data files", Host.Screen());
			}
		}

		[Fact]
		public void AStartWithoutTheMainPackageInstallsItAgainAndStillChecksForUpdates()
		{
			using (var app = new AppHost())
			{
				app.Launch();
				// Deleting the installed main package makes the next launch install it again from
				// the server.
				Directory.Delete(Path.Combine(app.PackagesFolder, "samplepackage10001-v2"), true);

				app.Launch();

				Assert.Equal("Sample Bistro", Norralor.Globals.Shell.Title);
				AppHost.Replace(Path.Combine(app.Store, "packages", "samplepackage10001-v2", "samplepackage10001-v2.mspec"), "1.0.0", "1.0.1");
				// After the server's version is raised, CheckForUpdates reports one package with
				// an update.
				Assert.Equal(1, AppManager.Packages.CheckForUpdates());
			}
		}

		[Fact]
		public void AMainPackageWithoutContentXmlIsReportedAsSuch()
		{
			using (var app = new AppHost())
			{
				// Without content.xml on the server, every launch reports the missing file.
				File.Delete(Path.Combine(app.Store, "packages", "samplepackage10001-v2", "content.xml"));

				Assert.Contains("content.xml", app.Launch());
				// the next start finds the main package installed without it
				Assert.Contains("content.xml", app.Launch());
			}
		}

		[Fact]
		public void WithNoPackagesOnTheServerTheSplashAlerts()
		{
			using (var app = new AppHost())
			{
				// The server's packages folder is emptied but kept, so that no package is found.
				Directory.Delete(Path.Combine(app.Store, "packages"), true);
				Directory.CreateDirectory(Path.Combine(app.Store, "packages"));

				var screen = app.Launch();

				Assert.IsType<folio_android.Activities.SplashActivity>(Host.CurrentActivity);
				Assert.Contains("Unable to find data files for this app!", screen);
				Host.Tap("OK");
				Assert.True(Host.Killed);
			}
		}

		[Fact]
		public void TheUpdateCheckFindsANewerPackageOnTheServer()
		{
			using (var app = new AppHost())
			{
				app.Launch();
				bool changed = false;
				// The handler is attached before the check so that the change event is caught.
				AppManager.Events.PackagesChanged += (s, e) => changed = true;
				var main = Path.Combine(app.Store, "packages", "samplepackage10001-v2");
				AppHost.Replace(Path.Combine(main, "samplepackage10001-v2.mspec"), "1.0.0", "1.0.1");
				// The new title shows that the updated content, not just the version, was
				// installed.
				AppHost.Replace(Path.Combine(main, "content.xml"), "<title>Sample Bistro</title>", "<title>Sample Bistro 2</title>");

				Assert.Equal(1, AppManager.Packages.CheckForUpdates());
				Host.RunUntilIdle();

				Assert.True(changed);
				Assert.Equal("Sample Bistro 2", Norralor.Globals.Shell.Title);
				Assert.Contains("1.0.1", File.ReadAllText(Path.Combine(app.PackagesFolder, "samplepackage10001-v2", "samplepackage10001-v2.mpkg.1.xml")));
				// The installed version is now 1.0.1, so a second check finds nothing to update.
				Assert.Equal(0, AppManager.Packages.CheckForUpdates());
			}
		}

		[Fact]
		public void AnUpdateCheckThatFailsDoesNotStopTheNextOne()
		{
			using (var app = new AppHost())
			{
				app.Launch();
				// an install cut short leaves an empty package description
				var part = Directory.CreateDirectory(Path.Combine(app.PackagesFolder, "samplepackage10001-extra")).FullName;
				File.WriteAllText(Path.Combine(part, "samplepackage10001-extra.mpkg.1.xml"), "");
				Assert.ThrowsAny<System.Exception>(() => AppManager.Packages.CheckForUpdates());

				Directory.Delete(part, true);
				AppHost.Replace(Path.Combine(app.Store, "packages", "samplepackage10001-v2", "samplepackage10001-v2.mspec"), "1.0.0", "1.0.1");
				Assert.Equal(1, AppManager.Packages.CheckForUpdates());
			}
		}
	}
}
