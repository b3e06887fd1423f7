/*
 * Shows a module's ListItem entries as one HTML page in a WebView, with each title in bold
 * followed by its body and a horizontal rule. ListActivity builds this page in OnLoadItems, or in
 * OnResume when updates arrived while the screen was paused. ListAdapter binds the same items to
 * list rows that each hold a title and a WebView body. ListItemWebViewClient opens "newtab:" links
 * with an external view intent and every other link in the internal browser. After each page
 * loads, it runs a script that rewrites target="_blank" links into that "newtab:" form.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Webkit;


using Cyvetix.Folio.Api;

using Norralor;
using Norralor.Models;

using Cyvetix.And;

using folio_android.Controls;
using folio_android.Utility;

namespace folio_android.Activities
{
	[Activity (Label = "Lists", Theme = "@style/Theme.Splash", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]						
	public class ListActivity : BaseModuleViewController
	{
		private bool m_bIsActive;

		/// <summary>
		/// Starts true so the first OnResume builds the page.
		/// </summary>
		private bool m_bDataIsDirty = true;

		public ListActivity ()
		{ }
		
		public ListActivity (Module module) : base (module)
		{ }
		
		protected override void OnCreate (Bundle bundle)
		{
			OnCreate (bundle, Resource.Layout.DetailView3, null, Resource.Drawable.AfroBlack, false, false);
			
			FindViewById (Resource.Id.back).Click += delegate (object o, EventArgs s)
			{
				if(FindViewById(Resource.Id.lvWindow).Visibility == ViewStates.Visible)
				{
					FindViewById(Resource.Id.lvWindow).Visibility = ViewStates.Gone;
				}
				else
				{
					Finish();
				}
			};
		}

		/// <summary>
		/// While the screen is active, the list is rebuilt now after _itemsLoaded is cleared.
		/// Otherwise only the dirty flag is set, and OnResume rebuilds the list later.
		/// </summary>
		public override void Packages_UpdatesChanged (object sender, EventArgs e)
		{
			if(m_bIsActive)
			{
				_itemsLoaded = false;
				OnLoadItems();
			}
			else
			{
				m_bDataIsDirty = true;
			}
		}

		/// <summary>
		/// Title and Body are inserted as raw markup. For example, items ("A","x") and ("B","y")
		/// give "&lt;html&gt;&lt;body&gt;&lt;b&gt;A&lt;/b&gt;&lt;br/&gt;x&lt;br /&gt;&lt;hr
		/// /&gt;&lt;b&gt;B&lt;/b&gt;&lt;br/&gt;y&lt;br /&gt;&lt;hr
		/// /&gt;&lt;/body&gt;&lt;/html&gt;". An empty list gives an empty body.
		/// </summary>
		public override void OnLoadItems ()
		{
			List<ListItem> items = GetModuleData<ListItem>();
			
			// Each is title and body.
			
			string disp = "<html><body>";
			
			foreach(ListItem item in items)
			{
				disp += "<b>" + item.Title + "</b><br/>";
				disp += item.Body;
				disp += "<br /><hr />";
			}
			
			disp += "</body></html>";
			
			FindViewById<WebView>(Resource.Id.listwebview).LoadDataWithBaseURL(null, disp, "text/html", "UTF-8", null);
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			
			m_bIsActive = true;
			
			// This repeats the OnLoadItems rendering but runs only when data changed while the
			// screen was paused, or on the first resume.
			if(m_bDataIsDirty)
			{ 
				List<ListItem> items = GetModuleData<ListItem>();
				
				// Each is title and body.
				
				string disp = "<html><body>";
				
				foreach(ListItem item in items)
				{
					disp += "<b>" + item.Title + "</b><br/>";
					disp += item.Body;
					disp += "<br /><hr />";
				}

				disp += "</body></html>";
			
				FindViewById<WebView>(Resource.Id.listwebview).LoadDataWithBaseURL(null, disp, "text/html", "UTF-8", null);
				
				m_bDataIsDirty = false;
			}
		}
		
		protected override void OnPause ()
		{
			base.OnPause ();
			
			m_bIsActive = false;
		}

		/// <summary>
		/// When the overlay is visible, back closes only the overlay.
		/// </summary>
		public override void OnBackPressed ()
		{
			if(FindViewById(Resource.Id.lvWindow).Visibility == ViewStates.Visible)
			{
				FindViewById(Resource.Id.lvWindow).Visibility = ViewStates.Gone;
				return;
			}

			base.OnBackPressed ();
		}
	}

    public class ListAdapter : BaseAdapter<ListItem>
    {
        Activity context;
        List<ListItem> items;
		LayoutInflater m_li;

        public ListAdapter(Activity context, List<ListItem> items)
        {
            this.context = context;
            this.items = items;
			this.m_li = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
        }

        /// <summary>
        /// Row ids are simply list positions.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

		public override int Count
		{
			get { return items.Count; }
		}
		
		public override ListItem this[int position] 
		{  
			get { return items[position]; }
		}
		
		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			View v = convertView;
			
			// Web settings and the page client are applied only to newly inflated rows. Recycled
			// rows keep the settings they already have.
			if (v == null)
            {
				v = m_li.Inflate (Resource.Layout.ListItemView, null);

				ReflectionUtil.SetSoftwareLayer(v.FindViewById(Resource.Id.listitemwebview));

				v.FindViewById<WebView>(Resource.Id.listitemwebview).Settings.DomStorageEnabled = true;
				v.FindViewById<WebView>(Resource.Id.listitemwebview).Settings.JavaScriptEnabled = true;
				v.FindViewById<WebView>(Resource.Id.listitemwebview).SetWebViewClient (new BrowserWebViewClient (context));
			}
		
			v.FindViewById<TextView>(Resource.Id.listitemtextview).Text = items[position].Title;
			
			ReflectionUtil.SetSoftwareLayer(v.FindViewById(Resource.Id.listitemwebview));

			// The title and body are set on every call, so a recycled row always shows the item at
			// the current position.
			v.FindViewById<WebView>(Resource.Id.listitemwebview).LoadData(items[position].Body, "text/html", "UTF-8");

			return v;
		}
    }

	public class ListItemWebViewClient : WebViewClient
    {
		private Activity m_a;

		private WebView _webView;

		public ListItemWebViewClient(Activity activity, WebView webView)
		{
			m_a = activity;
			_webView = webView;
		}
		
		public override bool ShouldOverrideUrlLoading (WebView view, String url)
		{
			if (url.StartsWith("newtab:")) // url has been preprocessed to link to here
            {
                string newUrl = url.Substring(7);
                Intent i = new Intent(Intent.ActionView, Android.Net.Uri.Parse(newUrl));
				m_a.StartActivity(i);
            }
			else
			{
				IntBrowser.CreateInternalBrowser(m_a, url);
			}

			return true;
		}
		
		public override void OnReceivedSslError (WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
		{
			// Cancelling makes the WebView stop loading the page when there is a certificate
			// error.
			handler.Cancel();
		}

		// Workaround for external links opening to target _blank
        public override void OnPageFinished(WebView view, string url)
        {
            // Turns each target="_blank" link into a same-frame link prefixed with "newtab:", so
            // that ShouldOverrideUrlLoading sends it outside the app. The script runs on the
            // WebView given to the constructor, not on the view parameter.
            string js = "javascript: var allLinks = document.getElementsByTagName('a'); if (allLinks) {var i;for (i=0; i<allLinks.length; i++) {var link = allLinks[i];var target = link.getAttribute('target'); if (target && target == '_blank') {link.setAttribute('target','_self');link.href = 'newtab:'+link.href;}}}";

            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Kitkat)
            {
                // In KitKat+ you should use the evaluateJavascript method
                _webView.EvaluateJavascript(js, null);
            }
            else
            {
                // Before KitKat, the script runs by loading it as a "javascript:" URL.
                _webView.LoadUrl(js);
            }
        }
	}
}
