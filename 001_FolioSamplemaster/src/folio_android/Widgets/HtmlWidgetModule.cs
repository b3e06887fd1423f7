/*
 * Builds a dashboard card that shows either the module's preview image or its HTML in a WebView.
 * In the WebView, a short tap becomes a click on an ancestor view after a 500 ms delay. If the tap
 * hits a link instead, the web client posts a message that cancels the pending click, and the link
 * does not open. The Handler ties the touch listener, the web client and HandleMessage together on
 * one message queue.
 */
using System;
using System.Text;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Net.Http;
using Android.Webkit;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Views.Animations;


using Cymetra;

using Cyvetix.Folio.Api;

using MData;

using Norralor;
using Norralor.Models;

using folio_android.Controls;
using folio_android.Utility;

using System.IO;

using Java.Lang;


namespace folio_android.Widgets
{
	class HtmlWidgetModule : GenericModule, Handler.ICallback
	{
		private static int CLICK_ON_WEBVIEW = 1;
		private static int CLICK_ON_URL = 2;

		private Activity m_activity;
		private Handler m_handler;
		private int m_iDownX;
		private int m_iDownY;

		public HtmlWidgetModule(Activity activity, Module module) : base(activity, module)
		{
			// The handler must exist before Init runs, because Init passes it to the web view
			// client.
			m_handler = new Handler(this);
			Init(activity, module);
		}

		private void Init(Activity activity, Cyvetix.Folio.Api.Module module)
		{
			m_activity = activity;

			RelativeLayout layout = (RelativeLayout)activity.LayoutInflater.Inflate(Resource.Layout.HtmlModule, null);

			string sImagePath = module.Options.GetAsString("preview-image", "");
			if(!string.IsNullOrEmpty(sImagePath))
			{
				layout.FindViewById(Resource.Id.widgetWebView).Visibility = ViewStates.Gone;
				layout.FindViewById(Resource.Id.imageview_widget).Visibility = ViewStates.Visible;
				sImagePath = global::System.IO.Path.Combine(module.Path, sImagePath).Replace("\\", "/").Replace("//", "/");

				Android.Graphics.Bitmap b = BitmapFactory.DecodeFile(sImagePath);
				if(b != null)
				{
					layout.FindViewById<ImageView>(Resource.Id.imageview_widget).SetImageBitmap(b);
					b.Dispose();
				}
			}
			else
			{
				layout.FindViewById(Resource.Id.imageview_widget).Visibility = ViewStates.Gone;
				layout.FindViewById(Resource.Id.widgetWebView).Visibility = ViewStates.Visible;

				WebView widgetWebView = layout.FindViewById<WebView>(Resource.Id.widgetWebView);
				widgetWebView.Touch += HtmlWidgetModule_Touch;
				widgetWebView.SetWebViewClient(new HtmlWebViewClient(m_handler, activity));

				// The HTML of every HtmlModule item is joined with no separator, read through the
				// base Module property.
				List<HtmlModule> htmlModules = Module.GetTypedItems2<HtmlModule>();
				StringBuilder webText = new StringBuilder();
				foreach (HtmlModule mod in htmlModules)
				{
					foreach (string item in mod.Items)
					{
						webText.Append(item);
					}
				}

				// Relative image references in the HTML resolve against the HTML_Img folder under
				// the content path.
				string sBaseURL = Globals.ContentPath + "/HTML_Img";
				widgetWebView.LoadDataWithBaseURL(sBaseURL, webText.ToString(), "text/html", "utf-8", null);
			}

			AddView(layout);
		}

		void HtmlWidgetModule_Touch(object sender, View.TouchEventArgs e)
		{
			if (e.Event.Action == MotionEventActions.Down && ((View)sender).Id == Resource.Id.widgetWebView)
			{
				m_iDownX = (int)e.Event.RawX;
				m_iDownY = (int)e.Event.RawY;
			}

			if (e.Event.Action == MotionEventActions.Up && ((View)sender).Id == Resource.Id.widgetWebView)
			{
				// Tap test: a touch down at (100,200) and up at (105,203) moves 5 and 3 pixels,
				// both under 8, so a click is queued; a 10-pixel move counts as a drag.
				if (Java.Lang.Math.Abs(m_iDownX - e.Event.RawX) < 8.0 && Java.Lang.Math.Abs(m_iDownY - e.Event.RawY) < 8.0)
				{
					m_handler.SendEmptyMessageDelayed(CLICK_ON_WEBVIEW, 500);
				}
			}
		}

		public bool HandleMessage(Message msg)
		{
			if (msg.What == CLICK_ON_URL)
			{
				m_handler.RemoveMessages(CLICK_ON_WEBVIEW);
				return true;
			}

			// Clicks the view three levels up the parent chain, so that ancestor's click handling
			// runs as for a normal tap.
			if (msg.What == CLICK_ON_WEBVIEW)
			{
                ((View)(((View)(((View)Parent)).Parent)).Parent).PerformClick();
                return true;
			}
			return false;
		}

		public class HtmlWebViewClient : WebViewClient
		{
			private Activity m_a;
			private Handler m_handler;

			public HtmlWebViewClient(Handler handler, Activity activity)
			{
				m_handler = handler;
				m_a = activity;
			}

			public override bool ShouldOverrideUrlLoading(WebView view, string url)
			{
				// Returning true stops the WebView from navigating; the link tap only cancels the
				// pending card click.
				m_handler.SendEmptyMessage(CLICK_ON_URL);
                return true;
			}

			public override void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error)
			{
				// Any SSL error cancels the load.
				handler.Cancel();
			}
		}
	}
}
