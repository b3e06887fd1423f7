/*
 * Builds calendar items for the events module from an XML file named by the current location's
 * "events-file" option. Each event element is read, its time shifted, and the events are grouped
 * under the calendar elements by calendar id. A single catch-all calendar is used when none are
 * declared. Without a current location or that option, or on any exception, an empty list is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Timers;
using Cyvetix.Folio.Api;
using Norralor.Models;

namespace Norralor.Repositories
{
	public class EventsRepository : ModuleItemRepository
	{
		public EventsRepository()
		{
		}

		protected override List<ModuleItem> LoadItems(Module module)
		{
			var series = new List<ModuleItem>();

			try
			{
				// NOTE: This call MUST be synchronous
				TrackParsingBegin(module);
				
				if (Globals.Locations.Current != null && Globals.Locations.Current.Options.HasFile("events-file"))
				{
					var calendarFile = Globals.Locations.Current.Options.GetAsFile("events-file", "");
					var docxml = XDocument.Load(calendarFile);

					var events = new List<Event>();
					foreach (XElement eventNode in TryParseItems(docxml.Element("events"), "event", false))
						{
							var evento = new Event();
							evento.Title = LoadChildValue(eventNode, "title", true, "");
							evento.Description = LoadChildValue(eventNode, "description", false, "");
							evento.When = LoadChildValue<DateTime>(eventNode, "when", true, new DateTime ());
							// The offset is taken for the event's own date, so a daylight-saving
							// change is respected; e.g. a "when" of 10:00 with an offset of -5
							// hours becomes 05:00. A When still equal to the default DateTime is
							// left unshifted.
							var ts = TimeZone.CurrentTimeZone.GetUtcOffset (evento.When);
							if (evento.When != new DateTime ())
								evento.When = evento.When.Add (ts);
							evento.CalendarId = LoadChildValue<int>(eventNode, "calendarId", false, 0);
							evento.LongDescription = LoadChildValue(eventNode, "longdescription", false, "");
							events.Add(evento);
						}

					var items = new List<ModuleItem>();
					foreach (XElement calendarNode in TryParseItems(docxml.Element("events").Element("calendars"), "calendar", false))
					{
						var calendar = new Calendar ();
						calendar.Id = LoadAttribute (calendarNode, "id", true, 0);
						calendar.Name = LoadAttribute (calendarNode, "name", true, "");
						// Events whose CalendarId matches no calendar element are not attached to
						// any calendar.
						calendar.Events = events.Where (e => e.CalendarId == calendar.Id).ToList ();
						items.Add (calendar);
					}
					// With no calendar elements, every parsed event goes into one calendar with id
					// 0 named "All Events".
					if (items.Count == 0) {
						var singlecalendar = new Calendar ();
						singlecalendar.Id = 0;
						singlecalendar.Name = "All Events";
						singlecalendar.Events = events; 
						items.Add(singlecalendar);
					}
					return items;
				}

			}
			catch (Exception ex)
			{
				Diagnostics.WriteWarning("'{0}' threw exception '{1}'", GetParsingName(), ex.Message);
			}

			return series;
		}

		protected override ModuleItem GetDefaultItem(Module module)
		{
			return new Models.Calendar { };
		}
	}
}
