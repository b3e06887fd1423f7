/*
 * Builds a list of a location's opening hours with one row per weekday and highlights today's row.
 * The constructor groups the location's OperatingTimes by WeekDay and stores each day as a key of
 * the form "name:number", with that day's display times joined by commas as the value. It also
 * records the position of today's group so the caller can scroll to it through GetInitialPos.
 * GetView splits the key again to get the day number and compares it with today to decide on bold
 * text and a tinted background. Turn24HourTimeIntoAMPMTime is a standalone string helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using com.refractored.components;
using folio_android.Utility;
using Cymetra;
using Newtonsoft.Json;
using Norralor;
using Norralor.Models;

namespace folio_android.Activities
{
	using static Norralor.Globals;

	public class HoursAdapter : BaseAdapter<string>
	{
		Activity m_context;

		Dictionary<string, string> m_days = new Dictionary<string, string>();

		/// <summary>
		/// Stays -1 when no group matches today's weekday.
		/// </summary>
		int		m_iSelectPos = -1;

		public HoursAdapter(Activity context, Location location)
		{
			m_context = context;

			int iWeekDay = (int)DateTime.Now.DayOfWeek;
			// DayOfWeek counts Sunday as 0, so adding one turns Sunday into 1 and Saturday into 7;
			// the match below works only if WeekDay uses that numbering.
			++iWeekDay;


			var grouped = (from p in location.Info.OperatingTimes
					   group p by p.WeekDay).ToArray();


			// Counts groups, so the saved position is the index of today's group in the order the
			// groups were built.
			int i = 0;

			foreach (var group in grouped)
			{
				string sKey = "";
				string sVals = "";

				List<string> times = new List<string>();

				foreach (var item in group)
				{
					// The key is taken from the first entry of the group. For example, a group for
					// day 3 named "Tue" gives "Tue:3", and its times "9-12" and "1-5" become
					// "9-12, 1-5".
					if (sKey.Length < 1)
						sKey = item.WeekDayName + ":" + item.WeekDay.ToString();


					if (item.WeekDay == iWeekDay && m_iSelectPos == -1)
						m_iSelectPos = i;

					times.Add(item.TimeForDisplay);

				}

				i++;

				sVals = string.Join(", ", times);

				// Keys contain the grouped WeekDay number, so a second group with the same key is
				// dropped rather than throwing.
				if (!m_days.ContainsKey(sKey))
					m_days.Add(sKey, sVals);



			}


		}

		public int GetInitialPos()
		{
			return m_iSelectPos;


		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override string this[int position]
		{
			get
			{
				return m_days.ElementAt(position).Key;
			}
		}

		public override int Count
		{
			get
			{
				return m_days.Count;
			}
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View view = convertView; // re-use an existing view, if one is available
			if (view == null) // otherwise create a new one
			{
				view = m_context.LayoutInflater.Inflate(Resource.Layout.HoursListItem, null);
			}

			int iWeekDay = (int)DateTime.Now.DayOfWeek;
			++iWeekDay;

			// The weekday number after the colon is parsed back out of the key, so a day name that
			// contains ':' would shift the parts.
			string[] arr = m_days.ElementAt(position).Key.Split(new char[] { ':' });
			int iThisDayOfWeek = int.Parse(arr[1]);
			string sDayName = arr[0];


			if (iWeekDay == iThisDayOfWeek)
			{
				sDayName = sDayName + " (Today)";

				view.SetBackgroundColor(Color.Argb(128, 255, 255, 128));

				SpannableString span0 = new SpannableString(sDayName);
				span0.SetSpan(new StyleSpan(Android.Graphics.TypefaceStyle.Bold), 0, span0.Length(), 0);

				view.FindViewById<TextView>(Resource.Id.tvHoursListDay).TextFormatted = span0;
				span0 = new SpannableString(m_days.ElementAt(position).Value);
				span0.SetSpan(new StyleSpan(Android.Graphics.TypefaceStyle.Bold), 0, span0.Length(), 0);
				view.FindViewById<TextView>(Resource.Id.tvHoursListHours).TextFormatted = span0;
			}
			else
			{
				view.FindViewById<TextView>(Resource.Id.tvHoursListDay).Text = sDayName;
				view.FindViewById<TextView>(Resource.Id.tvHoursListHours).Text = m_days.ElementAt(position).Value;
				// The background is reset explicitly because a recycled view may still carry
				// today's highlight.
				view.SetBackgroundColor(Color.Argb(0, 255, 255, 255));
			}




			return view;

		}


		public string Turn24HourTimeIntoAMPMTime(string sTime)
		{
			string[] parts = sTime.Split(new char[] { ':' });
			if (parts.Length != 2)
				return sTime;

			int iHour = 0;
			int iMin = 0;
			// Input without exactly one colon, or with non-numeric parts, is returned unchanged.
			if (!int.TryParse(parts[0], out iHour) || !int.TryParse(parts[1], out iMin))
				return sTime;

			bool bPM = false;
			if (iHour >= 12)
			{
				bPM = true;
				if (iHour > 12)
					iHour -= 12;
			}

			// Midnight hour 0 shows as 12am. For example, "13:05" gives "1:05pm", "12:30" gives
			// "12:30pm", and "00:00" gives "12am".
			if (iHour == 0)
				iHour = 12;

			string r = "";

			if (iMin != 0)
			{

				r = iHour.ToString() + ":" + iMin.ToString("D2") + (bPM ? "pm" : "am");
			}
			else
			{
				r = iHour.ToString() + (bPM ? "pm" : "am");
			}

			return r;
		}
	}
}
