// Stand-in for Android.Support.V4.Widget (no support library here): a drawer layout that keeps which drawers are open.
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.Widget
{
	public class DrawerLayout : ViewGroup
	{
		readonly HashSet<View> m_open = new HashSet<View>();

		public DrawerLayout(Context context) : base(context)
		{
		}

		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public bool IsDrawerOpen(View drawerView)
		{
			return m_open.Contains(drawerView);
		}

		public void OpenDrawer(View drawerView)
		{
			m_open.Add(drawerView);
		}

		public void CloseDrawer(View drawerView)
		{
			m_open.Remove(drawerView);
		}
	}
}
