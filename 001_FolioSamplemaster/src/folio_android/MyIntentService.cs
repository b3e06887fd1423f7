/*
 * Processes GCM intents off the main thread. RunIntentInService acquires a shared partial wake
 * lock and starts this service, and OnHandleIntent dispatches registration and message actions,
 * then releases one acquisition in a finally block. Registration ids are saved to preferences and
 * settings, and are forwarded to the GCM utility when the main activity exists. Messages go to the
 * GCM utility while the app is visible; otherwise a tray notification is built, titled with the
 * app name read from Config.xml. Each start must be paired with one release, which relies on
 * OnHandleIntent running once per started intent.
 */
using System;
using Android.Content;
using Android.Util;
using Android.OS;
using System.Linq;
using Android.App;
using System.IO;
using Android.Preferences;
using folio_android.GCM;



namespace folio_android {
    [Service]
    public class MyIntentService : IntentService {

        /// <summary>
        /// Guards the one-time creation of the static wake lock and its release.
        /// </summary>
        static private Object LOCK = new Object();
		
		private static PowerManager.WakeLock sWakeLock;

        static public void RunIntentInService(Context context, Intent intent) {
            lock (LOCK) {
                if (sWakeLock == null) {
                    // This is called from BroadcastReceiver, there is no init.
                    PowerManager pm = PowerManager.FromContext(context);
                    // The lock is created once and reused. A partial lock keeps the CPU running
                    // while the screen may be off.
                    sWakeLock = pm.NewWakeLock(WakeLockFlags.Partial, "My WakeLock Tag");
                }
            }


            // Acquired before StartService so the device cannot sleep between the broadcast
            // returning and the service running. The lock is reference counted, so each
            // acquisition here needs the matching release in OnHandleIntent.
            sWakeLock.Acquire();


            // Retargeting the received intent keeps its action and extras for OnHandleIntent.
            intent.SetClass(context, typeof(folio_android.MyIntentService) );
            context.StartService(intent);
		}

		protected override void OnHandleIntent (Intent intent) {
            try {
                Context context = this.ApplicationContext;
                // Null or action-less intents do nothing here but still reach the release in
                // finally.
                if (intent != null) {
                    string action = intent.Action;

                    /// Push handling
                    if (string.IsNullOrEmpty(action) == false) {
                        if (action.Equals("com.google.android.c2dm.intent.REGISTRATION")) {
                            HandleRegistration(context, intent);
                        }
                        else if (action.Equals("com.google.android.c2dm.intent.RECEIVE")) {
                            this.HandleMessage(context, intent);
                        }
                    }
				}
			}
			finally {
                // Release the power lock, so phone can get back to sleep.
                // The lock is reference counted by default, so multiple
                // messages are ok.

                lock (LOCK) {
                    // Releasing in finally lets the device sleep even when handling throws.
                    if (sWakeLock != null) {
                        sWakeLock.Release();
                    }
                }
            }
		}

		private void HandleMessage (Context context, Intent intent) {
			bool bIsVisible = ((MyApp)Android.App.Application.Context).ActivityVisible;

			// While an activity is visible, the message goes to the GCM utility and no tray
			// notification is created here.
			if (bIsVisible == true) {
                Log.Debug("Norralor", "Application is visible, send to HandleGCMMessage()");

                ((MyApp)Android.App.Application.Context).m_gcmUtility.HandleGCMMessage(intent, true);
			}
			else {
                Log.Debug("Norralor", "HandleMessage() called");

                /// Create tray notification always. Content has been set from the server
                string sAlert = intent.GetStringExtra("alert");
				string sMessage = intent.GetStringExtra("message");
				string sMessageID = intent.GetStringExtra("u");
				string sBadge = intent.GetStringExtra("badge");

				// Messages without an "alert" extra raise no tray notification.
				if (string.IsNullOrEmpty(sAlert) == false) {

                    Log.Debug("Norralor", "sAlert is not null or empty, calling SetNotificationItem()");

                    // bIsVisible is always false in this branch, so SetNotificationItem always
                    // saves the extras to preferences.
                    this.SetNotificationItem (bIsVisible, context, sAlert, sMessage, sMessageID, sBadge);
				}
			}
        }

		private void SetNotificationItem(bool bIsRunning, Context context, string sAlert, string sMessage, string sMessageID, string sBadge) 
        {
			Intent notificationIntent = new Intent(context, typeof(folio_android.Activities.Main));
			if (notificationIntent == null) {
				return;
			}

            /// If we are not running save parameters to shared preferences
            if (bIsRunning == false) {
                // Only non-empty values are written, so a key missing from this message keeps
                // whatever an earlier message stored.
                Log.Debug("Norralor", "App is not running, save parameters to preferences");

                var prefs = PreferenceManager.GetDefaultSharedPreferences(context.ApplicationContext).Edit();
				if (string.IsNullOrEmpty(sAlert) == false) {
					prefs.PutString("alert", sAlert);
				}
				if (string.IsNullOrEmpty(sMessage) == false) {
					prefs.PutString("message", sMessage);
				}
                if (string.IsNullOrEmpty(sMessageID) == false) {
                    prefs.PutString("unomsgid", sMessageID);
                }
				if (string.IsNullOrEmpty(sBadge) == false) {
					prefs.PutString("badge", sBadge);
				}

				prefs.Commit();
			}

			Log.Debug("Norralor", "Set tray notification with various parameters");

			// The same extras go on the intent so that Main receives them when the notification is
			// tapped.
			notificationIntent.PutExtra("alert", sAlert);
			if (string.IsNullOrEmpty(sMessage) == false) {
                notificationIntent.PutExtra("message", sMessage);
            }
            if (string.IsNullOrEmpty(sMessageID) == false) {
                notificationIntent.PutExtra("u", sMessageID);
            }
            if (string.IsNullOrEmpty(sBadge) == false) {
                notificationIntent.PutExtra("badge", sBadge);
            }

            NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
			if (notificationManager == null) {
				return;
			}

			/// The sMessageID sent by the server is used as the notification id so that
			/// multiple notifications are supported.
			Notification notification = new Notification(Resource.Drawable.notification_icon, sMessage, Java.Lang.JavaSystem.CurrentTimeMillis());
			if (notification == null) {
				return;
			}

			// Set the badge number
			if (string.IsNullOrEmpty(sBadge) == false) {
				// A numeric badge such as "5" sets the number shown on the notification. A
				// non-numeric badge leaves it unset.
				int iBadge = 0;
				if (int.TryParse(sBadge, out iBadge) == true) {
					notification.Number = iBadge;
				}
			}

			PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, notificationIntent, 0);
			PendingIntent pendingIntent2 = PendingIntent.GetActivity(context, 0, notificationIntent, PendingIntentFlags.UpdateCurrent);

			if (pendingIntent == null) { 
				return;
			}

			// The title comes from Config.xml: the code finds the app-name option tag, skips its
			// 23 characters and takes the text up to the next closing tag. It then unescapes &amp;
			// and strips backslashes, so "Cafe &amp; Bar" becomes "Cafe & Bar". If the tag is not
			// found, no notification is posted.
			Stream stream = null;
			try {
				stream = context.Assets.Open ("Config.xml");
				using (StreamReader sr = new StreamReader(stream)) {
					string sResults = sr.ReadToEnd ();
					if (string.IsNullOrEmpty(sResults) == false) {
						int startPos = sResults.IndexOf("<option key=\"app-name\">");
						if (startPos > -1) {
							startPos = startPos + 23;

							int endPos = sResults.IndexOf ("</option>", startPos);
							if (endPos > startPos) {
								string sAppName = sResults.Substring (startPos, (endPos - startPos));
								sAppName = sAppName.Replace ("&amp;", "&");

								notification.SetLatestEventInfo(context, sAppName.Replace("\\", ""), sMessage, pendingIntent);
								notification.Flags = NotificationFlags.AutoCancel;

								// A numeric message id becomes the notification id, so separate
								// messages stack. A missing or non-numeric id uses 0, and such
								// notifications replace one another.
								if (string.IsNullOrEmpty(sMessageID) == false) {
									int iMessageID = 0;
									if (int.TryParse(sMessageID, out iMessageID) == true) {
										notificationManager.Notify (iMessageID, notification);
									}
									else {
										notificationManager.Notify (0, notification);
									}
								}
								else {
									notificationManager.Notify (0, notification);
								}
							}
						}
					}
				}
			}
			finally {
				if (stream != null) {
					stream.Close ();
				}
			}
		}

		/// <summary>
		/// A non-empty registration id is stored in private preferences named after the package,
		/// under the app name with spaces turned into underscores plus "_gcm_id" (for example
		/// "My_App_gcm_id"), and is also stored as "DeviceToken". A null id logs any "error" extra,
		/// and an empty id does nothing.
		/// </summary>
		private void HandleRegistration(Context context, Intent intent) {
            var extras = intent.Extras;
            string regId = intent.GetStringExtra("registration_id");
			if (regId != null) {
				if (regId.Length > 0) {
					ISharedPreferencesEditor prefs = context.GetSharedPreferences(this.PackageName, FileCreationMode.Private).Edit();
					prefs.PutString(Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-name", "").Replace(" ", "_") + "_gcm_id", regId);
					prefs.Commit();

                    Cymetra.Settings.SetString("DeviceToken", regId);
					
					// The new id is forwarded only when the main activity exists.
					if (((MyApp)Android.App.Application.Context).m_MainActivity != null) {
                        ((MyApp)this.Application).m_gcmUtility.HandleGCMRegistered(regId);
					}
                }
            } else {
				String error = intent.GetStringExtra("error");
				if (!string.IsNullOrEmpty(error)) {
                    Log.Debug("Vanity", "GCM Registration error: " + error);
				}
            }
		}


		/// <summary>
		/// Sticky asks the system to recreate the service after it is killed.
		/// </summary>
		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) {
			base.OnStartCommand(intent, flags, startId);
			return StartCommandResult.Sticky;
		}

	}

}
