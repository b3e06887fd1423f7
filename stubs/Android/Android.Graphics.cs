// Stand-in for Android.Graphics (no Android SDK here): colours, bitmaps that know their source and size, and a canvas that draws nothing.
using System;
using System.IO;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int m_argb;

		public Color(int argb)
		{
			m_argb = argb;
		}

		public Color(int r, int g, int b, int a)
		{
			m_argb = ((a & 0xFF) << 24) | ((r & 0xFF) << 16) | ((g & 0xFF) << 8) | (b & 0xFF);
		}

		public static Color Argb(int alpha, int red, int green, int blue)
		{
			return new Color(red, green, blue, alpha);
		}

		public static Color Rgb(int red, int green, int blue)
		{
			return new Color(red, green, blue, 255);
		}

		public static implicit operator int(Color color)
		{
			return color.m_argb;
		}

		public override string ToString()
		{
			return "#" + ((uint)m_argb).ToString("X8");
		}

		public static Color Transparent { get { return new Color(0); } }
		public static Color Black { get { return new Color(unchecked((int)0xFF000000)); } }
		public static Color White { get { return new Color(unchecked((int)0xFFFFFFFF)); } }
		public static Color Gray { get { return new Color(unchecked((int)0xFF808080)); } }
		public static Color DarkGray { get { return new Color(unchecked((int)0xFFA9A9A9)); } }
		public static Color Red { get { return new Color(unchecked((int)0xFFFF0000)); } }
		public static Color Blue { get { return new Color(unchecked((int)0xFF0000FF)); } }
	}

	public class Point : Java.Lang.Object
	{
		public int X;
		public int Y;
	}

	public class Rect : Java.Lang.Object
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		public int Width()
		{
			return Right - Left;
		}

		public int Height()
		{
			return Bottom - Top;
		}
	}

	public class RectF : Java.Lang.Object
	{
		public float Left;
		public float Top;
		public float Right;
		public float Bottom;

		public RectF(float left, float top, float right, float bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}

	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldItalic = 3,
	}

	public class Typeface : Java.Lang.Object
	{
		Typeface(TypefaceStyle style)
		{
			Style = style;
		}

		public TypefaceStyle Style { get; private set; }

		public static readonly Typeface Default = new Typeface(TypefaceStyle.Normal);
		public static readonly Typeface DefaultBold = new Typeface(TypefaceStyle.Bold);

		public static Typeface Create(Typeface family, TypefaceStyle style)
		{
			return new Typeface(style);
		}
	}

	public class Paint : Java.Lang.Object
	{
		// The stand-in has no fonts: text is measured as if every character were 0.6 em wide, with ascent 0.8 em and descent 0.2 em.
		const float Advance = 0.6f, AscentEm = 0.8f, DescentEm = 0.2f;

		public Color Color { get; set; } = Color.Black;
		public bool AntiAlias { get; set; }
		public float TextSize { get; set; } = 12f;
		public float StrokeWidth { get; set; }
		public Style PaintStyle { get; private set; }

		public void SetStyle(Style style)
		{
			PaintStyle = style;
		}

		public float Ascent()
		{
			return -AscentEm * TextSize;
		}

		public float Descent()
		{
			return DescentEm * TextSize;
		}

		public float MeasureText(string text)
		{
			return text.Length * Advance * TextSize;
		}

		public void GetTextBounds(string text, int start, int end, Rect bounds)
		{
			bounds.Left = 0;
			bounds.Top = (int)Ascent();
			// The bounds come from the fixed advance and the full ascent and descent, so trailing
			// spaces widen them, unlike Android, which gives the tight box of the drawn glyphs.
			bounds.Right = (int)MeasureText(text.Substring(start, end - start));
			bounds.Bottom = (int)Descent();
		}

		public enum Style
		{
			Fill = 0,
			Stroke = 1,
			FillAndStroke = 2,
		}
	}

	public class Canvas : Java.Lang.Object
	{
		public Canvas(Bitmap bitmap)
		{
			Width = bitmap.Width;
			Height = bitmap.Height;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }

		// Nothing is drawn: the stand-in has no pixels.
		public void DrawText(string text, float x, float y, Paint paint)
		{
		}

		public void DrawOval(RectF oval, Paint paint)
		{
		}

		public void DrawCircle(float cx, float cy, float radius, Paint paint)
		{
		}
	}

	// A bitmap knows its size and where it came from (a file, or encoded bytes); it holds no pixels.
	public class Bitmap : Java.Lang.Object
	{
		internal Bitmap(int width, int height, byte[] encoded, string sourcePath)
		{
			Width = width;
			Height = height;
			Encoded = encoded;
			SourcePath = sourcePath;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
		public string SourcePath { get; private set; }
		public bool IsRecycled { get; private set; }
		internal byte[] Encoded { get; private set; }

		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			return new Bitmap(width, height, null, null);
		}

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			// The scaled bitmap keeps the source's encoded bytes, so Compress writes the source
			// image at its own size: a 2000x1000 JPEG scaled to 200x100 is written as the
			// 2000x1000 bytes, unlike Android, which encodes the scaled pixels.
			return new Bitmap(dstWidth, dstHeight, src.Encoded, src.SourcePath);
		}

		public void Recycle()
		{
			IsRecycled = true;
		}

		// Writes the image as it was decoded (the stand-in has no encoder, so the format asked for is not applied).
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			// A recycled bitmap is not refused here, unlike Android, which throws
			// IllegalStateException when asked to compress one.
			if (Encoded == null)
			{
				throw new NotImplementedException("The stand-in cannot encode a bitmap that was drawn in code.");
			}
			stream.Write(Encoded, 0, Encoded.Length);
			return true;
		}

		public enum Config
		{
			Argb8888 = 5,
		}

		public enum CompressFormat
		{
			Jpeg = 0,
			Png = 1,
		}
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds;
			public int InSampleSize;
			public int OutWidth;
			public int OutHeight;
		}

		public static Bitmap DecodeFile(string pathName)
		{
			return DecodeFile(pathName, null);
		}

		public static Bitmap DecodeFile(string pathName, Options opts)
		{
			if (!File.Exists(pathName))
			{
				return Decode(null, opts, pathName);
			}
			return Decode(File.ReadAllBytes(pathName), opts, pathName);
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			return DecodeByteArray(data, offset, length, null);
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
		{
			byte[] bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			return Decode(bytes, opts, null);
		}

		public static Bitmap DecodeStream(Stream stream)
		{
			var ms = new MemoryStream();
			stream.CopyTo(ms);
			return Decode(ms.ToArray(), null, null);
		}

		// As Android: null when the data is not an image; with InJustDecodeBounds only the Out sizes are filled.
		static Bitmap Decode(byte[] data, Options opts, string path)
		{
			int width = -1, height = -1;
			if (data != null)
			{
				ReadSize(data, ref width, ref height);
			}
			if (width > 0 && opts != null && opts.InSampleSize > 1)
			{
				int sample = 1;
				while (sample * 2 <= opts.InSampleSize)
				{
					sample *= 2;
				}
				width /= sample;
				height /= sample;
			}
			if (opts != null)
			{
				opts.OutWidth = width;
				opts.OutHeight = height;
			}
			if (width <= 0 || (opts != null && opts.InJustDecodeBounds))
			{
				return null;
			}
			return new Bitmap(width, height, data, path);
		}

		// Reads the size from a PNG, GIF or JPEG header.
		static void ReadSize(byte[] d, ref int width, ref int height)
		{
			// Only PNG, GIF and JPEG headers give a size; other data, including BMP and WebP
			// images that Android decodes, leaves the size at -1, so Decode returns null.
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == (byte)'P' && d[2] == (byte)'N' && d[3] == (byte)'G')
			{
				width = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				height = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
			}
			else if (d.Length >= 10 && d[0] == (byte)'G' && d[1] == (byte)'I' && d[2] == (byte)'F')
			{
				width = d[6] | (d[7] << 8);
				height = d[8] | (d[9] << 8);
			}
			else if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length && d[i] == 0xFF)
				{
					byte marker = d[i + 1];
					int length = (d[i + 2] << 8) | d[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						height = (d[i + 5] << 8) | d[i + 6];
						width = (d[i + 7] << 8) | d[i + 8];
						return;
					}
					i += 2 + length;
				}
			}
		}
	}
}
