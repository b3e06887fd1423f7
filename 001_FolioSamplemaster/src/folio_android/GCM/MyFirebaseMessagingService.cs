/*
 * Receives Firebase push messages and posts a system notification for each message whose data has
 * a non-empty customData entry that parses as JSON. The title and body come from the message's
 * notification part, with "Message" used when either is empty. When the main activity exists and
 * is flagged active, its DisplayModule also gets the body with no module. Tapping the notification
 * opens the Main activity.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Util;

using Firebase.Messaging;
using Newtonsoft.Json;

using Cyvetix.Folio.Api;
using AppManager = Cyvetix.Folio.AppManager;

using Cymetra;

namespace folio_android.GCM
{
	/// <summary>
	/// The service responsible for receiving messages from Firebase
	/// </summary>
	[Service]
	[IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
	public class MyFirebaseMessagingService : FirebaseMessagingService
	{
		const string TAG = "MyFirebaseMsgService";

		/// <summary>
		/// Called when a message is received.
		/// </summary>
		/// <param name="message">The received message data.</param>
		public override void OnMessageReceived(RemoteMessage message)
		{
			var data = message.Data;

			String customData = null;
			try
			{
				// Indexing the data dictionary throws when the key is absent. The catch leaves
				// customData null, so the message is dropped.
				customData = data["customData"];
			}
			catch (Exception ex)
			{
				// do nothing here
			}

			if (!String.IsNullOrEmpty(customData))
			{

				// Try to parse JSON
				try
				{
					// Parsing acts as a check: invalid JSON throws, which skips both the
					// notification and the display.
					var jsonclass = JsonConvert.DeserializeObject(customData);

					if (((MyApp)Android.App.Application.Context).m_MainActivity != null && ((MyApp)Android.App.Application.Context).m_MainActivity.m_bIsActive)
					{
						// The null-conditional calls cover a message without a notification part,
						// which falls back to "Message" for both the title and the body.
						SendNotification(String.IsNullOrEmpty(message.GetNotification()?.Title)?"Message":message.GetNotification().Title, String.IsNullOrEmpty(message.GetNotification()?.Body)?"Message":message.GetNotification().Body);
						((MyApp)Android.App.Application.Context).m_MainActivity.DisplayModule(message.GetNotification()?.Body, null, "1");
					} else {
						SendNotification(String.IsNullOrEmpty(message.GetNotification()?.Title)?"Message":message.GetNotification().Title, String.IsNullOrEmpty(message.GetNotification()?.Body)?"Message":message.GetNotification().Body);
					}


				}
				catch (Exception ex)
				{
					int i = ex.Message.Length;
				}
			}

			return;
		}

		void SendNotification(string messageTitle,string messageBody)
		{
			// ClearTop brings an existing Main instance forward and closes the activities above
			// it, instead of stacking a new one.
			var intent = new Intent(this, typeof(Activities.Main));
			intent.AddFlags(ActivityFlags.ClearTop);
			var pendingIntent = PendingIntent.GetActivity(this, 0 /* Request code */, intent, PendingIntentFlags.OneShot);

			var notificationBuilder = new Notification.Builder(this).SetSmallIcon(Resource.Drawable.icon).SetContentTitle(messageTitle).SetContentText(messageBody).SetAutoCancel(true).SetContentIntent(pendingIntent);



			var notificationManager = NotificationManager.FromContext(this);

			// The fixed ID 0 makes each new notification replace the previous one rather than add
			// another.
			notificationManager.Notify(0 /* ID of notification */, notificationBuilder.Build());
		}
	}
}
