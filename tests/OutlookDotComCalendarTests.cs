/*
 * Exercises the Outlook.com calendar plug-in against calendars written as local files. For each
 * calendar, Calendar writes an iCalendar file and an Atom feed titled with the calendar's name,
 * and the .ics file's URI serves as the calendar URL. Timeline builds a timeline from such URLs.
 * LoadDayView drives the registered day view loader, which answers through a callback, and turns
 * that answer into a task. The tests check registration, the day view's grouping and clipping,
 * error handling, search by day and persistence in TextData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ClientPlugins.Timelines.OutlookDotComCalendar;
using ClientPlugins.Timelines.OutlookDotComCalendar.Wizard;
using Oblatix.ManicTime.Client.ActivityTimelines;
using Oblatix.ManicTime.Client.Plugins;
using Oblatix.ManicTime.Client.Views.DayView;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Common.Plugins.Timelines.Generic.GenericSingleGroup;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.Plugins;
using Xunit;

public class OutlookDotComCalendarTests
{
    private const string Type = OutlookDotComCalendarLoaderPlugin.TimelineTypeName;

    private readonly PluginHost _host = TestPlugins.Load();

    /// <summary>
    /// Three events: a timed one from 8:30 to 9:30, an all-day one marked by VALUE=DATE, and one a
    /// week later that falls outside the ranges the tests load.
    /// </summary>
    private readonly string _work = Calendar("work",
        "SUMMARY:Standup\r\nLOCATION:Room 1\r\nCATEGORIES:Blue,Daily\r\nDTSTART:20261214T083000\r\nDTEND:20261214T093000",
        "SUMMARY:Holiday\r\nDTSTART;VALUE=DATE:20261214\r\nDTEND;VALUE=DATE:20261215",
        "SUMMARY:Next week\r\nDTSTART:20261221T100000\r\nDTEND:20261221T110000");

    private readonly string _team = Calendar("team", "SUMMARY:Lunch\r\nDTSTART:20261214T120000\r\nDTEND:20261214T130000");

    /// <summary>A published calendar of these events, and its feed.</summary>
    private static string Calendar(string name, params string[] events)
    {
        // A new Guid in the base name keeps the files of different tests apart in the shared
        // folder.
        var file = Guid.NewGuid() + name;
        TestPlugins.WriteFile(file + ".xml", $"<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>{name}</title></feed>");
        // Each event's lines are wrapped in a VEVENT block with CRLF line ends, all inside one
        // VCALENDAR.
        return TestPlugins.WriteFile(file + ".ics", $"BEGIN:VCALENDAR\r\n{string.Concat(events.Select(e => $"BEGIN:VEVENT\r\n{e}\r\nEND:VEVENT\r\n"))}END:VCALENDAR\r\n");
    }

    private OutlookDotComCalendarTimeline Timeline(params string[] urls)
    {
        var timeline = (OutlookDotComCalendarTimeline)_host.GetInstance<ITimelineFactory>().Create(Type, "ManicTime/Generic/Group");
        // Each calendar takes its name from the importer and the colour i + 1, so the first URL
        // gets colour 1, which the day view test expects on its group.
        timeline.OutlookDotComCalendars = urls.Select((url, i) => new OutlookDotComCalendar { URL = url, Name = OutlookDotComCalendarImporter.GetCalendarName(url), Color = i + 1 }).ToList();
        return timeline;
    }

    private Task<(DayViewLoadResult, Exception)> LoadDayView(Timeline timeline, DateTime from, DateTime to)
    {
        // The callback gets results for every timeline, so only this timeline's entry is kept,
        // together with the error.
        var loaded = new TaskCompletionSource<(DayViewLoadResult, Exception)>();
        ((SourceTypeRegistry)_host.GetInstance<ISourceTypeRegistry>()).DayViewLoaders[Type].BeginLoad(
            new Dictionary<Timeline, object> { { timeline, null } }, from, to, (results, e) => loaded.SetResult((results[timeline], e)));
        return loaded.Task;
    }

    [Fact]
    public void LoadingRegistersTheTimelineAndSourceTypesAndTheirParts()
    {
        var timelines = (TimelineTypeRegistry)_host.GetInstance<ITimelineTypeRegistry>();
        var sources = (SourceTypeRegistry)_host.GetInstance<ISourceTypeRegistry>();
        var timeline = _host.GetInstance<ITimelineFactory>().Create(Type, "ManicTime/Generic/Group");

        Assert.Equal("Outlook.com calendar", timelines.TimelineTypes[Type].GetDefaultDisplayName());
        Assert.Equal("Outlook.com calendar", timeline.DisplayName);
        Assert.IsType<GenericSingleGroupActivity>(_host.GetInstance<ITimelineEntityFactory>().Create<Activity>(timeline));
        Assert.Equal("Outlook.com calendar", sources.SourceTypes[Type].DisplayName);
        Assert.Equal("Shows the events of published Outlook.com calendars.", sources.SourceTypes[Type].Description);
        Assert.Equal(WebTopics.HelpAddOutlookDotComTimeline, sources.SourceTypes[Type].HelpTopic);
        Assert.EndsWith(";component/Images/OutlookDotCom.png", sources.SourceTypes[Type].Icon32Path);
        Assert.IsType<OutlookDotComCalendarDayViewLoader>(sources.DayViewLoaders[Type]);
        Assert.IsType<OutlookDotComCalendarActivityFetcher>(sources.ActivityFetchers[Type]);
        Assert.IsType<AddOutlookDotComCalendarSourceTimelineViewModel>(sources.AddTimelineViewModelFactories[Type]());
    }

    [Fact]
    public async Task DayViewShowsEachCalendarsEventsInItsGroupCutToTheRange()
    {
        var from = new DateTime(2026, 12, 14, 9, 0, 0);
        // The range runs 15 hours from 9:00 to midnight. It cuts the 8:30 standup to 9:00-9:30 and
        // the all-day event to 9:00-24:00, places lunch at 12:00 (from plus 3 hours), and leaves
        // out the event a week later.
        var (result, error) = await LoadDayView(Timeline(_work, _team), from, from.AddHours(15));

        Assert.Null(error);
        var activities = result.Activities.ToDictionary(a => a.DisplayName);
        // Display names join the summary, the location in parentheses and the categories in
        // brackets.
        Assert.Equal(new[] { "Standup (Room 1) [Blue, Daily]", "Holiday", "Lunch" }, activities.Keys);

        var standup = activities["Standup (Room 1) [Blue, Daily]"];
        Assert.Equal((from, from.AddMinutes(30), true), (standup.StartTime, standup.EndTime, standup.IsActive));
        // The group takes its name from the calendar, its colour from the timeline's list and its
        // source id from the URL.
        Assert.Equal(("work", 1, _work), (standup.Group.DisplayName, standup.Group.Color, standup.Group.SourceId));

        var holiday = activities["Holiday"];
        Assert.Equal((from, from.AddHours(15), false), (holiday.StartTime, holiday.EndTime, holiday.IsActive));

        var lunch = activities["Lunch"];
        Assert.Equal(from.AddHours(3), lunch.StartTime);
        Assert.Equal("team", lunch.Group.DisplayName);
    }

    [Fact]
    public async Task DayViewGivesNoResultAndTheErrorForACalendarThatCantBeRead()
    {
        var timeline = Timeline(_team, _work);
        File.Delete(new Uri(_work).LocalPath);

        var (result, error) = await LoadDayView(timeline, DateTime.Today, DateTime.Today.AddDays(1));

        // One unreadable calendar is enough for the whole load to give no result, only the error,
        // even though the other calendar can be read.
        Assert.Null(result);
        Assert.IsType<WebException>(error);
    }

    [Fact]
    public void SearchGivesTheEventsOfTheDays()
    {
        // The fetcher takes its range as whole days since DateTime's zero, found by dividing ticks
        // by the ticks in a day; the same number as start and end asks for that one day.
        var day = (int)(new DateTime(2026, 12, 14).Ticks / TimeSpan.TicksPerDay);
        var fetcher = ((SourceTypeRegistry)_host.GetInstance<ISourceTypeRegistry>()).ActivityFetchers[Type];
        var activities = fetcher.Enumerate(new Timeline[] { Timeline(_work) }, day, day, null, false).ToArray();

        Assert.Equal(new[] { "Standup (Room 1) [Blue, Daily]", "Holiday" }, activities.Select(a => a.DisplayName));
        // Unlike the day view, search does not cut events to the range: the standup keeps its 8:30
        // start and the all-day event runs to the next midnight.
        Assert.Equal(new DateTime(2026, 12, 14, 8, 30, 0), activities[0].StartTime);
        Assert.Equal(new DateTime(2026, 12, 15), activities[1].EndTime);

        // A three-day range around the day still gives the all-day event once, with the same
        // bounds.
        var holiday = fetcher.Enumerate(new Timeline[] { Timeline(_work) }, day - 1, day + 1, null, false).Single(a => a.DisplayName == "Holiday");
        Assert.Equal((new DateTime(2026, 12, 14), new DateTime(2026, 12, 15)), (holiday.StartTime, holiday.EndTime));
    }

    [Fact]
    public void TimelineKeepsItsCalendarsInTextData()
    {
        var timeline = Timeline(_work, _team);
        var copy = _host.GetInstance<ITimelineFactory>().Create(Type, "ManicTime/Generic/Group");
        // Only TextData passes to the fresh timeline, so each calendar's URL, name and colour must
        // be kept in it.
        copy.TextData = timeline.TextData;

        Assert.Equal(timeline.OutlookDotComCalendars.Select(c => (c.URL, c.Name, c.Color)),
            ((OutlookDotComCalendarTimeline)copy).OutlookDotComCalendars.Select(c => (c.URL, c.Name, c.Color)));
    }
}
