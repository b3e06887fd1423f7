/*
 * Phone, fax, website and contact people for a location; the strings start empty and People starts
 * as an empty list.
 */
using System.Collections.Generic;

namespace Norralor.Models
{
	public class LocationContact
	{
		public string Phone { get; set; }
		public string Fax { get; set; }
		public string Website { get; set; }
		public List<InfoContactPerson> People { get; set; }

		public LocationContact()
		{
			Phone = "";
			Fax = "";
			Website = "";
			People = new List<InfoContactPerson> ();
		}
	}
}
