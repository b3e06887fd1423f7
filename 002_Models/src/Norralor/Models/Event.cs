/*
 * Calendar event with a title, a time, two descriptions and its calendar's id.
 */
using System;

namespace Norralor.Models
{
	public class Event
	{
		public string Title { get; set; }

		public DateTime When { get; set; }

		public int CalendarId { get; set; }

		public string Description { get; set; }

		public string LongDescription { get; set; }
	}
}
