namespace MData
{
	/// <summary>
	/// Dependency with async load
	/// </summary>
	public class AsyncDependency
	{
		public string ID { get; set; }
		/// <summary>
		/// Defaults to false when never set; ID defaults to null.
		/// </summary>
		public bool ClientDownload { get; set; }
	}
}
