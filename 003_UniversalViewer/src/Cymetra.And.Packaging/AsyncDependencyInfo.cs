namespace Cymetra.And.Packaging
{
	/// <summary>
	/// A part package that a main package names in its content.xml (asyncDependency).
	/// </summary>
	public class AsyncDependencyInfo
	{
		/// <summary>
		/// Plain fields with no logic. Both flags default to false.
		/// </summary>
		public string sPackageID;
		public bool bClientDownload;
		public bool bIsLoaded;
	}
}
