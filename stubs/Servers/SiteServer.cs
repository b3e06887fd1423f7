// Stand-in for the web sites the sample content links to: each host with a folder under the store's sites/ answers
// GET with the file at the request's path (index.html for a folder).
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;

namespace Servers
{
	public class SiteServer
	{
		readonly string _root;
		readonly FileExtensionContentTypeProvider _types = new FileExtensionContentTypeProvider();

		public SiteServer(string root)
		{
			_root = Path.GetFullPath(root);
		}

		public bool Serves(HttpRequest request)
		{
			return Directory.Exists(Path.Combine(_root, request.Host.Host));
		}

		public Task Handle(HttpContext context)
		{
			string site = Path.Combine(_root, context.Request.Host.Host);
			string path = Path.GetFullPath(Path.Combine(site, context.Request.Path.Value.TrimStart('/')));
			if (Directory.Exists(path))
				path = Path.Combine(path, "index.html");
			string type;
			if (!path.StartsWith(site) || !File.Exists(path))
			{
				context.Response.StatusCode = 404;
				return context.Response.WriteAsync("no such page: " + context.Request.Path);
			}
			context.Response.ContentType = _types.TryGetContentType(path, out type) ? type : "application/octet-stream";
			return context.Response.SendFileAsync(path);
		}
	}
}
