/*
 * Holds one page: its id, the collection that owns it, its title, thumb, definition and content
 * type (image, html or collection), plus an asset list created empty for callers to fill.
 */
using System.Collections.Generic;
using Cymetra.Assets;

namespace Cymetra.Viewer
{
	public class Page
	{
		public Page(string id, Collection collection)
		{
			Id = id;
			Collection = collection;
			Assets = new List<Asset>();
		}

		public string Id { get; private set; }

		public Collection Collection { get; private set; }

		public string Title { get; set; }

		/// <summary>The page's content: an image or html file, or a reference.</summary>
		public string Definition { get; set; }

		public string Thumb { get; set; }

		public PageContentType Type { get; set; }

		public List<Asset> Assets { get; private set; }
	}

	public enum PageContentType
	{
		Image,
		Html,
		Collection
	}
}
