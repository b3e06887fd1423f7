/*
 * Shows upcoming events in a rotating panel. Init gathers the events of every calendar item
 * attached to the module and keeps those due within six months, sorted by time. It fills the date,
 * title and description views with the first of them. With two or more events, a five-second timer
 * cycles through them on the UI thread. SetItemDate formats the date line relative to the current
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Models;
using Cyvetix.Folio.Stores;

using Norralor.Models;

using Cymetra;

using System.Timers;

using ZXing;
using ZXing.Mobile;

namespace folio_android.Controls
{
    class EventModule : GenericModule
    {
        Activity m_activity;
        /// <summary>
        /// Index of the event on display. It starts at 0 and only the rotation timer advances it.
        /// </summary>
        int m_iItemCounter;
        RelativeLayout m_rlRoot;
        /// <summary>
        /// The filtered, time-ordered list is built once in Init; the timer reads it and nothing
        /// here changes it afterwards.
        /// </summary>
        List<Norralor.Models.Event> m_items;

        public EventModule(Activity activity, Module module) : base(activity, module)
        {
            Init(activity, module);
        }

        private void Init(Activity context, Module module)
        {
            m_activity = context;
            m_rlRoot = (RelativeLayout)m_activity.LayoutInflater.Inflate(Resource.Layout.event_module, null);

            //--- Collect upcoming events within the next six months
            List<Norralor.Models.Calendar> calendars = Module.GetTypedItems2<Norralor.Models.Calendar>();
            m_items = new List<Norralor.Models.Event>();
            foreach (Norralor.Models.Calendar calendar in calendars)
            {
                m_items.AddRange(calendar.Events);
            }
            // Keeps events from now up to, but not including, six months ahead, earliest first. An
            // event earlier today or seven months out is dropped.
            m_items = (from s in m_items where s.When.CompareTo(DateTime.Now) >= 0 && s.When.CompareTo(DateTime.Now.AddMonths(6)) < 0 orderby s.When select s).ToList();

            //--- Display the earliest one
            if (m_items.Count > 0)
            {
                SetItemDate(m_items[0], m_rlRoot.FindViewById<TextView>(Resource.Id.tvDate));

                m_rlRoot.FindViewById<TextView>(Resource.Id.tvTitle).Text = m_items[0].Title;
                m_rlRoot.FindViewById<TextView>(Resource.Id.tvDescription).Text = m_items[0].Description;
                m_rlRoot.FindViewById(Resource.Id.rlDateAndTitle).Visibility = ViewStates.Visible;
            }
            else
            {
                m_rlRoot.FindViewById<TextView>(Resource.Id.tvTitle).Text = "Check Back Later";
                // Invisible rather than Gone hides the date-and-title block but keeps its space in
                // the layout.
                m_rlRoot.FindViewById(Resource.Id.rlDateAndTitle).Visibility = ViewStates.Invisible;
            }

            //--- If multiple items, set up a timer to display the next one periodically
            if (m_items.Count > 1)
            {
                // Fires every 5000 ms on a thread-pool thread, not the UI thread. With one event
                // or none, no timer is created.
                System.Timers.Timer tFrameTimer = new System.Timers.Timer(5000);
                tFrameTimer.Elapsed += delegate(Object o, ElapsedEventArgs s)
                {
                    if (m_items.Count <= 0)
                        return;

                    m_iItemCounter++;
                    // Wraps the index: with three events it goes 1, 2, 0, 1 and so on.
                    if (m_iItemCounter > m_items.Count - 1)
                        m_iItemCounter = 0;

                    // View changes must happen on the UI thread, so they are posted to the
                    // activity.
                    m_activity.RunOnUiThread(() =>
                    {
                        if (m_iItemCounter < m_items.Count)
                        {
                            SetItemDate(m_items[m_iItemCounter], m_rlRoot.FindViewById<TextView>(Resource.Id.tvDate));

                            m_rlRoot.FindViewById<TextView>(Resource.Id.tvTitle).Text = m_items[m_iItemCounter].Title;
                            // Line-break tags become CRLF before all remaining tags are stripped.
                            // "Doors<br />7pm <b>sharp</b>" becomes "Doors", a line break, then
                            // "7pm sharp".
                            string sDescription = System.Text.RegularExpressions.Regex.Replace(m_items[m_iItemCounter].Description, "<br>", "\r\n");
                            sDescription = System.Text.RegularExpressions.Regex.Replace(sDescription, "<br />", "\r\n");
                            sDescription = System.Text.RegularExpressions.Regex.Replace(sDescription, "<.*?>", string.Empty);
                            m_rlRoot.FindViewById<TextView>(Resource.Id.tvDescription).Text = sDescription;
                        }
                        else
                            m_iItemCounter = 0;
                        return;
                    });
                };
                tFrameTimer.Start();
            }

            this.AddView(m_rlRoot);
        }

        void SetItemDate(Norralor.Models.Event item, TextView tv)
        {
            DateTime now = DateTime.Now;
            // ts.Days truncates toward zero. An event 6 days 23 hours away counts as 6, and one
            // less than a day past counts as 0, not negative.
            TimeSpan ts = item.When.Subtract(now);
            string sDate = item.When.ToShortDateString();

            string val = "";
            // Under a week away shows the weekday and time, such as "Friday @ " plus the short
            // time. A week or more shows numeric month/day/year and the time.
            if (ts.Days < 7)
            {
                if (ts.Days < 0)
                    val = "THIS EVENT HAS PASSED!";
                else
                    val = item.When.DayOfWeek.ToString() + " @ " + item.When.ToShortTimeString();
            }
            else
            {
                val = item.When.Month.ToString() + "/" + item.When.Day.ToString() + "/" + item.When.Year.ToString() + " @ " + item.When.ToShortTimeString();
            }
            
            tv.Text = val;
        }
    }
}
