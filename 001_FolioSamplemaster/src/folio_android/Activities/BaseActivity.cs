using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.OS;

using Cymetra;
using Norralor;
using Cyvetix.Folio.Api;
using Cyvetix.Folio;
using folio_android.Controls;

namespace folio_android.Activities
{
	// This is the base of all Activitys that the native engine uses to provide root functionality and also
	// provides the basic framework for rendering things
	public class BaseActivity : Activity
	{
		/// <summary>
		/// Stops a second notification dialog from stacking on an open one; only the dialog's
		/// callback clears it.
		/// </summary>
		private bool m_bDisplayingGCMMessage = false;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			// Set before base.OnCreate so code run during creation already sees this activity as
			// current.
			App.Current = this;
			App.CurrentActivity = this;

			base.OnCreate(savedInstanceState);
		}

		protected void OnCreate(Bundle savedInstanceState, int iLayout, string sTitleText, int iTitleImage, bool bPassworded)
		{
			App.Current = this;
			App.CurrentActivity = this;

			base.OnCreate(savedInstanceState);

			// Switch color scheme and configure fullscreen
			if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
			{
				View decor = Window.DecorView;
				// Immersive sticky: the bars stay hidden and return only briefly on a swipe.
				SystemUiFlags flags = SystemUiFlags.ImmersiveSticky | SystemUiFlags.LayoutHideNavigation | SystemUiFlags.LayoutFullscreen | SystemUiFlags.Fullscreen | SystemUiFlags.HideNavigation;
				decor.SystemUiVisibility = flags;
			}
			else
			{
				// No title, hardware accelerated
				RequestWindowFeature(WindowFeatures.NoTitle);
				Window.SetFlags(WindowManagerFlags.HardwareAccelerated, WindowManagerFlags.HardwareAccelerated);
			}

			// Must come after RequestWindowFeature; Android rejects window features requested once
			// content is set.
			SetContentView(iLayout);
			
			// Set colors
			if (FindViewById(Resource.Id.captionBackground) != null)
			{
				// Each view is optional in the layout; title text and image apply only when
				// captionBackground exists.
				FindViewById(Resource.Id.captionBackground).SetBackgroundColor((Android.Graphics.Color)Norralor.Resources.ColorCaption);

				if (FindViewById(Resource.Id.orderAtCounterHeaderLabel) != null && !string.IsNullOrEmpty(sTitleText))
				{
					this.FindViewById<TextView>(Resource.Id.orderAtCounterHeaderLabel).Text = sTitleText;
					// Selected lets a marquee-ellipsized label scroll its text.
					this.FindViewById<TextView>(Resource.Id.orderAtCounterHeaderLabel).Selected = true;
				}

				if (iTitleImage != 0 && FindViewById(Resource.Id.titleImage) != null)
				{
					this.FindViewById<ImageView>(Resource.Id.titleImage).SetImageResource(iTitleImage);
				}
			}

			if (FindViewById(Resource.Id.selectorBackground) != null)
				FindViewById(Resource.Id.selectorBackground).SetBackgroundColor((Android.Graphics.Color)Norralor.Resources.ColorSelectorBackground);

			if (FindViewById(Resource.Id.backgroundBitmap) != null)
				FindViewById(Resource.Id.backgroundBitmap).SetBackgroundColor((Android.Graphics.Color)Norralor.Resources.ColorBackground);
		}

		public override void OnWindowFocusChanged(bool hasFocus)
		{
			base.OnWindowFocusChanged(hasFocus);

			// Android drops immersive flags when focus moves to dialogs or the keyboard, so they
			// are reapplied.
			if (hasFocus && Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
			{
				View decor = this.Window.DecorView;
				SystemUiFlags flags = SystemUiFlags.ImmersiveSticky | SystemUiFlags.LayoutHideNavigation | SystemUiFlags.LayoutFullscreen | SystemUiFlags.Fullscreen | SystemUiFlags.HideNavigation;
				decor.SystemUiVisibility = flags;
			}
		}

		// Listener to receive notifications from GCM
		public void NotificationReceived(object sender, folio_android.GCM.NotificationData nd)
		{
			// Notifications may arrive off the UI thread; marshal before touching views.
			this.RunOnUiThread(() => DisplayNotification(nd.Message, nd.Module, nd.MessageID));
		}

		// Display notification immediately or ask if they want to switch to a specific page.
		// Another way would be to punt it to the notification center and let them ttap on it
		// then get taken into our app.
		public void DisplayNotification(string sMessage, Cyvetix.Folio.Api.Module m, string sMessageID)
		{

			this.RunOnUiThread(() =>
			{
				if (m != null)
				{
					// We need to ask them to goto the shortcut

					if (((MyApp)Android.App.Application.Context).m_MainIsActive)
					{
						// On the main screen the user is asked first; from any other screen the
						// module opens at once. While a dialog is open, new messages are dropped,
						// not queued.
						if (!m_bDisplayingGCMMessage)
						{
							m_bDisplayingGCMMessage = true;

							// Backslashes are stripped from the configured app name used as the
							// title.
							Cymetra.MessageBox.Confirm(AppManager.Config.Options.GetAsString("app-name", "").Replace("\\",""), sMessage + "\nTap Yes to check this out or No to stay here", (bool bOK) =>
							{
								m_bDisplayingGCMMessage = false;
								if (bOK)
								{
									WidgetAndMenuCreator.StartModule(this, m);
								}
							});
						}
					}
					else
					{
						// We aren't focused to our main page, they must be reading or watching some other
						// module. Switch over to it.

						WidgetAndMenuCreator.StartModule(this, m);
					}
				}
				else
				{
					// General purpose notification with or without Loop ID

					if (((MyApp)Android.App.Application.Context).m_MainIsActive)
					{
						// Only process this if we are not already displaying a GCM message.
						if (!m_bDisplayingGCMMessage)
						{
							// Plain alerts show only on the main screen; elsewhere they are
							// dropped.
							m_bDisplayingGCMMessage = true;
							Cymetra.MessageBox.Alert(AppManager.Config.Options.GetAsString("app-name", "").Replace("\\", ""), sMessage, (int bOK) =>
							{
								m_bDisplayingGCMMessage = false;
							});
						}
					}
				}
			});
		}

		protected override void OnStart()
		{
			// Subscribed only between OnStart and OnStop; the two must stay paired or handlers
			// stack up and fire twice.
			base.OnStart();

			((MyApp)Android.App.Application.Context).NotificationReceived += NotificationReceived;
		}

		protected override void OnStop()
		{
			base.OnStop();

			((MyApp)Android.App.Application.Context).NotificationReceived -= NotificationReceived;
		}
		
		public virtual void Packages_UpdatesChanged(Object sender, EventArgs e)
		{
			// This is implemented in various instances
		}

		protected override void OnResume()
		{
			App.Current = this;
			App.CurrentActivity = this;

			((MyApp)Android.App.Application.Context).ActivityVisible = true;

			AppManager.Events.PackagesChanged += Packages_UpdatesChanged;

			base.OnResume();
		}

		protected override void OnPause()
		{
			base.OnPause();

			((MyApp)Android.App.Application.Context).ActivityVisible = false;

			AppManager.Events.PackagesChanged -= Packages_UpdatesChanged;
		}

		// Method which will look up the array of items from a module.
		// Used in Activities which need to use a module to get other data. i.e. the AB-DataListing which requires a locations-datlisting
		// to retrieve the items in the location list.
		public List<ItemT> GetModuleData<ItemT>() where ItemT : class
		{
			// The intent must carry a module-id that matches a loaded module; m is used without a
			// null check.
			string sModuleID = Intent.GetStringExtra("module-id");
			Module m = Cyvetix.Folio.AppManager.Content.Shell.Modules.Where(mo => mo.Id.Equals(sModuleID)).FirstOrDefault();

			List<ModuleItem> items = new List<ModuleItem>();
			foreach (var item in m.Items)
			{
				items.Add(item);
			}

			// Items that are not ItemT become null entries rather than being dropped; count and
			// order match m.Items.
			return items.Select(i => i as ItemT).ToList();
		}
	}
}
