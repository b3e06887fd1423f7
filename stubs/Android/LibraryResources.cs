// Stand-in for the third-party libraries' generated Resource classes (no Android SDK here): the fields the app's Resource.UpdateIdValues sets.
namespace com.refractored.components.stickylistheaders
{
	public class Resource
	{
		public class String
		{
			public static int ApplicationName;
			public static int Hello;
		}
	}
}

namespace SQLite.Net.Platform.XamarinAndroid
{
	public class Resource
	{
		public class String
		{
			public static int ApplicationName;
			public static int Hello;
		}
	}
}

namespace SQLite.Net.Platform.XamarinAndroidN
{
	public class Resource
	{
		public class String
		{
			public static int ApplicationName;
			public static int Hello;
		}
	}
}

namespace ZXing.Mobile
{
	public class Resource
	{
		public class Id
		{
			public static int contentFrame;
		}

		public class Layout
		{
			public static int zxingscanneractivitylayout;
			public static int zxingscannerfragmentlayout;
		}
	}
}
