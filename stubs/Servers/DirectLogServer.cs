// Stand-in for the reward host's direct log (Factory.TLSDirectLogURL): keeps which business, location and e-mail each
// device last registered with, written to the store's directory.json.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Servers
{
	public class DirectLogServer
	{
		public const string Host = "admin.rewardhub.example";
		const string Root = "/vanity/1.0/";

		public class Registration
		{
			public string AppVersionId { get; set; }
			public string PushToken { get; set; }
			public string Business { get; set; }
			public string Location { get; set; }
			public string Email { get; set; }
			public string FromView { get; set; }
		}

		readonly string _file;
		readonly Dictionary<string, Registration> _devices;

		public DirectLogServer(string file)
		{
			_file = file;
			_devices = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, Registration>>(File.ReadAllText(file)) : new Dictionary<string, Registration>();
		}

		public static bool Serves(HttpRequest request)
		{
			return request.Host.Host == Host && request.Path.Value.StartsWith(Root) && request.Path.Value.Contains("/dirnot/");
		}

		/// <summary>POST /vanity/1.0/{verid}/dirnot/{gid}/{token}/{business}/{location}/{email}/{fromview} ("nil" for an unknown
		/// device, token or e-mail): the device's registration becomes this one; answers it.</summary>
		public Task Handle(HttpContext context)
		{
			string[] parts = context.Request.Path.Value.Substring(Root.Length).Split('/');
			if (!HttpMethods.IsPost(context.Request.Method))
			{
				context.Response.StatusCode = 405;
				return Task.CompletedTask;
			}
			if (parts.Length != 8 || parts[1] != "dirnot" || parts[2] == "nil")
			{
				context.Response.StatusCode = 400;
				return context.Response.WriteAsync("expected {verid}/dirnot/{gid}/{token}/{business}/{location}/{email}/{fromview}");
			}
			var registration = new Registration
			{
				AppVersionId = parts[0],
				PushToken = parts[3],
				Business = parts[4],
				Location = parts[5],
				Email = parts[6],
				FromView = parts[7]
			};
			lock (_devices)
			{
				_devices[parts[2]] = registration;
				File.WriteAllText(_file, JsonSerializer.Serialize(_devices));
			}
			return context.Response.WriteAsJsonAsync(registration);
		}
	}
}
