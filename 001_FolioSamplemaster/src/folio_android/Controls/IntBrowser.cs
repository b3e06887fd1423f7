/*
 * Shows a web page inside a dialog as wide as the app's screen, with cancel, reload, back and
 * forward buttons and a WebView. CreateInternalBrowser builds everything on the UI thread and
 * wires each button to look up the WebView through the dialog. It then loads the URL and only
 * after that shows the dialog. IntBWebViewClient is attached to that WebView; after each page
 * finishes, it copies the page title into the dialog and hides the back or forward button when
 * there is no history in that direction. The cookie sync manager is created before the dialog is
 * shown and stopped when the cancel button closes it.
 */
using System;
using Android.Graphics;
using Android.Views;
using Android.Webkit;
using Android.Widget;

using Norralor;

using folio_android.Utility;

namespace folio_android.Controls
{
    /// <summary>
    /// Display a form with web controls and content standing alone on the device
    /// using the same session as the app.
    /// </summary>
	public class IntBrowser
	{
		/// <summary>
		/// Can be called from any thread because all view work is posted through RunOnUiThread. The
		/// dialog therefore exists only after the posted action runs, not when this method returns.
		/// </summary>
		public static void CreateInternalBrowser(Android.App.Activity activity, string sURL)
		{
			activity.RunOnUiThread(new Action(() => {
				LayoutInflater dInflater = (LayoutInflater)activity.GetSystemService("layout_inflater");
			    dInflater.Inflate(Resource.Layout.browser, null);

				Android.App.Dialog dNewItem = new Android.App.Dialog(activity, Resource.Style.Transparent);
				dNewItem.SetContentView(Resource.Layout.browser);
				// Non-cancelable, so the back key and outside touches do not close it; the cancel
				// button is the only way out here.
				dNewItem.SetCancelable(false);
				dNewItem.Window.SetBackgroundDrawableResource(Android.Resource.Color.Transparent);								

				ImageButton imgCancel = dNewItem.FindViewById<ImageButton>(Resource.Id.browser_cancel);
				// Stops cookie syncing, then dismisses and disposes the dialog. The dNewItem
				// variable captured by all the handlers is then set to null.
				imgCancel.Click += delegate (object c, EventArgs e) {
					CookieSyncManager.Instance.StopSync();
					dNewItem.Dismiss();
					dNewItem.Dispose();
					dNewItem = null;						
				};

				ImageButton imgReload = dNewItem.FindViewById<ImageButton>(Resource.Id.browser_reload);
				imgReload.Click += delegate (object c, EventArgs e) {
					WebView wv = dNewItem.FindViewById<WebView>(Resource.Id.browser_webview);
					wv.Reload();
				};

				ImageButton imgForward = dNewItem.FindViewById<ImageButton>(Resource.Id.browser_forward);
				imgForward.Click += delegate (object c, EventArgs e) {
					WebView wv = dNewItem.FindViewById<WebView>(Resource.Id.browser_webview);
					// Guarded so that a click with no forward history does nothing; in that case
					// OnPageFinished has normally already hidden the button.
					if (wv.CanGoForward()) {
						wv.GoForward();
					}
				};

				ImageButton imgBack = dNewItem.FindViewById<ImageButton>(Resource.Id.browser_backward);
				imgBack.Click += delegate (object c, EventArgs e) {
					WebView wv = dNewItem.FindViewById<WebView>(Resource.Id.browser_webview);
					if (wv.CanGoBack()) {
						wv.GoBack();
					}
				};

				WebView webview = dNewItem.FindViewById<WebView>(Resource.Id.browser_webview);
				// JavaScript and DOM storage are enabled so that pages relying on scripts and
				// local storage can run inside the dialog.
				webview.Settings.JavaScriptEnabled = true;
				webview.Settings.DomStorageEnabled = true;
				ReflectionUtil.SetSoftwareLayer(webview);
				// The client is given the dialog so it can update the title and navigation buttons
				// after each load.
				webview.SetWebViewClient(new IntBWebViewClient(activity, dNewItem));
				webview.LoadUrl(sURL);

				WindowManagerLayoutParams wmlp = dNewItem.Window.Attributes;
				// Only the width is set, from MyApp.ScreenWidth; the window keeps its own height.
				wmlp.Width = ((MyApp)activity.ApplicationContext).ScreenWidth;
				dNewItem.Window.Attributes = wmlp;

				dNewItem.FindViewById(Resource.Id.browser_title_container).SetBackgroundColor(Resources.ColorCaption);
				dNewItem.FindViewById(Resource.Id.browser_buttons_container).SetBackgroundColor(Resources.ColorCaption);

				// Must exist before the cancel handler reads CookieSyncManager.Instance to call
				// StopSync.
				CookieSyncManager.CreateInstance(activity);
				dNewItem.Show();

			}));
		}
	}

	/// <summary>
	/// Custom webview client for the browser.  Updates title and handles back/forward 
	/// navigation (checks for empty back/forward stacks).
	/// </summary>
	public class IntBWebViewClient:WebViewClient
	{
		Android.App.Activity m_a;
		Android.App.Dialog m_d;

		string m_sOriginalUserAgent;
		
		public IntBWebViewClient(Android.App.Activity activity, Android.App.Dialog dialog) : base() {
			m_a = activity;
			m_d = dialog;
		}
		
		public override void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) {
			base.OnPageStarted(view, url, favicon);
		}
		
		public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) {
			base.OnReceivedError(view, errorCode, description, failingUrl);
		}

		/// <summary>
		/// Cancels the load on any SSL error and does not call base, so a page with a certificate
		/// problem is not shown.
		/// </summary>
		public override void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error) {
			handler.Cancel();
		}

		public override void OnPageFinished(WebView view, string url) {
			base.OnPageFinished(view, url);
			
			// Each view is looked up and null-checked before use. Any exception during the update
			// is caught and ignored, so a failure here never leaves this callback.
			if (m_d != null) {
				try {
					if (m_d.FindViewById(Resource.Id.browser_title) != null) {
						m_d.FindViewById<TextView>(Resource.Id.browser_title).Text = view.Title;
					}
					
					if (m_d.FindViewById(Resource.Id.browser_forward) != null) {
						// Uses Gone rather than Invisible, so a button with no history in its
						// direction takes no space. Example: on the first page CanGoBack is false,
						// so the back button disappears.
						m_d.FindViewById<ImageButton>(Resource.Id.browser_forward).Visibility = view.CanGoForward() ? ViewStates.Visible : ViewStates.Gone;
					}

					if (m_d.FindViewById(Resource.Id.browser_backward) != null) {
						m_d.FindViewById<ImageButton>(Resource.Id.browser_backward).Visibility = view.CanGoBack() ? ViewStates.Visible : ViewStates.Gone;
					}
				}
				catch (Exception e) {
					
				}
			}			
		}
		
		/// <summary>
		/// Returning false lets the WebView load every link itself, so navigation stays inside this
		/// dialog.
		/// </summary>
		public override bool ShouldOverrideUrlLoading(WebView view, string url) {
			return false;
		}
	}
}
