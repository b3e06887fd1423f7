/*
 * Plain data for one menu entry: header or module flags, its module, title and image.
 */
using Cyvetix.Folio;
using Android.Graphics;

namespace folio_android.Adapters
{
    public class MyMenuItem
    {
        public bool IsHeader;
        public bool IsModule;
        public Cyvetix.Folio.Api.Module module;
        public string Title;
        public int ImageId;
        public Bitmap bmp;
    }
}
