/*
 * Collects an email address in a modal dialog. ShowDialog stores the two callbacks, builds and
 * shows the dialog, and wires its buttons. Cancel dismisses the dialog and reports false. Continue
 * validates the entry, saves it on the current user, fires a log request, dismisses the dialog and
 * reports true. A privacy button swaps the form for two link buttons that open web pages, and
 * swaps it back. One reserved entry skips validation and goes to the push callback instead.
 */
using System;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Runtime;
using Android.Widget;
using Android.Text;

using Java.Util;
using Java.Util.Regex;

using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Models;
using Cyvetix.Folio.Stores;

using Cymetra;

using Norralor.Services;

namespace folio_android.Controls
{
    class EmailDialog
    {
        Activity m_activity;
        AlertDialog m_dlg;
        /// <summary>
        /// Gets true after a valid email is saved and false on cancel; it may be null.
        /// </summary>
        Action<bool> m_callback;
        /// <summary>
        /// Gets true only for the reserved entry checked in EmailContinue_Click, and the dialog
        /// stays open in that case.
        /// </summary>
        Action<bool> m_pushCallback;

        public EmailDialog(Activity activity)
        {
            m_activity = activity;
        }

        /// <summary>
        /// Each call builds a new dialog and overwrites m_dlg and both callbacks, so the click
        /// handlers always act on the latest dialog.
        /// </summary>
        public void ShowDialog(string sTitle, string sPrompt, Action<bool> callback, Action<bool> pushCallback)
        {
            m_callback = callback;
            m_pushCallback = pushCallback;
            View v = m_activity.LayoutInflater.Inflate(Resource.Layout.email_dialog, null);

            AlertDialog.Builder builder = new AlertDialog.Builder(m_activity);
            builder.SetView(v);
            // Not cancelable, so back presses and outside touches are ignored and the dialog
            // closes only through Continue or Cancel.
            builder.SetCancelable(false);
            m_dlg = builder.Create();

            v.FindViewById<TextView>(Resource.Id.tvTitle).Text = sTitle;
            v.FindViewById<TextView>(Resource.Id.tvPrompt).Text = sPrompt;
            v.FindViewById<Button>(Resource.Id.btnContinue).Click += this.EmailContinue_Click;
            v.FindViewById<Button>(Resource.Id.btnCancel).Click += this.EmailCancel_Click;

            ISpanned sp = Html.FromHtml("<u>View Privacy Policy</u>");
            v.FindViewById<Button>(Resource.Id.btnPrivacyPolicy).TextFormatted = sp;

            sp = Html.FromHtml("<u>View Ad Choices</u>");
            v.FindViewById<Button>(Resource.Id.btnAdChoices).TextFormatted = sp;

            v.FindViewById<Button>(Resource.Id.btnMorePrivacy).Click += (object sender, EventArgs e) =>
            {
                // The privacy-policy button's visibility tracks the mode. Gone means the email
                // form is showing, so this press switches to the links; otherwise it switches back
                // to the form.
                if (v.FindViewById(Resource.Id.btnPrivacyPolicy).Visibility == ViewStates.Gone)
                {
                    //--- Hide keyboard
                    EditText et1 = m_dlg.FindViewById<EditText>(Resource.Id.etEmail);
                    InputMethodManager ip = (InputMethodManager)m_activity.GetSystemService(Activity.InputMethodService);
                    // The email box is about to be hidden, so its keyboard is dismissed first
                    // through the box's window token.
                    ip.HideSoftInputFromWindow(et1.WindowToken, HideSoftInputFlags.ImplicitOnly);

                    //--- Switch email and privacy buttons
                    v.FindViewById(Resource.Id.tvPrompt).Visibility = ViewStates.Gone;
                    v.FindViewById(Resource.Id.etEmail).Visibility = ViewStates.Gone;
                    v.FindViewById(Resource.Id.btnContinue).Visibility = ViewStates.Gone;
                    v.FindViewById(Resource.Id.btnCancel).Visibility = ViewStates.Gone;

                    v.FindViewById(Resource.Id.btnPrivacyPolicy).Visibility = ViewStates.Visible;
                    v.FindViewById(Resource.Id.btnAdChoices).Visibility = ViewStates.Visible;
                    v.FindViewById<Button>(Resource.Id.btnMorePrivacy).Text = "Return";
                }
                else
                {
                    //--- Show keyboard
                    EditText et1 = m_dlg.FindViewById<EditText>(Resource.Id.etEmail);
                    InputMethodManager ip = (InputMethodManager)m_activity.GetSystemService(Activity.InputMethodService);
                    ip.ShowSoftInput(et1, ShowFlags.Implicit);

                    //--- Switch email and privacy buttons
                    v.FindViewById(Resource.Id.btnPrivacyPolicy).Visibility = ViewStates.Gone;
                    v.FindViewById(Resource.Id.btnAdChoices).Visibility = ViewStates.Gone;

                    v.FindViewById(Resource.Id.tvPrompt).Visibility = ViewStates.Visible;
                    v.FindViewById(Resource.Id.etEmail).Visibility = ViewStates.Visible;
                    v.FindViewById(Resource.Id.btnContinue).Visibility = ViewStates.Visible;
                    v.FindViewById(Resource.Id.btnCancel).Visibility = ViewStates.Visible;
                    v.FindViewById<Button>(Resource.Id.btnMorePrivacy).Text = "Privacy";
                }
                return;
            };
            // Both link buttons open their page with whatever app handles a view intent for that
            // URI.
            v.FindViewById<Button>(Resource.Id.btnPrivacyPolicy).Click += delegate(object sender, EventArgs e)
            {
                Android.Net.Uri privacy = Android.Net.Uri.Parse("https://www.offers-site.example/privacypolicy");
                var intent = new Android.Content.Intent(Intent.ActionView, privacy);
                m_activity.StartActivity(intent);
                return;
            };
            v.FindViewById<Button>(Resource.Id.btnAdChoices).Click += delegate(object sender, EventArgs e)
            {
                Android.Net.Uri advertise = Android.Net.Uri.Parse("https://www.offers-site.example/privacypolicy#adchoices");
                var intent = new Android.Content.Intent(Intent.ActionView, advertise);
                m_activity.StartActivity(intent);
                return;
            };
            m_dlg.Show();
        }

        private void EmailCancel_Click(object sender, EventArgs e)
        {
            m_dlg.Dismiss();
            if (m_callback != null)
                m_callback(false);
        }

        private void EmailContinue_Click(object sender, EventArgs e)
        {
            // The entry is trimmed before any check, so a blank or spaces-only entry gets the
            // empty-entry alert.
            string sEmail = m_dlg.FindViewById<EditText>(Resource.Id.etEmail).Text.Trim();
            if (sEmail.Length == 0)
            {
                MessageBox.Alert(AppManager.Config.Options.GetAsString("app-name", ""), "Please enter a valid email address to continue");
                return;
            }
            // This entry skips the format check and the user update, and only when a push callback
            // was supplied; without one it is checked like any other text.
            if (sEmail.Equals("mgpush123") && m_pushCallback != null)
            {
                m_pushCallback(true);
                return;
            }

            Pattern p = Pattern.Compile("^[a-zA-Z0-9!#$%&'*+-/=?^_`{|}~.]+@[a-zA-Z0-9.-]+\\.[a-zA-Z]{2,4}$");
            Matcher m = p.Matcher(sEmail);
            if (m.Matches() == true)
            {
                User currentUser = AppManager.Users.CurrentUser;
                currentUser.SetValue("email", sEmail);
                // The email value is set on the current user first, then that user is passed to
                // Update on a new Users store.
                Users us = new Users();
                us.Update(currentUser);

                try
                {
                    // Any exception from reading the URL or starting the upload is swallowed, so a
                    // valid email always ends with the dialog dismissed and the callback given
                    // true.
                    string url = Factory.TLSDirectLogURL;
                    if (!String.IsNullOrEmpty(url))
                    {
                        Android.Util.Log.Debug("Vanity", "EmailContinue_Click: Sending " + url);
                        System.Net.WebClient client = new System.Net.WebClient();
                        // The upload is asynchronous, with an empty body and no completion
                        // handler, so nothing waits for its result.
                        client.UploadStringAsync(new Uri(url), "");
                    }
                    else
                    {
                        Android.Util.Log.Debug("Vanity", "EmailContinue_Click: No TLSDirectLogURL available");
                    }
                }
                catch (Exception)
                {
                }

                m_dlg.Dismiss();
                if (m_callback != null)
                    m_callback(true);
                return;
            }
            else
            {
                // An entry that fails the pattern leaves the dialog open with its text so it can
                // be corrected.
                MessageBox.Alert(AppManager.Config.Options.GetAsString("app-name", ""), "Please enter a valid email address to continue");
            }
        }
    }
}
