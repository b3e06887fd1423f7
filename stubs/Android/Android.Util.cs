// Stand-in for Android.Util (no Android device here): the log writes to standard error; display metrics keep what is set.
using System;

namespace Android.Util
{
	public static class Log
	{
		public static void Debug(string tag, string msg)
		{
			Console.Error.WriteLine("D/" + tag + ": " + msg);
		}

		public static void Debug(string tag, string format, params object[] args)
		{
			Debug(tag, string.Format(format, args));
		}
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		public float Density { get; set; }
		public int WidthPixels { get; set; }
		public int HeightPixels { get; set; }

		/// <summary>
		/// Derived from Density in this stub; Android keeps densityDpi as its own field.
		/// </summary>
		public int DensityDpi
		{
			get { return (int)(Density * 160); }
		}
	}

	public interface IAttributeSet
	{
	}

	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1,
		Sp = 2,
	}
}
