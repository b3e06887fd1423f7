using System;
using Android.App;

namespace Cymetra
{
	/// <summary>
	/// Alert and confirmation dialogs shown over the current activity.
	/// </summary>
	public static class MessageBox
	{
		/// <summary>
		/// Shows a message with an OK button; the callback receives the index of the button tapped (0).
		/// </summary>
		public static void Alert(string title, string message, Action<int> callback = null)
		{
			Threading.InvokeOnMainThread(() =>
			{
				new AlertDialog.Builder(App.CurrentActivity)
					.SetTitle(title)
					.SetMessage(message)
					.SetCancelable(false)
					.SetPositiveButton("OK", (sender, e) =>
					{
						if (callback != null)
						{
							callback(0);
						}
					})
					.Show();
			});
		}

		public static void Confirm(string title, string message, Action<bool> callback)
		{
			Confirm(title, message, "No", "Yes", callback);
		}

		public static void Confirm(string title, string message, string noText, string yesText, Action<bool> callback)
		{
			Threading.InvokeOnMainThread(() =>
			{
				AlertDialog dialog = new AlertDialog.Builder(App.CurrentActivity)
					.SetTitle(title)
					.SetMessage(message)
					.SetCancelable(false)
					.Create();
				dialog.SetButton(yesText, (sender, e) =>
				{
					if (callback != null)
					{
						callback(true);
					}
				});
				dialog.SetButton2(noText, (sender, e) =>
				{
					if (callback != null)
					{
						callback(false);
					}
				});
				dialog.Show();
			});
		}
	}
}
