/*
 * Each test drives the app through a simulated Android host and checks the text dump of the
 * screen. OpenEvents writes an events file for the sample package's first location, launches twice
 * to reach the dashboard, and opens the events screen from the flyout menu. Event and Sample build
 * that file with `when` values in UTC relative to today. Local turns those values into the local
 * time the screen prints, so the expected strings match in any time zone. The tests cover the
 * two-month list and its calendar filter, reloading after a package update, picking a day from the
 * month grid, event details, and reminders with their alarms and notifications. They also cover
 * the scheduled alerts the dashboard fetches when it launches.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Android;
using Xunit;

namespace Folio.Tests
{
	public class EventsTests
	{
		/// <summary>A `when` value (UTC, as the events file holds them) so many days from today at 18:00.</summary>
		static DateTime Utc(int days)
		{
			// Starting from midnight UTC keeps the value independent of the current hour. For
			// example, Utc(3) is three days from today at 18:00 UTC, and Utc(-30) is thirty days
			// back at the same hour.
			return DateTime.UtcNow.Date.AddDays(days).AddHours(18);
		}

		/// <summary>What the app shows for a `when` value: it adds the local UTC offset.</summary>
		static DateTime Local(DateTime when)
		{
			// The offset is taken at the event's own instant, not now, so a daylight-saving change
			// between today and the event is applied the same way the app applies it.
			return when.Add(TimeZoneInfo.Local.GetUtcOffset(when));
		}

		static string Event(string title, DateTime when, int calendar, string longDescription = "")
		{
			// The `when` format carries no offset, and Local shows the app treats it as UTC. Only
			// the long description is HTML-encoded, so Jazz night's paragraph tag arrives as
			// markup that the detail test expects to see rendered as plain text.
			return "<event><title>" + title + "</title><description>About " + title + "</description><when>" + when.ToString("yyyy-MM-ddTHH:mm:ss")
				+ "</when><calendarId>" + calendar + "</calendarId><longdescription>" + WebUtility.HtmlEncode(longDescription) + "</longdescription></event>";
		}

		/// <summary>Downtown's events file: one past, two in the coming days in two calendars, one beyond two months.</summary>
		static string Sample(string more = "")
		{
			// Extra events from `more` go right after the past event, ahead of Wine tasting in the
			// file. The calendars element maps id 1 to Music and id 2 to Food.
			return Event("Opening party", Utc(-30), 1) + more + Event("Wine tasting", Utc(3), 2)
				+ Event("Jazz night", Utc(10), 1, "<p>Live jazz trio, free entry.</p>") + Event("Summer grill", Utc(100), 2)
				+ "<calendars><calendar id=\"1\" name=\"Music\"/><calendar id=\"2\" name=\"Food\"/></calendars>";
		}

		/// <summary>Starts the app with that events file for Downtown and opens the events from the dashboard's flyout menu.</summary>
		static string OpenEvents(AppHost app, string events)
		{
			// The file is overwritten before the first launch, so the app reads these events
			// instead of the package's own.
			File.WriteAllText(Path.Combine(app.Store, "packages", "samplepackage10001-v2", "contents", "locations", "loc1", "events.xml"), "<events>" + events + "</events>");
			app.Launch();	// the first run takes the first location and asks for one
			app.Launch();	// the next opens the dashboard on it
			if (Host.Screen().Contains("btnReleaseNotesOk"))
				Host.Tap("btnReleaseNotesOk");
			Host.Tap("title");	// the caption opens the flyout menu
			// The flyout's row order isn't fixed, so the row index is read from the dump. The
			// multiline regex finds the line "N: Events", and that N is the row picked.
			Host.PickRow("left_drawer", int.Parse(Regex.Match(Host.Screen(), @"^\s*(\d+): Events$", RegexOptions.Multiline).Groups[1].Value));
			Assert.IsType<folio_android.Activities.EventsActivity>(Host.CurrentActivity);
			return Host.Screen();
		}

		/// <summary>
		/// Of the four sample events, only the two within the next two months are listed. Dates are
		/// formatted as the screen shows them: headers use the long date pattern "D" and rows use
		/// the full pattern "f" of local time. Dropdown row 1 is the first calendar, Music, which
		/// leaves Jazz night alone at index 0 and closes the dropdown.
		/// </summary>
		[Fact]
		public void TheListShowsTheNextTwoMonthsUnderDateHeadersAndFiltersByCalendar()
		{
			using (var app = new AppHost())
			{
				var screen = OpenEvents(app, Sample());

				Assert.Contains("header: " + Local(Utc(3)).ToString("D") + "\n", screen);
				Assert.Contains("0: Wine tasting | " + Local(Utc(3)).ToString("f"), screen);
				Assert.Contains("header: " + Local(Utc(10)).ToString("D") + "\n", screen);
				Assert.Contains("1: Jazz night", screen);
				Assert.DoesNotContain("Opening party", screen);
				Assert.DoesNotContain("Summer grill", screen);
				Host.Tap("headerEventButton");
				Assert.Contains("0: All Events", Host.Screen());
				Host.PickRow("eventDropdownContainer", 1);
				screen = Host.Screen();
				Assert.Contains("headerEventButton: Music", screen);
				Assert.Contains("0: Jazz night", screen);
				Assert.DoesNotContain("Wine tasting", screen);
				Assert.DoesNotContain("eventDropdownContainer", screen);
			}
		}

		[Fact]
		public void AnUpdateWhileTheEventsAreShownReloadsTheirCalendarsAndMenuOnce()
		{
			using (var app = new AppHost())
			{
				OpenEvents(app, Sample());
				// Raising the package spec's version from 1.0.0 to 1.0.1 gives CheckForUpdates
				// something to apply while the events screen is open. RunUntilIdle lets the
				// resulting reload finish before the screen is read.
				AppHost.Replace(Path.Combine(app.Store, "packages", "samplepackage10001-v2", "samplepackage10001-v2.mspec"), "1.0.0", "1.0.1");
				Cyvetix.Folio.AppManager.Packages.CheckForUpdates();
				Host.RunUntilIdle();

				Host.Tap("headerEventButton");
				Assert.Contains("0: All Events", Host.Screen());
				Host.Back();
				Host.RunUntilIdle();
				Host.Tap("btnCalendar");
				// Assert.Single counts the current month's title in the calendar dump. A second
				// match would mean the reload stacked another copy of the month grid.
				string month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).ToString("MMMM, yyyy", System.Globalization.CultureInfo.InvariantCulture);
				Assert.Single(Regex.Matches(Host.Screen(), Regex.Escape(month)));
			}
		}

		/// <summary>An event at 00:01 today: gone from the list of what is to come, but on the day's.</summary>
		static readonly string EarlyToday = Event("Breakfast", DateTime.Today.AddMinutes(1) - TimeZoneInfo.Local.GetUtcOffset(DateTime.Today), 1);

		/// <summary>An event yesterday noon: before every other on the list from that day on.</summary>
		static readonly string Yesterday = Event("Quiz night", DateTime.Today.AddDays(-1).AddHours(12) - TimeZoneInfo.Local.GetUtcOffset(DateTime.Today), 1);

		/// <summary>The first month's grid is this month: its cell for today.</summary>
		static int TodaysCell()
		{
			DateTime today = DateTime.Today;
			// The grid is taken to start on Sunday at cell 0, so today's cell is the
			// first-of-month's weekday plus the day number minus one. For example, in a month that
			// begins on a Wednesday (3), the 10th is cell 3 + 10 - 1 = 12.
			return (int)new DateTime(today.Year, today.Month, 1).DayOfWeek + today.Day - 1;
		}

		/// <summary>
		/// Breakfast at 00:01 has already passed by the time the test runs, so the plain list omits
		/// it. Picking today lists everything from the start of the day, which puts Breakfast at
		/// row 0 ahead of Wine tasting and Jazz night. Quiz night, from yesterday, still stays out
		/// of that list.
		/// </summary>
		[Fact]
		public void TappingADayOfTheCalendarListsTheEventsFromThatDayOn()
		{
			using (var app = new AppHost())
			{
				OpenEvents(app, Sample(EarlyToday + Yesterday));
				Host.Tap("btnCalendar");
				Assert.Contains("headerTitle: Choose Date...", Host.Screen());
				// Today's cell shows its day number with the events drawable, because Breakfast
				// falls on it.
				Assert.Contains(" " + TodaysCell() + ": " + DateTime.Today.Day + " | @drawable/events\n", Host.Screen());

				Host.PickRow("MyCalendar", TodaysCell());

				var screen = Host.Screen();
				Assert.DoesNotContain("eventCalendarContainer", screen);
				Assert.Contains("headerTitle: Events", screen);
				Assert.Contains("0: Breakfast", screen);
				Assert.Contains("1: Wine tasting", screen);
				Assert.Contains("2: Jazz night", screen);

				// yesterday (the calendar's click on it; its cell is last month's on the first of a month)
				Host.Tap("btnCalendar");
				((folio_android.Activities.EventsActivity)Host.CurrentActivity).CalendarClicked(DateTime.Today.AddDays(-1));
				// Yesterday's event was built in local time, so the expected header uses
				// DateTime.Today directly instead of going through Local.
				Host.RunUntilIdle();
				screen = Host.Screen();
				Assert.Contains("header: " + DateTime.Today.AddDays(-1).ToString("D") + "\n", screen);
				Assert.Contains("0: Quiz night", screen);
			}
		}

		[Fact]
		public void AnEventsDetailShowsItsDateTitleAndLongDescription()
		{
			using (var app = new AppHost())
			{
				OpenEvents(app, Sample());

				// Row 1 of the unfiltered list is Jazz night, which is the one event with a long
				// description to check.
				Host.PickRow("StickyListHeadersListView", 1);

				var screen = Host.Screen();
				Assert.Contains("eventDetailsTitle: " + Local(Utc(10)).ToString("f"), screen);
				Assert.Contains("eventContent: Jazz night", screen);
				Assert.Contains("text: Live jazz trio, free entry.", screen);
				Host.Back();
				Host.RunUntilIdle();
				Assert.DoesNotContain("eventDescContainer", Host.Screen());
			}
		}

		[Fact]
		public void AReminderSetsAnAlarmWhoseNotificationLeadsToTheApp()
		{
			using (var app = new AppHost())
			{
				OpenEvents(app, Sample());
				Host.PickRow("StickyListHeadersListView", 0);
				Host.Tap("btnToggleEventNotification");
				// Spinner row 1 is five minutes before the event, so the alarm must fire at Wine
				// tasting's UTC time minus five minutes, in Unix milliseconds.
				Host.PickRow("eventTimeSpinner", 1);	// 5 minutes
				Host.Tap("btnSelectEventNotificationOk");

				Assert.Contains("btnToggleEventNotification: @drawable/btnnotification_dark_on", Host.Screen());
				var alarm = Host.Alarms.Single(a => a.Operation.Intent.GetStringExtra("title") == "Wine tasting");
				Assert.Equal(new DateTimeOffset(Utc(3).AddMinutes(-5), TimeSpan.Zero).ToUnixTimeMilliseconds(), alarm.TriggerAtMillis);
				// the id is the same in every run: the ticks plus the title's Java-style hash
				uint id = (uint)Local(Utc(3)).Ticks + 3326367389u;
				Assert.Equal(id.ToString(), Cymetra.Settings.GetString("events", ""));

				Host.FireAlarm(alarm);
				Host.RunUntilIdle();
				Assert.Equal("About Wine tasting", Host.Notifications[(int)id].Extras.GetString(Android.App.Notification.ExtraText));
				// Firing the alarm removes its id from the "events" setting, which leaves it
				// empty.
				Assert.Equal("", Cymetra.Settings.GetString("events", ""));
				Host.OpenNotification((int)id);
				Host.RunUntilIdle();
				Assert.IsType<folio_android.Activities.Main>(Host.CurrentActivity);
				Assert.Equal((long)id, Host.CurrentActivity.Intent.GetLongExtra("eventid", 0));
			}
		}

		/// <summary>
		/// A launch alone schedules the sample's alert without opening any module. SchedID records
		/// the last alert id taken, which is 1 after this first one.
		/// </summary>
		[Fact]
		public void TheDashboardSetsAnAlarmForEachScheduledAlert()
		{
			using (var app = new AppHost())
			{
				app.Launch();

				var alarm = Host.Alarms.Single(a => a.Operation.Intent.GetStringExtra("title") == "Holiday hours");
				Assert.Equal(new DateTimeOffset(2026, 12, 23, 15, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds(), alarm.TriggerAtMillis);
				Assert.Equal(1, Cymetra.Settings.GetInt("SchedID", 0));
				Host.FireAlarm(alarm);
				Host.RunUntilIdle();
				Assert.Equal("Holiday hours", Host.Notifications[1].Extras.GetString(Android.App.Notification.ExtraTitle));
			}
		}

		/// <summary>
		/// Neither event has a usable date: one holds text that isn't a timestamp and the other has
		/// no `when`. The screen still opens with one placeholder row. There is no calendar button,
		/// since the file has no calendars element, and tapping the placeholder opens no detail.
		/// </summary>
		[Fact]
		public void AnEventsFileWithMalformedOrMissingWhenValuesStillOpens()
		{
			using (var app = new AppHost())
			{
				var screen = OpenEvents(app, "<event><title>Bad date</title><when>next friday</when></event><event><title>No date</title></event>");

				Assert.Contains("0: There are no events on this date", screen);
				Assert.DoesNotContain("headerEventButton", screen);
				Host.PickRow("StickyListHeadersListView", 0);
				Assert.DoesNotContain("eventDescContainer", Host.Screen());
			}
		}

		/// <summary>
		/// After today is picked, row 1 is Wine tasting, whereas row 1 of the unfiltered list would
		/// be Jazz night. The bell must therefore remind of the event actually shown, not the one
		/// at the same row of the other list.
		/// </summary>
		[Fact]
		public void TheDetailsBellRemindsOfTheEventShownAfterADayIsPicked()
		{
			using (var app = new AppHost())
			{
				OpenEvents(app, Sample(EarlyToday));
				Host.Tap("btnCalendar");
				Host.PickRow("MyCalendar", TodaysCell());
				Host.PickRow("StickyListHeadersListView", 1);
				Assert.Contains("eventContent: Wine tasting", Host.Screen());

				Host.Tap("btnToggleEventNotification");
				// OK is tapped without touching the spinner, so the reminder uses the spinner's
				// default lead time.
				Host.Tap("btnSelectEventNotificationOk");

				Assert.Contains("Wine tasting", Host.Alarms.Select(a => a.Operation.Intent.GetStringExtra("title")));
				Assert.DoesNotContain("Jazz night", Host.Alarms.Select(a => a.Operation.Intent.GetStringExtra("title")));
			}
		}

		/// <summary>
		/// A new alert is posted to the scheduled-alert service, and SchedDate is moved an hour
		/// back so the next launch checks again. The next launch must schedule only Tasting menu
		/// and raise SchedID to 2. A further launch with nothing new must keep SchedID at 2 and
		/// must not kill the app.
		/// </summary>
		[Fact]
		public void ScheduledAlertsComeOnlyAfterTheLastIdSeenAndNoneNewIsNoFault()
		{
			using (var app = new AppHost())
			{
				app.Launch();
				new WebClient().UploadString("http://services.rewardhub.example/vanity/1.0/sched",
					"{\"Title\":\"Tasting menu\",\"Message\":\"Tonight only\",\"ScheduledDate\":\"2027-02-01T17:00:00Z\"}");
				Cymetra.Settings.SetString("SchedDate", DateTime.Now.AddHours(-1).ToString());	// the last check was over 30 minutes ago
				// ToList takes a snapshot of the alarms before each one is fired.
				Host.Alarms.ToList().ForEach(a => Host.FireAlarm(a));	// the first alerts went off

				app.Launch();
				// Comparing against a one-element array requires Tasting menu to be the only
				// alarm, so the alert that was already seen is not scheduled again.
				Assert.Equal(new[] { "Tasting menu" }, Host.Alarms.Select(a => a.Operation.Intent.GetStringExtra("title")));
				Assert.Equal(2, Cymetra.Settings.GetInt("SchedID", 0));

				Cymetra.Settings.SetString("SchedDate", DateTime.Now.AddHours(-1).ToString());
				app.Launch();
				Assert.False(Host.Killed);
				Assert.Equal(2, Cymetra.Settings.GetInt("SchedID", 0));
			}
		}
	}
}
