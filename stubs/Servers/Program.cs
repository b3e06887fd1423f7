// Stand-in for the servers the app names (package server, reward services): one ASP.NET Core program on
// 127.0.0.1 that the app reaches as its HTTP proxy, answering by host and path from its own store folder.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Servers
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
			string store = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "store");
			Start(port, store).WaitForShutdown();
		}

		/// <summary>Starts the servers on 127.0.0.1:port over the packages kept in the store folder.</summary>
		public static WebApplication Start(int port, string store)
		{
			var builder = WebApplication.CreateBuilder();
			builder.Logging.ClearProviders();
			builder.WebHost.UseUrls("http://127.0.0.1:" + port);
			var app = builder.Build();
			var packages = new PackageServer(Path.Combine(store, "packages"));
			var notifications = new NotificationServer(Path.Combine(store, "notifications.json"));
			var rewards = new RewardServer(Path.Combine(store, "rewards.json"));
			var directLog = new DirectLogServer(Path.Combine(store, "directory.json"));
			var schedule = new ScheduleServer(Path.Combine(store, "schedule.json"));
			var sites = new SiteServer(Path.Combine(store, "sites"));
			app.Run(context =>
			{
				if (context.Request.Host.Host == PackageServer.Host)
					return packages.Handle(context);
				if (NotificationServer.Serves(context.Request))
					return notifications.Handle(context);
				if (RewardServer.Serves(context.Request))
					return rewards.Handle(context);
				if (DirectLogServer.Serves(context.Request))
					return directLog.Handle(context);
				if (ScheduleServer.Serves(context.Request))
					return schedule.Handle(context);
				if (sites.Serves(context.Request))
					return sites.Handle(context);
				context.Response.StatusCode = 404;
				return context.Response.WriteAsync("no such host: " + context.Request.Host.Host);
			});
			app.Start();
			return app;
		}
	}
}
