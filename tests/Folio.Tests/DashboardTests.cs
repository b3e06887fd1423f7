/*
 * Tests the dashboard of a first run: its widgets and header page, the flyout and options menu,
 * the links, pushes and notifications that open modules, the location prompts, and the release
 * notes with the notification badge. Most tests edit the copied package's content.xml with
 * EditContent, then reach the dashboard with AppHost.ToDashboard or relaunch with Launch, which
 * keeps the data folder. The header web view's scripts are read back through Scripts.
 * OpenedAndBack checks that a module screen opened for the expected module and returns to Main, so
 * one test can open several modules in turn.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Android;
using Android.Content;
using Android.Locations;
using Android.Webkit;
using Android.Widget;
using Cyvetix.Folio.Api;
using Resource = folio_android.Resource;
using folio_android.Activities;
using folio_android.Adapters;
using Xunit;

namespace Folio.Tests
{
	public class DashboardTests
	{
		/// <summary>A first run up to the dashboard: leaves the location choice as it is, answers the prompts, steps through the help.</summary>
		static Main Dashboard
		{
			// Casts the current activity to Main, so it throws when another screen is in front.
			get { return (Main)Host.CurrentActivity; }
		}

		static WebView Header
		{
			get { return Dashboard.FindViewById<WebView>(Resource.Id.top_webView); }
		}

		static List<string> Scripts()
		{
			// Lists every script the header ran, oldest first; tests take the last one, or the
			// last with a given start, to see the newest answer.
			return Header.Loads.Where(l => l.Script != null).Select(l => l.Script).ToList();
		}

		static void AssertInOrder(string screen, params string[] parts)
		{
			// Each part is searched from the end of the previous match, so parts must appear in
			// order without overlapping: in "A B A" the parts B then A match at 2 and 4, while A,
			// A, A fails on the third.
			int at = 0;
			foreach (string part in parts)
			{
				int found = screen.IndexOf(part, at);
				Assert.True(found >= 0, part + " is not shown after what comes before it");
				at = found + part.Length;
			}
		}

		/// <summary>The module screen in front, after checking it got the module the dashboard asked for; then back to the dashboard.</summary>
		static string OpenedAndBack(string moduleId)
		{
			// The cast fails if the front screen is not a module screen, for example when a link
			// opened nothing.
			var screen = (ModuleViewController)Host.CurrentActivity;
			// Checks both the extra the screen was started with and the module it loaded.
			Assert.Equal(moduleId, screen.Intent.GetStringExtra("module-id"));
			Assert.Equal(moduleId, screen.Module.Id);
			string shown = Host.Screen();
			// Backs out until the dashboard is in front, however many screens the module pushed.
			while (!(Host.CurrentActivity is Main))
			{
				Host.Back();
				Host.RunUntilIdle();
			}
			return shown;
		}

		static void EditContent(AppHost app, string from, string to)
		{
			// Edits the store's copy of content.xml; tests do this before launching, or before
			// checking for updates, so the app reads the edited package.
			AppHost.Replace(Path.Combine(app.Store, "packages", "samplepackage10001-v2", "content.xml"), from, to);
		}

		[Fact]
		public void TheDashboardShowsItsHeaderPageAndAWidgetPerModuleInSectionOrder()
		{
			using (var app = new AppHost())
			{
				// Adds a font path with a backslash so its escaping can be checked in the header's
				// init script.
				EditContent(app, "<meta key=\"flyout-textsize\">18</meta>", "<meta key=\"flyout-textsize\">18</meta><meta key=\"flyout-font\">fonts\\Serif.ttf</meta>");
				string screen = app.ToDashboard();

				// The background is read from the package's copy in the app's packages folder, not
				// from the store.
				Assert.Contains("ImageViewortho: " + Path.Combine(app.PackagesFolder, "samplepackage10001-v2", "contents", "dashboard", "background.png"), screen);
				// The widgets must appear in the sections' order, each followed by its own
				// content.
				AssertInOrder(screen, "widgetText: Locations", "tvMapTopInfo: 1 Main St", "widgetText: Menu", "TextView: Lunch",
					"widgetText: Specials", "ProductTitle: Soup", "ProductPrice: $5.00", "widgetText: Events", "tvTitle: ",
					"tvHeader: Save today", "title_text: Punch Cards", "description_text: Tap here to view the current Punch Cards", "TextView: Our plates", "0: Happy hour", "text: About us A family bistro",
					"imageview_widget: ", "widgetText: Today", "text: Open today 11 to 22.");
				Assert.EndsWith("/contents/dashboard/title2.html", Header.Url);
				// the header page learns the metadata with the theme's caption colour, and the current location
				string init = Scripts().Last(s => s.StartsWith("initDashboard("));
				// The metadata reaches initDashboard as a JSON string inside the script, so each
				// of its quotes appears as a backslash and a quote.
				Assert.Contains("\\\"button-color\\\":\\\"rgba(139,30,30,1)\\\"", init);
				Assert.Contains("\\\"Title\\\":\\\"Downtown\\\"", init);
				// The one backslash of the XML's font path shows as four: doubled once for JSON
				// and again for the script's string.
				Assert.Contains(@"\""flyout-font\"": \""fonts\\\\Serif.ttf\""", init);
				// the location widget's map and directions
				Assert.Equal("39.799", AppHost.CallJsWithDecimalComma("wvMapWebView", "JSLocationClass", "getlatitude"));
				Host.Tap("tvMapDirectionsInfo");
				// Tapping the directions line sends the location's address as the destination of a
				// maps link.
				Assert.Equal("http://maps.google.com/maps?f=d&source=s_d&hl=en&z=14&daddr=1+Main+St,+Springfield,+IL+62701&output=embed", Host.SentIntents.Last().Data.ToString());
			}
		}

		[Fact]
		public void WithoutACurrentLocationTheDashboardUsesTheFirst()
		{
			using (var app = new AppHost())
			{
				// no url module to choose one while loading, and a rewards page for the first location
				EditContent(app, "type=\"va-url\"", "type=\"va-poll\"");
				// Makes the About page the first location's rewards page, which gives
				// initDashboard the text checked below.
				EditContent(app, "<htmlmodule location=\"\" title=\"About us\">", "<htmlmodule location=\"1\" title=\"About us\" isLoyalTree=\"yes\">");
				app.ToDashboard();
				// the choice saved when the content had a third location
				Cymetra.Settings.SetInt("SavedLocation", 2);

				// Relaunching with a saved location the content no longer has must fall back to
				// the first location and its rewards page.
				app.Launch();
				Assert.EndsWith(", true, true, \"Join our rewards\");", Scripts().Last(s => s.StartsWith("initDashboard(")));
			}
		}

		[Fact]
		public void ADashboardWithoutAHeaderFileOpens()
		{
			using (var app = new AppHost())
			{
				// Removes the header option; the dashboard must still build its widgets.
				EditContent(app, "<option key=\"background-file\" file=\"true\">contents/dashboard/title.html</option>", "");

				Assert.Contains("widgetText: Locations", app.ToDashboard());
			}
		}

		[Fact]
		public void TheRotatingWidgetsStopWhenTheDashboardCloses()
		{
			using (var app = new AppHost())
			{
				string plates = "<image full=\"contents/images/photo1.png\" title=\"Our plates\" width=\"8\" height=\"6\"/>";
				// Gives the gallery three pictures, so it has a next picture to rotate to.
				EditContent(app, plates, plates + plates.Replace("photo1", "photo2").Replace("plates", "room") + plates.Replace("photo1", "preview").Replace("plates", "bar"));
				app.ToDashboard();
				// the specials widget shows its next listing every 15 s, the gallery (its caption's id is 3) its next picture every 8 s
				TextView special = Dashboard.FindViewById<TextView>(Resource.Id.ProductTitle);
				TextView caption = Dashboard.FindViewById<TextView>(3);
				Assert.Equal("Soup", special.Text);
				Assert.Equal("Our plates", caption.Text);

				Host.Back();
				// Seventeen seconds is past the specials' 15 s and two of the gallery's 8 s steps,
				// so unchanged texts show that both timers stopped when Back closed the dashboard.
				Host.Wait(17);
				Assert.Equal("Soup", special.Text);
				Assert.Equal("Our plates", caption.Text);
			}
		}

		[Fact]
		public void AUrlWidgetWithoutAPreviewImageShowsItsSite()
		{
			using (var app = new AppHost())
			{
				// Removes only the URL widget's preview-image option, keeping the rest of its
				// options.
				EditContent(app, "title=\"Website\">\n\t\t\t\t<options>\n\t\t\t\t\t<option key=\"enabled\">true</option>\n\t\t\t\t\t<option key=\"preview-image\">contents/images/preview.png</option>",
					"title=\"Website\">\n\t\t\t\t<options>\n\t\t\t\t\t<option key=\"enabled\">true</option>");

				string screen = app.ToDashboard();

				Assert.Contains("widgetWebView: http://www.example.com/ \"Sample Bistro\"", screen);
			}
		}

		[Fact]
		public void TheFlyoutAndTheOptionsMenuListTheModulesAndOpenThem()
		{
			using (var app = new AppHost())
			{
				app.ToDashboard();

				Host.Tap("title");
				var flyout = Dashboard.FindViewById<ListView>(Resource.Id.left_drawer);
				var rows = (FlyoutAdapter)flyout.Adapter;
				// Section headers have no module, so their own Title is used.
				var titles = Enumerable.Range(0, rows.Count).Select(i => rows[i].IsModule ? rows[i].module.Title : rows[i].Title).ToList();
				// MAIN and OTHER are section headers; the eighteen rows run from index 0.
				Assert.Equal(new[] { "MAIN", "Home", "Locations", "Menu", "Specials", "Events", "Coupons", "Punch Cards", "Gallery", "News", "About",
					"Website", "Shop", "Services", "OTHER", "Notifications", "Help", "Settings" }, titles);
				// Row 3 is Menu and row 5 Events, each with its own icon.
				Assert.Equal(Resource.Drawable.restaurant, rows[3].ImageId);
				Assert.Equal(Resource.Drawable.events, rows[5].ImageId);

				Host.PickRow("left_drawer", 3);
				OpenedAndBack("va-menu1");

				Host.Tap("title");
				// Row 16 is Help, which shows the help overlay again; three taps step through it
				// until it is gone.
				Host.PickRow("left_drawer", 16);
				Assert.Contains("screenTop", Host.Screen());
				for (int i = 0; i < 3; i++)
					Host.Tap("help");
				Assert.Equal(Android.Views.ViewStates.Gone, Dashboard.FindViewById(Resource.Id.help).Visibility);

				// The options menu holds the twelve module rows from Locations (index 2) to
				// Services (index 13), then Help and Settings, without the section headers, Home
				// or Notifications.
				Assert.Equal(titles.Skip(2).Take(12).Concat(new[] { "Help", "Settings" }), Host.Menu());
				Host.ChooseMenuItem("Gallery");
				Assert.Contains("Our plates", OpenedAndBack("va-images1"));
				// The menu is asked for again before the next choice.
				Host.Menu();
				Host.ChooseMenuItem("Settings");
				Assert.IsType<SettingsActivity>(Host.CurrentActivity);
			}
		}

		[Fact]
		public void ModulesOpenFromWidgetsHeaderLinksPushesAndNotifications()
		{
			using (var app = new AppHost())
			{
				app.ToDashboard();

				// Row 0 of the list widget opens the lists module.
				Host.PickRow("listwidget_items", 0);
				Assert.Contains("Happy hour 4 to 6 pm daily", OpenedAndBack("va-lists1"));
				Host.Tap("tvTitle");
				Assert.Contains("Events - Downtown", OpenedAndBack("va-events1"));
				// a header link names a module by id
				Host.FollowLink("top_webView", "folio://modules/va-specials1");
				Assert.Contains("Eggs and toast", OpenedAndBack("va-specials1"));

				// A push whose alert is a module link asks first; Yes opens that module.
				Host.SendBroadcast(new Intent("com.google.android.c2dm.intent.RECEIVE").PutExtra("alert", "folio://modules/va-images1").PutExtra("message", "New photos"));
				Host.RunUntilIdle();
				Assert.Contains("New photos / Tap Yes to check this out", Host.Screen());
				Host.Tap("Yes");
				OpenedAndBack("va-images1");

				// a notification's link comes back as the result, and the dashboard opens its module
				Host.Tap("title");
				// Row 15 is Notifications; the notification at row 1 of its list carries a link to
				// the menu module.
				Host.PickRow("left_drawer", 15);
				Host.PickRow("lstNotifications", 1);
				Host.Tap("btnNotificationSeeLink");
				OpenedAndBack("va-menu1");
			}
		}

		/// <summary>
		/// Moves the device's position, with accuracy 10, for the next launch's location check.
		/// </summary>
		static void SetGps(double latitude, double longitude)
		{
			((LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService)).SetPosition(latitude, longitude, 10);
		}

		[Fact]
		public void TheFirstRunAsksForALocationAndALaterRunOffersACloserOne()
		{
			using (var app = new AppHost())
			{
				app.Launch();
				// Chooses on the first run's location map through its JavaScript interface, then
				// confirms with the use-location button.
				Host.CallJs("locationwebview", "JSMapLocationClass", "locationclicked", "1");
				Host.Tap("tvLocSUseLocation");
				// the choice's result (991) rebuilds the dashboard for Lakeside and starts the help
				string screen = Host.Screen();
				Assert.IsType<Main>(Host.CurrentActivity);
				AssertInOrder(screen, "tvMapTopInfo: 9 Lake Rd", "2: Boat rides", "Lakeside has a terrace.", "screenTop");
				Assert.Contains("\\\"Title\\\":\\\"Lakeside\\\"", Scripts().Last(s => s.StartsWith("initDashboard(")));

				// A position near Downtown, whose map latitude reads 39.799 in the first test.
				SetGps(39.7991, -89.6441);
				screen = app.Launch();
				Assert.Contains("Your current location is set to Lakeside but you are closer to Downtown.", screen);
				// OK switches to Downtown, whose id is 1.
				Host.Tap("btnOK");
				Assert.Contains("tvMapTopInfo: 1 Main St", Host.Screen());
				Assert.Equal("1", Norralor.Globals.Locations.Current.Id);
			}
		}

		[Fact]
		public void TheCloserLocationPromptKeepsTheLocationUntilItIsTurnedOff()
		{
			using (var app = new AppHost())
			{
				app.ToDashboard();
				// A position near Lakeside while Downtown is current.
				SetGps(39.7505, -89.6001);

				Assert.Contains("but you are closer to Lakeside", app.Launch());
				// Not this time keeps Downtown but asks again on the next launch; the don't-show
				// button stops the prompt while Downtown stays current.
				Host.Tap("btnNotThisTime");
				Assert.Contains("tvMapTopInfo: 1 Main St", Host.Screen());
				Assert.Contains("but you are closer to Lakeside", app.Launch());
				Host.Tap("btnDontShow");
				Assert.DoesNotContain("closer to", app.Launch());
				Assert.Contains("tvMapTopInfo: 1 Main St", Host.Screen());
			}
		}

		[Fact]
		public void TheHeaderPageBridgesAnswerThroughTheirCallbacks()
		{
			using (var app = new AppHost())
			{
				app.ToDashboard();

				// The link form stores a value and answers through the callback named after #; the
				// interface form takes name and value as separate arguments and returns the value
				// directly.
				Host.FollowLink("top_webView", "setvar://color#blue");
				Host.FollowLink("top_webView", "getvar://color#got");
				Assert.Equal("got('blue')", Scripts().Last());
				Host.CallJs("top_webView", "jshooks", "setvar", "size", "large");
				Assert.Equal("large", Host.CallJs("top_webView", "jshooks", "getvar", "size"));
				Host.FollowLink("top_webView", "getvars://both#color#size");
				Assert.Equal("both(\"{'color':'blue','size':'large'}\")", Scripts().Last());

				Host.FollowLink("top_webView", "merchant://shop");
				Assert.StartsWith("shop('{\"locations\":2,\"name\":\"Sample Bistro\",\"title\":\"Downtown\"", Scripts().Last());
				Host.FollowLink("top_webView", "deviceid://dev");
				Assert.Equal("dev('" + Norralor.Globals.DeviceID + "')", Scripts().Last());
				Host.FollowLink("top_webView", "configoptions://app-name#cfg");
				Assert.Equal("cfg('Sample Bistro')", Scripts().Last());
				// A module link's query is kept: after the module opens, devopts reports it as
				// param, next to the current location's id.
				Host.FollowLink("top_webView", "folio://modules/va-lists1?week=2");
				OpenedAndBack("va-lists1");
				Host.FollowLink("top_webView", "devopts://opts");
				Assert.Contains("\"param\":\"week=2\",\"currentLocationID\":\"1\"", Scripts().Last());
				Assert.Contains("\"features\":{\"camera\":", Scripts().Last());
				Host.FollowLink("top_webView", "features://feat");
				Assert.Contains("\"platform\":\"android\"", Scripts().Last());

				// a request to the notification service answers its list; one to an unknown host answers the error
				Host.FollowLink("top_webView", "request://admin.rewardhub.example/vanity/1.0/notifications/" + Norralor.Globals.DeviceID + "#list");
				Assert.Contains("New on the menu", Scripts().Last(s => s.StartsWith("list(")));
				// The requests call to a host nothing serves answers an error object.
				Host.CallJs("top_webView", "jshooks", "requests", "nowhere.example/x", "failed");
				Assert.StartsWith("failed('{\"error\":", Scripts().Last());

				Host.CallJs("top_webView", "jshooks", "showconfirm", "Join now?", "joined");
				Host.Tap("OK");
				Assert.Equal("joined('joined')", Scripts().Last());

				// A phone link asks first; Yes sends a dial intent with the number.
				Host.FollowLink("top_webView", "tel:555-0101");
				Host.Tap("Yes");
				Assert.Equal("tel:555-0101", Host.SentIntents.Last(i => i.Action == Intent.ActionDial).Data.ToString());
			}
		}

		[Fact]
		public void ReleaseNotesShowOncePerVersionAndTheBadgeCountsTheUnreadNotifications()
		{
			using (var app = new AppHost())
			{
				app.ToDashboard();
				// Two notifications are unread after the first run, and row 15, Notifications,
				// carries a badge bitmap.
				Assert.StartsWith("setNotificationNumber(2)", Scripts().Last(s => s.StartsWith("setNotificationNumber")));
				var rows = (FlyoutAdapter)Dashboard.FindViewById<ListView>(Resource.Id.left_drawer).Adapter;
				Assert.NotNull(rows[15].bmp);

				using (var client = new WebClient())
					client.UploadString(Norralor.Services.Factory.NotificationRootURL + "/vanity/1.0/notifications/" + Norralor.Globals.DeviceID + "/ack/1", "");
				Assert.DoesNotContain("wvReleaseNotes", app.Launch());
				Assert.StartsWith("setNotificationNumber(1)", Scripts().Last(s => s.StartsWith("setNotificationNumber")));

				// a new version of the shell package shows its notes again
				string main = Path.Combine(app.Store, "packages", "samplepackage10001-v2");
				// Raising the shell package's version to 1.0.1 with a new welcome text, then
				// checking for updates, shows the notes again.
				AppHost.Replace(Path.Combine(main, "samplepackage10001-v2.mspec"), "1.0.0", "1.0.1");
				EditContent(app, "Welcome to version 1.0.0.", "Welcome to version 1.0.1.");
				Cyvetix.Folio.AppManager.Packages.CheckForUpdates();
				Host.RunUntilIdle();
				Assert.Contains("text: Welcome to version 1.0.1.", Host.Screen());
			}
		}

		[Fact]
		public void AModuleOfATypeTheAppDoesNotDefineAlertsWhenOpened()
		{
			using (var app = new AppHost())
			{
				// Adds to the more section a module of type va-poll, which the app has no screen
				// for.
				EditContent(app, "<section id=\"more\" order=\"2\" caption=\"false\">",
					"<section id=\"more\" order=\"2\" caption=\"false\"><module id=\"va-poll1\" type=\"va-poll\" title=\"Poll\"><options><option key=\"enabled\">true</option></options></module>");
				app.ToDashboard();

				Host.FollowLink("top_webView", "folio://modules/va-poll1");
				// The header link shows an alert instead of opening a screen; OK dismisses it.
				Assert.Contains("message: Module not defined", Host.Screen());
				Host.Tap("OK");
				Host.Tap("title");
				Host.PickRow("left_drawer", 8);
				Assert.Contains("message: Module not defined", Host.Screen());
				// After the flyout's alert the dashboard is still in front.
				Assert.IsType<Main>(Host.CurrentActivity);
			}
		}
	}
}
