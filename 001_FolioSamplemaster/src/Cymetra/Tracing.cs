/*
 * Writes debug log lines tagged "Cymetra"; without args the format text is logged unchanged.
 */
namespace Cymetra
{
	public static class Tracing
	{
		public static void Trace(string format, params object[] args)
		{
			Android.Util.Log.Debug("Cymetra", args.Length == 0 ? format : string.Format(format, args));
		}
	}
}
