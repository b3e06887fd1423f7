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
			app.Run(context =>
			{
				if (context.Request.Host.Host == PackageServer.Host)
					return packages.Handle(context);
				if (NotificationServer.Serves(context.Request))
					return notifications.Handle(context);
				context.Response.StatusCode = 404;
				return context.Response.WriteAsync("no such host: " + context.Request.Host.Host);
			});
			app.Start();
			return app;
		}
	}
}
