using Cyvetix.Ios;

namespace Cyvetix.Folio
{
	// The app's framework state: configuration, loaded content, module types, user, packages and events.
	// Norralor.Globals.m_config and Globals.Shell return Config and Content.Shell.
	public static class AppManager
	{
		static AppManager()
		{
			Content = new AppContent();
			Users = new Stores.Users();
			Modules = new ModuleRegistry();
			Events = new AppEvents();
		}

		// Set by the startup from Config.xml; null before.
		public static AppConfig Config { get; set; }

		public static AppContent Content { get; private set; }

		public static Stores.Users Users { get; private set; }

		public static ModuleRegistry Modules { get; private set; }

		// Set by the startup with the package server of Config.xml.
		public static PackageManager Packages { get; set; }

		public static AppEvents Events { get; private set; }
	}
}
