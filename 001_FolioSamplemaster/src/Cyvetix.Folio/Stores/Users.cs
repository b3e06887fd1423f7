/*
 * The user is read lazily from the settings once and kept in a static field shared by all Users
 * instances; Update writes the given user's values back as JSON.
 */
using System;
using System.Collections.Generic;
using Cymetra;
using Cyvetix.Folio.Models;
using Newtonsoft.Json;

namespace Cyvetix.Folio.Stores
{
	// Keeps the app's single user in the settings (key "user", its values as JSON).
	public class Users : IDisposable
	{
		private const string SettingsKey = "user";

		private static User _currentUser;

		public User CurrentUser
		{
			get
			{
				if (_currentUser == null)
				{
					User user = new User();
					string json = Settings.GetString(SettingsKey, "");
					// A missing or empty setting leaves a new user with no values.
					if (!string.IsNullOrEmpty(json))
					{
						user.Values = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
					}
					_currentUser = user;
				}
				return _currentUser;
			}
		}

		public void Update(User user)
		{
			Settings.SetString(SettingsKey, JsonConvert.SerializeObject(user.Values));
		}

		public void Dispose()
		{
		}
	}
}
