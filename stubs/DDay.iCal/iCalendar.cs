// Stands in for DDay.iCal, which NuGet does not serve (and Ical.Net does not restore for net48):
// just what the Outlook.com importer calls. It reads a calendar's VEVENTs with times in UTC, in
// local time (a TZID is read as this machine's local time too) and all-day dates. It does not expand
// recurrence rules (a recurring event gives only its first occurrence), nor a DURATION.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace DDay.iCal
{
    public class iCalendar
    {
        private readonly List<Event> _events = new List<Event>();

        /// <summary>Reads the calendar at an http or file address.</summary>
        public static iCalendar LoadFromUri(Uri uri)
        {
            var text = new WebClient { Encoding = Encoding.UTF8 }.DownloadString(uri);
            var calendar = new iCalendar();
            Event e = null;
            foreach (var line in Regex.Split(Regex.Replace(text, @"\r?\n[ \t]", ""), @"\r?\n"))
            {
                var colon = line.IndexOf(':');
                if (colon < 0)
                    continue;
                var name = line.Substring(0, colon).Split(';')[0].ToUpperInvariant();
                var value = line.Substring(colon + 1);
                if (name == "BEGIN" && value == "VEVENT")
                    e = new Event();
                else if (e == null)
                    continue;
                else if (name == "END" && value == "VEVENT")
                {
                    e.End = e.End ?? new iCalDateTime(e.IsAllDay ? e.Start.Local.AddDays(1) : e.Start.Local);
                    calendar._events.Add(e);
                    e = null;
                }
                else if (name == "SUMMARY")
                    e.Summary = Unescape(value);
                else if (name == "LOCATION")
                    e.Location = Unescape(value);
                else if (name == "CATEGORIES")
                    e.Categories.AddRange(Regex.Split(value, @"(?<!\\),").Select(Unescape));
                else if (name == "DTSTART")
                {
                    e.Start = ParseDateTime(value);
                    e.IsAllDay = value.Length == 8;
                }
                else if (name == "DTEND")
                    e.End = ParseDateTime(value);
            }
            return calendar;
        }

        /// <summary>Each event that overlaps the range.</summary>
        public IList<Occurrence> GetOccurrences(DateTime from, DateTime to) =>
            _events.Where(e => e.Start.Local < to && e.End.Local > from).Select(e => new Occurrence(e, new Period(e.Start, e.End))).ToList();

        private static iCalDateTime ParseDateTime(string value)
        {
            var time = DateTime.ParseExact(value.TrimEnd('Z'), new[] { "yyyyMMdd'T'HHmmss", "yyyyMMdd" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
            return new iCalDateTime(value.EndsWith("Z") ? DateTime.SpecifyKind(time, DateTimeKind.Utc).ToLocalTime() : DateTime.SpecifyKind(time, DateTimeKind.Local));
        }

        private static string Unescape(string value) => Regex.Replace(value, @"\\(.)", m => m.Groups[1].Value == "n" || m.Groups[1].Value == "N" ? "\n" : m.Groups[1].Value);
    }

    public class Event
    {
        public string Summary { get; set; }

        public string Location { get; set; }

        public List<string> Categories { get; } = new List<string>();

        public bool IsAllDay { get; set; }

        public iCalDateTime Start { get; set; }

        public iCalDateTime End { get; set; }
    }

    public class iCalDateTime
    {
        public iCalDateTime(DateTime local)
        {
            Local = local;
        }

        /// <summary>The time in this machine's local time.</summary>
        public DateTime Local { get; }
    }

    public class Period
    {
        public Period(iCalDateTime startTime, iCalDateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public iCalDateTime StartTime { get; }

        public iCalDateTime EndTime { get; }
    }

    public class Occurrence
    {
        public Occurrence(Event source, Period period)
        {
            Source = source;
            Period = period;
        }

        public Event Source { get; }

        public Period Period { get; }
    }
}
