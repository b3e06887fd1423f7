/*
 * Shows the first UrlModule of its module in one of two ways. If BrowserType is "internal", it
 * loads the address into an embedded WebView with back and forward buttons. For any other value,
 * it hands the address to an external viewer and closes itself. OnLoadItems does the setup and
 * loading, and Packages_UpdatesChanged reruns it. The lifecycle overrides start cookie syncing on
 * resume and stop it on pause and stop.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Cyvetix.Folio.Api;
using Norralor;
using Norralor.Models;
using Android.Webkit;
using Android.Net;
using folio_android.Controls;
using folio_android.Utility;
using Cyvetix.Folio;
using Norralor.Services;

namespace folio_android.Activities 
{	
	[Activity(Label="Url", Theme="@style/Theme.Splash", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class UrlActivity : BaseModuleViewController
	{
		private HtmlWebViewClient webViewClient;

		public UrlActivity()
		{
            
		}

		public UrlActivity(Module module) 
			: base(module)
		{
		}

		protected override void OnCreate (Bundle bundle)
		{
			OnCreate(bundle, Resource.Layout.LayoutUrlActivity, null, Resource.Drawable.back_button, false, false);

			FindViewById(Resource.Id.BackButton).Click += (o, s) => {
				Finish();
			};

			FindViewById(Resource.Id.navigationLinearLayout).SetBackgroundColor(Norralor.Resources.ColorSelectorBackground);

			// The forward and back buttons move only through the WebView's own history, and do
			// nothing when there is no entry in that direction.
			FindViewById<ImageButton>(Resource.Id.buttonForwardEnabled).Click += (a, c) => {
				if (FindViewById<WebView>(Resource.Id.webView).CanGoForward()) {
					FindViewById<WebView>(Resource.Id.webView).GoForward();
				}
			};

			FindViewById<ImageButton>(Resource.Id.buttonBackEnabled).Click += (a, c) => {
				if (FindViewById<WebView>(Resource.Id.webView).CanGoBack()) {
					FindViewById<WebView>(Resource.Id.webView).GoBack();
				}
			};

			Logging.LogAction(LoggingActionEnum.UrlView, "");
		}

		public void Packages_UpdatesChanged (object sender, EventArgs e)
		{
			OnLoadItems();
		}

		public override void OnBackPressed ()
		{
			base.OnBackPressed ();
		}

		protected override void OnStop()
		{
			base.OnStop();
			CookieSyncManager.Instance.StopSync();
		}

		protected override void OnResume()
		{
			base.OnResume();
			CookieSyncManager.Instance.StartSync();
		}

		protected override void OnPause()
		{
			base.OnPause();
			CookieSyncManager.Instance.StopSync();
		}

		public override void OnLoadItems()
		{  
			var urlModules = GetModuleData<UrlModule> ();

			// Only the first UrlModule is used; if there is none, or its Url is empty, nothing is
			// loaded.
			if (urlModules.Count > 0) {

				string sUrl = urlModules [0].Url;

				if (!string.IsNullOrEmpty(sUrl)) {

					WebView view = FindViewById<WebView>(Resource.Id.webView);

					ReflectionUtil.SetSoftwareLayer(view);
						

					if (this.webViewClient == null) {
						this.webViewClient = new HtmlWebViewClient(this);
					}
					view.SetWebViewClient(this.webViewClient);
					view.SetWebChromeClient(new HtmlWebChromeClient(this));
					view.Settings.JavaScriptEnabled = true;
					view.Focusable = true;
					view.FocusableInTouchMode = true;

					view.Settings.DomStorageEnabled = true;
					// Creates the cookie sync manager whose Instance the OnResume, OnPause and
					// OnStop overrides start and stop.
					CookieSyncManager.CreateInstance(this);

					if (!sUrl.StartsWith("http://") && !sUrl.StartsWith("https://")) {
						sUrl = "http://" + sUrl;
					}

					if (sUrl.EndsWith ("@tlsview")) {
						sUrl = sUrl.Replace ("@tlsview", "");
						if (this.webViewClient == null) {
							this.webViewClient = new HtmlWebViewClient(this);
						}
						this.webViewClient.KeepInUrlWebView = false;
					}					

					if (urlModules [0].BrowserType.Equals ("internal")) {
						FindViewById<WebView> (Resource.Id.webView).LoadUrl (sUrl);
					} else {

						// For the external case, an ACTION_VIEW intent opens the address in
						// whichever app handles it, and Finish closes this screen.
						Intent i = new Intent (Intent.ActionView);
						i.SetData (Android.Net.Uri.Parse (sUrl));
					
						StartActivity (i);
						Finish();
					}
				}
			
			}
		}
	}
}
