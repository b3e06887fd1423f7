/*
 * Feeds a sticky-header Android list with events grouped by calendar day. The constructor turns
 * the event list into row items, stripping HTML from descriptions, numbering date groups and
 * shading every second row within a group. GetView and GetHeaderView then bind those rows and
 * their date headers to layouts. Reminder icons show whether an event is in a comma-separated
 * "events" setting, and a tap on an icon passes the row's Event to the callback given to the
 * constructor.
 */
namespace folio_android.Activities
{
		using System;
		using System.Collections.Generic;
		using System.Linq;
		using System.Text.RegularExpressions;

		using Android.App;
		using Android.Views;
		using Android.Widget;
		using Android.OS;
		using IStickyListHeadersAdapter = com.refractored.components.stickylistheaders.IStickyListHeadersAdapter;
		using Android.Graphics;

		using Norralor.Models;
		using folio_android.Utility;

		using Settings = Cymetra.Settings;

        public class EventsAdapter : BaseAdapter<EventListItem>, IStickyListHeadersAdapter
        {
		EventListItem[] m_headers;
		EventListItem[] m_items;
		/// <summary>
		/// One date string per group, indexed by iHeaderID; null when the adapter was built with no
		/// events.
		/// </summary>
		string[] m_headerText;
		Java.Lang.Object[] m_sections;
		Activity context;
		Action<Event> m_notificationClick;
		string[] m_sEvents;
		bool m_bDisplayDate = true;
		public EventsAdapter(Activity context, List<Event> items, bool bDisplayDate, Action<Event> notificationClick)
		{
		    this.context = context;
		    m_bDisplayDate = bDisplayDate;
		    // With no events the list shows one placeholder row whose null Title marks it for
		    // GetView, and the header arrays stay null.
		    if (items.Count == 0)
		    {
		    	Event noItems = new Event();
			noItems.Title = null;
		        noItems.Description = "There are no events on this date";
                	EventListItem itemRow = new EventListItem {bIsHeader = false,
				eventItem = noItems,
				sHeaderText =null,
					               sStrippedDescription = noItems.Description };
			List<EventListItem> noItemsList = new List<EventListItem>();
			noItemsList.Add(itemRow);
			m_items = noItemsList.ToArray();
		    }
		    else
		    {
			List<EventListItem> headers = new List<EventListItem>();
			List<EventListItem> normalStuff = new List<EventListItem>();

			List<string> headerText = new List<string>();
			// Starting at MinValue makes the first event open a new group.
			DateTime previousTime = DateTime.MinValue;
			int i = 0;
			int iHeaderID = -1;
			foreach (Event item in items)
			{
				EventListItem itemRow;

				// Only neighbouring events are compared, so each day gets one header only if the
				// input is ordered by date; days 1, 2, 1 give three groups.
				if (item.When.Date != previousTime.Date)
				{
					iHeaderID++;
					itemRow = new EventListItem();
					itemRow.bIsHeader = true;
					itemRow.sHeaderText = item.When.ToString ("D");
					headerText.Add(itemRow.sHeaderText);
					string sDesc = Regex.Replace(item.Description, "<br>", "\r\n");
					sDesc = Regex.Replace(sDesc, "<br />", "\r\n");
				
					// Line breaks are converted first so they survive the removal of the remaining
					// tags; the lazy pattern removes each tag on its own, so "<b>Hi</b><br>x"
					// becomes "Hi\r\nx".
					sDesc = Regex.Replace (sDesc, "<.*?>", string.Empty);

					itemRow.sStrippedDescription = sDesc;
					headers.Add(itemRow);
					previousTime = item.When;
					// i counts rows within the current group, so shading restarts after each
					// header.
					i = 0;
				}

				itemRow = new EventListItem { bIsHeader = false,
					eventItem = item,
					sHeaderText = null,
					iHeaderID = iHeaderID
				};
				// Within a group, rows 1, 3, 5 and so on get light gray, and the others keep the
				// default backgroundColor.
				if ((i % 2) != 0)
				{
					itemRow.backgroundColor = Color.Rgb (221, 221, 221);
				}

				string sDescription = Regex.Replace(item.Description, "<br>", "\r\n");
				sDescription = Regex.Replace(sDescription, "<br />", "\r\n");

				sDescription = Regex.Replace (sDescription, "<.*?>", string.Empty);

				itemRow.sStrippedDescription = sDescription;

				normalStuff.Add(itemRow);
				i = i + 1;
			}
			m_items = normalStuff.ToArray ();
			m_headers = headers.ToArray ();
			m_headerText = headerText.ToArray ();
			m_sections = new Java.Lang.Object[m_headerText.Length];
			for (int c = 0; c != m_headerText.Length;c++)
			{
				m_sections[c] = m_headerText[c];
			}
		    }

		    m_notificationClick = notificationClick;

		    // These are the stored ids of events that have reminders, as decimal strings. Empty
		    // entries from stray commas are dropped.
		    m_sEvents = Settings.GetString ("events", "").Split (new char[]{ ',' }).Where (p => !string.IsNullOrEmpty (p)).ToArray ();
		}

		public void ReloadSettings()
		{
		    // Re-reading the ids and notifying the list redraws the icons after reminders change.
		    m_sEvents = Settings.GetString ("events", "").Split (new char[]{ ',' }).Where (p => !string.IsNullOrEmpty (p)).ToArray ();
		    this.NotifyDataSetChanged ();
		}
			public override long GetItemId (int position)
			{
				return position;
			}

			public override EventListItem this [int position] {
				get { return m_items [position]; }
			}

			public override int Count {
				get { return m_items.Length; }
			}

			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				View view = convertView;
				if (view == null)
				{ // no view to re-use, create new
					view = context.LayoutInflater.Inflate(Resource.Layout.EventListItem, null);

					ImageView imgNotification = view.FindViewById<ImageView>(Resource.Id.notification);
					// The handler is attached only when a view is inflated, so a recycled view
					// keeps a single handler; the row it acts on comes from the Tag set further
					// down.
					imgNotification.Click += EventsAdapter_Click;
				}

				EventListItem item = m_items[position];

				var dividerDates = view.FindViewById (Resource.Id.section_header_dates);
				// Every value is set again on each call because the view may be recycled from
				// another row.
				dividerDates.Visibility = ViewStates.Visible;
				view.SetBackgroundColor(item.backgroundColor);
				view.FindViewById<TextView> (Resource.Id.Description).SetBackgroundColor (Color.Transparent);
				view.FindViewById<TextView> (Resource.Id.Description).SetTextColor (Color.Black);
				if (item.eventItem.Title == null)
				{
					view.FindViewById<TextView> (Resource.Id.Description).Text = item.sStrippedDescription;
					view.FindViewById<TextView> (Resource.Id.title).Text = "";
					view.FindViewById<TextView> (Resource.Id.location).Text = "";
					view.FindViewById<ImageView> (Resource.Id.notification).Visibility = ViewStates.Invisible; 
				}
				else
				{
					// This id is matched against the settings list. It is the low 32 bits of the
					// ticks plus the title hash, wrapping on overflow in an unchecked context.
					uint unique_id = ((uint) item.eventItem.When.Ticks) + ((uint) item.eventItem.Title.StableHashCode ());

					if (m_sEvents.Contains(unique_id.ToString ()))
					{
						view.FindViewById<ImageView>(Resource.Id.notification).SetImageResource (Resource.Drawable.notification_added);
					} 
					else
					{
						view.FindViewById<ImageView>(Resource.Id.notification).SetImageResource (Resource.Drawable.notification_add);
					}


					string sWhen = item.eventItem.When.ToString ("f");
				
				view.FindViewById<TextView> (Resource.Id.location).Text = sWhen;
				view.FindViewById<TextView> (Resource.Id.location).Visibility = ViewStates.Visible;
				view.FindViewById<TextView> (Resource.Id.title).Text = item.eventItem.Title;
				view.FindViewById<TextView> (Resource.Id.Description).Text = item.sStrippedDescription;

				// The position stored on the icon tells the shared click handler which row was
				// tapped.
				view.FindViewById<ImageView>(Resource.Id.notification).Tag = position;

				view.FindViewById<ImageView> (Resource.Id.notification).Visibility = ViewStates.Visible; 
				}
				return view;
			}

			public long GetHeaderId(int position)
			{
			    // Rows of the same day share an id, which the sticky-header list uses to put them
			    // under one header.
			    return m_items[position].iHeaderID;

			}
			public View GetHeaderView(int position, View convertView, ViewGroup parent)
			{
				View view = convertView;
				if (view == null)
				{ // no view to re-use, create new
					view = context.LayoutInflater.Inflate(Resource.Layout.SectionHeader, null);
				}

			    // Turns the row position into the index of its date group in m_headerText.
			    position = m_items [position].iHeaderID;
			    
				// This is null only for the placeholder row, and then the header keeps whatever
				// text it already had.
				if (m_headerText != null)
				{
				view.FindViewById<TextView>(Resource.Id.Description).Text = m_headerText[position];
				}
				

				return view;

			

			}

		void EventsAdapter_Click (object sender, EventArgs e)
		{
			int iPosition = (int) ((ImageView)sender).Tag;

			// Only event rows reach the callback, and header entries are skipped.
			if (!m_items [iPosition].bIsHeader) {
				m_notificationClick (m_items [iPosition].eventItem);
			}
		}
	}
}
