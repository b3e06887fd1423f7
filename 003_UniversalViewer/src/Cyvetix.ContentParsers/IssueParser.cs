using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Cymetra;
using Cymetra.Assets;
using Cymetra.Viewer;

namespace Cyvetix.ContentParsers
{
	public class IssueParser : Parserbase
	{
		public IssueParser()
		{
		}

		public IssueParser(Diagnostics diagnostics) : base(diagnostics)
		{
		}

		/// <summary>
		/// Parses the issue.
		/// </summary>
		/// <returns>The issue.</returns>
		/// <param name="id">Identifier. (key)</param>
		/// <param name="path">configuration path</param>
		/// <param name="root">configuration root</param>
		public Collection ParseIssue(string id, string path, XElement root)
		{
			Collection issue = null;

			// Updated before each stage so the catch warning reports where parsing stopped.
			string readingStage = "details";

			// One try covers every stage, so the first exception abandons all later stages. The
			// partly filled issue is still returned with IsValid left unset.
			try {
				if (root == null) {
					// A null root returns null rather than an issue without IsValid set.
					return null;
				}

				issue = new Collection (id);
				issue.Version = this.LoadAttribute (root, "version", true);
				issue.Title = LoadChildValue (root, "title", true);
				issue.Image = LoadChildValue (root, "image", true);
				issue.Thumb = LoadChildValue (root, "thumb", false);
				issue.Path = path;

				readingStage = "meta";
				foreach (var item in this.TryParseItems(root.Element("metadata"), "meta", false)) {
					string key = LoadAttribute(item, "key", true);
					string value = item.Value;

					issue.MetaData.Add(key, value);
				}

				readingStage = "options";
				// parse options
				foreach (var item in this.TryParseItems(root.Element("options"), "option", false)) {
					string key = LoadAttribute (item, "key", true);
					string value = item.Value;

					issue.Options.Add (key, value);
				}

				readingStage = "params";
				// params
				var imageDir = GetOption (issue.Options, "imagesDir", false).ToLower ();
				var thumbDir = GetOption (issue.Options, "thumbsDir", false).ToLower ();
				var htmlDir = GetOption (issue.Options, "htmlDir", false).ToLower ();

				// Image is resolved first, so an empty thumb falls back to the already resolved
				// image path.
				issue.Image = MakeFileValue (path, issue.Image, imageDir, false);
				if(string.IsNullOrEmpty(issue.Thumb)) {
					issue.Thumb = issue.Image;
				} else {
					issue.Thumb = MakeFileValue (path, issue.Thumb, thumbDir, false);
				}

				readingStage = "assets";
				// ASSETS
				var assets = new List<Asset>();
				var assetsParser = new AssetsParser(this.Diagnostics);
				// Assets are parsed before pages because page asset references are looked up in
				// this list.
				assets.AddRange(assetsParser.ParseAssets(id, path, root, imageDir));

				readingStage = "sections";
				// SECTIONS
				var sections = new Dictionary<string,Section>();
				foreach (var item in this.TryParseItems(root.Element("sections"), "section", false)) {
					string sectionId = LoadAttribute(item, "id", true);
					Section section = new Section (sectionId);
					section.Title = LoadChildValue(item, "title", true);
					section.Thumb = LoadChildValue (item, "thumb", false);
					section.Thumb = MakeFileValue (path, section.Thumb, thumbDir, false);

					if (sections.ContainsKey (sectionId)) {
						this.Diagnostics.WriteWarning ("Duplicate section ignored: id={0}", sectionId);
					} else {
						sections.Add (sectionId, section);
					}
				}

				readingStage = "index";
				// INDEX
				foreach (var item in this.TryParseItems(root.Element("index"), "node", false)) {
					var node = new IndexNode(LoadAttribute(item, "id", true), issue.Id);
					node.PageId = LoadAttribute (item, "pageId", true);
					node.Title = LoadChildValue (item, "title", true);
					node.Keywords = LoadChildValue (item, "keywords", false);

					// Defaults kept when sectionId is absent or names no known section.
					node.SectionId = "-1";
					node.Section = "None";

					var sectionId = LoadAttribute (item, "sectionId", false);
					if (!string.IsNullOrEmpty (sectionId) && sections.ContainsKey(sectionId)) {
						node.SectionId = sectionId;
						var section = sections [sectionId];
						node.Section = section.Title;
					}

					foreach (var child in item.Elements()) {
						if (child.Name != "title" && child.Name != "keywords") {
							node.Elements.Add (child.Name.ToString (), child.Value);
						}
					}

					issue.IndexNodes.Add (node);
				}

				readingStage = "pages";
				// parse pages
				foreach (var item in this.TryParseItems(root.Element("pages"), "page", false)) {
					string pageId = this.LoadAttribute(item, "id", true);

					Page page = new Page(pageId, issue);
					page.Title = LoadChildValue (item, "title", false);
					page.Definition = LoadChildValue (item, "ref", true);
					page.Thumb = LoadChildValue (item, "thumb", false);
					page.Thumb = MakeFileValue (path, page.Thumb, thumbDir, false);

					string type = this.LoadAttribute (item, "type", true);

					// validate paths
					switch (type.ToLower ()) {
					    case "image":
						{
							page.Type = PageContentType.Image;
							page.Definition = MakeFileValue (path, page.Definition, imageDir, true);
							break;
						}
					case "html":
						{
							page.Type = PageContentType.Html;
							page.Definition = MakeFileValue (path, page.Definition, htmlDir, true);
							break;
						}
					default:
						page.Type = PageContentType.Collection;
						break;
					}

					// fetch page assets (copy)
					foreach (var assetItem in this.TryParseItems(item.Element("assets"), "asset", false)) {
						var assetId = LoadAttribute (assetItem, "assetId", false);

						// Page asset entries without an assetId are skipped, and ids with no
						// matching asset are dropped without a warning.
						if (string.IsNullOrEmpty (assetId)) {
							continue;
						}

						// try getting the corresponding asset
						var asset = assets.Where (a => a.Id == assetId).FirstOrDefault ();
						if (asset != null) {
							page.Assets.Add (asset);
						}
					}

					// disallow duplicates
					var dupes = issue.Pages.Where (pg => {
						return pg.Definition == page.Definition;
					});

					if (dupes.Count () > 0) {
						this.Diagnostics.WriteWarning ("Ignoring duplicate page ref '{0}' found on page id '{1}'", page.Definition, pageId);
					} else {
						// add page
						issue.Pages.Add (page);
					}
				}

				readingStage = "articles";
				// Runs after pages because article pages are resolved against issue.Pages by id.
				foreach (var item in this.TryParseItems(root.Element("articles"), "article")) {
					var group = new Group ();
					group.Title = LoadChildValue (item, "title", true);
					group.Thumbnail = LoadChildValue (item, "thumb", false);
					group.Thumbnail = MakeFileValue (path, group.Thumbnail, thumbDir, false);
					group.Indexed = false;

					// using options from the schema node
					var sectionId = LoadAttribute (item, "sectionId", false);
					if (!string.IsNullOrEmpty (sectionId) && sections.ContainsKey(sectionId)) {
						// get it's name
						var section = sections [sectionId];

						group.Section = section.Title;
						if (string.IsNullOrEmpty (group.Thumbnail)) {
							group.Thumbnail = section.Thumb;
						}

						// Indexed only when sectionId matches a parsed section.
						group.Indexed = true;
					}

					foreach (var child in this.TryParseItems(item.Element("pages"), "page")) {
						var pageId = LoadAttribute (child, "pageId", true);

						if (string.IsNullOrEmpty (pageId)) {
							continue;
						}

						// The first page with a matching id is used; ids are not deduplicated,
						// only refs are.
						var page = issue.Pages.Where (pg => {
							return pg.Id == pageId;
						}).FirstOrDefault ();

						if (page == null) {
							this.Diagnostics.WriteWarning ("Article '{0}' contains invalid page id '{1}'", group.Title, pageId);
						} else {
							// An untitled page takes the title of the first article that lists it;
							// later articles leave it unchanged.
							if (string.IsNullOrEmpty (page.Title)) {
								page.Title = group.Title;
							}

							group.Pages.Add (page);
						}
					}

					issue.Groups.Add (group);
				}

				// Reached only when every stage finished without an exception.
				issue.IsValid = true;
			} catch (Exception ex) {
				this.Diagnostics.WriteWarning ("Couldn't parse issue '{0}' stage '{1}': {2}", id, readingStage, ex.Message);
			}

			return issue;
		}

	}
}
