/*
 * Replaces the WebView's JavaScript alert and confirm boxes with native dialogs titled with the
 * shell title. Prompts keep the default handling, but the shell title is passed in place of the
 * page URL.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;

using static Norralor.Globals;
using Norralor.Services;
using Cymetra;

namespace folio_android.Controls
{
	public class HtmlWebChromeClient : WebChromeClient
	{
		Activity m_a;

		public HtmlWebChromeClient(Activity activity)
		{
			m_a = activity;
		}

		/// <summary>
		/// Returning true tells the WebView the alert is handled here. Because the dialog can't be
		/// cancelled, it closes only through OK, which calls Confirm and lets the page's script
		/// continue.
		/// </summary>
		public override bool OnJsAlert(WebView view, string url, string message, JsResult result)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(m_a);
			builder.SetTitle(Shell.Title)
				.SetMessage(message)
				.SetCancelable(false)
				.SetPositiveButton(Android.Resource.String.Ok, delegate(object s, DialogClickEventArgs e)
				{
					result.Confirm();
				});
			builder.Create().Show();
			
			return true;
		}

		public override bool OnJsPrompt(WebView view, string url, string message, string defaultValue, JsPromptResult result)
		{
			return base.OnJsPrompt(view, Shell.Title, message, defaultValue, result);
		}

		/// <summary>
		/// OK makes the page's confirm() return true; Cancel makes it return false.
		/// </summary>
		public override bool OnJsConfirm(WebView view, string url, string message, JsResult result)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(m_a);
			builder.SetTitle(Shell.Title)
				.SetMessage(message)
				.SetCancelable(false)
				.SetPositiveButton(Android.Resource.String.Ok, delegate(object s, DialogClickEventArgs e)
				{
					result.Confirm();
				}).SetNegativeButton(Android.Resource.String.Cancel, delegate(object s, DialogClickEventArgs e)
				{
					result.Cancel();
				});
			builder.Create().Show();

			return true;
		}
	}
}
