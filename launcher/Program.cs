// The host example: starts the app as Android would, then reads plain commands from standard input and prints
// the screen after each. Usage: Launcher DATA_FOLDER [APP_FOLDER]; the servers are reached through HTTP_PROXY.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Com.Google.Analytics.Tracking.Android;
using Firebase.Messaging;

namespace Launcher
{
	public static class Program
	{
		/// <summary>
		/// Printed after startup and again for any unknown command.
		/// </summary>
		const string Help = "commands: tap ID|BUTTON, row ID N, longrow ID N, type ID TEXT, back, menu, choose TITLE, link ID URL, js ID OBJECT METHOD [ARGS...], gps LAT LNG, home, token [gcm] TOKEN, push [gcm] TEXT, boot, alarms, alarm N, notifications, open ID, crash TEXT, scan TEXT, wait SECONDS, screen, quit";

		/// <summary>
		/// Returns 2 when no data folder is given, and otherwise 0 once input ends, "quit" is read
		/// or the host reports the app killed.
		/// </summary>
		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: Launcher DATA_FOLDER [APP_FOLDER]");
				return 2;
			}
			// Without a second argument, the app folder is taken relative to the launcher's own
			// output folder.
			string app = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "../../../../001_FolioSamplemaster");
			Host.Start(typeof(folio_android.MyApp).Assembly, Path.GetFullPath(app), Path.GetFullPath(args[0]));
			// the splash's progress: each new screen while the app starts
			string screen = null;
			// Keeps pumping in 0.2 steps while the host is busy or nothing has printed yet, and
			// prints each changed screen, so every step of the splash shows once.
			while (!Host.RunUntilIdle(0.2) || screen == null)
			{
				if (Host.Screen() != screen)
					Console.WriteLine(screen = Host.Screen());
			}
			// Prints the screen if it changed during the final, idle step.
			if (Host.Screen() != screen)
				Console.WriteLine(Host.Screen());
			Console.WriteLine(Help);
			string line;
			while (!Host.Killed && (line = Console.ReadLine()) != null)
			{
				// Runs of spaces split words the same as one space, and blank lines are skipped.
				var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0)
					continue;
				if (words[0] == "quit")
					break;
				// Intents sent before this command are counted so that only the ones this command
				// caused are printed after it.
				int sent = Host.SentIntents.Count;
				try
				{
					Run(words[0], words.Skip(1).ToArray());
				}
				catch (Exception ex) when (!Host.Killed)
				{
					// A failing command, such as one with a missing argument or a bad number,
					// prints its message and skips the intent and screen printout. An exception
					// raised once the host is killed is not caught and ends the program.
					Console.WriteLine("! " + ex.Message);
					continue;
				}
				foreach (Intent intent in Host.SentIntents.Skip(sent))
					Console.WriteLine("sent to the system: " + Describe(intent));
				Console.WriteLine(Host.Screen());
			}
			return 0;
		}

		// An intent the app gave to the system (view, dial, send, chooser): its action, data and extras
		static string Describe(Intent intent)
		{
			// Without extras, only the action and data are printed.
			Bundle extras = intent.Extras ?? new Bundle();
			// A string array extra prints comma-joined, and an Intent extra, as in a chooser, is
			// described recursively in parentheses.
			return intent.Action + (intent.Data == null ? "" : " " + intent.Data) + string.Concat(extras.KeySet().Select(key => " " + key + "="
				+ (extras.Get(key) is Intent inner ? "(" + Describe(inner) + ")" : extras.Get(key) is string[] list ? string.Join(",", list) : extras.Get(key))));
		}

		static void Run(string command, string[] a)
		{
			// For commands whose first argument is an id, "type name John Smith" gives id "name"
			// and text "John Smith".
			string rest = string.Join(" ", a.Skip(1));
			switch (command)
			{
			// All arguments are joined, so an id or button text may contain spaces.
			case "tap": Host.Tap(string.Join(" ", a)); break;
			case "row": Host.PickRow(a[0], int.Parse(a[1])); break;
			case "longrow": Host.LongPressRow(a[0], int.Parse(a[1])); break;
			case "type": Host.Type(a[0], rest); break;
			case "back": Host.Back(); break;
			case "menu": Console.WriteLine(string.Join("\n", Host.Menu())); break;
			case "choose": Host.ChooseMenuItem(string.Join(" ", a)); break;
			case "link": Host.FollowLink(a[0], a[1]); break;
			case "js": Console.WriteLine("js: " + (Host.CallJs(a[0], a[1], a[2], a.Skip(3).ToArray()) ?? "(no result)")); break;
			case "gps": ((Android.Locations.LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService)).SetPosition(double.Parse(a[0]), double.Parse(a[1]), 10); break;
			case "home": Host.Home(); break;
			// "token gcm X" sends the older registration broadcast; with any other first word,
			// that word is the token itself.
			case "token" when a[0] == "gcm": Host.SendBroadcast(new Intent("com.google.android.c2dm.intent.REGISTRATION").PutExtra("registration_id", a[1])); break;
			case "token": Host.RefreshPushToken(a[0]); break;
			case "push" when a[0] == "gcm": Host.SendBroadcast(new Intent("com.google.android.c2dm.intent.RECEIVE").PutExtra("alert", a[1]).PutExtra("message", string.Join(" ", a.Skip(2)))); break;
			// The notification body is every word after "push", with empty custom data.
			case "push": Host.DeliverPush(new RemoteMessage(new Dictionary<string, string> { { "customData", "{}" } }, new RemoteMessage.Notification { Body = string.Join(" ", a) })); break;
			case "boot": Host.SendBroadcast(new Intent("android.intent.action.BOOT_COMPLETED")); break;
			case "notifications":
				foreach (var posted in Host.Notifications)
					Console.WriteLine("notification " + posted.Key + ": " + posted.Value.Extras.GetString(Notification.ExtraTitle) + " | " + posted.Value.Extras.GetString(Notification.ExtraText));
				break;
			// Takes the key that "notifications" prints.
			case "open": Host.OpenNotification(int.Parse(a[0])); break;
			case "alarms":
				// The index printed here is the N that "alarm N" takes, and the trigger time
				// prints in UTC.
				for (int i = 0; i < Host.Alarms.Count; i++)
					Console.WriteLine("alarm " + i + ": " + DateTimeOffset.FromUnixTimeMilliseconds(Host.Alarms[i].TriggerAtMillis).ToString("u") + " " + Host.Alarms[i].Operation.Intent.GetStringExtra("title"));
				break;
			case "alarm": Host.FireAlarm(Host.Alarms[int.Parse(a[0])]); break;
			case "crash":
				// a fault on the app's UI thread: the app crashes, then the analytics hits sent so far
				SynchronizationContext.Current.Post(_ => throw new InvalidOperationException(string.Join(" ", a)), null);
				try
				{
					Host.RunUntilIdle();
				}
				catch (InvalidOperationException ex)
				{
					Console.WriteLine("crashed: " + ex.Message);
				}
				foreach (var hit in Tracker.Hits)
					Console.WriteLine("analytics hit: " + string.Join(", ", hit.Select(f => f.Key + "=" + f.Value)));
				break;
			// Sets the result the next barcode scan returns instead of opening a camera.
			case "scan": ZXing.Mobile.MobileBarcodeScanner.NextResult = new ZXing.Result(string.Join(" ", a), null, null, ZXing.BarcodeFormat.QR_CODE); break;
			case "wait": Host.Wait(double.Parse(a[0])); break;
			// Does nothing itself, since Main prints the screen after every command.
			case "screen": break;
			default: Console.WriteLine(Help); break;
			}
			// Lets the app settle after every command, so the screen Main prints reflects its
			// effects.
			Host.RunUntilIdle();
		}
	}
}
