/*
 * Builds a month calendar widget. MyCalendar is a GridView whose cells come from a CalendarAdapter
 * that holds the displayed month, item strings and events. MyCalendarView stacks three views
 * vertically: a month-and-year title, a fixed seven-column weekday header and a MyCalendar grid,
 * which it finds again by the ids 1, 2 and 3 it assigns. Callers set the month, items and events
 * on MyCalendarView, which forwards them to the grid. A tap on a day cell becomes a DateTime
 * passed to the ClickListener callback.
 */
using System;
using System.Collections.Generic;

using Android.Widget;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Graphics;

using Norralor.Models;

using folio_android.Adapters;

namespace folio_android.Controls
{
    /// <summary>
    /// Grid whose cell content comes entirely from m_adapter; it also keeps its own month so
    /// GetDate can report which month is shown.
    /// </summary>
    class MyCalendar : GridView
    {
        private Context m_context;
        private Java.Util.Calendar m_month;
        private CalendarAdapter m_adapter;

        public MyCalendar(Context context) : base(context)
        {
            this.Init(context);
        }

        public MyCalendar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Init(context);
        }

        public MyCalendar(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            this.Init(context);
        }

        private void Init(Context context)
        {
            this.m_context = context;
            // Starts at the current date in the default time zone, and the adapter is handed this
            // same Calendar object.
            this.m_month = Java.Util.Calendar.GetInstance(Java.Util.TimeZone.Default, Java.Util.Locale.Us);
            this.m_adapter = new CalendarAdapter(context, this.m_month);
            this.Adapter = this.m_adapter;
        }

        public void SetItems(List<string> items)
        {
            this.m_adapter.SetItems(items);
            // Notifying the adapter makes the grid redraw its cells with the new items.
            this.m_adapter.NotifyDataSetChanged();
        }

        public void SetEventItems(List<Event> items)
        {
            this.m_adapter.SetEventItems(items);
        }

        public void SetMonth(Java.Util.Calendar c)
        {
            // The clone keeps later changes to the caller's Calendar from shifting the month used
            // by GetDate.
            this.m_month = (Java.Util.Calendar)c.Clone();
            this.m_adapter.SetMonth(c);
        }

        public int GetDayAtPosition(int iPosition)
        {
            // Delegates to the adapter; the click handler in MyCalendarView treats -1 as a cell
            // with no day.
            return this.m_adapter.GetDayAtPosition(iPosition);
        }

        public DateTime GetDate()
        {
            // Java months are zero-based, so March reads as 2 and becomes 3 here.
            int iMonth = this.m_month.Get(Java.Util.CalendarField.Month) + 1;
            int iYear = this.m_month.Get(Java.Util.CalendarField.Year);
            // The actual minimum of the day field is 1, making this the first of the displayed
            // month; the click handler swaps in the tapped day itself.
            int iDay = this.m_month.GetActualMinimum(Java.Util.CalendarField.DayOfMonth);

            return new DateTime(iYear, iMonth, iDay);
        }
    }

    /// <summary>
    /// Composite calendar; the ids 1 and 3 set in Init must match the FindViewById calls in
    /// SetMonth, SetItems and SetEventItems.
    /// </summary>
    class MyCalendarView : LinearLayout
    {
        private Context m_context;
        private Java.Util.Calendar m_month;
        public bool m_bDisplayed;

        private Action<DateTime> m_callback;

        /// <summary>
        /// Write-only; the handler receives the tapped date, and while it is null taps produce no
        /// call.
        /// </summary>
        public Action<DateTime> ClickListener
        {
            set
            {
                this.m_callback = value;
            }
        }

        public MyCalendarView(Context context) : base(context)
        {
            this.Init(context);
        }

        public MyCalendarView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Init(context);
        }

        private void Init(Context context)
        {
            this.m_context = context;
            this.m_bDisplayed = true;

            this.m_month = Java.Util.Calendar.GetInstance(Java.Util.TimeZone.Default, Java.Util.Locale.Us);

            this.Orientation = Orientation.Vertical;

            // Create the main title (Month, Year)
            TextView tvCalendarTitle = new TextView(context);
            tvCalendarTitle.Id = 1;
            LayoutParams lpTitle = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            tvCalendarTitle.LayoutParameters = lpTitle;
            tvCalendarTitle.TextSize = 24;
            tvCalendarTitle.SetTextColor(Color.Black);
            tvCalendarTitle.Typeface = Typeface.DefaultBold;
            tvCalendarTitle.SetBackgroundColor(Color.White);
            tvCalendarTitle.Gravity = GravityFlags.Center;
            Java.Text.DateFormatSymbols myDateFormatSymbols = new Java.Text.DateFormatSymbols();
            // GetMonths is indexed by the zero-based month, so index 2 gives the March name,
            // followed by a comma and the year.
            string sTitle = myDateFormatSymbols.GetMonths()[this.m_month.Get(Java.Util.CalendarField.Month)] + ", " + m_month.Get(Java.Util.CalendarField.Year).ToString();
            tvCalendarTitle.Text = sTitle;
            this.AddView(tvCalendarTitle);
            
            // Create the day of week title
            GridView gvDOW = new GridView(context);
            gvDOW.Id = 2;
            LayoutParams lpDOW = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            lpDOW.TopMargin = 2;
            gvDOW.LayoutParameters = lpDOW;
            // Seven columns match the seven labels in DOWAdapter, one per weekday starting with
            // Sunday.
            gvDOW.SetNumColumns(7);
            gvDOW.SetVerticalSpacing(2);
            gvDOW.SetHorizontalSpacing(2);
            gvDOW.StretchMode = StretchMode.StretchColumnWidth;
            gvDOW.SetGravity(GravityFlags.Center);
            // The gray background shows through the 2-pixel spacing as lines between the white
            // weekday cells.
            gvDOW.SetBackgroundColor(Color.Gray);

            DOWAdapter dowAdapter = new DOWAdapter(this.m_context);
            gvDOW.Adapter = dowAdapter;
            
            this.AddView(gvDOW);

            // Create the calendar grid
            MyCalendar gvCalendar = new MyCalendar(context);
            gvCalendar.Id = 3;
            LayoutParams lpCalendar = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            gvCalendar.LayoutParameters = lpCalendar;
            gvCalendar.SetNumColumns(7);
            gvCalendar.SetVerticalSpacing(2);
            gvCalendar.SetHorizontalSpacing(2);
            gvCalendar.SetGravity(GravityFlags.Center);
            gvCalendar.SetBackgroundColor(Color.Gray);
            // GetDate gives the first of the displayed month, so tapping the cell for day 15
            // yields that year and month with day 15. Cells reported as -1 produce no call.
            gvCalendar.ItemClick += (o, s) =>
                {
                    DateTime date = gvCalendar.GetDate();
                    int iPosition = s.Position;
                    int iDay = gvCalendar.GetDayAtPosition(iPosition);
                    if ((iDay != -1) && (this.m_callback != null))
                        this.m_callback(new DateTime(date.Year, date.Month, iDay));
                };
            
            this.AddView(gvCalendar);
        }

        public void SetMonth(Java.Util.Calendar month)
        {
            this.m_month = (Java.Util.Calendar)month.Clone();

            Java.Text.DateFormatSymbols myDateFormatSymbols = new Java.Text.DateFormatSymbols();
            string sTitle = myDateFormatSymbols.GetMonths()[this.m_month.Get(Java.Util.CalendarField.Month)] + ", " + m_month.Get(Java.Util.CalendarField.Year).ToString();

            // Id 1 is the title TextView created in Init.
            this.FindViewById<TextView>(1).Text = sTitle;

            // Forwards the month to the grid with id 3, which keeps its own clone.
            this.FindViewById<MyCalendar>(3).SetMonth(month);
        }

        public void SetItems(List<string> items)
        {
            this.FindViewById<MyCalendar>(3).SetItems(items);
        }

        public void SetEventItems(List<Event> events)
        {
            this.FindViewById<MyCalendar>(3).SetEventItems(events);
        }

        /// <summary>
        /// Adapter for the fixed weekday header; it always reports seven entries.
        /// </summary>
        class DOWAdapter : BaseAdapter<string>
        {
            private Context m_context;
            private string[] sDays = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };

            public DOWAdapter(Context context)
            {
                this.m_context = context;
            }

            public override int Count
            {
                get
                {
                    return sDays.Length;
                }
            }

            public override string this[int position]
            {
                get
                {
                    return sDays[position];
                }
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            /// <summary>
            /// Reuses convertView when given. A view's FindViewById matches its own id, so the
            /// recycled TextView with id 1000 is found directly and only its label changes.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View vItem = convertView;

                if (vItem == null)
                {
                    TextView tvItem = new TextView(this.m_context);
                    AbsListView.LayoutParams lpItem = new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    tvItem.LayoutParameters = lpItem;
                    tvItem.Id = 1000;
                    tvItem.TextSize = 14;
                    tvItem.SetTextColor(Color.Black);
                    tvItem.SetBackgroundColor(Color.White);
                    tvItem.Text = sDays[position];
                    tvItem.Gravity = GravityFlags.Center;
                    vItem = tvItem;
                }
                else
                {
                    vItem.FindViewById<TextView>(1000).Text = sDays[position];
                }

                return vItem;
            }
        }
    }
}
