// Stand-in for the Android framework's R class (android.R): the framework ids the app names, with Android's own values.
namespace Android
{
	public sealed class Resource
	{
		public sealed class Color
		{
			public const int Transparent = 0x0106000d;
		}

		public sealed class Drawable
		{
			public const int IcDialogAlert = 0x01080027;
		}

		public sealed class Id
		{
			public const int Content = 0x01020002;
		}

		public sealed class String
		{
			public const int Cancel = 0x01040000;
			public const int DialogAlertTitle = 0x01040014;
			public const int Ok = 0x0104000a;
		}
	}
}
