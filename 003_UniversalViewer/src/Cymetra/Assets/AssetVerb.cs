/*
 * Holds one verb of an asset: its title, type, see-also title and an element map that starts
 * empty, tied to the asset passed in.
 */
using System.Collections.Generic;

namespace Cymetra.Assets
{
	/// <summary>
	/// An action an asset offers.
	/// </summary>
	public class AssetVerb
	{
		public AssetVerb(Asset asset)
		{
			Asset = asset;
			Elements = new Dictionary<string, string>();
		}

		public Asset Asset { get; private set; }

		public string Title { get; set; }

		public string Type { get; set; }

		public string SeeAlsoTitle { get; set; }

		public Dictionary<string, string> Elements { get; private set; }
	}
}
