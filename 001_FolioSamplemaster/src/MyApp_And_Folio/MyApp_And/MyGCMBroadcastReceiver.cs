using Android.Content;
using Android.Util;
using Android.OS;


namespace folio_android {
	[BroadcastReceiver()]
	public class MyGCMBroadcastReceiver : BroadcastReceiver {
		private const string TAG = "PushHandlerBroadcastReceiver";

		public override void OnReceive(Context context, Intent intent) {
            MyIntentService.RunIntentInService(context, intent);
        }

	}

}
