// Stand-in for Java.Util, Java.Util.Regex, Java.Util.Zip and Java.Text (no Java VM here): the Java shapes over .NET's calendar, regex and zip.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;

namespace Java.Util
{
	public enum CalendarField
	{
		Year = 1,
		Month = 2,
		DayOfMonth = 5,
		DayOfWeek = 7,
	}

	public class TimeZone : Java.Lang.Object
	{
		TimeZone(TimeZoneInfo info)
		{
			Info = info;
		}

		internal TimeZoneInfo Info { get; private set; }

		public static TimeZone Default
		{
			get { return new TimeZone(TimeZoneInfo.Local); }
		}
	}

	public class Locale : Java.Lang.Object
	{
		Locale()
		{
		}

		public static readonly Locale Us = new Locale();
	}

	/// <summary>A Gregorian calendar: months count from 0, days of the week from 1 (Sunday), as in Java.</summary>
	public class Calendar : Java.Lang.Object
	{
		DateTime m_time;

		Calendar(DateTime time)
		{
			m_time = time;
		}

		public static Calendar GetInstance(TimeZone zone, Locale locale)
		{
			// The locale is ignored here, whereas Java's Calendar takes week rules such as the
			// first day of the week from it.
			return new Calendar(TimeZoneInfo.ConvertTime(DateTime.UtcNow, zone.Info));
		}

		public Java.Lang.Object Clone()
		{
			return new Calendar(m_time);
		}

		public int Get(CalendarField field)
		{
			switch (field)
			{
				case CalendarField.Year: return m_time.Year;
				case CalendarField.Month: return m_time.Month - 1;
				case CalendarField.DayOfMonth: return m_time.Day;
				case CalendarField.DayOfWeek: return (int)m_time.DayOfWeek + 1;
				// Other fields throw here, unlike Java's Calendar, which supports every field
				// constant.
				default: throw new ArgumentOutOfRangeException("field");
			}
		}

		public void Set(CalendarField field, int value)
		{
			switch (field)
			{
				case CalendarField.DayOfMonth: m_time = m_time.AddDays(value - m_time.Day); break;
				default: throw new ArgumentOutOfRangeException("field");
			}
		}

		public void Add(CalendarField field, int amount)
		{
			switch (field)
			{
				case CalendarField.Month: m_time = m_time.AddMonths(amount); break;
				default: throw new ArgumentOutOfRangeException("field");
			}
		}

		public int GetActualMinimum(CalendarField field)
		{
			switch (field)
			{
				case CalendarField.DayOfMonth: return 1;
				default: throw new ArgumentOutOfRangeException("field");
			}
		}

		public int GetActualMaximum(CalendarField field)
		{
			switch (field)
			{
				case CalendarField.DayOfMonth: return DateTime.DaysInMonth(m_time.Year, m_time.Month);
				default: throw new ArgumentOutOfRangeException("field");
			}
		}
	}
}

namespace Java.Util.Regex
{
	public sealed class Pattern : Java.Lang.Object
	{
		readonly System.Text.RegularExpressions.Regex m_regex;

		Pattern(string regex)
		{
			m_regex = new System.Text.RegularExpressions.Regex(regex);
		}

		public static Pattern Compile(string regex)
		{
			return new Pattern(regex);
		}

		public Matcher Matcher(string input)
		{
			return new Matcher(m_regex, input);
		}
	}

	public sealed class Matcher : Java.Lang.Object
	{
		readonly System.Text.RegularExpressions.Regex m_regex;
		readonly string m_input;

		internal Matcher(System.Text.RegularExpressions.Regex regex, string input)
		{
			m_regex = regex;
			m_input = input;
		}

		/// <summary>Whether the whole input matches.</summary>
		public bool Matches()
		{
			return new System.Text.RegularExpressions.Regex(@"\A(?:" + m_regex + @")\z").IsMatch(m_input);
		}
	}
}

namespace Java.Util.Zip
{
	public class ZipEntry : Java.Lang.Object
	{
		internal ZipEntry(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public bool IsDirectory
		{
			get { return Name.EndsWith("/"); }
		}
	}

	public class ZipFile : Java.Lang.Object
	{
		readonly string m_name;

		public ZipFile(string name)
		{
			// Java's ZipFile opens the archive in its constructor and throws there for a missing
			// or bad file; this stub keeps only the name, so such errors surface in Size.
			m_name = name;
		}

		/// <summary>The number of entries.</summary>
		public int Size()
		{
			using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(m_name))
				return archive.Entries.Count;
		}
	}

	/// <summary>Reads the entries of a zip one after the other.</summary>
	public class ZipInputStream : Java.Lang.Object
	{
		readonly ZipArchive m_archive;
		int m_next;
		Stream m_entry;

		public ZipInputStream(Stream input)
		{
			// The last argument leaves the input open, so Close does not close it, unlike Java's
			// ZipInputStream.close, which closes the wrapped stream.
			m_archive = new ZipArchive(input, ZipArchiveMode.Read, true);
		}

		public ZipEntry NextEntry
		{
			get
			{
				CloseEntry();
				if (m_next >= m_archive.Entries.Count)
					return null;
				ZipArchiveEntry entry = m_archive.Entries[m_next++];
				if (!entry.FullName.EndsWith("/"))
					m_entry = entry.Open();
				return new ZipEntry(entry.FullName);
			}
		}

		/// <summary>Reads from the current entry; -1 at its end.</summary>
		public int Read(byte[] buffer, int byteOffset, int byteCount)
		{
			if (m_entry == null)
				return -1;
			int count = m_entry.Read(buffer, byteOffset, byteCount);
			return count == 0 ? -1 : count;
		}

		void CloseEntry()
		{
			if (m_entry != null)
			{
				m_entry.Dispose();
				m_entry = null;
			}
		}

		public void Close()
		{
			CloseEntry();
			m_archive.Dispose();
		}
	}
}

namespace Java.Text
{
	public class DateFormatSymbols : Java.Lang.Object
	{
		/// <summary>The month names of the current culture (13 entries, the last empty, as in Java).</summary>
		public string[] GetMonths()
		{
			return CultureInfo.CurrentCulture.DateTimeFormat.MonthNames;
		}
	}
}
