using System;
using System.Linq;

using Android.Locations;
using Android.OS;
using Android.App;
using Android.Views;
using Android.Text;
using Android.Content;
using Android.Net;
using Android.Webkit;

using Norralor.Services;
using Cymetra;
using Norralor;

using AppManager = Cyvetix.Folio.AppManager;

namespace folio_android.Controls
{
	public class BrowserWebViewClient : WebViewClient
	{
		private Activity m_vParent;

		public BrowserWebViewClient(Activity vParent)
		{
			m_vParent = vParent;
		}

		/// <summary>
		/// Every branch returns true, so the WebView never loads the URL itself; each branch hands
		/// it off instead.
		/// </summary>
		public override bool ShouldOverrideUrlLoading(WebView view, string url)
		{
			if (url.Contains("folio://"))
			{
				string sResource = url;
				if (sResource.StartsWith("newtab:"))
				{
					sResource = sResource.Substring(7);
				}

				String[] parts = sResource.Substring("folio://".Length).Split('/');

				if (parts.Length > 0)
				{
					if (parts[0].Equals("modules"))
					{
						String sModuleId = parts[1];

						if (sModuleId.StartsWith("location"))
							sModuleId = "va-locations1"; // kind of a hack but I'd rather locations1 stay because it's such a common thing on Folio sites so as long as it's there we'll use it
						
						// The lookup matches by Id first and falls back to matching by Type. Only
						// the URL part is lowercased, so the module's stored Id or Type must
						// already be lowercase to match.
						var module = AppManager.Content.Shell.Modules.FirstOrDefault(p => p.Id.Equals(sModuleId.ToLower()));

						if (module == null) {
							module = AppManager.Content.Shell.Modules.FirstOrDefault(p => p.Type.Equals(sModuleId.ToLower()));
						}

						// An unknown module id does nothing, but the URL is still consumed.
						if (module != null)
						{
							WidgetAndMenuCreator.StartModule(m_vParent, module);
						}
					}
					else if (parts[0].Equals("root"))
					{
						m_vParent.Finish();
					}
				}

				return true;
			}
			else if (url.StartsWith("newtab:"))
			{
				string data = url.Substring(7);
				Intent browser = new Intent(Intent.ActionView, Android.Net.Uri.Parse(data));
				m_vParent.StartActivity(browser);
				return true;
			}
			else if (url.StartsWith("tel:"))
			{
                // Fixes #3676
                string sNum = url.Replace("//", "");

                MessageBox.Confirm(Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-name",""), 
                    "Would you like to call " + sNum.Substring(sNum.IndexOf(':') + 1) + "?", delegate(bool ok)
				{
					if (ok)
					{
						// ACTION_DIAL opens the dialer with the number filled in; the user still
						// places the call.
						m_vParent.StartActivity(new Intent(Intent.ActionDial, Android.Net.Uri.Parse(sNum)));
					}
				});

				return true;
			}
			else
			{
				IntBrowser.CreateInternalBrowser(m_vParent, url);
				return true;
			}
		}

		public override void OnPageFinished(WebView view, string url)
		{
			// Only anchors with target _blank change: they stay in this frame, and their href
			// gains "newtab:" so the branches above handle them.
			var jsCode = "javascript: " + "var allLinks = document.getElementsByTagName('a'); " + "if (allLinks) {" + "var i;" + "for (i=0; i<allLinks.length; i++) {" + "var link = allLinks[i];" + "var target = link.getAttribute('target'); " + "if (target && target == '_blank') {" + "link.setAttribute('target','_self');" + "link.href = 'newtab:'+link.href;" + "}" + "}" + "}";

			// EvaluateJavascript is available from KitKat; older versions run the same javascript:
			// URL through LoadUrl.
			if(Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
			{
				view.EvaluateJavascript(jsCode, null);
			}
			else
			{
				view.LoadUrl(jsCode);
			}
		}
	}
}
