/*
 * Keeps the Firebase messaging token current. When the platform signals a refreshed instance ID,
 * the service reads the new token, saves it under two setting keys and makes sure a device ID
 * exists. If a direct-log URL is configured, it then fires an upload with an empty body to that
 * URL. NotificationData is a plain property bag for a push message's text, alert, target module,
 * ID and web intent.
 */
using System;
using System.Net;

using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;

using Firebase.Iid;

using Cyvetix.Folio.Api;

using Norralor.Models;

using Cymetra;
using Cymetra.UI;


// Firebase Cloud Messaging

namespace folio_android.GCM
{
    /// <summary>
    /// The intent filter binds this service to the instance-ID refresh broadcast, and that
    /// broadcast is what invokes OnTokenRefresh.
    /// </summary>
    [Service, IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FCMHandler : FirebaseInstanceIdService
    {
        public override void OnTokenRefresh()
        {
            string refreshedToken = FirebaseInstanceId.Instance.Token;
            Android.Util.Log.Debug("Vanity", "Refreshed token received");
            SendRegistrationToServer(refreshedToken);
        }

        private void SendRegistrationToServer(string token)
        {
            // The token is stored before any network work, so it is kept even when no URL is set
            // or the upload fails.
            Settings.SetString("gcmtoken", token);
            Settings.SetString("DeviceToken", token);
            Norralor.Logging.EnsureDeviceId();

            string sUrl = Norralor.Services.Factory.TLSDirectLogURL;
            if (!String.IsNullOrEmpty(sUrl))
            {
                Android.Util.Log.Debug("Vanity", "FCMHandler:SendRegistrationToServer: Sending " + sUrl);

                try
                {
                    WebClient client = new WebClient();
                    client.UploadStringAsync(new System.Uri(sUrl), "");
                }
                catch (Exception e)
                {
                }
            }
            else
            {
                Android.Util.Log.Debug("Vanity", "HandleGCMRegistered: No TLSDirectLogURL available");
            }
        }
    }

    public class NotificationData
    {
        public string Message { get; set; }
        public string Alert { get; set; }
        public Module Module { get; set; }
        public string MessageID { get; set; }
        public Intent WebIntent { get; set; }
    }
}
