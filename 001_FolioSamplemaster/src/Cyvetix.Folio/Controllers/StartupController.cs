using System;

namespace Cyvetix.Folio.Controllers
{
	// Told of the stages of the startup (package install, then content loading) and of its errors.
	public abstract class StartupController
	{
		protected virtual void OnError(string title, string description, bool fatal)
		{
		}

		protected virtual void OnBeginLoad()
		{
		}

		protected virtual void OnEndLoad()
		{
		}

		protected virtual void OnBeginLoadContent()
		{
		}

		protected virtual void OnEndLoadContent()
		{
		}

		// Runs the startup's stages (Norralor.Globals.Init): the package install, then, when it succeeded, the content loading.
		internal bool Load(Func<bool> install, Action loadContent)
		{
			OnBeginLoad();
			bool installed = install();
			OnEndLoad();

			if (installed)
			{
				OnBeginLoadContent();
				loadContent();
				OnEndLoadContent();
			}

			return installed;
		}

		internal void Fail(Exception error)
		{
			OnError("Unable to start", error.Message, true);
		}
	}
}
