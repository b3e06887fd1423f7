// Stand-in for Android.Webkit (no Android SDK here): a web view that records what it was asked to load, fetches pages as text (no script runs) and keeps its clients and JavaScript interfaces.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.Net.Http;
using Android.Util;

namespace Android.Webkit
{
	public enum CacheModes
	{
		Default = -1,
		NoCache = 2,
	}

	public enum ClientError
	{
		Unknown = -1,
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class JavascriptInterfaceAttribute : Attribute
	{
	}

	public interface IValueCallback
	{
		void OnReceiveValue(Java.Lang.Object value);
	}

	public class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }
		public bool DomStorageEnabled { get; set; }
		public bool AllowFileAccess { get; set; } = true;
		public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
		public bool PluginsEnabled { get; set; }
		public CacheModes CacheMode { get; set; } = CacheModes.Default;
		public bool SupportZoom { get; private set; } = true;
		public PluginState PluginStateValue { get; private set; }
		public RenderPriority RenderPriorityValue { get; private set; }

		public void SetSupportZoom(bool support)
		{
			SupportZoom = support;
		}

		public void SetPluginState(PluginState state)
		{
			PluginStateValue = state;
		}

		public void SetRenderPriority(RenderPriority priority)
		{
			RenderPriorityValue = priority;
		}

		public enum PluginState
		{
			On = 0,
			OnDemand = 1,
			Off = 2,
		}

		public enum RenderPriority
		{
			Normal = 0,
			High = 1,
			Low = 2,
		}
	}

	public class JsResult : Java.Lang.Object
	{
		// Null until the page's dialog is answered; then true (confirmed) or false (cancelled).
		public bool? Confirmed { get; private set; }

		public void Confirm()
		{
			Confirmed = true;
		}

		public void Cancel()
		{
			Confirmed = false;
		}
	}

	public class JsPromptResult : JsResult
	{
	}

	public class SslErrorHandler : Java.Lang.Object
	{
		public bool? Proceeded { get; private set; }

		public void Proceed()
		{
			Proceeded = true;
		}

		public void Cancel()
		{
			Proceeded = false;
		}
	}

	public class WebResourceResponse : Java.Lang.Object
	{
		public WebResourceResponse(string mimeType, string encoding, Stream data)
		{
			MimeType = mimeType;
			Encoding = encoding;
			Data = data;
		}

		public string MimeType { get; private set; }
		public string Encoding { get; private set; }
		public Stream Data { get; private set; }
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
		{
			return false;
		}

		public virtual WebResourceResponse ShouldInterceptRequest(WebView view, string url)
		{
			return null;
		}

		public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
		{
		}

		public virtual void OnPageFinished(WebView view, string url)
		{
		}

		public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
		{
		}

		public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error)
		{
			handler.Cancel();
		}
	}

	public class WebChromeClient : Java.Lang.Object
	{
		// As Android: false lets the web view handle the dialog itself.
		public virtual bool OnJsAlert(WebView view, string url, string message, JsResult result)
		{
			return false;
		}

		public virtual bool OnJsConfirm(WebView view, string url, string message, JsResult result)
		{
			return false;
		}

		public virtual bool OnJsPrompt(WebView view, string url, string message, string defaultValue, JsPromptResult result)
		{
			return false;
		}
	}

	public class WebView : Android.Widget.AbsoluteLayout
	{
		readonly List<Load> m_history = new List<Load>();
		int m_current = -1;

		public WebView(Context context) : base(context)
		{
		}

		public WebView(Context context, IAttributeSet attrs) : this(context)
		{
		}

		public WebView(Context context, IAttributeSet attrs, int defStyle) : this(context)
		{
		}

		public WebSettings Settings { get; } = new WebSettings();
		public WebViewClient WebViewClient { get; private set; }
		public WebChromeClient WebChromeClient { get; private set; }
		public Dictionary<string, Java.Lang.Object> JavascriptInterfaces { get; } = new Dictionary<string, Java.Lang.Object>();

		// Every load asked for, oldest first: pages (LoadUrl, LoadData, LoadDataWithBaseURL) and scripts (javascript: urls, EvaluateJavascript).
		public List<Load> Loads { get; } = new List<Load>();

		// The page shown now (null before the first page load).
		public Load Page { get { return m_current >= 0 ? m_history[m_current] : null; } }
		public string Url { get { return Page == null ? null : Page.Url; } }
		public string Title { get; internal set; }

		public void SetWebViewClient(WebViewClient client)
		{
			WebViewClient = client;
		}

		public void SetWebChromeClient(WebChromeClient client)
		{
			WebChromeClient = client;
		}

		public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName)
		{
			JavascriptInterfaces[interfaceName] = obj;
		}

		public void LoadUrl(string url)
		{
			if (url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
			{
				// as WebView does, the script of a javascript: url is percent-decoded before it runs
				Record(new Load { Script = Uri.UnescapeDataString(url.Substring("javascript:".Length)) });
				return;
			}
			ShowPage(new Load { Url = url });
		}

		public void LoadData(string data, string mimeType, string encoding)
		{
			ShowPage(new Load { Url = "about:blank", Data = data, MimeType = mimeType, Encoding = encoding, Content = data });
		}

		public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
		{
			ShowPage(new Load { Url = historyUrl ?? "about:blank", BaseUrl = baseUrl, Data = data, MimeType = mimeType, Encoding = encoding, Content = data });
		}

		public void EvaluateJavascript(string script, IValueCallback resultCallback)
		{
			// resultCallback is never called here. Android calls it on the UI thread with the
			// script's result.
			Record(new Load { Script = script });
		}

		void ShowPage(Load page)
		{
			Record(page);
			m_history.RemoveRange(m_current + 1, m_history.Count - m_current - 1);
			m_history.Add(page);
			m_current = m_history.Count - 1;
			Open(page);
		}

		static int s_recorded;

		// How many loads all web views have had.
		public static int Recorded { get { return s_recorded; } }

		// Numbers the loads of all web views in order, so the host can tell which came after a time.
		void Record(Load load)
		{
			load.Number = System.Threading.Interlocked.Increment(ref s_recorded);
			Loads.Add(load);
		}

		// As Android: the page loads after the call, on the UI thread; the client hears of its start, any error, and its end.
		void Open(Load page)
		{
			Title = null;
			Host.Post(() =>
			{
				if (page != Page)
				{
					return;
				}
				if (WebViewClient != null)
				{
					WebViewClient.OnPageStarted(this, page.Url, null);
				}
				try
				{
					page.Content = page.Data ?? Intercepted(page.Url) ?? Fetch(page.Url);
				}
				catch (Exception e)
				{
					page.Content = null;
					if (WebViewClient != null)
					{
						WebViewClient.OnReceivedError(this, ClientError.Unknown, e.Message, page.Url);
					}
				}
				Match title = Regex.Match(page.Content ?? "", @"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
				Title = title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value.Trim()) : page.Url;
				if (WebViewClient != null)
				{
					WebViewClient.OnPageFinished(this, page.Url);
				}
			});
		}

		// As Android: the client may answer a request itself before it goes to the network or the disk.
		string Intercepted(string url)
		{
			// Android calls ShouldInterceptRequest on a thread other than the UI thread and for
			// every resource a page asks for. Here it runs on the UI thread, and only for the page
			// itself.
			WebResourceResponse response = WebViewClient == null ? null : WebViewClient.ShouldInterceptRequest(this, url);
			if (response == null || response.Data == null)
			{
				return null;
			}
			using (StreamReader reader = new StreamReader(response.Data))
			{
				return reader.ReadToEnd();
			}
		}

		// http(s) through the default proxy; file urls from disk, file:///android_asset/ from the app's Assets.
		static string Fetch(string url)
		{
			Uri uri = new Uri(url);
			if (uri.Scheme == Uri.UriSchemeFile)
			{
				const string assets = "/android_asset/";
				string path = uri.LocalPath;
				return File.ReadAllText(path.StartsWith(assets) ? Path.Combine(Context.AppPath, "Assets", path.Substring(assets.Length)) : path);
			}
			if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
			{
				throw new NotSupportedException("net::ERR_UNKNOWN_URL_SCHEME");
			}
#pragma warning disable SYSLIB0014
			using (WebClient client = new WebClient())
			{
				return client.DownloadString(uri);
			}
#pragma warning restore SYSLIB0014
		}

		/// <summary>A tap on a link: the client may take it (ShouldOverrideUrlLoading); with no client Android gives it to the system's browser.</summary>
		internal void Follow(string url)
		{
			if (WebViewClient == null)
			{
				Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
			}
			else if (!WebViewClient.ShouldOverrideUrlLoading(this, url))
			{
				LoadUrl(url);
			}
		}

		public bool CanGoBack()
		{
			return m_current > 0;
		}

		public void GoBack()
		{
			if (CanGoBack())
			{
				m_current--;
				Open(Page);
			}
		}

		public bool CanGoForward()
		{
			return m_current < m_history.Count - 1;
		}

		public void GoForward()
		{
			if (CanGoForward())
			{
				m_current++;
				Open(Page);
			}
		}

		public void Reload()
		{
			if (Page != null)
			{
				Open(Page);
			}
		}

		// Nothing is drawn, so clearing the view changes nothing that is kept.
		public void ClearView()
		{
		}

		public class Load
		{
			public string Url { get; internal set; }
			public string BaseUrl { get; internal set; }
			public string Data { get; internal set; }
			public string MimeType { get; internal set; }
			public string Encoding { get; internal set; }
			public string Script { get; internal set; }
			public int Number { get; internal set; }

			// The page's text (html) as loaded, or null when it could not be loaded.
			public string Content { get; internal set; }
		}
	}

	public sealed class CookieManager : Java.Lang.Object
	{
		CookieManager()
		{
		}

		public static CookieManager Instance { get; } = new CookieManager();

		// The stand-in's web views keep no cookies, so there is none to remove.
		public void RemoveAllCookie()
		{
		}

		public void RemoveSessionCookie()
		{
		}
	}

	public sealed class CookieSyncManager : Java.Lang.Object
	{
		CookieSyncManager()
		{
		}

		public static CookieSyncManager Instance { get; private set; }
		public bool Syncing { get; private set; }

		public static CookieSyncManager CreateInstance(Context context)
		{
			if (Instance == null)
			{
				Instance = new CookieSyncManager();
			}
			return Instance;
		}

		public void StartSync()
		{
			Syncing = true;
		}

		public void StopSync()
		{
			Syncing = false;
		}

		public void Sync()
		{
		}
	}

	public sealed class MimeTypeMap : Java.Lang.Object
	{
		static readonly Dictionary<string, string> s_types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "html", "text/html" }, { "htm", "text/html" }, { "css", "text/css" }, { "js", "application/javascript" },
			{ "json", "application/json" }, { "xml", "text/xml" }, { "txt", "text/plain" }, { "png", "image/png" },
			{ "jpg", "image/jpeg" }, { "jpeg", "image/jpeg" }, { "gif", "image/gif" }, { "svg", "image/svg+xml" },
			{ "mp4", "video/mp4" }, { "pdf", "application/pdf" }, { "ttf", "font/ttf" }, { "woff", "font/woff" },
		};

		MimeTypeMap()
		{
		}

		public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

		// As Android: the extension of the url's last path segment (query and fragment dropped), or "" when there is none.
		public static string GetFileExtensionFromUrl(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				return "";
			}
			int cut = url.IndexOfAny(new[] { '#', '?' });
			string path = cut >= 0 ? url.Substring(0, cut) : url;
			string name = path.Substring(path.LastIndexOf('/') + 1);
			int dot = name.LastIndexOf('.');
			return dot >= 0 ? name.Substring(dot + 1) : "";
		}

		public string GetMimeTypeFromExtension(string extension)
		{
			string type;
			// Only the extensions in s_types are known here. Android's map knows many more, so a
			// null here may be a type there.
			return extension != null && s_types.TryGetValue(extension, out type) ? type : null;
		}
	}
}
