/*
 * The Locations screen of a module, showing one location's map in a WebView above a panel with its
 * address, amenities, contacts or opening hours, and letting the user pick another location.
 * OnCreate works out m_iOrdinal from settings and the "Ordinal" extra: -1 means the app's current
 * location, any other value is an index into Locations.All. DisplayCurrentLocation resolves the
 * location, sets up the map page with a JSLocationClass that reads the same ordinal, and inflates
 * the panel chosen by m_currentInfo. The map picker (LocationMapActivity) returns an "ordinal"
 * extra to OnActivityResult, and ReturnFromActivity or the "use location" link commit the choice
 * with Locations.SetCurrentLocation before finishing with Ok or Canceled.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Net;
using Android.Util;

using Cymetra;
using Norralor.Models;
using Cyvetix.Folio.Api;
using Android.Webkit;

using Java.Interop;
using Java.Lang;
using Android.Graphics;
using Android.Graphics.Drawables;
using Norralor;
using Android.Locations;

namespace folio_android.Activities {
	using static Norralor.Globals;

    /// <summary>
    /// Forwards WebView load errors to the base handler and adds nothing of its own.
    /// </summary>
    public class LocWebViewClient : WebViewClient {
        public override void OnReceivedError (WebView view, ClientError errorCode, string description, string failingUrl){
            base.OnReceivedError (view, errorCode, description, failingUrl);
        }
    }

	/// <summary>
	/// Registered on the map WebView under the name "JSLocationClass", so the script in map.html
	/// can ask for the coordinates of the shown location and report when it has finished loading.
	/// The WebView calls these methods off the UI thread, so any view change has to be posted to
	/// the activity.
	/// </summary>
	class JSLocationClass : Java.Lang.Object
	{
        private TextView m_tvMapStatus;
        private Activity m_a;
        /// <summary>
        /// Uses the same rule as the activity's field: a negative value or one past the last index
        /// means Locations.Current, otherwise Locations.All[m_iOrdinal]. With three locations, 5
        /// gives Current and 2 gives All[2].
        /// </summary>
        int m_iOrdinal = -1;

        public JSLocationClass (Activity context, TextView tvMapStatus, int iOrdinal) {
            m_iOrdinal = iOrdinal;
            m_a = context;
            m_tvMapStatus = tvMapStatus;
        }

        /// <summary>
        /// Constructor the Java bridge needs to wrap an existing Java-side instance.
        /// </summary>
        public JSLocationClass (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) {
        }

        /// <summary>
        /// The Export name is the method name the script calls. The value is formatted with the
        /// invariant culture, so the page always gets a '.' decimal point, for example "40.5" and
        /// never "40,5", whatever the device's locale.
        /// </summary>
        [Export("getlatitude")]
        [Android.Webkit.JavascriptInterface()]
        public string getlatitude() {
            Norralor.Models.Location l = null;
            if (m_iOrdinal < 0) {
                l = Locations.Current;
            } else {
                if (m_iOrdinal > Locations.All.Count-1) {
                    l = Locations.Current;
                } else {
                    l = Locations.All[m_iOrdinal];
                }
            }

            return l.Lat.ToString (System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Resolves the location by the same ordinal rule as getlatitude and formats it the same
        /// way, so the page always gets both coordinates of one location.
        /// </summary>
        [Export("getlongitude")]
        [Android.Webkit.JavascriptInterface()]
        public string getlongitude (){
            Norralor.Models.Location l = null;
            if (m_iOrdinal < 0) {
                l = Locations.Current;
            } else {
                if (m_iOrdinal > Locations.All.Count-1) {
                    l = Locations.Current;
                } else {
                    l = Locations.All[m_iOrdinal];
                }
            }

            return l.Lng.ToString (System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Called by the map page once it has loaded. It hides the status label that
        /// DisplayCurrentLocation shows before LoadUrl, and the change goes through RunOnUiThread
        /// because this runs on a bridge thread.
        /// </summary>
        [Export("doneloading")]
        [Android.Webkit.JavascriptInterface()]
        public void doneloading () {
           if (m_tvMapStatus != null) {
               m_a.RunOnUiThread (() => { m_tvMapStatus.Visibility = ViewStates.Gone; });
           }
        }


	}

	/// <summary>
	/// Runs in portrait only with the splash theme. It also listens for dialog cancellation so that
	/// it can reload the map.
	/// </summary>
	[Activity (Label = "Locations", Theme="@style/Theme.Splash", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]			
	public class LocationsActivity : BaseModuleViewController, IDialogInterfaceOnCancelListener
	{
		/// <summary>
		/// The alternate-locations list. Its adapter maps list positions to indexes in
		/// Locations.All.
		/// </summary>
		ListView _listView;
		/// <summary>
		/// Id of Locations.Current when the screen opened. ReturnFromActivity compares the tapped
		/// location against it to decide between Ok and Canceled.
		/// </summary>
		string m_sCurrentLocation = "";
		/// <summary>
		/// Index in Locations.All of the list item the user tapped; it stays -1 until a tap.
		/// </summary>
		int m_iLastSelectedPosition = -1;
		/// <summary>
		/// Selects which panel DisplayCurrentLocation inflates; each tab button sets it before
		/// redrawing.
		/// </summary>
		CurrentInfo m_currentInfo;
		/// <summary>
		/// The chrome client of the map WebView. A new one is created every time
		/// DisplayCurrentLocation sets up the map.
		/// </summary>
		private MyWebChromeClient m_client;
        /// <summary>
        /// Set only by the module constructor. OnCreate reads the same value from the "CanExit"
        /// setting.
        /// </summary>
        private bool? m_bCanExit;
        /// <summary>
        /// Set once the use-location and another-location click handlers are attached, so
        /// OnActivityResult does not attach them a second time after OnCreate already has.
        /// </summary>
        private bool bClickSet;

        /// <summary>
        /// The location this screen shows: -1 for Locations.Current, otherwise an index into
        /// Locations.All (values past the end also fall back to Current).
        /// </summary>
        int m_iOrdinal = -1;

        /// <summary>
        /// Used when Android creates the activity from an intent.
        /// </summary>
        public LocationsActivity (){
        }

        /// <summary>
        /// Saves the flag in settings, where OnCreate of the instance Android starts can read it.
        /// "CanExitSet" marks the value as waiting to be read once.
        /// </summary>
        public LocationsActivity (Module module, bool bCanExit) : base (module) {
            m_bCanExit = bCanExit;
            Settings.SetBool ("CanExitSet", true);
            Settings.SetBool ("CanExit", bCanExit);
        }

		protected override void OnCreate (Bundle bundle)
        {
            // The current Id is captured before anything can change the selection, so
            // ReturnFromActivity can tell a real change from a re-pick of the same location.
            if (Locations.Current != null) {
                m_sCurrentLocation = Locations.Current.Id;
            } else {
                m_sCurrentLocation = "";
            }

			OnCreate (bundle, Resource.Layout.ActivityMain, null, Resource.Drawable.title_locations, false, false);

            // Applies only before a first location has ever been picked and while a CanExit value
            // is waiting. The value is copied into the intent and the flag is cleared so that it
            // is read only once. When exiting is not allowed, the first location (ordinal 0) is
            // shown with its use-location panel.
            if (!Settings.GetBool ("FirstLocationPicked", false) && Settings.GetBool ("CanExitSet", false)) {
                Intent.PutExtra ("CanExit", Settings.GetBool ("CanExit", false));
                Settings.SetBool ("CanExitSet", false);
                if (!Settings.GetBool ("CanExit", false)) {
                    m_iOrdinal = 0;
                }
            }

            // An "Ordinal" extra, when present, overrides the value above. It must be a decimal
            // integer string, because int.Parse throws on anything else.
            string sOrdinal = Intent.GetStringExtra ("Ordinal");
            if (!string.IsNullOrEmpty (sOrdinal)) {
                m_iOrdinal = int.Parse (sOrdinal);
            }

            FindViewById<Button> (Resource.Id.btnAddress).Click += new EventHandler (btnAddress_Click);
			FindViewById<Button> (Resource.Id.btnInfo).Click += new EventHandler (btnInfo_Click);
			FindViewById<Button> (Resource.Id.btnContact).Click += new EventHandler (btnContact_Click);
			FindViewById<Button> (Resource.Id.btnHours).Click += new EventHandler (btnHours_Click);

            // With no ordinal, the current-location wrapper is shown and a tap on it opens the map
            // picker. With an ordinal, the selected-location wrapper is shown, with links to use
            // that location or to pick another one.
            if (m_iOrdinal < 0) {
                FindViewById<RelativeLayout> (Resource.Id.rlCurrentLocationWrapper).Visibility = ViewStates.Visible;
                FindViewById<RelativeLayout> (Resource.Id.rlSelectedLocationWrapper).Visibility = ViewStates.Invisible;
                FindViewById<RelativeLayout> (Resource.Id.rlCurrentLocationWrapper).Click += new EventHandler (rlCurrentLocation_Click);
                FindViewById (Resource.Id.rlCurrentLocationWrapper).SetBackgroundColor (Norralor.Resources.ColorSelectorBackground);
            } else {
                FindViewById<RelativeLayout> (Resource.Id.rlCurrentLocationWrapper).Visibility = ViewStates.Invisible;
                FindViewById<RelativeLayout> (Resource.Id.rlSelectedLocationWrapper).Visibility = ViewStates.Visible;
                FindViewById<TextView> (Resource.Id.tvLocSUseLocation).Click += new EventHandler (tvUseLocation_Click);
                FindViewById<TextView> (Resource.Id.tvLocSAnotherLocation).Click += new EventHandler (tvAnotherLocation_Click);
                bClickSet = true;
                FindViewById (Resource.Id.rlSelectedLocationWrapper).SetBackgroundColor (Norralor.Resources.ColorSelectorBackground);
            }

            FindViewById (Resource.Id.svInfoWrapper).SetBackgroundColor (Norralor.Resources.ColorSelectorBackground);
            // The on-screen back control ends the screen the same way as the hardware back key.
            FindViewById (Resource.Id.rlNavBack).Click += delegate {
                ReturnFromActivity ();
            };

            // Drawable background for Location labels on map
            GradientDrawable drawable = new GradientDrawable ();
            // Alpha 128 of 255 gives a half-transparent black, rounded 6 px behind the map status
            // text.
            drawable.SetColor ( Android.Graphics.Color.Argb (128, 0, 0, 0));
            drawable.SetCornerRadius (6f);
            FindViewById<TextView> (Resource.Id.tvMapStatus).SetBackgroundDrawable ( drawable);

            if (m_client != null) {
                m_client.ActivityIsActive = true;
            }
            // Records the visit to this screen with the app's action logging.
            Logging.LogAction (LoggingActionEnum.LocationsView, "");

            // Redraws the map and the panel; passing -1 lets m_iOrdinal, chosen above, decide
            // which location is shown.
            DisplayCurrentLocation (true, -1);

            // On the very first visit the map picker opens at once. The flag is saved before the
            // picker starts, so backing out of it does not reopen it on a later visit. Its result
            // comes back in OnActivityResult under the LocationMap request code.
            if (!Settings.GetBool ("FirstLocationPicked", false)) {
                Settings.SetBool ("FirstLocationPicked", true);
                Android.Content.Intent intent = new Android.Content.Intent (this, typeof (LocationMapActivity));
                intent.PutExtra ("CanExit", true);
                StartActivityForResult (intent, (int)ModuleReturnID.LocationMap);
            }
        }

		/// <summary>
		/// Handler for package update events; it reruns OnLoadItems.
		/// </summary>
		public void Packages_UpdatesChanged (object sender, EventArgs e){
			OnLoadItems ();
		}

		/// <summary>
		/// Ends the screen and tells the caller whether the current location changed. For example,
		/// with current Id "1", tapping the list item at index 2 whose Id is "3" calls
		/// SetCurrentLocation(2) and returns Ok, while tapping the item with Id "1" returns
		/// Canceled. With no tap and no current location, index 0 becomes current but the result is
		/// still Canceled.
		/// </summary>
		private void ReturnFromActivity()
		{
			if (m_iLastSelectedPosition != -1) {
				
				if (Locations.All[m_iLastSelectedPosition].Id != m_sCurrentLocation) {
					Locations.SetCurrentLocation (m_iLastSelectedPosition);
					SetResult (Android.App.Result.Ok);
				} else {
					SetResult (Android.App.Result.Canceled);
				}

			} else {

                if (Locations.Current == null) {
                    Locations.SetCurrentLocation (0);   // Pick first location
                }

				SetResult (Android.App.Result.Canceled);
			}

            // Clearing the flag stops the map page's script dialogs from appearing once the screen
            // is finishing.
            if (m_client != null) {
                m_client.ActivityIsActive = false;
            }

			Finish ();
		}

		public override void OnBackPressed ()
		{
			ReturnFromActivity ();
		}

		/// <summary>
		/// Each tab button only switches the panel; it passes false so the map page is not
		/// reloaded.
		/// </summary>
		private void btnAddress_Click(object sender, EventArgs e)
		{
			m_currentInfo = CurrentInfo.Address;
			DisplayCurrentLocation (false, -1);
		}

		private void btnInfo_Click(object sender, EventArgs e)
		{
			m_currentInfo = CurrentInfo.Info;	
			DisplayCurrentLocation (false, -1);
		}

		private void btnContact_Click(object sender, EventArgs e)
		{
			m_currentInfo = CurrentInfo.Contact;	
			DisplayCurrentLocation (false, -1);
		}

		private void btnHours_Click(object sender, EventArgs e)
		{
			m_currentInfo = CurrentInfo.Hours;	
			DisplayCurrentLocation (false, -1);
		}

		/// <summary>
		/// The menu key opens the map picker, through the same path as a tap on the
		/// current-location row. Returning false means no options menu is shown.
		/// </summary>
		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			rlCurrentLocation_Click (null, null);
			return false;
		}

		/// <summary>
		/// When a dialog shown over this screen is cancelled, the status label is shown again and
		/// the map page reloaded; doneloading hides the label once the page finishes.
		/// </summary>
		public void OnCancel (IDialogInterface dialog)
		{
            FindViewById (Resource.Id.tvMapStatus).Visibility = ViewStates.Visible;
            FindViewById<WebView> (Resource.Id.wLocationMap).Reload ();
		}

        /// <summary>
        /// Makes the shown location (m_iOrdinal) the app's current one and returns Ok at once.
        /// </summary>
        private void tvUseLocation_Click(object sender, EventArgs e) {
            Norralor.Globals.Locations.SetCurrentLocation (m_iOrdinal);
            SetResult (Android.App.Result.Ok);
            Finish ();
        }

        private void tvAnotherLocation_Click (object sender, EventArgs e) {
            Android.Content.Intent intent = new Android.Content.Intent (this, typeof(LocationMapActivity));
            intent.PutExtra ("CanExit", true);
            StartActivityForResult (intent, (int)ModuleReturnID.LocationMap);
        }


		/// <summary>
		/// Ignored while the current-location row is invisible, so a hidden row, or the menu key
		/// calling this method, does not open the picker.
		/// </summary>
		private void rlCurrentLocation_Click (object sender, EventArgs e){
            if (FindViewById (Resource.Id.rlCurrentLocation).Visibility == ViewStates.Invisible) {
                return;
            }

            Android.Content.Intent intent = new Android.Content.Intent (this, typeof(LocationMapActivity));
            intent.PutExtra ("CanExit", true);
            StartActivityForResult (intent, (int)ModuleReturnID.LocationMap);
        }

        /// <summary>
        /// Only a successful pick from the map picker is handled, and it carries the Locations.All
        /// index in the int extra "ordinal". m_iOrdinal is set before DisplayCurrentLocation runs,
        /// so the JSLocationClass built there reads the new index. A later "use location" tap then
        /// commits that same index; for example, a pick of 2 makes index 2 current.
        /// </summary>
        protected override void OnActivityResult (int requestCode, Result resultCode, Android.Content.Intent data) {
            base.OnActivityResult (requestCode, resultCode, data);
            if (requestCode == (int)ModuleReturnID.LocationMap && resultCode == Android.App.Result.Ok) {
                int iOrdinal = data.Extras.GetInt ("ordinal");
                m_iOrdinal = iOrdinal;
                DisplayCurrentLocation (true, iOrdinal);

                FindViewById<RelativeLayout> (Resource.Id.rlCurrentLocationWrapper).Visibility = ViewStates.Invisible;
                FindViewById<RelativeLayout> (Resource.Id.rlSelectedLocationWrapper).Visibility = ViewStates.Visible;
                // The handlers may already be attached by OnCreate, and adding them again would
                // make one tap run each handler twice.
                if (!bClickSet) {
                    bClickSet = true;
                    FindViewById<TextView> (Resource.Id.tvLocSUseLocation).Click += new EventHandler (tvUseLocation_Click);
                    FindViewById<TextView> (Resource.Id.tvLocSAnotherLocation).Click += new EventHandler (tvAnotherLocation_Click);
                }
                FindViewById (Resource.Id.rlSelectedLocationWrapper).SetBackgroundColor (Norralor.Resources.ColorSelectorBackground);
            }
        }

		/// <summary>
		/// Reads the module's items as locations. If that throws, the screen ends with Canceled.
		/// </summary>
		public override void OnLoadItems ()
		{
			List<Norralor.Models.Location> locations = null;

			try {
                locations = Module.GetTypedItems2<Norralor.Models.Location> ();
			} catch (System.Exception) {
                SetResult (Android.App.Result.Canceled);
                Finish ();
				return;
			}

			_listView = FindViewById<ListView> (Resource.Id.lvLocationAlt);
			_listView.ItemClick += new EventHandler<Android.Widget.AdapterView.ItemClickEventArgs> (location_itemClick);

			// With fewer than two locations there is nothing to switch to, so the current-location
			// row is removed and both the panel wrapper and the list are laid out below the info
			// wrapper.
			if (locations.Count < 2) {
				FindViewById (Resource.Id.rlCurrentLocationWrapper).Visibility = ViewStates.Gone;

				// Bring the ScrollView just below the divider
                RelativeLayout.LayoutParams p = new RelativeLayout.LayoutParams (RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
				p.AddRule (LayoutRules.Below, Resource.Id.svInfoWrapper);
				FindViewById (Resource.Id.rlLocationWrapper).LayoutParameters = p;

                p = new RelativeLayout.LayoutParams (RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
                p.AddRule (LayoutRules.Below, Resource.Id.svInfoWrapper);
				FindViewById (Resource.Id.lvLocationAlt).LayoutParameters = p;
			}
		}

		/// <summary>
		/// The adapter turns the tapped list position into an index in Locations.All. The screen
		/// then closes at once, and ReturnFromActivity decides between Ok and Canceled.
		/// </summary>
		public void location_itemClick( object sender, Android.Widget.AdapterView.ItemClickEventArgs  e )
		{
                var adapter = _listView.Adapter as Adapters.LocationAdapter;
                m_iLastSelectedPosition = adapter.GetDataLocationOffset (e.Position);
                ReturnFromActivity ();
		}

        /// <summary>
        /// Display selected location information on page
        /// </summary>
        /// <param name="bRedrawMap">Redraw map if true</param>
        /// <param name="iOrdinal">Location list position.  -1 is Current Location</param>
		public void DisplayCurrentLocation ( bool bRedrawMap, int iOrdinal ) {
            // An explicit iOrdinal of 0 or more wins. Otherwise m_iOrdinal applies by the same
            // rule as JSLocationClass. For example, iOrdinal -1 with m_iOrdinal 1 and three
            // locations gives All[1], and m_iOrdinal 4 gives Locations.Current.
            Norralor.Models.Location l = null;
            if (iOrdinal >= 0) {
                l = Locations.All[iOrdinal];
            } else {
                if (m_iOrdinal < 0) {
                    l = Locations.Current;
                } else {
                    if (m_iOrdinal > Locations.All.Count - 1) {
                        l = Locations.Current;
                    } else {
                        l = Locations.All[m_iOrdinal];
                    }
                }
            }

            // A hidden location gets no map, and the info area moves up under the navigation bar.
            // Otherwise the map is shown and the info area is centred vertically.
            if (l != null && l.HideLocation) {
                FindViewById (Resource.Id.rlMapWrapper).Visibility = ViewStates.Gone;

                // Bring the ScrollView just below the divider
                RelativeLayout.LayoutParams p = new RelativeLayout.LayoutParams (RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
                p.AddRule (LayoutRules.Below, Resource.Id.rlNavBack);
                FindViewById (Resource.Id.svInfoWrapper).LayoutParameters = p;
            } else {
                FindViewById (Resource.Id.rlMapWrapper).Visibility = ViewStates.Visible;

                // Bring the ScrollView just below the map
                RelativeLayout.LayoutParams p = new RelativeLayout.LayoutParams (RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
                p.AddRule (LayoutRules.CenterVertical);
                FindViewById (Resource.Id.svInfoWrapper).LayoutParameters = p;
            }

            // The WebView is set up again on every call: a software layer, a plain WebViewClient,
            // a fresh chrome client that replaces m_client, JavaScript on, and a JSLocationClass
            // built with m_iOrdinal. The page therefore reads the location by m_iOrdinal, not by
            // the iOrdinal argument.
            if (l != null && !l.HideLocation) {              
                 folio_android.Utility.ReflectionUtil.SetSoftwareLayer (FindViewById (Resource.Id.wLocationMap));
                FindViewById<WebView> (Resource.Id.wLocationMap).SetWebViewClient (new WebViewClient ());
                m_client = new MyWebChromeClient (this);
                FindViewById<WebView> (Resource.Id.wLocationMap).SetWebChromeClient (m_client);
                FindViewById<WebView> (Resource.Id.wLocationMap).Settings.JavaScriptEnabled = true;
                FindViewById<WebView> (Resource.Id.wLocationMap).AddJavascriptInterface (new JSLocationClass (this, FindViewById<TextView> (Resource.Id.tvMapStatus), m_iOrdinal), "JSLocationClass");
            }

            // With no location the layout above is kept and the panel is left as it was.
            if (l == null) {
                return;
            }

            // The page is loaded from the app's assets only when a redraw is asked for, and the
            // status label stays visible until the page calls doneloading.
            if (l.HideLocation == false) {
                if (bRedrawMap) {
                    FindViewById (Resource.Id.tvMapStatus).Visibility = ViewStates.Visible;
                    FindViewById<WebView> (Resource.Id.wLocationMap).LoadUrl ("file:///android_asset/map.html");
                }
            }

			// The Info tab appears only when the location's amenities are meant to be displayed.
			if (l.Info.Amenities.DisplayAmenities == true) {
                FindViewById (Resource.Id.btnInfo).Visibility = ViewStates.Visible;
            } else {
                FindViewById (Resource.Id.btnInfo).Visibility = ViewStates.Gone;
            }

			LayoutInflater inflater = (LayoutInflater)GetSystemService (Context.LayoutInflaterService);
			View vInfo = null;

			// Every tab background is cleared; the chosen tab is then given alpha 64 black below,
			// which marks it as selected.
			FindViewById (Resource.Id.btnAddress).SetBackgroundColor ( Android.Graphics.Color.Argb (0, 0, 0, 0));
			FindViewById (Resource.Id.btnInfo).SetBackgroundColor ( Android.Graphics.Color.Argb (0, 0, 0, 0));
			FindViewById (Resource.Id.btnContact).SetBackgroundColor ( Android.Graphics.Color.Argb (0, 0, 0, 0));
			FindViewById (Resource.Id.btnHours).SetBackgroundColor ( Android.Graphics.Color.Argb (0, 0, 0, 0));

            // Address
			if (m_currentInfo == CurrentInfo.Address) {

				// In the name, the markup line breaks ("<br />") become real line breaks.
				vInfo = inflater.Inflate ( Resource.Layout.ViewInfoAddress, null);

				vInfo.FindViewById (Resource.Id.llInfoAddressAddress).Visibility = ViewStates.Visible;
				vInfo.FindViewById (Resource.Id.llInfoAddressCityStateZip).Visibility = ViewStates.Visible;
				vInfo.FindViewById (Resource.Id.llInfoAddressDirections).Visibility = ViewStates.Visible;
                vInfo.FindViewById (Resource.Id.llInfoAddressDirectionsFromHere).Visibility = ViewStates.Visible;
				vInfo.FindViewById<TextView> (Resource.Id.tvInfoAddressLocationName).Text = l.Title.Replace("<br />","\r\n");

				FindViewById (Resource.Id.btnAddress).SetBackgroundColor (Android.Graphics.Color.Argb (64, 0, 0, 0));

                // A hidden location shows only its name, so its address and direction rows are
                // collapsed.
                if (l.HideLocation == false) {
                    string sAddress = l.Info.Address.Address1;

                    // The second address line is added on its own line only when present.
                    if (!string.IsNullOrEmpty (l.Info.Address.Address2)) {
                        sAddress = sAddress + "\r\n" + l.Info.Address.Address2;
                    }

                    vInfo.FindViewById<TextView> (Resource.Id.tvInfoAddressAddress).Text = sAddress;
                    vInfo.FindViewById<TextView> (Resource.Id.tvInfoAddressCityStateZip).Text = l.Info.Address.CityStateZip;

                    // Opens a maps directions URL for the address. Dots are removed and spaces
                    // become '+', so "12 Main St., Springfield" becomes "12+Main+St,+Springfield".
                    vInfo.FindViewById<TextView> (Resource.Id.tvInfoAddressDirections).Click += delegate {
                        string sUrl = l.Info.Address.Address1 + ", " + l.Info.Address.CityStateZip;
                        sUrl = "http://maps.google.com/maps?f=d&source=s_d&hl=en&z=14&daddr=" + sUrl.Replace (".", "").Replace (" ", "+") + "&output=embed";
                        var uri = Android.Net.Uri.Parse (sUrl);
                        var intent = new Android.Content.Intent (Android.Content.Intent.ActionView, uri);
                        StartActivity (intent);
                    };

                    // Directions from current location
                    vInfo.FindViewById<TextView> (Resource.Id.tvInfoAddressDirectionsFromHere).Click += delegate {
                        // https://developers.google.com/maps/documentation/directions/start
                        string sUrl = l.Info.Address.Address1 + ", " + l.Info.Address.CityStateZip;
                        // Builds the same URL as the directions link above; the user's own
                        // position is not added.
                        sUrl = "http://maps.google.com/maps?f=d&source=s_d&hl=en&z=14&daddr=" + sUrl.Replace (".", "").Replace (" ", "+") + "&output=embed";
                        var uri = Android.Net.Uri.Parse (sUrl);
                        var intent = new Android.Content.Intent (Android.Content.Intent.ActionView, uri);
                        StartActivity (intent);
                    };
                } else {
                    vInfo.FindViewById (Resource.Id.llInfoAddressAddress).Visibility = ViewStates.Gone;
                    vInfo.FindViewById (Resource.Id.llInfoAddressCityStateZip).Visibility = ViewStates.Gone;
                    vInfo.FindViewById (Resource.Id.llInfoAddressDirections).Visibility = ViewStates.Gone;
                    vInfo.FindViewById (Resource.Id.llInfoAddressDirectionsFromHere).Visibility = ViewStates.Gone;
                }
			}

            // Info
			if (m_currentInfo == CurrentInfo.Info) {
				vInfo = inflater.Inflate ( Resource.Layout.ViewInfoInfo, null);
				vInfo.FindViewById<TextView> (Resource.Id.tvInfoInfoDressCode).Text = l.Info.Amenities.DressCode;
                vInfo.FindViewById<TextView> (Resource.Id.tvInfoInfoDressCode).Selected = true;
				vInfo.FindViewById<TextView> (Resource.Id.tvInfoInfoParking).Text = l.Info.Amenities.Parking;
                vInfo.FindViewById<TextView> (Resource.Id.tvInfoInfoParking).Selected = true;
				vInfo.FindViewById<TextView> (Resource.Id.tvInfoInfoAgeLevelPreference).Text = l.Info.Amenities.AgeLevelPreference;
				// A count of zero is shown as empty text rather than "0".
				vInfo.FindViewById<TextView> (Resource.Id.tvInfoInfoSeatingQuantity).Text = (l.Info.Amenities.SeatingQuantity == 0) ? "" : l.Info.Amenities.SeatingQuantity.ToString ();
				vInfo.FindViewById<TextView> (Resource.Id.tvInfoInfoMaxGroupSize).Text = (l.Info.Amenities.MaxGroupSize == 0) ? "" : l.Info.Amenities.MaxGroupSize.ToString ();
				// Each yes/no amenity is shown as the word "Yes" or "No".
				vInfo.FindViewById<TextView> (Resource.Id.tvInfoInfoSmokingAllowed).Text = (l.Info.Amenities.SmokingAllowed) ? "Yes" : "No";
				vInfo.FindViewById<TextView> (Resource.Id.tvInfoInfoDeliveryAvailable).Text = (l.Info.Amenities.DeliveryAvailable) ? "Yes" : "No";
				vInfo.FindViewById<TextView> (Resource.Id.tvInfoInfoTakeoutAvailable).Text = (l.Info.Amenities.TakeoutAvailable) ? "Yes" : "No";
				vInfo.FindViewById<TextView> (Resource.Id.tvInfoInfoReservationsAvailable).Text = (l.Info.Amenities.ReservationsAvailable) ? "Yes" : "No";
				vInfo.FindViewById<TextView> (Resource.Id.tvInfoInfoCateringAvailable).Text = (l.Info.Amenities.CateringAvailable) ? "Yes" : "No";
				vInfo.FindViewById<TextView> (Resource.Id.tvInfoInfoPetsAllowed).Text = (l.Info.Amenities.PetsAllowed) ? "Yes" : "No";
				vInfo.FindViewById<TextView> (Resource.Id.tvInfoInfoWheelchairAccessible).Text = (l.Info.Amenities.WheelchairAccessible) ? "Yes" : "No";

				FindViewById (Resource.Id.btnInfo).SetBackgroundColor (Android.Graphics.Color.Argb (64, 0, 0, 0));
			}

            // Contact
			if (m_currentInfo == CurrentInfo.Contact) {
				vInfo = inflater.Inflate ( Resource.Layout.ViewInfoContact, null);

				#region People
				// Person
				if (l.Info.Contact.People.Count > 0) {
					LinearLayout llContacts = vInfo.FindViewById<LinearLayout> (Resource.Id.llInfoContactPeople);

					// A person is listed only when both first and last name are set, so only the
					// type can still be missing. "Ann Lee" of type "Manager" shows "Ann Lee
					// (Manager)"; with no type it shows "Ann Lee " with a trailing space.
					foreach ( InfoContactPerson p in l.Info.Contact.People) {
						if (string.IsNullOrEmpty (p.FirstName) == false && string.IsNullOrEmpty (p.LastName) == false) {
							View vContact = inflater.Inflate (Resource.Layout.ViewInfoContactPerson, null);
							vContact.FindViewById<TextView> (Resource.Id.tvInfoContactName).Text = ((string.IsNullOrEmpty (p.FirstName)) ? "" : p.FirstName) + " " + ((string.IsNullOrEmpty (p.LastName)) ? "" : p.LastName) + " " + ((string.IsNullOrEmpty (p.Type)) ? "" : "(" + p.Type + ")");
							vContact.FindViewById<TextView> (Resource.Id.tvInfoContactName).Visibility = ViewStates.Visible;

							if (string.IsNullOrEmpty (p.Phone) == false) {
								vContact.FindViewById<TextView> (Resource.Id.tvInfoContactPhone).Text = p.Phone;
								vContact.FindViewById<TextView> (Resource.Id.tvInfoContactPhone).Visibility = ViewStates.Visible;
								// On a device with telephony, a confirmation titled with the
								// "app-name" option is shown, and "yes" opens the dialer with the
								// number filled in (ActionDial does not place the call). Other
								// devices get an alert.
								vContact.FindViewById<TextView> (Resource.Id.tvInfoContactPhone).Click += delegate {
									if (PackageManager.HasSystemFeature (global::Android.Content.PM.PackageManager.FeatureTelephony)) {
										// http://stackoverflow.com/questions/6877233/dial-pad-with-no-call-button-in-android
										string sPhone = vContact.FindViewById<TextView> (Resource.Id.tvInfoContactPhone).Text;
										MessageBox.Confirm(Cyvetix.Folio.AppManager.Config.Options.GetAsString ("app-name", ""), "Would you like to call " + sPhone + "?", ok =>
										{
											if (ok) {
												StartActivity (new Intent (Intent.ActionDial, Android.Net.Uri.Parse("tel:" + sPhone)));
											}
										});
									} else {
										MessageBox.Alert (Cyvetix.Folio.AppManager.Config.Options.GetAsString ("app-name", ""), "This device is not able to make phones calls!");
                                    }
								};
							}

							if (string.IsNullOrEmpty (p.Email) == false) {
								vContact.FindViewById<TextView> (Resource.Id.tvInfoContactEmail).Text = p.Email;
								vContact.FindViewById<TextView> (Resource.Id.tvInfoContactEmail).Visibility = ViewStates.Visible;
								// Offers the mail apps through a chooser, with the person's
								// address filled in and the location title as the subject.
								vContact.FindViewById<TextView> (Resource.Id.tvInfoContactEmail).Click += delegate {
									string sEmail = vContact.FindViewById<TextView> (Resource.Id.tvInfoContactEmail).Text;

									var email = new Intent (Android.Content.Intent.ActionSend);
									email.SetType ("text/html");
									email.PutExtra (Android.Content.Intent.ExtraEmail, new string[] { sEmail });
									email.PutExtra (Android.Content.Intent.ExtraSubject, l.Title);
									StartActivity (Android.Content.Intent.CreateChooser (email, "Send Email"));
								};
							}

							// Each qualifying person gets their own inflated row in the people
							// list.
							llContacts.AddView (vContact);
						}
					}
				}
				#endregion

				#region Phone
				// The location's own number uses the same confirm-then-dial flow as the people's
				// numbers.
				if (string.IsNullOrEmpty (l.Info.Contact.Phone) == false) {
					vInfo.FindViewById<TextView> (Resource.Id.tvInfoContactLocationPhone).Text = l.Info.Contact.Phone;
					vInfo.FindViewById<TextView> (Resource.Id.tvInfoContactLocationPhone).Click += delegate {
						if (PackageManager.HasSystemFeature (global::Android.Content.PM.PackageManager.FeatureTelephony)) {
							// http://stackoverflow.com/questions/6877233/dial-pad-with-no-call-button-in-android
							MessageBox.Confirm(Cyvetix.Folio.AppManager.Config.Options.GetAsString ("app-name", ""), "Would you like to call " + l.Info.Contact.Phone + "?", ok =>
							{
								if (ok) {
									StartActivity (new Intent (Intent.ActionDial, Android.Net.Uri.Parse("tel:" + l.Info.Contact.Phone)));
								}
							});
						} else {
							MessageBox.Alert (Cyvetix.Folio.AppManager.Config.Options.GetAsString ("app-name", ""), "This device is not able to make phone calls!");
                        }
					};
					vInfo.FindViewById (Resource.Id.tvInfoContactLocationPhone).Visibility = ViewStates.Visible;
					vInfo.FindViewById (Resource.Id.tvInfoContactLocationPhoneLabel).Visibility = ViewStates.Visible;
				} else {
					vInfo.FindViewById (Resource.Id.tvInfoContactLocationPhone).Visibility = ViewStates.Gone;
					vInfo.FindViewById (Resource.Id.tvInfoContactLocationPhoneLabel).Visibility = ViewStates.Gone;
				}
				#endregion

				#region Fax
				// The fax number is only displayed and is not clickable.
				if (string.IsNullOrEmpty (l.Info.Contact.Fax) == false) {
					vInfo.FindViewById<TextView> (Resource.Id.tvInfoContactLocationFax).Text = l.Info.Contact.Fax;
					vInfo.FindViewById (Resource.Id.tvInfoContactLocationFax).Visibility = ViewStates.Visible;
					vInfo.FindViewById (Resource.Id.tvInfoContactLocationFaxLabel).Visibility = ViewStates.Visible;
					vInfo.FindViewById (Resource.Id.llInfoContactFax).Visibility = ViewStates.Visible;
				} else {
					vInfo.FindViewById (Resource.Id.tvInfoContactLocationFax).Visibility = ViewStates.Gone;
					vInfo.FindViewById (Resource.Id.tvInfoContactLocationFaxLabel).Visibility = ViewStates.Gone;
					vInfo.FindViewById (Resource.Id.llInfoContactFax).Visibility = ViewStates.Gone;
				}
				#endregion

				#region Website
				if (string.IsNullOrEmpty (l.Info.Contact.Website) == false) {
					vInfo.FindViewById<TextView> (Resource.Id.tvInfoContactLocationWebsite).Text = l.Info.Contact.Website;
					vInfo.FindViewById (Resource.Id.tvInfoContactLocationWebsiteLabel).Visibility = ViewStates.Visible;
					vInfo.FindViewById (Resource.Id.tvInfoContactLocationWebsite).Visibility = ViewStates.Visible;
					vInfo.FindViewById (Resource.Id.tvInfoContactLocationWebsite).Click += delegate {
						string sUrl = l.Info.Contact.Website;
						if ( (sUrl.ToLower ().StartsWith ("http://") == false) && (sUrl.ToLower ().StartsWith ("https://") == false)) {
							sUrl = "http://" + sUrl;
						}
						StartActivity( new Intent (Intent.ActionView, Android.Net.Uri.Parse (sUrl)));
					};
				} else {
					vInfo.FindViewById (Resource.Id.tvInfoContactLocationWebsiteLabel).Visibility = ViewStates.Gone;
					vInfo.FindViewById (Resource.Id.tvInfoContactLocationWebsite).Visibility = ViewStates.Gone;
				}
				#endregion

				// The divider appears only when both a phone number and a website are shown.
				if ( string.IsNullOrEmpty (l.Info.Contact.Phone) || string.IsNullOrEmpty (l.Info.Contact.Website)) {
					vInfo.FindViewById (Resource.Id.llContactDivider).Visibility = ViewStates.Gone;
				} else {
					vInfo.FindViewById (Resource.Id.llContactDivider).Visibility = ViewStates.Visible;
				}
	
				FindViewById (Resource.Id.btnContact).SetBackgroundColor (Android.Graphics.Color.Argb (64, 0, 0, 0));
			}

            // Hours
			if (m_currentInfo == CurrentInfo.Hours) {
				// The inflated hours view is itself a ListView. It scrolls to the row the adapter
				// picks as its initial position.
				vInfo = inflater.Inflate ( Resource.Layout.ViewInfoHours, null);
				HoursAdapter hoursAdapter = new HoursAdapter (this, l);
				(vInfo as ListView).Adapter = hoursAdapter;
				(vInfo as ListView).SetSelection (hoursAdapter.GetInitialPos ());

				FindViewById (Resource.Id.btnHours).SetBackgroundColor (Android.Graphics.Color.Argb (64, 0, 0, 0));
			}


            // Top gravity keeps the panel under the navigation bar when there is no map; otherwise
            // it is centred.
            if (l != null && l.HideLocation) {
                FindViewById<RelativeLayout>(Resource.Id.rlLocationWrapper).SetGravity (GravityFlags.Top);
            } else {
                FindViewById<RelativeLayout>(Resource.Id.rlLocationWrapper).SetGravity (GravityFlags.Center);
            }

			// The panel area always holds only the newly inflated view.
			FindViewById<RelativeLayout> (Resource.Id.rlLocationWrapper).RemoveAllViews ();
			FindViewById<RelativeLayout> (Resource.Id.rlLocationWrapper).AddView (vInfo);
		}

		/// <summary>
		/// While ActivityIsActive is false, returning true for the page's alert, confirm and prompt
		/// tells the WebView they were handled, so nothing is shown. When it is true, the base
		/// client's default behaviour applies.
		/// </summary>
		public class MyWebChromeClient : WebChromeClient {
            private bool m_bActivityIsActive;
            private Activity m_a;
            public MyWebChromeClient (Activity a) {
                m_a = a;
            }
            /// <summary>
            /// Starts out false, so a freshly created client keeps script dialogs hidden until
            /// something sets it to true.
            /// </summary>
            public bool ActivityIsActive {
                get { return m_bActivityIsActive; }
                set { m_bActivityIsActive = value; }
            }
            public override bool OnJsAlert (WebView view, string url, string message, JsResult result) {
                if (!m_bActivityIsActive) {
                    return true;
                }
                return base.OnJsAlert (view, url, message, result);
            }
            public override bool OnJsConfirm (WebView view, string url, string message, JsResult result) {
                if (!m_bActivityIsActive) {
                    return true;
                }
                return base.OnJsConfirm (view, url, message, result);
            }
            public override bool OnJsPrompt (WebView view, string url, string message, string defaultValue, JsPromptResult result) {
                if (!m_bActivityIsActive) {
                    return true;
                }
                return base.OnJsPrompt (view, url, message, defaultValue, result);
            }
		}
    }
}
