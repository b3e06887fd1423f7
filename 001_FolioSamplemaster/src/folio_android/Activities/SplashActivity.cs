/*
 * Launcher screen with two paths. If Globals is already initialized, it opens Main straight away.
 * Otherwise it runs Globals.Init with the device's Android ID and the three controller
 * registrations, and shows progress until the completion callback calls HandleUpdates and opens
 * Main. Every progress view change is posted through RunOnUiThread, and the static Current
 * reference lets other code push status through UpdateStatus.
 */
using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Cyvetix.Folio.Api;
using Norralor;
using Norralor.Models;
using Cyvetix.Folio;
using Cymetra;

namespace folio_android.Activities
{
	/// <summary>
	/// NoHistory keeps the splash screen out of the back stack, so pressing back in Main does not
	/// return here.
	/// </summary>
	[Activity(Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class SplashActivity : BaseActivity
	{
		public static SplashActivity Current;
		ProgressBar _progressBar;
		TextView    _textView;

		protected override void OnCreate(Bundle bundle)
		{
			OnCreate(bundle, Resource.Layout.LayoutSplash, null, 0, false);

			Log.Debug ("Vanity", "SplashActivity:OnCreate() - called");

			((MyApp)Application).m_displayName = FindViewById<TextView> (Resource.Id.DisplayName).Text;
			_progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
			_textView    = FindViewById<TextView>(Resource.Id.progressText);

			Current = this;

			new Norralor.Services.PunchcardService().ClearCache();

			if (Globals.IsInitialized) { 
				Log.Debug ("Vanity", "IsInitialized, starting activity Main");
				StartActivity(typeof(Main));
				Globals.HandleUpdates ();
			} else {		
				Settings.SetBool("IsInstalling", false);

				Globals.Init(Android.Provider.Settings.Secure.GetString (ContentResolver, Android.Provider.Settings.Secure.AndroidId), this.ApplicationContext, (config) => {
    				config.RegisterController(typeof(AppController), UIControllerType.Custom);
    				config.RegisterController(typeof(StartupController), UIControllerType.Startup);
    				config.RegisterController(typeof(ShellController), UIControllerType.Primary);
    			}, (success) => {

					Globals.HandleUpdates ();

    				StartActivity(typeof(Main));
				}, (iTotal, iCurrent, sFile) => {

					string sText = sFile;
					if (iTotal != 0 && iCurrent != 0) {	
						// With iTotal 4 and iCurrent 2 the label becomes "name (2/5)"; if either
						// count is zero, the label is just the file name.
						sText += " (" + iCurrent.ToString() + "/" + (iTotal + 1).ToString() + ")";
					}
					RunOnUiThread(()=> {
						

						// Both counts at -1 mean the data files could not be found; an alert is
						// shown and the app kills its own process once OK is tapped.
						if (iCurrent == -1 && iTotal == -1) {

							MessageBox.Alert ("WARNING!", "Unable to find data files for this app! Make sure you have a valid network connection before trying again. Tap OK to exit the app", (ok) => {
								Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
							});

						} else {						

							_progressBar.Progress = (int)(((float)iCurrent / (float)iTotal) * 100);
							_textView.Text        = sText;
					
						}
					});
				});
			}
		}

		public void UpdateStatus(string text, int percent)
		{
			RunOnUiThread(()=> {
				_progressBar.Progress = percent;
				_textView.Text = text;
			});
		}
	}
}
