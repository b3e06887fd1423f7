/*
 * Lists the user's notifications and lets the user read, open or dismiss them. OnCreate asks
 * Norralor.Globals for the notifications and sets NotificationsListAdapter on the main thread.
 * Afterwards list positions index Norralor.Globals.Notifications directly, and the adapter is
 * refreshed from that list after each acknowledge or dismiss. Tapping an item marks it seen and
 * opens a dialog with its HTML body. The dialog's link button returns the message URL as the
 * activity result and finishes. A long press and the clear-all button dismiss after a
 * confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Cymetra;
using Norralor;
using Norralor.Models;
using folio_android.Utility;
using Android.Text;
using Android.Graphics;
using Android.Text.Style;
using Cyvetix.Folio.Api;

namespace folio_android.Activities
{
	[Activity(Label = "Notifications", Theme = "@style/Theme.Splash", ScreenOrientation = ScreenOrientation.Portrait, MainLauncher = false)]
	class NotificationsActivity : BaseActivity
	{
		/// <summary>
		/// Set when a detail dialog opens and cleared by either dialog button, so repeated taps
		/// cannot stack dialogs.
		/// </summary>
		bool m_bInItemDialog = false;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			OnCreate(savedInstanceState, Resource.Layout.NotificationListing, "Notifications", Resource.Drawable.top_bg, false);

            FindViewById ( Resource.Id.btnBack ).Click += delegate ( object o, EventArgs s )
			{
				OnBackPressed ( );
			};


			// The callback's list is copied for the first adapter, and the adapter is assigned on
			// the main thread because views must be touched there.
			Globals.GetNotificationsNow((List<ANotification> notifications) =>
			{
				Threading.InvokeOnMainThread(new Action(() =>
				{
					FindViewById<ListView>(Resource.Id.lstNotifications).Adapter = new NotificationsListAdapter(this, notifications.ToList(), DismissCallback);
				}));
			});


			var lv = FindViewById<ListView> (Resource.Id.lstNotifications);
			lv.Clickable = true;
			lv.LongClickable = true;
			lv.ItemClick += delegate (object sender, Android.Widget.AdapterView.ItemClickEventArgs e) 
				{
					if (m_bInItemDialog)
						return;

					m_bInItemDialog = true;
					var iPosition = e.Position;
					NotificationsActivity_ItemClick(iPosition);
				};

			lv.LongClickable = true;
			// Each dismissal is confirmed first, and the position is passed to DismissCallback on
			// the main thread.
			lv.ItemLongClick += delegate(object sender, AdapterView.ItemLongClickEventArgs e) 
				{
					Threading.InvokeOnMainThread(() =>
						{
							Cymetra.MessageBox.Confirm("Dismiss Notification", "Are you sure you would like to dismiss this notification?", (bool bYes) => 
								{
									if (bYes)
									{
										Threading.InvokeOnMainThread(() =>
											{
												DismissCallback(e.Position);
											});
									}
								});
						});
				};



			FindViewById<ImageButton>(Resource.Id.btnClearAll).Click += DismissAll_Click;

		}



		void DismissAll_Click(object sender, EventArgs e)
		{
			// No confirmation is shown when there is nothing to dismiss.
			if (Norralor.Globals.Notifications != null && Norralor.Globals.Notifications.Count > 0)
			{
				Threading.InvokeOnMainThread(() =>
					{
						Cymetra.MessageBox.Confirm("Dismiss Notifications", "Are you sure you would like to dismiss all notifications?", (bool bYes) => 
							{
								if (bYes)
								{
									Norralor.Globals.DismissAllNotifications(() =>
										{
											Threading.InvokeOnMainThread(() =>
												{
													var adapter = (NotificationsListAdapter)FindViewById<ListView>(Resource.Id.lstNotifications).Adapter;
													// The adapter is pointed back at the global list
													// after the clear, then asked to redraw.
													adapter.Update(Norralor.Globals.Notifications);
													adapter.NotifyDataSetChanged();
												});
										});
								}
							});
					});
			}
		}


		void NotificationsActivity_ItemClick(int iPosition)
		{
			if (iPosition == -1)
				return;

			// The tapped position is used as an index into the global list, so it relies on the
			// adapter showing that list in the same order.
			var notification = Norralor.Globals.Notifications[iPosition];

			//Mark Notification As Read/Seen
			Norralor.Globals.Notifications[iPosition].DateAcknowledged = DateTime.Now;
			Norralor.Globals.AckNotification(notification.DeviceSendLogId);
			var adapter = (NotificationsListAdapter)FindViewById<ListView>(Resource.Id.lstNotifications).Adapter;
			adapter.Update(Norralor.Globals.Notifications);
			adapter.NotifyDataSetChanged();


			var dialog = new Dialog(this);
			dialog.SetContentView(Resource.Layout.NotificationView);

			// The dialog cannot be cancelled, so only the close or link buttons end it. Those are
			// the only places m_bInItemDialog is cleared.
			dialog.SetCancelable(false);
			dialog.Window.SetBackgroundDrawableResource(Android.Resource.Color.Transparent);

			dialog.FindViewById<ImageView>(Resource.Id.btnNotificationClose).Click += (object a, EventArgs c) =>
			{
				dialog.Dismiss();
				dialog.Dispose();
				dialog = null;
				m_bInItemDialog = false;
			};


			// A nonzero business location adds a location line and moves the date below it. The
			// title is filled only when the location lookup succeeds.
			if (notification.BusinessLocationID != 0)
			{
				dialog.FindViewById(Resource.Id.tvNotificationLocation).Visibility = ViewStates.Visible;
				var paramsRL = (Android.Widget.RelativeLayout.LayoutParams)dialog.FindViewById(Resource.Id.tvNotificationDate).LayoutParameters;
				paramsRL.AddRule(LayoutRules.Below, Resource.Id.tvNotificationLocation);
				dialog.FindViewById(Resource.Id.tvNotificationDate).LayoutParameters = paramsRL;


				var location = Norralor.Globals.Locations.GetByBusinessID(notification.BusinessLocationID.ToString());
				if (location != null)
				{
					dialog.FindViewById<TextView>(Resource.Id.tvNotificationLocation).Text = "Location: " + location.Title;
				}
			}

			// This URL has no destination to offer, so the link button is hidden.
			if (notification.MessageURL.Equals("folio://root"))
			{
				dialog.FindViewById(Resource.Id.btnNotificationSeeLink).Visibility = ViewStates.Gone;
			}
			else
			{

				string sType = "Link";

				if ( notification.MessageURL.Contains( "va-coupon" ) )
				{
					sType = "Coupons";
				}

				if ( notification.MessageURL.Contains( "va-event" ) )
				{
					sType = "Events";
				}

				if ( notification.MessageURL.Contains( "va-image" ) )
				{
					sType = "Gallery";
				}

				if ( notification.MessageURL.Contains( "va-list" ) )
				{
					sType = "Lists";
				}

				if ( notification.MessageURL.Contains( "va-location" ) )
				{
					sType = "Location";
				}

				if ( notification.MessageURL.Contains( "va-menu" ) )
				{
					sType = "Menu";
				}

				if ( notification.MessageURL.Contains( "va-product" ) )
				{
					sType = "Products";
				}

				if ( notification.MessageURL.Contains( "va-punchcard" ) )
				{
					sType = "Punchcards";
				}

				if ( notification.MessageURL.Contains( "va-service" ) )
				{
					sType = "Services";
				}

				if ( notification.MessageURL.Contains( "va-special" ) )
				{
					sType = "Specials";
				}

				if ( notification.MessageURL.Contains( "va-url" ) )
				{
					sType = "Web App";
				}
				if ( notification.MessageURL.Contains( "va-html" ) )
				{
					sType = "Web App";
				}

                if ( notification.MessageURL.StartsWith ( "http://" ) || notification.MessageURL.StartsWith ( "https://" ) )
                {
                    sType = "Web Link";
                }

				dialog.FindViewById<Button>(Resource.Id.btnNotificationSeeLink).Text = "Tap for " + sType;
			}



			ReflectionUtil.SetSoftwareLayer(dialog.FindViewById(Resource.Id.webNotificationDetailHTML));

			dialog.FindViewById<TextView>(Resource.Id.tvNotificationDate).Text = "Sent: " + notification.DateSent.ToLocalTime().ToString("g");

			string html;
			//See if this is an HTML fragment
			if (notification.MessageText.IndexOf("<body") == -1)
				html = "<html style='padding:0; margin:0;'><body style='padding:0; margin:0;'>" + notification.MessageText + "</body></html>";
			else
				html = notification.MessageText;


			dialog.FindViewById<WebView>(Resource.Id.webNotificationDetailHTML).LoadDataWithBaseURL("/", html, "text/html", "UTF-8", null);

			dialog.FindViewById<TextView>(Resource.Id.tvNotificationDateRead).Text = "Seen: " + (notification.DateAcknowledged.HasValue ? notification.DateAcknowledged.Value.ToLocalTime().ToString("g") : "Never" );



			dialog.FindViewById<Button>(Resource.Id.btnNotificationSeeLink).Click += delegate(object o, EventArgs eargs)
			{
				dialog.Dismiss();
				dialog.Dispose();
				dialog = null;
				m_bInItemDialog = false;

                //hand the link back to the caller to open in the appropriate module
			    var mURI = new Intent ( notification.MessageURL );
			    SetResult ( Result.Ok, mURI );
			    this.Finish ( );
			};



			dialog.Show();
			var lp = dialog.Window.Attributes;
			// The dialog takes 90% of the screen width. For example, a 1080-pixel screen gives
			// 972.
			lp.Width = (int)(((MyApp)this.ApplicationContext).ScreenWidth * .9f);
			dialog.Window.Attributes = lp;

        }




		/// <summary>
		/// The argument is a list position, not a notification id. Only the upper bound is checked
		/// before indexing.
		/// </summary>
		public void DismissCallback(int iID)
		{
			if (Norralor.Globals.Notifications == null || iID >= Norralor.Globals.Notifications.Count())
				return;

			Norralor.Globals.DismissNotification(Norralor.Globals.Notifications[iID].DeviceSendLogId, () =>
				{
					RunOnUiThread(new Action(() =>
							{
								var adapter = (NotificationsListAdapter)FindViewById<ListView>(Resource.Id.lstNotifications).Adapter;
								adapter.Update(Norralor.Globals.Notifications);
								adapter.NotifyDataSetChanged();	
							}));
				});
		}

	}






	/// <summary>
	/// Renders notification rows and shows an unread marker until a notification has an
	/// acknowledged date.
	/// </summary>
	class NotificationsListAdapter : BaseAdapter<ANotification>
	{
        Activity m_activity;
		List<ANotification> m_notifications;
		Action<int> m_DismissCallback;

		public NotificationsListAdapter(Activity activity, List<ANotification> notifications, Action<int> DismissCallback)
        {
            m_activity = activity;
			m_notifications = notifications;
			m_DismissCallback = DismissCallback;
        }

		/// <summary>
		/// Only the list reference is replaced, so callers must call NotifyDataSetChanged
		/// afterwards, as every caller in the activity does.
		/// </summary>
		public void Update(List<ANotification> notifications)
		{
			m_notifications = notifications;
		}

        public override long GetItemId(int position)
        {
            return position;
        }

        public override ANotification this[int position]
        {
            get
			{
				return m_notifications[position];
			}
        }

        public override int Count
        {
			get
			{
				return m_notifications.Count;
			}
        }

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View view = convertView; // re-use an existing view, if one is available
			if (view == null) // otherwise create a new one
				view = m_activity.LayoutInflater.Inflate(Resource.Layout.NotificationListItem, null);


			view.FindViewById<TextView>(Resource.Id.tvNotificationListItemDate).Text = "Sent: " + m_notifications[position].DateSent.ToLocalTime().ToString("d");



			// MessageData is used as the title when present, with MessageText as the fallback.
			if (!string.IsNullOrEmpty(m_notifications[position].MessageData))
				view.FindViewById<TextView>(Resource.Id.tvTitle).Text = m_notifications[position].MessageData;
			else
				view.FindViewById<TextView>(Resource.Id.tvTitle).Text = m_notifications[position].MessageText;

			// Both branches set the marker's visibility because rows are recycled.
			if (!m_notifications[position].DateAcknowledged.HasValue)
				view.FindViewById(Resource.Id.vwNotificationListItemRead).Visibility = ViewStates.Visible;
			else
				view.FindViewById(Resource.Id.vwNotificationListItemRead).Visibility = ViewStates.Gone;



			return view;
		}

	}

}
