// Stand-in for the reward services' scheduled alerts: keeps the scheduled items (seeded from the store's schedule.json,
// more added by POST) and answers a device with those after the last id it saw.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Servers
{
	public class ScheduleServer
	{
		public const string Host = "services.rewardhub.example";
		const string Root = "/vanity/1.0/sched";

		public class Item
		{
			public int ID { get; set; }
			public string Title { get; set; }
			public string Message { get; set; }
			public DateTime ScheduledDate { get; set; }
		}

		readonly List<Item> _items;

		public ScheduleServer(string seedFile)
		{
			_items = File.Exists(seedFile) ? JsonSerializer.Deserialize<List<Item>>(File.ReadAllText(seedFile)) : new List<Item>();
		}

		public static bool Serves(HttpRequest request)
		{
			return request.Host.Host == Host && request.Path.Value.StartsWith(Root);
		}

		/// <summary>GET /vanity/1.0/sched/{verid}/{gid}/{svid}/{business}/{location}/{email}/{schedid} answers {"items": [...]}, the
		/// items with an ID above schedid; POST /vanity/1.0/sched with an item's JSON (Title, Message, ScheduledDate) schedules
		/// it and answers it with its new ID.</summary>
		public async Task Handle(HttpContext context)
		{
			string[] parts = context.Request.Path.Value.Substring(Root.Length).Trim('/').Split('/');
			if (HttpMethods.IsPost(context.Request.Method))
			{
				Item item = await JsonSerializer.DeserializeAsync<Item>(context.Request.Body);
				if (item == null || string.IsNullOrEmpty(item.Title))
				{
					context.Response.StatusCode = 400;
					await context.Response.WriteAsync("a scheduled item needs a Title");
					return;
				}
				lock (_items)
				{
					item.ID = _items.Count == 0 ? 1 : _items.Max(i => i.ID) + 1;
					_items.Add(item);
				}
				await Answer(context, item);
				return;
			}
			if (parts.Length != 7 || !int.TryParse(parts[6], out int seen))
			{
				context.Response.StatusCode = 404;
				return;
			}
			List<Item> after;
			lock (_items)
				after = _items.Where(i => i.ID > seen).OrderBy(i => i.ID).ToList();
			await Answer(context, new { items = after });
		}

		static Task Answer(HttpContext context, object answer)
		{
			context.Response.ContentType = "application/json";
			return context.Response.WriteAsync(JsonSerializer.Serialize(answer));
		}
	}
}
