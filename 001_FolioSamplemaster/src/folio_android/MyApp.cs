/*
 * Holds process-wide Android application state: display metrics and screen size measured once at
 * start-up, references and flags read by other components, and a Google Analytics tracker that
 * reports unhandled exceptions. OnCreate must run before the exception handler fires, because the
 * handler reads ScreenWidth, ScreenHeight and m_tracker. AppController maps each module key to a
 * factory lambda that builds the activity for that module.
 */
using Android.OS;
using Android.App;
using System;
using Android.Runtime;
using Android.Views;
using System.Collections.Generic;
using FolioApp = Norralor.Globals;
using folio_android.GCM;
using Com.Google.Analytics.Tracking.Android;
using Android.Util;

namespace folio_android {

	[global::Android.App.Application(Icon = "@drawable/icon")]
    public class MyApp : Application
    {
        public Display m_display;
        public DisplayMetrics m_metrics;
		/// <summary>
		/// HandleRegistration in MyIntentService forwards a new GCM registration id only while this
		/// reference is non-null.
		/// </summary>
		public folio_android.Activities.Main m_MainActivity;
		public bool m_MainIsActive;
		public float m_fLayoutMultiplier = 1.0f;
		
		public enum LayoutType {
			Small = 0,
			Normal,
			Large,
			XLarge
		}
		public LayoutType m_layoutType = LayoutType.Normal;

		public GCMUtility m_gcmUtility;

		public int ScreenWidth;
		public int ScreenHeight;

		/// Magic Number
		public int iLastNotificationCount = 0;

		/// <summary>
		/// MyIntentService.HandleMessage reads this to choose between passing a push message to the
		/// GCM utility and posting a tray notification.
		/// </summary>
		public bool ActivityVisible = false;

		public object notificationLock = new object();
		public string m_displayName = "";

		/// <summary>
		/// This (IntPtr, JniHandleOwnership) constructor lets the runtime build the managed wrapper
		/// when Android instantiates the application object.
		/// </summary>
		public MyApp(IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) {
		}

		public bool _bIsLoyalTree = false;
		public bool _bShowLoyalTreeButtons = false;

        #region :code: Google Analytics
        public Com.Google.Analytics.Tracking.Android.GoogleAnalytics m_ga;
		public Com.Google.Analytics.Tracking.Android.Tracker m_tracker;
        #endregion

        public override void OnCreate () {
			base.OnCreate ();

            #region :code: Google Analytics
			m_ga = GoogleAnalytics.GetInstance (this);
			m_tracker = m_ga.GetTracker ("UA-XXXXXXXX-X");
			#endregion

			// From here on, every unhandled exception raised through the Android runtime is
			// reported by App_UnhandledExceptionHandler. Dispose removes the subscription.
			AndroidEnvironment.UnhandledExceptionRaiser += App_UnhandledExceptionHandler;

			IWindowManager iWindowManager = GetSystemService(Android.Content.Context.WindowService).JavaCast<IWindowManager>();
			m_display = iWindowManager.DefaultDisplay;
			m_metrics = new DisplayMetrics();
			// GetMetrics fills the empty DisplayMetrics object in place from the default display.
			m_display.GetMetrics (m_metrics);

			/// GCM Util Instance
			m_gcmUtility = new GCMUtility (this);

			/// Get the screen dimensions
			try {
				// GetSize writes the size into the Point. If it throws, the older Width and Height
				// properties of the display are used instead.
				Android.Graphics.Point size = new Android.Graphics.Point();
				m_display.GetSize (size);

				ScreenWidth = size.X;
				ScreenHeight = size.Y;
			}
			catch (Exception ex) {
				ScreenWidth = m_display.Width;
				ScreenHeight = m_display.Height;
			}
		}
			
		public EventHandler<NotificationData> NotificationReceived;

		/// <summary>
		/// Logs the exception, then sends it as a single analytics hit. Keys are analytics field
		/// names: &amp;t sets the hit type to "exception", &amp;exd holds the message plus a stack
		/// trace whose newlines become " ~ " so it fits in one field, &amp;exf "true" marks the
		/// exception fatal, &amp;aid, &amp;an and &amp;av identify the app, and &amp;sr is the
		/// resolution, for example "1080x1920".
		/// </summary>
		public void App_UnhandledExceptionHandler(object sender, RaiseThrowableEventArgs e) {
			System.Console.WriteLine ("Unhandled exception:" + e.Exception.Message + (e.Exception.InnerException != null ? e.Exception.InnerException.Message : "") + "\r\n" + e.Exception.StackTrace);

			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add ("&t", "exception");
			dictionary.Add ("&exd", e.Exception.Message + " ~ " + e.Exception.StackTrace.Replace ("\n", " ~ "));
			dictionary.Add ("&dt", e.Exception.Message);
			dictionary.Add ("&exf", "true");

			string identifier = FolioApp.m_config.ShellPackageKey;
			dictionary.Add ("&aid", identifier);

			string title = FolioApp.Shell.Title;
			dictionary.Add ("&an", title);

			string codeVersion = FolioApp.m_config.Options.GetAsString ("code-version", "");
			dictionary.Add ("&av", codeVersion);

			dictionary.Add ("&sr", ScreenWidth.ToString() + "x" + ScreenHeight.ToString());

			dictionary.Add ("AppUID", FolioApp.m_config.Options.GetAsString ("app-version", ""));

			m_tracker.Send (dictionary);
		}

		protected override void Dispose(bool disposing) {
			// Unsubscribing here stops the static raiser from calling into a disposed instance.
			AndroidEnvironment.UnhandledExceptionRaiser -= App_UnhandledExceptionHandler;

			base.Dispose (disposing);
		}
    }

    /// <summary>
    /// Registers each module key with a definition whose lambda creates the matching activity for a
    /// given module. Only the locations activity receives an extra false argument.
    /// </summary>
    class AppController : Cyvetix.Folio.Controllers.AppController
	{
		public override void OnLoadModuleDefinitions()
		{
			Cyvetix.Folio.AppManager.Modules.Add("va-menu", new Norralor.Modules.MenusDefinition(module => new folio_android.Activities.MenusActivity(module)));
			Cyvetix.Folio.AppManager.Modules.Add("va-events", new Norralor.Modules.EventsDefinition (module => new folio_android.Activities.EventsActivity (module)));
			Cyvetix.Folio.AppManager.Modules.Add("va-locations", new Norralor.Modules.LocationsDefinition (module => new folio_android.Activities.LocationsActivity (module, false)));
			Cyvetix.Folio.AppManager.Modules.Add("va-coupons", new Norralor.Modules.CouponsDefinition(module => new folio_android.Activities.CouponsActivity(module)));
			Cyvetix.Folio.AppManager.Modules.Add("va-specials", new Norralor.Modules.SpecialsDefinition(module => new folio_android.Activities.SpecialsActivity(module)));
			Cyvetix.Folio.AppManager.Modules.Add("va-punchcards", new Norralor.Modules.PunchcardsDefinition(module => new folio_android.Activities.PunchcardsActivity(module)));
			Cyvetix.Folio.AppManager.Modules.Add("va-images", new Norralor.Modules.ImagesDefinition(module => new folio_android.Activities.ImagesActivity(module)));
			Cyvetix.Folio.AppManager.Modules.Add("va-lists", new Norralor.Modules.ListsDefinition(module => new folio_android.Activities.ListActivity(module)));
			Cyvetix.Folio.AppManager.Modules.Add("va-html", new Norralor.Modules.HtmlDefinition(module => new folio_android.Activities.HtmlActivity(module)));
			Cyvetix.Folio.AppManager.Modules.Add("va-url", new Norralor.Modules.UrlDefinition(module => new folio_android.Activities.UrlActivity(module)));
			Cyvetix.Folio.AppManager.Modules.Add("va-products", new Norralor.Modules.ProductsDefinition(module => new folio_android.Activities.ProductsActivity(module)));
			Cyvetix.Folio.AppManager.Modules.Add("va-services", new Norralor.Modules.ServicesDefinition(module => new folio_android.Activities.ServicesActivity(module)));
		}

		/// <summary>
		/// URL navigation is ignored, and no current view is reported.
		/// </summary>
		public override void OnNavigate(Uri url)
		{
		}

		public override object CurrentView
		{
			get { return null; }
		}
	}

}
