/*
 * Calendar module item with a name, a numeric id and its events.
 */
using System.Collections.Generic;
using Cyvetix.Folio.Api;

namespace Norralor.Models
{
	public class Calendar
		:ModuleItem
	{
		public string Name { get; set; }
		public int Id { get; set; }

		public List<Event> Events { get; set; }
	}
}
