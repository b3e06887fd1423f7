using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Globalization;
using System.Xml.Linq;

using Android.Views;
using Android.Widget;
using Android.App;
using Android.Content;
using Android.Webkit;
using Android.OS;
using Android.Util;

using com.refractored.components.stickylistheaders;

using Norralor;
using Norralor.Models;

using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Models;
using Cyvetix.Ios;

using Cymetra;
using Cymetra.And;
using Cymetra.And.Packaging;
using Cymetra.And.Loggr;

using folio_android.Activities;
using folio_android.Widgets;
using folio_android.Utility;

namespace folio_android.Controls
{
	/// <summary>
	/// Holds static entry points plus the web view clients they install; the only shared state sits
	/// in the client instances and in MyApp fields written during the dashboard build.
	/// </summary>
	class WidgetAndMenuCreator
	{
		/// <summary>
		/// Rebuilds the dashboard from scratch: RemoveAllViews empties dashView first, so a second
		/// call replaces the header, the module containers and the widgets rather than appending to
		/// them. The activity must contain dashOverlay, dashView, top_webView and dashScrollView,
		/// and its Application must be a MyApp, which supplies screen size, density and the layout
		/// multiplier.
		/// </summary>
		public static void AddWidgetsToScrollView (Activity context)
		{
			LayoutInflater _inflater;
			LinearLayout p;
			// Counts views already placed in dashView; the header raises it to 1, so every module
			// container and widget after it gets the 24-pixel top margin.
			int i;

			context.FindViewById(Resource.Id.dashOverlay).SetBackgroundColor(Norralor.Resources.ColorHomeOverlay);

			_inflater = (LayoutInflater) context.GetSystemService(Context.LayoutInflaterService);
			p = context.FindViewById<LinearLayout>(Resource.Id.dashView);
			p.RemoveAllViews();

			// Add back the dashboard header...
			i = 0;

			LinearLayout.LayoutParams lp;

			WebView wv = context.FindViewById<WebView>(Resource.Id.top_webView);
			if (wv != null) {
				lp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ((MyApp) context.Application).ScreenHeight);
				// JavaScript must be on for the initDashboard, setTop and setNotificationNumber
				// calls the view client issues after load, and for the jshooks object registered
				// below.
				wv.Settings.JavaScriptEnabled = true;
				ReflectionUtil.SetSoftwareLayer(wv);

				// Disable web cache and reset render priority
				wv.Settings.SetRenderPriority(WebSettings.RenderPriority.High); // HIGH number = HIGHER priority
				wv.Settings.CacheMode = Android.Webkit.CacheModes.NoCache;

				// Exposes a JSTitleHooks instance to page scripts under the global name jshooks;
				// pages reach native code through it as well as through the URL schemes
				// TitleWebViewClient intercepts.
				wv.AddJavascriptInterface(new JSTitleHooks(context), "jshooks");
				// When a location is found this chrome client is replaced by a MainWebChromeClient
				// further down, so it stays installed only when there is no location.
				wv.SetWebChromeClient(new HtmlWebChromeClient(context));
			}

			// Falls back to the first known location when none is current; with no locations at
			// all, l stays null, no init call is built, and later only modules without a
			// location-bearing config element are shown.
			Norralor.Models.Location l = Norralor.Globals.Locations.Current;
			if (l == null) {
				l = Norralor.Globals.Locations.All.FirstOrDefault();
			}

			if (l != null) {

				// Testing widget loyalty tree signup
				bool bShowLoyalTreeSignupButton  = false;
				bool bIsLoyaltyTree = false;
				// Scans each va-html module for htmlmodule elements whose isLoyalTree attribute is
				// "yes" in any case. bIsLoyaltyTree records that at least one exists;
				// bShowLoyalTreeSignupButton is set when such an element's location names the
				// current location, either as the whole value or as one comma-separated entry,
				// e.g. "3,7" with l.Id "7". Both flags only move from false to true, and their
				// latest values are copied to MyApp after every module.
				foreach(Module module in Globals.Shell.Modules) {
					if(module.Type.Equals("va-html")) {

						foreach(XElement elem in module.XmlNode.Elements("htmlmodule")) {
							XAttribute attr = elem.Attribute("isLoyalTree");
							if(attr != null && attr.Value.ToLower().Equals("yes")) {
								bIsLoyaltyTree = true;
								// The location attribute is read without a null check, so an
								// element marked isLoyalTree needs one.
								var loc = elem.Attribute("location").Value;
								if(loc.IndexOf(',') != -1) {
									// check to see if any locations match
									var lo = loc.Split(',');
									// Entry match after a plain split: a non-empty FirstOrDefault
									// result means some entry equals l.Id exactly; entries are not
									// trimmed.
									if(!string.IsNullOrEmpty((from n in lo where n.Equals(l.Id) select n).FirstOrDefault()))
										bShowLoyalTreeSignupButton = true;
								}
								else {
									// check to see if module is for the current location
									if(loc.Equals(l.Id))
										bShowLoyalTreeSignupButton = true;
								}
							}
						}
					}

					((MyApp) context.ApplicationContext)._bIsLoyalTree = bIsLoyaltyTree;
					((MyApp) context.ApplicationContext)._bShowLoyalTreeButtons = bShowLoyalTreeSignupButton;
				}

				// A missing option becomes an empty message, which later fills the last argument
				// of the init call.
				string LTSignupMsg = Globals.Shell.Options.GetAsString("LoyalTreeSignupMessage", "");
				if(LTSignupMsg == null) LTSignupMsg = "";

				// Escapes the metadata JSON for a double-quoted JavaScript string: backslashes are
				// doubled before quotes are prefixed, because the other order would double the
				// backslashes just added. Each (char)0xFF in the JSON becomes three backslashes
				// followed by a quote.
				string js = Globals.Dashboard.Metadata.ToJSON(Norralor.Resources.ColorCaption).Replace("\\", "\\\\").Replace("\"", "\\\"").Replace(((char) 0xFF).ToString(), "\\\\\\\"");

				// The location JSON only has its quotes escaped so it can sit inside the second
				// double-quoted argument.
				string locCurr = l.ToJSON().Replace("\"", "\\\"");

				// Yields a call like initDashboard("<metadata>", "<location>", true, false,
				// "<message>"); the two flags are concatenated into the format string as bare
				// JavaScript booleans, and string.Format fills the three placeholders.
				string sJSONCall = string.Format("initDashboard(\"{0}\", \"{1}\", " + (bIsLoyaltyTree ? "true" : "false") + ", " + (bShowLoyalTreeSignupButton ? "true" : "false") + ", \"{2}\");", js, locCurr, LTSignupMsg);

				// The call is only stored here; TitleWebViewClient issues it from OnPageFinished,
				// after the page and its initDashboard function exist. Without a location the
				// client gets null and skips that step but still sets the notification count.
				wv.SetWebViewClient(new TitleWebViewClient(context, sJSONCall));
				wv.SetWebChromeClient(new MainWebChromeClient());
			}
			else
				wv.SetWebViewClient(new TitleWebViewClient(context, null));

			// background-file names the title HTML file on disk. Its folder also receives a copy
			// of the not-button.png asset, so the url(not-button.png) rules patched in below
			// resolve relative to the page.
			string strCurFile = Norralor.Globals.Dashboard.Options.GetAsFile("background-file", "");
			if (!string.IsNullOrEmpty(strCurFile)) {
				string strNewFile = Path.Combine(Path.GetDirectoryName(strCurFile), "not-button.png");
				// The asset is copied only when no file of that name exists yet; an exception
				// during CopyTo is swallowed and the build carries on.
				if(!File.Exists(strNewFile)) {
					Stream s = context.Assets.Open("not-button.png");
					using (var destination = new FileStream(strNewFile, FileMode.Create)) {
						try {
							s.CopyTo(destination);
						}
						catch (Exception) {
						}
						destination.Close();
					}
					s.Close();
				}


				// If we have not yet marked up the HTML file, then do so...
				string title_contents = File.ReadAllText(strCurFile);

				// The presence of setNotificationNumber marks a file already patched, so the CSS,
				// script and markup are injected only once and the file is rewritten only on that
				// first pass; an empty file is left alone.
				if (!string.IsNullOrEmpty(title_contents) && (title_contents.IndexOf("setNotificationNumber") == -1)) {
					// Each piece goes just before the first occurrence of its closing tag; when a
					// tag is missing that piece is skipped and the others are still applied. The
					// CSS styles the bar grey under .notification and red under .rednotification.
					int head = title_contents.IndexOf("</style>");
					if(head > -1) {
						title_contents = title_contents.Substring(0, head) +
							"\r\n\r\n.notification div {\r\n" +
							"background: url(not-button.png) no-repeat; \r\n" +
							"background-size: 16px 16px;\r\n" +
							"background-position:10px 8px;\r\n" +
							"background-color: rgba(0,0,0,0.5);\r\n" +
							"width: auto;\r\n" +
							"height: 25px;\r\n" +
							"padding-right: 10px;\r\n" +
							"border-radius: 4px;\r\n" +
							"-webkit-font-smoothing: antialiased;\r\n" +
							"}\r\n" +
							".rednotification div {\r\n" +
							"background: url(not-button.png) no-repeat; \r\n" +
							"background-size: 16px 16px;\r\n" +
							"background-position:10px 8px;\r\n" +
							"background-color: rgba(192,0,0,0.5);\r\n" +
							"width: auto;\r\n" +
							"height: 25px;\r\n" +
							"padding-right: 10px;\r\n" +
							"border-radius: 4px;\r\n" +
							"-webkit-font-smoothing: antialiased;\r\n" +
							"}\r\n" +
							title_contents.Substring(head);
					}
					// The injected setNotificationNumber shows "Notifications" with the grey class
					// for 0. Otherwise it shows "1  Notification" or, e.g. for 3, "3
					// Notifications", and any non-zero value switches notDiv to the red class.
					head = title_contents.IndexOf("</script>");
					if(head > -1) {
						title_contents = title_contents.Substring(0, head) +
							"\r\n\r\n" +
							"\tfunction setNotificationNumber(iValue) {\r\n" +
							"\t\tif(iValue == 0) {\r\n" +
							"\t\t\tdocument.getElementById('not').innerText = 'Notifications';\r\n" +
							"\t\t\tdocument.getElementById('notDiv').className='notification hotspot';\r\n" +
							"\t\t} else " +
							" {\r\n" +
							"\t\t\tif(iValue == 1) document.getElementById('not').innerText = iValue + '  Notification';\r\n" +
							"\t\t\telse " +
							" document.getElementById('not').innerText = iValue + '  Notifications'; " +
							"document.getElementById('notDiv').className='rednotification hotspot';\r\n" +
							"\t\t}\r\n" +
							"\t}\r\n" +
							"\r\n" +
							title_contents.Substring(head);
					}
					head = title_contents.IndexOf("</body>");
					if(head > -1) {
						title_contents = title_contents.Substring(0, head) +
							"<div class='clear'></div>\r\n\r\n" +
							"<div id='notDiv' class='notification hotspot'>\r\n" +
							"<a id='notA' href='folio://modules/notifications'>\r\n" +
							"<div id='not'>Notifications</div></a></div>\r\n" +
							title_contents.Substring(head);
					}
					try {
						// A failed write is ignored; the file then still lacks the marker
						// function, so patching is attempted again on the next build.
						File.WriteAllText(strCurFile, title_contents);
					}
					catch(Exception) {
					}
				}
			}

			wv.SetBackgroundColor(Android.Graphics.Color.Transparent);

			// Wraps the header web view in a CView one screen tall; the ScrollEvent handler below
			// keeps its YPos equal to the scroll view's current offset.
			CView cview = new CView(context, wv);
			cview.Enabled = true;
			lp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ((MyApp) context.Application).ScreenHeight);
			cview.LayoutParameters = lp;
			cview.SetBackgroundColor (Android.Graphics.Color.Transparent);

			OBScrollView osv = context.FindViewById<OBScrollView>(Resource.Id.dashScrollView);
			osv.ScrollEvent += (object a, EventArgs c) => {
				cview.YPos = osv.ScrollY;
			};

			p.AddView(cview);
			context.FindViewById(Resource.Id.dashScrollView).Enabled = false;

			// With a background file configured, the header loads title2.html from the same folder
			// in place of title.html; a path that does not contain "title.html" is loaded as
			// given.
			if (!String.IsNullOrEmpty(Norralor.Globals.Dashboard.Options.GetAsFile("background-file", ""))) {

				wv.ClearView();

				string sTitle2Url = "file://" + Norralor.Globals.Dashboard.Options.GetAsFile("background-file", "");
				// now the file they would like to use...
				sTitle2Url = sTitle2Url.Replace("title.html", "title2.html");

				Log.Debug("Vanity", "Setting webview URL to " + sTitle2Url);
				wv.LoadUrl(sTitle2Url);
			}

			// Counts the header. The increment computed next starts the module loop at 170 dp in
			// pixels, e.g. 340 at density 2.0; it carries from module to module and is reset to 0
			// only after a container is added, so a type block that sets no height leaves the
			// previous value in force.
			i++;

			// Iterate through widgets and fill each with attributes
			int increment = (int) (170.0f * ((MyApp) context.Application).m_metrics.Density);

			View container;
			// Carries over between modules like increment; each type block below sets it, and it
			// selects whether the final height is scaled or used as raw pixels.
			bool imageMod = false;
			// Null when there is no location, which switches the visibility rule below to "no
			// config element only".
			string sCurrentLocation = l == null ? null : l.Id;
			// Sections are visited by ascending Order and modules in list order, which fixes the
			// top-to-bottom order of the containers.
			foreach (Section section in AppManager.Content.Shell.Sections.OrderBy(o => o.Order).ToList()) {
				foreach (Module module in section.Modules) {
					bool add = false;
					// A module without an enabled option is treated as disabled and skipped.
					if (module.Options.GetAsBool("enabled", false)) {
						XElement x = null;
						// For these five types the config element is the first that exists of
						// htmlmodule, urlmodule, list, a cards element whose location equals the
						// current one or is empty, and images; all other types keep x null and
						// count as not location-bound.
						if (module.Type.Equals("va-html") || module.Type.Equals("va-url") || module.Type.Equals("va-images") || module.Type.Equals("va-lists") || module.Type.Equals("va-punchcards")) {
							x = module.XmlNode.Element("htmlmodule");
							if (x == null)
								x = module.XmlNode.Element("urlmodule");
							if (x == null)
								x = module.XmlNode.Element("list");
							if (x == null)
								x = (from o in module.XmlNode.Elements ("cards") where (string)o.Attribute ("location") == sCurrentLocation || string.IsNullOrEmpty((string)o.Attribute("location")) select o).FirstOrDefault ();
							if (x == null)
								x = module.XmlNode.Element("images");
						}
						// With a current location, an element without a location shows everywhere,
						// a single location must match exactly, and a comma list is tested by a
						// substring search over the whole attribute, e.g. "2,5" with current "5"
						// adds the module. Without a current location a module is added only when
						// x is null.
						if (!string.IsNullOrEmpty (sCurrentLocation)) {
							if (x != null) {
								String loc = (string)x.Attribute("location") ?? "";
								if (loc.IndexOf (",") != -1)
									add = loc.Contains (sCurrentLocation);
								else if (!string.IsNullOrEmpty (loc))
									add = loc.Equals (sCurrentLocation);
								else
									add = true;
							}
							else
								add = true;
						}
						else
							add = x == null;

						if (add) {
							container = _inflater.Inflate(Resource.Layout.WidgetContainer, null);
							container.SetBackgroundColor(Norralor.Resources.ColorWidgetBackground);
							// Tag "type#id", e.g. "va-menu#m1"; the click handler splits it at
							// '#'.
							container.Tag = module.Type + "#" + module.Id;


							// The section's EnableCaption switches the module title and the top
							// image on or off together.
							if (section.EnableCaption) {
								container.FindViewById<TextView>(Resource.Id.widgetText).Text = module.Title;
								container.FindViewById<TextView>(Resource.Id.widgetText).Visibility = ViewStates.Visible;
								container.FindViewById(Resource.Id.widgetImageTop).Visibility = ViewStates.Visible;
							} else {
								container.FindViewById<TextView>(Resource.Id.widgetText).Visibility = ViewStates.Gone;
								container.FindViewById(Resource.Id.widgetImageTop).Visibility = ViewStates.Gone;	
							}


							// Each block below sets an icon, adds its module view to
							// widget_content and picks a height in increment; 0 means nothing to
							// show, and the check after the blocks then drops the container.
							if (module.Type.Equals("va-menu")) {
								imageMod = false;
								if (module.Items != null) {
									if (module.Items.Count != 0) {
										container.FindViewById<ImageView>(Resource.Id.widgetImage).SetImageResource(Resource.Drawable.orange_g);
										MenuModule mm = new MenuModule(context, module);
										container.FindViewById<LinearLayout>(Resource.Id.widget_content).AddView(mm);

										// A dp-like value: because imageMod is false it is later
										// multiplied by the layout multiplier and density.
										increment = 160;
									} else {
										increment = 0;	
									}
								}
							}

							if (module.Type.Equals("va-products")) {
								// Image-style modules use raw pixels: GetWidgetHeightForBitmap is
								// asked for the height at the screen width minus 16, and 240
								// pixels is used when it returns 0.
								imageMod = true;
								if (module.Items != null) {
									if (module.Items.Count != 0) {
										container.FindViewById<ImageView>(Resource.Id.widgetImage).SetImageResource(Resource.Drawable.Shopping_Bag_White);
										ProductsModule pm = new ProductsModule(context, module);
										container.FindViewById<LinearLayout>(Resource.Id.widget_content).AddView(pm);

										int iHeight = folio_android.Utility.ImageInfo.GetWidgetHeightForBitmap (module, ((MyApp) context.Application).ScreenWidth - 16);
										if (iHeight != 0)
											increment = iHeight;
										else
											increment = 240;
									} else {
										increment = 0;	
									}
								}
							}


							if (module.Type.Equals("va-services")) {
								imageMod = true;
								if (module.Items != null) {
									if (module.Items.Count != 0) {
										container.FindViewById<ImageView>(Resource.Id.widgetImage).SetImageResource(Resource.Drawable.Shopping_Bag_White);
										ServicesModule pm = new ServicesModule(context, module);
										container.FindViewById<LinearLayout>(Resource.Id.widget_content).AddView(pm);

										int iHeight = folio_android.Utility.ImageInfo.GetWidgetHeightForBitmap (module, ((MyApp) context.Application).ScreenWidth - 16);
										if (iHeight != 0)
											increment = iHeight;
										else
											increment = 240;
									} else {
										increment = 0;	
									}
								}
							}


							if (module.Type.Equals("va-events")) {
								imageMod = false;
								if (module.Items != null) {
									if (module.Items.Count != 0) {
										container.FindViewById<ImageView>(Resource.Id.widgetImage).SetImageResource(Resource.Drawable.Calendar_White);
										EventModule em = new EventModule(context, module);
										container.FindViewById<LinearLayout>(Resource.Id.widget_content).AddView(em);

										increment = 200;							
									} else {
										increment = 0;	
									}
								}
							}


							if (module.Type.Equals("va-locations")) {
								imageMod = false;
								// increment is zeroed first so that null Items hide the container;
								// an empty but non-null Items list still shows it at 180.
								increment = 0;
								// Location has to be defined
								if (module.Items != null) {
									container.FindViewById<ImageView>(Resource.Id.widgetImage).SetImageResource(Resource.Drawable.Location_White);
									LocationModule lm = new LocationModule(context, module);
									container.FindViewById<LinearLayout>(Resource.Id.widget_content).AddView(lm);

									increment = 180;							
								}
							}


							if (module.Type.Equals("va-specials")) {
								imageMod = false;
								if (module.Items != null) {
									if (module.Items.Count != 0) {
										container.FindViewById<ImageView>(Resource.Id.widgetImage).SetImageResource(Resource.Drawable.Featured_White);
										SpecialsModule sm = new SpecialsModule(context, module);
										container.FindViewById<LinearLayout>(Resource.Id.widget_content).AddView(sm);

										increment = 160;							
									} else {
										increment = 0;
									}					
								}
							}


							if (module.Type.Equals("va-coupons")) {
								imageMod = false;
								if (module.Items != null) {
									if (module.Items.Count != 0) {
										container.FindViewById<ImageView>(Resource.Id.widgetImage).SetImageResource(Resource.Drawable.Shopping_Bag_White);
										CouponModule cm = new CouponModule(context, module);
										container.FindViewById<LinearLayout>(Resource.Id.widget_content).AddView(cm);

										increment = 180;							
									} else {
										increment = 0;	
									}
								}
							}


							if (module.Type.Equals("va-punchcards")) {
								imageMod = false;
								if (module.Items != null) {
									// Only a non-null Items list is required here, so an empty
									// punchcard list still gets a 160 container; with null Items
									// increment is left as it was.
									if(module.Items != null) {
										container.FindViewById<ImageView>(Resource.Id.widgetImage).SetImageResource(Resource.Drawable.Punchcard);
										PunchcardModule pm = new PunchcardModule(context, module);
										container.FindViewById<LinearLayout>(Resource.Id.widget_content).AddView(pm);

										increment = 160;							
									} else {
										increment = 0;	
									}						
								}
							}

							if (module.Type.Equals("va-images")) {
								imageMod = false;
								if (module.Items != null) {
									if (module.Items.Count != 0) {
										container.FindViewById<ImageView>(Resource.Id.widgetImage).SetImageResource(Resource.Drawable.Color);
										PictureModule pm = new PictureModule(context, module);
										container.FindViewById<LinearLayout>(Resource.Id.widget_content).AddView(pm);

										increment = 280;								
									} else {
										increment = 0;	
									}
								}
							}

							if (module.Type.Equals("va-lists")) {
								imageMod = false;
								if (module.Items != null) {
									if (module.Items.Count != 0) {
										container.FindViewById<ImageView>(Resource.Id.widgetImage).SetImageResource(Resource.Drawable.IconList);
										ListModule lm = new ListModule(context, module);
										container.FindViewById<LinearLayout>(Resource.Id.widget_content).AddView(lm);

										increment = 200;
									} else {
										increment = 0;	
									}							
								}
							}


							if (module.Type.Equals("va-html")) {
								// va-html modules whose Section is va-htmllt never get a
								// container.
								if (module.Section.Equals("va-htmllt")) {
									// don't add widget...
									increment = 0;								
								} else {
									imageMod = true;
									if (module.Items != null) {
										if (module.Items.Count != 0) {
											container.FindViewById<ImageView>(Resource.Id.widgetImage).SetImageResource(Resource.Drawable.WhiteCode);
											HtmlWidgetModule msm = new HtmlWidgetModule(context, module);
											container.FindViewById<LinearLayout>(Resource.Id.widget_content).AddView(msm);

											int iHeight = folio_android.Utility.ImageInfo.GetWidgetHeightForBitmap (module, ((MyApp) context.Application).ScreenWidth - 16);
											if (iHeight != 0)
												increment = iHeight;
											else
												increment = 240;

										} else {
											increment = 0;	
										}
									}
								}							
							}

							// Sized like the other image-style modules, from
							// GetWidgetHeightForBitmap or a 240-pixel fallback.
							if (module.Type.Equals("va-url")) {
								imageMod = true;
								// Just going to assume its an iframe widget...
								if (module.Items != null) {
									if (module.Items.Count != 0) {
										container.FindViewById<ImageView>(Resource.Id.widgetImage).SetImageResource(Resource.Drawable.WhiteCode);
										UrlWidgetModule uwm = new UrlWidgetModule(context, module);
										container.FindViewById<LinearLayout>(Resource.Id.widget_content).AddView(uwm);

										int iHeight = folio_android.Utility.ImageInfo.GetWidgetHeightForBitmap (module, ((MyApp) context.Application).ScreenWidth - 16);
										if (iHeight != 0)
											increment = iHeight;
										else
											increment = 240;
									} else {
										increment = 0;	
									}
								}
							}

							// Non-image heights are scaled: 200 with multiplier 1.0 at density 3.0
							// gives 600 pixels; image heights are applied unchanged.
							if (increment != 0) {
								// Tints whichever icon the type block chose white.
								container.FindViewById<ImageView>(Resource.Id.widgetImage).SetColorFilter(Android.Graphics.Color.White);
								if (!imageMod) {
									lp = new LinearLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, (int) (increment * ((MyApp) Android.App.Application.Context).m_fLayoutMultiplier * ((MyApp) context.Application).m_metrics.Density));
								} else {
									lp = new LinearLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, increment);
								}
								if (i > 0)
									lp.TopMargin = 24;
								container.LayoutParameters = lp;

								// The handler finds its module through the first child of
								// widget_content, which must be a GenericModule; a container with
								// no children does nothing when tapped.
								container.Click += delegate (object o, EventArgs s) {
									string sModuleType = ((string)((View) o).Tag).Split (new char[] { '#' })[0];
									LinearLayout wlContent = ((View) o).FindViewById<LinearLayout> (Resource.Id.widget_content);
									if(wlContent.ChildCount > 0) {
										Module moduleItem = (wlContent.GetChildAt(0) as GenericModule).Module;
										StartModule(context, moduleItem);
									}
								};
								p.AddView(container);

								i++;
								// Resets the height so the next module must set its own, as
								// described where increment is declared.
								increment = 0;
							}
						}
					}
				}
			}

			// Dashboard widgets are appended after all module containers and are not filtered by
			// location.
			foreach (Norralor.Models.Widget widget in Norralor.Globals.Dashboard.Widgets) {
				View convertView = _inflater.Inflate(Resource.Layout.HtmlWidget, null);
				convertView.SetBackgroundColor(Norralor.Resources.ColorWidgetBackground);

				convertView.FindViewById<TextView>(Resource.Id.widgetText).Text = widget.Title;
				// Uses widget.Height, or 200 when it truncates to 0, times the layout multiplier
				// and density; Height 150 with multiplier 1.0 at density 2.0 gives 300 pixels.
				increment = ((int) widget.Height != 0) ? (int)((widget.Height * ((MyApp) Android.App.Application.Context).m_fLayoutMultiplier) * ((MyApp) context.Application).m_metrics.Density) : (int)(200f * ((MyApp) Android.App.Application.Context).m_fLayoutMultiplier * ((MyApp) context.Application).m_metrics.Density);
				lp = new LinearLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, increment);
				if (i > 0)
					lp.TopMargin = 24;
				convertView.LayoutParameters = lp;

				// Adding WebView
				WebView wv1 = convertView.FindViewById<WebView>(Resource.Id.webView1);
				wv1.Settings.JavaScriptEnabled = true;

				wv1.Focusable = true;
				wv1.FocusableInTouchMode = true;
				wv1.SetLayerType(Android.Views.LayerType.Software, null);

				// On press or release the tapped web view takes focus if it lacks it; Handled
				// stays false so the web view still processes the touch itself.
				wv1.Touch += delegate(object s, View.TouchEventArgs e) {
					if(e.Event.Action == MotionEventActions.Up || e.Event.Action == MotionEventActions.Down) {
						if(!((WebView) s).HasFocus) {
							((WebView) s).RequestFocus();
						}
					}
					e.Handled = false;
				};

				wv1.SetWebViewClient(new WidgetWebViewClient(context));
				// As a new requirment, need to pass tax variable to any loaded html...
				string vUrl = "file://" + widget.Html;
				List<string> vVariables = new List<string>();
				if(!string.IsNullOrEmpty(widget.Options.GetAsString("tax-rate", ""))) {					
					vVariables.Add("tax=" + widget.Options.GetAsString("tax-rate", ""));
				}
				if(vVariables.Count > 0) 
					vUrl += "?" + string.Join("&", vVariables);

				wv1.LoadUrl(vUrl);

				wv1.SetBackgroundColor(Android.Graphics.Color.Argb(0x00, 0x00, 0x00, 0x00));
				p.AddView(convertView);
				// Forces a redraw after the view joins dashView.
				wv1.Invalidate();

				i++;
			}
		}

		/// <summary>
		/// Starts the module.
		/// </summary>
		/// <returns><c>true</c>, if module was started, <c>false</c> otherwise.</returns>
		/// <param name="a">The activity starting the module</param>
		/// <param name="m">The module to start</param>
		public static bool StartModule(Activity a, Module m)
		{
			// A null module or a type without a registration in AppManager.Modules produces an
			// alert and false, so callers can tell that nothing opened.
			if (m == null || Cyvetix.Folio.AppManager.Modules.Find(m.Type) == null) {
				// isn't defined ...
				new AlertDialog.Builder(a)
					.SetTitle(Android.Resource.String.DialogAlertTitle)
					.SetIcon(Android.Resource.Drawable.IcDialogAlert)
					.SetMessage("Module not defined")
					.SetPositiveButton("OK", delegate(object i, DialogClickEventArgs c){ /* do nothing */ })
					.Show();
				return false;
			}

			// Only connectivity to the internet would do this to us...
			if (!CanNetworkWidgetRun(m)) {
				// The alert is titled with the app-name config option.
				MessageBox.Alert (AppManager.Config.Options.GetAsString ("app-name", ""), "You must have an Internet connection to use this feature. Verify your connection and refresh.");
				return false;
			}

			// Listed types are pushed for a result tagged with their ModuleReturnID, letting the
			// activity's result handling tell which screen returned; any other type is pushed
			// without a result.
			ModuleViewController mvc = ModuleViewController.CreateFromModule(a, m);
			if (m.Type.Equals("va-specials")) {
				mvc.PushActivityForResult(a, (int)ModuleReturnID.Specials);
				return true;
			}
			if (m.Type.Equals("va-menu")) {
				mvc.PushActivityForResult(a, (int)ModuleReturnID.Menus);
				return true;
			}
			if (m.Type.Equals("va-locations")) {
				mvc.PushActivityForResult(a, (int)ModuleReturnID.Locations);
				return true;
			}
			if (m.Type.Equals("va-coupons")) {
				mvc.PushActivityForResult(a, (int)ModuleReturnID.Coupons);
				return true;
			}
			if (m.Type.Equals("va-punchcards")) {
				mvc.PushActivityForResult(a, (int)ModuleReturnID.Punchcards);
				return true;
			}
			if (m.Type.Equals("va-locations")) {
				mvc.PushActivityForResult(a, (int)ModuleReturnID.Locations);
				return true;
			}
			mvc.PushActivity();
			return true;
		}

		/// <summary>
		/// Only va-punchcards, va-coupons and va-url depend on Network.Availability.HasInternet;
		/// every other type returns true whatever the network state.
		/// </summary>
		public static bool CanNetworkWidgetRun(Module m) {
			if (m.Type.Equals ("va-punchcards") || m.Type.Equals ("va-coupons") || m.Type.Equals ("va-url")) {
				if (Network.Availability.HasInternet)
					return true;
				else
					return false;
			}
			return true;
		}

		/// <summary>
		/// Installed on the header web view. ShouldOverrideUrlLoading tests schemes in a fixed
		/// order; most branches return true so the view does not navigate, and data requests are
		/// answered later by loading javascript:callback(...) or evaluating script on the UI
		/// thread. OnPageFinished runs the init call and sets the notification count.
		/// </summary>
		private class TitleWebViewClient : WebViewClient
		{
			/// <summary>
			/// True keeps http and https links inside this view; false sends them to the internal
			/// browser. Nothing in this class changes it.
			/// </summary>
			public bool KeepInUrlWebView = true;
			private Activity m_activity;
			private string m_sJSONCall;

			public TitleWebViewClient (Activity activity, string sJSONCall) : base()
			{
				Log.Debug("Vanity", "TitleWebViewClient created: " + ((string.IsNullOrEmpty(sJSONCall) ? "No JSON" : sJSONCall)));
				m_a = activity;
				m_activity = activity;
				m_sJSONCall = sJSONCall;
				m_objRequestLock = new object();
			}

			public override bool ShouldOverrideUrlLoading (WebView view, string url)
			{
				Log.Debug("Vanity", "TitleWebViewClient:ShouldOverrideUrlLoading called: " + url);
				if (url.StartsWith("file://")) {
					return true;
				}
				// With telephony, the user confirms before the dialer opens, with %20 turned back
				// into spaces, e.g. "tel:12%2034" asks about "12 34"; without telephony an alert
				// is shown instead.
				if(url.StartsWith("tel:")) {
					if(m_activity.PackageManager.HasSystemFeature("android.hardware.telephony")) {
						var sURL = url.Replace("%20", " ");
						MessageBox.Confirm(Cyvetix.Folio.AppManager.Config.Options.GetAsString ("app-name", ""), "Would you like to call " + sURL.Substring(4) + "?", 
							delegate (bool ok) {
							if(ok)
								m_activity.StartActivity (new Intent (Intent.ActionDial, Android.Net.Uri.Parse (sURL)));
						});
					}
					else {
						MessageBox.Alert(Cyvetix.Folio.AppManager.Config.Options.GetAsString ("app-name", ""), "This device is not able to make phone calls!");	
					}
					return true;
				}
				if(url.StartsWith("folio://")) {
					// Begin Common Handling
					string[] data = url.Substring(8).Split(new char[] { '?' }); // Our parameters are optional for navigation actions
					string[] p = data[0].Split(new char[] { '/' });
					if(p.Length > 1 && p[0].Equals("modules")) {
						string sModuleId = p[1];
						if(sModuleId.StartsWith("location")) {
							sModuleId = "va-locations1";
						}
						if(sModuleId.StartsWith("notifications")) {
							Threading.InvokeOnMainThread(new Action(() => {
								m_activity.StartActivityForResult(typeof(folio_android.Activities.NotificationsActivity), (int)ModuleReturnID.Notifications);
							}));
							return true;
						}

						Module module = AppManager.Content.Shell.Modules.FirstOrDefault(q => q.Id.Equals(sModuleId.ToLower()));
						if(module != null) {
							if(data.Length > 1) {
								Settings.SetString("htmlmodparam", data[1]);
							}
							WidgetAndMenuCreator.StartModule(m_activity, module);
							return true;
						}
					}
					return true;
				}
				Log.Debug("Vanity", "HtmlWebViewClient:ShouldOverrideUrlLoading(): url=" + url.ToLower());
				// From here on schemes are compared lower-cased, while the checks above were
				// case-sensitive. On a page loaded over http or https, only http, folio: and
				// newtab: URLs get past the next check.
				string sPageUrl = view.Url == null ? "" : view.Url.ToLower();
				if((sPageUrl.StartsWith("http://") || sPageUrl.StartsWith("https://")) && url.Contains("://") && !url.ToLower().StartsWith("http") && !url.ToLower().StartsWith("folio:") && !url.ToLower().StartsWith("newtab:")) {
					// The bridge schemes answer the app's own pages, not a remote site shown in this view
					return true;
				}
				if(url.ToLower().StartsWith("setvar://")) {
					string[] data = url.Substring(9).Split(new char[] { '#' });
					if(data.Length == 2) {
						// store the value to the global "user.xml"
						User cur = AppManager.Users.CurrentUser;
						cur.SetValue(data[0], data[1]);
						new Cyvetix.Folio.Stores.Users().Update(cur);
					}
					return true;
				}
				if(url.ToLower().StartsWith("folio:")) {
					string[] p = url.ToLower().Substring(8).Split(new char[] { '/' });
					if(p.Length > 1 && p[0].Equals("modules")) {
						string sModuleId = p[1];
						if(sModuleId.StartsWith("location")) {
							sModuleId = "va-locations1";
						}
						Module module = AppManager.Content.Shell.Modules.FirstOrDefault(q => q.Id.Equals(sModuleId.ToLower()));
						if(module == null) {
							module = (from q in AppManager.Content.Shell.Modules where q.Type.Equals(sModuleId.ToLower()) select q).FirstOrDefault();
						}
						if(module != null) {
							m_a.RunOnUiThread(new Action(() => {
								WidgetAndMenuCreator.StartModule(m_a, module);
							}));
						}
					}
					return true;
				}
				if(url.ToLower().StartsWith("setvarc://")) {
					string[] data = url.Substring(10).Split(new char[] { '#' }); // Our parameters are optional for navigation actions
					if(data.Length == 3) {							
						// store the value to the global "user.xml"
						User cur = AppManager.Users.CurrentUser;
						cur.SetValue(data[0], data[1]);
						new Cyvetix.Folio.Stores.Users().Update(cur);
						m_a.RunOnUiThread(new Action(() => {
							view.LoadUrl("javascript:" + data[2] + "()");
						}));
					}
					return true;
				}
				if(url.ToLower().StartsWith("setvars://")) {
					List<string> data = url.Substring(10).Split(new char[] { '#' }).ToList(); // Our parameters are optional for navigation actions
					if(data.Count > 2) {
						string sCallback = data[0];
						data.RemoveAt(0);
						// store the value to the global "user.xml"
						User cur = AppManager.Users.CurrentUser;
						for(int dt=0; dt+1<data.Count; dt+=2) {
							cur.SetValue(data[dt], data[dt+1]);	
						}
						new Cyvetix.Folio.Stores.Users().Update(cur);
						m_a.RunOnUiThread(new Action(() => {
							view.LoadUrl("javascript:" + sCallback + "()");
						}));
					}
					return true;
				}
				if(url.ToLower().StartsWith("getvar://")) {
					string[] data = url.Substring(9).Split(new char[] { '#' }); // Our parameters are optional for navigation actions
					if(data.Length == 2) {	
						string value = AppManager.Users.CurrentUser.GetValue(data[0]);
						m_a.RunOnUiThread(new Action(() => {
							view.LoadUrl("javascript:" + data[1] + "('" + JSTitleHooks.EscapeForJs(value ?? "") + "')");
						}));
					}
					return true;
				}
				if(url.ToLower().StartsWith("getvars://")) {
					string[] data = url.Substring(10).Split(new char[] { '#' }); // Our parameters are optional for navigation actions
					if(data.Length > 1) {	
						string sCallback= data[0];
						List<string> pvals = new List<string>();
						foreach(string s in data) {
							if(!s.Equals(sCallback)) {
								var x = AppManager.Users.CurrentUser.GetValue(s);
								if(x == null)
									x = "";
								pvals.Add("'" + s + "':'" + JSTitleHooks.EscapeForJs(x) + "'");
							}
						}
						string sOutput = string.Join(",", pvals).Replace("\\", "\\\\").Replace("\"", "\\\"");
						m_a.RunOnUiThread(new Action(() => {
							view.LoadUrl("javascript:" + sCallback + "(\"{" + sOutput + "}\")");
						}));
					}
					return true;
				}
				if(url.ToLower().StartsWith("addlog://")) {
					string[] data = url.Substring(9).Split(new char[] { '#' }); // Our parameters are optional for navigation actions
					if(data.Length == 2) {	
						if(data[0].ToLower().Equals("html")) {
							Logging.LogAction (LoggingActionEnum.HtmlView, data[1]);
						}
						if(data[0].ToLower().Equals("url")) {
							Logging.LogAction (LoggingActionEnum.UrlView, data[1]);
						}
					}
					return true;
				}
				// New features for JS bridge
				if(url.ToLower().StartsWith("features://")) {
					string sFunction = url.Substring(11);
					if(sFunction.Length > 0) {
						// Start generating reply...
						List<string> items = new List<string>();
						items.Add("\"camera\":" + m_activity.PackageManager.HasSystemFeature("android.hardware.camera").ToString().ToLower());
						items.Add("\"frontcamera\":" + m_activity.PackageManager.HasSystemFeature("android.hardware.camera.front").ToString().ToLower());
						items.Add("\"flash\":" + m_activity.PackageManager.HasSystemFeature("android.hardware.camera.flash").ToString().ToLower());
						items.Add("\"location\":" + m_activity.PackageManager.HasSystemFeature("android.hardware.location").ToString().ToLower());
						items.Add("\"telephony\":" + m_activity.PackageManager.HasSystemFeature("android.hardware.telephony").ToString().ToLower());
						items.Add("\"network\":" + Network.Availability.HasInternet.ToString().ToLower());
						items.Add("\"platform\":\"android\"");
						items.Add("\"systemVersion\":\"" + Android.OS.Build.VERSION.Release.ToString() + "\"");
						items.Add("\"displayScale\":\"" + ((MyApp) m_activity.Application).m_metrics.Density + "\"");
						var mpr = AppManager.Packages.Installed.Where (p => p.Id == Cyvetix.Folio.AppManager.Config.ShellPackageKey).FirstOrDefault ();
						if (mpr != null)
							items.Add ("\"dataversion\":\"" + mpr.Version.ToString () + "\"");
						else
							items.Add ("\"dataversion\":\"0\"");
						items.Add("\"appversion\":\"" + AppManager.Config.Options.GetAsString("app-version", "") + "\"");
						items.Add ("\"pushtoken\":\"" + Settings.GetString ("DeviceToken", "") + "\"");
						items.Add ("\"HTMLFiles\":\"" + Path.Combine (Norralor.Globals.ContentPath, "contents", "files", "HTMLfiles") + "\"");
						items.Add ("\"screenWidth\":" + ((MyApp) m_activity.Application).ScreenWidth.ToString());
						items.Add ("\"screenHeight\":" + ((MyApp) m_activity.Application).ScreenHeight.ToString());
						m_activity.RunOnUiThread(new Action(() => {
							view.LoadUrl("javascript:" + sFunction + "('{" + string.Join(",", items) + "}')");
						}));
					}
					return true;
				}
				// Arguments are longitude, latitude and accuracy, in that order and in invariant
				// culture so decimals use a dot, e.g. callback(-0.12,51.5,10); with no known
				// location the callback receives three zeros.
				if(url.ToLower().StartsWith("location://")) {
					string sFunction = url.Substring(11);
					if(sFunction.Length > 0) {
						Norralor.LocationChangedArgs location = Norralor.Globals.GPSLocation.GetLastKnownLocation();
						m_a.RunOnUiThread(new Action(() => {
							if(location != null)
								view.LoadUrl("javascript:" + sFunction + "(" + location.Longitude.ToString(CultureInfo.InvariantCulture) + "," + location.Latitude.ToString(CultureInfo.InvariantCulture) + "," + location.Accuracy.ToString(CultureInfo.InvariantCulture) + ")");
							else
								view.LoadUrl("javascript:" + sFunction + "(0.0,0.0,0.0)");
						}));
					}
					return true;
				}
				if(url.ToLower().StartsWith("merchant://")) {
					string sFunction = url.Substring(11);
					if(sFunction.Length > 0) {
						// Start generating reply...
						List<string> items = new List<string>();
						items.Add("\"locations\":" + Norralor.Globals.Locations.All.Count);
						items.Add("\"name\":\"" + Norralor.Globals.Shell.Title.Replace("'", "\\'").Replace("&", "&amp;") + "\"");
						// Store active location details
						items.Add("\"title\":\"" + Norralor.Globals.Locations.Current.Title + "\"");
						items.Add("\"description\":\"" + Norralor.Globals.Locations.Current.Description + "\"");;
						items.Add("\"latitude\":" + Norralor.Globals.Locations.Current.Lat.ToString(CultureInfo.InvariantCulture));
						items.Add("\"longitude\":" + Norralor.Globals.Locations.Current.Lng.ToString(CultureInfo.InvariantCulture));
						items.Add("\"distance\":" + Norralor.Globals.Locations.Current.Distance.ToString(CultureInfo.InvariantCulture));
						items.Add("\"address1\":\"" + Norralor.Globals.Locations.Current.Info.Address.Address1 + "\"");
						items.Add("\"address2\":\"" + Norralor.Globals.Locations.Current.Info.Address.Address2 + "\"");
						items.Add("\"city\":\"" + Norralor.Globals.Locations.Current.Info.Address.City + "\"");
						items.Add("\"state\":\"" + Norralor.Globals.Locations.Current.Info.Address.State + "\"");
						items.Add("\"zip\":\"" + Norralor.Globals.Locations.Current.Info.Address.Zip + "\"");
						items.Add("\"id\":\"" + Norralor.Globals.Locations.Current.Id + "\"");
						m_a.RunOnUiThread(new Action(() => {
							view.LoadUrl("javascript:" + sFunction + "('{" + string.Join(",", items) + "}')");
						}));
					}
					return true;
				}
				// While m_bScannerIsRunning is true further scanner requests are ignored. Within
				// this class it is cleared only on the path without a camera or scanner_holder,
				// after the callback receives ''.
				if(url.ToLower().StartsWith("scanner://")) {
					if (m_bScannerIsRunning)
						return true;
					m_bScannerIsRunning = true;
					string sFunction = url.Substring(10);
					if(sFunction.Length > 0) {

						if(!m_activity.PackageManager.HasSystemFeature("android.hardware.camera") || m_activity.FindViewById<RelativeLayout>(Resource.Id.scanner_holder) == null) {
							// no camera either...
							Threading.InvokeOnMainThread(new Action(() => {
								view.LoadUrl("javascript:" + sFunction + "('')");
								m_bScannerIsRunning = false;
							}));
							return true;
						}
					}
					return true;
				}
				if(url.ToLower().StartsWith("sendmail://")) {
					string[] st = url.Substring(11).Split(new char[] { '#' });
					if(st.Length == 3) {
						// open mail client
						Intent i = new Intent(Intent.ActionSend);
						i.PutExtra(Intent.ExtraEmail, new string[] { st[0] });
						i.PutExtra(Intent.ExtraSubject, st[1]);
						i.PutExtra(Intent.ExtraText, st[2]);
						i.SetType("message/rfc822");
						try {
							m_activity.StartActivity(Intent.CreateChooser(i, "Send Email..."));
						}
						catch (Exception) {
							return false;
						}
					}
					return true;
				}
				if(url.ToLower().StartsWith("request://")) {
					Log.Debug("Vanity", "request:// called, locking object");
					lock(m_objRequestLock) {
						string[] qparts = url.Substring(10).Split(new char[] { '#' });
						if(qparts.Length == 2) {
							string sNewUrl = "http://" + qparts[0];
							WebClient wc = new WebClient ();
							wc.DownloadStringCompleted += delegate(object sender, DownloadStringCompletedEventArgs e) {
								if (e.Error != null) {
									Log.Debug("Vanity", "e.Error is NOT NULL...error=" + e.Error);
									m_a.RunOnUiThread (new Action (() => {
										view.LoadUrl ("javascript:" + qparts [1] + "('{\"error\":\"" + e.Error.Message.Replace ("'", "\\'") + "\"}')");
									}));
									return;
								}
								string sResult = "";
								if(!string.IsNullOrEmpty(e.Result)) {
									sResult = JSTitleHooks.EscapeForJs(e.Result);
								}
								string s = qparts[1] + "('" + sResult + "')";
								m_a.RunOnUiThread (new Action (() => {
									view.EvaluateJavascript (s, null);
								}));
							};
							try {
								var session = JSTitleHooks.SessionTokenFor(new Uri(sNewUrl));
								if (!string.IsNullOrEmpty (session)) {
									wc.Headers.Add ("USER-SESSION-TOKEN", session);
								}

								wc.DownloadStringAsync(new Uri(sNewUrl));
							} catch(Exception e) {
								Log.Debug("Vanity", "Exception calling DownloadStringAsync: " + e.Message);
								if(e.InnerException != null) 
									Log.Debug("Vanity", "Inner exception: " + e.InnerException.Message);
								string sMsg = e.Message.Replace("'", "\\'");
								if(e.InnerException != null) 
									sMsg += " : Inner Exception: " + e.InnerException.Message.Replace("'", "\\'");
								m_a.RunOnUiThread (new Action (() => {
									view.LoadUrl ("javascript:" + qparts [1] + "('{\"error\":\"" + sMsg + "\"}')");
								}));
							}
						}
					}
					return true;
				}
				// Same flow over https. A USER-SESSION-TOKEN header in the response is saved as
				// LTSession together with the request host in LTSessionHost.
				if(url.ToLower().StartsWith("requests://")) {
					string[] qparts = url.Substring(11).Split(new char[] { '#' });
					if(qparts.Length == 2) {
						string sNewUrl;
						Log.Debug("Norralor", url.ToLower() + " called");

						sNewUrl = "https://" + qparts[0];
						WebClient wc = new WebClient();
						wc.DownloadStringCompleted += delegate(object sender, DownloadStringCompletedEventArgs e) {
							if(e.Error != null) {
								Log.Debug("Norralor", "Error in request: " + e.Error.Message);
								view.LoadUrl ("javascript:" + qparts[1] + "('{\"error\":\"" + e.Error.Message.Replace("'", "\\'") + "\"}')");
								return;
							}

							var session = wc.ResponseHeaders.Get("USER-SESSION-TOKEN");
							if(!string.IsNullOrEmpty(session)) {
								Log.Debug("Norralor", "Found header token");
								Settings.SetString("LTSession", session);
								Settings.SetString("LTSessionHost", new Uri(sNewUrl).Host);
							}

							string s = qparts[1] + "('" + JSTitleHooks.EscapeForJs(e.Result) + "')";
							m_a.RunOnUiThread(new Action(() => {
								view.EvaluateJavascript(s, null);
							}));
						};
						try {
							var session = JSTitleHooks.SessionTokenFor(new Uri(sNewUrl));
							if (!string.IsNullOrEmpty (session)) {
								Log.Debug ("Norralor", "Found session in header");
								wc.Headers.Add ("USER-SESSION-TOKEN", session);
							}

							wc.DownloadStringAsync (new Uri (sNewUrl));
						}
						catch(Exception e) {
							Log.Debug("Norralor", "Exception: " + e.Message);
							m_a.RunOnUiThread(new Action(() => {
								view.LoadUrl ("javascript:" + qparts[1] + "('{\"error\":\"" + e.Message.Replace("'", "\\'") + "\"}')");
							}));
						}
					}
					return true;
				}
				else if(url.ToLower().StartsWith("configoptions://")) {
					string[] qparts = url.Substring(16).Split(new char[] { '#' });
					if(qparts.Length == 2) {
						string sValue = AppManager.Config.Options.GetAsString(qparts[0], "");
						m_a.RunOnUiThread(new Action(() => {
							view.LoadUrl("javascript:" + qparts[1] + "('" + sValue.Replace("'", "\\'") + "')");
						}));
					}
					return true;
				}
				else if(url.ToLower().StartsWith("deviceid://")) {
					string sFunction = url.Substring(11);
					if(sFunction.Length > 0) {
						string s = "javascript:" + sFunction + "('" + Norralor.Globals.DeviceID + "')";
						m_a.RunOnUiThread(new Action(() => {
							view.LoadUrl(s);
						}));
					}
					return true;
				}
				else if(url.ToLower().StartsWith("pushtoken://")) {
					string sFunction = url.Substring(12);
					if(sFunction.Length > 0) {
						string sToken = string.IsNullOrEmpty(Cymetra.PushNotifications.CurrentDeviceToken) ? "" : PushNotifications.CurrentDeviceToken;
						string s = "javascript:" + sFunction + "('" + sToken + "')";
						m_a.RunOnUiThread(new Action(() => {
							view.LoadUrl(s);
						}));
					}
					return true;
				}
				else if(url.ToLower().StartsWith("clearparam://")) {
					Settings.SetString("htmlmodparam", "");
					return true;
				}
				else if(url.ToLower().StartsWith("devopts://")) {
					string sFunction = url.Substring(10);
					if(!string.IsNullOrEmpty(sFunction)) {
						List<string> items = new List<string>();
						items.Add("\"pushtoken\":\"" + (string.IsNullOrEmpty(Cymetra.PushNotifications.CurrentDeviceToken) ? "" : PushNotifications.CurrentDeviceToken) + "\"");
						items.Add("\"gcmtoken\":\"" + Settings.GetString("gcmtoken", "") + "\"");
						items.Add("\"deviceid\":\"" + Norralor.Globals.DeviceID + "\"");
						items.Add("\"appverid\":\"" + AppManager.Config.Options.GetAsString("dto-appverid", "") + "\"");
						items.Add("\"optInSeen\":\"" + AppManager.Users.CurrentUser.GetValue("optInSeen") + "\"");
						items.Add("\"email\":\"" + AppManager.Users.CurrentUser.GetValue("email") + "\"");
						items.Add("\"uname\":\"" + AppManager.Users.CurrentUser.GetValue("uname") + "\"");
						items.Add("\"currentCountry\":\"" + AppManager.Users.CurrentUser.GetValue("currentCountry") + "\"");
						items.Add("\"param\":\"" + Settings.GetString("htmlmodparam", "") + "\"");
						items.Add("\"currentLocationID\":\"" + Norralor.Globals.Locations.Current.Id + "\"");
						// Need to pass LT information
						string LTcolorFont = Norralor.Globals.Shell.Options.GetAsString("LoyalTreeFontColor", "");
						string LTcolorBtn =Norralor.Globals.Shell.Options.GetAsString("LoyalTreeButtonColor", "");
						string LTcolorBG = Norralor.Globals.Shell.Options.GetAsString("LoyalTreeBackgroundColor", "");
						items.Add("\"backgroundColor\":\"" + LTcolorBG + "\"");
						items.Add("\"textColor\":\"" + LTcolorFont+ "\"");
						items.Add("\"buttonBackground\":\"" + LTcolorBtn + "\"");

						List<string> features = new List<string>();
						features.Add("\"camera\":" + m_activity.PackageManager.HasSystemFeature("android.hardware.camera").ToString().ToLower());
						features.Add("\"frontcamera\":" + m_activity.PackageManager.HasSystemFeature("android.hardware.camera.front").ToString().ToLower());
						features.Add("\"flash\":" + m_activity.PackageManager.HasSystemFeature("android.hardware.camera.flash").ToString().ToLower());
						features.Add("\"location\":" + m_activity.PackageManager.HasSystemFeature("android.hardware.location").ToString().ToLower());
						features.Add("\"telephony\":" + m_activity.PackageManager.HasSystemFeature("android.hardware.telephony").ToString().ToLower());
						features.Add("\"network\":" + Network.Availability.HasInternet.ToString().ToLower());
						features.Add("\"platform\":\"android\"");
						features.Add("\"systemVersion\":\"" + Android.OS.Build.VERSION.Release.ToString() + "\"");
						features.Add("\"displayScale\":\"" + ((MyApp) m_activity.Application).m_metrics.Density + "\"");
						var mpr = AppManager.Packages.Installed.Where (p => p.Id == Cyvetix.Folio.AppManager.Config.ShellPackageKey).FirstOrDefault ();
						if (mpr != null)
							features.Add ("\"dataversion\":\"" + mpr.Version.ToString () + "\"");
						else
							features.Add ("\"dataversion\":\"0\"");
						features.Add("\"appversion\":\"" + AppManager.Config.Options.GetAsString("app-version", "") + "\"");
						features.Add ("\"pushtoken\":\"" + Settings.GetString ("DeviceToken", "") + "\"");
						features.Add ("\"HTMLFiles\":\"" + Path.Combine (Norralor.Globals.ContentPath, "contents", "files", "HTMLfiles") + "\"");
						features.Add ("\"screenWidth\":" + ((MyApp) m_activity.Application).ScreenWidth.ToString());
						features.Add ("\"screenHeight\":" + ((MyApp) m_activity.Application).ScreenHeight.ToString());
						string s = "javascript:" + sFunction + "('{" + string.Join(",", items) + ",\"features\":{" + string.Join(",", features) + "}}')";
						m_a.RunOnUiThread(new Action(() => {
							view.LoadUrl(s);
						}));
					}
					return true;
				}
				else if(url.ToLower().StartsWith("back://")) {
					// Back goes back to previous html widget page (e.g. a url or html you were currently at, else back to main page)
					m_activity.OnBackPressed();
					return true;
				}
				else if(url.ToLower().StartsWith("tel:")) {
					// Reached only for tel: not written in lower case, since lower-case tel:
					// returned above; this path dials without asking and returns false if starting
					// the dialer throws.
					try {
						Intent i = new Intent(Intent.ActionDial, Android.Net.Uri.Parse(url));
						m_activity.StartActivity(i);
						return true;
					}
					catch(Exception) {
						return false;
					}
				}
				else if(url.ToLower().StartsWith("mailto:")) {
					// Opens a compose activity for the mailto: URI; false on failure lets the web
					// view handle the URL itself.
					try {
						Intent intentn = new Intent(Intent.ActionSendto, Android.Net.Uri.Parse(url));
						m_activity.StartActivity(intentn);
						return true;
					}
					catch(Exception) {
						return false;
					}
				}
				else if(url.ToLower().StartsWith("newtab:")) {
					Intent intentn = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url.Substring(7)));
					m_activity.StartActivity(intentn);
					return true;
				}
				else if(url.ToLower().StartsWith("http://") || url.ToLower().StartsWith("https://")) {
					// "@tlsview" markers are removed only on the internal-browser path; when the
					// link stays in this view, false lets it load unchanged.
					if(KeepInUrlWebView == false) {
						// Remove any internal special markers
						url = url.Replace("@tlsview", "");
						IntBrowser.CreateInternalBrowser(m_a, url);

						return true;
					}

					return false;
				}
				else {
					// Any other scheme gets the default WebViewClient decision.
					return base.ShouldOverrideUrlLoading(view, url);
				}
			}

			/// <summary>
			/// Runs after each page load. It marks the Main activity's HTML as loaded, so the
			/// activity must be a Main, and re-issues the stored init call. Screens 1024 pixels
			/// tall or less also get setTop(20). The page then receives the count of notifications
			/// whose DateAcknowledged is null, e.g. setNotificationNumber(2);, or 0 when there is
			/// no notification list.
			/// </summary>
			public override void OnPageFinished (WebView view, string url)
			{
				Log.Debug ("Vanity", "OnPageFinished called: " + url);
				base.OnPageFinished (view, url);

				((folio_android.Activities.Main) m_activity).m_bMainScreenHTMLLoaded = true;

				view.Settings.JavaScriptEnabled = true;
				// Enable notification count to be set...
				if(m_sJSONCall != null) {
					Log.Debug("Vanity", "Calling: javascript:" + m_sJSONCall);
					view.LoadUrl("javascript:" + m_sJSONCall);
				}
				if(((MyApp) m_activity.ApplicationContext).ScreenHeight <= 1024)
				{
					view.LoadUrl("javascript:setTop(20)");
				}
				if(Norralor.Globals.Notifications != null) {
					// Count for un-acknowledged...
					view.LoadUrl("javascript:setNotificationNumber(" + (from r in Norralor.Globals.Notifications where r.DateAcknowledged == null select r).Count() + ");");
				}
				else {
					view.LoadUrl("javascript:setNotificationNumber(0);");
				}
			}

			/// <summary>
			/// Refers to the same activity as m_activity; the constructor assigns both from its
			/// argument.
			/// </summary>
			private Android.App.Activity m_a;
			private bool m_bScannerIsRunning;
			/// <summary>
			/// Created in the constructor.
			/// </summary>
			private object m_objRequestLock;
		}

		/// <summary>
		/// Has no overrides; installing it replaces the HtmlWebChromeClient set earlier, so the
		/// header then uses the base WebChromeClient behaviour.
		/// </summary>
		private class MainWebChromeClient : WebChromeClient
		{
			public MainWebChromeClient()
			{
			}
		}

		private class WidgetWebViewClient : WebViewClient {

			private Activity m_activity;

			public WidgetWebViewClient (Activity activity): base()
			{
				m_activity = activity;
			}

			public override bool ShouldOverrideUrlLoading (WebView view, string url)
			{
				if (url.StartsWith("file://")) {
					return true;
				}
				// Unlike the title client, the number is shown and dialed as written, with %20
				// left in place.
				if(url.StartsWith("tel:")) {
					if(m_activity.PackageManager.HasSystemFeature("android.hardware.telephony")) {
						MessageBox.Confirm(Cyvetix.Folio.AppManager.Config.Options.GetAsString ("app-name", ""), "Would you like to call " + url.Substring(4) + "?", 
							delegate (bool ok) {
							if(ok)
								m_activity.StartActivity (new Intent (Intent.ActionDial, Android.Net.Uri.Parse (url)));
						});
					}
					else {
						MessageBox.Alert(Cyvetix.Folio.AppManager.Config.Options.GetAsString ("app-name", ""), "This device is not able to make phone calls!");	
					}
					
					return true;
				}
				return base.ShouldOverrideUrlLoading (view, url);
			}

			public override void OnPageFinished (WebView view, string url)
			{
				base.OnPageFinished (view, url);
				// Forces the widget view to redraw once its page has loaded.
				view.Invalidate();
			}
		}
	}
}
