/*
 * Drives the rewards screens, coupons and punch cards, and the settings screen, from the
 * dashboard's options menu. Most tests first edit the server's package content or rewards data in
 * app.Store, restarting the server after a rewards.json change, before ToDashboard installs the
 * package. Each screen asks for an e-mail first, so SignIn follows Choose. Results are read from
 * the screen text, from the app's settings and user store, and from the server's punch count,
 * fetched over HTTP.
 */
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Android;
using Cyvetix.Folio;
using folio_android.Activities;
using Xunit;

namespace Folio.Tests
{
	public class RewardsTests
	{
		/// <summary>Chooses an item of the dashboard's options menu.</summary>
		static string Choose(string title)
		{
			// The options menu is opened first, and the item is then picked by its title.
			Host.Menu();
			Host.ChooseMenuItem(title);
			return Host.Screen();
		}

		static string SignIn(string email)
		{
			Host.Type("etEmail", email);
			Host.Tap("btnContinue");
			return Host.Screen();
		}

		/// <summary>Punches or redeems the card shown, by PIN.</summary>
		static string Punch(string pin)
		{
			Host.Tap("punch_button");
			// Row 1 of the punch menu enters a PIN; row 2, used later, scans a code.
			Host.PickRow("punchmenu_button", 1);
			Host.Type("et_registration_pin", pin);
			Host.Tap("popupbutton_enterpin_OK");
			return Host.Screen();
		}

		/// <summary>The punches the server counts for the e-mail on the card.</summary>
		static string ServerCount(string email, string punchId)
		{
			using (var client = new WebClient())
				return Encoding.UTF8.GetString(client.UploadValues("http://www.dealsite.example/vanity/1.0/1/punch/getpunchcount", new NameValueCollection { { "email", email }, { "punchId", punchId } }));
		}

		/// <summary>Every card script carries the option's backslashes escaped for JSON, then for the script's string.</summary>
		static void AssertCardOptionIsAPath(string screen)
		{
			// Every line of the screen that carries an initCard script is checked, and at least
			// one must exist.
			var scripts = screen.Split('\n').Where(l => l.Contains("script: initCard")).ToList();
			Assert.NotEmpty(scripts);
			// C:\cards\coffee.png becomes C:\\cards\\coffee.png in JSON. Inside the script's
			// string each backslash is doubled again and the quotes are escaped, so four
			// backslashes appear per separator.
			Assert.All(scripts, l => Assert.Contains(@"\""art\"": \""C:\\\\cards\\\\coffee.png\""", l));
		}

		[Fact]
		public void AScreenThatNeedsTheEmailAsksForItAndKeepsOnlyAValidOne()
		{
			using (var app = new AppHost())
			{
				// a card for every location
				AppHost.Replace(Path.Combine(app.Store, "packages", "samplepackage10001-v2", "content.xml"), "<cards location=\"\">", "<cards>");
				app.ToDashboard();

				string screen = Choose("Punch Cards");
				Assert.Contains("tvPrompt: Enter your e-mail to collect punches", screen);

				// "ann@example" has no dot after the @, so it is rejected and the user keeps no
				// e-mail.
				screen = SignIn("ann@example");
				Assert.Contains("message: Please enter a valid email address to continue", screen);
				Assert.False(AppManager.Users.CurrentUser.HasValue("email"));
				Host.Tap("OK");

				screen = SignIn("ann@example.com");
				Assert.DoesNotContain("etEmail", screen);
				Assert.Contains("0*: Coffee card", screen);
				// The accepted e-mail is saved inside the "user" setting.
				Assert.Contains("ann@example.com", Cymetra.Settings.GetString("user", ""));
			}
		}

		[Fact]
		public void CouponsShowTheServersPageForTheLocationAndTheEmail()
		{
			using (var app = new AppHost())
			{
				app.ToDashboard();
				Choose("Coupons");

				string screen = SignIn("ann+deals@example.com");

				// The page is asked for location 2001 with the e-mail escaped for a URL: + becomes
				// %2B and @ becomes %40.
				Assert.Contains("/vanity/1.0/1/couponCarousel/2001?bgcolor=F4F1EA&email=ann%2Bdeals%40example.com", screen);
				Assert.Contains("text: Coupons for ann+deals@example.com 10% off Any order over $20 Free dessert", screen);
				// A coupon the page gives for another location or e-mail must not show.
				Assert.DoesNotContain("Lakeside brunch", screen);
			}
		}

		[Fact]
		public void PunchCardsCountPunchesByPinOrScanUpToTheDailyLimitThenRedeemAFullCard()
		{
			using (var app = new AppHost())
			{
				// An art option holding a Windows path is inserted after the holes option, so that
				// escaping can be checked.
				AppHost.Replace(Path.Combine(app.Store, "packages", "samplepackage10001-v2", "content.xml"), "<option key=\"holes\">8</option>", "<option key=\"holes\">8</option><option key=\"art\">C:\\cards\\coffee.png</option>");
				app.ToDashboard();
				Choose("Punch Cards");
				string screen = SignIn("ann@example.com");
				Assert.Contains("0*: Coffee card", screen);
				Assert.Contains("1: Lunch card", screen);
				Assert.Contains("punch_button: Punch Card", screen);
				// the card for every location is punched for the business, the other for its location
				Assert.Equal(new[] { "1001/", "/2001" }, AppManager.Content.Shell.GetModule("va-punchcards1").GetTypedItems2<Norralor.Models.Punchcard>().Select(c => c.BusinessId + "/" + c.LocationId));
				AssertCardOptionIsAPath(screen);

				// the card's page gets the count from the server
				Assert.Contains("script: initCard(\"{\\\"description\\\": \\\"Buy 8 coffees, get 1 free\\\"", screen = Punch("1234"));
				AssertCardOptionIsAPath(screen);
				Assert.Contains("\\\"punches\\\": \\\"1\\\"", screen);
				// A wrong PIN counts nothing and shows an error that must be dismissed.
				Assert.Contains("message: Incorrect PIN number", Punch("9999"));
				Host.Tap("OK");
				// The scanner's next result is this PIN, so the scan at row 2 punches the card a
				// second time.
				ZXing.Mobile.MobileBarcodeScanner.NextResult = new ZXing.Result("1234", null, null, ZXing.BarcodeFormat.QR_CODE);
				Host.Tap("punch_button");
				Host.PickRow("punchmenu_button", 2);
				Assert.Contains("\\\"punches\\\": \\\"2\\\"", Host.Screen());
				// A third punch on the same day is refused because the daily limit is 2.
				Assert.Contains("message: You have reached the maximum amount of punches allowed today.", Punch("1234"));
				Host.Tap("OK");

				Host.PickRow("punchcards_gallery", 1);
				// The lunch card fills up after two punches and offers Redeem; redeeming removes
				// it from the list, and the server's count for PC2001 shows the final state.
				Punch("1234");
				screen = Punch("1234");
				Assert.Contains("1*: Free lunch! Show this card to redeem.", screen);
				Assert.Contains("punch_button: Redeem Reward", screen);

				screen = Punch("1234");
				Assert.DoesNotContain("Lunch card", screen);
				Assert.Contains("0*: Coffee card", screen);
				Assert.Contains("\"NumPunches\":2,\"PunchableStatus\":3", ServerCount("ann@example.com", "PC2001"));
			}
		}

		[Fact]
		public void ThePunchCardPartIsInstalledWhenTheScreenFirstNeedsIt()
		{
			using (var app = new AppHost())
			{
				// a description that ends in a backslash
				AppHost.Replace(Path.Combine(app.Store, "packages", "samplepackage10001-v2", "content.xml"), "get 1 free<", "get 1 free \\<");
				app.ToDashboard();
				string cards = Path.Combine(app.PackagesFolder, "samplepackage10001-v2", "contents", "punchcards");
				// The punchcards folder is absent until the Punch Cards screen first opens; it is
				// then downloaded with a toast, not a blocking dialog.
				Assert.False(Directory.Exists(cards));
				Choose("Coupons");
				SignIn("ann@example.com");	// the e-mail is known before the screen opens
				Host.Back();
				Host.RunUntilIdle();

				string screen = Choose("Punch Cards");

				Assert.Contains("toast: Downloading additional content.", screen);
				Assert.DoesNotContain("Downloading additional content, please wait.", screen);
				Assert.Contains("0*: Coffee card", screen);
				Assert.True(File.Exists(Path.Combine(cards, "lunch", "reward.html")));
				// its quote stays escaped in the card's script
				Assert.Contains("script: initCard(\"{\\\"description\\\": \\\"Buy 8 coffees, get 1 free \\\\\\\\\\\",\\\"button-color", screen);
			}
		}

		[Fact]
		public void RedeemingTheFirstCardShowsTheNextCardInItsPlace()
		{
			using (var app = new AppHost())
			{
				// a coffee card of two punches that is used up when redeemed
				AppHost.Replace(Path.Combine(app.Store, "packages", "samplepackage10001-v2", "content.xml"), "<option key=\"holes\">8</option>", "<option key=\"holes\">2</option>");
				AppHost.Replace(Path.Combine(app.Store, "packages", "samplepackage10001-v2", "content.xml"), "<option key=\"reusable\">true</option>", "");
				AppHost.Replace(Path.Combine(app.Store, "rewards.json"), "\"DailyLimit\": 2, \"Reusable\": true", "\"DailyLimit\": 2, \"Reusable\": false");
				app.StopServer();
				app.StartServer();
				app.ToDashboard();
				Choose("Punch Cards");
				SignIn("ann@example.com");
				Punch("1234");
				Assert.Contains("punch_button: Redeem Reward", Punch("1234"));

				// Redeeming the full card removes it, and the lunch card moves to index 0 and gets
				// its script.
				string screen = Punch("1234");

				Assert.DoesNotContain("Coffee card", screen);
				Assert.Contains("0*: Lunch card", screen);
				Assert.Contains("script: initCard(\"{\\\"description\\\": \\\"Two lunches, the third is free\\\"", screen);
			}
		}

		[Fact]
		public void SettingsShowTheAppsStateAndChangeIt()
		{
			using (var app = new AppHost())
			{
				app.ToDashboard();
				Choose("Punch Cards");
				SignIn("ann@example.com");
				Punch("1234");
				Host.Back();
				Host.RunUntilIdle();

				string screen = Choose("Settings");
				Assert.Contains("tvEmail: Email: ann@example.com", screen);
				Assert.Contains("currLocation: Currently Downtown", screen);
				Assert.Contains("appVersion1: Version: 1.0.0", screen);
				Assert.Contains("updateDate: No Updates", screen);

				// The closer switch turns showCloser off, and the delay button sets UpdateDelay to
				// 1; the read passes 30 as its fallback.
				Host.Tap("shCloserApp");
				Host.Tap("btnUpdateDelay");
				Assert.False(Cymetra.Settings.GetBool("showCloser", true));
				Assert.Equal(1, Cymetra.Settings.GetInt("UpdateDelay", 30));

				string spec = Path.Combine(app.Store, "packages", "samplepackage10001-v2", "samplepackage10001-v2.mspec");
				// Raising the server's package version makes the update check show 1.0.1.
				AppHost.Replace(spec, "1.0.0", "1.0.1");
				Host.Tap("btCheckUpdate");
				screen = Host.Screen();
				Assert.Contains("appVersion1: Version: 1.0.1", screen);
				Assert.DoesNotContain("No Updates", screen);

				// A wrong merchant code is refused; the right one resets the server's punch count
				// for PC1001 to 0.
				Host.Tap("btInvalidate");
				Host.Type("etPin", "0000");
				Host.Tap("btnPinOK");
				Assert.Contains("message: An incorrect code for this merchant was specified", Host.Screen());
				Host.Tap("OK");
				Host.Tap("btInvalidate");
				Host.Type("etPin", "1234");
				Host.Tap("btnPinOK");
				Assert.Contains("\"NumPunches\":0", ServerCount("ann@example.com", "PC1001"));

				// Removing the e-mail, once confirmed, turns the button back into Add.
				Host.Tap("btEmail");
				Host.Tap("Yes");
				Assert.Contains("btEmail: Add", Host.Screen());
			}
		}

		[Fact]
		public void WithoutAnEmailTheRewardScreensClose()
		{
			using (var app = new AppHost())
			{
				app.ToDashboard();
				// Cancelling the e-mail prompt on either rewards screen returns to Main.
				foreach (string module in new[] { "Coupons", "Punch Cards" })
				{
					Choose(module);
					Host.Tap("btnCancel");
					Assert.IsType<Main>(Host.CurrentActivity);
				}
			}
		}

		[Fact]
		public void WithTheServerDownPunchCardsSayWhatFailed()
		{
			using (var app = new AppHost())
			{
				app.ToDashboard();
				Choose("Punch Cards");
				SignIn("ann@example.com");
				// The server is stopped after sign-in, so both the punch and the refresh fail;
				// after the second message, OK leaves for Main.
				app.StopServer();

				Assert.Contains("message: A general error occured on the server. Please try again.", Punch("1234"));
				Host.Tap("OK");
				Host.Tap("refresh_nav");
				Assert.Contains("message: There are no cards available at this time. Try again later.", Host.Screen());
				Host.Tap("OK");
				Assert.IsType<Main>(Host.CurrentActivity);
			}
		}
	}
}
