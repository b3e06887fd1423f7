/*
 * Builds service endpoints and configured clients. Each URL property reads the app config, shell
 * options, locations, device ids and user email at the moment it is read, so results follow
 * whatever state those hold then. The build-server option picks the staging or non-staging admin
 * and services hosts, with empty meaning dev, while dto-root and app-build pick the deal API root.
 * The Create methods wire those URLs into new service instances.
 */
using System;
using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using Cymetra;
using Norralor.Services;
using System.Security.Cryptography.X509Certificates;

namespace Norralor.Services
{
	public static class Factory
	{
		static string DTOAppVersionID { 
			get {
				// A configured version id of "0" is turned into "1"; any other value, including
				// empty, passes through unchanged.
				string id =AppManager.Config.Options.GetAsString ("dto-appverid", "");
				if (id == "0")
					id = "1";
				return id;
			}
		}

		#region URLs

		public static string TLSRootURL {
			get {
				// Stays null when Config or its Options are missing, and TLSDirectLogURL then
				// returns null too.
				string url = null;
				//get from options
				if (AppManager.Config != null) {
					if (AppManager.Config.Options != null) {
						string redirectHTTP = AppManager.Config.Options.GetAsString ("build-server", "");
						// An empty build-server option counts as "dev"; only the exact value "dev"
						// selects the staging host, anything else the other host.
						if (string.IsNullOrEmpty (redirectHTTP)) {
							redirectHTTP = "dev";						
						}
						if (redirectHTTP.Equals ("dev")) {
							url = "http://stagingadmin.rewardhub.example";
						}else {
							url = "http://admin.rewardhub.example";
						}
					}
				}
				return url;
			}
		}
		public static string TLSServicesURL {
			get {
				string url = null;
				//get from options
				if (AppManager.Config != null) {
					if (AppManager.Config.Options != null) {
						string redirectHTTP = AppManager.Config.Options.GetAsString ("build-server", "");
						if (string.IsNullOrEmpty (redirectHTTP)) {
							redirectHTTP = "dev";						
						}
						if (redirectHTTP.Equals ("dev")) {
							url = "http://stagingservices.rewardhub.example";
						}else {
							url = "http://services.rewardhub.example";
						}
					}
				}
				return url;
			}
		}
		public static string TLSLogRootURL {
			get {
				// This embeds the raw dto-appverid rather than DTOAppVersionID, so "0" stays "0".
				// E.g. build-server "prod" and version "7" give the admin host with path
				// vanity/1.0/7/logactivity.
				string env = AppManager.Config.Options.GetAsString ("dto-appverid", "");
				string redirectHTTP = AppManager.Config.Options.GetAsString ("build-server", "");
				if (string.IsNullOrEmpty (redirectHTTP)) {
					redirectHTTP = "dev";						
				}
				return string.Format ("http://{0}.rewardhub.example/vanity/1.0/{1}/logactivity", 
					redirectHTTP.Equals ("dev")? "stagingadmin":"admin", env );
			}
		}
		public static string TLSDirectLogURL {
			get {
				string url = TLSRootURL;
				// A null root yields null. A missing device id, push token or email becomes the
				// literal segment "nil", and the push token is HTML-encoded.
				if (!string.IsNullOrEmpty (url)) {
//							{root}/vanity/1.0/{verid}/dirnot/{gid}/{pmid}/{svid}/{locationid}/{email}/{fromview}
					string env = AppManager.Config.Options.GetAsString ("dto-appverid", "");
					string business = Globals.Shell.Options.GetAsString ("dto-business", "0");

					// fromview is 4, 4=Directory
					if (Globals.Locations.All != null && Globals.Locations.All.Count > 0) {
						url = string.Format ("{0}/vanity/1.0/{1}/dirnot/{2}/{3}/{4}/{5}/{6}/4", url, env, 
							string.IsNullOrEmpty (Globals.DeviceID) ? "nil" : Globals.DeviceID,
							string.IsNullOrEmpty (PushNotifications.CurrentDeviceToken) ? "nil" : System.Web.HttpUtility.HtmlEncode (PushNotifications.CurrentDeviceToken),
							business,
							(Globals.Locations.Current == null ? Globals.Locations.All [0].DTOLocation : Globals.Locations.Current.DTOLocation),
							!AppManager.Users.CurrentUser.HasValue ("email") ? "nil" : AppManager.Users.CurrentUser.GetValue ("email"));
					} else {
						url = string.Format ("{0}/vanity/1.0/{1}/dirnot/{2}/{3}/{4}/0/{5}/4", url, env, 
							string.IsNullOrEmpty (Globals.DeviceID) ? "nil" : Globals.DeviceID,
							string.IsNullOrEmpty (PushNotifications.CurrentDeviceToken) ? "nil" : System.Web.HttpUtility.HtmlEncode (PushNotifications.CurrentDeviceToken),
							business,
							!AppManager.Users.CurrentUser.HasValue ("email") ? "nil" : AppManager.Users.CurrentUser.GetValue ("email"));						
					}
					return url;
				}
				return null;
			}
		}

		public static string TLSScheduleURL {
			get {
				string url = TLSServicesURL;
				if (!string.IsNullOrEmpty (url)) {
					// The schedule id stored in settings defaults to 0 and becomes the last path
					// segment; the other segments use the same "nil" substitutions as the direct
					// log URL.
					int schedID = Settings.GetInt ("SchedID", 0);
					//	{services}/vanity/1.0/sched/{verid}/{gid}/{svid}/{businessid}/{locationid}/{email}/{schedid}
					string env = AppManager.Config.Options.GetAsString ("dto-appverid", "");
					string business = Globals.Shell.Options.GetAsString ("dto-business", "0");
					return string.Format ("{0}/vanity/1.0/sched/{1}/{2}/{3}/{4}/{5}/{6}/{7}", 
						url, 
						env, 
					    string.IsNullOrEmpty (Globals.DeviceID) ? "nil" : Globals.DeviceID,
						string.IsNullOrEmpty (PushNotifications.CurrentDeviceToken) ? "nil" : System.Web.HttpUtility.HtmlEncode (PushNotifications.CurrentDeviceToken),
						business,
						(Globals.Locations.Current == null ? Globals.Locations.All [0].DTOLocation : Globals.Locations.Current.DTOLocation),
						!AppManager.Users.CurrentUser.HasValue ("email") ? "nil" : AppManager.Users.CurrentUser.GetValue ("email"),
						schedID);
				}
				return null;
			}
		}
		public static string NotificationRootURL {
			get {
				//get from options
				string url = null;
				string redirectHTTP = AppManager.Config.Options.GetAsString ("build-server", "");
				if (string.IsNullOrEmpty (redirectHTTP)) {
					redirectHTTP = "dev";						
				}
				if (redirectHTTP.Equals ("dev")) {
					url = "http://stagingadmin.rewardhub.example";
				}else {
					url = "http://admin.rewardhub.example";
				}
				return url;
			}
		}

		public static string DTORootUrl {
			get {
				// A non-empty dto-root shell option overrides the build choice. Otherwise
				// app-build "dev" or empty selects the dev host, and any other value selects the
				// www host.
				string dtoUrl = Globals.Shell.Options.GetAsString("dto-root", "");
				if (string.IsNullOrEmpty (dtoUrl)) {
					string appBuild = AppManager.Config.Options.GetAsString("app-build", "");
					if (!string.IsNullOrEmpty (appBuild)) {
						if (appBuild.Equals ("dev")) {
							dtoUrl = "https://dev.dealsite.example/vanity/1.0/";				
						} else {
							dtoUrl = "https://www.dealsite.example/vanity/1.0";
						}
					}else {
						dtoUrl ="https://dev.dealsite.example/vanity/1.0/";						
					}
				}

				// The dev default ends in a slash and the www one does not, so one trailing slash
				// is trimmed before appending the version; e.g. ".../vanity/1.0/" with version "0"
				// becomes ".../vanity/1.0/1".
				if (dtoUrl.EndsWith ("/")) {
					// remove the trailing /
					dtoUrl = dtoUrl.Substring (0, dtoUrl.Length - 1);
				}
				
				return string.Format ("{0}/{1}", dtoUrl, DTOAppVersionID);
			}
		}
		public static string DataOverrideUrl {
			get {
				// No slash trimming is done here; an empty dataoverride option yields a URL
				// starting with /vanity/1.0/.
				return AppManager.Config.Options.GetAsString ("dataoverride", "")+"/vanity/1.0/"+DTOAppVersionID;
			}
		}
		static string DTONotificationUrl {
			get {
				string url = "";
				// Only the exact app-build value "dev" selects the dev host; unlike DTORootUrl, an
				// empty value picks the www host.
				if (AppManager.Config.Options.GetAsString("app-build", "").Equals ("dev")) {
					url = "https://dev.dealsite.example";				
				} else {
					url = "https://www.dealsite.example";
				}
				return url;
			}
		}

		public static PunchcardService CreatePunchcardService()
		{
			var service = new PunchcardService();

			// A non-empty dataoverride option redirects the punchcard API away from the DTO root.
			if (!string.IsNullOrEmpty (AppManager.Config.Options.GetAsString ("dataoverride", ""))) {
				service.ApiUrl = DataOverrideUrl;
			} else {
				service.ApiUrl = DTORootUrl;
			}
			return service;
		}
		
		#endregion
		
		#region Services

		public static NotificationService CreateNotificationService()
		{
		    // Gets the bare notification host, not the versioned DTO root; the version is passed
		    // separately as AppVersionID.
		    return new NotificationService
		    {
		        ApiUrl = DTONotificationUrl,
		        AppVersionID = DTOAppVersionID
		    };
		}
		
		#endregion

		public static string CreateCouponsUrl()
		{
			// Requires a current location. The email is escaped, while the device id and the token
			// from the "DeviceToken" setting are appended only when non-empty, e.g.
			// .../couponCarousel/42?bgcolor=...&email=a%40b.com&did=xyz.
			string backgroundColorHex = Resources.ColorBackground.ToHex();
			var dtoLocationId = Globals.Locations.Current.DTOLocation;
			var email = UserManager.UserEmail;
			var deviceId = Globals.DeviceID;
			var deviceToken = Settings.GetString("DeviceToken", "");
			
			var url = string.Format("{0}/couponCarousel/{1}?bgcolor={2}&email={3}", DTORootUrl, dtoLocationId, backgroundColorHex, Uri.EscapeDataString(email));
			if (!string.IsNullOrEmpty(deviceId))
			{
				url += "&did=" + deviceId;
			}
			if (!string.IsNullOrEmpty(deviceToken))
			{
				url += "&tok=" + deviceToken;
			}
			return url;
		}

		public static LoggingService CreateLoggingService()
		{
			LoggingService ret = new LoggingService ();
			// The logging client gets the DTO root, though LogActivity builds its own URL from
			// TLSLogRootURL.
			ret.ApiUrl = DTORootUrl;
			return ret;
		}
	}
}
