using System.Collections.Generic;
using Cyvetix.ContentParsers;

namespace Cyvetix.Folio.Api
{
	// Reads the items of one module type from the module's xml and package folder.
	public abstract class ModuleItemRepository : Parserbase
	{
		protected ModuleItemRepository()
			: base(AppManager.Content.Diagnostics)
		{
		}

		protected abstract List<ModuleItem> LoadItems(Module module);

		protected abstract ModuleItem GetDefaultItem(Module module);

		protected void TrackParsingBegin(Module module)
		{
			TrackParsingBegin(module.Id);
		}

		internal List<ModuleItem> ParseItems(Module module)
		{
			return LoadItems(module);
		}
	}
}
