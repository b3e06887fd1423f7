// Stand-in for the deal site's reward services (punch cards, the coupon carousel page): the cards and coupons come from the
// store's rewards.json; punches, the day's punches and redemptions are kept in memory per e-mail and card.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Servers
{
	public class RewardServer
	{
		public const string Host = "www.dealsite.example";
		const string Root = "/vanity/1.0/";

		public class Card
		{
			public string PunchId { get; set; }
			public string Pin { get; set; }
			// punches one e-mail may get on the card in a day; 0 for no limit
			public int DailyLimit { get; set; }
			// whether a redeemed card starts over (else it is complete)
			public bool Reusable { get; set; }
		}

		public class Coupon
		{
			// the location's DTO id, or "" for every location
			public string Location { get; set; }
			public string Title { get; set; }
			public string Text { get; set; }
		}

		public class Rewards
		{
			public List<Card> Cards { get; set; }
			public List<Coupon> Coupons { get; set; }
		}

		class Punches
		{
			public int Count;
			public int MaxPunches;
			public DateTime Day;
			public int Today;
			public bool Complete;
		}

		readonly Rewards _rewards;
		readonly Dictionary<string, Punches> _punches = new Dictionary<string, Punches>();

		public RewardServer(string storeFile)
		{
			_rewards = File.Exists(storeFile) ? JsonSerializer.Deserialize<Rewards>(File.ReadAllText(storeFile)) : new Rewards { Cards = new List<Card>(), Coupons = new List<Coupon>() };
		}

		public static bool Serves(HttpRequest request)
		{
			return request.Host.Host == Host && request.Path.Value.StartsWith(Root);
		}

		/// <summary>Under /vanity/1.0/{appverid}: GET couponCarousel/{location} (query bgcolor, email) is the page of the location's
		/// coupons; POST punch/getpunchcount (email, punchId...) answers [{PunchId, NumPunches, PunchableStatus}] for the cards
		/// it knows (status 1 open, 2 full, 3 complete, 4 the day's punches reached); POST punch/setpunchwpin (email, punchId,
		/// pin, maxPunches) answers {SetPunchResponseId, PunchId, NumPunches} (1 punched, 2 card full, 3 day's limit, 4 unknown
		/// card, 5 wrong PIN); POST punch/resetpunchwpin (redeems a full card) and punch/invalidatepunch (clears the card) answer
		/// the code alone (1 done, 4 unknown card, 5 wrong PIN, 99 nothing to redeem).</summary>
		public async Task Handle(HttpContext context)
		{
			string[] parts = context.Request.Path.Value.Substring(Root.Length).Split('/');
			string service = parts.Length == 3 ? parts[1] : "";
			if (service == "couponCarousel" && HttpMethods.IsGet(context.Request.Method))
			{
				context.Response.ContentType = "text/html";
				await context.Response.WriteAsync(CouponPage(parts[2], context.Request.Query["bgcolor"], context.Request.Query["email"]));
				return;
			}
			if (service != "punch" || !context.Request.HasFormContentType)
			{
				context.Response.StatusCode = 404;
				return;
			}
			IFormCollection form = await context.Request.ReadFormAsync();
			object answer;
			lock (_punches)
			{
				switch (parts[2])
				{
				// the app's form gives the repeated punchId as one comma-separated value
				case "getpunchcount": answer = Counts(form["email"], form["punchId"].SelectMany(ids => ids.Split(','))); break;
				case "setpunchwpin": answer = Punch(form["email"], form["punchId"], form["pin"], int.TryParse(form["maxPunches"], out int max) ? max : 0); break;
				case "resetpunchwpin": answer = Redeem(form["email"], form["punchId"], form["pin"], false); break;
				case "invalidatepunch": answer = Redeem(form["email"], form["punchId"], form["pin"], true); break;
				default: context.Response.StatusCode = 404; return;
				}
			}
			context.Response.ContentType = "application/json";
			await context.Response.WriteAsync(JsonSerializer.Serialize(answer));
		}

		string CouponPage(string location, string color, string email)
		{
			StringBuilder page = new StringBuilder("<html><head><title>Coupons</title></head><body style=\"background:#" + WebUtility.HtmlEncode(color) + "\">");
			page.Append("<p>Coupons for " + WebUtility.HtmlEncode(email) + "</p>");
			foreach (Coupon coupon in _rewards.Coupons.Where(c => c.Location == "" || c.Location == location))
				page.Append("<div><h3>" + WebUtility.HtmlEncode(coupon.Title) + "</h3><p>" + WebUtility.HtmlEncode(coupon.Text) + "</p></div>");
			return page.Append("</body></html>").ToString();
		}

		List<object> Counts(string email, IEnumerable<string> punchIds)
		{
			return punchIds.Where(id => FindCard(id) != null).Select(id =>
			{
				Punches punches = PunchesOf(email, id);
				return (object)new { PunchId = id, NumPunches = punches.Count, PunchableStatus = Status(FindCard(id), punches) };
			}).ToList();
		}

		object Punch(string email, string punchId, string pin, int maxPunches)
		{
			Card card = FindCard(punchId);
			if (card == null || card.Pin != pin)
				return new { SetPunchResponseId = card == null ? 4 : 5, PunchId = punchId, NumPunches = 0 };
			Punches punches = PunchesOf(email, punchId);
			// a full or complete card takes no punch (2), nor one whose day's punches are reached (3)
			int status = Status(card, punches);
			if (status == 1)
			{
				punches.MaxPunches = maxPunches;
				punches.Count++;
				punches.Today++;
			}
			return new { SetPunchResponseId = status == 1 ? 1 : status == 4 ? 3 : 2, PunchId = punchId, NumPunches = punches.Count };
		}

		int Redeem(string email, string punchId, string pin, bool clear)
		{
			Card card = FindCard(punchId);
			if (card == null)
				return 4;
			if (card.Pin != pin)
				return 5;
			Punches punches = PunchesOf(email, punchId);
			if (clear)
				_punches.Remove(email + "\n" + punchId);
			else if (Status(card, punches) != 2)
				return 99;
			else if (card.Reusable)
				punches.Count = 0;
			else
				punches.Complete = true;
			return 1;
		}

		Card FindCard(string punchId)
		{
			return _rewards.Cards.FirstOrDefault(c => c.PunchId == punchId);
		}

		/// <summary>The e-mail's punches on the card, the day's count starting over each day.</summary>
		Punches PunchesOf(string email, string punchId)
		{
			string key = email + "\n" + punchId;
			if (!_punches.TryGetValue(key, out Punches punches))
				_punches[key] = punches = new Punches();
			if (punches.Day != DateTime.Today)
			{
				punches.Day = DateTime.Today;
				punches.Today = 0;
			}
			return punches;
		}

		static int Status(Card card, Punches punches)
		{
			if (punches.Complete)
				return 3;
			if (punches.MaxPunches > 0 && punches.Count >= punches.MaxPunches)
				return 2;
			return card.DailyLimit > 0 && punches.Today >= card.DailyLimit ? 4 : 1;
		}
	}
}
