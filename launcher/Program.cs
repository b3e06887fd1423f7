// The host example: starts the app as Android would, then reads plain commands from standard input and prints
// the screen after each. Usage: Launcher DATA_FOLDER [APP_FOLDER]; the servers are reached through HTTP_PROXY.
using System;
using System.IO;
using System.Linq;
using Android;

namespace Launcher
{
	public static class Program
	{
		const string Help = "commands: tap ID|BUTTON, row ID N, longrow ID N, type ID TEXT, back, menu, choose TITLE, link ID URL, js ID OBJECT METHOD [ARGS...], wait SECONDS, screen, quit";

		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: Launcher DATA_FOLDER [APP_FOLDER]");
				return 2;
			}
			string app = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "../../../../001_FolioSamplemaster");
			Host.Start(typeof(folio_android.MyApp).Assembly, Path.GetFullPath(app), Path.GetFullPath(args[0]));
			// the splash's progress: each new screen while the app starts
			string screen = null;
			while (!Host.RunUntilIdle(0.2) || screen == null)
			{
				if (Host.Screen() != screen)
					Console.WriteLine(screen = Host.Screen());
			}
			if (Host.Screen() != screen)
				Console.WriteLine(Host.Screen());
			Console.WriteLine(Help);
			string line;
			while (!Host.Killed && (line = Console.ReadLine()) != null)
			{
				var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0)
					continue;
				if (words[0] == "quit")
					break;
				try
				{
					Run(words[0], words.Skip(1).ToArray());
				}
				catch (Exception ex) when (!Host.Killed)
				{
					Console.WriteLine("! " + ex.Message);
					continue;
				}
				Console.WriteLine(Host.Screen());
			}
			return 0;
		}

		static void Run(string command, string[] a)
		{
			string rest = string.Join(" ", a.Skip(1));
			switch (command)
			{
			case "tap": Host.Tap(string.Join(" ", a)); break;
			case "row": Host.PickRow(a[0], int.Parse(a[1])); break;
			case "longrow": Host.LongPressRow(a[0], int.Parse(a[1])); break;
			case "type": Host.Type(a[0], rest); break;
			case "back": Host.Back(); break;
			case "menu": Console.WriteLine(string.Join("\n", Host.Menu())); break;
			case "choose": Host.ChooseMenuItem(string.Join(" ", a)); break;
			case "link": Host.FollowLink(a[0], a[1]); break;
			case "js": Host.CallJs(a[0], a[1], a[2], a.Skip(3).ToArray()); break;
			case "wait": Host.Wait(double.Parse(a[0])); break;
			case "screen": break;
			default: Console.WriteLine(Help); break;
			}
			Host.RunUntilIdle();
		}
	}
}
