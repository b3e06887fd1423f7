/*
 * Talks to the punch-card endpoints under ApiUrl. GetPunchCounts returns counts for a list of
 * punch ids, while SetPunch, ResetPunch and InvalidatePunch post a punch action with a PIN and
 * report a result. They share a JSON cache file in the documents folder: GetPunchCounts serves
 * from it when present, and each mutating call deletes it first so the next count read goes to the
 * server. Failures are mostly mapped to fallback values, either empty lists or 99.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using static Cymetra.Network;
using Newtonsoft.Json;
using Norralor.Models;
using System.IO;
using Android.Runtime;
using Cyvetix.Folio;

namespace Norralor.Services
{
	/// <summary>
	/// Preserve keeps these properties from being linked away, since they are only set through JSON
	/// deserialization of the count response.
	/// </summary>
	[Preserve(AllMembers = true)]
	public class PunchCount
	{
		[JsonConstructor]
		public PunchCount()
		{
		}
	
		public string PunchId { get; set; }
		public int NumPunches { get; set; }
		public int PunchableStatus { get; set; }
	}

	public class PunchcardService : ServiceClient
	{
		public PunchcardService() : base("", "", null)
		{
		}
		
		public PunchcardService(string username, string password) : base(username, password, null)
		{
		}

		public string ApiUrl { get; set; }
		
		protected override void OnFailure(int statusCode, string message, RequestContext state, ref bool handled)
		{
			// Status codes 1 and 404 are swallowed as handled, and 401 is left unhandled. Other
			// codes show a network error when a RequestManager is attached and are marked handled.
			if (statusCode == 1)
			{
				handled = true;
				return;
			}
			
			if (statusCode == 404)
			{
				handled = true;
				return;
			}
			
			if (statusCode == 401)
			{
				// Not authorized, do nothing
			}
			else
			{
				if (RequestManager != null)
				{
					RequestManager.ShowNetworkError("Error reading data from server, please try your action again.");
				}
				handled = true;
			}
		}

		public string GetCacheFilename()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "pccache.json");
		}

		private string ToQueryString(NameValueCollection nvc)
		{
		  // Null values are replaced with empty strings first so the query below can enumerate
		  // every key. Repeated keys emit one pair each, e.g. email "x" plus punchId "1" and "2"
		  // gives email=x&punchId=1&punchId=2.
		  for (int i = 0; i < nvc.Keys.Count; i++)
		    if (nvc.GetValues(i) == null) nvc.Set(nvc.Keys[i], "");

		  var array = (from key in nvc.AllKeys
		              from value in nvc.GetValues(key)
		              select string.Format("{0}={1}", Cymetra.Network.WebUtility.UrlEncode(key ?? ""), Cymetra.Network.WebUtility.UrlEncode(value ?? "")))
		    .ToArray();

		  return string.Join("&", array);	
		}
		
		public void GetPunchCounts(string emailAddress, string[] punchIds, Action<List<PunchCount>> callback)
		{
			// An empty id array short-circuits with an empty list, with no request and no cache
			// read.
			if (punchIds.Length == 0) {
				callback(new List<PunchCount>());
				return;
			}
			try {
				string punchCacheFilename = GetCacheFilename();
				// A cached file wins over the network whichever email or punch ids are asked for.
				if (File.Exists (punchCacheFilename)) {
					var existingPunches = JsonConvert.DeserializeObject (File.ReadAllText (punchCacheFilename), typeof(List<PunchCount>)) as List<PunchCount>;					
					callback (existingPunches);	
					return;
				}

				var gid = Globals.DeviceID;
				var url = string.Format ("{0}/punch/getpunchcount", ApiUrl);
				if (RequestManager != null) {
					RequestManager.StatusText = "Getting punch count...";
				}
				var nvc = new NameValueCollection ();

				nvc.Add ("email", emailAddress);
				nvc.Add ("gid", gid);
				// Each punch id is added under the same key, so the form body repeats punchId once
				// per id.
				foreach (var i in punchIds) {
					nvc.Add ("punchId", i);
				}

				WebClient client = new WebClient ();
				client.Headers.Add ("Content-Type", "application/x-www-form-urlencoded");
			
				byte[] responseBytes = client.UploadValues (url, "POST", nvc);
				var punchList = JsonConvert.DeserializeObject (Encoding.UTF8.GetString (responseBytes), typeof(List<PunchCount>)) as List<PunchCount>;
				callback (punchList);
			} catch (Exception ex) {
				callback (new List<PunchCount>());
			}
		}

		public void ClearCache()
		{
			var punchCacheFilename = GetCacheFilename ();
			if (File.Exists (punchCacheFilename)) {
				File.Delete (punchCacheFilename);
			}
		}
		public void SetPunch(string emailAddress, string businessId, string locationId, string punchId, string title,
			         int total, string pin,
			         Action<SetPunchResponse> callback)
		{
			//Clear the punch cache
			var punchCacheFilename = GetCacheFilename ();
			// Deleting the cache before sending keeps the next GetPunchCounts from returning
			// counts that predate this punch.
			if (File.Exists (punchCacheFilename)) {
				File.Delete (punchCacheFilename);
			}

			var gid = Globals.DeviceID;
			var url = string.Format ("{0}/punch/setpunchwpin", ApiUrl);
			if (RequestManager != null)
			{
				RequestManager.StatusText = "Sending punch...";
			}
			var nvc= new NameValueCollection();
			nvc.Add("email", emailAddress);
			// Without a business id, the location id is sent as businessLocationId instead;
			// exactly one of the two keys is posted.
			if (string.IsNullOrEmpty (businessId)) {
				nvc.Add ("businessLocationId", locationId);
			} else {
				nvc.Add ("businessId", businessId);
			}
			nvc.Add("punchId", punchId);
			nvc.Add("pin", pin);
			nvc.Add("title", title);
			nvc.Add("maxPunches", total+"");
			nvc.Add("gid", gid);
			AsyncRequest (url, nvc, (state) => {
				if (state.Succeeded) {
					var response = JsonConvert.DeserializeObject(state.ResponseText, typeof(SetPunchResponse)) as SetPunchResponse;				
					callback(response);
				} else {
					// A failed request is reported as a response with SetPunchResponseId 99 rather
					// than as null.
					callback(new SetPunchResponse { SetPunchResponseId = 99 });
				}
			});
		}

		public void ResetPunch(string emailAddress, string punchId, string pin, Action<int> callback)
		{
			var punchCacheFilename = GetCacheFilename ();
			if (File.Exists (punchCacheFilename)) {
				File.Delete (punchCacheFilename);
			}

			var gid = Globals.DeviceID;
			var url = string.Format ("{0}/punch/resetpunchwpin", ApiUrl);
			if (RequestManager != null)
			{
				RequestManager.StatusText = "Sending punch...";
			}
			var nvc= new NameValueCollection();
			nvc.Add("email", emailAddress);
			nvc.Add("punchId", punchId);
			nvc.Add("pin", pin);
			nvc.Add("gid", gid);

			AsyncRequest (url, nvc, (state) => {
				if (state.Succeeded) {
					// The result stays 99 when the request fails or when the response text does
					// not deserialize to an int.
					int result = 99;
					try {
						result = (int)JsonConvert.DeserializeObject(state.ResponseText, typeof(int));	
					}catch(Exception ex) {
						//we throw exceptions when default is passed...
					}
					callback(result);
				} else {
					callback(99);
				}
			});
		}
		public void InvalidatePunch(string emailAddress, string punchId, string pin, Action<int> callback)
		{
			var punchCacheFilename = GetCacheFilename ();
			if (File.Exists (punchCacheFilename)) {
				File.Delete (punchCacheFilename);
			}
			
			var gid = Globals.DeviceID;
			var url = string.Format ("{0}/punch/invalidatepunch", ApiUrl);
			if (RequestManager != null)
			{
				RequestManager.StatusText = "Sending punch...";
			}
			var nvc= new NameValueCollection();
			nvc.Add("email", emailAddress);
			nvc.Add("punchId", punchId);
			nvc.Add("pin", pin);
			nvc.Add("gid", gid);
			
			AsyncRequest (url, nvc, (state) => {
				if (state.Succeeded) {
					// Same fallback as ResetPunch: 99 unless a successful response parses as an
					// int.
					int result = 99;
					try {
						result = (int)JsonConvert.DeserializeObject(state.ResponseText, typeof(int));	
					}catch(Exception ex) {
						//we throw exceptions when default is passed...
					}
					callback(result);
				} else {
					callback(99);
				}
			});
		}
	}
}
