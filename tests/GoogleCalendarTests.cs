/*
 * Exercises the Google Calendar plug-in as loaded into a fresh PluginHost for each test: what it
 * registers, the service's event query, how the wizard reports a failed sign-in, and how a
 * timeline's settings survive a trip through TextData. Sign-in state lives in files under
 * GoogleCalendarLoaderPlugin.KeyPath. SignIn fills that folder with a token through Google's
 * FileDataStore, and SpoilSignIn overwrites the token with text that cannot be parsed. Wizard
 * steps finish asynchronously, so the tests wait for a PropertyChanged notice through Step before
 * asserting.
 */
using System;
using System.Collections.Generic;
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
using Oblatix.ManicTime.Client.Views;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Shared.Plugins;
using Xunit;

public class GoogleCalendarTests
{
    private const string Type = "ManicTime/GoogleCalendar";

    private readonly PluginHost _host = TestPlugins.Load();

    /// <summary>
    /// Field initializers run before this body, so the host is already loaded when the variable is
    /// set; the setting only affects code that reads it afterwards.
    /// </summary>
    public GoogleCalendarTests() => Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_DATA", Path.GetFullPath("account.json"));

    private GoogleCalendarTimeline CreateTimeline() => (GoogleCalendarTimeline)_host.GetInstance<ITimelineFactory>().Create(Type, "ManicTime/Generic/Group");

    private AddGoogleCalendarTimelineViewModel Wizard(GoogleCalendarTimeline edited)
    {
        // The registry is cast to its concrete type to reach the wizard factories keyed by
        // timeline type; the tests pass null when no timeline is being edited.
        var wizard = ((SourceTypeRegistry)_host.GetInstance<ISourceTypeRegistry>()).AddTimelineViewModelFactories[Type]();
        wizard.State = new TimelineEditorWizardState { Timeline = edited };
        return (AddGoogleCalendarTimelineViewModel)wizard;
    }

    /// <summary>Spoils the user's stored sign-in, so that signing in fails.</summary>
    private static void SpoilSignIn(string user) => File.WriteAllText(Path.Combine(GoogleCalendarLoaderPlugin.KeyPath, typeof(TokenResponse).FullName + "-" + user), "{");

    /// <summary>
    /// FileDataStore names each entry after the stored type's full name, a dash and the key, which
    /// is the file that SpoilSignIn overwrites; true makes KeyPath a full path rather than one
    /// under the user's application data.
    /// </summary>
    private static Task SignIn(string user) => new FileDataStore(GoogleCalendarLoaderPlugin.KeyPath, true).StoreAsync(user, new TokenResponse { AccessToken = "a", RefreshToken = "r" });

    /// <summary>Takes a step of the wizard, and waits (ten seconds at most) until it tells of a change of that property.</summary>
    private static Task Step(AddGoogleCalendarTimelineViewModel wizard, string property, Action step)
    {
        var told = new TaskCompletionSource<bool>();
        // Subscribing before the step catches a notice raised while the step runs, and
        // TrySetResult ignores later notices of the same property.
        wizard.PropertyChanged += (s, e) => { if (e.PropertyName == property) told.TrySetResult(true); };
        step();
        // WhenAny never faults on timeout: after ten seconds the returned task simply completes,
        // and the assertions that follow decide the test.
        return Task.WhenAny(told.Task, Task.Delay(10000));
    }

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
        await SignIn(User.CurrentUser);
        var service = _host.GetInstance<GoogleCalendarService>();

        var groups = await service.GetCalendarEvents(User.CurrentUser, new DateTime(2026, 12, 1), new DateTime(2026, 12, 31), null);

        Assert.Equal(new[] { "Me", "Team" }, groups.Select(g => g.Title));
        // unchecked lets a hexadecimal constant with its top bit set be compared as the signed int
        // that Color holds.
        Assert.Equal(unchecked((int)0xFFA47AE2), groups[0].Color);
        // A deleted event is still returned, flagged, rather than dropped.
        Assert.Equal(new[] { ("m1", false), ("m2", true) }, groups[0].CalendarEvents.Select(e => (e.Id, e.IsDeleted)));
        Assert.True(groups[1].CalendarEvents.Single().IsAllDay);

        // With a list instead of null, only the groups of the listed calendars come back.
        groups = await service.GetCalendarEvents(User.CurrentUser, new DateTime(2026, 12, 1), new DateTime(2026, 12, 31), new[] { "team@example.com", "holidays@example.com" });

        Assert.Equal(new[] { "Team" }, groups.Select(g => g.Title));
    }

    [Fact]
    public async Task AuthorizingReportsAFailedSignInOnceAndClearsItOnRetry()
    {
        var wizard = Wizard(null);
        var errors = new List<Exception>();
        // Every change of Error is recorded, so the list shows how often an error was reported,
        // not just its last value.
        wizard.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(wizard.Error)) errors.Add(wizard.Error); };
        SpoilSignIn(User.CurrentUser);

        await Step(wizard, nameof(wizard.ConnectionSuccessful), () => wizard.AuthorizeCommand.Execute(null));

        Assert.False(wizard.ConnectionSuccessful);
        Assert.NotNull(Assert.Single(errors));

        await SignIn(User.CurrentUser);
        await Step(wizard, nameof(wizard.ConnectionSuccessful), () => wizard.AuthorizeCommand.Execute(null));

        Assert.Null(errors[1]); // the calendar list's colours that come next need WPF: on Windows the wizard shows success
    }

    [Fact]
    public async Task EditingShowsTheErrorWhenSignInFails()
    {
        var timeline = CreateTimeline();
        // The key names the user whose stored sign-in the edit wizard reads when its view loads.
        timeline.TimelineKey = "someone";
        SpoilSignIn("someone");
        var wizard = Wizard(timeline);

        await Step(wizard, nameof(wizard.Error), () => wizard.OnViewLoaded(false));

        Assert.NotNull(wizard.Error);
    }

    [Fact]
    public void TimelineKeepsItsSettingsInTextData()
    {
        var timeline = CreateTimeline();
        timeline.TimelineKey = "someone";
        timeline.CalendarsToShow = new[] { "me@example.com", "team@example.com" };
        var copy = CreateTimeline();
        // Only TextData is copied, so the fresh timeline can give back the key and calendars only
        // if both are kept in it.
        copy.TextData = timeline.TextData;

        Assert.Equal("someone", copy.TimelineKey);
        Assert.Equal(timeline.CalendarsToShow, copy.CalendarsToShow);
    }
}
