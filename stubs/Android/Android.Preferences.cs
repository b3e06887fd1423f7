// Stand-in for Android.Preferences and Android.Provider (no Android device here): default preferences and the device id.
using System;
using System.IO;
using Android.Content;

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context)
		{
			return context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
		}
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public static class Secure
		{
			public const string AndroidId = "android_id";

			/// <summary>The device id is made once (64 random bits in hex, as Android does) and kept in the device's data folder; other settings are unset.</summary>
			public static string GetString(ContentResolver resolver, string name)
			{
				if (name != AndroidId)
					return null;
				string file = Path.Combine(Context.DeviceDataPath, "android_id");
				lock (typeof(Secure))
				{
					if (!File.Exists(file))
					{
						Directory.CreateDirectory(Context.DeviceDataPath);
						File.WriteAllText(file, ((ulong)Random.Shared.NextInt64()).ToString("x16"));
					}
					return File.ReadAllText(file).Trim();
				}
			}
		}
	}
}
