/*
 * Shows a settings screen with the user's email, environment and version details, build, layout
 * and screen info, and actions for email add, clear or change, a manual update check, copying the
 * device token, toggling the update delay and a PIN-gated punch-card reset. Two flags control
 * leaving the screen: m_bCheckingForUpdate blocks both back paths while an update check runs, and
 * m_bSignedIn decides whether Finish reports Ok or Canceled. The punch-card reset runs on a worker
 * thread, blocks per card until its callback signals or 30 seconds pass, and posts any error
 * dialog back to the UI thread. Packages_UpdatesChanged refreshes the version and last-update
 * labels the same way OnCreate first fills them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Cyvetix.Folio;
using Norralor.Models;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Models;
using Cyvetix.Folio.Stores;
using Cymetra;
using static Cymetra.Network;
using folio_android.Controls;
using Android.Text;

namespace folio_android.Activities
{
	[Activity(Label="Settings", Theme = "@style/Theme.Splash", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class SettingsActivity : BaseActivity
	{
		/// <summary>
		/// Set true in CheckUpdateButton_Click and cleared only in that check's completion
		/// delegate; while true, repeated clicks are ignored and both back paths return without
		/// finishing.
		/// </summary>
		bool m_bCheckingForUpdate;
		/// <summary>
		/// Set true after an email is added or removed; the back handlers then return Result.Ok,
		/// otherwise Result.Canceled.
		/// </summary>
		bool m_bSignedIn;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle, Resource.Layout.SettingsActivity, "Settings", Resource.Drawable.tbBack, false);

            FindViewById(Resource.Id.root).SetBackgroundColor(Norralor.Resources.ColorBackground);

			// Same exit rules as OnBackPressed, except there is no step that first closes an open
			// PIN prompt.
			FindViewById(Resource.Id.btBack).Click += (o, s) =>
			{
				if (m_bCheckingForUpdate)
				{
					return;
				}

				if (m_bSignedIn)
				{
					SetResult(Result.Ok);
				}
				else
				{
					SetResult(Result.Canceled);
				}

				Finish();
			};

			DisplayEmailInfo();

			FindViewById<Button>(Resource.Id.btEmail).Click += EmailButton_Click;
			FindViewById<Button>(Resource.Id.btCheckUpdate).Click += CheckUpdateButton_Click;

			FindViewById<TextView>(Resource.Id.currLocation).Text = "Currently " + Norralor.Globals.Locations.Current.Title;

            //Get App and Build versions:
            //Check to see if there is a version number first
            string sAppVersion = Cyvetix.Folio.AppManager.Config.Options.GetAsString("code-version", "");
            string sDataOverride = Cyvetix.Folio.AppManager.Config.Options.GetAsString("dataoverride", "");
            // Stays "O" unless the hidden dataoverride value contains one of the two host
            // fragments; the second check runs last, so if both fragments appear the result is
            // "A".
            string sEnv = "O";
            //Hidden config setting used for testing.
            if (!string.IsNullOrEmpty(sDataOverride))
            {
                if (sDataOverride.Contains("://stagingservices.total"))
                {
                    sEnv = "S";
                }
                if (sDataOverride.Contains("://services.total"))
                {
                    sEnv = "A";
                }
            }
            // With code-version "2.1" and a staging override, the label reads "App Version:
            // 2.1-S"; with no code-version it shows template-version instead, with no environment
            // suffix.
            if (!string.IsNullOrEmpty(sAppVersion))
			    FindViewById<TextView>(Resource.Id.appVersion).Text = "App Version: " + sAppVersion + "-" + sEnv;
			else
                FindViewById<TextView>(Resource.Id.appVersion).Text = "Template Version: " + Cyvetix.Folio.AppManager.Config.Options.GetAsString("template-version", "");
			FindViewById<TextView>(Resource.Id.buildVersion).Text = "Build Version: " + Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-version", "");

			string build = Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-build", "");
			// Only a non-empty value other than exactly "dev" shows "Standard Build"; "dev", an
			// empty value and a missing value all show "Test Build".
			if (!string.IsNullOrEmpty(build))
			{
				if (build.Equals("dev"))
				{
					FindViewById<TextView>(Resource.Id.buildValue).Text = "Test Build";
				}
				else
				{
					FindViewById<TextView>(Resource.Id.buildValue).Text = "Standard Build";
				}
			}
			else
			{
                FindViewById<TextView>(Resource.Id.buildValue).Text = "Test Build";
			}

			//Display layout info
			if (!string.IsNullOrEmpty(((MyApp)this.Application).m_displayName))
			{
				FindViewById<TextView>(Resource.Id.about_layout).Text = "Layout: " + ((MyApp)this.Application).m_displayName;
			}
			else
			{
				FindViewById<TextView>(Resource.Id.about_layout).Text = "Layout: Unknown";
			}

			//Display the screen info
			FindViewById<TextView>(Resource.Id.about_screen).Text = "Screen: " + ((MyApp)this.Application).m_metrics.WidthPixels.ToString() + "," + ((MyApp)this.Application).m_metrics.HeightPixels.ToString() + "," + ((MyApp)this.Application).m_metrics.DensityDpi.ToString();

			//Get the version numbers so they can see them on the screen
			var package = MData.MPackages.GetInstalledPackages(this).Where(p => p.ID == Cyvetix.Folio.AppManager.Config.ShellPackageKey).FirstOrDefault();
            if (package != null)
			    FindViewById<TextView>(Resource.Id.appVersion1).Text = "Version: " + package.Version;
            else
                FindViewById<TextView>(Resource.Id.appVersion1).Text = "Version: 0.0";

            // The closer option defaults to shown; each click writes the box's new checked state
            // straight back to settings.
            FindViewById<CheckBox>(Resource.Id.shCloserApp).Checked = Settings.GetBool("showCloser", true);
            FindViewById<CheckBox>(Resource.Id.shCloserApp).Click += (s, e) =>
            {
                Cymetra.Settings.SetBool("showCloser", FindViewById<CheckBox>(Resource.Id.shCloserApp).Checked);
            };

            //Invalidate Punchcards and Coupons
            FindViewById<Button>(Resource.Id.btInvalidate).Click += (a, c) =>
            {
                //First they must be online
                if (!Availability.HasInternet)
                {
                    return;
                }

                //Show the Pin screen
                FindViewById<EditText>(Resource.Id.etPin).Text = "";
                FindViewById(Resource.Id.pinContainer).Visibility = ViewStates.Visible;
                FindViewById<EditText>(Resource.Id.etPin).RequestFocus();
            };

            //Handle OK button
            FindViewById<Button>(Resource.Id.btnPinOK).Click += (a, c) =>
            {
                //First they must be online
                if (!Availability.HasInternet)
                {
                    return;
                }
                FindViewById(Resource.Id.pinContainer).Visibility = ViewStates.Gone;
                string sPin = FindViewById<EditText>(Resource.Id.etPin).Text;
                if (!string.IsNullOrEmpty(sPin))
                {
                    // Runs on a worker thread because InvalidatePunchcardsAndCoupons can block for
                    // up to 30 seconds per card.
                    Threading.InvokeOnWorkerThread(delegate
                    {
                        InvalidatePunchcardsAndCoupons(sPin);
                    }, null);
                }
            };

            //Handle the copy token button
            FindViewById<Button>(Resource.Id.btnDeviceToken).Click += (a, c) =>
            {
                // Only the device token is required; the FCM token is appended on a new line when
                // it is also stored.
                var token = Cymetra.Settings.GetString("DeviceToken", "");
                if (!string.IsNullOrEmpty(token))
                {
                    var gcmtoken = Cymetra.Settings.GetString("gcmtoken", "");
                    var tokenstring = "Token: " + token;
                    if (!string.IsNullOrEmpty(gcmtoken))
                    {
                        tokenstring = tokenstring + "\r\nFCM Token: " + gcmtoken;
                    }

                    //Copy to clipboard
                    var clipboard = (Android.Text.ClipboardManager)GetSystemService(Context.ClipboardService);
                    clipboard.Text = tokenstring;

                    Toast.MakeText(this, "Token was copied to the clipboard", ToastLength.Short).Show();
                }
                else
                {
                    Toast.MakeText(this, "There is no token available", ToastLength.Short).Show();
                }
            };

            //Handle the update check delay button
            FindViewById<Button>(Resource.Id.btnUpdateDelay).Click += (a, c) =>
            {
                // Toggles between 1 and 30: a stored 1 becomes 30 ("every 30 minutes"), and any
                // other value, including the default 30, becomes 1 ("every 1 minute").
                var checkTime = Cymetra.Settings.GetInt("UpdateDelay", 30);
                if (checkTime == 1)
                {
                    checkTime = 30;
                }
                else
                {
                    checkTime = 1;
                }
                Cymetra.Settings.SetInt("UpdateDelay", checkTime);
                Toast.MakeText(this, "Update check will occur every " + checkTime.ToString() + " minute" + (checkTime == 1 ? "" : "s"), ToastLength.Short).Show();
            };

            //Get the last update date
            var sUpdateDate = Cymetra.Settings.GetString("LastUpdateDate", "");
            FindViewById<TextView>(Resource.Id.updateDate).Text = String.IsNullOrEmpty(sUpdateDate) ? "No Updates" : sUpdateDate;
		}

		/// <summary>
		/// Repeats OnCreate's version and last-update label logic so those labels follow package
		/// update changes while the screen is open.
		/// </summary>
		public override void Packages_UpdatesChanged(object sender, EventArgs e)
		{
            //Get the version numbers so they can see them on the screen
            var package = MData.MPackages.GetInstalledPackages(this).Where(p => p.ID == Cyvetix.Folio.AppManager.Config.ShellPackageKey).FirstOrDefault();
            if (package != null)
                FindViewById<TextView>(Resource.Id.appVersion1).Text = "Version: " + package.Version;
            else
                FindViewById<TextView>(Resource.Id.appVersion1).Text = "Version: 0.0";

            //Get the last update date
            var sUpdateDate = Cymetra.Settings.GetString("LastUpdateDate", "");
            FindViewById<TextView>(Resource.Id.updateDate).Text = String.IsNullOrEmpty(sUpdateDate) ? "No Updates" : sUpdateDate;
		}

        public void InvalidatePunchcardsAndCoupons(string sCode)
        {
            // One event is shared across all cards: it is reset before each request and set by
            // that request's callback, so each wait covers exactly one card.
            AutoResetEvent stopEvent = new AutoResetEvent(false);

            // Without a stored email no request is sent, and no message is shown.
            if (!AppManager.Users.CurrentUser.HasValue("email"))
			{
				return;
			}

            //Get list of punchcards and call invalidate
            List<Module> punchlist = new List<Module>();
            // Gathers every module of type "va-punchcards" from all shell sections, so cards are
            // processed section by section in shell order.
            foreach (Section sect in AppManager.Content.Shell.Sections.ToList())
            {
                punchlist.AddRange(sect.Modules.Where(o => o.Type.Equals("va-punchcards")));
            }
            string sEmail = AppManager.Users.CurrentUser.GetValue("email");
            Norralor.ProcessPunchResult punchResult = null;
            foreach (var module in punchlist)
            {
                foreach (Punchcard card in module.GetTypedItems2<Punchcard>().ToList())
                {
                    stopEvent.Reset();
                    // Sends the user's email, the entered PIN and the card's Id; the callback
                    // stores the result in the shared variable before signalling the waiting
                    // thread.
                    card.InvalidatePunchcard(sEmail, sCode, card.Id, delegate(Norralor.ProcessPunchResult result)
                    {
                        punchResult = result;
                        stopEvent.Set();
                    });


                    // After 30000 ms without a callback, a timeout alert is shown and processing
                    // stops; cards handled earlier keep their result, and later cards are never
                    // attempted.
                    if (!stopEvent.WaitOne(30000))
                    {
                        RunOnUiThread(() =>
                        {
                            AlertDialog.Builder alert = new AlertDialog.Builder(this);
                            alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            alert.SetTitle("Reset Error");
                            alert.SetMessage(String.Format("The attempt to reset a punchcard timed out. Check your network connection and try again."));
                            alert.SetPositiveButton("OK", (a, c) => { });
                            alert.Show();
                        });
                        return;
                    }
                    else
                    {
                        // A null or failed result stops at the first failing card with an
                        // incorrect-code alert; if every card succeeds, no message is shown at
                        // all.
                        if (punchResult == null || !punchResult.Succeeded)
                        {
                            RunOnUiThread(() =>
                            {
                                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                                alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                alert.SetTitle("Reset Error");
                                alert.SetMessage(String.Format("An incorrect code for this merchant was specified"));
                                alert.SetPositiveButton("OK", (a, c) => { });
                                alert.Show();
                            });
                            return;
                        }
                    }

                }
            }
        }

		public override void OnBackPressed()
		{
            // Back first closes an open PIN prompt, then applies the same update-check block and
            // Ok/Canceled result as the toolbar back button.
            if (FindViewById(Resource.Id.pinContainer).Visibility == ViewStates.Visible)
            {
                FindViewById(Resource.Id.pinContainer).Visibility = ViewStates.Gone;
                return;
            }

			if (m_bCheckingForUpdate)
			{
				return;
			}

			if (m_bSignedIn)
			{
				SetResult(Result.Ok);
			}
			else
			{
				SetResult(Result.Canceled);
			}

			Finish();
		}

		/// <summary>
		/// Sets the email label and the button caption that EmailButton_Click acts on: "Add" when
		/// there is no email, "Change" when both app flags are set, and "Clear" otherwise.
		/// </summary>
		public void DisplayEmailInfo()
		{
			if (AppManager.Users.CurrentUser.HasValue("email"))
			{
				if (((MyApp)this.ApplicationContext)._bIsLoyalTree && ((MyApp)this.ApplicationContext)._bShowLoyalTreeButtons)
				{
					var sLTEmail = AppManager.Users.CurrentUser.GetValue("email");
					FindViewById<TextView>(Resource.Id.tvEmail).Text = "Email: " + sLTEmail;
					FindViewById<Button>(Resource.Id.btEmail).Text = "Change";
				}
				else
				{
					var sEmail = AppManager.Users.CurrentUser.GetValue("email");
					FindViewById<TextView>(Resource.Id.tvEmail).Text = "Email: " + sEmail;
					FindViewById<Button>(Resource.Id.btEmail).Text = "Clear";
				}
			}
			else
			{
				FindViewById<TextView>(Resource.Id.tvEmail).Text = "Email:";
				FindViewById<Button>(Resource.Id.btEmail).Text = "Add";
			}
		}

		private void EmailButton_Click(object sender, EventArgs e)
		{
			if (AppManager.Users.CurrentUser.HasValue("email"))
			{
				string sLTEmail = null;

				var CurrentUser = AppManager.Users.CurrentUser;
				if (CurrentUser != null)
				{
					sLTEmail = CurrentUser.GetValue("LTEmail");
				}

				// The change route also needs a non-empty LTEmail value and a module whose Id
				// starts with "va-htmllt"; if either is missing, the click falls through to the
				// remove prompt even when the button reads "Change".
				if (((MyApp)this.ApplicationContext)._bIsLoyalTree && ((MyApp)this.ApplicationContext)._bShowLoyalTreeButtons && !string.IsNullOrEmpty(sLTEmail))
				{
					//Send them to register screen
					Module module = AppManager.Content.Shell.Modules.Where(o => o.Id.StartsWith("va-htmllt")).FirstOrDefault();
					if (module != null)
					{
						// Marks the module with chooser=yes and stores htmlmodparam=changeemail
						// before starting it, then closes this screen.
						module.Options.Set("chooser", "yes");
						Settings.SetString("htmlmodparam", "changeemail");
						WidgetAndMenuCreator.StartModule(this, module);
						this.Finish();
						return;
					}
				}

				AlertDialog alert = new AlertDialog.Builder(this).Create();
				alert.SetTitle(AppManager.Config.Options.GetAsString("app-name", ""));
				alert.SetMessage("Remove this email address?");

				// Yes clears the email, saves the user through Users.Update, refreshes the labels
				// and sets m_bSignedIn so that leaving the screen reports Ok.
				alert.SetButton("Yes", (s, ev) =>
				{
					User user = AppManager.Users.CurrentUser;
					user.SetValue("email", "");
					new Users().Update(user);

					DisplayEmailInfo();
					m_bSignedIn = true;
				});

				alert.SetButton2("No", (s, ev) =>
				{
				});

				alert.Show();
			}
			else
			{
				// The first callback sets m_bSignedIn and refreshes the labels whatever bSuccess
				// is; the second callback flips the mgpush setting each time it fires.
				new EmailDialog(this).ShowDialog("ENTER EMAIL ADDRESS", "Your email address will be\r\nused to save your settings", delegate(bool bSuccess)
				{
					m_bSignedIn = true;

					DisplayEmailInfo();

				}, delegate(bool bChangePush)
				{

					// Inverts the stored mgpush flag, so two calls restore the original value.
					var bRegistered = Settings.GetBool("mgpush", false);
					bRegistered = !bRegistered;
					Settings.SetBool("mgpush", bRegistered);

					AlertDialog.Builder alert = new AlertDialog.Builder(this);
					alert.SetMessage("Registration will be sent to the alt server");
					alert.SetPositiveButton("OK", (o2, s2) =>
					{
					});
					alert.Show();

				});
			}
		}

		private void CheckUpdateButton_Click(object sender, EventArgs e)
		{
			if (m_bCheckingForUpdate)
			{
				return;
			}

            // Set before the worker starts, so a second click or a back press during the check is
            // ignored until the completion delegate clears it.
            m_bCheckingForUpdate = true;

			Toast.MakeText(this, "Shazam!", ToastLength.Short).Show();

            try
            {
                int iUpdateCount = 0;
                // The update count is written by the worker delegate and read by the completion
                // delegate through the captured local; a nonzero count fires ModuleItemsChanged on
                // a further worker call.
                Threading.InvokeOnWorkerThread(delegate
                {
                    iUpdateCount = AppManager.Packages.CheckForUpdates();
                }, delegate
                {
                    m_bCheckingForUpdate = false;

                    if (iUpdateCount != 0)
                    {
                        Threading.InvokeOnWorkerThread(delegate
                        {
                            AppManager.Events.FireModuleItemsChanged();

                        }, null);
                    }
                });

            }
            catch (Exception)
            {
            }
        }
    }
}
