/*
 * Holds the list of locations and tracks which one is current, saving the chosen index under the
 * SavedLocation setting. The silent setter only records the choice. SetCurrentLocation also sends
 * a log request, clears the punchcard service cache and reloads module items, and the prompt
 * variant asks the user before calling it. An index that is out of range or already current
 * returns false and changes nothing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using Android.Util;
using Cyvetix.Folio;
using Cymetra;
using Cymetra.And;
using Norralor.Services;

namespace Norralor.Models
{
	public class Locations
	{
		public List<Location> All { get; set; }

		int _currentIndex = 0;

		public Locations()
		{
			// Holds -1 when nothing was saved, so Current stays null until a choice is made,
			// unless exactly one location exists.
			_currentIndex = Settings.GetInt ("SavedLocation", -1);

			All = new List<Location> ();
		}

		public void Clear()
		{
			All.Clear ();
		}

		public Location Current 
		{
			get
			{
				// With a single location, always use it
				if(All.Count == 1){
					_currentIndex = 0;
				}
				
				// A saved index outside the current list yields null rather than an exception.
				if(_currentIndex < 0 || _currentIndex >= All.Count)
					return null;
				else
					return All[_currentIndex];
			}
		}


		public bool SilentSetCurrentLocation(int index)
		{
			if(index < 0 || index >= All.Count)
				return false;

			// Keep from recreating the service module via setting 
			// the current location when we dont need to. 
			if (index == _currentIndex) 
				return false;
			Log.Debug ("Vanity", "SilentSetCurrentLocation setting location to " + index);
			_currentIndex = index;
			Settings.SetInt ("SavedLocation", index);

			return true;
		}
		public bool SetCurrentLocation(int index)
		{
			if(index < 0 || index >= All.Count)
				return false;

			if(index == _currentIndex)
				return false;

			Log.Debug ("Vanity", "Setting location to index " + index);
			_currentIndex = index;
			Settings.SetInt ("SavedLocation", index);

			// Send a silent TLS direct log
			try{
				string fulllog = Norralor.Services.Factory.TLSDirectLogURL;
				if(!string.IsNullOrEmpty(fulllog)) {
					WebClient client = new WebClient ();
					client.UploadStringAsync (new Uri (fulllog), "");

				}
			}catch(Exception){
				//Could not make the TLS Request

			}

			Factory.CreatePunchcardService ().ClearCache ();

			AppManager.Content.ReloadModuleItems ();

			return true;
		}

		public void SetCurrentLocationWithPrompt(int index, Action<bool> callback)
		{
			if(index < 0 || index >= All.Count)
			{
				if(callback != null)
					callback (false);

				return;
			}

			if(index == _currentIndex)
			{
				if(callback != null)
					callback (false);

				return;
			}

			var loc = All [index];

			MessageBox.Confirm ("Change Location",
				"Setting '" + loc.Title + "' as the current location for the app?",
				(ok) =>
				{
					bool result = false;

					if(ok)
					{
						result = SetCurrentLocation (index);
					}

					if(callback != null)
						callback (result);
				});
		}

		public Location GetById(string id)
		{
			return All.Where (l => l.Id == id)
				.FirstOrDefault ();
		}

		public Location GetByBusinessID(string id)
		{
			// Calls ordinal string Equals on each DTOLocation, so every location reached before a
			// match needs a non-null value.
			return All.Where (l => l.DTOLocation.Equals(id))
				.FirstOrDefault ();
		}
	}
}
