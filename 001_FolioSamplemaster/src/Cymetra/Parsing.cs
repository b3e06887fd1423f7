using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Cymetra.UI;

namespace Cymetra
{
	public static class Parsing
	{
		/// <summary>
		/// Reads "#RRGGBB" or "#AARRGGBB" (the '#' may be left out); anything else gives def.
		/// </summary>
		public static Color TryParseColor(string text, Color def)
		{
			uint value;
			string hex = (text ?? "").Trim().TrimStart('#');
			if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
			{
				return def;
			}

			int alpha = hex.Length == 8 ? (int)(value >> 24) : 255;
			return Color.FromRGBA((int)(value >> 16) & 0xFF, (int)(value >> 8) & 0xFF, (int)value & 0xFF, alpha);
		}

		/// <summary>
		/// Reads the four numbers x, y, width, height of a frame ("0,0,320,480" or "{{0, 0}, {320, 480}}"); anything else gives def.
		/// </summary>
		public static Rectangle TryParseFrame(string text, Rectangle def = null)
		{
			float[] numbers = Regex.Matches(text ?? "", @"-?\d+(\.\d+)?")
				.Cast<Match>()
				.Select(m => float.Parse(m.Value, CultureInfo.InvariantCulture))
				.ToArray();

			return numbers.Length == 4 ? new Rectangle(numbers[0], numbers[1], numbers[2], numbers[3]) : def;
		}
	}
}
