/*
 * One <section> of content.xml; ContentLoader sets its id, order, caption flag and modules in
 * document order.
 */
using System.Collections.Generic;

namespace Cyvetix.Folio.Api
{
	public class Section
	{
		public Section()
		{
			Modules = new List<Module>();
		}

		public string Id { get; set; }

		public int Order { get; set; }

		public bool EnableCaption { get; set; }

		public List<Module> Modules { get; set; }
	}
}
