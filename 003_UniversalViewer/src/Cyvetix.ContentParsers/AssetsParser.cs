/*
 * Builds Asset objects from the "asset" children of a root element's "assets" child, reading each
 * one's id, render, content and verbs through the inherited Parserbase XML helpers. Assets are
 * keyed by id in a dictionary, so a later duplicate is dropped and the first one kept. Any
 * exception while reading one asset is caught and logged as a warning in Diagnostics, and parsing
 * continues with the next asset. A null root, or one with no asset children, gives an empty
 * result.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Cymetra;
using Cymetra.Assets;

namespace Cyvetix.ContentParsers
{
	/// <summary>
	/// Adds asset parsing on top of Parserbase, and writes its warnings into the inherited
	/// Diagnostics.
	/// </summary>
	public class AssetsParser : Parserbase
	{
		/// <summary>
		/// Chains to the base default constructor, which creates a fresh Diagnostics.
		/// </summary>
		public AssetsParser()
		{
		}

		/// <summary>
		/// Shares the caller's Diagnostics, so warnings from several parsers gather in one list.
		/// </summary>
		public AssetsParser(Diagnostics diagnostics) : base(diagnostics)
		{
		}

		/// <summary>
		/// Abstracted so we can use the same routine for parsing both article and issue assets
		/// </summary>
		/// <returns>The assets.</returns>
		/// <param name="id">Identifier of the issue / article</param>
		/// <param name="path">data root</param>
		/// <param name="root">the assets node.  This is different (now) for issues and articles, so pass it</param>
		public IEnumerable<Asset> ParseAssets(string id, string path, XElement root, string imagesDir = "")
		{
			// Keyed by asset id so that duplicates can be detected before anything is stored.
			var assets = new Dictionary<string,Asset> ();

			if (root != null) {
				// parse assets [ issues only ]
				foreach (var item in this.TryParseItems(root.Element("assets"), "asset", false)) {
					// Starts as "unknown" so the catch message still has an id when reading the id
					// attribute itself fails.
					string assetId = "unknown";

					try {
						// The id is required, so a missing or empty id throws here and the catch
						// below skips the whole asset.
						assetId = LoadAttribute(item, "id", true);
						var asset = new Asset(assetId);

						// Keeps the raw XML of the whole asset element, including the parts parsed
						// below.
						asset.Definition = item.ToString();
						asset.Path = path;

						if(item.Element("render") != null) {
							// Frame and image are optional, so a missing child hands an empty
							// string to TryParseFrame.
							asset.Frame = Cymetra.Parsing.TryParseFrame(LoadChildValue(item.Element("render"), "frame", false));
							asset.Image = LoadChildValue(item.Element("render"), "image", false);
							// An empty image comes back unchanged. Otherwise it is joined under
							// path and imagesDir, whether or not that file exists.
							asset.Image = MakeFileValue(path, asset.Image, imagesDir, false);

							// Reads the "frame" attribute of render's "image" child; if there is
							// no image child, the empty default is used.
							asset.ImageFrame = Cymetra.Parsing.TryParseFrame(LoadAttribute(item.Element("render"), "image", "frame", false));
						}

						var content = item.Element("content");

						if (content != null) {
							asset.Title = LoadChildValue (content, "title", false);
							asset.Content.Frame = Cymetra.Parsing.TryParseFrame(LoadChildValue(content, "frame", false));
							asset.Content.Type = LoadAttribute (content, "type", false);

							// remaining elements
							foreach (var elem in content.Elements()) {
								// Copies every other content child by name and text, including
								// "network" and any custom fields.
								if (elem.Name != "title" &&
								    elem.Name != "frame" &&
								    elem.Name != "verbs") {
									asset.Content.Elements.Add (elem.Name.ToString (), elem.Value);
								}
							}

							bool network;
							// Defaults to "false". Text that bool.TryParse rejects, such as "yes",
							// also leaves network false.
							bool.TryParse(LoadChildValue(content, "network", false, "false"), out network);
							asset.RequiresNetwork = network;

							// Verbs are optional, but a verb without a type attribute throws and
							// drops the whole asset.
							foreach (var verb in this.TryParseItems(content.Element("verbs"), "verb", false)) {
								var assetVerb = new AssetVerb(asset);
								assetVerb.Title = LoadChildValue (verb, "title", false);
								assetVerb.Type = LoadAttribute (verb, "type", true);
								assetVerb.SeeAlsoTitle = LoadChildValue (verb, "seealso", false);

								foreach (var elem in verb.Elements()) {
									// Copies every child of the verb, including title and seealso,
									// which are also read into their own properties above.
									assetVerb.Elements.Add (elem.Name.ToString (), elem.Value);
								}

								asset.Content.Verbs.Add (assetVerb);
							}
						} else {
							// An asset without content still gets stored below; only the warning
							// marks it.
							this.Diagnostics.WriteWarning ("Asset in '{0}' has no content element: id='{1}'", id, assetId);
						}

						if (assets.ContainsKey (assetId)) {
							// The first asset with a given id wins, and the later one is reported
							// and not stored.
							this.Diagnostics.WriteWarning ("Duplicate asset in '{0}' ignored: id={1}", id, assetId);
						} else {
							assets.Add (assetId, asset);
						}
					} catch (Exception ex) {
						// Catches any failure for this asset only, so a single bad asset doesn't
						// stop the rest.
						this.Diagnostics.WriteWarning ("Couldn't parse asset '{0}' in '{1}: {2}", assetId, id, ex.Message);
					}
				}
			}

			return assets.Values;
		}
	}
}
