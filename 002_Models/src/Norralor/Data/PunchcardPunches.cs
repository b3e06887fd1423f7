/*
 * Keeps one punch-count cache per module id and fills it from the punchcard service for the
 * signed-in user's email. ForModule creates the dictionary on first use and returns the same
 * PunchcardPunchesCache for repeated ids. FillCache loads the module's punchcards, requests their
 * counts, writes each count and status back onto the card objects, then passes the raw results to
 * the base cache. IsValid records whether the last fetch is trusted: Update clears it on forced
 * reloads, and HandleInternetChange compares it before and after a forced refresh.
 */
using System.Collections.Generic;
using System.Linq;
using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using Cymetra.Caching;
using Norralor.Services;

namespace Norralor.Data
{
	public static class PunchcardPunches
	{
		private static Dictionary<string, PunchcardPunchesCache> _cache;


		public static PunchcardPunchesCache ForModule(string moduleId)
		{
			if(_cache == null)
				_cache = new Dictionary<string, PunchcardPunchesCache> ();

			if(! _cache.ContainsKey (moduleId))
				_cache.Add (moduleId, new PunchcardPunchesCache (moduleId));

			return _cache [moduleId];
		}
	}

	public class PunchcardPunchesCache
		: DataCache<List<PunchCount>>
	{
		private string _moduleId;

		public bool IsValid { get; private set; }
		public bool IgnoreNoEmail { get; set; }

		/// <summary>
		/// Reports true only when the forced refresh succeeded and also changed IsValid, e.g. false
		/// before reconnecting and true after.
		/// </summary>
		public void HandleInternetChange(System.Action<bool> callback)
		{
			var startingIsValid = IsValid;

			if (Cymetra.Network.Availability.HasInternet)
			{
				Cymetra.Threading.Sleep (1000);
			}

			Update (true, (refreshed) =>
			{
				var hasInternet = false;

				if (!(startingIsValid == IsValid) && refreshed)
				{
					hasInternet = true;
				}

				if (callback != null)
					callback (hasInternet);
			});
		}

		public PunchcardPunchesCache(string moduleId) : base(true, 45)
		{
			IgnoreNoEmail = false;
			_moduleId = moduleId; 
		}

		protected override bool IsAuthenticated
		{
			get
			{
				return AppManager.Users.CurrentUser != null
						&& AppManager.Users.CurrentUser.HasValue ("email");
			}
		}

		public override void Update (bool forceReload, System.Action<bool> callback, DataCacheOptions options)
		{
			if (forceReload)
				IsValid = false;

			base.Update (forceReload, callback, options);
		}

		protected override void FillCache (System.Action<List<PunchCount>> callback)
		{
			var mod = AppManager.Content.Shell.GetModule (_moduleId);

			if (mod != null)
			{
				var cards = mod.GetTypedItems2<Models.Punchcard> ().ToArray ();
				
				if(UserManager.HasUserEmail)
				{
					var svc = Factory.CreatePunchcardService ();
					svc.GetPunchCounts(UserManager.UserEmail, cards.Select (c => c.Id).ToArray (), (results) =>
					{
						// With IgnoreNoEmail set, the missing-email error from the service still
						// counts as valid, so callers can suppress that one case.
						IsValid = ! svc.HasLastError;
						if(IgnoreNoEmail && svc.HasLastError && svc.LastError.Message.Equals("Email address is not present or not valid")){
							IsValid = true;
						}

						foreach (var card in cards)
						{
							// Reset first so a card missing from the results shows 0; ids match
							// case-insensitively, and PunchStatus keeps its old value when no
							// reading matches.
							card.LastPunchCount = 0;

							var reading = results
								.Where (r => r.PunchId.ToLower () == card.Id.ToLower ())
								.FirstOrDefault ();

							if (reading != null)
							{
								card.LastPunchCount = reading.NumPunches;
								card.PunchStatus = reading.PunchableStatus;
							}
						}

						callback (results);
					});
				}
				else
				{
					IsValid = true;

					callback (null);
				}
			}
			else
			{
				callback (null);
			}
		}
	}

}
