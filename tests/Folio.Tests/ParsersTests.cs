/*
 * Checks the content parsers against an inline issue document and a temporary folder that holds
 * the files its pages refer to. IssueParser turns the issue into a collection with pages, assets,
 * index nodes and article groups, and counts its problems in Diagnostics.Warnings, which add up
 * across calls on the same parser. Parserbase's helpers are tested for required values that throw,
 * optional values that fall back and typed conversion. OptionsList is tested for typed reads with
 * defaults.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Cymetra.Viewer;
using Cyvetix.ContentParsers;
using Xunit;

namespace Folio.Tests
{
	public class ParsersTests
	{
		/// <summary>
		/// p3 repeats p1's image and the article lists p9, which no page has; the two give the
		/// warnings counted later.
		/// </summary>
		const string Issue = @"<issue version='3'>
	<title>Spring</title><image>cover.png</image>
	<options><option key='imagesDir'>img</option><option key='htmlDir'>html</option></options>
	<assets><asset id='a1'><render><frame>1,2,3,4</frame></render>
		<content type='video'><title>Clip</title><network>true</network><verbs><verb type='play'><title>Play</title></verb></verbs></content></asset></assets>
	<sections><section id='s1'><title>News</title></section></sections>
	<index><node id='n1' pageId='p1' sectionId='s1'><title>First</title><extra>x</extra></node></index>
	<pages>
		<page id='p1' type='image'><ref>one.png</ref><assets><asset assetId='a1'/></assets></page>
		<page id='p2' type='html'><title>Two</title><ref>two.html</ref></page>
		<page id='p3' type='image'><ref>one.png</ref></page>
	</pages>
	<articles><article sectionId='s1'><title>Lead</title><pages><page pageId='p1'/><page pageId='p9'/></pages></article></articles>
</issue>";

		/// <summary>
		/// Creates the img and html folders named by the imagesDir and htmlDir options, with empty
		/// files, so that the page refs resolve; only their existence matters.
		/// </summary>
		static string MakeIssueFolder()
		{
			var dir = Directory.CreateTempSubdirectory().FullName;
			Directory.CreateDirectory(Path.Combine(dir, "img"));
			Directory.CreateDirectory(Path.Combine(dir, "html"));
			File.WriteAllText(Path.Combine(dir, "img", "one.png"), "");
			File.WriteAllText(Path.Combine(dir, "html", "two.html"), "");
			return dir;
		}

		[Fact]
		public void IssueParserReadsAnIssueIntoACollection()
		{
			var dir = MakeIssueFolder();
			var parser = new IssueParser();
			var issue = parser.ParseIssue("i1", dir, XElement.Parse(Issue));

			Assert.True(issue.IsValid);
			Assert.Equal("3", issue.Version);
			Assert.Equal("Spring", issue.Title);
			// p3 is dropped as a duplicate of p1's image, so just two pages remain.
			Assert.Equal(new[] { "p1", "p2" }, issue.Pages.Select(p => p.Id));
			Assert.Equal(PageContentType.Image, issue.Pages[0].Type);
			// The definition joins folder and file with "/", whatever the platform's separator.
			Assert.Equal(dir + "/img/one.png", issue.Pages[0].Definition);
			Assert.Equal(PageContentType.Html, issue.Pages[1].Type);
			Assert.Equal("a1", issue.Pages[0].Assets.Single().Id);
			// The node's sectionId s1 resolves to that section's title.
			Assert.Equal("News", issue.IndexNodes.Single().Section);
			var group = issue.Groups.Single();
			Assert.Equal("News", group.Section);
			// The article's unknown p9 is skipped, leaving only p1 in the group.
			Assert.Equal("Lead", group.Pages.Single().Title);
			// the duplicate page and the article's unknown page are warned about, not taken
			Assert.Equal(2, parser.Diagnostics.Warnings);
		}

		[Fact]
		public void AssetsParserReadsFramesContentAndVerbs()
		{
			var asset = new AssetsParser().ParseAssets("i1", "/data", XElement.Parse(Issue)).Single();

			Assert.Equal("Clip", asset.Title);
			Assert.Equal("video", asset.Content.Type);
			Assert.True(asset.RequiresNetwork);
			Assert.Equal("play", asset.Content.Verbs.Single().Type);
			// The frame "1,2,3,4" gives a width of 3, its third number.
			Assert.Equal(3, asset.Frame.Width);
		}

		[Fact]
		public void IssueParserMarksAnIssueWithoutRequiredPartsInvalid()
		{
			var parser = new IssueParser();
			var root = XElement.Parse(Issue);
			// Without articles the issue is invalid. The second document, which has only an image
			// and no title, is invalid too.
			root.Element("articles").Remove();

			Assert.False(parser.ParseIssue("i1", MakeIssueFolder(), root).IsValid);
			Assert.False(parser.ParseIssue("i2", MakeIssueFolder(), XElement.Parse("<issue version='1'><image>x</image></issue>")).IsValid);
			// the duplicate page, the missing articles, the missing title
			Assert.Equal(3, parser.Diagnostics.Warnings);
		}

		[Fact]
		public void RequiredValuesThrowAndOptionalOnesFallBack()
		{
			var parser = new Parserbase();
			var item = XElement.Parse("<item id='7' when='2024-05-06T07:08:09'><name>Tea</name><empty/></item>");

			Assert.Equal("7", parser.LoadAttribute(item, "id"));
			Assert.Throws<Exception>(() => parser.LoadAttribute(item, "missing"));
			Assert.Equal("d", parser.LoadAttribute(item, "missing", false, "d"));
			Assert.Equal("Tea", parser.LoadChildValue(item, "name"));
			// An empty child counts as missing when the value is required, and gives "" when it is
			// not.
			Assert.Throws<Exception>(() => parser.LoadChildValue(item, "empty"));
			Assert.Equal("", parser.LoadChildValue(item, "empty", false));
			// With no matching children, TryParseItems throws if they are required and otherwise
			// returns an empty result.
			Assert.Throws<Exception>(() => parser.TryParseItems(item, "row"));
			Assert.Empty(parser.TryParseItems(item, "row", false));
		}

		[Fact]
		public void TypedValuesAreConverted()
		{
			var parser = new Parserbase();
			var item = XElement.Parse("<item id='7' on='true' when='2024-05-06T07:08:09' bad='x'><name>Tea</name></item>");

			Assert.Equal(7, parser.LoadAttribute<int>(item, "id", true, 0));
			Assert.True(parser.LoadAttribute<bool>(item, "on", true, false));
			// The expected time has zero seconds, so a parsed 07:08:09 must come back as 07:08.
			Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 0), parser.LoadAttribute<DateTime>(item, "when", true, DateTime.MinValue));
			// The unparsable "x" gives 0, not the fallback of 5 that was passed.
			Assert.Equal(0, parser.LoadAttribute<int>(item, "bad", true, 5));
			// a reference type with no default
			Assert.Equal("7", parser.LoadAttribute<string>(item, "id", true));
			Assert.Equal("Tea", parser.LoadChildValue<string>(item, "name", true));
		}

		[Fact]
		public void OptionsAreReadAndTyped()
		{
			var parser = new Parserbase();
			var options = new OptionsList();
			options.Set("stale", "1");
			// Loading through ref replaces the list, so the option set beforehand is gone.
			parser.LoadOptions(XElement.Parse("<m><options><option key='n'>12</option><option key='b'>True</option><option key='c'>#FF0000</option><option key='x'>abc</option></options></m>"), ref options);

			Assert.False(options.Has("stale"));
			Assert.Equal(12, options.GetAsInt("n"));
			// "abc" is not an int, so the fallback of 4 is returned.
			Assert.Equal(4, options.GetAsInt("x", 4));
			Assert.True(options.GetAsBool("b"));
			Assert.Equal("abc", options.GetAsString("x"));
			// "#FF0000" is read as red; a value that isn't a color, or a missing key, returns the
			// fallback.
			Assert.Equal(Cymetra.UI.Color.FromRGB(255, 0, 0), options.GetAsColor("c", Cymetra.UI.Color.Black));
			Assert.Equal(Cymetra.UI.Color.White, options.GetAsColor("x", Cymetra.UI.Color.White));
			Assert.Equal(Cymetra.UI.Color.White, options.GetAsColor("none", Cymetra.UI.Color.White));
			// Require throws when the key is missing.
			Assert.Throws<Exception>(() => options.Require("none"));
		}
	}
}
