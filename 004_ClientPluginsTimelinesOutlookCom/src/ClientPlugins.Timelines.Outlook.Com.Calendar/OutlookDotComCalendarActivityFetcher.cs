/*
 * Supplies activities for a set of calendar timelines by asking
 * OutlookDotComCalendarImporter.GetEvents for each timeline's stored calendar list and joining the
 * results into one sequence.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Client.Plugins;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared;
using ManicTime.Client;

namespace ClientPlugins.Timelines.OutlookDotComCalendar
{
  public class OutlookDotComCalendarActivityFetcher : IActivityFetcher
  {
    private readonly ITimelineEntityFactory _timelineEntityFactory;

    public OutlookDotComCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory)
    {
      _timelineEntityFactory = timelineEntityFactory;
    }

    #region Implementation of IActivityFetcher

    /// <summary>
    /// Each timeline is cast to OutlookDotComCalendarTimeline, so any other timeline type throws
    /// InvalidCastException. Group and activity objects come from the entity factory bound to that
    /// timeline. The upper bound is built from endDate + 1, so endDate itself lies inside the
    /// range. SelectMany is lazy, so no events are fetched until the result is enumerated.
    /// </summary>
    public IEnumerable<Activity> Enumerate(Timeline[] timelines, int startDate, int endDate, string query, bool matchAdditionalData)
    {
      return timelines.SelectMany(timeline => OutlookDotComCalendarImporter.GetEvents(((OutlookDotComCalendarTimeline) timeline).OutlookDotComCalendars, 
        () => _timelineEntityFactory.Create<Oblatix.ManicTime.Plugins.Groups.Group>(timeline),
        () => _timelineEntityFactory.Create<Activity>(timeline), startDate.AsStartDateTime(), (endDate + 1).AsStartDateTime()));
    }

    #endregion
  }
}
