/*
 * Handles device registration. RegisterDevice builds a query URL from ApiUrl and AppVersionID and
 * passes the request's success flag to the callback, while OnFailure decides which error status
 * codes reach the user.
 */
using System;
using System.Linq;
using static Cymetra.Network;
using Newtonsoft.Json;
using Norralor.Models;
using Cyvetix.Folio;

namespace Norralor.Services
{
	public class NotificationService : ServiceClient
	{
		public NotificationService() : base("", "", null)
		{
		}
		
		public NotificationService(string username, string password) : base(username, password, null)
		{
		}

		public string ApiUrl { get; set; }
		public string AppVersionID { get; set; }
		
		protected override void OnFailure(int statusCode, string message, RequestContext state, ref bool handled)
		{
			// Status codes 1 and 404 are marked handled silently, and 401 leaves handled
			// unchanged. Any other code shows a network error when a RequestManager is attached
			// and is marked handled.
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

		public void RegisterDevice(string deviceID, Action<bool> callback)
		{
			string svm = "4";
		    // E.g. AppVersionID "3" and device id "abc" give ApiUrl?svm=4&verID=3&appMsgID=abc.
		    var url = string.Format("{0}?svm={1}&verID={2}&appMsgID={3}", ApiUrl, svm, AppVersionID, deviceID);	    
			if (RequestManager != null)
			{
				RequestManager.StatusText = "Registering device id...";
			}
			AsyncRequest(url, (state) => callback(state.Succeeded));
		}
	}
}
