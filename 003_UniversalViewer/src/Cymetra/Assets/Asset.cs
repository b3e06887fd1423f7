/*
 * Holds an asset's data as plain settable properties: its frame, image frame, title and network
 * need, plus an AssetContent with a type, a name-to-value element map and the verbs it offers. The
 * constructor creates the content, and AssetContent creates its collections, so none starts null
 * and callers fill them in place.
 */
using System.Collections.Generic;

namespace Cymetra.Assets
{
	/// <summary>
	/// An interactive item placed on pages of a collection.
	/// </summary>
	public class Asset
	{
		public Asset(string id)
		{
			Id = id;
			Content = new AssetContent();
		}

		public string Id { get; private set; }

		/// <summary>The asset's XML as read.</summary>
		public string Definition { get; set; }

		public string Path { get; set; }

		public string Image { get; set; }

		public string Title { get; set; }

		public Rectangle Frame { get; set; }

		public Rectangle ImageFrame { get; set; }

		public bool RequiresNetwork { get; set; }

		public AssetContent Content { get; private set; }
	}

	public class AssetContent
	{
		public AssetContent()
		{
			Elements = new Dictionary<string, string>();
			Verbs = new List<AssetVerb>();
		}

		public Rectangle Frame { get; set; }

		public string Type { get; set; }

		public Dictionary<string, string> Elements { get; private set; }

		public List<AssetVerb> Verbs { get; private set; }
	}
}
