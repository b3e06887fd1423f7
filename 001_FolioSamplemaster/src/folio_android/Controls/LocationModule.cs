/*
 * Builds the map card for the current location held in Locations.Current. Init inflates
 * component_map and fills it with either the address or, for hidden locations, the title, plus
 * underlined phone and Directions links. It then adds the card to this module. Only when a
 * location exists and is not hidden does it show a WebView that loads the local widgetmap.html
 * page. That page reads coordinates through the JSLocationClass bridge and reports when it has
 * finished loading. Taps on the phone or Directions links hand off to the dialer or to a maps URL
 * through activity intents.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.App;

using Cyvetix.Folio.Api;

using static Norralor.Globals;

using Cymetra;

using static Cyvetix.Folio.AppManager;

namespace folio_android.Controls
{
    class LocationModule : GenericModule
    {
        private Activity m_activity;
        /// <summary>
        /// Assigned only when the map is shown, so it stays null for missing or hidden locations.
        /// </summary>
        private LocationModule.MyWebChromeClient m_client;

        public LocationModule(Activity activity, Module module)
            : base(activity, module)
        {
            this.Init(activity, module);
        }

	    private void Init(Activity activity, Module module)
        	{
            m_activity = activity;

            // Inflated without a parent and attached later by AddView; when Locations.Current is
            // null, the card is added with none of its text filled in.
            RelativeLayout rl = activity.LayoutInflater.Inflate(Resource.Layout.component_map, null) as RelativeLayout;
            if (Locations.Current != null)
            {
                if (!Locations.Current.HideLocation)
                {
                    rl.FindViewById<TextView>(Resource.Id.tvMapTopInfo).Text = Locations.Current.Info.Address.Address1;
                    rl.FindViewById<TextView>(Resource.Id.tvMapBottomInfo).Text = Locations.Current.Info.Address.CityStateZip;
                    rl.FindViewById<TextView>(Resource.Id.tvMapBottomInfo).Visibility = ViewStates.Visible;
                }
                else
                {
                    // For hidden locations the title takes the address's place, with its <br />
                    // tags turned into line breaks because a TextView shows plain text. The second
                    // info line is removed from layout.
                    rl.FindViewById<TextView>(Resource.Id.tvMapTopInfo).Text = Locations.Current.Title.Replace("<br />", "\r\n");
                    rl.FindViewById<TextView>(Resource.Id.tvMapBottomInfo).Visibility = ViewStates.Gone;
                }

                SpannableString content;

                // An empty phone string leaves the phone view as inflated and adds no click
                // handler, so Phone_Click only fires when a number was shown.
                if (Locations.Current.Info.Contact.Phone.Length > 0)
                {
                    content = new SpannableString(Locations.Current.Info.Contact.Phone);
                    content.SetSpan(new UnderlineSpan(), 0, Locations.Current.Info.Contact.Phone.Length, 0);
                    rl.FindViewById<TextView>(Resource.Id.tvMapPhoneInfo).SetText(content, TextView.BufferType.Spannable);
                    rl.FindViewById<TextView>(Resource.Id.tvMapPhoneInfo).Click += this.Phone_Click;
                }
                if (!Locations.Current.HideLocation)
                {
                    rl.FindViewById(Resource.Id.tvMapDirectionsInfo).Visibility = ViewStates.Visible;
                    content = new SpannableString("Directions");
                    // 10 is the length of "Directions", so the underline spans the whole word.
                    content.SetSpan(new UnderlineSpan(), 0, 10, 0);
                    rl.FindViewById<TextView>(Resource.Id.tvMapDirectionsInfo).SetText(content, TextView.BufferType.Spannable);
                    rl.FindViewById<TextView>(Resource.Id.tvMapDirectionsInfo).Click += this.Directions_Click;
                }
                else
                {
                    rl.FindViewById(Resource.Id.tvMapDirectionsInfo).Visibility = ViewStates.Gone;
                }
            }

            // Must come before the FindViewById calls below, which search this module's own
            // children and would find nothing if rl were not added yet.
            this.AddView(rl);

            // Checked again because the null-location branch above still adds the layout, and that
            // case must end in the not-available state.
            if (Locations.Current != null && !Locations.Current.HideLocation)
            {
                this.FindViewById(Resource.Id.tvMapNotAvailable).Visibility = ViewStates.Gone;
                this.FindViewById(Resource.Id.llMapLoaded).Visibility = ViewStates.Visible;

                // A plain WebViewClient keeps page navigation inside this WebView instead of
                // handing URLs to an external browser.
                this.FindViewById<WebView>(Resource.Id.wvMapWebView).SetWebViewClient(new WebViewClient());
                this.m_client = new LocationModule.MyWebChromeClient(this.m_activity);
                this.FindViewById<WebView>(Resource.Id.wvMapWebView).SetWebChromeClient(this.m_client);
                // JavaScript must be on for widgetmap.html to call the bridge registered on the
                // next line.
                this.FindViewById<WebView>(Resource.Id.wvMapWebView).Settings.JavaScriptEnabled = true;
                // The page sees the bridge as a global named JSLocationClass and uses it to read
                // the coordinates and to report when loading is done, which hides the status text.
                this.FindViewById<WebView>(Resource.Id.wvMapWebView).AddJavascriptInterface(new LocationModule.JSLocationClass(this.m_activity, this.FindViewById<TextView>(Resource.Id.tvMapStatus)), "JSLocationClass");
                this.FindViewById<WebView>(Resource.Id.wvMapWebView).LoadUrl("file:///android_asset/widgetmap.html");
            }
            else
            {
                this.FindViewById(Resource.Id.tvMapNotAvailable).Visibility = ViewStates.Visible;
                this.FindViewById(Resource.Id.llMapLoaded).Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Only attached when the location is not hidden, so this relies on Locations.Current and
        /// its address being present.
        /// </summary>
        public void Directions_Click(object sender, EventArgs e)
        {
            string sLocationInfo = Locations.Current.Info.Address.Address1 + ", " + Locations.Current.Info.Address.CityStateZip;
            // Periods are dropped and spaces become plus signs; for example "1 Elm St." and "Ames,
            // IA" give daddr=1+Elm+St,+Ames,+IA.
            string sUri = "http://maps.google.com/maps?f=d&source=s_d&hl=en&z=14&daddr=" + sLocationInfo.Replace(".", "").Replace(" ", "+") + "&output=embed";
            Android.Net.Uri uri = Android.Net.Uri.Parse(sUri);
            Intent intent = new Intent(Intent.ActionView, uri);
            this.m_activity.StartActivity(intent);
        }

        public void Phone_Click(object sender, EventArgs e)
        {
            string sPhoneNumber = Locations.Current.Info.Contact.Phone;
            if (sPhoneNumber.Length > 0)
            {
                // Devices without the telephony feature get an alert instead of the confirmation
                // dialog.
                bool bHasSystemFeature = this.m_activity.PackageManager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureTelephony);
                if (bHasSystemFeature)
                {
                    // The configured app name titles the dialog, with an empty title if the option
                    // is missing; ACTION_DIAL opens the dialer with the number filled in, leaving
                    // the user to place the call.
                    MessageBox.Confirm(Config.Options.GetAsString("app-name", ""), "Would you like to call " + sPhoneNumber + "?", delegate(bool ok)
                    {
                        if (ok)
                        {
                            Intent dial = new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + sPhoneNumber));
                            this.m_activity.StartActivity(dial);
                        }
                    }
                    );
                }
                else
                {
                    MessageBox.Alert(Config.Options.GetAsString("app-name", ""), "This device is not able to make phone calls!", null);
                }
            }
        }

        /// <summary>
        /// Handles JavaScript dialogs from the map page; each handler first hides the status text
        /// it looked up from the activity, if that lookup found a view.
        /// </summary>
        public class MyWebChromeClient : WebChromeClient
        {
            private bool m_bActivityIsActive;
            private Activity m_a;
            private TextView m_tv;

            public MyWebChromeClient(Activity a)
            {
                this.m_a = a;
                this.m_tv = a.FindViewById<TextView>(Resource.Id.tvMapStatus);
            }

            public bool ActivityIsActive
            {
                get
                {
                    return this.m_bActivityIsActive;
                }
                set
                {
                    this.m_bActivityIsActive = value;
                }
            }

            /// <summary>
            /// The dialog cannot be dismissed by back or outside taps, so the page's alert waits
            /// until OK calls result.Confirm; returning true tells the WebView the alert was
            /// handled here.
            /// </summary>
            public override bool OnJsAlert(WebView view, string url, string message, JsResult result)
            {
                if (this.m_tv != null)
                    this.m_tv.Visibility = ViewStates.Gone;
                Android.App.AlertDialog.Builder alertBuilder = new AlertDialog.Builder(this.m_a);
                alertBuilder.SetTitle("Alert");
                alertBuilder.SetMessage(message);
                alertBuilder.SetCancelable(false);
                alertBuilder.SetPositiveButton(Android.Resource.String.Ok, delegate(object a, DialogClickEventArgs c)
                {
                    result.Confirm();
                }
                );
                alertBuilder.Create().Show();
                return true;
            }

            /// <summary>
            /// Hides the status text and returns true, claiming the confirm as handled without
            /// showing a dialog.
            /// </summary>
            public override bool OnJsConfirm(WebView view, string url, string message, JsResult result)
            {
                if (this.m_tv != null)
                    this.m_tv.Visibility = ViewStates.Gone;
                return true;
            }

            public override bool OnJsPrompt(WebView view, string url, string message, string defaultValue, JsPromptResult result)
            {
                if (this.m_tv != null)
                    this.m_tv.Visibility = ViewStates.Gone;
                return true;
            }
        }

        /// <summary>
        /// Bridge object exposed to widgetmap.html; every call reads Locations.Current afresh, so
        /// it reflects whichever location is current at that moment.
        /// </summary>
        private class JSLocationClass : Java.Lang.Object
        {
            private TextView m_tvMapStatus;
            private Activity m_a;

            public JSLocationClass(Activity context, TextView tvMapStatus)
            {
                this.m_a = context;
                this.m_tvMapStatus = tvMapStatus;
            }

            /// <summary>
            /// Used by the Xamarin runtime to wrap an existing Java instance of this object.
            /// </summary>
            public JSLocationClass(IntPtr handle, JniHandleOwnership transfer)
                : base(handle, transfer)
            {
            }

            /// <summary>
            /// Export fixes the Java name the page calls, getlatitude. Invariant culture keeps a
            /// dot as the decimal separator, so 41.5 is never sent as "41,5".
            /// </summary>
            [Android.Webkit.JavascriptInterface()]
            [Java.Interop.Export("getlatitude")]
            public string GetLatitude()
            {
                return Locations.Current.Lat.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            [Android.Webkit.JavascriptInterface()]
            [Java.Interop.Export("getlongitude")]
            public string GetLongitude()
            {
                return Locations.Current.Lng.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            [Android.Webkit.JavascriptInterface()]
            [Java.Interop.Export("doneloading")]
            public void doneLoading()
            {
                // JavaScript interface methods run off the UI thread, so the visibility change is
                // posted through RunOnUiThread.
                if (this.m_tvMapStatus != null)
                {
                    this.m_a.RunOnUiThread(delegate()
                    {
                        this.m_tvMapStatus.Visibility = ViewStates.Gone;
                    }
                    );
                }
            }
        }
    }
}
