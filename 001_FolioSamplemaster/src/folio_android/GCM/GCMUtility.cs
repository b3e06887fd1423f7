using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.Util;
using Android.OS;
using Android.Preferences;
using Android.Graphics.Drawables;
using Android.Graphics;

using folio_android;
using folio_android.Activities;
using AppManager = Cyvetix.Folio.AppManager;

using Cymetra;
using Norralor;
using MData;

namespace folio_android.GCM
{
	/// <summary>
	/// Tracks registration state and turns notification intents into navigation, all against one
	/// context.
	/// </summary>
	public class GCMUtility
	{
		// Context
		private Context m_context;

		// Lock
		private Object m_oRegisterLock = new Object();
		/// <summary>
		/// Serialises HandleGCMMessage calls on this instance; registration uses its own lock.
		/// </summary>
		private Object MessageLock = new Object();

		// Constructor
		public GCMUtility(Context context)
		{
			this.m_context = context;
		}

		/// <summary>
		/// Checks if GCM is registered
		/// </summary>
		public Boolean IsGCMRegistered()
		{
			// Validate there's a sender id
			if (!String.IsNullOrEmpty(AppManager.Config.Options.GetAsString("app-senderid", "")))
			{
				// Check for stored ID
				string sGCMId = this.m_context.GetSharedPreferences(this.m_context.PackageName, FileCreationMode.Private).GetString(AppManager.Config.Options.GetAsString("app-name", "").Replace(" ", "_") + "_gcm_id", "");

				// Check for device token (from FCM)
				String token = Cymetra.Settings.GetString("DeviceToken", "");

				// Copy the stored ID to the device token if none is set
				if (!String.IsNullOrEmpty(sGCMId) && String.IsNullOrEmpty(token))
					Cymetra.Settings.SetString("DeviceToken", sGCMId);

				// A stored ID counts as registered even when the device token came from elsewhere.
				if (String.IsNullOrEmpty(sGCMId))
					return false;
			}
			// With no sender id configured, the device is treated as registered so no registration
			// is attempted.
			return true;
		}

		// Registers this device with GCM
		public void RegisterGCM(string sSenderId)
		{
			Intent registrationIntent = new Intent("com.google.android.c2dm.intent.REGISTER");
			registrationIntent.SetPackage("com.google.android.gms");
			// The pending intent lets the registration service identify the calling package; its
			// empty intent is never meant to fire.
			registrationIntent.PutExtra("app", PendingIntent.GetBroadcast(this.m_context, 0, new Intent(), 0));
			registrationIntent.PutExtra("sender", sSenderId);
			this.m_context.StartService(registrationIntent);
		}

		public void HandleGCMRegistered(string sRegistrationId)
		{
			// Once this flag is set, every later registration ID is ignored. Only the FCM branch
			// below sets it.
			bool bSentToken = Cymetra.Settings.GetBool("gcmregistered", false);
			if (bSentToken == true)
				return;
			else
			{
				// Avoid overwriting the token that was set via FCM
				String FCMToken = Cymetra.Settings.GetString("gcmtoken","");
				// An existing FCM token wins over this ID and marks registration done, so later
				// calls return at once.
				if (!String.IsNullOrEmpty(FCMToken))
				{
					Log.Debug("Vanity", "Already have a token, presumably from FCM, discarding this one");

					Cymetra.Settings.SetBool("gcmregistered", true);
					return;
				}

				// Check for stored ID
				string sGCMId = sRegistrationId;
				// Only null falls back to the stored ID. An empty string skips the send entirely.
				if (sGCMId == null)
				{
					// The key comes from the app name with spaces replaced, e.g. "My App" gives
					// "My_App_gcm_id".
					sGCMId = this.m_context.GetSharedPreferences(this.m_context.PackageName, FileCreationMode.Private).GetString(AppManager.Config.Options.GetAsString("app-name", "").Replace(" ", "_") + "_gcm_id", "");
				}

				if (!String.IsNullOrEmpty(sGCMId))
				{
					// Keeps two sends from this instance from overlapping.
					lock (this.m_oRegisterLock)
					{
						Norralor.Logging.EnsureDeviceId();
						string url = Norralor.Services.Factory.TLSDirectLogURL;
						if (!String.IsNullOrEmpty(url))
						{
							Log.Debug("Vanity", "HandleGCMRegistered: Sending " + url);
							try
							{
								var request = new System.Net.WebClient();
								request.UploadStringAsync(new Uri(url), "");
							}
							catch (Exception e) { }
						}
						else
							Log.Debug("Vanity", "HandleGCMRegistered: No TLSDirectLogURL available");
					}
				}
			}
		}

		/// <summary>
		/// Notification handling
		/// </summary>
		public void HandleGCMMessage(Intent intent, bool bCallEvent)
		{
			// Synchronized
			lock (MessageLock)
			{
				// Check for valid data in intent
				if (intent != null)
				{
					// Try notification hack for OnNotificationTapped cold-boot
					if (intent.Extras == null)
					{
						// Check for shared preferences
						ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(this.m_context.ApplicationContext);
						// On a cold boot the tapped notification arrives without extras, so its
						// values are restored from default shared preferences.
						string sAlert = prefs.GetString("alert", "");
						string sMessage = prefs.GetString("message", "");
						string sUnoMsgId = prefs.GetString("unomsgid", "");

						// Check if there's any content
						if (sAlert.Length > 0 || sMessage.Length > 0)
						{
							// Update the intent to include that data
							if (sAlert.Length > 0)
							{
								intent.PutExtra("alert", sAlert);
							}
							if (sMessage.Length > 0)
							{
								intent.PutExtra("message", sMessage);
							}
							// A message id alone never triggers a restore; it is copied only
							// alongside an alert or message.
							if (!String.IsNullOrEmpty(sUnoMsgId))
							{
								intent.PutExtra("u", sUnoMsgId);
							}

							// Clear shared preference
							ISharedPreferencesEditor editor = prefs.Edit();
							editor.Remove("alert");
							editor.Remove("message");
							editor.Remove("unomsgid");
							// Removed after copying so a later intent without extras does not
							// replay the same notification.
							editor.Commit();
						}
					}

					// Get intent data
					if (intent.Extras != null)
					{
						// Get notification information
						string sAlert = intent.GetStringExtra("alert");
						string sMessage = intent.GetStringExtra("message");
						// The "u" extra carries the message id used for logging and display.
						string sMessageId = intent.GetStringExtra("u");

						// Report notification
						Utils.DebugOut("Notification received: ");
						Utils.DebugOut("sAlert=" + ((!String.IsNullOrEmpty(sAlert) ? sAlert : "null")));
						Utils.DebugOut("sMessage=" + ((!String.IsNullOrEmpty(sMessage) ? sMessage : "null")));

						// Check for an ID
						if (sAlert != null)
						{
							// Log receipt?
							if (!String.IsNullOrEmpty(sMessageId))
								Logging.LogAction(LoggingActionEnum.NotificationView, sMessageId);

							// Check if the message is a uri
							string sLwrData = sAlert.ToLower();
							// The scheme check ignores case, but the alert is passed on with its
							// original case.
							if (sLwrData.StartsWith("http://") || sLwrData.StartsWith("https://"))
							{
								// Prepare intent for website viewer
								Intent websiteViewerIntent = new Intent(this.m_context, typeof(folio_android.Activities.WebsiteViewerActivity));
								websiteViewerIntent.PutExtra("url", sAlert);

								// Clear data
								ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(this.m_context.ApplicationContext);
								// Cleared before navigating so the same notification is not
								// handled twice.
								ISharedPreferencesEditor editor = prefs.Edit();
								editor.Remove("alert");
								editor.Remove("message");
								editor.Remove("unomsgid");
								editor.Commit();
								intent.RemoveExtra("alert");
								intent.RemoveExtra("message");
								intent.RemoveExtra("u");

								// Check if main activity exists so that we start the website viewer
								// immediately
								if (((MyApp)Android.App.Application.Context).m_MainActivity != null)
								{
									((MyApp)Android.App.Application.Context).m_MainActivity.StartActivityWithURL(websiteViewerIntent);
									// With the main activity alive, the viewer starts directly and
									// no event fires, whatever bCallEvent says.
									return;
								}

								// Prepare the data delegate
								NotificationData data = new NotificationData();
								// Only WebIntent is set; Message, Module and MessageID stay null.
								// If bCallEvent is false and the main activity is gone, the URL is
								// dropped, though its data has already been cleared.
								data.WebIntent = websiteViewerIntent;

								// Check if event should be fired
								if (bCallEvent)
								{
									// Send it to the view/controller
									Log.Debug("Norralor", "sAlert != null section firing NotificationReceived event");
									((MyApp)Android.App.Application.Context).NotificationReceived(this, data);
								}
							}
							else
							{
								// Try module message
								if (!String.IsNullOrEmpty(sAlert))
								{
									// Convert to case-insensitive string
									string sActionData = sAlert.ToLower();

									// Check if it's a module navigation
									const string sModuleIdentifier = "folio://modules/";
									if (sActionData.StartsWith(sModuleIdentifier) && sActionData.Length > sModuleIdentifier.Length)
									{
										// Get module id
										string sModuleId = sAlert.Substring(sModuleIdentifier.Length);

										// Find modules
										List<Cyvetix.Folio.Api.Section> lSections = (from o in AppManager.Content.Shell.Sections orderby o.Order ascending select o).ToList();

										// Number of sections
										int iCountSections = lSections.Count;

										// Loop sections
										for (int iIndexSections = 0; iIndexSections < iCountSections; iIndexSections++)
										{
											// Get section data
											Cyvetix.Folio.Api.Section section = lSections[iIndexSections];

											// Number of modules
											int iCountModules = section.Modules.Count;

											// Loop modules
											for (int iIndexModules = 0; iIndexModules < iCountModules; iIndexModules++)
											{
												// Get module data
												Cyvetix.Folio.Api.Module module = section.Modules[iIndexModules];
												// The type is lowered but the id is not. The loops
												// never break, so every enabled module of the
												// matching type is handled, each firing its own
												// event or display.
												string sType = module.Type.ToLower();

												// Check if module is valid
												if (module.Options.GetAsBool("enabled", false))
												{
													// Check module type and id
													if ((sType.Equals("va-locations") && sModuleId.Equals("va-locations1")) ||
														(sType.Equals("va-specials") && sModuleId.Equals("va-specials1")) ||
														(sType.Equals("va-events") && sModuleId.Equals("va-events1")) ||
														(sType.Equals("va-menu") && sModuleId.Equals("va-menu1")) ||
														(sType.Equals("va-coupons") && sModuleId.Equals("va-coupons1")) ||
														(sType.Equals("va-punchcards") && sModuleId.Equals("va-punchcards1")) ||
														(sType.Equals("va-images") && sModuleId.Equals("va-images1")) ||
														(sType.Equals("va-products") && sModuleId.Equals("va-products1")) ||
														(sType.Equals("va-services") && sModuleId.Equals("va-services1")) ||
                                                        (sType.Equals("va-lists") && sModuleId.Equals("va-lists1")))
													{
														// Clear data
														ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(this.m_context.ApplicationContext);
														ISharedPreferencesEditor editor = prefs.Edit();
														editor.Remove("alert");
														editor.Remove("message");
														editor.Remove("unomsgid");
														editor.Commit();
														intent.RemoveExtra("alert");
														intent.RemoveExtra("message");
														intent.RemoveExtra("u");

														// Check if event should be fired
														if (bCallEvent)
														{
															// Prepare the data delegate
															NotificationData data = new NotificationData();
															// Message and MessageID may be null when the intent
															// lacked those extras.
															data.Message = sMessage;
															data.Module = module;
															data.MessageID = sMessageId;

															// Send it to the view/controller
															Log.Debug("Norralor", "!string.IsNullOrEmpty(sAlert) section firing NotificationReceived event");
															((MyApp)Android.App.Application.Context).NotificationReceived(this, data);
														}
														else
														{
															// Check if app is running
															if (((MyApp)Android.App.Application.Context).m_MainActivity != null)
															{
																// Display
																((MyApp)Android.App.Application.Context).m_MainActivity.DisplayModule(sMessage, module, sMessageId);
															}
														}
													}
												}
											}
										}
									}

									// Check if the message is folio://root
									if (sActionData.StartsWith("folio://root"))
									{
										// Clear data
										ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(this.m_context.ApplicationContext);
										ISharedPreferencesEditor editor = prefs.Edit();
										editor.Remove("alert");
										editor.Remove("message");
										editor.Remove("unomsgid");
										editor.Commit();
										intent.RemoveExtra("alert");
										intent.RemoveExtra("message");
										intent.RemoveExtra("u");

										// Prepare the data delegate
										NotificationData data = new NotificationData();
										// Module is left null, which DisplayModule and the event
										// receive for the root target.
										data.Message = sMessage;
										data.MessageID = sMessageId;

										// Check if event should be fired
										if (bCallEvent)
										{
											// Send it to the view/controller
											Log.Debug("Norralor", "sAlert starts with folio://root section firing NotificationReceived event");
											((MyApp)Android.App.Application.Context).NotificationReceived(this, data);
										}
										else
										{
											// Check if app is running
											if (((MyApp)Android.App.Application.Context).m_MainActivity != null)
											{
												// Display
												((MyApp)Android.App.Application.Context).m_MainActivity.DisplayModule(sMessage, null, sMessageId);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
