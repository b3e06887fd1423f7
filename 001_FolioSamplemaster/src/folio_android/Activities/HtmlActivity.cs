/*
 * Shows the HTML strings of the module's HtmlModule items, joined in order, in a WebView that has
 * custom page and chrome clients and a JavaScript bridge named "jshooks". OnResume marks the
 * screen active and renders the page. Packages_UpdatesChanged marks the data dirty and renders
 * again only while the screen is active. On KitKat and later, with external storage mounted,
 * DisplayHTML first copies the content HTMLfiles folder into the app's private files directory and
 * uses that copy as the base URL. Cookie syncing starts in OnStart and OnResume and stops in
 * OnPause and OnStop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;

using Cyvetix.Folio.Api;

using Norralor;
using Norralor.Models;

using folio_android.Controls;
using System.IO;


using folio_android.Utility;

namespace folio_android.Activities
{
	[Activity (Label = "Html", Theme = "@style/Theme.Splash", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]						
	public class HtmlActivity : BaseModuleViewController
	{
		/// <summary>
		/// Never assigned in this class, so it stays false unless set elsewhere, and OnBackPressed
		/// then takes its single-item branch.
		/// </summary>
		private bool m_bMultipleItems;
		/// <summary>
		/// While true, both the on-screen back button and the hardware back key do nothing.
		/// </summary>
		private bool m_bIsLoading;
		private bool m_bIsActive;

		/// <summary>
		/// Starts true so that the first DisplayHTML call copies the HTML files into private
		/// storage.
		/// </summary>
		private bool m_bDataIsDirty = true;

		public HtmlActivity ()
		{ }
		
		public HtmlActivity (Module module) : base (module)
		{ }
		
		protected override void OnCreate (Bundle bundle)
		{
			OnCreate (bundle, Resource.Layout.DetailView2, null, Resource.Drawable.AfroBlack, false, false);
			
			// Closes the lvWindow overlay if it is showing and otherwise finishes the activity.
			// Unlike OnBackPressed, it never does both.
			FindViewById (Resource.Id.back).Click += delegate (object o, EventArgs s)
			{
				if(m_bIsLoading)
				{
					return;
				}
				
				// Back to pager
				if(FindViewById(Resource.Id.lvWindow).Visibility == ViewStates.Visible)
				{
					FindViewById(Resource.Id.lvWindow).Visibility = ViewStates.Gone;
				}
				else
				{ 
					Finish();
				}
			};

			// Init CookieSyncManager. This fix the auto logout issue.
			CookieSyncManager.CreateInstance (this);

            Norralor.Logging.LogAction(Norralor.LoggingActionEnum.HtmlView);

			WebView webView = this.FindViewById<WebView>(Resource.Id.webview);
			ReflectionUtil.SetSoftwareLayer(webView);
			
			webView.SetWebViewClient (new HtmlWebViewClient (this));
			webView.SetWebChromeClient (new HtmlWebChromeClient (this));
			
			// Pages loaded into this view can call the JSHTMLHooks object through the global name
			// "jshooks".
			webView.AddJavascriptInterface (new JSHTMLHooks (this), "jshooks");
			webView.Settings.JavaScriptEnabled = true;
			webView.Focusable = true;
			webView.FocusableInTouchMode = true;
			webView.Settings.DomStorageEnabled = true;
			webView.Settings.AllowFileAccess = true;
		}
		
		public override void OnSaveInstanceState (Bundle outState, PersistableBundle outPersistentState)
		{
		}
		
		/// <summary>
		/// The HTML is redrawn immediately only while the screen is resumed. Otherwise the dirty
		/// flag stays set until the next OnResume.
		/// </summary>
		public override void Packages_UpdatesChanged (object sender, EventArgs e)
		{
			m_bDataIsDirty = true;

			if(m_bIsActive)
			{
				DisplayHTML ();
				m_bDataIsDirty = false;
			}
		}

		protected override void OnStart ()
		{
			base.OnStart ();
			
			// Start sync since we're active.
			CookieSyncManager.Instance.StartSync();
		}
		
		protected override void OnStop ()
		{
			base.OnStop ();
			
			// Stop the sync.
			CookieSyncManager.Instance.StopSync ();
		}
		
		protected override void OnResume ()
		{
			base.OnResume ();
			
			m_bIsActive = true;
			
			// Start sync since we're active.
			CookieSyncManager.Instance.StartSync ();

			DisplayHTML ();
			// Cleared only after DisplayHTML has run, because DisplayHTML reads the flag to decide
			// whether to copy the files again.
			m_bDataIsDirty = false;
		}
		
		protected override void OnPause ()
		{
			base.OnPause ();
			
			m_bIsActive = false;
			
			// Stop the sync.
			CookieSyncManager.Instance.StopSync ();
		}
		
		/// <summary>
		/// Joins every string of every HtmlModule into one document. Each "{base}" tag is replaced
		/// with the content folder's file URL, so "{base}img.png" becomes that URL followed by
		/// "img.png". When there are no modules, the WebView is left unchanged.
		/// </summary>
		public void DisplayHTML()
		{
			List<HtmlModule> modules = Module.GetTypedItems2<HtmlModule>();
			
			if(modules.Count > 0)
			{
				StringBuilder sb = new StringBuilder();
				
				foreach(HtmlModule htmlModule in modules)
				{
					foreach(string s in htmlModule.Items)
					{
						sb.Append(s);
					}
				}
				
				string baseUrl = "file:/" + Path.Combine(Globals.ContentPath, "contents", "files", "HTMLfiles") + "/";
								
				// Parse replacement tags.
				string sHtml = sb.ToString();

				if(sHtml.IndexOf("{base}") != -1)
				{
					sHtml = sHtml.Replace("{base}", baseUrl);
				}

				// The SDK string is parsed rather than compared directly. If parsing fails, the
				// value is 0 and the pre-KitKat path is taken.
				string sdkValue = Android.OS.Build.VERSION.Sdk;
								
				int iSDKVersion = 0;

				if(!int.TryParse(sdkValue, out iSDKVersion))
				{
					iSDKVersion = 0;
				}

				if (iSDKVersion >= (int)Android.OS.BuildVersionCodes.Kitkat)
				{
					try
					{ 
						if (Android.OS.Environment.ExternalStorageState == Android.OS.Environment.MediaMounted)
						{
							string strFilesPath = Path.Combine(FilesDir.AbsolutePath, "HTMLfiles");

							// The copy is made again whenever the destination is missing or the
							// data is dirty. Otherwise the existing copy is reused.
							if (!Directory.Exists(strFilesPath) || m_bDataIsDirty)
							{
								try
								{
									Directory.CreateDirectory(strFilesPath);

									if(Directory.Exists(Path.Combine(Globals.ContentPath, "contents", "files", "HTMLfiles")))
									{
										DirectoryCopy(Path.Combine(Globals.ContentPath, "contents", "files", "HTMLfiles"), strFilesPath, true);
									}
									
									// A base URL is supplied only when the markup has neither
									// "<html" nor "<base", so that its relative links can resolve.
									// Full documents get a null base. The checks are
									// case-sensitive.
									if(sHtml.IndexOf("<html") == -1 && sHtml.IndexOf("<base") == -1)
									{
										FindViewById<WebView>(Resource.Id.webview).LoadDataWithBaseURL("file://" + strFilesPath + "/", sHtml, "text/html", "UTF-8", null);
									}
									else
									{
										FindViewById<WebView>(Resource.Id.webview).LoadDataWithBaseURL(null, sHtml, "text/html", "UTF-8", null);
									}
								}
								catch(Exception)
								{
									// If creating or copying the private folder fails, the page
									// loads against the original content folder instead.
									if(sHtml.IndexOf("<html") == -1 && sHtml.IndexOf("<base") == -1)
									{
										FindViewById<WebView>(Resource.Id.webview).LoadDataWithBaseURL(baseUrl, sHtml, "text/html", "UTF-8", null);
									}
									else
									{
										FindViewById<WebView>(Resource.Id.webview).LoadDataWithBaseURL(null, sHtml, "text/html", "UTF-8", null);
									}
								}
							}
							else
							{
								if(sHtml.IndexOf("<html") == -1 && sHtml.IndexOf("<base") == -1)
								{
									FindViewById<WebView>(Resource.Id.webview).LoadDataWithBaseURL("file://" + strFilesPath + "/", sHtml, "text/html", "UTF-8", null);
								}
								else
								{
									FindViewById<WebView>(Resource.Id.webview).LoadDataWithBaseURL(null, sHtml, "text/html", "UTF-8", null);
								}
							}
						}
						else
						{
							if(sHtml.IndexOf("<html") == -1 && sHtml.IndexOf("<base") == -1)
							{
								FindViewById<WebView>(Resource.Id.webview).LoadDataWithBaseURL(baseUrl, sHtml, "text/html", "UTF-8", null);
							}
							else
							{
								FindViewById<WebView>(Resource.Id.webview).LoadDataWithBaseURL(null, sHtml, "text/html", "UTF-8", null);
							}
						}
					}
					catch(Exception ex)
					{
						// Any failure on this path is only logged, and no page is loaded.
						Android.Util.Log.Debug("Vanity", "KitKat code exception:" + ex.Message);
					}
				}
				else
				{
					if(sHtml.IndexOf("<html") == -1 && sHtml.IndexOf("<base") == -1)
					{
						FindViewById<WebView>(Resource.Id.webview).LoadDataWithBaseURL(baseUrl, sHtml, "text/html", "UTF-8", null);
					}
					else
					{
						FindViewById<WebView>(Resource.Id.webview).LoadDataWithBaseURL(null, sHtml, "text/html", "UTF-8", null);
					}
				}
			}
		}
		
		/// <summary>
		/// Recursively copies a folder tree and overwrites files that already exist in the
		/// destination. A missing source folder ends in an exception.
		/// </summary>
		public void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
		{		
		    // Get the subdirectories for the specified directory.
		    DirectoryInfo dir = new DirectoryInfo(sourceDirName);
		    DirectoryInfo[] dirs = dir.GetDirectories();
		
		    if (!dir.Exists)
		    {
		        throw new DirectoryNotFoundException(
		            "Source directory does not exist or could not be found: "
		            + sourceDirName);
		    }
		
		    // If the destination directory doesn't exist, create it.
		    if (!Directory.Exists(destDirName))
		    {
		        Directory.CreateDirectory(destDirName);
		    }
		
		    // Get the files in the directory and copy them to the new location.
		    FileInfo[] files = dir.GetFiles();
		    foreach (FileInfo file in files)
		    {
		        string strFilename = Path.Combine(destDirName, file.Name);
                file.CopyTo(strFilename, true);
		    }
		
		    // If copying subdirectories, copy them and their contents to new location.
		    if (copySubDirs)
		    {
		        foreach (DirectoryInfo subdir in dirs)
		        {
		            string strFoldername = Path.Combine(destDirName, subdir.Name);
		            DirectoryCopy(subdir.FullName, strFoldername, copySubDirs);
		        }
		    }
		}

		public override void OnBackPressed ()
		{
			if(m_bIsLoading)
			{
				return;
			}
			
			// With multiple items, the first back press shows the item list again and blanks the
			// WebView. A second back press leaves the activity.
			if(m_bMultipleItems)
            {
				if(FindViewById(Resource.Id.lvItems).Visibility == ViewStates.Gone)
				{
					FindViewById(Resource.Id.lvItems).Visibility = ViewStates.Visible;
					
					FindViewById<WebView>(Resource.Id.webview).LoadDataWithBaseURL(null, "<html><body></body></html>", "text/html", "utf-8", null);
				}
				else
				{
					base.OnBackPressed ();
				}
            }
			else
			{
				// Back to pager
				if(FindViewById(Resource.Id.lvWindow).Visibility == ViewStates.Visible)
				{
					FindViewById(Resource.Id.lvWindow).Visibility = ViewStates.Gone;
				}
				
				// Runs even after the overlay has been hidden, so one back press both closes the
				// overlay and leaves the activity.
				base.OnBackPressed ();
			}
		}
	}
}
