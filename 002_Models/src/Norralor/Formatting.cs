using System;
using System.Globalization;
using System.Linq;
using Norralor.Models;

namespace Norralor
{
	public static class Formatting
	{
		// "12.5" or "$12.50" gives "$12.50"; a text such as "Market price" stays as it is
		public static string FormatPriceForDisplay(string price)
		{
			if (string.IsNullOrWhiteSpace(price))
				return "";

			decimal value;
			if (decimal.TryParse(price.Trim().TrimStart('$'), NumberStyles.Number, CultureInfo.InvariantCulture, out value))
				return "$" + value.ToString("0.00", CultureInfo.InvariantCulture);

			return price.Trim();
		}

		// "17:30" gives "5:30 PM"; a text such as "Noon" stays as it is
		public static string FormatTimeForDisplay(string time)
		{
			if (string.IsNullOrWhiteSpace(time))
				return "";

			DateTime value;
			if (DateTime.TryParseExact(time.Trim(), new[] { "H:mm", "H:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
				return value.ToString("h:mm tt", CultureInfo.InvariantCulture);

			return time.Trim();
		}

		// The punch card widget: its title and one line per card with its punches
		public static void FormatPunchcardWidgetForDisplay(Punchcard[] cards, out string title, out string description)
		{
			title = "Punch Cards";

			if (cards == null || cards.Length == 0)
			{
				description = "No punch cards";
				return;
			}

			description = string.Join("\n", cards.Select(c => c.Options.GetAsString("title", "Untitled") + ": " +
				(c.IsRedeemable ? "ready to redeem" : c.LastPunchCount + " of " + c.HoleCount + " punches")));
		}
	}
}
