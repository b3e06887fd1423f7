/*
 * Shows a module's calendar events as a sticky-header list, a twelve-month calendar grid, a detail
 * pane and per-event reminder alarms. OnLoadItems merges the events of every calendar, builds the
 * month views and an adapter limited to the next two months and a day; OnResume runs it when
 * Packages_UpdatesChanged arrived while paused. Tapping a row fills the detail pane, and its bell
 * toggles an alarm. Each reminder is keyed by an ID built from the event's ticks plus its title
 * hash. That ID is stored in the comma-separated "events" setting and used as the alarm's request
 * code, so removal finds the alarm that adding set.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Norralor.Models;
using com.refractored.components.stickylistheaders;
using folio_android.Controls;
using folio_android.Utility;
using ZXing.Mobile;
using AppActivity = Android.App.Activity;
using Android.Widget;
using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.Views;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Norralor;
using Cyvetix.Folio.Api;
using Android.Webkit;
using Android.Views.Animations;
using Android.Graphics;
using Android.Graphics.Drawables;
using Java.Text;

namespace folio_android.Activities
{
	[Activity(Label = "My Activity", Theme = "@style/Theme.Splash", ScreenOrientation = ScreenOrientation.Portrait )]
	public class EventsActivity : BaseModuleViewController, AdapterView.IOnItemClickListener
    {

		/// <summary>
		/// Filled by OnLoadItems; dropdown position n maps to m_calendars[n - 1] because position 0
		/// is "All Events".
		/// </summary>
		List<Calendar> m_calendars;
		/// <summary>
		/// The working event set that CalendarClicked filters; EventMenuItemSelected replaces it
		/// with the chosen calendar's upcoming events.
		/// </summary>
		List<Norralor.Models.Event> m_events;
		StickyListHeadersListView m_lv;
		EventsAdapter m_adapter;
		/// <summary>
		/// Position of the row last opened in the detail pane; the pane's bell button acts on the
		/// adapter row at this index.
		/// </summary>
		int m_iLastSelectedItem;
		/// <summary>
		/// True between OnResume and OnPause, so update notifications know whether the screen can
		/// be refreshed at once.
		/// </summary>
		bool m_bIsActive;
		/// <summary>
		/// Starts true so the first OnResume always builds the list.
		/// </summary>
		bool m_bDataIsDirty = true;

		public EventsActivity() {
		}

		public EventsActivity( Cyvetix.Folio.Api.Module module ) : base( module ) {
		}
		
		protected override void OnCreate ( Bundle bundle ){
			base.OnCreate( bundle, Resource.Layout.Events, null, Resource.Drawable.IconEvents, false, true );
			_itemsLoaded = true; // loaded by OnResume below

			//Colors
			FindViewById( Resource.Id.lunchHeader ).SetBackgroundColor( (Color)Norralor.Resources.ColorSelectorBackground );
			FindViewById (Resource.Id.lunchHeader).SetBackgroundColor ( (Color)Norralor.Resources.ColorSelectorBackground );

			// The header back button only closes the detail pane or leaves; the hardware back key
			// in OnBackPressed also closes the dropdown, overflow and calendar overlays.
			FindViewById( Resource.Id.btnBack ).Click += (o, s) => {
			
				if( FindViewById( Resource.Id.eventDescContainer ).Visibility == ViewStates.Visible ) {
					FindViewById( Resource.Id.eventDescContainer ).Visibility = ViewStates.Gone;
				}
				else {
					Finish();
				}
			};

			// The sticky-header list is built in code and added to the relEvents layout rather
			// than inflated.
			m_lv = new StickyListHeadersListView ( this );
			RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			m_lv.LayoutParameters = lp;
			m_lv.SetBackgroundColor (Color.White);
			m_lv.CacheColorHint = Color.Transparent;
			m_lv.DividerHeight = 0;
			m_lv.SetFadingEdgeLength (0);
			m_lv.VerticalScrollBarEnabled = false;
			FindViewById<RelativeLayout> (Resource.Id.relEvents).AddView (m_lv);
			// OnResume assigns the adapter again after OnLoadItems replaces it, and that later
			// assignment is the one that fills the list.
			m_lv.Adapter = m_adapter;
			m_lv.OnItemClickListener = this;

			//Calendar selector
			FindViewById<ImageView>(Resource.Id.btnCalendar).Click += EventsCalendar_Click;

			// The detail web view renders the event's HTML description, with DOM storage and
			// JavaScript turned on.
			FindViewById<WebView>( Resource.Id.eventdetails ).Settings.DomStorageEnabled = true;
			FindViewById<WebView>( Resource.Id.eventdetails ).Settings.JavaScriptEnabled = true;
			FindViewById<WebView>( Resource.Id.eventdetails ).SetWebViewClient( new folio_android.Controls.BrowserWebViewClient( this ) );
			folio_android.Utility.ReflectionUtil.SetSoftwareLayer( FindViewById( Resource.Id.eventdetails ) );

			FindViewById<ImageView>(Resource.Id.btnToggleEventNotification).Click += (object a, EventArgs c) => {
				Notification_Click( m_adapter[m_iLastSelectedItem].eventItem );
			};
			Logging.LogAction(LoggingActionEnum.EventsView);
		}

		/// <summary>
		/// When the screen is paused the reload is deferred by marking the data dirty; OnResume
		/// performs it later.
		/// </summary>
		public override void Packages_UpdatesChanged (object sender, EventArgs e)
		{
			if( m_bIsActive ) {
				OnLoadItems ();
				m_lv.Adapter = m_adapter;
				m_adapter.ReloadSettings ();
				m_lv.InvalidateViews ();
				m_lv.ScrollBy ( 0, 0 );
			} else {
				m_bDataIsDirty = true;
			}
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			m_bIsActive = true;

			// Reloads only after a deferred update or on the first resume, so returning from
			// another screen keeps the list and its scroll position.
			if (m_bDataIsDirty) { 
				OnLoadItems ();
				m_lv.Adapter = m_adapter;
				m_adapter.ReloadSettings ();
				m_lv.InvalidateViews ();
				m_lv.ScrollBy ( 0, 0 );
				m_bDataIsDirty = false;
			}
		}

		protected override void OnPause ()
		{
			base.OnPause ();
			m_bIsActive = false;
		}

		public void OnItemClick (AdapterView parent, View view, int position, long id)
		{
			EventListItem eventListItem = m_adapter[position];
			// Rows whose event has no title do nothing when tapped.
			if (eventListItem.eventItem.Title == null) {
				return;
			}

			LinearLayout evDesc = FindViewById<LinearLayout>( Resource.Id.eventDescContainer );
			// The pane heading shows the event's full date and short time ("f" format), and the
			// body text shows its title.
			evDesc.FindViewById<TextView>( Resource.Id.eventDetailsTitle ).Text = eventListItem.eventItem.When.ToString("f");
            evDesc.FindViewById<TextView>(Resource.Id.eventContent).Text = eventListItem.eventItem.Title;
			m_iLastSelectedItem = position;

			// Prefers the long description whenever it is non-empty, otherwise falls back to the
			// short description.
			if( eventListItem.eventItem.LongDescription.Length > 0 ) {
				evDesc.FindViewById<WebView>( Resource.Id.eventdetails ).LoadData( StringUtil.EncodeHTML( eventListItem.eventItem.LongDescription ), "text/html", "UTF-8" );
			}
			else {
				evDesc.FindViewById<WebView>( Resource.Id.eventdetails ).LoadData(StringUtil.EncodeHTML(eventListItem.eventItem.Description), "text/html", "UTF-8");
			}

			string[] _notifications = Cymetra.Settings.GetString ("events", "").Split (new char[] { ',' }).Where (p => !string.IsNullOrEmpty (p)).ToArray ();
			// Reminder ID: the cast keeps only the low 32 bits of the ticks, and the sum wraps
			// modulo 2^32 in the default unchecked context. Example: 4,000,000,000 + 500,000,000
			// wraps to 205,032,704. The same formula is repeated in Notification_Click,
			// RemoveAlarmForEvent and AddAlarmForEvent, and all four must agree.
			uint iID = (uint)eventListItem.eventItem.When.Ticks + (uint)eventListItem.eventItem.Title.StableHashCode();

			// The bell icon shows "on" when this event's ID is in the stored reminder list.
			if( _notifications.Contains( iID.ToString() ) ) {
				FindViewById<LinearLayout>( Resource.Id.eventDescContainer ).FindViewById<ImageView>( Resource.Id.btnToggleEventNotification).SetImageResource( Resource.Drawable.btnnotification_dark_on );
			}
			else {
				FindViewById<LinearLayout>( Resource.Id.eventDescContainer ).FindViewById<ImageView>( Resource.Id.btnToggleEventNotification).SetImageResource( Resource.Drawable.btnnotification_dark );
			}
			FindViewById( Resource.Id.eventDescContainer ).Visibility = ViewStates.Visible;
		}

		// The following are calendar functions...

		private void EventsCalendar_Click(object sender, EventArgs e)
		{
			// Show event date selection popup
			FindViewById( Resource.Id.eventCalendarContainer ).Visibility = ViewStates.Visible;

			// Shows the month-grid overlay with a fade-in and swaps the header title; HideCalendar
			// restores the module title.
			var popup = AnimationUtils.LoadAnimation( this, Resource.Animation.fade_in );
			popup.AnimationEnd += (o2, s2) => {
				FindViewById( Resource.Id.eventCalendarContainer ).Visibility = ViewStates.Visible;
			};

			FindViewById( Resource.Id.eventCalendarContainer ).StartAnimation( popup );

			FindViewById<TextView>( Resource.Id.headerTitle ).Text = "Choose Date...";
		}

		public void HideCalendar()
		{
			var fadeOut = AnimationUtils.LoadAnimation( this, Resource.Animation.fade_out );
			// The overlay is hidden only once the fade-out ends, so it stays visible while it
			// fades.
			fadeOut.AnimationEnd += (o2, s2) => {
				FindViewById( Resource.Id.eventCalendarContainer ).Visibility = ViewStates.Gone;
			};

			FindViewById( Resource.Id.eventCalendarContainer ).StartAnimation( fadeOut );

			FindViewById<TextView>( Resource.Id.headerTitle ).Text = this.Module.Title;
		}

		/// <summary>
		/// Each back press closes only the topmost overlay, checked in this order: dropdown,
		/// overflow menu, calendar, detail pane. The activity closes only when none of them is
		/// showing.
		/// </summary>
		public override void OnBackPressed() 
		{
			if (FindViewById(Resource.Id.eventDropdownContainer).Visibility == ViewStates.Visible) {
				FindViewById (Resource.Id.eventDropdownContainer).Visibility = ViewStates.Gone;
			} 
			else if (FindViewById(Resource.Id.actionOverflowContainer).Visibility == ViewStates.Visible) {

				// The overflow menu is made Invisible rather than Gone, so it keeps its layout
				// space.
				FindViewById (Resource.Id.actionOverflowContainer).Visibility = ViewStates.Invisible;
			} 
			else if (FindViewById(Resource.Id.eventCalendarContainer).Visibility == ViewStates.Visible) {
				HideCalendar ();
			} else if( FindViewById( Resource.Id.eventDescContainer ).Visibility == ViewStates.Visible ) {
				FindViewById( Resource.Id.eventDescContainer ).Visibility = ViewStates.Gone;
			}
			else {
				base.OnBackPressed();
			}
		}

		/// <summary>
		/// Toggles the reminder: a stored ID means one exists and is removed; otherwise the time
		/// picker opens to add one.
		/// </summary>
		private void Notification_Click(Norralor.Models.Event e)
		{
			string[] _notifications = Cymetra.Settings.GetString ("events", "").Split (new char[] { ',' }).Where (p => !string.IsNullOrEmpty (p)).ToArray ();
			uint iID = (uint)e.When.Ticks + (uint)e.Title.StableHashCode();

			if( _notifications.Contains( iID.ToString() ) ) {
				RemoveAlarmForEvent ( e );				
			}
			else {
				AddAlarmForEvent( e );
			}
		}

		public void RemoveAlarmForEvent( Norralor.Models.Event e )
		{
			string[] _notifications = Cymetra.Settings.GetString ("events", "").Split (new char[] { ',' }).Where (p => !string.IsNullOrEmpty (p)).ToArray ();
			uint iID = (uint)e.When.Ticks + (uint)e.Title.StableHashCode();

			// Android matches pending intents by component and request code and ignores extras.
			// Because this intent targets the same receiver with the same (int)iID as in
			// AddAlarmForEvent, Cancel removes that alarm.
			Intent intent = new Intent (this, typeof(AlarmReceiver));
			intent.PutExtra("title", e.Title);
			intent.PutExtra("description", e.Description );
			intent.PutExtra("id", iID.ToString() );

			PendingIntent pendingIntent = PendingIntent.GetBroadcast( this, (int)iID, intent, 0 );
			AlarmManager am = (AlarmManager)GetSystemService( Context.AlarmService );
			am.Cancel( pendingIntent );

			// Drops every copy of this ID, and the empty-entry filter keeps the saved string free
			// of stray commas.
			_notifications = _notifications.Where( val => !val.Equals(iID.ToString()) ).ToArray();
			Cymetra.Settings.SetString("events", String.Join (",", _notifications.Where (val => val.Length > 0)));

			m_adapter.ReloadSettings();
			// The pane's bell icon is updated only while the pane is open; list rows are refreshed
			// through the adapter.
			if (FindViewById<LinearLayout> (Resource.Id.eventDescContainer).Visibility == ViewStates.Visible) {
				FindViewById<LinearLayout> (Resource.Id.eventDescContainer).FindViewById<ImageView> (Resource.Id.btnToggleEventNotification).SetImageResource (Resource.Drawable.btnnotification_dark);

			}
		}

		public void AddAlarmForEvent( Norralor.Models.Event e )
		{
			// The stored list is read once here, before the dialog opens; the Ok handler appends
			// to this copy and saves it.
			string[] m_sEvents = Cymetra.Settings.GetString ("events", "").Split (new char[] { ',' }).Where (p => !string.IsNullOrEmpty (p)).ToArray();
			uint iID = (uint)e.When.Ticks + (uint)e.Title.StableHashCode();

			// Create the pop up window
			LayoutInflater layoutInflater = (LayoutInflater)GetSystemService(Context.LayoutInflaterService);
			View popupView = layoutInflater.Inflate(Resource.Layout.SelectEventNotificationTimePopup, null);

			AlertDialog.Builder builder = new AlertDialog.Builder ( this );
			builder.SetView( popupView );
			// Not cancelable, so only the Cancel and Ok buttons close the dialog.
			builder.SetCancelable( false );
			AlertDialog dlg = builder.Create();

			// Cancel button
			popupView.FindViewById<Button>(Resource.Id.btnSelectEventNotificationCancel).Click += (o2, s2) => {
				dlg.Dismiss();
			};

			// Ok button
			popupView.FindViewById<Button>(Resource.Id.btnSelectEventNotificationOk).Click += (object o, EventArgs s2) => {
				// The spinner's label text picks the lead time, so labels in the popup layout must
				// match these strings exactly.
				string amount = popupView.FindViewById<Spinner>(Resource.Id.eventTimeSpinner).SelectedItem.ToString();

				DateTime unixTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				// If no label matches, iTime stays 0, the epoch itself, which is a time already
				// past.
				long iTime = 0;

				if( amount.Equals( "30 seconds" ) ) {
					// Alarm times are milliseconds since the Unix epoch in UTC. For example, an
					// event at 15:00 UTC with "30 minutes" gives 14:30 UTC expressed in epoch
					// milliseconds.
					iTime = (long)e.When.ToUniversalTime().AddSeconds(-30).Subtract(unixTime).TotalMilliseconds;
				}
				if( amount.Equals( "5 minutes" ) ) {
					iTime = (long)e.When.ToUniversalTime().AddMinutes(-5).Subtract(unixTime).TotalMilliseconds;
				}
				if( amount.Equals( "15 minutes" ) ) {
					iTime = (long)e.When.ToUniversalTime().AddMinutes(-15).Subtract(unixTime).TotalMilliseconds;
				}
				if( amount.Equals( "30 minutes" ) ) {
					iTime = (long)e.When.ToUniversalTime().AddMinutes(-30).Subtract(unixTime).TotalMilliseconds;
				}
				if( amount.Equals( "1 hour" ) ) {
					iTime = (long)e.When.ToUniversalTime().AddHours(-1).Subtract(unixTime).TotalMilliseconds;
				}
				if( amount.Equals( "2 hours" ) ) {
					iTime = (long)e.When.ToUniversalTime().AddHours(-2).Subtract(unixTime).TotalMilliseconds;
				}
				if( amount.Equals( "4 hours" ) ) {
					iTime = (long)e.When.ToUniversalTime().AddHours(-4).Subtract(unixTime).TotalMilliseconds;
				}
				if( amount.Equals( "12 hours" ) ) {
					iTime = (long)e.When.ToUniversalTime().AddHours(-12).Subtract(unixTime).TotalMilliseconds;
				}
				if( amount.Equals( "24 hours" ) ) {
					iTime = (long)e.When.ToUniversalTime().AddHours(-24).Subtract(unixTime).TotalMilliseconds;
				}
				if( amount.Equals( "3 days" ) ) {
					iTime = (long)e.When.ToUniversalTime().AddDays(-3).Subtract(unixTime).TotalMilliseconds;
				}
				if( amount.Equals( "1 week" ) ) {
					iTime = (long)e.When.ToUniversalTime().AddDays(-7).Subtract(unixTime).TotalMilliseconds;
				}
				if( amount.Equals( "2 weeks" ) ) {
					iTime = (long)e.When.ToUniversalTime().AddDays(-14).Subtract(unixTime).TotalMilliseconds;
				}
				if( amount.Equals( "1 month" ) ) {
					iTime = (long)e.When.ToUniversalTime().AddMonths(-1).Subtract(unixTime).TotalMilliseconds;
				}
				if( amount.Equals( "2 months" ) ) {
					iTime = (long)e.When.ToUniversalTime().AddMonths(-2).Subtract(unixTime).TotalMilliseconds;
				}

				// This intent matches the one RemoveAlarmForEvent builds in receiver and request
				// code; only the extras differ, and the "time" extra exists only here.
				Intent intent = new Intent ( this, typeof(AlarmReceiver));
				intent.PutExtra("title", e.Title );
				intent.PutExtra("time", iTime );
				intent.PutExtra("description", e.Description );
				intent.PutExtra("id", iID.ToString() );

				PendingIntent pendingIntent = PendingIntent.GetBroadcast( this, (int)iID, intent, 0 );
				AlarmManager am = (AlarmManager)GetSystemService( Context.AlarmService );
				// RtcWakeup fires at wall-clock time and wakes the device if it is asleep.
				am.Set (AlarmType.RtcWakeup, iTime, pendingIntent );

				List<string> m_eventsList = m_sEvents.ToList();
				// No duplicate check is made here, because Notification_Click only reaches this
				// path when the ID is absent.
				m_eventsList.Add( iID.ToString() );

				string newEvents = string.Join( ",", m_eventsList );
				Cymetra.Settings.SetString("events", newEvents );

				dlg.Dismiss();
				m_adapter.ReloadSettings();
				if (FindViewById<LinearLayout> (Resource.Id.eventDescContainer).Visibility == ViewStates.Visible) {
					RunOnUiThread (() => {
						FindViewById<LinearLayout> (Resource.Id.eventDescContainer).FindViewById<ImageView> (Resource.Id.btnToggleEventNotification).SetImageResource (Resource.Drawable.btnnotification_dark_on);
					});
				}
			};
			dlg.Show();
		}

		public override void OnLoadItems() {
			// The list of calendar names starts with "All Events", so its positions line up with
			// the dropdown indexes that EventMenuItemSelected uses.
			m_calendars = GetModuleData<Calendar>();
			m_events = new List<Norralor.Models.Event>();
			List<string> sCalendarNames = new List<string>();
			sCalendarNames.Add( "All Events" );
			foreach( Calendar cal in m_calendars ) {
				m_events.AddRange( cal.Events );
				sCalendarNames.Add( cal.Name );
			}

			LinearLayout layout = FindViewById<LinearLayout>( Resource.Id.eventsLinear );
			// Starts at the current moment in the default time zone; the loop below advances it
			// one month at a time.
			Java.Util.Calendar dateTime = Java.Util.Calendar.GetInstance (Java.Util.TimeZone.Default, Java.Util.Locale.Us);
			FindViewById<TextView>(Resource.Id.lunchHeader).Text = "Upcoming Events";

			// Clears the month views left over from an earlier load, then adds twelve, starting
			// with the current month.
			layout.RemoveAllViews ();
			for( int ii = 0; ii < 12; ii++ ) {
				MyCalendarView calView = new MyCalendarView ( this );
				// The height is 300 density-independent pixels converted to real pixels; at
				// density 2.0 this gives 600 px.
				int iHeight = (int)(300.0f * ((MyApp)Application).m_metrics.Density);
				var lp = new LinearLayout.LayoutParams ( LinearLayout.LayoutParams.MatchParent, iHeight);
				lp.TopMargin = 12;
				calView.LayoutParameters = lp;
				calView.SetMonth ( dateTime );
				calView.SetBackgroundColor ( Color.White );
				calView.ClickListener = CalendarClicked;
				layout.AddView ( calView );
				// Java months count from 0 and .NET months from 1, so January (0) becomes 1 before
				// the comparison.
				int iMonth = dateTime.Get ( Java.Util.CalendarField.Month) + 1;
				var events = from e in m_events
					where e.When.Month == iMonth && e.When.Year == dateTime.Get( Java.Util.CalendarField.Year )
						select e;
				calView.SetEventItems ( events.ToList() );
				// Moves to the next month, and the Java calendar rolls December over into January
				// of the next year.
				dateTime.Add( Java.Util.CalendarField.Month, 1 );
			}

			// Keeps events strictly after now, sorted by calendar day only; events on the same day
			// keep their source order, because OrderBy is stable.
			List<Norralor.Models.Event> filteredEvents = m_events.Where(e => e.When.CompareTo(DateTime.Now) > 0).OrderBy( e => e.When.Date).ToList ();

			// The cutoff is now plus two months and one day, inclusive. For example, on the 10th
			// at 09:00 it is 09:00 on the 11th, two months later.
			filteredEvents = filteredEvents.Where (o => o.When.CompareTo (DateTime.Now.AddMonths (2).AddDays (1)) <= 0).ToList ();

			// The adapter is built here but not attached; OnResume and Packages_UpdatesChanged
			// assign it to the list.
			m_adapter = new EventsAdapter(this, filteredEvents, true, Notification_Click );

			// The calendar dropdown and its header controls appear only when the module has more
			// than one calendar.
			if( m_calendars.Count > 1 ) {
				// Removing each handler before adding it keeps repeated reloads from attaching it
				// twice, which would make one tap toggle the menu twice.
				FindViewById<PopupMenuList>(Resource.Id.eventDropdownContainer).Click -= ToggleEventMenu;
				FindViewById<PopupMenuList>(Resource.Id.eventDropdownContainer).Click += ToggleEventMenu;
				FindViewById<PopupMenuList>(Resource.Id.eventDropdownContainer).Items = sCalendarNames.ToArray();
				FindViewById<Button>(Resource.Id.headerEventButton).Click -= ToggleEventMenu;
				FindViewById<Button>(Resource.Id.headerEventButton).Click += ToggleEventMenu;
				FindViewById<ImageView>(Resource.Id.btnToggleEventMenu).Click -= ToggleEventMenu;
				FindViewById<ImageView>(Resource.Id.btnToggleEventMenu).Click += ToggleEventMenu;
				FindViewById<PopupMenuList>(Resource.Id.eventDropdownContainer).ItemClick = EventMenuItemSelected;

				FindViewById<Button>(Resource.Id.headerEventButton).Visibility = ViewStates.Visible;
				FindViewById<ImageView>(Resource.Id.btnToggleEventMenu).Visibility = ViewStates.Visible;
				// Resets the checkmark to position 0, "All Events", which matches the full list
				// the adapter was just built from.
				FindViewById<PopupMenuList>(Resource.Id.eventDropdownContainer).Checkmark = 0;
			}
			else {
				FindViewById<Button>(Resource.Id.headerEventButton).Visibility = ViewStates.Gone;
				FindViewById<ImageView>(Resource.Id.btnToggleEventMenu).Visibility = ViewStates.Gone;
			}
		}

		public void ToggleEventMenu( object sender, EventArgs e )
		{
			if (FindViewById(Resource.Id.eventDropdownContainer).Visibility == ViewStates.Visible) {
				FindViewById (Resource.Id.eventDropdownContainer).Visibility = ViewStates.Gone;
			} 
			else {
				FindViewById (Resource.Id.eventDropdownContainer).Visibility = ViewStates.Visible;
			}
		}

		/// <summary>
		/// The menu key opens or closes the calendar dropdown when there is more than one calendar.
		/// Returning false stops the system options menu from appearing.
		/// </summary>
		public override bool OnCreateOptionsMenu( IMenu menu )
		{
			if( m_calendars.Count > 1 ) {
			    ToggleEventMenu( null, null );
			}
			return false;
		}

		public void EventMenuItemSelected( int iPosition, string sItemText )
		{
			// The dropdown is open when an item is picked, so toggling it here closes it.
			ToggleEventMenu( null, null );
			FindViewById<PopupMenuList> (Resource.Id.eventDropdownContainer).Checkmark = iPosition;
			FindViewById<Button>(Resource.Id.headerEventButton).Text = sItemText;

			if (iPosition == 0) {
				m_events = new List<Norralor.Models.Event> ();
				foreach (Calendar cal in m_calendars) {
					m_events.AddRange (cal.Events);
				}
				// Unlike OnLoadItems, this keeps events exactly at the current moment as well
				// (>=).
				m_events = m_events.Where (e => e.When.CompareTo (DateTime.Now) >= 0).OrderBy (e => e.When.Date).ToList ();
			} else {
				// Position 1 and above map to m_calendars[iPosition - 1], because position 0 is
				// "All Events".
				m_events = m_calendars [iPosition - 1].Events.Where (e => e.When.CompareTo (DateTime.Now) >= 0).OrderBy (e => e.When.Date).ToList ();
			}

			// Applies the same cutoff of now plus two months and a day as OnLoadItems.
			List<Norralor.Models.Event> filteredEvents = m_events.Where (o => o.When.CompareTo (DateTime.Now.AddMonths (2).AddDays (1)) <= 0).ToList ();
			m_adapter = new EventsAdapter (this, filteredEvents, true, Notification_Click);
			m_lv.Adapter = m_adapter;
			
			m_adapter.NotifyDataSetChanged ();
		}

		/// <summary>
		/// Lists events from the tapped date onward, ordered by full time, under the usual
		/// two-month cutoff. If the tapped date is past the cutoff, the list comes out empty. The
		/// events come from m_events, so a calendar picked in the dropdown still limits them.
		/// </summary>
		public void CalendarClicked( DateTime dt ) {
			List<Norralor.Models.Event> filteredEvents = m_events.Where(e => e.When >= dt).OrderBy( e => e.When).ToList();
			filteredEvents = filteredEvents.Where (o => o.When.CompareTo (DateTime.Now.AddMonths (2).AddDays (1)) <= 0).ToList ();

			m_adapter = new EventsAdapter(this, filteredEvents, false, Notification_Click );
			m_lv.Adapter = m_adapter;
			HideCalendar();
		}
	}

} 
