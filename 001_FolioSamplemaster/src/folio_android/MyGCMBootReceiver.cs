/*
 * Forwards the boot-completed broadcast to MyIntentService, which takes a wake lock and starts.
 * OnHandleIntent acts only on GCM actions, so the lock is simply acquired and released.
 */
using System;
using Android.Content;
using Android.Util;
using Android.OS;


namespace folio_android {

	[BroadcastReceiver()]
	[IntentFilter(new[] { "android.intent.action.BOOT_COMPLETED" })]
	public class MyGCMBootReceiver : BroadcastReceiver {

		public override void OnReceive(Context context, Intent intent) {
			if (intent.Action != null && intent.Action == "android.intent.action.BOOT_COMPLETED") {
				MyIntentService.RunIntentInService(context, intent);
			}
		}

	}

}
