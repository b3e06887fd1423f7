/*
 * Theme options and background colour that ContentLoader reads from <theme>; an unparsable colour
 * becomes black.
 */
using Cyvetix.ContentParsers;

namespace Cyvetix.Folio.Api
{
	public class Theme
	{
		public Theme()
		{
			Options = new OptionsList();
			Background = new ThemeBackground();
		}

		public OptionsList Options { get; set; }

		public ThemeBackground Background { get; set; }
	}

	public class ThemeBackground
	{
		public Cymetra.UI.Color Color { get; set; }
	}
}
