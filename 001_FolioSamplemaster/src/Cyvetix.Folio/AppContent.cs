using Cyvetix.ContentParsers;
using Cyvetix.Folio.Api;

namespace Cyvetix.Folio
{
	public class AppContent
	{
		public AppContent()
		{
			Diagnostics = new Diagnostics();
		}

		// Set by the content loading from the main package's content.xml.
		public Shell Shell { get; set; }

		public Diagnostics Diagnostics { get; private set; }

		public void ReloadModuleItems()
		{
			foreach (Module module in Shell.Modules)
			{
				module.ParseItems();
			}
		}
	}
}
