/*
 * Runs the app's home screen on Android. It builds the scrolling widget area, the slide-out drawer
 * menu and the options menu from the shell's sections and modules, and routes taps to module
 * screens. OnCreate does one-time setup: push token refresh, first location choice, help overlay,
 * release notes and the Play services check. OnResume refetches scheduled alarms when they are
 * stale, refreshes notification counts, offers a closer location, rebuilds the drawer and hands
 * the launch intent to the push-message handler. Flags such as m_bLocationPopupDisplayed,
 * m_bCloserLocationWarningDisplayed and m_bDisplayingGCMMessage are shared by these callbacks and
 * the dialog handlers to stop the same prompt appearing twice, and child-activity results return
 * through OnActivityResult keyed by ModuleReturnID.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Graphics;
using Android.Webkit;
using Android.Views.Animations;
using Android.Gms.Common;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Views.InputMethods;
using Android.Net;
using Java.Util;
using Firebase;
using Firebase.Iid;
using Newtonsoft.Json;
using MData;
using Cymetra;
using Cymetra.And;
using Cymetra.And.Packaging;
using Norralor;
using Norralor.Models;
using Cyvetix.And;
using Cyvetix.Ios;
using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using folio_android.Adapters;
using folio_android.Controls;
using folio_android.Utility;
 
namespace folio_android.Activities
{
	/// <summary>
	/// The activity is locked to portrait and uses the splash theme as its window theme.
	/// </summary>
	[Activity (Label = "Main", Theme="@style/Theme.Splash", ScreenOrientation = ScreenOrientation.Portrait)]			
	public class Main : BaseActivity, ISectionController
	{		
		/// <summary>
		/// Set while the first-run location chooser or the closer-location dialog is up; while set,
		/// OnResume skips the distance check and only rebuilds the drawer and widgets.
		/// </summary>
		bool m_bLocationPopupDisplayed;
		/// <summary>
		/// Set on the first OnResume that reaches the closer-location check, so the distance prompt
		/// is offered at most once per instance of this activity.
		/// </summary>
		bool m_bCloserLocationWarningDisplayed;
		/// <summary>
		/// Guards DisplayModule so a second push message does not open another dialog while one is
		/// still showing; the dialog callback clears it.
		/// </summary>
		bool m_bDisplayingGCMMessage;
		DrawerLayout m_drawerLayout;
		ListView m_drawerList;
		/// <summary>
		/// False until the first OnResume, which uses it to fetch notifications only once per
		/// instance.
		/// </summary>
		bool bFirstRun;
		/// <summary>
		/// Public so other code can mark that the top web page has loaded; setNotificationNumber is
		/// only called into that page once this is true.
		/// </summary>
		public bool m_bMainScreenHTMLLoaded;
		/// <summary>
		/// Re-entrancy guard for CheckNotificationSetting, which runs on every window focus gain.
		/// </summary>
		bool bIsInNotificationCheck;
		WebView m_title;
		DateTime? TimeLoaded;
		FirebaseApp m_App;
		/// <summary>
		/// True between OnStart and OnStop; this is separate from the application-level
		/// m_MainIsActive flag that OnResume and OnPause toggle.
		/// </summary>
		public bool m_bIsActive;
		protected override void OnCreate (Bundle bundle)
		{
			// Base setup inflates the Main layout with the shell title, with backslashes stripped,
			// and the menu icon.
			OnCreate(bundle, Resource.Layout.Main, AppManager.Content.Shell.Title.Replace("\\",""), Resource.Drawable.menu_icon, false);
			
			// With no installed content packages there is nothing to show, so the rest of setup is
			// skipped; OnResume and OnStart make the same check.
			if (!(MPackages.GetInstalledPackages(this).Count > 0))
				return;
			
			// The gcmSent setting is reset to "0" each time this screen is created.
			Cymetra.Settings.SetString("gcmSent", "0");

			// The current Firebase token replaces the stored one only when a token was stored
			// before and the two differ; an empty stored token is left for the registration path
			// in CheckNotificationSetting.
			if(!string.IsNullOrEmpty(Cymetra.Settings.GetString("gcmtoken", "")))
			{
				string fcmtoken = FirebaseInstanceId.Instance.Token;
				if(!string.IsNullOrEmpty(fcmtoken) && !fcmtoken.Equals(Cymetra.Settings.GetString("gcmtoken", "")))
				{
					Cymetra.Settings.SetString("gcmtoken", fcmtoken);
				}
			}
			
			// Each launch extra is read as a string and only logged.
			if(Intent.Extras != null)
			{
				foreach (var key in Intent.Extras.KeySet()) 
				{
					var value = Intent.Extras.GetString (key);
					Log.Debug ("Norralor", "Key: {0} Value: {1}", key, value);
				}
			}
			// A null config means the app state is not loaded, so the splash screen is started to
			// initialize again and this activity finishes.
			if (AppManager.Config == null) {				
				Norralor.Globals.IsInitialized = false;
				StartActivity (typeof (SplashActivity));
				Finish ();
				return;
			}
			
			((MyApp)Android.App.Application.Context).m_MainActivity = this;
			
			// The title web view is kept in m_title so the scroll listener can fade it and taps on
			// the scroll area can be forwarded to it.
			m_title = FindViewById<WebView> (Resource.Id.webView2);

			
			// Must run after the layout is inflated, because it reads the tag on the title view.
			GetLayoutType ();

			
			m_drawerLayout = FindViewById<DrawerLayout> (Resource.Id.drawer_layout);		
			m_drawerList = FindViewById<ListView> (Resource.Id.left_drawer);
				
			float fFlyoutWidth = Norralor.Globals.Dashboard.Metadata.GetAsFloat ("flyout-width", 0.82F);
					
			var containerParameters = new RelativeLayout.LayoutParams((int)(((MyApp)(Application)).m_metrics.WidthPixels * fFlyoutWidth), RelativeLayout.LayoutParams.MatchParent);
				
			// Drawer rows are handled by MenuItemClicked, which reads the row from the
			// FlyoutAdapter that OnResume installs.
			m_drawerList.ItemClick += MenuItemClicked;
			
			// The background image is decoded from a local file path; decode failures are caught
			// and the layout's own image stays. Packages_UpdatesChanged repeats this step.
			string sImageURL = Norralor.Globals.Dashboard.Options.GetAsFile ("background-image", "");
			if (sImageURL != null) {
				try {
					Bitmap bmp = BitmapFactory.DecodeFile (sImageURL);
					FindViewById<ImageView> (Resource.Id.ImageViewortho).SetImageBitmap (bmp);
					bmp.Dispose ();

				} catch (Exception ex) {
				}
			}
			
			// The pccache.json file in the personal folder is deleted on every creation of this
			// screen.
			string sMenuItemsCacheFile = System.IO.Path.Combine (System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "pccache.json");
			try {
				if (System.IO.File.Exists (sMenuItemsCacheFile))
					System.IO.File.Delete (sMenuItemsCacheFile);
			} catch (Exception e) {
			}
			
			// When a log URL is configured, an empty string is posted to it asynchronously and the
			// response is not read.
			string snlogUrl = Norralor.Services.Factory.TLSDirectLogURL;			
			if (!string.IsNullOrEmpty(snlogUrl))
			{
				Android.Util.Log.Debug ("Vanity", "Main.OnCreate: Sending " + snlogUrl);
				
				var sendSNLogClient = new WebClient();
				try
				{
					sendSNLogClient.UploadStringAsync (new System.Uri(snlogUrl), "");
				}
				catch (Exception e) {}
			}
			else
				Android.Util.Log.Debug ("Vanity", "Main.OnCreate: No TLSDirectLog available");
			
			// The overlay colour comes from Norralor.Resources and is applied again when packages
			// update.
			FindViewById (Resource.Id.ImageHolder).SetBackgroundColor (Norralor.Resources.ColorHomeOverlay);
			
			// On first run, location 0 is made current. When more than one location exists,
			// LocSelected is stored and the location chooser opens in place of the help overlay.
			bool bLoadLocationSelection = false;
			if (!Cymetra.Settings.GetBool ("LocSelected", false)) {
				// A false result from SetCurrentLocation triggers a reload of module items.
				if (!Norralor.Globals.Locations.SetCurrentLocation (0))
					AppManager.Content.ReloadModuleItems ();
				if (Norralor.Globals.Locations.All.Count > 1) {
					Cymetra.Settings.SetBool ("LocSelected", true);
					bLoadLocationSelection = true;
				}
			}
			
			LinearLayout llTitle = FindViewById<LinearLayout> (Resource.Id.title);
			llTitle.Click += OnCaptionClicked;
			
			RelativeLayout rlHelp = FindViewById<RelativeLayout> (Resource.Id.help);
			rlHelp.Click += HelpScreen_Click;
			

			if (bLoadLocationSelection) {

				m_bLocationPopupDisplayed = true;
				// The chooser module is looked up by the id va-locations1 first and then by the
				// type va-locations.
				Module mod = AppManager.Content.Shell.Modules.FirstOrDefault (o => o.Id.Equals ("va-locations1"));
				if (mod == null) {
					mod = AppManager.Content.Shell.Modules.FirstOrDefault (o => o.Type.Equals ("va-locations"));
				}
				if (mod != null) {
					ModuleViewController modVC = ModuleViewController.CreateFromModule (this, mod);
					// The result returns under LocationMap, which clears the popup flag, rebuilds
					// the widgets and shows help if it has not been completed.
					modVC.PushActivityForResult (this, (int)ModuleReturnID.LocationMap);
				}
			} else {
				
				// The help overlay stays visible until the user has stepped through all its
				// screens, which stores help=true.
				if (!Cymetra.Settings.GetBool("help", false))
					FindViewById(Resource.Id.help).Visibility = ViewStates.Visible;
			}

			// Once help has been completed, the new-features image can be shown for a new app
			// version.
			if (Cymetra.Settings.GetBool ("help", false))
				CheckForNewFeaturesImage ();
				
			FindViewById<OBScrollView> (Resource.Id.scroller).ScrollListener = (view, l, t, oldl, oldt) =>
			{
				// Fades the title as the page scrolls, from 255 at ScrollY 0 down to 0 at ScrollY
				// 120 and beyond. For ScrollY 60: 60/120 = 0.5, (1 - 0.5) * 255 = 127.5, cast to
				// 127. Scrolling past 120 gives a negative value, which the clamp turns into 0.
				float fAlpha = view.ScrollY / 120f;
				fAlpha = (1f - fAlpha) * 255f;
				if (fAlpha < 0f) {
					fAlpha = 0f;
				} else if (fAlpha > 255f) {
					fAlpha = 255f;
				}
				Utils.DebugOut ("ScrollY=" + view.ScrollY + ", f=" + fAlpha);
				FindViewById<TextView> (Resource.Id.txtTitle).SetTextColor (Color.Argb ((int)fAlpha, 255, 255, 255));
				FindViewById<ImageView> (Resource.Id.imgTitle).SetAlpha ((int)fAlpha);
				// The web view takes a 0..1 alpha, applied as a zero-length animation with
				// FillAfter so the value stays after the animation ends.
				fAlpha /= 255f;
				var fade = new AlphaAnimation (fAlpha, fAlpha);
				fade.Duration = 0;
				fade.FillAfter = true;
				m_title.StartAnimation (fade);
			};
			
			// Taps on the scroll area are forwarded as a click on the title web view.
			FindViewById<OBScrollView> (Resource.Id.scroller).Click += delegate
			{
				m_title.PerformClick();
			};
			
			// Global callback that other code invokes with an unread count. The count is
			// remembered on the application object and drawn into the drawer badge.
			Norralor.Globals.NotificationIconUpdate = (iCount) =>{
				((MyApp)Application).iLastNotificationCount = iCount;
				SetNotificationIcon(iCount);
			};
			
			DisplayReleaseNotes ();
			
			// Play services availability decides the FCMAvailable setting. On a user-resolvable
			// error an alert is shown and the method returns without writing the setting.
			int intResult = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
			if (intResult != ConnectionResult.Success)
			{
				
				if (GoogleApiAvailability.Instance.IsUserResolvableError(intResult))
				{
					MessageBox.Alert ("Warning", GoogleApiAvailability.Instance.GetErrorString(intResult), null);
					return;
				}
				else
				{
					MessageBox.Alert ("Warning","Firebase messaging is not supported on this device", null);
				}
				// Reached only for errors the user cannot resolve, after the unsupported-device
				// alert.
				Settings.SetBool("FCMAvailable",false);

			}
			else
			{
				Settings.SetBool("FCMAvailable",true);

			}
		}
		
		
		/// <summary>
		/// Asks the user to enable push notifications when the device token or the push token is
		/// missing and push registration has not been done yet.
		/// </summary>
		public void CheckNotificationSetting()
		{
			
			if(bIsInNotificationCheck)
				return;
			
			string deviceToken = Settings.GetString("DeviceToken", "");
			string fcmtoken = Settings.GetString("gcmtoken", "");
			
			// When both tokens are present, registration is complete and there is nothing to ask.
			if(!string.IsNullOrEmpty(deviceToken) && !string.IsNullOrEmpty(fcmtoken))
				return;
			
			
			// The flag is cleared again only when the prompt is skipped for timing. Once the
			// prompt has been shown, or when push is already registered, later focus gains return
			// at once.
			bIsInNotificationCheck = true;
			
			if(!(((MyApp)(Application)).m_gcmUtility.IsGCMRegistered()))
			{
			
				////Display warning
				bool bShow = false;
					
				// NotEnable holds the time the prompt was last shown. The prompt is shown again
				// only after more than 21 days, or when the value is missing or unparseable; a
				// value 22 days old gives TotalDays 22 > 21, so bShow is true.
				string sLastPressed = Settings.GetString("NotEnable", "");
				if(!string.IsNullOrEmpty(sLastPressed))
				{
					DateTime dtSetting;
					if(DateTime.TryParse(sLastPressed, out dtSetting))
					{
						TimeSpan time = DateTime.Now.Subtract(dtSetting);
						if(time.TotalDays > 21)
						{
							bShow = true;
						}
					}
					else
						bShow = true;
				}
				else
					bShow = true;
				
				if(bShow)
				{
					// The time is stored before the dialog opens, so choosing Not Now still
					// restarts the 21-day wait.
					Cymetra.Settings.SetString("NotEnable", DateTime.Now.ToString());
					
					RunOnUiThread(() => {
						Cymetra.MessageBox.Confirm("Notifications", Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-name", "") + " will send you alerts special offers and promotions. Change your preference any time in the app settings", "Not Now", "Ok!", (ok =>
                            {
							    if(ok)
							    {

								    bool bRegistered = false;
								    // Firebase options are read from string resources. Firebase is
								    // configured only when all five are non-empty and differ from
								    // the fixed values compared below.
								    string sGoogleAppId = this.Resources.GetString(Resource.String.googleAppId);
								    string sGoogleApiKey = this.Resources.GetString(Resource.String.google_api_key);
								    string sGcmSenderId = this.Resources.GetString(Resource.String.gcm_defaultSenderId);
								    string sDatabaseUrl = this.Resources.GetString(Resource.String.fire_URISCHEME);
								    string sStorageBucket = this.Resources.GetString(Resource.String.google_storage_bucket);
								    if(!string.IsNullOrEmpty(sGoogleAppId) && !string.IsNullOrEmpty(sGoogleApiKey) && !string.IsNullOrEmpty(sGcmSenderId) && !string.IsNullOrEmpty(sDatabaseUrl) && !string.IsNullOrEmpty(sStorageBucket))
								    {
									    if(!sGcmSenderId.Equals("GCMGCMGCMGCMGCMGCM") && !sDatabaseUrl.Equals("FDUFDUFDUFDUFDUFDU") && !sStorageBucket.Equals("GSBGSBGSBGSBGSBGSB") && !sGoogleAppId.Equals("GAIGAIGAIGAIGAIGAI") && !sGoogleApiKey.Equals("GAKGAKGAKGAKGAKGAK"))
									    {
                                            Utils.DebugOut("FIREBASE DATA STRINGS FOLLOW:");
                                            Utils.DebugOut("GCMSenderID: " + sGcmSenderId);
                                            Utils.DebugOut("DatabaseURL: " + sDatabaseUrl);
                                            Utils.DebugOut("StorageBucket: " + sStorageBucket);
                                            Utils.DebugOut("GoogleAppID: " + sGoogleAppId);
                                            Utils.DebugOut("GoogleAPIKey: <hidden>");

                                            // Builds the options used if no default Firebase app
                                            // exists yet.
                                            var options = new FirebaseOptions.Builder()
											    .SetApplicationId(sGoogleAppId)
											    .SetApiKey(sGoogleApiKey)
											    .SetGcmSenderId(sGcmSenderId)
											    .SetDatabaseUrl(sDatabaseUrl)
											    .SetStorageBucket(sStorageBucket)
											    .Build();
										    bool isFound = false;
										    // An app already registered under the default name is
										    // reused rather than initialized a second time in the
										    // same process.
										    IList<FirebaseApp> apps = FirebaseApp.GetApps(this.ApplicationContext);

										    foreach(var app in apps)
										    {
											    if(app.Name.Equals("[DEFAULT]"))
											    {
												    isFound = true;
												    m_App = app;
												    break;
											    }
										    }
										    if(!isFound)
										    {
											    Utils.DebugOut("Registering app with firebase");
											    m_App = FirebaseApp.InitializeApp(this.ApplicationContext, options);
										    }
										    else
										    {
											    Utils.DebugOut("Firebase has already been registered, not doing it twice");
										    }
										    // Set whether the app was found or newly initialized,
										    // so the sender-id fallback below is skipped.
										    bRegistered = true;
									    }
									    else
									    {
										    Utils.DebugOut("Firebase strings are all defaults, can't register");
									    }
								    }
								    else
								    {
									    Utils.DebugOut("NO FIREBASE STRING DATA FOUND!");
								    }
									
									
									// When Firebase could not be set up from resources,
									// registration falls back to the app-senderid value from the
									// app config.
									if(!bRegistered)
									{
										((MyApp)(Application)).m_gcmUtility.RegisterGCM(Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-senderid", ""));
									}
							    }
						}));
					});
					
				}
				else
					bIsInNotificationCheck = false;
			
			}
		}
		
		/// <summary>
		/// Redraws the badge icon on the drawer's Notifications item and passes the count into the
		/// top web page. The work is posted to the main thread because it touches views.
		/// </summary>
		public void SetNotificationIcon(int iCount)
		{
			// The global update callback can fire before OnCreate has found the drawer list, and
			// then there is nothing to update.
			if(m_drawerList == null)
			{
				Android.Util.Log.Debug ("Vanity", "Main:SetNotificationIcon() - m_drawerlist is NULL, leaving now");
				return;
			}
			
			Cymetra.Threading.InvokeOnMainThread(() => {
				//Update the HTML version if possible
								
				WebView webView = FindViewById<WebView> (Resource.Id.top_webView);
				if(webView != null && m_bMainScreenHTMLLoaded)
				{
					Log.Debug ("Vanity", "Calling setNotificationNumber(" + iCount + ")");
					webView.LoadUrl("javascript:setNotificationNumber(" + iCount + ")");
				}
				
				// Drawer items are scanned by title, and only the first item titled Notifications
				// is updated.
				int count = m_drawerList.Count;
				
				Android.Util.Log.Debug ("Vanity", "Main:SetNotificationIcon() - " + count + " items in m_drawerList");
				
				for(int i = 0; i < count; i++)
				{
					Adapters.MyMenuItem mmi = ((FlyoutAdapter)m_drawerList.Adapter)[i];
					if(mmi.Title != null && mmi.Title.Equals("Notifications"))
					{
						
						Android.Util.Log.Debug ("Vanity", "Main:SetNotificationIcon() - Found Notifications item in m_drawerList");
						
						// The badge is 24 dp square. At density 2 that is 48 px, with a red circle
						// of radius 24 centred at (24, 24). When iCount is 0 nothing is drawn, so
						// the item gets a blank bitmap.
						int iWidthAndHeight = (int)(24 * ((MyApp)(Application)).m_metrics.Density);
						Bitmap bmp = Bitmap.CreateBitmap(iWidthAndHeight,iWidthAndHeight, Bitmap.Config.Argb8888);
						//First draw the icon in red
						if(iCount > 0)
						{
							Android.Util.Log.Debug ("Vanity", "Main:SetNotificationIcon() - There are some items...drawing icon");
							
							Canvas c = new Canvas(bmp);
							Paint paint = new Paint();
							paint.Color = Color.Red;
							c.DrawCircle(iWidthAndHeight/2, iWidthAndHeight/2, iWidthAndHeight/2, paint);
							
							paint.Color = Color.White;
							paint.AntiAlias = true;
							paint.SetStyle(Paint.Style.FillAndStroke);
							paint.StrokeWidth = 1;
							paint.TextSize = (int)(16 * ((MyApp)(Application)).m_metrics.Density);
							// Counts of 100 or more show as "99", so 150 renders as "99" and 7
							// renders as "7".
							string sText = "99";
							if(iCount < 100)
								sText = iCount.ToString();
							
							float widthofText = paint.MeasureText(sText);//measure the width of the text
					        // The text is centred horizontally using its measured width. Its
					        // baseline sits at 18 dp, which is 36 px at density 2 inside the 48 px
					        // badge.
					        c.DrawText(sText, (iWidthAndHeight - (int)widthofText)/2, 18 * ((MyApp)(Application)).m_metrics.Density , paint);
						}
						
						Android.Util.Log.Debug ("Vanity", "Main:SetNotificationIcon() - Applying icon to drawer item");
						
						// The previous badge bitmap is recycled before it is replaced so its pixel
						// memory is released.
						if(mmi.bmp != null)
						{
							mmi.bmp.Recycle();
							mmi.bmp.Dispose();
						}
						
						mmi.bmp = bmp;
						
						Android.Util.Log.Debug ("Vanity", "Main:SetNotificationIcon() - Invalidating menu items");
						((FlyoutAdapter)m_drawerList.Adapter).NotifyDataSetChanged();                                                                                                                                                                                                                    
						// The adapter is notified and the visible rows redrawn so the new bitmap
						// appears without reopening the drawer.
						m_drawerList.InvalidateViews();
						
						Android.Util.Log.Debug ("Vanity", "Main:SetNotificationIcon() - Disposing bitmap and setting object to null");
						bmp = null;
						break;
					}
				}
			});
		}
			
		
		/// <summary>
		/// Steps the help overlay through three screens. The top screen fades to the back screen,
		/// the back screen fades to the end screen, and a tap on the end screen hides the overlay
		/// and records help as done.
		/// </summary>
		void HelpScreen_Click(object sender, EventArgs e)
		{
			if(FindViewById(Resource.Id.screenTop).Visibility == ViewStates.Visible)
			{
				//We are showing the top screen, so let's fade between them
				
				var fadeOutTop = new AlphaAnimation(1,0);
				fadeOutTop.Duration = 1000;
				fadeOutTop.Interpolator = new AccelerateInterpolator ();
				// During a cross-fade this handler is detached when the incoming screen starts and
				// re-attached when the outgoing screen finishes, so taps during the one-second
				// fade are ignored.
				fadeOutTop.AnimationEnd += (a, b) =>
				{
					FindViewById(Resource.Id.screenTop).Visibility = ViewStates.Gone;
					FindViewById(Resource.Id.help).Click += HelpScreen_Click;
				};
				
				FindViewById(Resource.Id.screenTop).Animation = fadeOutTop;
					
				//Add animation to screenBack
				var fadeInBack = new AlphaAnimation(0,1);
				fadeInBack.Duration = 1000;
				fadeInBack.Interpolator = new DecelerateInterpolator (); 
				fadeInBack.AnimationStart += (a, b) =>
				{
					FindViewById(Resource.Id.help).Click -= HelpScreen_Click;
					FindViewById(Resource.Id.screenBack).Visibility = ViewStates.Visible;
				};
					
				FindViewById(Resource.Id.screenBack).Animation = fadeInBack;
				FindViewById(Resource.Id.screenBack).StartAnimation(fadeInBack);
				
				FindViewById(Resource.Id.screenTop).StartAnimation(fadeOutTop);
			}
			else if (FindViewById(Resource.Id.screenBack).Visibility == ViewStates.Visible)
			{
				//We are showing the back screen, so let's fade between them
				
				var fadeOutTop = new AlphaAnimation(1,0);
				fadeOutTop.Duration = 1000;
				fadeOutTop.Interpolator = new AccelerateInterpolator ();
				fadeOutTop.AnimationEnd += (a, b) =>
				{
					FindViewById(Resource.Id.screenBack).Visibility = ViewStates.Gone;
					FindViewById(Resource.Id.help).Click += HelpScreen_Click;
				};
				
				FindViewById(Resource.Id.screenBack).Animation = fadeOutTop;
					
				//Add animation to screenEnd
				var fadeInBack = new AlphaAnimation(0,1);
				fadeInBack.Duration = 1000;
				fadeInBack.Interpolator = new DecelerateInterpolator (); 
				fadeInBack.AnimationStart += (a, b) =>
				{
					FindViewById(Resource.Id.help).Click -= HelpScreen_Click;
					FindViewById(Resource.Id.screenEnd).Visibility = ViewStates.Visible;
				};
					
				FindViewById(Resource.Id.screenEnd).Animation = fadeInBack;
				FindViewById(Resource.Id.screenEnd).StartAnimation(fadeInBack);
				
				FindViewById(Resource.Id.screenBack).StartAnimation(fadeOutTop);
			}
			else if (FindViewById(Resource.Id.screenEnd).Visibility == ViewStates.Visible)
			{
				// Finishing the last screen stores help=true. That lets Back dismiss the overlay
				// later and keeps it hidden on later launches.
				FindViewById(Resource.Id.help).Visibility = ViewStates.Gone;
				Cymetra.Settings.SetBool("help", true);
				this.CheckForNewFeaturesImage();
			}
			
		}
		
		/// <summary>
		/// Shows the bundled newfeatures.png once per app version code. The stored Version is
		/// updated before loading, so the image is attempted only once for a version even if
		/// loading fails.
		/// </summary>
		public void CheckForNewFeaturesImage()
		{
			Android.Content.PM.PackageInfo pInfo = PackageManager.GetPackageInfo (PackageName, 0);
			int icurrVersion = pInfo.VersionCode;
			
			// The -1 default makes a first run count as a new version.
			if(icurrVersion != Cymetra.Settings.GetInt ("Version", -1))
			{
				Cymetra.Settings.SetInt ("Version", icurrVersion);
				Stream newFeaturesIS = null;
				try
				{
					newFeaturesIS = Android.App.Application.Context.Assets.Open("newfeatures.png");
					Bitmap bmp = BitmapFactory.DecodeStream(newFeaturesIS);
					FindViewById<ImageView> (Resource.Id.imgNewFeatures).SetImageBitmap (bmp);
					bmp.Dispose ();
					
					FindViewById(Resource.Id.ImageHolder1).Visibility = ViewStates.Visible;
					// The overlay hides itself when tapped.
					FindViewById<LinearLayout> (Resource.Id.ImageHolder1).Click += (a, b) => {
						
						FindViewById(Resource.Id.ImageHolder1).Visibility = ViewStates.Gone;
					};
				}
				catch (Exception ex)
				{
				}
				finally
				{
					// The asset stream is closed whether or not decoding succeeded.
					if(newFeaturesIS != null)
						newFeaturesIS.Close();
				}
			}
		}
		
		/// <summary>
		/// Shows the shell's welcome HTML in a dialog. This happens when a welcome text and its
		/// date exist and the shell package version differs from the last acknowledged
		/// WelcomeVersion.
		/// </summary>
		public void DisplayReleaseNotes()
		{
			if (!string.IsNullOrEmpty (Norralor.Globals.Shell.WelcomeTextDateEntered) && !string.IsNullOrEmpty (Norralor.Globals.Shell.WelcomeText)) {
				// Stays "0.0" when the shell package is not among the installed packages.
				string sVersion = "0.0";
				PackageRef pRef = ((Cyvetix.Ios.PackageManager)AppManager.Packages).Installed.Where (p => p.Id == AppManager.Config.ShellPackageKey).FirstOrDefault ();
				if(pRef != null)
					sVersion = pRef.Version.ToString();
				
				if (!sVersion.Equals (Settings.GetString ("WelcomeVersion", ""))) {
					View vwWelcomeBox = ((LayoutInflater)GetSystemService (Context.LayoutInflaterService)).Inflate (Resource.Layout.release_notes, null);
					vwWelcomeBox.FindViewById<WebView> (Resource.Id.wvReleaseNotes).Reload ();
					vwWelcomeBox.FindViewById<WebView> (Resource.Id.wvReleaseNotes).LoadDataWithBaseURL (null, Norralor.Globals.Shell.WelcomeText, "text/html", "utf-8", null);
					AlertDialog.Builder dlgAlert = new AlertDialog.Builder (this);			
					dlgAlert.SetView (vwWelcomeBox);
					dlgAlert.SetCancelable (true);
				
					AlertDialog dialog = dlgAlert.Create ();
				
					// The version is stored only on OK. Cancelling the dialog leaves
					// WelcomeVersion unchanged, so the notes appear again next time.
					vwWelcomeBox.FindViewById<Button> (Resource.Id.btnReleaseNotesOk).Click += (object a, EventArgs b) => {
						
						Settings.SetString ("WelcomeVersion", sVersion);
						dialog.Dismiss ();
					};
					
					try { dialog.Show (); } catch (Exception ex)
					{
					}
				}
			}
		}
		
		/// <summary>
		/// Downloads the schedule JSON and turns each item into a wake-up alarm delivered to
		/// AlarmReceiver; scheduling happens in the completion handler.
		/// </summary>
		public void CheckForScheduledItems(Context context)
		{
			string sScheduleURL = Norralor.Services.Factory.TLSScheduleURL;
			WebClient scheduleClient = new WebClient();
			scheduleClient.DownloadStringCompleted += (sender, e) => {
				if(e.Error == null)
				{
					ScheduledItems scheduled = JsonConvert.DeserializeObject<ScheduledItems>(e.Result);
					// SchedID keeps the highest item id seen. With ids 4 and 7 it becomes 7, and
					// with no items the stored value is kept.
					int iMaxID = scheduled.items.Select(o => o.ID).DefaultIfEmpty(Cymetra.Settings.GetInt("SchedID", 0)).Max();
					Cymetra.Settings.SetInt("SchedID", iMaxID);
					// OnResume compares against SchedDate to decide whether 30 minutes have passed
					// since the last fetch.
					Cymetra.Settings.SetString("SchedDate", DateTime.Now.ToString());
					
					//Cancel any previously scheduled alarms
					AlarmManager alarmManager = (AlarmManager)GetSystemService(Context.AlarmService);
					// A broadcast pending intent with request code 0 is built from this intent and
					// cancelled before the new alarms are set.
					Intent cancelIntent = new Intent(this, typeof(AlarmManager));
					PendingIntent cancelPending = PendingIntent.GetBroadcast(ApplicationContext, 0, cancelIntent, 0);
					alarmManager.Cancel(cancelPending);
					cancelPending.Dispose();
					cancelIntent.Dispose();
					alarmManager.Dispose();
					
					foreach(ScheduledItem item in scheduled.items)
					{
						// AlarmManager takes wall-clock milliseconds since the Unix epoch. A time
						// one day after the epoch gives 86,400,000.
						long lTime = (long)item.ScheduledDate.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
						Intent alarmIntent = new Intent(this, typeof(AlarmReceiver));
						alarmIntent.PutExtra("title", item.Title);
						alarmIntent.PutExtra("time", lTime);
						alarmIntent.PutExtra("description", item.Message);
						alarmIntent.PutExtra("id", item.ID.ToString());
						// The item id is the request code, so each item gets its own pending
						// intent and a repeated id replaces the earlier alarm.
						PendingIntent pending = PendingIntent.GetBroadcast(ApplicationContext, item.ID, alarmIntent, 0);
						((AlarmManager)GetSystemService(Context.AlarmService)).Set(AlarmType.RtcWakeup, lTime, pending);
					}
				}
			};
			
			try
			{
				// Only exceptions thrown while starting the download are caught here. Download
				// errors arrive in e.Error and skip the scheduling.
				scheduleClient.DownloadStringAsync(new System.Uri(sScheduleURL));
			}
			catch (Exception e) {}
		}
		
		/// <summary>
		/// The notification prompt check runs each time the window gains focus; its own guard keeps
		/// it from repeating.
		/// </summary>
		public override void OnWindowFocusChanged(bool hasFocus)
		{
			base.OnWindowFocusChanged(hasFocus);
			if(hasFocus)
			{ 
				CheckNotificationSetting();
			}
		}
		
		protected override void OnResume ()
		{
			base.OnResume ();
			
			// Same installed-package check as OnCreate.
			if (!(MPackages.GetInstalledPackages (this).Count > 0))
				return;
			
			((MyApp)Android.App.Application.Context).m_MainIsActive = true;

			// Scheduled items are fetched again when the last fetch is over 30 minutes old, or
			// when SchedDate is missing or unparseable.
			bool bDoRefresh = false;

			string sSchedDate = Settings.GetString("SchedDate", "");
			if(!string.IsNullOrEmpty(sSchedDate))
			{
				DateTime dtSched;
				if(DateTime.TryParse(sSchedDate, out dtSched))
				{
					TimeSpan time = DateTime.Now.Subtract(dtSched);
					if(time.TotalMinutes > 30)
					{
						bDoRefresh = true;
					}
				}
				else
					bDoRefresh = true;
			}
			else
				bDoRefresh = true;
			
			
			if(bDoRefresh)
			{
				CheckForScheduledItems(this);
			}
			
			// An eventid extra names an event opened from an alarm, and that id is removed from
			// the comma-separated events setting. For example "3,8,12" with id 8 becomes "3,12",
			// and removing the only entry leaves "".
			long iEventID = Intent.GetLongExtra("eventid", -1);
			if(iEventID != -1)
			{
				List<string> scheduled = Settings.GetString("events","").Split(',').ToList();
				int iIndexOf = scheduled.IndexOf(iEventID.ToString());
				if(iIndexOf != -1)
				{
					scheduled.RemoveAt(iIndexOf);
					string scheduledString = "";
					if(scheduled.Count > 0)
					{
						scheduledString = string.Join(",", scheduled);
					}
					Settings.SetString("events",scheduledString);
				}
			}
			
			// Notifications are fetched on the first resume only; later resumes reuse the global
			// list.
			if(!bFirstRun)
			{
				bFirstRun = true;
				Norralor.Globals.GetNotifications();
			}
			
			if(Norralor.Globals.Notifications != null)
			{
				if(m_bMainScreenHTMLLoaded)
				{
					Android.Webkit.WebView webView = FindViewById<WebView> (Resource.Id.top_webView);
					if(webView != null)
					{
                        // The unread count is the number of notifications with no acknowledged
                        // date.
                        int currentNotificationCount =  Norralor.Globals.Notifications.Where(n => !n.DateAcknowledged.HasValue).Count();
                        webView.LoadUrl("javascript:setNotificationNumber(" + currentNotificationCount + ")");
					}
				}
			}
			
			// When there are several locations, GPS updates run while the screen is visible, and
			// OnPause pauses them.
			if(Norralor.Globals.Locations.All.Count > 1)
			{
				Norralor.Globals.GPSLocation.StartUpdates ();
							
				// While a location dialog or chooser is open, or after the closer-location check
				// has run once, the screen only rebuilds the drawer and widgets, passes the intent
				// on and returns.
				if(m_bLocationPopupDisplayed)
				{
					Android.Util.Log.Debug ("Norralor", "m_bLocationPopDisplayed section calling HandleGCMMessage();");
					((MyApp)(Application)).m_gcmUtility.HandleGCMMessage(Intent, false);
					m_drawerList.Adapter = new FlyoutAdapter (this);
					folio_android.Controls.WidgetAndMenuCreator.AddWidgetsToScrollView(this);
					return;
				}
				
				if(m_bCloserLocationWarningDisplayed)
				{
					Android.Util.Log.Debug ("Norralor", "m_bCloserLocationWarningDisplayed section calling HandleGCMMessage();");
					((MyApp)(Application)).m_gcmUtility.HandleGCMMessage(Intent, false);
					m_drawerList.Adapter = new FlyoutAdapter (this);
					folio_android.Controls.WidgetAndMenuCreator.AddWidgetsToScrollView(this);
					return;
				}
				else
				{
					m_bCloserLocationWarningDisplayed = true;
					
					// The user turns off the distance prompt with the Don't Show button, which
					// stores showCloser=false.
					bool bShowCloser = Cymetra.Settings.GetBool("showCloser", true);
					if(!bShowCloser)
					{
						
						Android.Util.Log.Debug ("Norralor", "bShowCloser section calling HandleGCMMessage();");
						((MyApp)(Application)).m_gcmUtility.HandleGCMMessage(Intent, false);
						m_drawerList.Adapter = new FlyoutAdapter (this);
						folio_android.Controls.WidgetAndMenuCreator.AddWidgetsToScrollView(this);
						return;
					}
					
					//Check for closer location now.
					LocationChangedArgs evt = Norralor.Globals.GPSLocation.GetLastKnownLocation();
					if(evt != null)
					{
					
						//Sort available locatons by distance
						Norralor.Models.Location[] locations = Norralor.Globals.Locations.All.ToArray();
						// Distances from the last fix to every location are computed and sorted
						// ascending, so locations[0] is the nearest.
						foreach(Norralor.Models.Location loc in locations)
						{
							loc.Distance = Math.Abs(LLocation.GetDistance(evt.Latitude, evt.Longitude, loc.Lat, loc.Lng));
						}
						locations = locations.OrderBy (o => o.Distance).ToArray();
									
						Norralor.Models.Location current = Norralor.Globals.Locations.Current;
						// The prompt appears only when the nearest location is not the current
						// one. In that case the drawer adapter is set by the dialog buttons, and
						// widgets are added in OnStart if the area is empty.
						if(!Norralor.Globals.Locations.Current.DTOLocation.Equals(locations[0].DTOLocation))
						{
							m_bLocationPopupDisplayed = true;
							View vw = LayoutInflater.Inflate(Resource.Layout.popup_location, null);
							AlertDialog.Builder dlgAlert = new AlertDialog.Builder (this);			
							dlgAlert.SetView (vw);
							// The dialog is not cancelable, so one of its three buttons must clear
							// m_bLocationPopupDisplayed.
							dlgAlert.SetCancelable (false);
						
							Dialog dlg = dlgAlert.Create ();
							
							vw.FindViewById<TextView>(Resource.Id.txtMessage).Text = string.Format("Your current location is set to {0} but you are closer to {1}. Would you like to change locations?\r\n\r\nYou may always change locations by selecting Locations from the menu in the upper left of the screen.", Norralor.Globals.Locations.Current.Title, locations[0].Title);
							
							vw.FindViewById<Button>(Resource.Id.btnOK).Click += (a, b) => {
									
								
								// Finds the nearest location's index in Locations.All, since
								// SetCurrentLocation takes an index.
								int index = 0;
								foreach(Norralor.Models.Location mod in Norralor.Globals.Locations.All)
								{
									if(mod.Id.Equals(locations[0].Id))
										break;
									index++;
								}
								
								Norralor.Globals.Locations.SetCurrentLocation(index);

								// Changing location rebuilds the widget area from scratch for the
								// new location's content.
								FindViewById<LinearLayout> (Resource.Id.scrollerInner).RemoveAllViews();
								GC.Collect();
								folio_android.Controls.WidgetAndMenuCreator.AddWidgetsToScrollView(this);
								m_drawerList.Adapter = new FlyoutAdapter (this);
								dlg.Dismiss ();
								m_bLocationPopupDisplayed = false;
							};
							
							vw.FindViewById<Button>(Resource.Id.btnNotThisTime).Click += (a, b) => {
								
								m_drawerList.Adapter = new FlyoutAdapter (this);
								dlg.Dismiss ();
								m_bLocationPopupDisplayed = false;
							};
							
							vw.FindViewById<Button>(Resource.Id.btnDontShow).Click += (a, b) => {
								
								m_drawerList.Adapter = new FlyoutAdapter (this);
								dlg.Dismiss ();
								Cymetra.Settings.SetBool("showCloser", false);
								m_bLocationPopupDisplayed = false;
							};
							
							dlg.Show();
						}
						else
						{
							m_drawerList.Adapter = new FlyoutAdapter (this);
						}
					}
					else
					{
						m_bLocationPopupDisplayed = false;
						
						m_drawerList.Adapter = new FlyoutAdapter (this);
					}
				}
			}
			else
			{
				// With a single location there are no distance checks; the menu and widgets are
				// built directly.
				m_drawerList.Adapter = new FlyoutAdapter (this);
				folio_android.Controls.WidgetAndMenuCreator.AddWidgetsToScrollView(this);
			}
			
			// Passes the current intent to the push-message handler; each early-return branch
			// above does the same before leaving.
			Android.Util.Log.Debug ("Norralor", "end of OnResume() calling HandleGCMMessage();");
			((MyApp)(Application)).m_gcmUtility.HandleGCMMessage(Intent, false);
	    }
		
		protected override void OnNewIntent (Intent intent)
		{
			base.OnNewIntent (intent);
			
			// Replacing Intent makes the newest launch intent the one that OnResume and the push
			// handler read.
			Intent = intent;
			
			Android.Util.Log.Debug ("Norralor", "OnNewIntent() calling HandleGCMMessage();");
			((MyApp)(Application)).m_gcmUtility.HandleGCMMessage(Intent, false);
		}
		
		/// <summary>
		/// Reads a size tag that the chosen layout resource puts on the title view, and records the
		/// layout type and size multiplier on the application. Small gives 0.75; large and xlarge
		/// give 2; any other tag, or no tag, leaves the earlier values.
		/// </summary>
		public void GetLayoutType()
		{
			LinearLayout titleLayout = FindViewById<LinearLayout> (Resource.Id.title);
			if (titleLayout != null) {
				string layoutTag = (string)titleLayout.Tag;
			
				if (layoutTag != null) {
					if (layoutTag.Equals ("layout-small")) 
					{
						((MyApp)Android.App.Application.Context).m_layoutType = MyApp.LayoutType.Small;
						((MyApp)Android.App.Application.Context).m_fLayoutMultiplier = 0.75f;
					}
					else if (layoutTag.Equals ("layout-large")) 
					{
						((MyApp)Android.App.Application.Context).m_layoutType = MyApp.LayoutType.Large;
						((MyApp)Android.App.Application.Context).m_fLayoutMultiplier = 2;
					}
					else if (layoutTag.Equals ("layout-xlarge")) 
					{
						((MyApp)Android.App.Application.Context).m_layoutType = MyApp.LayoutType.XLarge;
						((MyApp)Android.App.Application.Context).m_fLayoutMultiplier = 2;
					}
				}
			}
		}
		
		/// <summary>
		/// Returns false while the help overlay is visible, so the menu is not shown then.
		/// </summary>
		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			if(FindViewById(Resource.Id.help).Visibility == ViewStates.Visible)
				return false;
			
			// Items come from sections in Order and from each section's modules in list order.
			// Only modules with enabled=true are added, each using the hash code of its type as
			// the item id.
			List<Section> secs = AppManager.Content.Shell.Sections.OrderBy(o => o.Order).ToList();
			
			int icount = 0;
			for (int i = 0, l = secs.Count; i < l; i++)
			{
				Cyvetix.Folio.Api.Section sec = secs[i];
				for (int j = 0, l2 = sec.Modules.Count; j < l2; j++)
				{
					Module mod = sec.Modules[j];
					if (mod.Options.GetAsBool ("enabled", false))
					{
						var mi = menu.Add (0, mod.Type.GetHashCode(), icount++, mod.Title);
						int res = ModuleHelper.GetIconIDForModule(mod.Type);
						if(res != -1)
							mi.SetIcon(res);
					}
				}
			}
			
			// The Notifications entry is added only when the shell package key contains one of
			// these two names; Help and Settings are always added last.
			if(AppManager.Config.ShellPackageKey.Contains("ralraria") || AppManager.Config.ShellPackageKey.Contains("ralmeto"))
				menu.Add(0, "Notifications".GetHashCode(), icount++, "Notifications");
			menu.Add(0, "Help".GetHashCode(), icount++, "Help");
			menu.Add(0, "Settings".GetHashCode(), icount++, "Settings");
			
			return true;
		}
		
		/// <summary>
		/// Matches the item id against each module type's hash code in the same section order and
		/// starts the first match. If none matches, the fixed Settings, Help and Notifications ids
		/// are checked.
		/// </summary>
		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			List<Section> secs = AppManager.Content.Shell.Sections.OrderBy(o => o.Order).ToList();
			for (int i = 0, l = secs.Count; i < l; i++)
			{
				Cyvetix.Folio.Api.Section sec = secs[i];
				for (int j = 0, l2 = sec.Modules.Count; j < l2; j++)
				{
					if (sec.Modules[j].Type.GetHashCode () == item.ItemId)
					{
						WidgetAndMenuCreator.StartModule(this, sec.Modules[j]);
						return true;
					}
				}
			}
			
			if(item.ItemId == "Settings".GetHashCode())
			{
				StartActivityPerType(typeof (SettingsActivity));
			}
			
			if(item.ItemId == "Help".GetHashCode())
			{
				// Help restarts the overlay at its first screen, whether or not it was completed
				// before.
				FindViewById(Resource.Id.screenTop).Visibility = ViewStates.Visible;
				FindViewById(Resource.Id.screenEnd).Visibility = ViewStates.Gone;
				FindViewById(Resource.Id.help).Visibility = ViewStates.Visible;
			}
			
			if(item.ItemId == "Notifications".GetHashCode())
			{
				StartActivityPerType (typeof (NotificationsActivity));
			}
						
			return base.OnOptionsItemSelected (item);
		}
		
		/// <summary>
		/// Activities that report back to this screen start for a result with their ModuleReturnID
		/// so OnActivityResult can refresh; any other type starts plainly.
		/// </summary>
		public void StartActivityPerType(Type type)
		{
			if(type == typeof(SettingsActivity))
				StartActivityForResult (type, (int)ModuleReturnID.Settings);
			else if(type == typeof(SpecialsActivity))
				StartActivityForResult (type, (int)ModuleReturnID.Specials);
			else if(type == typeof(MenusActivity))
				StartActivityForResult (type, (int)ModuleReturnID.Menus);
			else if(type == typeof(CouponsActivity))
				StartActivityForResult (type, (int)ModuleReturnID.Coupons);
			else if(type == typeof(PunchcardsActivity))
				StartActivityForResult (type, (int)ModuleReturnID.Punchcards);
			else if(type == typeof(LocationsActivity))
				StartActivityForResult (type, (int)ModuleReturnID.Locations);
			else if(type == typeof(NotificationsActivity))
				StartActivityForResult (type, (int)ModuleReturnID.Notifications);
			else
				StartActivity (type);

		}
		
		/// <summary>
		/// Pairs with OnResume: it clears the active flag that DisplayModule checks and pauses GPS
		/// updates when several locations exist.
		/// </summary>
		protected override void OnPause ()
		{
			base.OnPause ();
 			
			((MyApp)Android.App.Application.Context).m_MainIsActive = false;
			
			if(Norralor.Globals.Locations.All.Count > 1)
			{
				Norralor.Globals.GPSLocation.PauseUpdates ();
			}	
	    }
		
		protected override void OnStart ()
		{
			base.OnStart ();
			m_bIsActive = true;
			
			if (!(MPackages.GetInstalledPackages (this).Count > 0))
				return;

			// Widgets are built here only when the area is empty, so returning from another screen
			// does not add them twice.
			if(FindViewById<LinearLayout> (Resource.Id.scrollerInner).ChildCount == 0)
				folio_android.Controls.WidgetAndMenuCreator.AddWidgetsToScrollView(this);
	    }
		
		protected override void OnStop ()
		{
			base.OnStop ();			
			m_bIsActive = false;
	    }
		
		/// <summary>
		/// When package content changes, the background, overlay colour, widgets and drawer are
		/// rebuilt on the main thread, and the release notes are checked for the new shell version.
		/// </summary>
		public override void Packages_UpdatesChanged (object sender, EventArgs e)
		{
			Cymetra.Threading.InvokeOnMainThread (() => {
				
				string sImageURL = Norralor.Globals.Dashboard.Options.GetAsFile ("background-image", "");
				if (sImageURL != null) {
					try {
						Bitmap bmp = BitmapFactory.DecodeFile (sImageURL);
						FindViewById<ImageView> (Resource.Id.ImageViewortho).SetImageBitmap (bmp);
						bmp.Dispose ();
					} catch (Exception ex)
					{
					}
				}
				
				FindViewById (Resource.Id.ImageHolder).SetBackgroundColor (Norralor.Resources.ColorHomeOverlay);
				
				FindViewById<LinearLayout> (Resource.Id.scrollerInner).RemoveAllViews();
				folio_android.Controls.WidgetAndMenuCreator.AddWidgetsToScrollView(this);


				m_drawerList.Adapter = new FlyoutAdapter (this);	
				DisplayReleaseNotes();
			});
		}
		
		/// <summary>
		/// Header rows do nothing and module rows start their module; other rows are matched by
		/// title to Settings, Notifications or Help.
		/// </summary>
		void MenuItemClicked (object sender, AdapterView.ItemClickEventArgs e)
		{
			Adapters.MyMenuItem mmi = ((FlyoutAdapter)m_drawerList.Adapter)[e.Position];
			if (mmi.IsHeader)
				return;
			
			//Close the menu
			m_drawerLayout.CloseDrawer (m_drawerList);
			
			if (mmi.IsModule)
			{
				WidgetAndMenuCreator.StartModule (this, mmi.module);
			}
			else
			{			
				if(mmi.Title.Equals ("Settings")){
					StartActivityForResult (typeof (SettingsActivity), (int)ModuleReturnID.Settings);
				}
				
				if(mmi.Title.Equals ("Notifications")){
					StartActivityForResult (typeof (NotificationsActivity), (int)ModuleReturnID.Notifications);						
				}
				
				if(mmi.Title.Equals ("Help"))
				{
					FindViewById(Resource.Id.screenTop).Visibility = ViewStates.Visible;
					FindViewById(Resource.Id.screenEnd).Visibility = ViewStates.Gone;
					
					FindViewById(Resource.Id.help).Visibility = ViewStates.Visible;
				}
			}
		}
		
		/// <summary>
		/// Back closes the innermost layer first: the popup web view, then the drawer, then the
		/// help overlay. Otherwise it leaves the activity.
		/// </summary>
		public override void OnBackPressed()
		{
			if(FindViewById<WebView>(Resource.Id.webviewpopup).Visibility == ViewStates.Visible)
			{
				FindViewById<WebView>(Resource.Id.webviewpopup).Visibility = ViewStates.Gone;
			}
			else if(m_drawerLayout.IsDrawerOpen(m_drawerList))
			{
				m_drawerLayout.CloseDrawer(m_drawerList);
			}
			else if(FindViewById(Resource.Id.help).Visibility == ViewStates.Visible)
			{
				// While help has never been completed, Back keeps the overlay up and does nothing
				// else.
				if(Cymetra.Settings.GetBool("help", false))
					FindViewById(Resource.Id.help).Visibility = ViewStates.Gone;						
			}
			else
				base.OnBackPressed();
		}
		
		/// <summary>
		/// Tapping the title closes the popup web view if it is shown, and otherwise toggles the
		/// drawer.
		/// </summary>
		void OnCaptionClicked (object sender, EventArgs e)
		{
			if(FindViewById<WebView>(Resource.Id.webviewpopup).Visibility == ViewStates.Visible)
			{
				FindViewById<WebView>(Resource.Id.webviewpopup).Visibility = ViewStates.Gone;
			}
			else if(m_drawerLayout.IsDrawerOpen(m_drawerList))
			{
				m_drawerLayout.CloseDrawer(m_drawerList);
			}
			else
				m_drawerLayout.OpenDrawer(m_drawerList);
		}
		
		/// <summary>
		/// Lets code off the UI thread start an activity by posting the start onto the UI thread.
		/// </summary>
		public void StartActivityWithURL(Intent intent)
		{
			RunOnUiThread(() => {
				StartActivity(intent);
			});
		}
		
		/// <summary>
		/// Shows a push message. With a module and the screen active, a Yes/No dialog offers to
		/// open the module; with the screen inactive, the module opens directly. A message with no
		/// module shows as an alert only while the screen is active and is otherwise dropped.
		/// </summary>
		public void DisplayModule(string sMessage, Module m, string sMessageID)
		{
			this.RunOnUiThread(() => {
				if(m != null)
				{
					if(((MyApp)Android.App.Application.Context).m_MainIsActive)
					{
						if(!m_bDisplayingGCMMessage)
						{
						
							m_bDisplayingGCMMessage = true;
							MessageBox.Confirm (Cyvetix.Folio.AppManager.Config.Options.GetAsString ("app-name", "").Replace("\\",""), sMessage + "\nTap Yes to check this out or No to stay here",
							(bOK)=> {
							m_bDisplayingGCMMessage = false;
							if(bOK)
							{
								WidgetAndMenuCreator.StartModule(this, m);
							}
							});
						}
					}
					else
						WidgetAndMenuCreator.StartModule (this, m);
				}
				else if(((MyApp)Android.App.Application.Context).m_MainIsActive && !m_bDisplayingGCMMessage)
				{
					m_bDisplayingGCMMessage = true;
					MessageBox.Alert(Cyvetix.Folio.AppManager.Config.Options.GetAsString ("app-name", "").Replace("\\",""),sMessage,
						(bOK)=> {m_bDisplayingGCMMessage = false;});
				}
			});
		}
		
		/// <summary>
		/// The home screen is not tied to a section, so this ISectionController member returns
		/// null.
		/// </summary>
		public Cyvetix.Folio.Api.Section Section
		{
			get{return null;}
		}
		
		protected override void OnActivityResult (int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);
			// A location change from the Locations screen rebuilds all widgets for the new
			// location.
			if(requestCode == (int)ModuleReturnID.Locations)
			{
				if(resultCode == Result.Ok)
				{
					FindViewById<LinearLayout> (Resource.Id.scrollerInner).RemoveAllViews();
					GC.Collect();
					folio_android.Controls.WidgetAndMenuCreator.AddWidgetsToScrollView(this);
				}
			}
			else if(requestCode == (int)ModuleReturnID.Punchcards)
			{
				if(resultCode == Result.Ok)
				{
					// Punchcard and coupon results refresh only the matching widgets already in
					// the scroll area.
					List<GenericModule> modules = ModuleHelper.FindLayoutModulesByType(
						FindViewById<LinearLayout> (Resource.Id.scrollerInner), "va-punchcards");
					foreach(PunchcardModule mod in modules)
					{
						mod.RefreshDisplay(mod.Module);
					}
				}
			}
			else if(requestCode == (int)ModuleReturnID.Coupons)
			{
				if(resultCode == Result.Ok)
				{
					List<GenericModule> modules = ModuleHelper.FindLayoutModulesByType(
						FindViewById<LinearLayout> (Resource.Id.scrollerInner), "va-coupons");
					foreach(GenericModule mod in modules)
					{
						((CouponModule)mod).RefreshDisplay();
					}
				}
			}
			else if(requestCode == (int)ModuleReturnID.Settings)
			{
				if(resultCode == Result.Ok)
				{
					if(resultCode == Result.Ok)
					{
						//Re get the punchcard points for this module
						LinearLayout scroller = FindViewById<LinearLayout> (Resource.Id.scrollerInner);
						Android.Views.View moduleLayout = ModuleHelper.FindLayoutModuleByID(scroller, "va-punchcards1");
						
						// After Settings returns OK, punch data is updated for every punchcard
						// module. Each widget is redrawn only when the update reports a change and
						// the widget is found.
						List<string> sIDs = ModuleHelper.GetModuleIDByType("va-punchcards");
						if(sIDs.Count > 0)
						{
							foreach(string sID in sIDs)
							{
								Norralor.Data.PunchcardPunches.ForModule(sID).Update(true, (bRefresh)=>{
									if(bRefresh)
									{
										PunchcardModule module = (PunchcardModule)ModuleHelper.FindLayoutModuleByID(scroller, sID);
										if(module != null)
										{
											module.RefreshDisplay(module.Module);
										}
									}
									
								});
							}
						}
					}
				}
			}
			else if(requestCode == (int)ModuleReturnID.Notifications)
			{
				if(resultCode == Result.Ok)
				{
					// The Notifications screen returns its chosen link in the intent's Action; a
					// missing intent or an empty Action does nothing.
					if(data == null)
						return;
					
					if(string.IsNullOrEmpty(data.Action))
						return;
				
					string sValue = data.Action;
					if(sValue.StartsWith("folio://"))
					{
						
						//We have an url to a module, so we're going to act like that.
						string[] urlParts = sValue.Substring(8).Split('/');
				
						if(urlParts.Length > 1 && urlParts[0].Equals("modules"))
						{
							//This is going to be something like 'locations123', so we need to parse.
							string sModuleId = urlParts[1];
							if(sModuleId.StartsWith("location"))
								sModuleId = "va-locations1";
							
							// The module is looked up by id first and then by type, both
							// lowercased; if neither matches, nothing opens.
							Module mod = Cyvetix.Folio.AppManager.Content.Shell.Modules.FirstOrDefault (p => p.Id.Equals (sModuleId.ToLower()));
							if(mod == null)
							{
								//Try to find the module by type.
								mod = Cyvetix.Folio.AppManager.Content.Shell.Modules.FirstOrDefault (p => p.Type.Equals (sModuleId.ToLower()));
							}
							
							if(mod != null)
							{
								WidgetAndMenuCreator.StartModule(this, mod);						
							}
						}
					}
					else if(sValue.ToLower().StartsWith("http://") || sValue.ToLower().StartsWith("https://"))
					{
						// Web links open in the app's internal browser.
						IntBrowser.CreateInternalBrowser(this, sValue);
					}
				}
			}
			else if(requestCode == (int)ModuleReturnID.LocationMap)
			{
				// Returning from the first-run location chooser, whatever the result, clears the
				// popup flag and rebuilds the widgets and drawer, then shows help if it is not yet
				// completed.
				m_bLocationPopupDisplayed = false;
				FindViewById<LinearLayout> (Resource.Id.scrollerInner).RemoveAllViews();
				folio_android.Controls.WidgetAndMenuCreator.AddWidgetsToScrollView(this);
				m_drawerList.Adapter = new FlyoutAdapter (this);
				if(!Cymetra.Settings.GetBool("help", false))
					FindViewById(Resource.Id.help).Visibility = ViewStates.Visible;
			}
		}
	}
}
