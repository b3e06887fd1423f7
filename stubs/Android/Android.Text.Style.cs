// Stand-in for Android.Text.Style (no Android SDK here): span markers that keep their style.
namespace Android.Text.Style
{
	public class UnderlineSpan : Java.Lang.Object
	{
	}

	public class StyleSpan : Java.Lang.Object
	{
		public StyleSpan(Android.Graphics.TypefaceStyle style)
		{
			Style = style;
		}

		public Android.Graphics.TypefaceStyle Style { get; private set; }
	}
}
