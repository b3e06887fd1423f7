/*
 * Plain data shapes for a schedule reply: a wrapper holding a list of items, each with an
 * identifier, title, message and scheduled date.
 */
using System;
using System.Collections.Generic;

namespace folio_android.Activities
{
	// The schedule service's answer (Factory.TLSScheduleURL), read by Main.CheckForScheduledItems
	public class ScheduledItems
	{
		public List<ScheduledItem> items { get; set; }
	}

	public class ScheduledItem
	{
		public int ID { get; set; }
		public string Title { get; set; }
		public string Message { get; set; }
		public DateTime ScheduledDate { get; set; }
	}
}
