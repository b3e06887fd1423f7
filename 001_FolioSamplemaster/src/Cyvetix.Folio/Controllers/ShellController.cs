using Cymetra.Interfaces;
using Cyvetix.Folio.Api;

namespace Cyvetix.Folio.Controllers
{
	// The app's main UI: theme, progress and status popups, command bar.
	public abstract class ShellController
	{
		public virtual void OnThemeChanged(Theme theme)
		{
		}

		public abstract IPopupProgress GetNewProgressPopup();

		public abstract IPopupProgress GetCurrentProgressPopup();

		public abstract IToolbar CommandBar { get; }

		public abstract IPopupStatus StatusPopup { get; }
	}
}
