/*
 * Receives GCM registration and message broadcasts, and only from senders holding the SEND
 * permission. Each intent is passed unchanged to MyIntentService, which holds a wake lock while it
 * handles the intent on its worker thread.
 */
using Android.Content;
using Android.Util;
using Android.OS;


namespace folio_android {
	[BroadcastReceiver(Permission = "com.google.android.c2dm.permission.SEND")]
	[IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" }, Categories = new[] { "@PACKAGE_NAME@" })]
	[IntentFilter(new[] { "com.google.android.c2dm.intent.REGISTRATION" }, Categories = new[] { "@PACKAGE_NAME@" })]
	public class MyGCMBroadcastReceiver : BroadcastReceiver {
		private const string TAG = "PushHandlerBroadcastReceiver";

		public override void OnReceive(Context context, Intent intent) {
            MyIntentService.RunIntentInService(context, intent);
        }

	}

}
