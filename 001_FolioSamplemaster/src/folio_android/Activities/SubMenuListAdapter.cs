/*
 * Lists the groups of one Menu as rows, with an extra "All" row placed first, so Count is one more
 * than the number of groups. Each row carries a check mark that is visible only where the row
 * index equals Checkmark, and setting Checkmark redraws the list.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Cyvetix.Folio.Api;
using Norralor;
using Norralor.Models;
using Android.Webkit;
using Android.Net;
using folio_android.Utility;
using Norralor.Services;
using Cyvetix.Folio;

namespace folio_android.Activities
{
	public class SubMenuListAdapter : BaseAdapter<MenuGroup>
	{
		Activity              m_context;
		Norralor.Models.Menu             m_menu;
		/// <summary>
		/// This is a row index, not a group index: 0 selects the "All" row, which stays checked
		/// until Checkmark is set.
		/// </summary>
		int m_iCheckIndex;

		public SubMenuListAdapter(Activity context, Norralor.Models.Menu menu)
		{
			m_context = context;
			m_menu    = menu;
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override MenuGroup this[int position]
		{
			get { 
				return m_menu.Groups[position];
			}
		}

		public override int Count
		{
			get { 
				return m_menu.Groups.Count + 1;
			}
		}

		public int Checkmark
		{
			get { 
				return m_iCheckIndex;
			}
			set { 
				m_iCheckIndex = value;
				NotifyDataSetChanged();
			}
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View view = convertView;
			if (view == null)
			{
				view = m_context.LayoutInflater.Inflate(Resource.Layout.LayoutMenuItem, null);
			}

			if (position == 0) {
				view.FindViewById<TextView>(Resource.Id.MenuItemText).Text = "All";
			} else {
				// The row index is shifted down by one to skip the "All" row, so row 3 shows
				// Groups[2].
				view.FindViewById<TextView>(Resource.Id.MenuItemText).Text = m_menu.Groups[(position - 1)].Name;
			}
			view.FindViewById(Resource.Id.MenuItemCheck).Visibility = (m_iCheckIndex == position) ? ViewStates.Visible : ViewStates.Gone;
			return view;
		}

	}
}
