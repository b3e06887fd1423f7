using Cymetra;

namespace folio_android.Utility
{
	public static class StringUtil
	{
		public static string EncodeHTML(this string s)
		{
			return s;
		}

		// A hash that stays the same from one run to the next (string.GetHashCode differs per process on .NET)
		public static int StableHashCode(this string s)
		{
			// Wraps on overflow instead of throwing. "ab" gives 97*31+98 = 3105, and an empty
			// string gives 0.
			int hash = 0;
			foreach (char c in s)
				hash = unchecked(hash * 31 + c);
			return hash;
		}
	}
}
