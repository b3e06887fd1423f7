/*
 * These are JavaScript bridge methods for a page in a WebView. They read and persist values on the
 * current user, run HTTPS GET requests through WebClient, and show native alert and confirm
 * dialogs. Results go back to the page by calling a JavaScript function, named by the caller, in
 * top_webView. A session token header from one response is stored together with its host and
 * attached to later requests to that same host. Bridge calls do not arrive on the UI thread, so
 * every WebView and dialog call is sent there first.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Webkit;
using Android.OS;
using Android.Views;
using Java.Interop;
using Java.Lang;
using System.Net;
using System.IO;
using Android.App;
using Android.Content.PM;

namespace folio_android.Controls
{
  public class JSTitleHooks : Java.Lang.Object
  {
    Activity m_a = null;

    public JSTitleHooks(Activity a)
    {
      m_a = a;
    }

    /// <summary>
    /// Escapes backslashes first, then single quotes and line breaks, so the text fits inside a
    /// single-quoted JavaScript literal; for example, it's becomes it\'s. Escaping backslashes
    /// later would double the ones this method adds.
    /// </summary>
    internal static string EscapeForJs(string sValue)
    {
      return sValue.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
    }

    // The session token goes only over https, and only to the host that gave it
    internal static string SessionTokenFor(Uri uri)
    {
      // Any other scheme or host gets an empty string, which Requests reads as no header to send.
      return uri.Scheme == Uri.UriSchemeHttps && uri.Host == Cymetra.Settings.GetString("LTSessionHost", "") ? Cymetra.Settings.GetString("LTSession", "") : "";
    }

    [JavascriptInterface]
    [Export("setvar")]
    public void SetVar(string sVarName, string sVarValue)
    {
      Android.Util.Log.Debug("Vanity", "JSHTMLHooks:SetVar: " + sVarName + " to " + sVarValue);
      // Changes the current user in memory, then saves the whole user through a new store
      // instance; without Update the value would not be persisted.
      var user = Cyvetix.Folio.AppManager.Users.CurrentUser;
      user.SetValue(sVarName, sVarValue);
      new Cyvetix.Folio.Stores.Users().Update(user);
    }

    [JavascriptInterface]
    [Export("getvar")]
    public string GetVar(string sVarName)
    {
      Android.Util.Log.Debug("Vanity", "JSHTMLHooks:GetVar: " + sVarName);
      var value = Cyvetix.Folio.AppManager.Users.CurrentUser.GetValue(sVarName);
      // A missing key reaches JavaScript as an empty string, not null.
      if (value == null)
      {
        value = "";
      }
      return value;
    }

    [JavascriptInterface]
    [Export("requests")]
    public void Requests(string url, string callbackFunction)
    {
      Android.Util.Log.Debug("Norralor", "JSHTMLHooks:Request");
      var wc = new WebClient();
      // The handler is attached before DownloadStringAsync starts. WebView calls made from it go
      // through RunOnUiThread because the WebView must be used on the UI thread.
      wc.DownloadStringCompleted += (sender, e) =>
      {
        if (e.Error != null)
        {
          m_a.RunOnUiThread(new System.Action(() =>
          {
            m_a.FindViewById<WebView>(Resource.Id.top_webView).LoadUrl("javascript:" + callbackFunction + "('{\"error\":\"" + EscapeForJs(e.Error.Message) + "\"}')");
          }));
        }
        else
        {
          // A token returned by the server replaces the stored one and records the host of this
          // url. SessionTokenFor then sends it back only to that host.
          string sSessionToken = wc.ResponseHeaders.Get("USER-SESSION-TOKEN");
          if (!string.IsNullOrEmpty(sSessionToken))
          {
            Android.Util.Log.Debug("Norralor", "Found header token");
            Cymetra.Settings.SetString("LTSession", sSessionToken);
            Cymetra.Settings.SetString("LTSessionHost", new Uri("https://" + url).Host);
          }
          string sResult = "";
          // A null or empty body still triggers the callback, with an empty string argument.
          if (!string.IsNullOrEmpty(e.Result))
          {
            sResult = EscapeForJs(e.Result);
          }
          var sCallbackJS = callbackFunction + "('" + sResult + "')";
          m_a.RunOnUiThread(new System.Action(() =>
          {
            m_a.FindViewById<WebView>(Resource.Id.top_webView).EvaluateJavascript(sCallbackJS, null);
          }));
        }
      };
      try
      {
        // The token check uses the same https URI as the download, so both see the same host.
        string sToken = SessionTokenFor(new Uri("https://" + url));
        if (!string.IsNullOrEmpty(sToken))
        {
          Android.Util.Log.Debug("Norralor", "Found session in header");
          wc.Headers.Add("USER-SESSION-TOKEN", sToken);
          System.Console.WriteLine("Adding session header");
        }
        wc.DownloadStringAsync(new Uri("https://" + url));
      }
      catch(System.Exception ex)
      {
        // Failures while building the URI or starting the request, such as a malformed url, use
        // the same error callback as download errors. The inner exception message is appended when
        // there is one.
        string sMsg = EscapeForJs(ex.Message);
        if (ex.InnerException != null)
        {
            sMsg += " : Inner Exception: " + EscapeForJs(ex.InnerException.Message);
        }
        m_a.RunOnUiThread(new System.Action(() =>
              {
                  m_a.FindViewById<WebView>(Resource.Id.top_webView).LoadUrl("javascript:" + callbackFunction + "('{\"error\":\"" + sMsg + "\"}')");
              }));
      }
    }

    [JavascriptInterface]
    [Export("showconfirm")]
    public void ShowConfirm(string sMessage, string sCallback)
    {
      // The dialog must be built on the main thread because bridge calls arrive on another thread.
      Cymetra.Threading.InvokeOnMainThread(new System.Action(() =>
      {
        new AlertDialog.Builder(m_a)
          .SetTitle(Norralor.Globals.Shell.Title)          
          .SetMessage(sMessage)
          .SetCancelable(false)
          .SetPositiveButton(Android.Resource.String.Ok, new System.EventHandler<DialogClickEventArgs>((a, b) =>
          {
            // Pressing OK, the only way out since the dialog cannot be cancelled, invokes the
            // JavaScript function named by sCallback in top_webView.
            Cymetra.Threading.InvokeOnMainThread(new System.Action(() =>
            {
              m_a.FindViewById<WebView>(Resource.Id.top_webView).LoadUrl("javascript:" + sCallback + "('" + sCallback + "')");
            }));
          })).Create().Show();
      }));     
    }

    [JavascriptInterface]
    [Export("showalert")]
    public void ShowAlert(string sMessage)
    {
      // The same non-cancellable dialog as ShowConfirm, but OK only closes it and nothing is
      // reported back to the page.
      Cymetra.Threading.InvokeOnMainThread(new System.Action(()=> {
      new AlertDialog.Builder(m_a)
          .SetTitle(Norralor.Globals.Shell.Title)          
          .SetMessage(sMessage)
          .SetCancelable(false)          
          .SetPositiveButton(Android.Resource.String.Ok, new System.EventHandler<DialogClickEventArgs>((a, b) =>
          {
          })).Create().Show();
      }));      
    }
  }
}
