namespace Cymetra
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource
	{
		public class Animation
		{
			// the app's own anim/slide_left, as UpdateIdValues would set it
			public static int slide_left = global::folio_android.Resource.Animation.slide_left;
			
			private Animation()
			{
			}
		}
		
		public class Id
		{
			// the app's own id (values/ids.xml), as UpdateIdValues would set it
			public static int inbox_item_container = global::folio_android.Resource.Id.inbox_item_container;
			
			private Id()
			{
			}
		}
	}
}
