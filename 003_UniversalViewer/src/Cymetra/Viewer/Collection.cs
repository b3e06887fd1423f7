/*
 * Holds an issue's data as settable properties, plus five collections created empty in the
 * constructor: the metadata and options maps, index nodes, pages and groups. The collections have
 * private setters, so callers fill them in place and every holder of one sees the same list.
 */
using System.Collections.Generic;

namespace Cymetra.Viewer
{
	/// <summary>
	/// An issue: its pages, index and articles (groups).
	/// </summary>
	public class Collection
	{
		public Collection(string id)
		{
			Id = id;
			MetaData = new Dictionary<string, string>();
			Options = new Dictionary<string, string>();
			IndexNodes = new List<IndexNode>();
			Pages = new List<Page>();
			Groups = new List<Group>();
		}

		public string Id { get; private set; }

		public string Version { get; set; }

		public string Title { get; set; }

		public string Image { get; set; }

		public string Thumb { get; set; }

		public string Path { get; set; }

		public bool IsValid { get; set; }

		public Dictionary<string, string> MetaData { get; private set; }

		public Dictionary<string, string> Options { get; private set; }

		public List<IndexNode> IndexNodes { get; private set; }

		public List<Page> Pages { get; private set; }

		public List<Group> Groups { get; private set; }
	}
}
