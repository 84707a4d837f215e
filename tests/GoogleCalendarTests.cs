using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using App.Instances;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using Oblatix.ManicTime.Client.ActivityTimelines;
using Oblatix.ManicTime.Client.Plugins;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Shared.Plugins;
using Xunit;

public class GoogleCalendarTests
{
    private const string Type = "ManicTime/GoogleCalendar";

    private readonly PluginHost _host = TestPlugins.Load();

    private GoogleCalendarTimeline CreateTimeline() => (GoogleCalendarTimeline)_host.GetInstance<ITimelineFactory>().Create(Type, "ManicTime/Generic/Group");

    [Fact]
    public void LoadingRegistersTheServiceTheTypesAndTheWizard()
    {
        var sources = (SourceTypeRegistry)_host.GetInstance<ISourceTypeRegistry>();

        Assert.NotNull(_host.GetInstance<GoogleCalendarService>());
        Assert.Equal("Google Calendar", ((TimelineTypeRegistry)_host.GetInstance<ITimelineTypeRegistry>()).TimelineTypes[Type].GetDefaultDisplayName());
        Assert.Equal("Google Calendar", CreateTimeline().DisplayName);
        Assert.Equal(WebTopics.HelpAddGoogleTimeline, sources.SourceTypes[Type].HelpTopic);
        Assert.IsType<AddGoogleCalendarTimelineViewModel>(sources.AddTimelineViewModelFactories[Type]());
    }

    [Fact]
    public async Task GetCalendarEventsGivesTheSelectedCalendarsEventsInTheRange()
    {
        Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_DATA", Path.GetFullPath("account.json"));
        await new FileDataStore(GoogleCalendarLoaderPlugin.KeyPath, true).StoreAsync(User.CurrentUser, new TokenResponse { AccessToken = "a", RefreshToken = "r" });
        var service = _host.GetInstance<GoogleCalendarService>();

        var groups = await service.GetCalendarEvents(User.CurrentUser, new DateTime(2026, 12, 1), new DateTime(2026, 12, 31), null);

        Assert.Equal(new[] { "Me", "Team" }, groups.Select(g => g.Title));
        Assert.Equal(unchecked((int)0xFFA47AE2), groups[0].Color);
        Assert.Equal(new[] { ("m1", false), ("m2", true) }, groups[0].CalendarEvents.Select(e => (e.Id, e.IsDeleted)));
        Assert.True(groups[1].CalendarEvents.Single().IsAllDay);

        groups = await service.GetCalendarEvents(User.CurrentUser, new DateTime(2026, 12, 1), new DateTime(2026, 12, 31), new[] { "team@example.com", "holidays@example.com" });

        Assert.Equal(new[] { "Team" }, groups.Select(g => g.Title));
    }

    [Fact]
    public void TimelineKeepsItsSettingsInTextData()
    {
        var timeline = CreateTimeline();
        timeline.TimelineKey = "someone";
        timeline.CalendarsToShow = new[] { "me@example.com", "team@example.com" };
        var copy = CreateTimeline();
        copy.TextData = timeline.TextData;

        Assert.Equal("someone", copy.TimelineKey);
        Assert.Equal(timeline.CalendarsToShow, copy.CalendarsToShow);
    }
}
