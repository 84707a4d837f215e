using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Client.Plugins.AtomFeed;
using Oblatix.ManicTime.Common.Core.Activities;
using Oblatix.ManicTime.Common.Http;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Shared.Xml;

namespace ClientPlugins.Timelines.OutlookDotComCalendar
{
	public static class OutlookDotComCalendarImporter
	{
		/// <summary>
		/// Each calendar gets its own group, whose SourceId is the calendar's URL. The activities
		/// of all calendars come back in one array, and if one source fails, the whole call fails.
		/// </summary>
		public static Activity[] GetEvents(IEnumerable<OutlookDotComCalendar> calendars, Func<Oblatix.ManicTime.Plugins.Groups.Group> createGroup, Func<Activity> createActivity, DateTime from, DateTime to)
		{
			return calendars.SelectMany(c => 
			{
		    var g = createGroup();
		    g.DisplayName = c.Name;
		    g.Color = c.Color;
		    g.SourceId = c.URL;

				return GetEventsFromOneSource(c.URL, g, createActivity, from, to);
			}).ToArray();
		}

    private static Activity[] GetEventsFromOneSource(string url, Oblatix.ManicTime.Plugins.Groups.Group group, Func<Activity> createActivity, DateTime from, DateTime to)
    {
      // The .ics file is downloaded again on every call.
      var iCal = DDay.iCal.iCalendar.LoadFromUri(new Uri(url));

      // Recurring events are expanded here, one occurrence per instance in the range.
      var occurrences = iCal.GetOccurrences(from, to);

      var index = 0;

      var activities = new List<Activity>();
      foreach (var occurrence in occurrences)
      {
        var e = occurrence.Source as DDay.iCal.Event;

        var activity = createActivity();
        // The id is the occurrence's position and restarts at 0 for each calendar, so it is unique
        // only within a group and shifts when events are added or removed.
        activity.SourceId = (index++).ToString();

        // E.g. "Standup", location "Room 2", categories Work and Team gives "Standup (Room 2)
        // [Work, Team]".
        activity.DisplayName = e.Summary + (!string.IsNullOrEmpty(e.Location) ? $" ({e.Location})" : "") +
            (e.Categories != null && e.Categories.Count > 0 ? $" [{string.Join(", ", e.Categories)}]" : "");

        // Keeps the bare summary, without location or categories.
        activity.AdditionalData = e.Summary;

        activity.Group = group;

        // Both kinds are clipped to [from, to], so an event from 23:00 to 01:00 loaded for one day
        // ends at to. All-day events are also marked inactive where the activity allows it.
        if (e.IsAllDay)
        {
          activity.StartTime = from > occurrence.Period.StartTime.Local.ToLocalTime() ? from : occurrence.Period.StartTime.Local.ToLocalTime();
          activity.EndTime = to < occurrence.Period.EndTime.Local.ToLocalTime() ? to : occurrence.Period.EndTime.Local.ToLocalTime();

          (activity as ICanSetIsActive)?.SetIsActive(false);
        }
        else
        {
          activity.StartTime = from > occurrence.Period.StartTime.Local.ToLocalTime() ? from : occurrence.Period.StartTime.Local.ToLocalTime();
          activity.EndTime = to < occurrence.Period.EndTime.Local.ToLocalTime() ? to : occurrence.Period.EndTime.Local.ToLocalTime();
        }

        activities.Add(activity);
      }

      return activities.ToArray();
    }

		/// <summary>
		/// Every ".ics" in the address becomes ".xml", e.g. ".../basic.ics" reads ".../basic.xml",
		/// and the Atom feed's title is the name.
		/// </summary>
		public static string GetCalendarName(string url)
		{
			var atomUrl = url.Replace(".ics", ".xml");

			var serializer = new MemoryXmlSerializer<FeedDto>();

			FeedDto atomFeed;
			using (var stream = new HttpStream(atomUrl))
			{
				var atomText = stream.GetAllText();

				atomFeed = serializer.Deserialize(atomText);
			}

			return atomFeed.Title;
		}

	}
}
