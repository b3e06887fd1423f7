/*
 * Uploads a local database file as a POST with a zip content type to the activity-log URL from
 * Factory.TLSLogRootURL, and reports success as a bool.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using static Cymetra.Network;
using Cyvetix.Folio;

namespace Norralor.Services
{
	public class LoggingService : ServiceClient
	{
		public LoggingService () : base ("", "", null)
		{
		}
		public string ApiUrl { get; set; }

		public bool LogActivity (string databasePath)
		{
			string url = Factory.TLSLogRootURL;
					
			bool succeeded = false;
			try {
				WebClient client = new WebClient();
				client.Headers.Add("Content-Type", "application/zip");

				string response = Encoding.UTF8.GetString(client.UploadFile(url, "POST", databasePath));

				// Success only means the response text contains "200"; any exception is posted as
				// an exception event and yields false.
				succeeded = response.Contains("200");

			}catch(Exception ex) {
				Logging.NewExceptionEvent(ex).Post(false);
			}
			return succeeded;

		}
	}
}
