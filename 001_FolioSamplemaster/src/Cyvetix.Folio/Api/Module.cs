using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Cyvetix.ContentParsers;

namespace Cyvetix.Folio.Api
{
	// One module of the content (content.xml), with the items its type's repository reads.
	public class Module
	{
		public Module()
		{
			Options = new OptionsList();
			Items = new List<ModuleItem>();
		}

		public string Id { get; set; }

		public string Type { get; set; }

		public string Title { get; set; }

		// Id of the section that holds the module.
		public string Section { get; set; }

		public string PackageId { get; set; }

		// Folder of the module's package.
		public string Path { get; set; }

		public XElement XmlNode { get; set; }

		public OptionsList Options { get; set; }

		public List<ModuleItem> Items { get; set; }

		public List<T> GetTypedItems2<T>()
		{
			return Items.OfType<T>().ToList();
		}

		// Reads the items again through the repository of the module's type (a type the app does not define has none).
		public void ParseItems()
		{
			if (AppManager.Modules.Find(Type) == null)
			{
				return;
			}
			using (ModuleItemRepository repository = AppManager.Modules.Find(Type).LoadItemRepository())
			{
				Items = repository.ParseItems(this);
			}
		}
	}

	public class PresentationModule : Module
	{
	}
}
