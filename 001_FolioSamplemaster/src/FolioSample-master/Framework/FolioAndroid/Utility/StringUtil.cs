using Cymetra;

namespace folio_android.Utility
{
	public static class StringUtil
	{
		public static string EncodeHTML(this string s)
		{
			return s;
		}
	}
}
