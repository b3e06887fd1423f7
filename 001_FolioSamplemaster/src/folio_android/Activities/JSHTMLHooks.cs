/*
 * A JavaScript bridge that lets a page in the activity's WebView read and write per-user values,
 * get device and app details as JSON-like strings, make HTTP(S) GET requests, start a barcode
 * scan, run a Facebook sign-in and show dialogs. Asynchronous results do not come back as return
 * values. Each one is sent back by running a script that calls the JavaScript function named by
 * the caller, with one string argument, in the WebView whose id is Resource.Id.webview. The
 * scanner flag is shared by Scanner, DoScanner and the scanner's cancel handler. It keeps a second
 * scan from starting and makes a cancelled scan's late result be dropped.
 */
using System;
using Android.Webkit;
using static Cymetra.Network;
using Cymetra;
using System.Net;
using Android.Util;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using ZXing;
using Cyvetix.Folio;
using ZXing.Mobile;
using System.Timers;
using Norralor;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Timer = System.Timers.Timer;

namespace folio_android.Activities
{
	/// <summary>
	/// Deriving from Java.Lang.Object lets the instance be handed to the Java WebView. Each Export
	/// name is the name the page's script calls.
	/// </summary>
	public class JSHTMLHooks : Java.Lang.Object
	{
		/// <summary>
		/// The hosting activity. It supplies the WebView lookups, the PackageManager feature
		/// checks, the MyApp application object and the UI thread.
		/// </summary>
		private Activity m_a;
		/// <summary>
		/// Set to true when Scanner starts a scan. It is cleared when a result or empty string is
		/// delivered, when the scan is cancelled, or when no camera is available.
		/// </summary>
		private bool m_bScannerIsRunning;

		public JSHTMLHooks (Activity a)
		{
			m_a = a;
		}

		[Java.Interop.Export ("setvar")]
		[JavascriptInterface]
		public void SetVar (string sVarName, string sVarValue) {
			Android.Util.Log.Debug ("Vanity", "JSHTMLHooks:SetVar: " + sVarName + " to " + sVarValue);
			Cyvetix.Folio.Models.User user = AppManager.Users.CurrentUser;
			// Only the in-memory user is changed here; the Update call that follows writes the
			// whole user to the store.
			user.SetValue (sVarName, sVarValue);
			new Cyvetix.Folio.Stores.Users ().Update (user);
		}

		[Java.Interop.Export ("getvar")]
		[JavascriptInterface]
		public string GetVar (string sVarName) {
			Android.Util.Log.Debug ("Vanity", "JSHTMLHooks:GetVar: " + sVarName);
			string sValue = AppManager.Users.CurrentUser.GetValue (sVarName);
			// A missing value is returned as an empty string, so the script cannot tell an unset
			// value from an empty one.
			if (sValue == null) {
				sValue = "";
			}
			return sValue;
		}

		[Java.Interop.Export ("getvars")]
		[JavascriptInterface]
		public string GetVars (string sVarNames) {
			Android.Util.Log.Debug ("Vanity", "JSHTMLHooks:GetVars: " + sVarNames);
			// Names are separated by '~'. For example, "email~uname" gives
			// {'email':'<value>','uname':''}. Values pass through EscapeForJs and are wrapped in
			// single quotes; names are inserted as given.
			string[] names = sVarNames.Split ('~');
			List<string> values = new List<string> ();
			foreach (string n in names) {
				string sValue = AppManager.Users.CurrentUser.GetValue (n);
				if (sValue == null) {
					sValue = "";
				}
				values.Add ("'" + n + "':'" + Controls.JSTitleHooks.EscapeForJs (sValue) + "'");
			}
			var res = string.Join (",", values);
			return "{" + res + "}";
		}

		[Java.Interop.Export ("setvars")]
		[JavascriptInterface]
		public void SetVars (string sVars) {
			Android.Util.Log.Debug ("Vanity", "JSHTMLHooks:SetVars: " + sVars);
			// A null or empty input returns at once and nothing is stored.
			if (string.IsNullOrEmpty (sVars)) {
				return;
			}
			// The input alternates names and values. For "a~1~b" the length is 3: a is set to 1,
			// then the check 3 < 3 fails, so the trailing b is ignored. A value cannot contain
			// '~', because it would split.
			var avars = sVars.Split ('~');
			var avarlen = avars.Length;
			var avari = 0;
			Cyvetix.Folio.Models.User user = AppManager.Users.CurrentUser;
			while (avari + 1 < avarlen) {
				string sVarName = avars [avari];
				string sVarValue = avars [avari + 1];
				user.SetValue (sVarName, sVarValue);
				avari += 2;
			}
			// The user is stored once, after every pair has been applied.
			new Cyvetix.Folio.Stores.Users ().Update (user);
		}

		[Java.Interop.Export ("devopts")]
		[JavascriptInterface]
		public string DevOpts() {
			Android.Util.Log.Debug ("Vanity", "JSHTMLHooks:DevOpts");
			// Builds a JSON object of string values plus a nested "features" object. Values are
			// concatenated without escaping.
			List<string> values = new List<string>();

			// "pushtoken" here comes from PushNotifications. The "pushtoken" inside features is
			// read from the "DeviceToken" setting, so the two can differ.
			values.Add ("\"pushtoken\":\"" + (string.IsNullOrEmpty(PushNotifications.CurrentDeviceToken) ? "" : PushNotifications.CurrentDeviceToken) + "\"");
			values.Add ("\"gcmtoken\":\"" + Settings.GetString ("gcmtoken", "") + "\"");
			values.Add ("\"deviceid\":\"" + Globals.DeviceID + "\"");
			values.Add ("\"appverid\":\"" + Cyvetix.Folio.AppManager.Config.Options.GetAsString ("dto-appverid", "") + "\"");
			// A null user value concatenates as an empty string.
			values.Add ("\"optInSeen\":\"" + AppManager.Users.CurrentUser.GetValue ("optInSeen") + "\"");
			values.Add ("\"email\":\"" + AppManager.Users.CurrentUser.GetValue ("email") + "\"");
			values.Add ("\"uname\":\"" + AppManager.Users.CurrentUser.GetValue ("uname") + "\"");
			values.Add ("\"currentCountry\":\"" + AppManager.Users.CurrentUser.GetValue ("currentCountry") + "\"");
			values.Add ("\"param\":\"" + Settings.GetString ("htmlmodparam", "") + "\"");
			values.Add ("\"currentLocationID\":\"" + Globals.Locations.Current.Id + "\"");

			string fontColor = Globals.Shell.Options.GetAsString("LoyalTreeFontColor", "");
			string buttonBackground = Globals.Shell.Options.GetAsString("LoyalTreeButtonColor", "");
			string backgroundColor = Globals.Shell.Options.GetAsString("LoyalTreeBackgroundColor", "");

			values.Add ("\"backgroundColor\":\"" + backgroundColor + "\"");
			values.Add ("\"textColor\":\"" + fontColor + "\"");
			values.Add ("\"buttonBackground\":\"" + buttonBackground + "\"");

			List<string> features = new List<string> ();
			// Booleans are lowercased so they read as JSON true and false.
			features.Add ("\"camera\":" + m_a.PackageManager.HasSystemFeature ("android.hardware.camera").ToString().ToLower());
			features.Add ("\"frontcamera\":" + m_a.PackageManager.HasSystemFeature ("android.hardware.camera.front").ToString().ToLower());
			features.Add ("\"flash\":" + m_a.PackageManager.HasSystemFeature ("android.hardware.camera.flash").ToString().ToLower());
			features.Add ("\"location\":" + m_a.PackageManager.HasSystemFeature ("android.hardware.location").ToString().ToLower());
			features.Add ("\"telephony\":" + m_a.PackageManager.HasSystemFeature ("android.hardware.telephony").ToString().ToLower());
			features.Add ("\"network\":" + Availability.HasInternet.ToString().ToLower());
			features.Add ("\"platform\":\"android\"");
			features.Add ("\"systemVersion\":\"" + Build.VERSION.Release + "\"");
			features.Add ("\"displayScale\":\"" + ((MyApp)m_a.Application).m_metrics.Density + "\"");

			// dataversion is the version of the installed package whose Id equals ShellPackageKey,
			// or "0" when there is none.
			var package = Cyvetix.Folio.AppManager.Packages.Installed.Where (p => p.Id == Cyvetix.Folio.AppManager.Config.ShellPackageKey).FirstOrDefault ();

			if (package != null) {
				features.Add ("\"dataversion\":\"" + package.Version + "\"");
			} else {
				features.Add ("\"dataversion\":\"0\"");
			}

			features.Add ("\"appversion\":\"" + Cyvetix.Folio.AppManager.Config.Options.GetAsString ("app-version", "") + "\"");	
			features.Add ("\"pushtoken\":\"" + Settings.GetString ("DeviceToken", "") + "\"");
			features.Add ("\"HTMLFiles\":\"" + System.IO.Path.Combine (Globals.ContentPath, "contents", "files", "HTMLfiles") + "\"");
			// Screen sizes are unquoted numbers, while displayScale is a quoted string.
			features.Add ("\"screenWidth\":" + ((MyApp)m_a.Application).ScreenWidth);
			features.Add ("\"screenHeight\":" + ((MyApp)m_a.Application).ScreenHeight);

			// Result shape:
			// {"pushtoken":"...",...,"buttonBackground":"...","features":{"camera":true,...}}.
			return "{" + string.Join (",", values) + ",\"features\":{" + string.Join (",", features) + "}}";
		}

		[Java.Interop.Export ("features")]
		[JavascriptInterface]
		public string Features() {
			Android.Util.Log.Debug ("Vanity", "JSHTMLHooks:Features");
			// Builds the same entries as the features block in DevOpts, returned as a flat object.
			List<string> features = new List<string> ();
			features.Add ("\"camera\":" + m_a.PackageManager.HasSystemFeature ("android.hardware.camera").ToString().ToLower());
			features.Add ("\"frontcamera\":" + m_a.PackageManager.HasSystemFeature ("android.hardware.camera.front").ToString().ToLower());
			features.Add ("\"flash\":" + m_a.PackageManager.HasSystemFeature ("android.hardware.camera.flash").ToString().ToLower());
			features.Add ("\"location\":" + m_a.PackageManager.HasSystemFeature ("android.hardware.location").ToString().ToLower());
			features.Add ("\"telephony\":" + m_a.PackageManager.HasSystemFeature ("android.hardware.telephony").ToString().ToLower());
			features.Add ("\"network\":" + Availability.HasInternet.ToString().ToLower());
			features.Add ("\"platform\":\"android\"");
			features.Add ("\"systemVersion\":\"" + Build.VERSION.Release + "\"");
			features.Add ("\"displayScale\":\"" + ((MyApp)m_a.Application).m_metrics.Density + "\"");

			var package = Cyvetix.Folio.AppManager.Packages.Installed.Where (p => p.Id == Cyvetix.Folio.AppManager.Config.ShellPackageKey).FirstOrDefault ();

			if (package != null) {
				features.Add ("\"dataversion\":\"" + package.Version + "\"");
			} else {
				features.Add ("\"dataversion\":\"0\"");
			}

			features.Add ("\"appversion\":\"" + Cyvetix.Folio.AppManager.Config.Options.GetAsString ("app-version", "") + "\"");	
			features.Add ("\"pushtoken\":\"" + Settings.GetString ("DeviceToken", "") + "\"");
			features.Add ("\"HTMLFiles\":\"" + System.IO.Path.Combine (Globals.ContentPath, "contents", "files", "HTMLfiles") + "\"");
			features.Add ("\"screenWidth\":" + ((MyApp)m_a.Application).ScreenWidth);
			features.Add ("\"screenHeight\":" + ((MyApp)m_a.Application).ScreenHeight);

			return "{" + string.Join (",", features) + "}";
		}

		[Java.Interop.Export ("back")]
		[JavascriptInterface]
		public void Back() {
			// Bridge calls do not arrive on the UI thread, so OnBackPressed is posted to the main
			// thread.
			Threading.InvokeOnMainThread (() => {	
				m_a.OnBackPressed();
			});
		}

		[Java.Interop.Export("request")]
		[JavascriptInterface]
		public void Request(string url, string callbackFunction) {
			Android.Util.Log.Debug ("Vanity", "JSHTMLHooks:Request");
			WebClient wc = new WebClient ();
			wc.DownloadStringCompleted += (sender, e) => {
				// On failure, only single quotes in the message are escaped before it is placed in
				// the javascript: URL.
				if (e.Error != null) {
					m_a.RunOnUiThread(() =>
						{
							m_a.FindViewById<WebView>(Resource.Id.webview).LoadUrl(
								"javascript:" + callbackFunction + "('{\"error\":\"" + e.Error.Message.Replace("'","\\'") + "\"}')"
							);
						});
					return;
				}
				var result = "";
				// A null or empty body makes the callback receive ''.
				if (!string.IsNullOrEmpty (e.Result)) {
					result = Controls.JSTitleHooks.EscapeForJs (e.Result);
				}
				// Success is delivered with EvaluateJavascript, whereas the error paths load a
				// javascript: URL.
				var jsResult = callbackFunction + "('" + result + "')";
				m_a.RunOnUiThread(() =>
					{
						m_a.FindViewById<WebView>(Resource.Id.webview).EvaluateJavascript(
							jsResult, null
						);
					});
			};
			// The catch handles exceptions thrown while starting the request, such as an
			// unparsable Uri. Failures during the download arrive as e.Error in the handler above.
			// An inner exception's message is appended.
			try {
				wc.DownloadStringAsync(new Uri ("http://" + url));
			} catch (Exception ex) {
				String sMsg = ex.Message.Replace ("'", "\\'");
				if (ex.InnerException != null) {
					sMsg += " : Inner Exception: " + ex.InnerException.Message.Replace ("'", "\\'");
				}
				m_a.RunOnUiThread (() =>
					{
						m_a.FindViewById<WebView> (Resource.Id.webview).LoadUrl (
							"javascript:" + callbackFunction + "('{\"error\":\"" + sMsg + "\"}')"
					);
				});

			}
		}

		[Java.Interop.Export("requests")]
		[JavascriptInterface]
		public void Requests(string url, string callbackFunction) {
			// The HTTPS form of Request, which also carries a session token in the
			// USER-SESSION-TOKEN header in both directions.
			Android.Util.Log.Debug ("Norralor", "JSHTMLHooks:Request");
			WebClient wc = new WebClient ();
			wc.DownloadStringCompleted += (sender, e) => {
				if (e.Error != null) {
					m_a.RunOnUiThread(() =>
						{
							m_a.FindViewById<WebView>(Resource.Id.webview).LoadUrl(
								"javascript:" + callbackFunction + "('{\"error\":\"" + e.Error.Message.Replace("'","\\'") + "\"}')"
							);
						});
					return;
				}

				// When the response has a session token header, it is saved as LTSession together
				// with the host of the requested URL, taken from everything before the first '/'
				// of the scheme-less url.
				var userSessionToken = wc.ResponseHeaders.Get ("USER-SESSION-TOKEN");
				if (!string.IsNullOrEmpty (userSessionToken)) {
					Android.Util.Log.Debug ("Norralor", "Found header token");
					Cymetra.Settings.SetString ("LTSession", userSessionToken);
					Cymetra.Settings.SetString ("LTSessionHost", new Uri ("https://" + url).Host);
				}

				var result = "";
				if (!string.IsNullOrEmpty (e.Result)) {
					result = Controls.JSTitleHooks.EscapeForJs (e.Result);
				}
				var jsResult = callbackFunction + "('" + result + "')";
				m_a.RunOnUiThread(() =>
					{
						m_a.FindViewById<WebView>(Resource.Id.webview).EvaluateJavascript(
							jsResult, null
						);
					});
			};
			try {
				// Headers must be added before DownloadStringAsync starts the request. When
				// SessionTokenFor returns nothing, no header is sent.
				string sToken = Controls.JSTitleHooks.SessionTokenFor (new Uri ("https://" + url));
				if (!string.IsNullOrEmpty (sToken)) {
					Android.Util.Log.Debug ("Norralor", "Found session in header");
					wc.Headers.Add ("USER-SESSION-TOKEN", sToken);
					Console.WriteLine ("Adding session header");
				}
				wc.DownloadStringAsync(new Uri ("https://" + url));
			} catch (Exception ex) {
				String sMsg = ex.Message.Replace ("'", "\\'");
				if (ex.InnerException != null) {
					sMsg += " : Inner Exception: " + ex.InnerException.Message.Replace ("'", "\\'");
				}
				m_a.RunOnUiThread (() =>
					{
						m_a.FindViewById<WebView> (Resource.Id.webview).LoadUrl (
							"javascript:" + callbackFunction + "('{\"error\":\"" + sMsg + "\"}')"
						);
					});
			}
		}

		[Java.Interop.Export("scanner")]
		[JavascriptInterface]
		public bool Scanner(string callbackFunction){
			// Every path returns true. A second call while a scan is running never calls its own
			// callback; only the running scan's callback is answered.
			if (m_bScannerIsRunning) {
				Android.Util.Log.Debug ("Vanity", "Scanner is already running...returning true");
				return true;
			}
			Android.Util.Log.Debug ("Vanity", "Scanner wasn't running, setting flag and starting scanner");
			m_bScannerIsRunning = true;

			// With no camera, or with no SharedWebViewLayout in the activity, the callback gets ''
			// and the flag is cleared on the main thread.
			if (!m_a.PackageManager.HasSystemFeature ("android.hardware.camera") || m_a.FindViewById<RelativeLayout>(Resource.Id.SharedWebViewLayout) == null){
				Android.Util.Log.Debug ("Vanity", "There is no camera available...returning empty string to javascript and leaving");
				Threading.InvokeOnMainThread (() =>{
					m_a.FindViewById<WebView>(Resource.Id.webview).LoadUrl(
						"javascript:" + callbackFunction + "('')");
					m_bScannerIsRunning = false;
				});
				return true;
			}

			// The scanner is set up and started on the main thread. This method returns before any
			// result exists, and the result arrives later through the callback.
			Threading.InvokeOnMainThread (() => {
				Android.Util.Log.Debug ("Vanity", "Initializing scanner and starting processing");
				MobileBarcodeScanner.Initialize (m_a.Application);
				DoScanner(m_a.FindViewById<WebView>(Resource.Id.webview), callbackFunction);
			});

			return true;
		}

		[Java.Interop.Export("fblogon")]
		[JavascriptInterface]
		public void FBLogin(string sCallback){
			Threading.InvokeOnMainThread (() => {	
				// A second, full-screen WebView is laid over the activity for the Facebook OAuth
				// dialog, which returns the token in the redirect URL.
				var wv = new WebView(m_a);
				wv.Visibility = ViewStates.Visible;
				wv.Tag = 255;
				wv.Focusable = true;
				wv.RequestFocus();

				// FBWebViewClient2 passes the access token here. The login view is hidden and
				// disposed, then the Graph API is asked for the email.
				wv.SetWebViewClient(new FBWebViewClient2(m_a, (code) => {
					Threading.InvokeOnMainThread(()=>{	
						wv.Visibility = ViewStates.Gone;
						m_a.FindViewById<WebView>(Resource.Id.webview).RemoveView(wv);
						wv.Dispose();

						WebClient wc = new WebClient ();
						wc.DownloadStringCompleted += (sender, e) => {
							Threading.InvokeOnMainThread(() => {
								wc.Dispose();
								if (e.Error != null) {
									m_a.FindViewById<WebView>(Resource.Id.webview).LoadUrl(
										"javascript:" + sCallback + "('{\"error\":\"" + Controls.JSTitleHooks.EscapeForJs (e.Error.Message) + "\"}')"
									);
									return;
								}
								// Only email is read from the response. The callback gets
								// {"email","token","birthday"}, where token is the access token
								// and birthday is always the fixed string shown.
								FBData2 data = Newtonsoft.Json.JsonConvert.DeserializeObject<FBData2>(e.Result);
								var jsonResult = "{\"email\":\"" + data.email + "\",\"token\":\"" + code + "\",\"birthday\":\"01/01/1970\"}";
								m_a.FindViewById<WebView>(Resource.Id.webview).LoadUrl(
									"javascript:" + sCallback + "('" + jsonResult + "')"
								);
							});
						};
						wc.DownloadStringAsync (new Uri("https://graph.facebook.com/me?fields=email&access_token=" + code));
					});
				}));

				wv.LoadUrl("https://www.facebook.com/dialog/oauth?client_id=YOUR_FACEBOOK_APP_ID&redirect_uri=https://www.facebook.com/connect/login_success.html&display=touch&response_type=token&scope=public_profile,email");
				// Sized to the screen width and height stored on MyApp, at position 0,0.
				var lp = new Android.Widget.AbsoluteLayout.LayoutParams (((MyApp)m_a.ApplicationContext).ScreenWidth, ((MyApp)m_a.ApplicationContext).ScreenHeight, 0, 0);

				m_a.AddContentView (wv, lp);

			});
		}

		[Java.Interop.Export("showconfirm")]
		[JavascriptInterface]
		public void ShowConfirm(string sMessage, string sCallback){
			Threading.InvokeOnMainThread (() => {
				var builder = new AlertDialog.Builder (m_a);
				// A dialog that cannot be cancelled and has only an OK button. Pressing OK calls
				// sCallback with its own name as the argument; no callback is made otherwise.
				AlertDialog alert = builder
					.SetTitle (Globals.Shell.Title)
						.SetMessage (sMessage)
						.SetCancelable (false)
						.SetPositiveButton (Android.Resource.String.Ok, (object a, DialogClickEventArgs c) => {
							Threading.InvokeOnMainThread(() => {
								m_a.FindViewById<WebView>(Resource.Id.webview).LoadUrl(
									"javascript:" + sCallback + "('" + sCallback + "')"
								);
							});
						}
					).Create();
				alert.Show();
			});
		}

		[Java.Interop.Export("showalert")]
		[JavascriptInterface]
		public void ShowAlert(string sMessage){
			Threading.InvokeOnMainThread (() => {
				var builder = new AlertDialog.Builder (m_a);
				// Same dialog as ShowConfirm, but OK does nothing, so the page gets no notice.
				AlertDialog alert = builder
					.SetTitle (Globals.Shell.Title)
						.SetMessage (sMessage)
						.SetCancelable (false)
						.SetPositiveButton (Android.Resource.String.Ok, (object a, DialogClickEventArgs c) => {}
					).Create();
				alert.Show();
			});
		}

		/// <summary>
		/// Called by Scanner on the main thread. Because it is async void, the caller cannot
		/// observe its completion or exceptions, and only the callback reports the outcome.
		/// </summary>
		public async void DoScanner(WebView view, string sFunction){
			MobileBarcodeScanningOptions opt = new MobileBarcodeScanningOptions ();

			// Scanning is limited to these five formats.
			opt.PossibleFormats = new List<BarcodeFormat> {
				BarcodeFormat.QR_CODE
				,BarcodeFormat.CODE_128
				,BarcodeFormat.CODE_39
				,BarcodeFormat.UPC_A
				,BarcodeFormat.UPC_E
			};

			opt.AutoRotate = false;

			MobileBarcodeScanner scanner = new MobileBarcodeScanner();
			// The ScannerOverlay layout supplies the flash and cancel buttons used below.
			scanner.UseCustomOverlay = true;
			View overlay_view = m_a.LayoutInflater.Inflate(Resource.Layout.ScannerOverlay, null);
			scanner.CustomOverlay = overlay_view;

			Button flash_btn = overlay_view.FindViewById<Button>(Resource.Id.flash_button);
			// Without a flash, the button is hidden rather than left to call ToggleTorch.
			if(m_a.PackageManager.HasSystemFeature ("android.hardware.camera.flash")){
				Android.Util.Log.Debug ("Vanity", "Flash found on camera, setting click handler on flash button");
				flash_btn.Click += (a, c) => {
					scanner.ToggleTorch();
				};
			}else{
				Android.Util.Log.Debug ("Vanity", "No flash found, making button invisible");
				flash_btn.Visibility = ViewStates.Invisible;
			}

			// Cancel sends '' to the page and clears the flag. The cleared flag makes the code
			// after Scan skip its own reply, so the page hears only once.
			overlay_view.FindViewById<Button>(Resource.Id.cancel_button).Click += (a, c) => {
				Android.Util.Log.Debug ("Vanity", "Cancel clicked, cancelling scanner and uninitializing library");
				scanner.Cancel ();
				MobileBarcodeScanner.Uninitialize (m_a.Application);
				Threading.InvokeOnMainThread(()=>{
					Android.Util.Log.Debug ("Vanity", "Sending empty string to javascript");
					view.LoadUrl (
						"javascript:" + sFunction + "('')");
				});
				Android.Util.Log.Debug ("Vanity", "Setting scanner flag to false");
				m_bScannerIsRunning = false;
			};

			Android.Util.Log.Debug ("Vanity", "Starting scan operation");
			// While Scan is awaited, System.Timers.Timer calls AutoFocus every 2000 ms from a
			// thread-pool thread. It is stopped once Scan returns.
			var timer = new Timer (2000);
			timer.Elapsed += (a,c) => {
				scanner.AutoFocus();
			};
			timer.Start();

			var result = await scanner.Scan(opt);
			timer.Stop();
			MobileBarcodeScanner.Uninitialize (m_a.Application);
			// A false flag here means cancel already answered the page.
			if (m_bScannerIsRunning) {
				if (result != null) {
					var sResult = result.Text ?? "";
					// Backslashes are doubled before quotes are escaped, so the added backslashes
					// are not doubled again. For example, C:\x' becomes C:\\x\'.
					var sEscaped = sResult.Replace ("\\", "\\\\").Replace ("'", "\\'");
					Threading.InvokeOnMainThread (() => {
						Android.Util.Log.Debug ("Vanity", "Scanner result is " + sResult + ", sending to javascript");
						view.LoadUrl (
							"javascript:" + sFunction + "('" + sEscaped + "')"
						);
						Android.Util.Log.Debug ("Vanity", "Uninitializing library");
						Android.Util.Log.Debug ("Vanity", "Setting scanner flag to false");
						m_bScannerIsRunning = false;
					});
				} else {
					Threading.InvokeOnMainThread (() => {
						Android.Util.Log.Debug ("Vanity", "Uninitializing library");
						Android.Util.Log.Debug ("Vanity", "Scan result was null...sending empty string to javascript");
						view.LoadUrl (
							"javascript:" + sFunction + "('')"
						);
						Android.Util.Log.Debug ("Vanity", "Setting scanner flag to false");
						m_bScannerIsRunning = false;
					});
				}
			} else {
				Android.Util.Log.Debug ("Vanity", "Scan() function returned but scanner flag was false, ignoring everything else");
			}
		}

		/// <summary>
		/// Watches each finished page in the login WebView for an access token in its URL and hands
		/// the token to the callback.
		/// </summary>
		private class FBWebViewClient2 : WebViewClient 
		{
			private Activity m_a = null;
			private Action<string> loginCallback = null;

			public FBWebViewClient2(Activity a, Action<string> callback){
				m_a = a;
				loginCallback = callback;
			}

			public override void OnPageFinished(WebView view, string url){
				base.OnPageFinished(view, url);

				// 13 is the length of "access_token=". For "...#access_token=ABC&expires_in=5" the
				// token runs from just after '=' to the next '&', giving "ABC". With no '&', the
				// rest of the URL is used. When '&' immediately follows, the token is empty and
				// the callback is not called.
				int iTokenIndex = url.IndexOf("access_token=");
				if (iTokenIndex > -1) {
					iTokenIndex+=13;
					var iTokenEndIndex = url.IndexOf('&', iTokenIndex);
					if (iTokenEndIndex > iTokenIndex) {
						loginCallback.Invoke(url.Substring(iTokenIndex, iTokenEndIndex - iTokenIndex));
					}else if(iTokenEndIndex == -1){
						loginCallback.Invoke(url.Substring(iTokenIndex));
					}
				}
			}
		}

		/// <summary>
		/// The shape the Graph response is deserialized into; only email is used.
		/// </summary>
		private class FBData2 {
			public string email { get; set; }
			public string birthday { get; set; }
			public string id { get; set; }
		}
	}
}
