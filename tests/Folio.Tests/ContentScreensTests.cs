/*
 * Drives the app's image, list, HTML and URL module screens through the Host and checks what each
 * shows, which intents it sends and which scripts its web views are made to run. Each test builds
 * a fresh AppHost, may edit the copied store's package or sites before launching, then opens
 * modules with Open, which pushes a module's screen as the dashboard would. Web view answers are
 * read back with LastScript, the newest load that carries a script, so each assertion must follow
 * the call whose answer it checks. Steps in the HTML test rely on values stored by its earlier
 * steps.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Android;
using Android.Content;
using Android.Locations;
using Android.Webkit;
using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using folio_android.Activities;
using Xunit;

namespace Folio.Tests
{
	public class ContentScreensTests
	{
		[Fact]
		public void ImagesShowCaptionsAtTheirSizeFilterByGroupAndPlayAVideo()
		{
			// The AppHost is disposed at the end of the using block, which stops the servers it
			// started.
			using (var app = new AppHost())
			{
				File.Delete(Path.Combine(app.Store, "packages", "samplepackage10001-v2", "contents", "images", "photo1.png"));	// a picture the package does not hold yet
				app.Launch();
				Norralor.Globals.Locations.SetCurrentLocation(1);
				var screen = Open("va-images1");

				Assert.Contains("0: Our plates", screen);
				// Row 0 is checked only up to its caption, as its picture was deleted above; row
				// 1's line also carries its picture's path under the content path.
				Assert.Contains("1: The terrace | " + Norralor.Globals.ContentPath + "contents/images/photo2.png", screen);
				// 8x6 in the module XML, shown at the screen's width
				var list = Host.CurrentActivity.FindViewById<Android.Widget.ListView>(folio_android.Resource.Id.lstImagesList);
				var picture = list.Adapter.GetView(0, null, list).FindViewById(folio_android.Resource.Id.imgListImage);
				// The expected height is width*6/8 in integer arithmetic: a 480-pixel-wide screen
				// gives 2880/8 = 360, and a 481-pixel one gives 2886/8 = 360 too, the remainder
				// dropped.
				Assert.Equal(((folio_android.MyApp)Android.App.Application.Context).ScreenWidth * 6 / 8, picture.LayoutParameters.Height);

				Host.Tap("btnListingFilter");
				// The popup's row at index 2 picks the Lakeside group, after which the first
				// picture's caption must be gone.
				Host.PickRow("lstPopupFilter", 2);
				screen = Host.Screen();
				Assert.Contains("btnListingFilter: Lakeside", screen);
				Assert.DoesNotContain("Our plates", screen);

				Host.Tap("btnPlayYoutubeVideo");
				// SentIntents records the intents the app sent, so the video's link is checked
				// there rather than on a new screen.
				Intent play = Host.SentIntents.Last();
				Assert.Equal(Intent.ActionView, play.Action);
				Assert.Equal("http://www.youtube.com/embed/abc123", play.Data.ToString());
			}
		}

		[Fact]
		public void TheListPageShowsEachItemsTitleAndBody()
		{
			using (var app = new AppHost())
			{
				app.Launch();
				Open("va-lists1");

				// The items are joined into one HTML string, each a bold title, a break and its
				// body, with a rule between items; the spacing inside the tags is part of what is
				// checked.
				Assert.Contains("<b>Happy hour</b><br/>4 to 6 pm daily<br /><hr /><b>New chef</b><br/>Meet <b>Ann</b>", Web(folio_android.Resource.Id.listwebview).Page.Content);
				Host.Tap("back");
				Assert.IsNotType<ListActivity>(Host.CurrentActivity);
			}
		}

		[Fact]
		public void TheHtmlPageServesPackageFilesAndAnswersItsHooksAndSchemes()
		{
			using (var app = new AppHost())
			{
				// The file holds a real backslash, a literal %25 and a line end, and is served
				// from the site folder named after its host.
				File.WriteAllText(Path.Combine(app.Store, "sites", "www.example.com", "note.txt"), "C:\\menu 50%25 off\n");
				var store = Path.Combine(app.Store, "packages", "samplepackage10001-v2");
				// Adds a relative link, which must be answered from the app's own copy of the page
				// rather than the content path.
				AppHost.Replace(Path.Combine(store, "content.xml"), "Our story</a></p>", "Our story</a></p><p><a href=\"page.html\">More</a></p>");
				app.Launch();
				Open("va-html1");
				var web = Web(folio_android.Resource.Id.webview);
				var page = "file:/" + Norralor.Globals.ContentPath + "contents/files/HTMLfiles/page.html";
				Assert.Contains("<a href=\"" + page + "\">Our story</a>", web.Page.Content);
				// a relative link opens the page's copy in the app's own files
				var copy = "file://" + Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "HTMLfiles", "page.html");
				Assert.Contains("link: " + copy + " More", Host.Screen());

				// setvars takes one string of name~value pairs: here color=red and size=L.
				Host.CallJs("webview", "jshooks", "setvars", "color~red~size~L");
				Assert.Equal("red", Host.CallJs("webview", "jshooks", "getvar", "color"));
				// getvars names its variables joined by ~ and answers a single-quoted object in
				// the order asked.
				Assert.Equal("{'color':'red','size':'L'}", Host.CallJs("webview", "jshooks", "getvars", "color~size"));
				Assert.Contains("\"currentLocationID\":\"1\"", Host.CallJs("webview", "jshooks", "devopts"));
				Assert.Contains("\"HTMLFiles\":\"" + Norralor.Globals.ContentPath + "contents/files/HTMLfiles\"", Host.CallJs("webview", "jshooks", "features"));
				// request fetches the URL and calls back the named function with the body as one
				// quoted argument.
				Host.CallJs("webview", "jshooks", "request", "www.example.com/hours.json", "hours");
				Assert.Equal("hours('{\"open\":\"11:00\",\"close\":\"22:00\"}')", LastScript(web));
				// an answer's backslashes, line ends and percent signs reach the page as they are
				Host.CallJs("webview", "jshooks", "request", "www.example.com/note.txt", "note");
				// Escaping doubles the backslash and writes the line end as \n but leaves %25 as
				// it is: C:\menu becomes C:\\menu.
				Assert.Equal("note('C:\\\\menu 50%25 off\\n')", LastScript(web));
				// a list that ends in a separator keeps its pairs; a stored apostrophe reaches the page escaped
				Host.CallJs("webview", "jshooks", "setvars", "mood~it's~");
				Assert.Equal("{'mood':'it\\'s'}", Host.CallJs("webview", "jshooks", "getvars", "mood"));
				Host.CallJs("webview", "jshooks", "showconfirm", "Sure?", "ok");
				Host.Tap("OK");
				Assert.Equal("ok('ok')", LastScript(web));
				// NextResult is set before the scan so the scanner returns it; its apostrophe
				// comes back as \' in the callback.
				ZXing.Mobile.MobileBarcodeScanner.NextResult = new ZXing.Result("A'1", null, null, ZXing.BarcodeFormat.QR_CODE);
				Host.CallJs("webview", "jshooks", "scanner", "scanned");
				Assert.Equal("scanned('A\\'1')", LastScript(web));

				foreach (var call in new[]
				{
					new[] { "setvarc://size#XL#done", "done()" },
					new[] { "getvar://size#got", "got('XL')" },
					new[] { "getvars://got#color#size", "got(\"{'color':'red','size':'XL'}\")" },
					new[] { "deviceid://got", "got('" + Norralor.Globals.DeviceID + "')" },
					new[] { "configoptions://app-version#got", "got('1.0.0')" },
					new[] { "merchant://got", "got('{\"locations\":2,\"name\":\"Sample Bistro\",\"title\":\"Downtown\"" },
					new[] { "request://www.example.com/hours.json#got", "got('{\"open\":\"11:00\"" },
					new[] { "request://www.example.com/note.txt#got", "got('C:\\\\menu 50%25 off\\n')" },
					new[] { "getvar://mood#got", "got('it\\'s')" },
					new[] { "setvars://done#a#1#b", "done()" },
					new[] { "fblogoff://loggedOut", "loggedOut()" },
				})
				{
					Host.FollowLink("webview", call[0]);
					Assert.StartsWith(call[1], LastScript(web));
				}
				Host.FollowLink("webview", "mailto:info@example.com");
				Assert.Equal(Intent.ActionSendto, Host.SentIntents.Last().Action);
				// The newtab: prefix is stripped and the rest, query included, becomes the sent
				// intent's data.
				Host.FollowLink("webview", "newtab:http://www.example.com/About.html?Day=Mon");
				Assert.Equal("http://www.example.com/About.html?Day=Mon", Host.SentIntents.Last().Data.ToString());

				// the device's position in a locale that writes a decimal comma
				((LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService)).SetPosition(39.78, -89.65, 10);
				var culture = CultureInfo.CurrentCulture;
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				// The finally restores the test's culture even when following the link throws, so
				// later steps do not run under de-DE.
				try
				{
					Host.FollowLink("webview", "location://loc");
				}
				finally
				{
					CultureInfo.CurrentCulture = culture;
				}
				// The answer lists longitude, latitude and accuracy with decimal points despite
				// the comma locale: -89.65, 39.78 and 10 from SetPosition above.
				Assert.Equal("loc(-89.65,39.78,10)", LastScript(web));

				// the login view closes, and a failed profile request answers its error
				Host.FollowLink("webview", "fblogon://gotLogin");
				// fblogon opens a login web view whose address shows on the screen; fbkill must
				// remove it.
				Assert.Contains("WebView: https://www.facebook.com/dialog/oauth", Host.Screen());
				Host.FollowLink("webview", "fbkill://");
				Assert.DoesNotContain("facebook.com", Host.Screen());
				Host.FollowLink("webview", "fblogon://gotLogin");
				// The second login's success page carries a token; the profile request that
				// follows ends in an error object, answered to gotLogin.
				Host.FollowLink("WebView", "https://www.facebook.com/connect/login_success.html#access_token=abc");
				Assert.StartsWith("gotLogin('{\"error\":", LastScript(web));
				// The same login begun through the JavaScript interface answers its own callback,
				// signedIn.
				Host.CallJs("webview", "jshooks", "fblogon", "signedIn");
				Host.FollowLink("WebView", "https://www.facebook.com/connect/login_success.html#access_token=abc");
				Assert.StartsWith("signedIn('{\"error\":", LastScript(web));

				// a script's confirm keeps its dialog on the back key until it is answered
				var confirm = new JsResult();
				// Called directly on the chrome client, as the web view would for a script's
				// confirm.
				web.WebChromeClient.OnJsConfirm(web, web.Url, "Leave?", confirm);
				Host.Back();
				Host.RunUntilIdle();
				Assert.Contains("message: Leave?", Host.Screen());
				Host.Tap("Cancel");
				// Cancel leaves the result unconfirmed.
				Assert.False(confirm.Confirmed);

				Host.FollowLink("webview", page);
				Assert.Contains("text: Our story Founded in 1990.", Host.Screen());
				// an update while the page is shown copies its new files
				AppHost.Replace(Path.Combine(store, "samplepackage10001-v2.mspec"), "1.0.0", "1.0.1");
				AppHost.Replace(Path.Combine(store, "contents", "files", "HTMLfiles", "page.html"), "1990", "1991");
				// CheckForUpdates sees the raised version; RunUntilIdle lets the update finish
				// before the copy is followed again.
				AppManager.Packages.CheckForUpdates();
				Host.RunUntilIdle();
				Host.FollowLink("webview", copy);
				Assert.Contains("text: Our story Founded in 1991.", Host.Screen());
				Host.FollowLink("webview", "back://");
				Assert.IsNotType<HtmlActivity>(Host.CurrentActivity);
			}
		}

		[Fact]
		public void TheUrlPageOpensItsSiteWithBackAndForward()
		{
			using (var app = new AppHost())
			{
				app.Launch();
				// the module's url has no scheme
				Assert.Contains("webView: http://www.example.com/ \"Sample Bistro\"", Open("va-url1"));

				// Following a second page gives the view a history, so back returns to the home
				// page and forward to the about page.
				Host.FollowLink("webView", "http://www.example.com/about.html");
				Host.Tap("buttonBackEnabled");
				Assert.Contains("text: Sample Bistro Fresh food every day.", Host.Screen());
				Host.Tap("buttonForwardEnabled");
				Assert.Contains("text: About the bistro Family run since 1990.", Host.Screen());
				// a remote site gets no bridge to the app's stored values
				Host.FollowLink("webView", "setvar://color#red");
				Assert.Null(AppManager.Users.CurrentUser.GetValue("color"));
			}
		}

		[Fact]
		public void AnExternalUrlGoesToTheSystemAndFailedHooksAnswerTheError()
		{
			using (var app = new AppHost())
			{
				var content = Path.Combine(app.Store, "packages", "samplepackage10001-v2", "content.xml");
				// The external setting makes the URL module send an intent instead of showing
				// UrlActivity.
				AppHost.Replace(content, "<browser>internal</browser>", "<browser>external</browser>");
				AppHost.Replace(content, "<urlmodule location=\"\">", "<urlmodule>");	// for every location
				app.Launch();

				Open("va-url1");
				Assert.Equal("http://www.example.com/", Host.SentIntents.Last().Data.ToString());
				Assert.IsNotType<UrlActivity>(Host.CurrentActivity);

				Open("va-html1");
				// The missing file makes the site answer 404, and the exception's message goes to
				// the callback inside a JSON error object.
				Host.CallJs("webview", "jshooks", "request", "www.example.com/none.json", "failed");
				Assert.StartsWith("failed('{\"error\":\"The remote server returned an error: (404)", LastScript(Web(folio_android.Resource.Id.webview)));
				// a cancelled scan answers nothing
				Host.FollowLink("webview", "scanner://scanned");
				Assert.Equal("scanned('')", LastScript(Web(folio_android.Resource.Id.webview)));
			}
		}

		/// <summary>Opens the module's screen as the dashboard does (widget, flyout or menu) and returns the screen.</summary>
		static string Open(string moduleId)
		{
			// The module is looked up by id in the shell's content and PushActivity starts its
			// screen; RunUntilIdle lets that screen finish building before it is read.
			ModuleViewController.CreateFromModule(Host.CurrentActivity, AppManager.Content.Shell.GetModule(moduleId)).PushActivity();
			Host.RunUntilIdle();
			return Host.Screen();
		}

		static WebView Web(int id)
		{
			// Looks only in the current activity, so the caller must have the right screen in
			// front.
			return Host.CurrentActivity.FindViewById<WebView>(id);
		}

		static string LastScript(WebView web)
		{
			// Loads holds everything the web view loaded; only entries with a Script are calls
			// back into the page. Last throws when no entry has one.
			return web.Loads.Last(l => l.Script != null).Script;
		}
	}
}
