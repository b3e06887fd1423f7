/*
 * Supplies the four rows of a punch-card choice list: a smaller gray prompt row at position 0,
 * then three larger blue option rows. Each row is a centered TextView whose text size is scaled by
 * the application's layout multiplier, and a recycled view passed in as convertView is reused.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace folio_android.Activities
{
	public class PunchcardMenuAdapter : BaseAdapter<string>
	{
		private Android.App.Activity m_context;
		/// <summary>
		/// Entry 0 is a prompt heading, not a choice; GetView styles rows by position alone, so
		/// reordering this array changes which row gets the gray heading style.
		/// </summary>
		private string[] m_items = { "~How would you like to punch this card?","Enter PIN", "Scan Code", "Cancel" };

		public PunchcardMenuAdapter(Android.App.Activity context)
		{
			m_context = context;
		}

		public override long GetItemId(int position)
		{
			return position;
		}
		 
		public override int Count
		{
			get { return m_items.Length; }
		}

		public override string this[int position]
		{
			get { return m_items[position]; }
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View view = convertView;
			if (view == null)
			{
				view = new TextView(m_context);
				
				(view as TextView).Gravity = GravityFlags.Center;
			}
				(view as TextView).Text = m_items[position];

			if (position == 0)
			{
				(view as TextView).SetTextColor(Color.Gray);
				(view as TextView).TextSize = 16.0f * ((MyApp)Android.App.Application.Context).m_fLayoutMultiplier;
			}
			else
			{
				(view as TextView).SetTextColor(Color.Blue);
				(view as TextView).TextSize = 22.0f * ((MyApp)Android.App.Application.Context).m_fLayoutMultiplier;
			}

			return view;
		}
	}
}
