/*
 * Shows a module with the services_module layout. It adds a preview image when the module's
 * "preview-image" option names a file under the module's folder.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.IO;


namespace folio_android.Controls
{	
	class ServicesModule : GenericModule
	{
		private Activity			m_activity;
		
		public ServicesModule(Activity activity, Cyvetix.Folio.Api.Module module) : base (activity, module) {
			this.Init(activity, module);
		}
		
		private void Init(Activity activity, Cyvetix.Folio.Api.Module module) {
			m_activity = activity;
            RelativeLayout rl = (RelativeLayout)activity.LayoutInflater.Inflate(Resource.Layout.services_module, null);
			
			string sImagePath = module.Options.GetAsString("preview-image", "");

            // An empty value, the default when the option is missing, leaves the image view as the
            // layout has it.
            if (!string.IsNullOrEmpty(sImagePath))
            {
                rl.FindViewById(Resource.Id.imageview).Visibility = ViewStates.Visible;

                // The path is joined to module.Path, backslashes become slashes and doubled
                // slashes collapse.
                sImagePath = Path.Combine(module.Path, sImagePath).Replace("\\", "/").Replace("//", "/");
                // The file is decoded at full size; on failure the view is left visible but empty.
                Bitmap bmp = BitmapFactory.DecodeFile(sImagePath);

                if (bmp != null)
                {
                    rl.FindViewById<ImageView>(Resource.Id.imageview).SetImageBitmap(bmp);
                    bmp.Dispose();
                }
            }

			this.AddView(rl);
		}
	}
}
