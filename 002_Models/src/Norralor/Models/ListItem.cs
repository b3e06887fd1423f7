/*
 * Module item holding a title and body text.
 */
namespace Norralor.Models
{
	public class ListItem
		:Cyvetix.Folio.Api.ModuleItem
	{
		public string Title { get; set; }

		public string Body { get; set; }
	}
}
