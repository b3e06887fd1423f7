/*
 * Joins two path parts by passing them straight to System.IO.Path.Combine.
 */
namespace Cymetra.FileSystem
{
	public static class Path
	{
		public static string Combine(string path1, string path2)
		{
			return System.IO.Path.Combine(path1, path2);
		}
	}
}
