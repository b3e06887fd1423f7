using Cyvetix.ContentParsers;

namespace Cyvetix.Folio.Api
{
	// Base of every item a module holds (menus, coupons, images...).
	public class ModuleItem
	{
		// A field: the repositories pass it by ref to Parserbase.LoadOptions.
		public OptionsList Options = new OptionsList();

		/// <summary>
		/// Id, Description and both paths have no defaults and stay null until set.
		/// </summary>
		public string Id { get; set; }

		public string Description { get; set; }

		public string ThumbPath { get; set; }

		public string PartialPath { get; set; }
	}
}
