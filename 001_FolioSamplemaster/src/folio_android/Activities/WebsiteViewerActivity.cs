/*
 * Opens the address passed in the "url" intent extra inside a WebView. If the extra is missing or
 * empty, the activity closes at once. The back button also just finishes the activity.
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
using Norralor;
using Android.Webkit;
using Android.Net;
using folio_android.Utility;

namespace folio_android.Activities 
{	
	[Activity(Label="Web Site", Theme="@style/Theme.Splash", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class WebsiteViewerActivity : BaseActivity
	{
		protected override void OnCreate (Bundle savedInstanceState)
		{
			OnCreate(savedInstanceState, Resource.Layout.LayoutWebsiteViewer, "Web Viewer", Resource.Drawable.back_button, false);

			string url = this.Intent.GetStringExtra("url");
			if (String.IsNullOrEmpty(url)) {
				Finish();
				return;
			}

			FindViewById(Resource.Id.BackButton).Click += (o, s) => {
				Finish();
			};

			ReflectionUtil.SetSoftwareLayer (this.FindViewById (Resource.Id.websiteWebView));
			// Attaching a plain WebViewClient keeps followed links inside this WebView instead of
			// passing them to an external browser.
			FindViewById<WebView>(Resource.Id.websiteWebView).SetWebViewClient(new WebViewClient());
			FindViewById<WebView>(Resource.Id.websiteWebView).LoadUrl(url);
		}
	}
}
