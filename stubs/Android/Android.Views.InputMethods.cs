// Stand-in for Android.Views.InputMethods (no Android SDK here): a soft keyboard that only keeps whether it is shown.
using System;

namespace Android.Views.InputMethods
{
	[Flags]
	public enum ShowFlags
	{
		Implicit = 1,
	}

	[Flags]
	public enum HideSoftInputFlags
	{
		ImplicitOnly = 1,
	}

	public class InputMethodManager : Java.Lang.Object
	{
		public View ShownFor { get; private set; }

		/// <summary>
		/// Always true here, unlike Android.
		/// </summary>
		public bool ShowSoftInput(View view, ShowFlags flags)
		{
			ShownFor = view;
			return true;
		}

		public bool HideSoftInputFromWindow(Java.Lang.Object windowToken, HideSoftInputFlags flags)
		{
			ShownFor = null;
			return true;
		}
	}
}
