/*
 * Handles a scheduled alarm broadcast by posting a tray notification that opens the Main activity
 * with the event id when tapped. It then removes that id from the comma-separated "events"
 * setting.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Support.V4.App;
using TaskStackBuilder = Android.Support.V4.App.TaskStackBuilder;

namespace folio_android {

	[BroadcastReceiver()]
	public class AlarmReceiver : BroadcastReceiver {
		public override void OnReceive(Context context, Intent intent) {
			string title = intent.GetStringExtra("title");
			string description = intent.GetStringExtra("description");
			long time = intent.GetLongExtra("time", 0);
			string sID = intent.GetStringExtra("id");
			// A missing or empty "id" extra falls back to "1", so all such alarms share
			// notification id 1 and replace one another.
			if (string.IsNullOrEmpty(sID)) {
				sID = "1";
			}

			uint iID = System.UInt32.Parse(sID);

			// Unless both title and description are present, nothing is shown and the "events"
			// list is left unchanged.
			if (title != null && description != null) {
				Intent notificationIntent = new Intent(context, typeof(folio_android.Activities.Main));
				notificationIntent.PutExtra("eventid", iID);

				TaskStackBuilder tskStackBuilder = TaskStackBuilder.Create(context);
				tskStackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(folio_android.Activities.Main)));
				tskStackBuilder.AddNextIntent(notificationIntent);
				// The event id serves as both the request code and the notification id.
				// UpdateCurrent then refreshes the extras of an existing pending intent for the
				// same id instead of adding a second one.
				PendingIntent pendingIntent = tskStackBuilder.GetPendingIntent((int)iID, (int)PendingIntentFlags.UpdateCurrent);

				NotificationCompat.Builder builder = new NotificationCompat.Builder(context);
				builder.SetAutoCancel(true);
				builder.SetContentIntent(pendingIntent);
				builder.SetContentTitle(title);
				builder.SetSmallIcon(Resource.Drawable.notification_icon);
				builder.SetContentText(description);
				builder.SetWhen(time);

				NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
				notificationManager.Notify((int)iID, builder.Build());

				string sCurrentEventID = Cymetra.Settings.GetString("events", "");
				if (string.IsNullOrEmpty(sCurrentEventID) == false) {
					string[] arrList = sCurrentEventID.Split(',');
					// For example, "3,7,,12" with id 7 becomes "3,12": matching entries are
					// dropped, then empty entries are filtered out before joining.
					arrList = arrList.Where(val => val.Equals(iID.ToString()) == false).ToArray();
					sCurrentEventID = string.Join(",", arrList.Where(val => val.Length > 0).ToArray());

					Cymetra.Settings.SetString("events", sCurrentEventID);
				}
			}
	    }

	}

}
