/*
 * Typed reads and writes go through GetString and SetString, so bools and ints are stored as text
 * and parsed back; a missing or unparsable value gives the caller's default.
 */
using System.Globalization;
using Android.App;
using Android.Content;

namespace Cymetra
{
	/// <summary>
	/// Application settings kept in the app's SharedPreferences (every value is stored as text).
	/// </summary>
	public static class Settings
	{
		private const string PreferencesName = "Cymetra.Settings";

		private static ISharedPreferences Preferences
		{
			// Looked up again on every access, from App.Current when it is set and otherwise from
			// the application context.
			get { return (App.Current ?? Application.Context).GetSharedPreferences(PreferencesName, FileCreationMode.Private); }
		}

		public static string GetString(string key, string def)
		{
			return Preferences.GetString(key, def);
		}

		public static void SetString(string key, string value)
		{
			ISharedPreferencesEditor editor = Preferences.Edit();
			editor.PutString(key, value);
			editor.Commit();
		}

		public static bool GetBool(string key, bool def)
		{
			bool result;
			return bool.TryParse(GetString(key, null), out result) ? result : def;
		}

		public static void SetBool(string key, bool value)
		{
			SetString(key, value.ToString());
		}

		public static int GetInt(string key, int def)
		{
			int result;
			// Invariant culture matches SetInt, so "-12" is read back the same on any device
			// locale, while text such as "1.5" gives def.
			return int.TryParse(GetString(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : def;
		}

		public static void SetInt(string key, int value)
		{
			SetString(key, value.ToString(CultureInfo.InvariantCulture));
		}
	}
}
