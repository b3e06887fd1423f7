/*
 * Computes the widget height that keeps a module's preview image at its aspect ratio for a given
 * width, reading only the image bounds rather than decoding pixels.
 */
using System;
using System.IO;

using Cyvetix.Folio.Api;

using Android.Graphics;
using Android.Content;
using Android.Content.Res;

using Cymetra;

using folio_android;

namespace folio_android.Utility
{
	public class ImageInfo
	{
		public static int GetWidgetHeightForBitmap(Module module, int iWidth)
		{
			int iWidgetHeight = 0;

			string sImagePath = module.Options.GetAsString("preview-image", "");
			if(!String.IsNullOrEmpty(sImagePath))
			{
				sImagePath = System.IO.Path.Combine(module.Path, sImagePath).Replace("\\", "/").Replace("//", "/");
				Android.Graphics.BitmapFactory.Options opt = new Android.Graphics.BitmapFactory.Options();
				opt.InJustDecodeBounds=true;
				Android.Graphics.BitmapFactory.DecodeFile(sImagePath,opt);
				if(opt.OutWidth >0 && opt.OutHeight > 0)
				{
					// For example, a 400x300 image at width 800 gives 0.75 * 800 = 600; with no
					// preview-image option or an unreadable file the result stays 0.
					iWidgetHeight = (int)(((float)opt.OutHeight / opt.OutWidth) * iWidth);
				}
			}

			return iWidgetHeight;
		}
	}
}
