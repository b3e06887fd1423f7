/*
 * Shows a coupon widget. The base class keeps the module, then Init inflates the coupon layout,
 * copies the "widget-header" and "widget-body" options into its header and body text views, and
 * adds the inflated layout as this view's child.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Models;
using Cyvetix.Folio.Stores;

namespace folio_android.Controls
{
    class CouponModule : GenericModule
    {
        Activity m_activity;

        public CouponModule(Activity activity, Module module)
            : base(activity, module)
        {
            Init(activity, module);
        }

        private void Init(Activity activity, Module module)
        {
            m_activity = activity;

            // Inflating with a null parent ignores the layout root's own layout attributes;
            // AddView below attaches it with default parameters.
            RelativeLayout rlRoot = (RelativeLayout)m_activity.LayoutInflater.Inflate(Resource.Layout.coupon_module, null);

            string strHeader = module.Options.GetAsString("widget-header", "");
            if (strHeader != null)
                rlRoot.FindViewById<TextView>(Resource.Id.tvHeader).Text = strHeader;
            string strBody = module.Options.GetAsString("widget-body", "");
            if (strBody != null)
                rlRoot.FindViewById<TextView>(Resource.Id.tvBody).Text = strBody;

            this.AddView(rlRoot);
        }

        public void RefreshDisplay()
        {
        }
    }
}
