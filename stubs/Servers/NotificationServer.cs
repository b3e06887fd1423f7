// Stand-in for the reward host's notification service: keeps the notifications sent to each device in memory
// (sent, acknowledged and dismissed dates); a device seen for the first time gets the samples of the seed file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Servers
{
	public class NotificationServer
	{
		public const string Host = "admin.rewardhub.example";
		const string Root = "/vanity/1.0/notifications/";

		public class Notification
		{
			public long DeviceSendLogId { get; set; }
			public int BusinessLocationID { get; set; }
			public DateTime DateSent { get; set; }
			public DateTime? DateAcknowledged { get; set; }
			public DateTime? DateDismissed { get; set; }
			public string MessageURL { get; set; }
			public string MessageText { get; set; }
			public string MessageData { get; set; }
		}

		readonly List<Notification> _samples;
		readonly Dictionary<string, List<Notification>> _devices = new Dictionary<string, List<Notification>>();
		long _lastId;

		public NotificationServer(string seedFile)
		{
			_samples = File.Exists(seedFile) ? JsonSerializer.Deserialize<List<Notification>>(File.ReadAllText(seedFile)) : new List<Notification>();
		}

		public static bool Serves(HttpRequest request)
		{
			return request.Host.Host == Host && request.Path.Value.StartsWith(Root);
		}

		/// <summary>Under /vanity/1.0/notifications/{device}: GET lists the device's notifications not dismissed (newest
		/// first); POST .../ack/{id}, .../dismiss/{id}, .../dismissall change them and answer the same list.</summary>
		public async Task Handle(HttpContext context)
		{
			string[] parts = context.Request.Path.Value.Substring(Root.Length).Split('/');
			string action = parts.Length > 1 ? parts[1] : "";
			long id = parts.Length > 2 && long.TryParse(parts[2], out long number) ? number : 0;
			bool post = HttpMethods.IsPost(context.Request.Method);
			List<Notification> answer;
			lock (_devices)
			{
				List<Notification> notes = Device(parts[0]);
				Notification note = notes.FirstOrDefault(n => n.DeviceSendLogId == id && n.DateDismissed == null);
				DateTime now = DateTime.UtcNow;
				if (!post && action == "")
				{
					// the list only
				}
				else if (post && action == "ack" && note != null)
					note.DateAcknowledged = note.DateAcknowledged ?? now;
				else if (post && action == "dismiss" && note != null)
					note.DateDismissed = now;
				else if (post && action == "dismissall")
					notes.ForEach(n => n.DateDismissed = n.DateDismissed ?? now);
				else
				{
					context.Response.StatusCode = 404;
					return;
				}
				answer = notes.Where(n => n.DateDismissed == null).OrderByDescending(n => n.DateSent).ThenByDescending(n => n.DeviceSendLogId).ToList();
			}
			context.Response.ContentType = "application/json";
			await context.Response.WriteAsync(JsonSerializer.Serialize(answer));
		}

		/// <summary>The device's notifications; a new device starts with copies of the samples, sent now.</summary>
		List<Notification> Device(string device)
		{
			if (!_devices.TryGetValue(device, out List<Notification> notes))
			{
				DateTime now = DateTime.UtcNow;
				notes = _samples.Select(sample => Send(new Notification
				{
					BusinessLocationID = sample.BusinessLocationID,
					MessageURL = sample.MessageURL,
					MessageText = sample.MessageText,
					MessageData = sample.MessageData
				}, now)).ToList();
				_devices[device] = notes;
			}
			return notes;
		}

		Notification Send(Notification note, DateTime now)
		{
			note.DeviceSendLogId = ++_lastId;
			note.DateSent = now;
			note.DateAcknowledged = null;
			note.DateDismissed = null;
			return note;
		}
	}
}
