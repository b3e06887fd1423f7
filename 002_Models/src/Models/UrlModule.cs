using Cyvetix.Folio.Api;
using Cyvetix.Folio.Stages.H2.Api;

namespace Norralor.Models
{
	public class UrlModule
		: ModuleItem
	{
		public string Url { get; set; }

		public string BrowserType { get; set; }
	}
}
