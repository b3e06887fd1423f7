/*
 * Chooses a view's layer type by OS version: a hardware layer on KitKat and later, a software
 * layer before it. Any exception from SetLayerType is only logged.
 */
using System;
using Android.Views;

using Android.OS;
using Android.Util;

namespace folio_android.Utility
{
    public class ReflectionUtil
    {
        public static void SetSoftwareLayer(View view)
        {
            try
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                    view.SetLayerType(LayerType.Hardware, null);
                else
                    view.SetLayerType(LayerType.Software, null);
            }
            catch (Exception e)
            {
                Log.Debug("Vanity", "Exception setting LayerType: " + e.Message);
            }
        }
    }
}
