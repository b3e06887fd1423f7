/*
 * Base view for module widgets: a RelativeLayout that keeps the Module it was built from.
 * Subclasses read it through the Module property to build their content.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;

using Cyvetix.Folio.Api;

namespace folio_android.Controls
{
    class GenericModule : RelativeLayout
    {
        Module m_module;

        public GenericModule(Activity activity, Module module)
            : base(activity)
        {
            this.m_module = module;
        }

        public Module Module
        {
            get { return m_module; }
            set { m_module = value; }
        }
    }
}
