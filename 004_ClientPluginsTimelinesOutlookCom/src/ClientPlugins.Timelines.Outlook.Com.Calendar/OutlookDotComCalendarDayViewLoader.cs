/*
 * Loads calendar events for the day view on a worker thread. It calls
 * OutlookDotComCalendarImporter.GetEvents once per timeline and reports each timeline's result
 * through the callback separately. A failure for one timeline is reported as a null result with
 * its exception, and the loop goes on to the next timeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Client.Views.DayView;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookDotComCalendar
{
	public class OutlookDotComCalendarDayViewLoader : IDayViewLoader
	{
		private readonly ITimelineEntityFactory _timelineEntityFactory;

		public OutlookDotComCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory)
		{
			_timelineEntityFactory = timelineEntityFactory;
		}

		public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
		{
			// The callback runs on the worker thread, once for each timeline rather than once for
			// the whole set.
			ThreadHelper.QueueUserWorkItem(() =>
			{
				try
				{
					foreach (var timeline in timelinesWithTimestamps.Keys)
					{
						try
						{
							// Each result holds the fetched events, an empty folder array and
							// null. If this callback throws, the inner catch reports the same
							// timeline again with a null result.
							onLoadComplete(new[] { timeline }.ToDictionary(t => t, t => new DayViewLoadResult(
								OutlookDotComCalendarImporter.GetEvents(((OutlookDotComCalendarTimeline)t).OutlookDotComCalendars,
								() => _timelineEntityFactory.Create<Oblatix.ManicTime.Plugins.Groups.Group>(timeline),
								() => _timelineEntityFactory.Create<Oblatix.ManicTime.Plugins.Activities.Activity>(timeline),
								fromLocalTime, toLocalTime),
								new Oblatix.ManicTime.Plugins.Folders.Folder[] { }, null)), null);
						}
						catch (Exception ex)
						{
							onLoadComplete(new[] { timeline }.ToDictionary(t => t, t => (DayViewLoadResult)null), ex);
						}
					}
				}
				catch (Exception ex)
				{
					// Reached when something outside the per-timeline try throws, such as the
					// callback inside the inner catch. Every timeline, including ones already
					// reported, then gets a null result with this exception.
					onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult)null), ex);
				}
			});
		}
	}
}
