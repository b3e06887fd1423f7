/*
 * Renders a short preview of a menu module. It inflates component_menu and takes the names of the
 * module's Menu items, keeping at most the first two. Each name becomes a single-line white label
 * in the llCompMenuLabels container before the layout is attached to this module.
 */
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using Android.Text;

using Cyvetix.Folio.Api;
using Norralor.Models;

namespace folio_android.Controls
{
    class MenuModule : GenericModule
    {
        private Activity m_activity;

        public MenuModule(Activity activity, Module module)
            : base(activity, module)
        {
            this.Init(activity, module);
        }

        private void Init(Activity activity, Module module)
        {
            m_activity = activity;

            RelativeLayout rl = activity.LayoutInflater.Inflate(Resource.Layout.component_menu, null) as RelativeLayout;
            List<string> menuList = module.GetTypedItems2<Menu>().Select(o => o.Name).ToList();
            // Trims the list to two names; with Breakfast, Lunch and Dinner only the first two
            // remain.
            while (menuList.Count > 2)
                menuList.RemoveAt(2);
            int count = 0;
            foreach (string item in menuList)
            {
                TextView tv = new TextView(activity);
                LinearLayout.LayoutParams layoutParamsMain = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                // The margin is in raw pixels and is not scaled by screen density.
                layoutParamsMain.TopMargin = 8;
                tv.LayoutParameters = layoutParamsMain;
                tv.SetMaxLines(1);
                tv.SetLines(1);
                tv.SetSingleLine(true);
                tv.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
                tv.SetTextColor(Color.White);
                tv.Ellipsize = TextUtils.TruncateAt.End;
                string text = item;
                // The second label gets a trailing ellipsis whenever it exists, so Breakfast and
                // Lunch show as "Breakfast" and "Lunch..."; a single name gets none.
                if (count == 1)
                    text += "...";
                tv.Text = text;
                rl.FindViewById<LinearLayout>(Resource.Id.llCompMenuLabels).AddView(tv);
                count++;
            }

            this.AddView(rl);
        }
    }
}
