using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Folio.Tests
{
	/// <summary>Starts the app the way the launcher does: the stand-in servers on a free port as the proxy, a fresh data folder.</summary>
	public sealed class AppHost : IDisposable
	{
		/// <summary>
		/// FindRoot takes this source file's path as it was at build time, so the checkout must
		/// still be at that path when the tests run.
		/// </summary>
		static readonly string Root = FindRoot();

		public readonly string Store;
		public readonly string Data;
		WebApplication _server;

		public AppHost(string store = null)
		{
			// The store is copied into a fresh temporary folder, so a test may edit or delete
			// store files without touching the checked-in ones or the next test's copy.
			Store = Directory.CreateTempSubdirectory().FullName;
			CopyFolder(store ?? Path.Combine(Root, "stubs", "Servers", "store"), Store);
			Data = Directory.CreateTempSubdirectory().FullName;
			StartServer();
		}

		public void StartServer()
		{
			var port = FreePort();
			_server = Servers.Program.Start(port, Store);
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
		}

		public void StopServer()
		{
			// off the host's UI thread, whose SynchronizationContext nothing pumps here
			Task.Run(async () => { await _server.StopAsync(); await _server.DisposeAsync(); }).Wait();
			// Cleared so that Dispose does not stop the same server a second time.
			_server = null;
		}

		/// <summary>A new process of the app: its static state is gone, its data folder stays.</summary>
		public string Launch()
		{
			// These statics would otherwise survive from an earlier Launch in the same process.
			// The private field is found by name at run time, so renaming it fails here and not at
			// build time.
			Norralor.Globals.IsInitialized = false;
			typeof(Cyvetix.Folio.Stores.Users).GetField("_currentUser", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			Host.Start(typeof(folio_android.MyApp).Assembly, Path.Combine(Root, "001_FolioSamplemaster"), Data);
			Host.RunUntilIdle(60);
			return Host.Screen();
		}

		/// <summary>A first run up to the dashboard: back out of the location choice, past the opt-in prompt, the release notes and the help's steps.</summary>
		public string ToDashboard()
		{
			Launch();
			while (!(Host.CurrentActivity is folio_android.Activities.Main))
			{
				Host.Back();
				Host.RunUntilIdle();
			}
			Host.Tap("Not Now");
			Host.Tap("btnReleaseNotesOk");
			for (int i = 0; i < 3; i++)
				Host.Tap("help");
			return Host.Screen();
		}

		public static void Replace(string file, string from, string to)
		{
			// Every occurrence is replaced. If the text is absent, the file stays as it was and
			// nothing fails here.
			File.WriteAllText(file, File.ReadAllText(file).Replace(from, to));
		}

		/// <summary>Calls a web view's JavaScript interface on a device whose locale writes a decimal comma.</summary>
		public static string CallJsWithDecimalComma(string name, string interfaceName, string method, params string[] args)
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			// de-DE writes 1.5 as "1,5". The finally block restores the culture even when the call
			// throws, so later tests keep theirs.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				return Host.CallJs(name, interfaceName, method, args);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		public string PackagesFolder
		{
			get { return Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "packages"); }
		}

		public void Dispose()
		{
			if (_server != null)
				StopServer();
		}

		static int FreePort()
		{
			// Binding to port 0 lets the system choose an unused loopback port.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		static void CopyFolder(string from, string to)
		{
			// Each path is mapped by swapping the source folder's path for the target's;
			// directories are created before any file is copied into them.
			foreach (var dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
				Directory.CreateDirectory(dir.Replace(from, to));
			foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
				File.Copy(file, file.Replace(from, to));
		}

		/// <summary>The checkout: two folders above this file's tests/Folio.Tests.</summary>
		static string FindRoot([CallerFilePath] string file = null)
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));
		}
	}
}
