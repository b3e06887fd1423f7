// Stand-in for the content package server: lists the packages of its store and serves each as a zip.
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using System.Text.Json;

namespace Servers
{
	public class PackageServer
	{
		public const string Host = "packages.example";

		readonly string _folder;

		public PackageServer(string folder)
		{
			_folder = folder;
		}

		public Task Handle(HttpContext context)
		{
			var path = context.Request.Path.Value;
			if (path == "/TLSDataProxy.aspx")
				return context.Response.WriteAsync(List(context.Request.Query["pkg"]));
			var id = Path.GetFileNameWithoutExtension(path);
			var folder = Path.Combine(_folder, id);
			if (!path.StartsWith("/p/") || !Directory.Exists(folder))
			{
				context.Response.StatusCode = 404;
				return Task.CompletedTask;
			}
			context.Response.ContentType = "application/zip";
			return context.Response.Body.WriteAsync(Zip(folder)).AsTask();
		}

		/// <summary>The packages whose id starts with "base-", with id and version read from each package's .mspec.</summary>
		string List(string baseId)
		{
			var packages = Directory.GetDirectories(_folder)
				.SelectMany(dir => Directory.GetFiles(dir, "*.mspec"))
				.Select(spec => XDocument.Load(spec).Root.Element("metadata"))
				.Where(meta => ((string)meta.Element("id")).StartsWith(baseId + "-"))
				.Select(meta => new
				{
					title = (string)meta.Element("id"),
					version = (string)meta.Element("version"),
					url = "http://" + Host + "/p/" + (string)meta.Element("id") + ".zip"
				})
				.ToList();
			return packages.Count == 0 ? "" : JsonSerializer.Serialize(new { packages });
		}

		static byte[] Zip(string folder)
		{
			using (var memory = new MemoryStream())
			{
				using (var zip = new ZipArchive(memory, ZipArchiveMode.Create))
				{
					foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
						zip.CreateEntryFromFile(file, Path.GetRelativePath(folder, file).Replace('\\', '/'));
				}
				return memory.ToArray();
			}
		}
	}
}
