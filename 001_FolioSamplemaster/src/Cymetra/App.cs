using Android.App;
using Android.Content;

namespace Cymetra
{
	/// <summary>
	/// The running application: the context and the activity in front.
	/// </summary>
	public static class App
	{
		public static Context Current { get; set; }

		public static Activity CurrentActivity { get; set; }

		public static void Exit()
		{
			Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
		}
	}
}
