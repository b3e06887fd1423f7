/*
 * A full-size overlay that dims what is behind it with half-transparent black and pins a white
 * ListView of text items to its bottom edge. Items installs a new MenuListAdapter, and Item,
 * Checkmark and the click callback all read through that adapter, so Items must be set before any
 * of them is used. The adapter draws each row from menu_list_item. It sizes the text by a '~'
 * prefix and shows a checkmark only on the row whose index equals Checkmark.
 */
using System;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace folio_android.Controls
{
	internal class PopupMenuList : RelativeLayout
	{
		private Context m_context;
		private ListView m_lv;

		private Action<int, string> m_itemClickCallback;
		
		public PopupMenuList(Context context) : base(context) {
			Init (context);
		}
		public PopupMenuList(Context context, IAttributeSet attrs) : base(context, attrs) {
			Init (context);
		}
		public PopupMenuList(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {
			Init (context);
		}		
		
		private void Init(Context context)
		{
			m_context = context;
			
			// Clickable, so touches on the dimmed area are consumed by this layout instead of
			// reaching views beneath it.
			Clickable = true;

			m_lv = new ListView (m_context);
			m_lv.Id = 1;
			RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			rlp.AddRule (LayoutRules.AlignParentBottom);
			m_lv.LayoutParameters = rlp;
			
			// Alpha 128 of 255 gives roughly half-transparent black behind the list.
			SetBackgroundColor (Color.Argb (128, 0, 0, 0));
			m_lv.SetBackgroundColor (Color.White);
			m_lv.SetFadingEdgeLength (0);

			// A transparent cache color hint keeps scrolling from painting a solid color over the
			// rows.
			m_lv.CacheColorHint = Color.Argb (0, 0, 0, 0);

			AddView (m_lv);
		}
		
		#region Properties
		public string[] Items
		{
			get {
				return ((MenuListAdapter)m_lv.Adapter).Items;
			}
			// Replaces the whole adapter, so a Checkmark set earlier is lost and the new adapter
			// starts at -1.
			set {
				m_lv.Adapter = new MenuListAdapter (m_context, value);
			}
		}
		
		/// <summary>
		/// Casts the adapter, so calling this before Items is set fails; position must lie within
		/// the array.
		/// </summary>
		public string Item (int position)
		{
			return ((MenuListAdapter)m_lv.Adapter) [position];
		}
		
		public int Checkmark
		{
			get {
				return ((MenuListAdapter)m_lv.Adapter).Checkmark;
			}
			set {
				((MenuListAdapter)m_lv.Adapter).Checkmark = value;
			}
		}
		
		public Action<int, string> ItemClick
		{
			set {
				m_itemClickCallback = value;

				// The handler reads m_itemClickCallback at click time and passes the row index
				// with its raw string, including any leading '~'.
				m_lv.ItemClick += delegate (object o, AdapterView.ItemClickEventArgs s) {
					if (m_itemClickCallback != null) {
						string sItem = ((MenuListAdapter)m_lv.Adapter) [s.Position];
						m_itemClickCallback (s.Position, sItem);
					}
				};
			}
		}
		#endregion


		/***************************************************
		 ***   MenuListAdapter
		 ***************************************************/
		#region MenuListAdapter
		private class MenuListAdapter:BaseAdapter<string> {
			Context m_context;
			string[] m_items;

			LayoutInflater m_li;

			/// <summary>
			/// -1 matches no row, so no checkmark shows until Checkmark is set.
			/// </summary>
			int m_iCheckIndex = -1;
			
			public MenuListAdapter(Context context, string[] items, int iCheckIndex) : base() {
				m_iCheckIndex = iCheckIndex;

				m_context = context;
				m_items = items;

				m_li = (LayoutInflater)m_context.GetSystemService (Context.LayoutInflaterService);
			}
			
			public MenuListAdapter(Context context, string[] items) : base() {
				m_context = context;
				m_items = items;
				
				m_li = (LayoutInflater)m_context.GetSystemService (Context.LayoutInflaterService);
			}
						
			public override long GetItemId (int position) {
				return position;
			}
			
			public override string this[int position] {
		        	get { return m_items[position]; }
			}
			
			public override int Count {
				get { return m_items.Length; }
			}
			
			public string[] Items
			{
				get { return m_items; }
			}
			
			public int Checkmark
			{
				get { return m_iCheckIndex; }
				set {
					m_iCheckIndex = value;
					// Redraws the visible rows so the checkmark moves at once.
					NotifyDataSetChanged ();
				}
			}
			
			public override View GetView (int position, View convertView, ViewGroup parent) {
				
				View view = convertView;
				
				// Recycled rows arrive as convertView. Text size, text and colors are set on every
				// call, so a reused row never keeps an old size or text.
				if (view == null) {
					view = m_li.Inflate (Resource.Layout.menu_list_item, null);
                }

                TextView tv = view.FindViewById<TextView>(Resource.Id.menu_list_txt);

                string textViewText = m_items[position];
                if (!string.IsNullOrEmpty(textViewText))
                {
                    // A leading '~' marks a smaller 16-unit row and is stripped from the shown
                    // text. '~Settings' shows 'Settings' at 16, while 'Open' shows at 24; null or
                    // empty text also uses 24.
                    if (textViewText[0] == '~')
                    {
                        tv.TextSize = 16.0f;
                        textViewText = textViewText.Substring(1);
                    }
                    else
                    {
                        tv.TextSize = 24.0f;
                    }
                }
                else
                {
                    tv.TextSize = 24.0f;
                }

                tv.Text = textViewText;

                tv.SetBackgroundColor (Norralor.Resources.ColorMenuBackground);
				tv.SetTextColor (Norralor.Resources.ColorMenuTitle);

				view.FindViewById (Resource.Id.menu_list_item_checkmark).Visibility = (m_iCheckIndex == position) ? ViewStates.Visible : ViewStates.Gone;

				return view;
			}
		}
		#endregion
	}
}
