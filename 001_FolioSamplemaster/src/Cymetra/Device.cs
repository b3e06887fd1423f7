namespace Cymetra
{
	/// <summary>
	/// Process-wide flag; starts true, so sleep is allowed until code clears it.
	/// </summary>
	public static class Device
	{
		/// <summary>
		/// Whether the device may go to sleep while the app runs (false while content loads).
		/// </summary>
		public static bool IsSleepTimerEnabled { get; set; } = true;
	}
}
