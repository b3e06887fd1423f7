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
	}
}
