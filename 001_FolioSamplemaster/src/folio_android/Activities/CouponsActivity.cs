/*
 * Coupons screen that shows a web page built by Factory.CreateCouponsUrl in a WebView, gated on
 * the current user having an email value. When the email is missing, an EmailDialog asks for it;
 * declining on open finishes the activity, while success calls OnLoadItems. OnLoadItems shows a
 * progress dialog that only its Cancel button can close, and CouponsWebViewClient dismisses that
 * dialog when the page finishes loading. Cancel is routed through OnClick, which dismisses the
 * dialog and closes the screen.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using Norralor;
using Norralor.Services;
using System;
using folio_android.Controls;

namespace folio_android.Activities
{
    [Activity(Label = "Coupons", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/Theme.Splash")]
    public class CouponsActivity : BaseModuleViewController, IDialogInterfaceOnClickListener
    {
        /// <summary>
        /// Progress dialog for the current load; it is shared with the web view client and cleared
        /// by OnClick.
        /// </summary>
        ProgressDialog m_pd = null;

        public CouponsActivity()
            : base()
        {
        }

        public CouponsActivity(Module module)
            : base(module)
        {
        }
        
        #region Activity Overrides 

        protected override void OnCreate(Bundle bundle)
        {
            this.OnCreate(bundle, Resource.Layout.Coupons, null, Resource.Drawable.mod_title_coupons, false, false);

            // Tapping the heading acts as a back button.
            this.FindViewById(Resource.Id.mkView_Heading).Click += (o, s) =>
            {
                this.Finish();
            };
            this.FindViewById<ImageView>(Resource.Id.mkImage_ViewAction1).Click += RefreshCoupons_Click;

            WebView wv = this.FindViewById<WebView>(Resource.Id.wvCoupons);
            wv.Settings.JavaScriptEnabled = true;
            folio_android.Utility.ReflectionUtil.SetSoftwareLayer(this.FindViewById(Resource.Id.wvCoupons));
            
            if (!AppManager.Users.CurrentUser.HasValue("email"))
            {
                // The dialog title comes from the module's "title" option and defaults to
                // "Coupons"; the prompt comes from "va-email-prompt" and has a built-in default.
                String sTitle = Module.Options.GetAsString("title", "");
                if (String.IsNullOrEmpty(sTitle))
                {
                    sTitle = "Coupons";
                }
                String sMessage = Module.Options.GetAsString("va-email-prompt", "");
                if (String.IsNullOrEmpty(sMessage))
                {
                    sMessage = "Your email address is required to use coupons at this business.";
                }
                EmailDialog ed = new EmailDialog(this);
                ed.ShowDialog(sTitle,sMessage, (bool bSuccess) =>
                {
                    // Declining the email prompt leaves nothing to show, so the screen closes.
                    if(!bSuccess)
                    {
                        this.Finish();
                    }
                    else
                    {
                        this.OnLoadItems();
                    }
                }, null);

            }
            // Logged on every creation, whether or not an email prompt was shown.
            Logging.LogAction(Norralor.LoggingActionEnum.CouponsView, "");
        }
        #endregion

        /// <summary>
        /// Refresh repeats the email check; unlike opening the screen, declining here simply leaves
        /// the current page in place.
        /// </summary>
        private void RefreshCoupons_Click(object sender, EventArgs e)
        {
            if (!AppManager.Users.CurrentUser.HasValue("email"))
            {
                String sTitle = Module.Options.GetAsString("title", "");
                if (String.IsNullOrEmpty(sTitle))
                {
                    sTitle = "Coupons";
                }
                String sMessage = Module.Options.GetAsString("va-email-prompt", "");
                if (String.IsNullOrEmpty(sMessage))
                {
                    sMessage = "Your email address is required to use coupons at this business.";
                }
                EmailDialog ed = new EmailDialog(this);
                ed.ShowDialog(sTitle, sMessage, (bool bSuccess) =>
                {
                    if (bSuccess)
                    {
                        this.FindViewById<WebView>(Resource.Id.wvCoupons).Reload();
                    }
                }, null);
                return;
            }
            this.FindViewById<WebView>(Resource.Id.wvCoupons).Reload();
        }

        public override void OnLoadItems()
        {
            if (AppManager.Users.CurrentUser.HasValue("email"))
            {
                String sURL = Factory.CreateCouponsUrl();
                WebView wv = this.FindViewById<WebView>(Resource.Id.wvCoupons);
                wv.Settings.JavaScriptEnabled = true;
                // A new dialog is created on each load, and SetCancelable(false) blocks back
                // presses and outside taps, so before the page finishes, the Cancel button wired
                // to this listener is the only way out.
                m_pd = new ProgressDialog(this);
                m_pd.SetMessage("Retrieving your coupons...");
                m_pd.SetCancelable(false);
                m_pd.SetButton((int)DialogButtonType.Negative, "Cancel", this);
                this.RunOnUiThread(() =>
                {
                    m_pd.Show();
                    // The client receives the same dialog so that it can dismiss it once loading
                    // completes.
                    wv.SetWebViewClient(new CouponsWebViewClient(this, m_pd));
                    wv.LoadUrl(sURL);
                });
            }
        }

        /// <summary>
        /// Called for the progress dialog's Cancel button; which is not checked, so any button
        /// closes the activity.
        /// </summary>
        public void OnClick(IDialogInterface dialog, int which)
        {
            if (m_pd != null)
            {
                m_pd.Dismiss();
                m_pd = null;
            }
            this.Finish();
        }
    }

    /// <summary>
    /// Web view client that closes the loading dialog once a page finishes and cancels pages that
    /// raise certificate errors.
    /// </summary>
    public class CouponsWebViewClient : WebViewClient
    {
        Activity m_a;
        ProgressDialog m_pd;

        public CouponsWebViewClient(Activity a, ProgressDialog pd)
        {
            m_a = a;
            m_pd = pd;
        }
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            // Returns the base result, which leaves link navigation inside the WebView.
            return base.ShouldOverrideUrlLoading(view, url);
        }
        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            m_a.RunOnUiThread(() =>
            {
                if (m_pd != null)
                {
                    // Dismiss can throw if the dialog's window is already gone, for instance after
                    // Cancel has finished the activity, and that error is ignored.
                    try
                    {
                        m_pd.Dismiss();
                    }
                    catch (Exception) 
                    { 
                    }
                    // Cleared so that later page loads, such as reloads, do not try to dismiss the
                    // dialog again.
                    m_pd = null;
                }
            });
        }
        public override void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
        {
            // Any SSL error cancels the load instead of proceeding.
            handler.Cancel();
        }
    }

}
