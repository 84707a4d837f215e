/*
 * Plain data types that carry Google Calendar data between the API and the wizard and timeline:
 * the account's calendars as offered for choosing, a calendar with its events, and each event cut
 * down from the API's Event. FromGoogleEvent turns an API event into a CalendarEvent. Convert
 * turns a calendar's HTML colour string into the ARGB int that a CalendarGroup's Color holds.
 */
using System;
using System.Drawing;
using Google.Apis.Calendar.v3.Data;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>A calendar of the account, as the wizard lists it.</summary>
    public class GoogleCalendarListItem
    {
        public string Id { get; set; }

        public string Summary { get; set; }

        public string Description { get; set; }

        public string BackgroundColor { get; set; }

        public bool IsChecked { get; set; }
    }

    /// <summary>A calendar and its events.</summary>
    public class CalendarGroup
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public int Color { get; set; }

        public CalendarEvent[] CalendarEvents { get; set; }
    }

    public class CalendarEvent
    {
        public string Id { get; set; }

        public string Summary { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public bool IsAllDay { get; set; }

        public bool IsDeleted { get; set; }

        /// <summary>
        /// An all-day event carries only Start.Date, a yyyy-mm-dd day, so Start and End fall back
        /// to parsing that day at midnight, and IsAllDay is true exactly when Start.DateTime is
        /// null. A status of "cancelled" marks the event deleted instead of dropping it. When both
        /// DateTime and Date are null, DateTime.Parse throws.
        /// </summary>
        public static CalendarEvent FromGoogleEvent(Event e) => new CalendarEvent
        {
            Id = e.Id,
            Summary = e.Summary,
            Start = e.Start.DateTime ?? DateTime.Parse(e.Start.Date),
            End = e.End.DateTime ?? DateTime.Parse(e.End.Date),
            IsAllDay = e.Start.DateTime == null,
            IsDeleted = e.Status == "cancelled",
        };
    }

    /// <summary>
    /// ColorTranslator.FromHtml reads a six-digit hex string as an opaque colour. ToArgb then puts
    /// FF in the alpha byte, so the resulting int is negative.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>A calendar colour such as "#a47ae2" as the ARGB int that groups keep.</summary>
        public static int Convert(this string color) => ColorTranslator.FromHtml(color).ToArgb();
    }
}
