/*
 * Builds the cell list for a month grid and binds each cell to the cell_calendar_date layout. The
 * constructor or SetMonth keeps a copy of the given calendar as the selected date and moves the
 * given calendar to day 1. RefreshDays then fills m_days with empty strings for the leading blank
 * cells, followed by the day numbers as text. GetView reads m_days, the selected date and the list
 * from SetEventItems to color each cell and show its event icon. GetDayAtPosition turns a cell
 * position back into a day number.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Java.Lang;
using Cyvetix.Folio;
using System;
using System.Collections.Generic;

using Norralor.Models;
using Norralor.Services;

namespace folio_android.Adapters
{
    class CalendarAdapter : BaseAdapter<string>
    {
        public CalendarAdapter(Context context, Java.Util.Calendar monthCalendar)
        {
            m_li = (LayoutInflater)context.GetSystemService("layout_inflater");
            m_passedMonth = monthCalendar;
            // Cloned before the day is reset to 1, so the selected date keeps the original day of
            // month.
            m_selectedDate = (Java.Util.Calendar)m_passedMonth.Clone();
            // This moves the caller's own calendar object to day 1, since the field holds the same
            // reference.
            m_passedMonth.Set(Java.Util.CalendarField.DayOfMonth, 1);
            m_items = new List<string>();
            // m_items must exist before RefreshDays runs, because RefreshDays clears it.
            this.RefreshDays();
        }

        /// <summary>
        /// RefreshDays clears whatever list is stored here, so a later SetMonth empties it, and a
        /// null list would make that Clear throw.
        /// </summary>
        public void SetItems(List<string> items)
        {
            this.m_items = items;
        }

        /// <summary>
        /// A null list is allowed; GetView then shows no event icons.
        /// </summary>
        public void SetEventItems(List<Event> items)
        {
            m_eventItems = items;
            this.NotifyDataSetChanged();
        }

        public override int Count
        {
            get
            {
                return this.m_days.Length;
            }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override string this[int position]
        {
            get
            {
                return m_days[position];
            }
        }

        public void SetMonth(Java.Util.Calendar c)
        {
            m_passedMonth = c;
            m_selectedDate = (Java.Util.Calendar)c.Clone();
            m_passedMonth.Set(Java.Util.CalendarField.DayOfMonth, 1);
            this.RefreshDays();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;

            if (view == null)
            {
                view = m_li.Inflate(Resource.Layout.cell_calendar_date, null);
            }

            if (position > (m_days.Length - 1))
            {
                return view;
            }

            TextView dayView = view.FindViewById<TextView>(Resource.Id.date);
            if (dayView == null)
            {
                return view;
            }

            // Empty strings are the padding cells before day 1, so they are greyed out and made
            // non-clickable and non-focusable.
            if (m_days[position].Length == 0)
            {
                dayView.Clickable = false;
                dayView.Focusable = false;
                view.SetBackgroundColor(Color.Gray);
            }
            else if (m_days[position].Length > 0)
            {
                // A cell is highlighted only when it is the selected date's day and the grid shows
                // the selected date's month and year.
                if (m_passedMonth.Get(Java.Util.CalendarField.Year) == m_selectedDate.Get(Java.Util.CalendarField.Year) &&
                    m_passedMonth.Get(Java.Util.CalendarField.Month) == m_selectedDate.Get(Java.Util.CalendarField.Month) &&
                    Convert.ToInt32(m_days[position]) == m_selectedDate.Get(Java.Util.CalendarField.DayOfMonth)
                )
                {
                    view.SetBackgroundColor(Color.Rgb(0x66, 0xB2, 0xFF));
                }
                else
                {
                    view.SetBackgroundColor(Color.White);
                }
            }
            else
            {
                view.SetBackgroundColor(Color.White);
            }

            dayView.Text = m_days[position];

            // The icon is hidden first because a recycled view may still show it from an earlier
            // position.
            view.FindViewById(Resource.Id.date_icon).Visibility = ViewStates.Invisible;
            if (m_days[position].Length > 0)
            {
                int date = System.Convert.ToInt32(m_days[position]);
                int month = m_selectedDate.Get(Java.Util.CalendarField.Month);
                int year = m_selectedDate.Get(Java.Util.CalendarField.Year);

                if (m_eventItems != null)
                {
                    foreach (Event item in m_eventItems)
                    {
                        // Only the day of month is compared, so an event on the 5th marks cell
                        // "5".
                        if (item.When.Day == date)
                        {
                            view.FindViewById(Resource.Id.date_icon).Visibility = ViewStates.Visible;
                        }
                    }
                }
            }
            return view;
        }

        /// <summary>
        /// Returns -1 for negative or past-the-end positions and for padding cells, otherwise the
        /// day number. For example, position 3 in a month starting on a Wednesday gives 1.
        /// </summary>
        public int GetDayAtPosition(int iPosition)
        {
            if (iPosition < 0)
            {
                return -1;
            }

            if (iPosition > (m_days.Length - 1))
            {
                return -1;
            }

            if (m_days[iPosition].Length == 0)
            {
                return -1;
            }

            return Convert.ToInt32(m_days[iPosition]);
        }

        private void RefreshDays()
        {
            // clear items
            m_items.Clear();

            // Java Calendar numbers weekdays from Sunday = 1 to Saturday = 7, so the grid's first
            // column is Sunday.
            int m_lastDay = m_passedMonth.GetActualMaximum(Java.Util.CalendarField.DayOfMonth);
            int m_firstDay = m_passedMonth.Get(Java.Util.CalendarField.DayOfWeek);

            // Figure size of the array
            if (m_firstDay == 1)
            {
                // With FIRST_DAY_OF_WEEK at 0, a Sunday start needs no padding, so the array holds
                // just the month's days.
                m_days = new string[m_lastDay + (FIRST_DAY_OF_WEEK * 6)];
            }
            else
            {
                // Otherwise firstDay - 1 blank cells come first: a 31-day month starting on a
                // Wednesday (4) gets 31 + 4 - 1 = 34 cells.
                m_days = new string[m_lastDay + m_firstDay - (FIRST_DAY_OF_WEEK + 1)];
            }

            // populate day numbers
            int j;
            if (m_firstDay > 1)
            {
                j = 0;
                // This writes blanks at indexes 0 to firstDay - 1. The day loop below starts at j
                // - 1 and overwrites the last of these with "1", leaving firstDay - 1 blanks
                // (indexes 0 to 2 in the Wednesday example).
                for (; j < m_firstDay - FIRST_DAY_OF_WEEK; j++)
                {
                    m_days[j] = ""; ;
                }
            }
            else
            {
                j = 0;
                for (; j < FIRST_DAY_OF_WEEK * 6; j++)
                {
                    m_days[j] = "";
                }
                j = FIRST_DAY_OF_WEEK * 6 + 1; // sunday => 1, monday => 7
            }

            int day = 1;
            // Days are numbered from the first non-blank index to the end of the array, which
            // gives exactly lastDay entries.
            for (int i = j - 1; i < m_days.Length; i++)
            {
                m_days[i] = Convert.ToString(day);
                day++;
            }
        }

        /// <summary>
        /// Used as an offset in RefreshDays; the code shown never changes it from 0.
        /// </summary>
        private int FIRST_DAY_OF_WEEK = 0;

        private LayoutInflater m_li;
        private Java.Util.Calendar m_passedMonth;
        private Java.Util.Calendar m_selectedDate;

        private List<string> m_items;
        /// <summary>
        /// One entry per grid cell, "" for padding and otherwise the day number as text; its length
        /// is Count.
        /// </summary>
        private string[] m_days;

        private List<Event> m_eventItems;
    }
}
