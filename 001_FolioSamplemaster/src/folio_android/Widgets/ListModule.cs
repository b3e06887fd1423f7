/*
 * Shows a module's list item titles in a compact ListView inside a card, capped at seven rows, and
 * forwards any row tap as a click on an ancestor view.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Widget;
using Android.Text;
using Android.Views;

using Cymetra;

using Cyvetix.Folio.Api;

using Norralor.Models;

using folio_android.Controls;

namespace folio_android.Widgets
{
	class ListModule : GenericModule
	{
		private Activity m_activity;

		public ListModule(Activity activity, Module module)
			: base(activity, module)
		{
			Init(activity);
		}

		private void Init(Activity activity)
		{
			m_activity = activity;

			List<ListItem> listItem = Module.GetTypedItems2<ListItem>();

			List<string> items = new List<string>();

			// More than seven items gives the first six plus a "More Items..." row, so 10 items
			// show 6 + 1 rows; exactly seven items are all shown.
			if (listItem.Count > 7)
			{
				for (int i = 0; i < 6; i++)
				{
					items.Add(listItem[i].Title);
				}
				items.Add("More Items...");
			}
			else
			{
				foreach(ListItem li in listItem)
				{
					items.Add(li.Title);
				}
			}

			RelativeLayout layout = (RelativeLayout)activity.LayoutInflater.Inflate(Resource.Layout.ListWidget, null);
			layout.FindViewById<ListView>(Resource.Id.listwidget_items).Adapter = new ListAdapter(activity, items);
			// The tapped position is ignored; every row clicks the view three parents above this
			// widget.
			layout.FindViewById<ListView>(Resource.Id.listwidget_items).ItemClick += delegate 
			{
				((View)(((View)(((View)Parent).Parent)).Parent)).PerformClick();
			};
			AddView(layout);
		}
	}

	public class ListAdapter : BaseAdapter<string>
	{
		Activity m_context;
		List<string> m_items;
		LayoutInflater m_li;

		public ListAdapter (Activity context, List<string> items)
		{
			m_context = context;
			m_items = items;
			// The inflater is fetched once here and reused for every row that GetView inflates.
			m_li = (LayoutInflater) m_context.GetSystemService(Context.LayoutInflaterService);
		}

		public override long GetItemId (int position)
		{
			return position;
		}

		public override int Count
		{
			get
			{ 
            // Caps the row count at seven, which is the most rows Init ever supplies.
            if(m_items.Count <= 7)
                return m_items.Count;
            return 7;
			}
		}

		public override String this[int position]
		{
		  get { return m_items[position]; }
		}

		public override Android.Views.View GetView (int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
		{
			View view = convertView; // re-use an existing view, if one is available

			if (view == null)
				view = m_li.Inflate(Resource.Layout.ListWidgetItem, null);

			// Any row whose text equals "More Items..." is rendered in bold through Html.FromHtml.
			if(m_items[position].Equals("More Items..."))
			{
				view.FindViewById<TextView>(Resource.Id.ListWidgetItemValue).TextFormatted = Html.FromHtml("<b>More Items...</b>");
			}
			else
			{
				view.FindViewById<TextView>(Resource.Id.ListWidgetItemValue).Text = m_items[position];
			}
			return view;
		}
	}
}
