// Stand-in for Android.Net.Http (no Android SDK here): the SSL error a web view reports to its client.
namespace Android.Net.Http
{
	public class SslError : Java.Lang.Object
	{
	}
}
