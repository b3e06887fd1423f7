using Cyvetix.Folio.Api;
using Cyvetix.Folio.Stages.H2.Api;

namespace Norralor.Models
{
	public class Coupon
		: ModuleItem
	{
		public string Image { get; set; }
	}
}
