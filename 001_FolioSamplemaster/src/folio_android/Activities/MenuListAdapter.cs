/*
 * Binds an array of Menu objects to a list of menu rows, each showing the menu's Name and a check
 * mark that is visible only on the row whose index equals Checkmark. The constructor copies the
 * incoming list into an array once, so later changes to that list do not reach the adapter.
 * Setting Checkmark redraws the visible rows.
 */
using System.Collections.Generic;
using System.Linq;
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
	public class MenuListAdapter : BaseAdapter<Norralor.Models.Menu>
	{
		Activity              m_context;
		Norralor.Models.Menu[]             m_menu;
		/// <summary>
		/// Index of the checked row; it starts at 0, so the first row shows the check mark until
		/// Checkmark is set.
		/// </summary>
		int m_iCheckIndex;

		public MenuListAdapter(Activity context, List<Norralor.Models.Menu> items)
		{
			m_context = context;
			m_menu = items.ToArray();
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override Norralor.Models.Menu this[int position]
		{
			get { 
				return m_menu[position];
			}
		}

		public override int Count
		{
			get { 
				return m_menu.Length;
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

			view.FindViewById<TextView>(Resource.Id.MenuItemText).Text = m_menu[position].Name;
			view.FindViewById(Resource.Id.MenuItemCheck).Visibility = (m_iCheckIndex == position) ? ViewStates.Visible : ViewStates.Gone;
			return view;
		}

	}
}
