using System;

namespace Cyvetix.Folio.Controllers
{
	// The app's own part of the framework: registers its module types (AppManager.Modules).
	public abstract class AppController
	{
		public abstract void OnLoadModuleDefinitions();

		/// <summary>
		/// Each app decides how a navigation URL is handled.
		/// </summary>
		public abstract void OnNavigate(Uri url);

		public abstract object CurrentView { get; }
	}
}
