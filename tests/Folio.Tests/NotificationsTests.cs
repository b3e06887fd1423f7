/*
 * Exercises the app's notification paths end to end: the server-backed notification center,
 * push-token registration through Firebase and c2dm broadcasts, how a push is shown depending on
 * whether the app is in front, the opt-in prompt's timing with the boot receiver, and the crash
 * hit sent on an unhandled exception. Each test opens an AppHost in a using block, drives the UI
 * through the static Host, and runs it until idle before asserting. Assertions read the rendered
 * screen text, Cymetra.Settings, the notification service's list for this device and the
 * directory.json log. The helpers below the tests build inputs, such as a backdated relaunch or a
 * c2dm intent, or read these sources back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using Android;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Com.Google.Analytics.Tracking.Android;
using Firebase.Messaging;
using Resource = folio_android.Resource;
using folio_android.Activities;
using Xunit;

namespace Folio.Tests
{
	public class NotificationsTests
	{
		/// <summary>
		/// A fragment of the opt-in dialog's text; the tests check whether it is on the screen.
		/// </summary>
		const string Prompt = "will send you alerts special offers";

		[Fact]
		public void TheNotificationCenterReadsOpensAndDismissesTheServersNotifications()
		{
			using (var app = new AppHost())
			{
				app.ToDashboard();
				// Both seeded notifications start unread, so the header is given 2 and drops to 1
				// once one of them is opened.
				Assert.Equal(2, Badge());
				Host.FollowLink("top_webView", "folio://modules/notifications");
				Host.RunUntilIdle();
				// DateTime.Now.ToString("d") uses the current culture's short date, so the
				// expected row follows the culture the tests run under.
				Assert.Contains("0: Sent: " + DateTime.Now.ToString("d") + " | This week's offers", Host.Screen());
				Assert.True(Unread(1));

				// Opening row 1 shows its detail, clears its unread marker and makes the server
				// record an acknowledgement.
				Host.PickRow("lstNotifications", 1);
				Host.RunUntilIdle();
				var screen = Host.Screen();
				Assert.Contains("tvNotificationLocation: Location: Downtown", screen);
				Assert.Contains("text: Our spring menu is here", screen);
				Assert.Contains("btnNotificationSeeLink: Tap for Menu", screen);
				Assert.False(Unread(1));
				// Single throws unless exactly one server entry has this text, and GetString gives
				// null for a JSON null, so NotNull means DateAcknowledged was set.
				Assert.NotNull(ServerList().Single(n => n.GetProperty("MessageData").GetString() == "New on the menu").GetProperty("DateAcknowledged").GetString());

				Host.Tap("btnNotificationSeeLink");
				Host.RunUntilIdle();
				Assert.IsType<MenusActivity>(Host.CurrentActivity);
				Host.Back();
				Host.RunUntilIdle();
				// Only one of the two notifications is still unread, so the header count drops to
				// 1.
				Assert.Equal(1, Badge());

				Host.FollowLink("top_webView", "folio://modules/notifications");
				// Long-pressing row 0 and confirming deletes "This week's offers" on the server,
				// leaving the other entry as the single one.
				Host.LongPressRow("lstNotifications", 0);
				Host.Tap("Yes");
				Host.RunUntilIdle();
				Assert.Equal("New on the menu", ServerList().Single().GetProperty("MessageData").GetString());
				Assert.DoesNotContain("This week's offers", Host.Screen());
				// Clear All, once confirmed, empties both the server list and the screen.
				Host.Tap("btnClearAll");
				Host.Tap("Yes");
				Host.RunUntilIdle();
				Assert.Empty(ServerList());
				Assert.DoesNotContain("New on the menu", Host.Screen());
			}
		}

		[Fact]
		public void AFirebaseTokenIsRegisteredAndItsMessagesShowInFrontOrAsANotification()
		{
			using (var app = new AppHost())
			{
				app.ToDashboard();
				// A refreshed Firebase token is both saved as the DeviceToken setting and written
				// to the device's directory entry.
				Host.RefreshPushToken("fcm-token-1");
				Host.RunUntilIdle();
				Assert.Equal("fcm-token-1", Cymetra.Settings.GetString("DeviceToken", ""));
				Assert.Equal("fcm-token-1", Registration(app));

				// With the app in front, a push with customData appears as a dialog that shows its
				// body.
				Host.DeliverPush(Firebase("Happy hour at five"));
				Host.RunUntilIdle();
				Assert.Contains("message: Happy hour at five", Host.Screen());
				Host.Tap("OK");

				// Once Home puts the app in the background, the same kind of push becomes a system
				// notification whose text is the body; opening it brings up Main and removes the
				// notification.
				Host.Home();
				Host.RunUntilIdle();
				Host.DeliverPush(Firebase("Two for one"));
				Host.RunUntilIdle();
				Assert.Contains("in the background", Host.Screen());
				Assert.Equal("Two for one", Host.Notifications[0].Extras.GetString(Android.App.Notification.ExtraText));
				Host.OpenNotification(0);
				Host.RunUntilIdle();
				Assert.IsType<Main>(Host.CurrentActivity);
				Assert.Empty(Host.Notifications);
			}
		}

		[Fact]
		public void GcmRegistrationAndMessagesReachTheReceiverAndEndOnTheirModuleOrPage()
		{
			using (var app = new AppHost())
			{
				app.ToDashboard();
				// A REGISTRATION broadcast that carries registration_id stores that id as the
				// device's push token.
				Gcm("REGISTRATION", "registration_id", "gcm-reg-1");
				Assert.Equal("gcm-reg-1", Registration(app));

				// With the app in front, a module link shows a dialog with the message, and Yes
				// opens that module's screen.
				Gcm("RECEIVE", "alert", "folio://modules/va-menu1", "message", "Spring menu");
				Assert.Contains("Spring menu", Host.Screen());
				Host.Tap("Yes");
				Host.RunUntilIdle();
				Assert.IsType<MenusActivity>(Host.CurrentActivity);
				Host.Back();
				Host.RunUntilIdle();

				// A web link opens the web view right away, with no dialog in between.
				Gcm("RECEIVE", "alert", "https://www.example.com/deal", "message", "Deal");
				Assert.Contains("websiteWebView: https://www.example.com/deal", Host.Screen());
				Host.Back();
				Host.RunUntilIdle();

				Host.Home();
				Host.RunUntilIdle();
				// In the background the notification's title is the app's title, and opening it
				// leads to the same Yes dialog.
				Gcm("RECEIVE", "alert", "folio://modules/va-menu1", "message", "New dishes");
				Assert.Equal("Sample Bistro", Host.Notifications[0].Extras.GetString(Android.App.Notification.ExtraTitle));
				Host.OpenNotification(0);
				Host.RunUntilIdle();
				Assert.Contains("New dishes", Host.Screen());
				Host.Tap("Yes");
				Host.RunUntilIdle();
				Assert.IsType<MenusActivity>(Host.CurrentActivity);
			}
		}

		[Fact]
		public void TheOptInPromptComesBackAfterTwentyOneDaysAndBootOnlyWakesTheService()
		{
			using (var app = new AppHost())
			{
				// After the two Back presses following a first launch, the opt-in prompt is on
				// screen.
				app.Launch();
				Host.Back();
				Host.RunUntilIdle();
				Host.Back();
				Host.RunUntilIdle();
				Assert.Contains(Prompt, Host.Screen());
				Host.Tap("Not Now");
				// Not Now keeps the prompt away on an immediate relaunch, while Relaunch, 22 days
				// on, brings it back.
				Assert.DoesNotContain(Prompt, app.Launch());
				Assert.Contains(Prompt, Relaunch(app));
				Host.Tap("Ok!");
				Host.RunUntilIdle();
				// Accepting initializes a Firebase app with this sender id.
				Assert.Contains(global::Firebase.FirebaseApp.GetApps(null), a => a.Options.GcmSenderId == "100000000000");

				// Clearing the static wake lock makes the boot broadcast create its own. If the
				// field stayed null, the cast would give null and IsHeld would throw, so the
				// assertion also shows that a lock was made and then released.
				var wakeLock = typeof(folio_android.MyIntentService).GetField("sWakeLock", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
				wakeLock.SetValue(null, null);
				Host.SendBroadcast(new Intent("android.intent.action.BOOT_COMPLETED"));
				Host.RunUntilIdle();
				Assert.False(((Android.OS.PowerManager.WakeLock)wakeLock.GetValue(null)).IsHeld);
				Assert.Empty(Host.Notifications);
				Assert.False(Host.Killed);
			}
		}

		[Fact]
		public void AnUnhandledExceptionSendsTheCrashHitWithTheAppsFields()
		{
			using (var app = new AppHost())
			{
				app.Launch();
				// Any earlier hits are cleared so that Single finds only the crash hit.
				Tracker.Hits.Clear();
				// The throwing callback is posted to the current SynchronizationContext, so the
				// exception comes out of RunUntilIdle.
				System.Threading.SynchronizationContext.Current.Post(_ => throw new InvalidOperationException("till jammed"), null);
				Assert.Throws<InvalidOperationException>(() => Host.RunUntilIdle());

				Assert.True(Host.Killed);
				var hit = Tracker.Hits.Single();
				// These are Measurement Protocol fields: &t is the hit type and &exf "true" marks
				// it fatal. &exd begins with the message and " ~ ", and &sr is the screen size
				// written as width x height.
				Assert.Equal("exception", hit["&t"]);
				Assert.Equal("till jammed", hit["&dt"]);
				Assert.StartsWith("till jammed ~ ", hit["&exd"]);
				Assert.Equal("true", hit["&exf"]);
				Assert.Equal("samplepackage10001-v2", hit["&aid"]);
				Assert.Equal("Sample Bistro", hit["&an"]);
				Assert.Equal("1.0", hit["&av"]);
				Assert.Equal("1.0.0", hit["AppUID"]);
				Assert.Matches(@"^\d+x\d+$", hit["&sr"]);
			}
		}

		[Fact]
		public void PushMessagesNamingNothingTheAppOpensShowAtMostTheirText()
		{
			using (var app = new AppHost())
			{
				app.ToDashboard();
				// A push with no custom data, and a link to a module the app lacks, produce
				// neither a dialog nor a notification.
				Host.DeliverPush(new RemoteMessage(new Dictionary<string, string>(), new RemoteMessage.Notification { Body = "no custom data" }));
				Gcm("RECEIVE", "alert", "folio://modules/va-nothing1", "message", "Lost");
				Assert.DoesNotContain("dialog", Host.Screen());
				Assert.Empty(Host.Notifications);

				// A link to the root gives a message dialog that has only an OK button.
				Gcm("RECEIVE", "alert", "folio://root", "message", "Hello from the bistro");
				var screen = Host.Screen();
				Assert.Contains("message: Hello from the bistro", screen);
				Assert.Contains("buttons: OK", screen);
			}
		}

		[Fact]
		public void AFailedGcmRegistrationKeepsNothingAndALaterOneDoesNotReplaceTheFirebaseToken()
		{
			using (var app = new AppHost())
			{
				app.ToDashboard();
				// An error registration stores no token, and the prompt still returns after 22
				// days.
				Gcm("REGISTRATION", "error", "SERVICE_NOT_AVAILABLE");
				Assert.Equal("", Cymetra.Settings.GetString("DeviceToken", ""));
				Assert.Contains(Prompt, Relaunch(app));

				Host.RefreshPushToken("fcm-token-2");
				Host.RunUntilIdle();
				// A GCM id that arrives after a Firebase token leaves the Firebase token in the
				// directory.
				Gcm("REGISTRATION", "registration_id", "gcm-reg-2");
				Assert.Equal("fcm-token-2", Registration(app));
			}
		}

		/// <summary>A start of the app 22 days after its opt-in prompt was last shown.</summary>
		static string Relaunch(AppHost app)
		{
			// The date is written with DateTime.ToString(), in the current culture's format, so
			// that the app reads it back in the same format.
			Cymetra.Settings.SetString("NotEnable", DateTime.Now.AddDays(-22).ToString());
			return app.Launch();
		}

		static RemoteMessage Firebase(string body)
		{
			// An empty customData object is enough for the push to be shown, unlike a push with no
			// data at all.
			return new RemoteMessage(new Dictionary<string, string> { { "customData", "{}" } }, new RemoteMessage.Notification { Body = body });
		}

		/// <summary>A c2dm intent as Google services broadcast it, with extras as name, value pairs.</summary>
		static void Gcm(string what, params string[] extras)
		{
			// For example, "REGISTRATION" gives the action
			// "com.google.android.c2dm.intent.REGISTRATION".
			var intent = new Intent("com.google.android.c2dm.intent." + what);
			// The extras come as name, value pairs; an odd count indexes past the end and throws.
			for (int i = 0; i < extras.Length; i += 2)
				intent.PutExtra(extras[i], extras[i + 1]);
			Host.SendBroadcast(intent);
			// Running until idle lets callers assert right after the call.
			Host.RunUntilIdle();
		}

		/// <summary>The last count the dashboard's header page was given.</summary>
		static int Badge()
		{
			var header = Host.CurrentActivity.FindViewById<WebView>(Resource.Id.top_webView);
			// Last throws if no such script was loaded. For example, "setNotificationNumber(2);"
			// keeps "2);" after the prefix, TrimEnd strips ')' and ';', and 2 is parsed.
			string call = header.Loads.Last(l => l.Script != null && l.Script.StartsWith("setNotificationNumber(")).Script;
			return int.Parse(call.Substring("setNotificationNumber(".Length).TrimEnd(';', ')'));
		}

		static bool Unread(int row)
		{
			var list = Host.CurrentActivity.FindViewById<ListView>(Resource.Id.lstNotifications);
			// A fresh row view is built from the adapter without a view to reuse. The tests treat
			// a visible read marker as unread.
			return list.Adapter.GetView(row, null, list).FindViewById(Resource.Id.vwNotificationListItemRead).Visibility == ViewStates.Visible;
		}

		/// <summary>The device's notifications as the notification service lists them.</summary>
		static List<JsonElement> ServerList()
		{
			// The list is fetched for Norralor.Globals.DeviceID, and the body must be a JSON array
			// or EnumerateArray throws.
			string json = new WebClient().DownloadString("http://admin.rewardhub.example/vanity/1.0/notifications/" + Norralor.Globals.DeviceID);
			return JsonDocument.Parse(json).RootElement.EnumerateArray().ToList();
		}

		/// <summary>The push token the direct log holds for this device.</summary>
		static string Registration(AppHost app)
		{
			// directory.json in the app's store maps each device id to an object that holds its
			// PushToken.
			var devices = JsonDocument.Parse(File.ReadAllText(Path.Combine(app.Store, "directory.json"))).RootElement;
			return devices.GetProperty(Norralor.Globals.DeviceID).GetProperty("PushToken").GetString();
		}
	}
}
