using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;

namespace Cymetra
{
	/// <summary>
	/// Static helpers for connectivity checks, URL encoding and plain HTTP service calls.
	/// </summary>
	public static class Network
	{
		public static class Availability
		{
			/// <summary>
			/// True when the device has an active, connected network.
			/// </summary>
			public static bool HasInternet
			{
				get
				{
					// Queried on every read, so the result follows the current connection.
					var manager = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
					NetworkInfo info = manager.ActiveNetworkInfo;
					// ActiveNetworkInfo is null when no network is active; that counts as offline.
					return info != null && info.IsConnected;
				}
			}
		}

		public static class Reachability
		{
			public static bool IsHostReachable(string host)
			{
				// Never contacts the host: only checks that a name was given and that a network is
				// up.
				return !string.IsNullOrEmpty(host) && Availability.HasInternet;
			}
		}

		public static class NetworkActivity
		{
			/// <summary>
			/// Whether network work is in progress (an activity indicator on platforms that show one).
			/// </summary>
			public static bool IsActive { get; set; }
		}

		public static class WebUtility
		{
			public static string UrlEncode(string value)
			{
				return System.Net.WebUtility.UrlEncode(value);
			}
		}

		/// <summary>
		/// Where a service client reports its progress and network errors.
		/// </summary>
		public interface IRequestManager
		{
			string StatusText { set; }

			void ShowNetworkError(string message);
		}

		public class RequestContext
		{
			public bool Succeeded { get; set; }

			public string ResponseText { get; set; }
		}

		/// <summary>
		/// Base of the web service clients: plain HTTP requests made on a worker thread.
		/// </summary>
		public abstract class ServiceClient
		{
			private readonly string _username;
			private readonly string _password;

			protected ServiceClient(string username, string password, IRequestManager requestManager)
			{
				_username = username;
				_password = password;
				RequestManager = requestManager;
			}

			public IRequestManager RequestManager { get; private set; }

			public Exception LastError { get; private set; }

			public bool HasLastError
			{
				get { return LastError != null; }
			}

			/// <summary>
			/// Called when a request fails; statusCode is the HTTP status, or 0 when no response came.
			/// </summary>
			protected virtual void OnFailure(int statusCode, string message, RequestContext state, ref bool handled)
			{
			}

			public void AsyncRequest(string url, Action<RequestContext> callback)
			{
				AsyncRequest(url, null, callback);
			}

			/// <summary>
			/// GETs the url, or POSTs the form to it when one is given; the callback runs on the worker thread.
			/// </summary>
			public void AsyncRequest(string url, NameValueCollection form, Action<RequestContext> callback)
			{
				// Cleared on the calling thread before the worker starts; all requests of one
				// client share this value.
				LastError = null;
				Task.Run(() =>
				{
					var state = new RequestContext();
					try
					{
						using (var client = new WebClient())
						{
							if (!string.IsNullOrEmpty(_username))
							{
								client.Credentials = new NetworkCredential(_username, _password);
							}

							// A form turns the request into a POST; the reply bytes are decoded as
							// UTF-8.
							state.ResponseText = form == null ? client.DownloadString(url) : Encoding.UTF8.GetString(client.UploadValues(url, "POST", form));
							state.Succeeded = true;
						}
					}
					catch (Exception ex)
					{
						// Status 0 covers non-web exceptions and WebExceptions that carry no
						// response.
						var response = ex is WebException ? ((WebException)ex).Response as HttpWebResponse : null;
						LastError = ex;
						// An override sets handled to suppress the generic error shown through
						// RequestManager.
						bool handled = false;
						OnFailure(response != null ? (int)response.StatusCode : 0, ex.Message, state, ref handled);
						if (!handled && RequestManager != null)
						{
							RequestManager.ShowNetworkError(ex.Message);
						}
					}

					// The callback also runs after a failure; check Succeeded, since ResponseText
					// stays null then.
					if (callback != null)
					{
						callback(state);
					}
				});
			}
		}
	}
}
