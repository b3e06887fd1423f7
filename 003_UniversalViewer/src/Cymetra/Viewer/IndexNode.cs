using System.Collections.Generic;

namespace Cymetra.Viewer
{
	/// <summary>
	/// An entry of a collection's index, pointing at a page.
	/// </summary>
	public class IndexNode
	{
		public IndexNode(string id, string collectionId)
		{
			Id = id;
			CollectionId = collectionId;
			Elements = new Dictionary<string, string>();
		}

		public string Id { get; private set; }

		public string CollectionId { get; private set; }

		public string PageId { get; set; }

		public string Title { get; set; }

		public string Keywords { get; set; }

		public string SectionId { get; set; }

		/// <summary>The title of the node's section.</summary>
		public string Section { get; set; }

		public Dictionary<string, string> Elements { get; private set; }
	}
}
