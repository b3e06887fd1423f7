/*
 * Holds named string values; a missing key reads as null, and HasValue is false for a missing,
 * null or empty value.
 */
using System.Collections.Generic;

namespace Cyvetix.Folio.Models
{
	// The app user's named values (e.g. "email"); kept by Cyvetix.Folio.Stores.Users.
	public class User
	{
		/// <summary>
		/// Internal so that Users can serialize and replace the whole dictionary.
		/// </summary>
		internal Dictionary<string, string> Values = new Dictionary<string, string>();

		public bool HasValue(string key)
		{
			return !string.IsNullOrEmpty(GetValue(key));
		}

		public string GetValue(string key)
		{
			string value;
			return Values.TryGetValue(key, out value) ? value : null;
		}

		public void SetValue(string key, string value)
		{
			Values[key] = value;
		}
	}
}
