/*
 * A colour with alpha, stored as four bytes. Every factory goes through the private constructor,
 * which clamps each component to 0-255, and float inputs (0-1) are first scaled to 0-255 by Scale.
 */
using System;
using System.Globalization;

namespace Cymetra.UI
{
	/// <summary>
	/// A colour with alpha; it converts to Android.Graphics.Color wherever a view takes one.
	/// </summary>
	public struct Color
	{
		private readonly byte _a;
		private readonly byte _r;
		private readonly byte _g;
		private readonly byte _b;

		/// <summary>
		/// Clamping makes out-of-range values saturate, e.g. 300 becomes 255 and -5 becomes 0,
		/// instead of wrapping when cast to byte.
		/// </summary>
		private Color(int r, int g, int b, int a)
		{
			_r = Clamp(r);
			_g = Clamp(g);
			_b = Clamp(b);
			_a = Clamp(a);
		}

		public static Color White
		{
			get { return FromRGB(255, 255, 255); }
		}

		public static Color Black
		{
			get { return FromRGB(0, 0, 0); }
		}

		public static Color DarkGray
		{
			get { return FromRGB(0x44, 0x44, 0x44); }
		}

		/// <summary>Components 0-255.</summary>
		public static Color FromRGB(int r, int g, int b)
		{
			return new Color(r, g, b, 255);
		}

		/// <summary>Components 0-1.</summary>
		public static Color FromRGB(float r, float g, float b)
		{
			return FromRGBA(r, g, b, 1f);
		}

		/// <summary>Components and alpha 0-255.</summary>
		public static Color FromRGBA(int r, int g, int b, int a)
		{
			return new Color(r, g, b, a);
		}

		/// <summary>Components 0-255, alpha 0-1.</summary>
		public static Color FromRGBA(int r, int g, int b, float a)
		{
			return new Color(r, g, b, Scale(a));
		}

		/// <summary>Components and alpha 0-1.</summary>
		public static Color FromRGBA(float r, float g, float b, float a)
		{
			return new Color(Scale(r), Scale(g), Scale(b), Scale(a));
		}

		/// <summary>"RRGGBB", without alpha.</summary>
		public string ToHex()
		{
			return string.Format("{0:X2}{1:X2}{2:X2}", _r, _g, _b);
		}

		/// <summary>"rgba(r,g,b,a)" for a web page.</summary>
		public string ToCssString()
		{
			// Alpha becomes a fraction rounded to three places, e.g. byte 128 gives 0.502;
			// invariant culture keeps the decimal point.
			return string.Format(CultureInfo.InvariantCulture, "rgba({0},{1},{2},{3})", _r, _g, _b, Math.Round(_a / 255.0, 3));
		}

		public static implicit operator Android.Graphics.Color(Color color)
		{
			return Android.Graphics.Color.Argb(color._a, color._r, color._g, color._b);
		}

		/// <summary>
		/// Math.Round rounds halves to even: 0.5 times 255 is 127.5, which becomes 128.
		/// </summary>
		private static int Scale(float value)
		{
			return (int)Math.Round(value * 255);
		}

		private static byte Clamp(int value)
		{
			return (byte)Math.Max(0, Math.Min(255, value));
		}
	}
}
