/*
 * Contact person record whose string fields all start empty rather than null, so display code can
 * join them safely.
 */
using System;

namespace Norralor.Models
{
	public class InfoContactPerson
	{
		public string Type { get; set; }

		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Email { get; set; }
		public string Phone { get; set; }

		public InfoContactPerson()
		{
			Type = "";
			FirstName = "";
			LastName = "";
			Email = "";
			Phone = "";
		}
	}
}
