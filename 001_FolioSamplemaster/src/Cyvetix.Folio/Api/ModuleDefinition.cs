namespace Cyvetix.Folio.Api
{
	// A module type: its names, its screen and its item repository.
	public abstract class ModuleDefinition
	{
		public abstract string Type { get; }

		public abstract string Name { get; }

		public abstract string NamePlural { get; }

		/// <summary>
		/// A regular Module and a PresentationModule each get their own controller entry point.
		/// </summary>
		public abstract ModuleViewController LoadViewController(Module module);

		public abstract ModuleViewController LoadPresentationViewController(PresentationModule module);

		public abstract ModuleItemRepository LoadItemRepository();
	}
}
