using System.Collections.Generic;

namespace Cymetra.Viewer
{
	/// <summary>
	/// An article: pages read together.
	/// </summary>
	public class Group
	{
		public Group()
		{
			Pages = new List<Page>();
		}

		public string Title { get; set; }

		public string Thumbnail { get; set; }

		/// <summary>The title of the article's section.</summary>
		public string Section { get; set; }

		/// <summary>Whether the article belongs to a section.</summary>
		public bool Indexed { get; set; }

		public List<Page> Pages { get; private set; }
	}
}
