/*
 * Connects a WebView to the app, intercepting the page's requests and navigations. Local file
 * requests are answered straight from disk. Custom URL schemes act as a bridge from the page's
 * JavaScript to native code: each one reads or writes user values, reports device and location
 * data, makes HTTP calls, runs a barcode scanner or a social login, and then answers by running a
 * named JavaScript callback in the same view. After each page load, a script rewrites links that
 * open in a new tab, and the activity's back, forward and title views are updated. The scanner
 * flag and the request lock are shared between navigation handling and the asynchronous callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Provider;

using Android.Webkit;
using Android.Graphics;
using Android.Util;
using Android.Graphics.Drawables;
using System.IO;
using System.Net;
using System.Globalization;
using Android.Views.InputMethods;
using Cymetra.And;
using ZXing.Mobile;
using ZXing;

namespace folio_android.Controls
{
    /// <summary>
    /// Attached to a WebView as its client. The activity passed in supplies the views, intents,
    /// package manager and UI thread that the handlers below use.
    /// </summary>
    public class HtmlWebViewClient : WebViewClient
    {
        /// <summary>
        /// The hosting activity. It is needed to find the navigation views, start intents, add the
        /// login overlay and marshal callbacks onto the UI thread.
        /// </summary>
        Activity m_a = null;

        public HtmlWebViewClient(Activity activity)
        {
            m_a = activity;
            this.m_objRequestLock = new object();
        }

        /// <summary>
        /// When true, ordinary http/https navigations stay in this WebView. When false, they are
        /// sent to the internal browser instead.
        /// </summary>
        public bool KeepInUrlWebView = true;

        private string m_sOriginalUserAgent;

        public override WebResourceResponse ShouldInterceptRequest(WebView view, String url)
        {

            WebResourceResponse retVal = base.ShouldInterceptRequest(view, url);
            if (url != null && url.Contains("file://"))
            {
                // MOdify the Html file to read the file off disk
                String fileExtension = MimeTypeMap.GetFileExtensionFromUrl(url);
                // The MIME type comes from the URL's extension (for example "html" gives
                // text/html). Without one, no response can be typed, so the default is kept.
                if (!String.IsNullOrEmpty(fileExtension))
                {
                    String mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(fileExtension);
                    if (!String.IsNullOrEmpty(mimeType))
                    {
                        try
                        {
                            var input = File.Open(url.Substring(5), FileMode.Open);
                            if (input != null)
                            {
                                // The charset is fixed to utf-8 whatever the file's real type is.
                                retVal = new WebResourceResponse(mimeType, "utf-8", input);
                            }
                        }
                        catch (Exception e)
                        {

                        }
                    }
                }
            }
            // A null result from the base call lets the WebView load the resource itself.
            return retVal;
        }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
        }

        public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
            base.OnReceivedError(view, errorCode, description, failingUrl);
        }

        /// <summary>
        /// After each load, rewrites the page's new-tab links, then updates whichever navigation
        /// views the activity's layout contains to match this view's history and title.
        /// </summary>
        public override void OnPageFinished(WebView view, string url)
        {
            Android.Util.Log.Debug("Vanity", "HtmlWebViewClient:OnPageFinished(): url=" + url);
            // Every anchor with target="_blank" is switched to _self and its href is prefixed with
            // "newtab:". Clicking it then arrives at ShouldOverrideUrlLoading as a newtab: URL,
            // which opens it outside this view.
            string javascript = "javascript: var allLinks = document.getElementsByTagName('a'); if (allLinks) { var i; for(i=0; i<allLinks.length; i++) { var link = allLinks[i]; var target = link.getAttribute('target'); if (target && target == '_blank') { link.setAttribute('target','_self'); link.href = 'newtab:' + link.href; } }}";
            // EvaluateJavascript exists from KitKat on. Older versions run the same script by
            // loading it as a javascript: URL.
            if(Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                view.EvaluateJavascript(javascript, null);
            }
            else
            {
                view.LoadUrl(javascript);
            }
            // Each view is looked up first because not every layout that hosts this client
            // contains it. The forward and back buttons are hidden when there is no history in
            // that direction.
            if (m_a.FindViewById(Resource.Id.webbuttonsforward) != null)
            {
                m_a.FindViewById<ImageButton>(Resource.Id.webbuttonsforward).Visibility = (view.CanGoForward() ? ViewStates.Visible : ViewStates.Gone);
            }
            if (m_a.FindViewById(Resource.Id.webbuttonsback) != null)
            {
                m_a.FindViewById<ImageButton>(Resource.Id.webbuttonsback).Visibility = (view.CanGoBack() ? ViewStates.Visible : ViewStates.Gone);
            }
            if (m_a.FindViewById(Resource.Id.pageTitle) != null)
            {
                m_a.FindViewById<TextView>(Resource.Id.pageTitle).Text = view.Title;
            }
            base.OnPageFinished(view, url);
        }

        public void DeleteCacheandCookies()
        {
            CookieSyncManager synMngr = CookieSyncManager.CreateInstance(m_a);
            synMngr.StartSync();
            CookieManager cookieManager = CookieManager.Instance;
            cookieManager.RemoveAllCookie();
            cookieManager.RemoveSessionCookie();
            synMngr.StopSync();
            synMngr.Sync();
        }

        private bool m_bScannerIsRunning = false;
        private object m_objRequestLock = null;
        /// <summary>
        /// Decides each navigation. A true result means the URL was handled here and the WebView
        /// does not load it; false lets the WebView load it. Bridge schemes are matched on a
        /// lowercased copy, but most payloads are cut from the original URL so their case is kept.
        /// Payload fields are separated by '#', so a field that itself contains '#' changes the
        /// part count, and the request is then ignored.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            string canonicalUrl = url.ToLower();
            Android.Util.Log.Debug("Norralor", "HtmlWebViewClient:ShouldOverrideUrlLoading(): url=" + canonicalUrl);
            // The URL of the page now shown. A view with no page yet gives an empty string, which
            // skips the remote-page guard below.
            string sPageUrl = view.Url == null ? "" : view.Url.ToLower();
            // For example, tel:123 and mailto:x contain no "://", so they pass this guard even
            // from a remote page.
            if ((sPageUrl.StartsWith("http://") || sPageUrl.StartsWith("https://")) && canonicalUrl.Contains("://") && !canonicalUrl.StartsWith("http") && !canonicalUrl.StartsWith("folio:") && !canonicalUrl.StartsWith("newtab:"))
            {
                // The bridge schemes answer the app's own pages, not a remote site shown in this view
                return true;
            }
            if (canonicalUrl.StartsWith("setvar://"))
            {
                var sVarData = url.Substring(9).Split('#');
                if (sVarData.Length == 2)
                {
                    var user = Cyvetix.Folio.AppManager.Users.CurrentUser;
                    user.SetValue(sVarData[0], sVarData[1]);
                    new Cyvetix.Folio.Stores.Users().Update(user);
                }
                return true;
            }
            if (canonicalUrl.StartsWith("folio:"))
            {
                var sParts = canonicalUrl.Substring(8).Split('/');
                if (sParts.Length > 1 && sParts[0].Equals("modules"))
                {
                    string sModuleId = sParts[1];
                    // Any id that begins with "location" is mapped to the fixed id
                    // "va-locations1". For example, "locations" and "location2" both end up there.
                    if (sModuleId.StartsWith("location"))
                    {
                        sModuleId = "va-locations1";
                    }
                    // Matching uses the lowercased id, so module ids and types are compared in
                    // lower case.
                    Cyvetix.Folio.Api.Module m = Cyvetix.Folio.AppManager.Content.Shell.Modules.FirstOrDefault(p => p.Id.Equals(sModuleId.ToLower()));
                    if (m == null)
                    {
                        m = Cyvetix.Folio.AppManager.Content.Shell.Modules.FirstOrDefault(p => p.Type.Equals(sModuleId.ToLower()));
                    }
                    if (m != null)
                    {
                        // The module is started on the UI thread because starting it touches views
                        // and activities.
                        m_a.RunOnUiThread(delegate()
                        {
                            WidgetAndMenuCreator.StartModule(m_a, m);
                        });
                    }
                }
                return true;
            }
            if (canonicalUrl.StartsWith("debug://"))
            {
                string sDebug = canonicalUrl.Substring(8).Replace("%20", " ");
                Android.Util.Log.Debug("Vanity", sDebug);
                return true;
            }
            if (canonicalUrl.StartsWith("fblogon://"))
            {
                string sCallback = url.Substring(10);


                Cymetra.Threading.InvokeOnMainThread(delegate()
                    {
                        // The overlay is built on the main thread because WebViews must be created
                        // and added there.
                        WebView wfb=new WebView(m_a);
                        wfb.Visibility=ViewStates.Visible;
                        wfb.Tag=255;
                        // The inner client calls back with the access token it reads from the
                        // login redirect URL.
                        wfb.SetWebViewClient (new FBWebViewClient (m_a, delegate(string code) {
                        Cymetra.Threading.InvokeOnMainThread(delegate()
                        {

                            // The login view is hidden, detached with RemoveView on the page view,
                            // and disposed before the profile request starts.
                            wfb.Visibility=ViewStates.Gone;
                            view.RemoveView(wfb);
                            wfb.Dispose();


                            // The token is used as the access_token query parameter for the /me
                            // request. The completion handler switches back to the main thread
                            // before touching the page.
                            WebClient wc = new WebClient();
                            wc.DownloadStringCompleted += delegate(object sender, System.Net.DownloadStringCompletedEventArgs e)
                            {
                                Cymetra.Threading.InvokeOnMainThread(delegate()
                                {
                                    wc.Dispose();
                                    if (e.Error != null)
                                    {
                                        // On a download error, the callback receives a JSON string
                                        // with an "error" field holding the escaped message.
                                        view.LoadUrl("javascript:" + sCallback + "('{\"error\":\"" + JSTitleHooks.EscapeForJs(e.Error.Message) + "\"}')");
                                        return;
                                    }
                                    // The response is read into FBData. Only email and birthday
                                    // are copied into the reply.
                                    var data = Newtonsoft.Json.JsonConvert.DeserializeObject<FBData>(e.Result);

                                    // Email and birthday are placed into the JSON text as they
                                    // are, without escaping.
                                    string callback = "{\"email\":\"" + data.email + "\",\"token\":\"" + code + "\",\"birthday\":\"" + data.birthday + "\"}";

                                view.LoadUrl("javascript:"+sCallback+"('"+callback+"')");

                                    });
                                };
                            wc.DownloadStringAsync(new System.Uri("https://graph.facebook.com/me?fields=email,birthday&access_token=" + code));

                            });

                        }));

                        // The overlay takes focus so that the login form receives keyboard input.
                        wfb.Focusable=true;
                        wfb.RequestFocus();
                        wfb.LoadUrl("https://www.facebook.com/dialog/oauth?client_id=YOUR_FACEBOOK_APP_ID&redirect_uri=https://www.facebook.com/connect/login_success.html&display=touch&response_type=token&scope=public_profile,email,user_birthday");

                        // The overlay is sized to the app's stored screen width and height and
                        // placed at 0,0.
                        Android.Widget.AbsoluteLayout.LayoutParams wflp = new Android.Widget.AbsoluteLayout.LayoutParams(((MyApp)m_a.ApplicationContext).ScreenWidth, ((MyApp)m_a.ApplicationContext).ScreenHeight, 0, 0);
                        m_a.AddContentView(wfb,wflp);


                    });
                return true;
            }
            if (canonicalUrl.StartsWith("fbkill://"))
            {
                ViewGroup rootView = m_a.FindViewById<ViewGroup>(Android.Resource.Id.Content);
                int count = rootView.ChildCount;

                for(int i=0;i<count;i++)
                {
                    View v=rootView.GetChildAt(i);

                    // Views without a tag are skipped. A tag that is not an int would make the
                    // cast throw.
                    if(rootView.GetChildAt(i).Tag != null && (int)rootView.GetChildAt(i).Tag==255)
                    {


                        rootView.RemoveView(rootView.GetChildAt(i));

                        break;
                    }
                }





                return true;
            }

            if (canonicalUrl.StartsWith("fblogoff://"))
            {
                string sCallback = url.Substring(11);

                // Removing the cookies drops the login session held in the WebView's cookie store.
                DeleteCacheandCookies();
                view.LoadUrl("javascript:"+sCallback+"()");

                return true;
            }

            if (canonicalUrl.StartsWith("setvarc://"))
            {
                string[] sData = url.Substring(10).Split('#');
                if (sData.Length == 3)
                {
                    var user = Cyvetix.Folio.AppManager.Users.CurrentUser;
                    user.SetValue(sData[0], sData[1]);
                    new Cyvetix.Folio.Stores.Users().Update(user);

                    m_a.RunOnUiThread(delegate()
                        {
                            view.LoadUrl("javascript:" + sData[2] + "()");
                        });
                }
                return true;
            }
            if (canonicalUrl.StartsWith("setvars://"))
            {

                // The count check below needs the callback plus at least two more parts, because
                // the callback is removed before pairing.
                List<string> sData = url.Substring(10).Split('#').ToList();
                if (sData.Count > 2)
                {
                    string sCallback = sData[0];
                    sData.RemoveAt(0);
                    var user = Cyvetix.Folio.AppManager.Users.CurrentUser;
                    // Values are set in pairs. With [a,1,b,2] it sets a=1 and b=2. With [a,1,b],
                    // the trailing b has no value and is skipped.
                    for (int x = 0; x + 1 < sData.Count; x+=2)
                    {
                        user.SetValue(sData[x], sData[x + 1]);                        
                    }
                    new Cyvetix.Folio.Stores.Users().Update(user);


                    m_a.RunOnUiThread(delegate()
                    {
                        view.LoadUrl("javascript:" + sCallback + "()");
                    });
                }
                return true;
            }
            if (canonicalUrl.StartsWith("getvar://"))
            {
                string[] sData = url.Substring(9).Split('#');
                if (sData.Length == 2)
                {
                    string sValue = Cyvetix.Folio.AppManager.Users.CurrentUser.GetValue(sData[0]);

                    m_a.RunOnUiThread(delegate()
                    {
                    // The value is escaped for a JavaScript string before it is embedded.
                    view.LoadUrl("javascript:"+sData[1]+"('"+JSTitleHooks.EscapeForJs(sValue ?? "")+"')");
                    });
                }
                return true;
            }
            if (canonicalUrl.StartsWith("getvars://"))
            {
                string[] sData = url.Substring(10).Split('#');
                if (sData.Length > 1)
                {
                    string sCallback = sData[0];
                    List<string> items = new List<string>();

                    // Every part equal to the callback name is skipped, including a key spelled
                    // the same as the callback. A key listed twice appears twice.
                    foreach(var wSet in sData)
                    {
                        if (!wSet.Equals(sCallback))
                        {
                            var value = Cyvetix.Folio.AppManager.Users.CurrentUser.GetValue(wSet);
                            if (value == null)
                            {
                                value = "";
                            }
                            // Keys are embedded as given, and values are escaped. Null values
                            // become empty strings.
                            items.Add("'" + wSet + "':'" + JSTitleHooks.EscapeForJs(value) + "'");
                        }
                    }


                    // The joined text is wrapped in a double-quoted JavaScript string, so
                    // backslashes are doubled first and then double quotes are escaped. Done in
                    // the other order, the backslashes added before quotes would be doubled again.
                    string sOutput = string.Join(",",items).Replace("\\", "\\\\").Replace("\"", "\\\"");
                    m_a.RunOnUiThread(delegate()
                    {
                        view.LoadUrl("javascript:" + sCallback + "(\"{" + sOutput + "}\")");
                    });
                }
                return true;
            }
            if (canonicalUrl.StartsWith("addlog://"))
            {
                string[] sData = url.Substring(9).Split('#');
                if (sData.Length == 2)
                {
                    switch (sData[0].ToLower())
                    {
                        case "html":
                            Norralor.Logging.LogAction(Norralor.LoggingActionEnum.HtmlView, sData[1]);
                            break;
                        case "url":
                            Norralor.Logging.LogAction(Norralor.LoggingActionEnum.UrlView, sData[1]);
                            break;
                    }
                }
                return true;
            }
            if (canonicalUrl.StartsWith("features://"))
            {
                string sFunction = url.Substring(11);
                if (sFunction.Length > 0)
                {
                    List<string> items = new List<string>();

                    // Booleans are lowercased to make valid JSON. For example, True becomes
                    // "true".
                    items.Add("\"camera\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCamera).ToString().ToLower());
                    items.Add("\"frontcamera\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFront).ToString().ToLower());
                    items.Add("\"flash\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFlash).ToString().ToLower());
                    items.Add("\"location\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureLocation).ToString().ToLower());
                    items.Add("\"telephony\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureTelephony).ToString().ToLower());
                    items.Add("\"network\":" + Cymetra.Network.Availability.HasInternet.ToString().ToLower());
                    items.Add("\"platform\":\"android\"");
                    items.Add("\"systemVersion\":\"" + Build.VERSION.Release.ToString() + "\"");
                    // Display density is sent as a quoted string, not a number.
                    items.Add("\"displayScale\":\"" + ((MyApp) m_a.Application).m_metrics.Density + "\"");
                    // The data version is the installed version of the shell package, or "0" when
                    // that package is not installed.
                    var dataPack = Cyvetix.Folio.AppManager.Packages.Installed.Where(p => p.Id == Cyvetix.Folio.AppManager.Config.ShellPackageKey).FirstOrDefault();
                    if (dataPack != null)
                    {
                        items.Add("\"dataversion\":\"" + dataPack.Version.ToString() + "\"");
                    }
                    else
                    {
                        items.Add("\"dataversion\":\"0\"");
                    }

                    // The app version comes from the config options and is empty when unset.
                    items.Add("\"appversion\":\"" + Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-version", "") + "\"");
                    items.Add("\"pushtoken\":\"" + Cymetra.Settings.GetString("DeviceToken", "") + "\"");
                    items.Add("\"HTMLFiles\":\"" + System.IO.Path.Combine(Norralor.Globals.ContentPath, "contents", "files", "HTMLfiles") + "\"");
                    items.Add("\"screenWidth\":" + ((MyApp)m_a.Application).ScreenWidth.ToString());
                    items.Add("\"screenHeight\":" + ((MyApp)m_a.Application).ScreenHeight.ToString());

                    m_a.RunOnUiThread(delegate()
                    {
                        view.LoadUrl("javascript:" + sFunction + "('{" + string.Join(",", items) + "}')");
                    });
                }
                return true;
            }
            if (canonicalUrl.StartsWith("location://"))
            {
                string sFunction = url.Substring(11);
                if (sFunction.Length > 0)
                {
                    var location = Norralor.Globals.GPSLocation.GetLastKnownLocation();
                    m_a.RunOnUiThread(delegate()
                    {
                        if (location != null)
                        {
                            // Invariant culture keeps '.' as the decimal mark. A comma decimal, as
                            // in "12,5", would split into extra arguments in the JavaScript call.
                            view.LoadUrl("javascript:" + sFunction + "(" + location.Longitude.ToString(CultureInfo.InvariantCulture) + "," + location.Latitude.ToString(CultureInfo.InvariantCulture) + "," + location.Accuracy.ToString(CultureInfo.InvariantCulture) + ")");
                        }
                        else
                        {
                            // With no known location, zeros are sent so the callback still runs.
                            view.LoadUrl("javascript:" + sFunction + "(0.0,0.0,0.0)");
                        }
                    });
                }
                return true;
            }
            if (canonicalUrl.StartsWith("merchant://"))
            {
                string sFunction = url.Substring(11);
                if (sFunction.Length > 0)
                {
                    List<string> items = new List<string>();
                    items.Add("\"locations\":" + Norralor.Globals.Locations.All.Count);
                    // Only the shell title gets any escaping: apostrophes are escaped and '&'
                    // becomes "&amp;". The other string fields are embedded as they are.
                    items.Add("\"name\":\"" + Norralor.Globals.Shell.Title.Replace("'", "\\'").Replace("&", "&amp;") + "\"");
                    items.Add("\"title\":\"" + Norralor.Globals.Locations.Current.Title + "\"");
                    items.Add("\"description\":\"" + Norralor.Globals.Locations.Current.Description + "\"");
                    items.Add("\"latitude\":" + Norralor.Globals.Locations.Current.Lat.ToString(CultureInfo.InvariantCulture));
                    items.Add("\"longitude\":" + Norralor.Globals.Locations.Current.Lng.ToString(CultureInfo.InvariantCulture));
                    items.Add("\"distance\":" + Norralor.Globals.Locations.Current.Distance.ToString(CultureInfo.InvariantCulture));
                    items.Add("\"address1\":\"" + Norralor.Globals.Locations.Current.Info.Address.Address1 + "\"");
                    items.Add("\"address2\":\"" + Norralor.Globals.Locations.Current.Info.Address.Address2 + "\"");
                    items.Add("\"city\":\"" + Norralor.Globals.Locations.Current.Info.Address.City + "\"");
                    items.Add("\"state\":\"" + Norralor.Globals.Locations.Current.Info.Address.State + "\"");
                    items.Add("\"zip\":\"" + Norralor.Globals.Locations.Current.Info.Address.Zip + "\"");
                    items.Add("\"id\":\"" + Norralor.Globals.Locations.Current.Id + "\"");
                    m_a.RunOnUiThread(delegate()
                    {
                        view.LoadUrl("javascript:" + sFunction + "('{" + string.Join(",", items) + "}')");
                    });
                }
                return true;
            }
            if (canonicalUrl.StartsWith("scanner://"))
            {
                // A scan already in progress makes repeated requests do nothing.
                if (m_bScannerIsRunning)
                {
                    return true;
                }
                // The flag is set before the callback name is checked.
                m_bScannerIsRunning = true;
                string sFunction = url.Substring(10);
                if (sFunction.Length > 0)
                {
                    // Scanning needs a camera and an html_content layout in the activity. Without
                    // either, the callback gets an empty string and the flag is cleared.
                    if (!m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCamera) || m_a.FindViewById<RelativeLayout>(Resource.Id.html_content) == null)
                    {
                        Cymetra.Threading.InvokeOnMainThread(delegate()
                        {
                            view.LoadUrl("javascript:" + sFunction + "('')");
                            m_bScannerIsRunning = false;
                        });
                        return true;
                    }
                    // DoScanner is async void, so this branch returns at once while the scan runs
                    // on.
                    DoScanner(view, sFunction);
                }
                return true;
            }
            if (canonicalUrl.StartsWith("sendmail://"))
            {
                string[] mailData = url.Substring(11).Split('#');
                if (mailData.Length == 3)
                {
                    var emailIntent = new Intent(Android.Content.Intent.ActionSend);
                    emailIntent.PutExtra(Android.Content.Intent.ExtraEmail, new [] { mailData[0] });
                    emailIntent.PutExtra(Android.Content.Intent.ExtraSubject, mailData[1]);
                    emailIntent.PutExtra(Android.Content.Intent.ExtraText, mailData[2]);
                    // The message/rfc822 type limits the chooser to apps that handle email.
                    emailIntent.SetType("message/rfc822");

                    try
                    {
                        m_a.StartActivity(Intent.CreateChooser(emailIntent, "Send Email..."));
                    }
                    catch (Exception)
                    {
                        // If the chooser cannot be started, false is returned so that the WebView
                        // handles the URL itself.
                        return false;
                    }
                }
                return true;
            }
            if (canonicalUrl.StartsWith("request://"))
            {
                Android.Util.Log.Debug("Vanity", "request:// called, locking object");
                // Only the setup of the download is serialised by this lock.
                lock (m_objRequestLock)
                {
                    string sRaw = url.Substring(10);
                    var sParts = sRaw.Split('#');

                    // With exactly two parts, for example "host/path#onData", sParts[0] is the
                    // address without a scheme and sParts[1] is the callback.
                    if (sParts.Length == 2)
                    {
                        WebClient wc = new WebClient();
                        wc.DownloadStringCompleted += delegate(System.Object sender, DownloadStringCompletedEventArgs e)
                        {

                            if (e.Error != null)
                            {
                            m_a.RunOnUiThread(delegate()
                            {
                                view.LoadUrl("javascript:" + sParts[1] + "('{\"error\":\"" + e.Error.Message.Replace("'", "\\'") + "\"}')");
                            });

                                return;
                            }
                            string result = "";
                            if (!string.IsNullOrEmpty(e.Result))
                            {
                                result = JSTitleHooks.EscapeForJs(e.Result);
                            }
                            string sScript = sParts[1] + "('" + result + "')";
                            // A session token in the response is stored together with the host
                            // that sent it.
                            string sHeaderSession = wc.ResponseHeaders.Get("USER-SESSION-TOKEN");
                            if (!string.IsNullOrEmpty(sHeaderSession))
                            {
                                System.Console.WriteLine("Got session header");
                                Cymetra.Settings.SetString("LTSession", sHeaderSession);
                                Cymetra.Settings.SetString("LTSessionHost", new System.Uri("http://" + sParts[0]).Host);
                            }
                            m_a.RunOnUiThread(delegate()
                            {
                                view.EvaluateJavascript(sScript, null);
                            });
                        };
                        try
                        {
                            // A session token stored for this address, if any, is sent as the
                            // USER-SESSION-TOKEN request header.
                            string sSessionid = JSTitleHooks.SessionTokenFor(new System.Uri("http://" + sParts[0]));
                            if (!string.IsNullOrEmpty(sSessionid))
                            {
                                wc.Headers.Add("USER-SESSION-TOKEN", sSessionid);
                            }
                            // A bad address makes this throw synchronously, and the catch below
                            // reports it to the callback.
                            wc.DownloadStringAsync(new System.Uri("http://" + sParts[0]));
                        }
                        catch (Exception e)
                        {
                            Android.Util.Log.Debug("Vanity", "Exception calling DownloadStringAsync: " + e.Message);
                            if (e.InnerException != null)
                            {
                                Android.Util.Log.Debug("Vanity", "Inner exception: " + e.InnerException.Message);
                            }

                            // Apostrophes are escaped because the message goes into a
                            // single-quoted JavaScript string. The inner exception's message is
                            // appended when there is one.
                            string sMsg = e.Message.Replace("'", "\\'");
                            if (e.InnerException != null)
                            {
                                sMsg = sMsg + " : Inner Exception: " + e.InnerException.Message.Replace("'", "\\'");
                            }
                            m_a.RunOnUiThread(delegate()
                            {
                                view.LoadUrl("javascript:" + sParts[1] + "('{\"error\":\"" + sMsg + "\"}')");
                            });
                        }
                    }
                }
                return true;
            }
            if (canonicalUrl.StartsWith("requests://"))
            {
                string sRaw = url.Substring(11);
                var sParts = sRaw.Split('#');
                if (sParts.Length == 2)
                {
                    Android.Util.Log.Debug("Norralor", canonicalUrl + " called");
                    WebClient wc = new WebClient();
                    wc.DownloadStringCompleted += delegate(System.Object sender, DownloadStringCompletedEventArgs e)
                    {
                        if (e.Error != null)
                        {
                            Android.Util.Log.Debug("Norralor", "Error in request: " + e.Error.Message);
                            // This error callback is made directly from the completion handler,
                            // not through RunOnUiThread.
                            view.LoadUrl("javascript:" + sParts[1] + "('{\"error\":\"" + e.Error.Message.Replace("'", "\\'") + "\"}')");
                            return;
                        }
                        string sHeaderSession = wc.ResponseHeaders.Get("USER-SESSION-TOKEN");
                        if (!string.IsNullOrEmpty(sHeaderSession))
                        {
                            Android.Util.Log.Debug("Norralor", "Found header token");
                            Cymetra.Settings.SetString("LTSession", sHeaderSession);
                            // The saved host comes from the https form of the address.
                            Cymetra.Settings.SetString("LTSessionHost", new System.Uri("https://" + sParts[0]).Host);
                        }
                        // The result is escaped whole. An empty or null body is passed to
                        // EscapeForJs as it is.
                        var sScript = (sParts[1] + "('" + JSTitleHooks.EscapeForJs(e.Result) + "')");
                        m_a.RunOnUiThread(delegate()
                        {
                            Android.Util.Log.Debug("Norralor", "calling " + sScript);
                            view.EvaluateJavascript(sScript, null);
                        });

                    };
                    try
                    {
                        string sSessionid = JSTitleHooks.SessionTokenFor(new System.Uri("https://" + sParts[0]));
                        if (!string.IsNullOrEmpty(sSessionid))
                        {
                            Android.Util.Log.Debug("Norralor", "Found session in header");
                            wc.Headers.Add("USER-SESSION-TOKEN", sSessionid);
                            System.Console.WriteLine("Adding session header");
                        }
                        wc.DownloadStringAsync(new System.Uri("https://" + sParts[0]));
                    }
                    catch (Exception e)
                    {
                        m_a.RunOnUiThread(delegate()
                        {
                            Android.Util.Log.Debug("Norralor", "Exception: " + e.Message);
                            view.LoadUrl("javascript:" + sParts[1] + "('{\"error\":\"" + e.Message.Replace("'", "\\'") + "\"}')");
                        });
                    }
                }
                return true;
            }
            if (canonicalUrl.StartsWith("configoptions://"))
            {
                string sParam = url.Substring(16);
                var sParts = sParam.Split('#');
                if (sParts.Length == 2)
                {
                    string sValue = Cyvetix.Folio.AppManager.Config.Options.GetAsString(sParts[0], "");

                    m_a.RunOnUiThread(delegate()
                    {
                        // Apostrophes in the value are escaped to keep the single-quoted argument
                        // intact.
                        view.LoadUrl("javascript:" + sParts[1] + "('" + sValue.Replace("'", "\\'") + "')");
                    });
                }
                return true;
            }
            if (canonicalUrl.StartsWith("deviceid://"))
            {
                string sFunction = url.Substring(11);
                if (sFunction.Length > 0)
                {
                    string javascript = "javascript:" + sFunction + "('" + Norralor.Globals.DeviceID + "')";
                    m_a.RunOnUiThread(delegate()
                    {
                        view.LoadUrl(javascript);
                    });
                }
                return true;
            }
            if (canonicalUrl.StartsWith("pushtoken://"))
            {
                string sFunction = url.Substring(12);
                if (sFunction.Length > 0)
                {
                    var tokentxt = (string.IsNullOrEmpty(Cymetra.PushNotifications.CurrentDeviceToken) ? "" : Cymetra.PushNotifications.CurrentDeviceToken);
                    

                    string javascript = "javascript:" + sFunction + "('" + tokentxt + "')";
                    m_a.RunOnUiThread(delegate()
                    {
                        view.LoadUrl(javascript);
                    });
                }
                return true;
            }
            if (canonicalUrl.StartsWith("clearparam://"))
            {
                Cymetra.Settings.SetString("htmlmodparam", "");
                return true;
            }
            if (canonicalUrl.StartsWith("devopts://"))
            {
                string sFunction = url.Substring(10);
                if (!string.IsNullOrEmpty(sFunction))
                {
                    List<string> items = new List<string>();
                    // This pushtoken comes from the live push service. The nested features object
                    // also has a "pushtoken", read from the DeviceToken setting, so the two can
                    // differ.
                    items.Add("\"pushtoken\":\"" + (string.IsNullOrEmpty(Cymetra.PushNotifications.CurrentDeviceToken) ? "" : Cymetra.PushNotifications.CurrentDeviceToken) + "\"");
                    items.Add("\"gcmtoken\":\"" + Cymetra.Settings.GetString("gcmtoken", "") + "\"");
                    items.Add("\"deviceid\":\"" + Norralor.Globals.DeviceID + "\"");
                    items.Add("\"appverid\":\"" + Cyvetix.Folio.AppManager.Config.Options.GetAsString("dto-appverid", "") + "\"");
                    items.Add("\"optInSeen\":\"" + Cyvetix.Folio.AppManager.Users.CurrentUser.GetValue("optInSeen") + "\"");
                    items.Add("\"email\":\"" + Cyvetix.Folio.AppManager.Users.CurrentUser.GetValue("email") + "\"");
                    items.Add("\"uname\":\"" + Cyvetix.Folio.AppManager.Users.CurrentUser.GetValue("uname") + "\"");
                    items.Add("\"currentCountry\":\"" + Cyvetix.Folio.AppManager.Users.CurrentUser.GetValue("currentCountry") + "\"");
                    items.Add("\"param\":\"" + Cymetra.Settings.GetString("htmlmodparam", "") + "\"");
                    items.Add("\"currentLocationID\":\"" + Norralor.Globals.Locations.Current.Id.ToString() + "\"");

                    var fontcolor = Norralor.Globals.Shell.Options.GetAsString("LoyalTreeFontColor", "");
                    var buttoncolor = Norralor.Globals.Shell.Options.GetAsString("LoyalTreeButtonColor", "");
                    var backcolor = Norralor.Globals.Shell.Options.GetAsString("LoyalTreeBackgroundColor", "");

                    items.Add("\"backgroundColor\":\"" + backcolor + "\"");
                    items.Add("\"textColor\":\"" + fontcolor + "\"");
                    items.Add("\"buttonBackground\":\"" + buttoncolor + "\"");


                    // A second list, so that these fields can be nested under "features".
                    List<string> items2 = new List<string>();
                    items2.Add("\"camera\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCamera).ToString().ToLower());
                    items2.Add("\"frontcamera\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFront).ToString().ToLower());
                    items2.Add("\"flash\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFlash).ToString().ToLower());
                    items2.Add("\"location\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureLocation).ToString().ToLower());
                    items2.Add("\"telephony\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureTelephony).ToString().ToLower());
                    items2.Add("\"network\":" + Cymetra.Network.Availability.HasInternet.ToString().ToLower());
                    items2.Add("\"platform\":\"android\"");
                    items2.Add("\"systemVersion\":\"" + Build.VERSION.Release.ToString() + "\"");
                    items2.Add("\"displayScale\":\"" + ((MyApp) m_a.Application).m_metrics.Density + "\"");
                    var dataPack = Cyvetix.Folio.AppManager.Packages.Installed.Where(p => p.Id == Cyvetix.Folio.AppManager.Config.ShellPackageKey).FirstOrDefault();
                    if (dataPack != null)
                    {
                        items2.Add("\"dataversion\":\"" + dataPack.Version.ToString() + "\"");
                    }
                    else
                    {
                        items2.Add("\"dataversion\":\"0\"");
                    }

                    items2.Add("\"appversion\":\"" + Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-version", "") + "\"");
                    items2.Add("\"pushtoken\":\"" + Cymetra.Settings.GetString("DeviceToken", "") + "\"");
                    items2.Add("\"HTMLFiles\":\"" + System.IO.Path.Combine(Norralor.Globals.ContentPath, "contents", "files", "HTMLfiles") + "\"");
                    items2.Add("\"screenWidth\":" + ((MyApp)m_a.Application).ScreenWidth.ToString());
                    items2.Add("\"screenHeight\":" + ((MyApp)m_a.Application).ScreenHeight.ToString());
                    // The nested object is added as raw JSON. For example, it adds
                    // "features":{"camera":true,...}.
                    items.Add("\"features\":{" + string.Join(",", items2.ToArray()) + "}");
                    // The whole object is wrapped in single quotes, so the callback receives it as
                    // a string to parse.
                    string javascript = "javascript:" + sFunction + "('{" + string.Join(",", items) + "}')";
                    m_a.RunOnUiThread(delegate()
                    {
                        view.LoadUrl(javascript);
                    });
                }
                return true;
            }
            if (canonicalUrl.StartsWith("back://"))
            {
                m_a.OnBackPressed();
                return true;
            }
            // Navigations below are decided by scheme. A true result means an app was launched or
            // the URL was routed elsewhere; a false result lets the WebView load the URL.
            bool retVal = false;
            if (canonicalUrl.StartsWith("tel:"))
            {
                try
                {
                    // Opens the dialer with the number filled in, without placing the call. If no
                    // activity can start it, false is returned and the WebView handles the URL.
                    Intent i = new Intent(Intent.ActionDial, Android.Net.Uri.Parse(url));
                    m_a.StartActivity(i);
                    retVal = true;
                }
                catch (Exception)
                {
                    retVal = false;
                }
            }
            else if (canonicalUrl.StartsWith("mailto:"))
            {
                try
                {
                    // Opens an email app addressed through the mailto URI. A failure falls back to
                    // letting the WebView handle the URL.
                    Intent i = new Intent(Intent.ActionSendto, Android.Net.Uri.Parse(url));
                    m_a.StartActivity(i);
                    retVal = true;
                }
                catch (Exception)
                {
                    retVal = false;
                }
            }
            else
            {
                // newtab: URLs come from links rewritten in OnPageFinished.
                if (canonicalUrl.StartsWith("newtab:"))
                {
                    // The seven characters skipped are "newtab:". The rest is opened with
                    // ACTION_VIEW in another app.
                    Intent i = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url.Substring(7)));
                    m_a.StartActivity(i);
                    return true;
                }
                else if (canonicalUrl.StartsWith("http://") || canonicalUrl.StartsWith("https://"))
                {
                    // With KeepInUrlWebView set to false, web links go to the internal browser,
                    // and the page stays as it is.
                    if (!KeepInUrlWebView)
                    {
                        // This is something that we need to remove in some cases, so that it doesn't make the webpage stay in this context if they load two webpages on top of each other
                        url = url.Replace("@tlsview", "");
                        IntBrowser.CreateInternalBrowser(m_a, url);
                        return true;
                    }
                    // Returning false keeps the navigation in this WebView.
                    retVal = false;
                }
                else
                {
                    // Any other scheme is left to the WebView.
                    retVal = false;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Shows the barcode scanner with a custom overlay and waits for a result, which it sends
        /// to the named JavaScript callback. The shared scanner flag decides whether the result is
        /// delivered: a cancel clears the flag first, so the late return from Scan is then ignored
        /// and the callback runs once.
        /// </summary>
        public async void DoScanner(Android.Webkit.WebView view, string sFunction)
        {
            
            // Only QR, Code 128, Code 39, UPC-A and UPC-E barcodes are recognised.
            MobileBarcodeScanningOptions opts = new MobileBarcodeScanningOptions { PossibleFormats = new List<BarcodeFormat>{ BarcodeFormat.QR_CODE, BarcodeFormat.CODE_128, BarcodeFormat.CODE_39, ZXing.BarcodeFormat.UPC_A, ZXing.BarcodeFormat.UPC_E } };
            opts.AutoRotate = false;
            MobileBarcodeScanner scanner = new MobileBarcodeScanner();
            scanner.UseCustomOverlay = true;
            // The overlay comes from the app's own layout and must contain the toggleFlash and
            // cancelBtn buttons, which are looked up below.
            View overlay = m_a.LayoutInflater.Inflate(Resource.Layout.scanner_overlay_layout, null);
            scanner.CustomOverlay = overlay;
            Button btnFlash = overlay.FindViewById<Button>(Resource.Id.toggleFlash);
            // The flash button is wired only on devices with a flash. Elsewhere it is made
            // invisible but keeps its space in the layout.
            if (m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFlash))
            {
                Android.Util.Log.Debug("Vanity", "Flash found on camera, setting click handler on flash button");
                btnFlash.Click += delegate(System.Object a, EventArgs c)
                {
                    scanner.ToggleTorch();
                };
            }
            else
            {
                Android.Util.Log.Debug("Vanity", "No flash found, making button invisible");
                btnFlash.Visibility = ViewStates.Invisible;
            }
            Button btnCancel = overlay.FindViewById<Button>(Resource.Id.cancelBtn);
            // Cancel stops the scan, releases the library, sends an empty string to the callback,
            // and clears the flag.
            btnCancel.Click += delegate(System.Object a, EventArgs c)
            {
                Android.Util.Log.Debug("Vanity", "Cancel clicked, cancelling scanner and uninitializing library");
                scanner.Cancel();
                MobileBarcodeScanner.Uninitialize(m_a.Application);
                Cymetra.Threading.InvokeOnMainThread(delegate()
                {
                    Android.Util.Log.Debug("Vanity", "Sending empty string to javascript");
                    view.LoadUrl("javascript:" + sFunction + "('')");
                });
                Android.Util.Log.Debug("Vanity", "Setting scanner flag to false");
                m_bScannerIsRunning = false;
            };
            Android.Util.Log.Debug("Vanity", "Starting scan operation");
            // Resumes when a scan finishes or is cancelled. A null result means no barcode was
            // read.
            ZXing.Result result = await scanner.Scan(opts);
            // The library is released here on every return from Scan, whether or not the result is
            // used.
            MobileBarcodeScanner.Uninitialize(m_a.Application);
            // A false flag means the cancel button has already answered the page, so nothing more
            // is sent.
            if (m_bScannerIsRunning)
            {
                if (result != null)
                {
                    string sResult = result.Text;
                    if (sResult == null)
                    {
                        sResult = "";
                    }
                    // Apostrophes are escaped because the text goes into a single-quoted
                    // JavaScript argument.
                    sResult = sResult.Replace("'", "\\'");
                    Cymetra.Threading.InvokeOnMainThread(delegate()
                    {
                        Android.Util.Log.Debug("Vanity", "Scanner result is " + sResult + ", sending to javascript");
                        view.LoadUrl("javascript:" + sFunction + "('" + sResult + "')");
                        Android.Util.Log.Debug("Vanity", "Uninitializing library");
                        Android.Util.Log.Debug("Vanity", "Setting scanner flag to false");
                        m_bScannerIsRunning = false;
                    });
                }
                else
                {
                    Cymetra.Threading.InvokeOnMainThread(delegate()
                    {
                        Android.Util.Log.Debug("Vanity", "Uninitializing library");
                        Android.Util.Log.Debug("Vanity", "Scan result was null...sending empty string to javascript");
                        view.LoadUrl("javascript:" + sFunction + "('')");
                        Android.Util.Log.Debug("Vanity", "Setting scanner flag to false");
                        m_bScannerIsRunning = false;
                    });
                }
            }
            else
            {
                Android.Util.Log.Debug("Vanity", "Scan() function returned but scanner flag was false, ignoring everything else");
            }
        }

	    /// <summary>
	    /// Cancels the load whenever the certificate check fails, so the page does not load.
	    /// </summary>
	    public override void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
	    {
		    handler.Cancel();
	    }

		class FBWebViewClient : WebViewClient
		{
			Activity m_a;
			System.Action<string> loginCallback;

			public FBWebViewClient(Activity a, System.Action<string> callback )
			{
				m_a = a;
				this.loginCallback = callback;
			}

			/// <summary>
			/// Runs after each page in the login flow. Pages without "access_token=" in their URL
			/// are ignored.
			/// </summary>
			public override void OnPageFinished(WebView view, string url)
			{
				base.OnPageFinished (view, url);

				// Holds the index where the marker text begins, or -1 when the URL has no token.
				var token = url.IndexOf ("access_token=");
				if (token > -1) {
					// Adds 13, the length of "access_token=", to move to the first character of
					// the value.
					token += 13;
					var end = url.IndexOf ('&',token);
					// The value ends at the next '&'. For example,
					// "#access_token=ABC&expires_in=60" gives "ABC". An '&' right after the marker
					// gives an empty value, and then nothing is invoked.
					if (end > token) {
						loginCallback.Invoke (url.Substring (token, end -token ));

					} else if (end == -1) {
						// With no '&' after the marker, the rest of the URL is the token.
						loginCallback.Invoke (url.Substring (token));
					}
				}
			}
		}

		/// <summary>
		/// The shape into which the Graph /me response is read. Property names are lowercase to
		/// match the JSON field names.
		/// </summary>
		class FBData
		{
			public string email { get; set; }
			public string birthday { get; set; }
			public string id { get; set; }
		}

	}
}
