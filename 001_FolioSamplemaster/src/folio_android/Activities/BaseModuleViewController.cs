/*
 * Base activity for module screens that registers itself as the app's current activity, keeps the
 * window in immersive full-screen mode, and shows incoming push notifications as dialogs.
 * Subclasses call the longer OnCreate overload to inflate their layout and to colour and title the
 * shared heading, bottom bar and root views. Event subscriptions come in lifecycle pairs: package
 * changes are attached in OnResume and removed in OnPause, and notifications are attached in
 * OnStart and removed in OnStop. Notifications pass from NotificationReceived to
 * DisplayNotification, where one flag keeps a second notification dialog from opening while one is
 * showing.
 */
using Android.OS;
using Android.Views;
using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using Norralor;
using static Norralor.Globals;
using System;
using Android.Widget;
using Cymetra;

namespace folio_android.Activities
{
    public class BaseModuleViewController : ModuleViewController
    {
        /// <summary>
        /// True while a notification dialog is open; notifications that arrive meanwhile are
        /// dropped rather than queued, and the dialog's callback clears the flag.
        /// </summary>
        private bool m_bDisplayingGCMMessage = false;

        public BaseModuleViewController()
            : base()
        {
        }

        public BaseModuleViewController(Module module)
            : base(module)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            App.Current = this;
            App.CurrentActivity = this;
            base.OnCreate(savedInstanceState);

            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                // ImmersiveSticky hides the navigation and status bars, and a swipe reveals them
                // only briefly before they hide again.
                this.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.HideNavigation | SystemUiFlags.Fullscreen | SystemUiFlags.ImmersiveSticky);
            }
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);
            // Focus can return after dialogs or other windows, so the flags are reapplied then,
            // with the layout flags added so content is laid out as if the bars were hidden.
            if (hasFocus && Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                this.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.Fullscreen | SystemUiFlags.HideNavigation | SystemUiFlags.LayoutFullscreen | SystemUiFlags.ImmersiveSticky | SystemUiFlags.LayoutHideNavigation);
            }
        }


        /// <summary>
        /// Setup overload for subclasses: iLayout is inflated, a non-empty sTitleText overrides the
        /// computed title, an iTitleImage of 0 leaves the heading image alone, and bPassworded is
        /// not read here.
        /// </summary>
        protected void OnCreate(Bundle savedInstanceState, int iLayout, string sTitleText, int iTitleImage, bool bPassworded, bool bLocationInTitle)
        {
            App.Current = this;
            App.CurrentActivity = this;
            base.OnCreate(savedInstanceState);

            // This must run before SetContentView, because Android rejects window features
            // requested after content has been added.
            base.RequestWindowFeature(WindowFeatures.NoTitle);
            Window.SetFlags(WindowManagerFlags.HardwareAccelerated, WindowManagerFlags.HardwareAccelerated);
            this.SetContentView(iLayout);

            // Falls back to the activity's Title when there is no module title; with
            // bLocationInTitle, a title "Menu" and a location "Downtown" become "Menu - Downtown".
            String sTitle = this.ModuleTitle ?? this.Title;
            if (bLocationInTitle && Locations.Current != null && !String.IsNullOrEmpty(Locations.Current.Title))
            {
                sTitle += " - " + Locations.Current.Title;
            }
            if (String.IsNullOrEmpty(sTitleText))
            {
                sTitleText = sTitle;
            }
            // Each view lookup is guarded because a layout need not contain the heading, label,
            // image, bottom bar or root grid.
            if (this.FindViewById(Resource.Id.mkView_Heading) != null)
            {
                this.FindViewById(Resource.Id.mkView_Heading).SetBackgroundColor(Norralor.Resources.ColorCaption);
                if (this.FindViewById(Resource.Id.mkText_ViewHeadingLabel) != null && !String.IsNullOrEmpty(sTitleText))
                {
                    this.FindViewById<TextView>(Resource.Id.mkText_ViewHeadingLabel).Text = sTitleText;
                    this.FindViewById<TextView>(Resource.Id.mkText_ViewHeadingLabel).Selected = true;
                }
                if (iTitleImage != 0 && this.FindViewById(Resource.Id.mkImage_ViewHeading) != null)
                {
                    this.FindViewById<ImageView>(Resource.Id.mkImage_ViewHeading).SetImageResource(iTitleImage);
                }
            }

            if (this.FindViewById(Resource.Id.bottomview) != null)
            {
                this.FindViewById(Resource.Id.bottomview).SetBackgroundColor(Norralor.Resources.ColorSelectorBackground);
            }

            if (this.FindViewById(Resource.Id.rootgrid) != null)
            {
                this.FindViewById(Resource.Id.rootgrid).SetBackgroundColor(Norralor.Resources.ColorBackground);
            }
        }
        protected override void OnResume()
        {
            App.Current = this;
            App.CurrentActivity = this;
            ((MyApp)MyApp.Context).ActivityVisible = true;
            // Subscribed here and removed in OnPause, so a paused activity stops receiving package
            // changes and repeated resumes do not stack duplicate handlers.
            AppManager.Events.PackagesChanged += Packages_UpdatesChanged;
            base.OnResume();
        }
        protected override void OnPause()
        {
            ((MyApp)MyApp.Context).ActivityVisible = false;
            AppManager.Events.PackagesChanged -= Packages_UpdatesChanged;
            base.OnPause();
        }
        
        public override void OnLoadItems()
        {
        }

        public override void OnUnloadItems()
        {
        }

        public override void OnUpdateTitle()
        {
        }

        public void NotificationReceived(object sender, GCM.NotificationData nd)
        {
            // The event may arrive off the UI thread, so the work is posted to it; a notification
            // that carries a web intent launches that intent and skips the dialog.
            this.RunOnUiThread(() =>
            {
                if (nd.WebIntent != null)
                {
                    this.StartActivity(nd.WebIntent);
                    return;
                }
                this.DisplayNotification(nd.Message, nd.Module, nd.MessageID);
            });
        }

        public void DisplayNotification(String sMessage, Module m, String sMessageID)
        {
            this.RunOnUiThread(() =>
            {
                if (m != null)
                {
                    // The notification is skipped entirely if another notification dialog is still
                    // showing.
                    if (!m_bDisplayingGCMMessage)
                    {
                        m_bDisplayingGCMMessage = true;
                        // The caption is the configured app name with backslashes stripped;
                        // answering Yes starts the module attached to the notification.
                        MessageBox.Confirm(AppManager.Config.Options.GetAsString("app-name", "").Replace(@"\", ""), sMessage + "\nTap Yes to check this out or No to stay here", (bool bOK) =>
                        {
                            m_bDisplayingGCMMessage = false;
                            if (bOK)
                            {
                                folio_android.Controls.WidgetAndMenuCreator.StartModule(this, m);
                            }
                        });
                    }
                }
                else
                {
                    if (!m_bDisplayingGCMMessage)
                    {
                        m_bDisplayingGCMMessage = true;
                        MessageBox.Alert(AppManager.Config.Options.GetAsString("app-name", "").Replace(@"\", ""), sMessage, (int bOK) =>
                        {
                            m_bDisplayingGCMMessage = false;
                        });
                    }
                }
            });
        }

        public override void OnPushItem(object navContext, int itemIndex, bool animate)
        {

        }

        protected override void OnStart()
        {
            base.OnStart();
            ((MyApp)MyApp.Context).NotificationReceived += this.NotificationReceived;
        }
        protected override void OnStop()
        {
            base.OnStop();
            ((MyApp)MyApp.Context).NotificationReceived -= this.NotificationReceived;
        }

        /// <summary>
        /// Empty hook that subclasses override to react to package changes while the activity is
        /// resumed.
        /// </summary>
        public virtual void Packages_UpdatesChanged(object sender, EventArgs e)
        {

        }
    }
}
