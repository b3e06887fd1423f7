namespace Cymetra.And.Packaging
{
	/// <summary>
	/// A package by id and version.
	/// </summary>
	public class PackageRef
	{
		public PackageRef(string id, SemanticVersion version)
		{
			Id = id;
			Version = version;
		}

		public string Id { get; private set; }

		public SemanticVersion Version { get; private set; }
	}
}
