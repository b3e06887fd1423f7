/*
 * Startup progress is only traced, for example "Startup status: Loading (40%)"; nothing is shown
 * on screen.
 */
using Cymetra;

using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Controllers;

using Norralor;

namespace folio_android
{
	class StartupController : Norralor.StartupController
	{
		public override void OnUpdateStatus(string text, int percent)
		{
			Tracing.Trace("Startup status: {0} ({1}%)", text, percent);
		}
	}
}
