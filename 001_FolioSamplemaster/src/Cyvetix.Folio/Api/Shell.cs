using System.Collections.Generic;
using System.Linq;

namespace Cyvetix.Folio.Api
{
	// The app's content root (content.xml of the main package); its Options are the shell options.
	public class Shell : ModuleItem
	{
		public Shell()
		{
			Modules = new List<Module>();
			Sections = new List<Section>();
		}

		public string Title { get; set; }

		public string WelcomeText { get; set; }

		public string WelcomeTextDateEntered { get; set; }

		public List<Module> Modules { get; set; }

		public List<Section> Sections { get; set; }

		public Module GetModule(string id)
		{
			return Modules.FirstOrDefault(m => m.Id == id);
		}
	}
}
