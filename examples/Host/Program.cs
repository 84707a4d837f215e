// The start: does the host's part through the ManicTime stand-in (stubs/): loads this project's
// plug-ins, then runs the one command given on the command line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using App.Instances;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.OutlookDotComCalendar;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Oblatix.ManicTime.Client.Plugins;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.Plugins;
using Plugins.Skype;

public static class Program
{
    /// <summary>
    /// Printed to standard error with exit code 2 whenever the first argument is not a known
    /// command or the argument count fails that command's guard.
    /// </summary>
    private const string Usage = @"usage: Host.exe COMMAND
  document PROCESS-NAME
  dayview FROM TO CALENDAR-ADDRESS...
  search FROM-DATE TO-DATE CALENDAR-ADDRESS...
  google-events FROM TO [CALENDAR-ID]...";

    public static int Main(string[] args)
    {
        // All three plug-in assemblies are loaded before any instance is requested, so the
        // registry and the services asked for below can come from any of them.
        var host = new PluginHost();
        host.LoadPlugin(typeof(PluginRegistrator).Assembly);
        host.LoadPlugin(typeof(OutlookDotComCalendarLoaderPlugin).Assembly);
        host.LoadPlugin(typeof(GoogleCalendarLoaderPlugin).Assembly);
        // The cast to the concrete registry reaches the DayViewLoaders and ActivityFetchers
        // dictionaries, both keyed by timeline type name.
        var sources = (SourceTypeRegistry)host.GetInstance<ISourceTypeRegistry>();

        // With no arguments FirstOrDefault gives null and falls to default; "dayview" with only
        // FROM and TO (three arguments) fails its guard and also prints usage.
        switch (args.FirstOrDefault())
        {
            case "document" when args.Length == 2:
                // Every registered retriever is asked for the same process, so one output line
                // appears per retriever.
                foreach (var retreiver in host.GetAllInstances<IDocumentRetreiver>())
                {
                    var document = retreiver.GetDocument(new ApplicationInfo { ProcessName = args[1] });
                    Console.WriteLine(document == null ? "no document" : $"{document.DocumentType}: {document.DocumentName} ({document.DocumentGroupName})");
                }
                return 0;
            case "dayview" when args.Length > 3:
                var timeline = CreateTimeline(host, args.Skip(3));
                // The loader reports through a callback, and this completion source turns it into
                // a task; GetResult below blocks until the callback runs and rethrows the error it
                // passed.
                var loaded = new TaskCompletionSource<Activity[]>();
                // The dictionary holds just the one timeline, with no prior state, so its entry is
                // read back from the results.
                sources.DayViewLoaders[OutlookDotComCalendarLoaderPlugin.TimelineTypeName].BeginLoad(new Dictionary<Timeline, object> { { timeline, null } },
                    DateTime.Parse(args[1]), DateTime.Parse(args[2]), (results, e) =>
                    {
                        if (e != null)
                            loaded.SetException(e);
                        else
                            loaded.SetResult(results[timeline].Activities);
                    });
                Print(loaded.Task.GetAwaiter().GetResult());
                return 0;
            case "search" when args.Length > 3:
                // Unlike dayview, the fetcher takes whole day numbers, not times.
                Print(sources.ActivityFetchers[OutlookDotComCalendarLoaderPlugin.TimelineTypeName]
                    .Enumerate(new Timeline[] { CreateTimeline(host, args.Skip(3)) }, DayNumber(args[1]), DayNumber(args[2]), null, false));
                return 0;
            case "google-events" when args.Length > 2:
                // Stands in for Google's sign-in: a token for the user, where there is none yet.
                var store = new FileDataStore(GoogleCalendarLoaderPlugin.KeyPath, true);
                // Result and Wait block; a stored token is kept, so only the first run writes the
                // placeholder.
                if (store.GetAsync<TokenResponse>(User.CurrentUser).Result == null)
                    store.StoreAsync(User.CurrentUser, new TokenResponse { AccessToken = "example", RefreshToken = "example" }).Wait();
                var groups = host.GetInstance<GoogleCalendarService>().GetCalendarEvents(User.CurrentUser,
                    DateTime.Parse(args[1]), DateTime.Parse(args[2]), args.Length > 3 ? args.Skip(3).ToArray() : null).Result;
                foreach (var group in groups)
                {
                    // The colour is printed as eight hexadecimal digits.
                    Console.WriteLine($"{group.Title} ({group.Id}, colour {group.Color:X8})");
                    foreach (var e in group.CalendarEvents)
                        Console.WriteLine($"  {e.Start:yyyy-MM-dd HH:mm}  {e.End:yyyy-MM-dd HH:mm}  {e.Summary}{(e.IsAllDay ? "  (all day)" : "")}{(e.IsDeleted ? "  (deleted)" : "")}");
                }
                return 0;
            default:
                Console.Error.WriteLine(Usage);
                return 2;
        }
    }

    /// <summary>A timeline made by the registered factory, one calendar an address, named as the wizard names it.</summary>
    private static Timeline CreateTimeline(PluginHost host, IEnumerable<string> urls)
    {
        // The cast relies on the factory returning an Outlook.com calendar timeline for this type
        // name; any other type throws.
        var timeline = (OutlookDotComCalendarTimeline)host.GetInstance<ITimelineFactory>().Create(OutlookDotComCalendarLoaderPlugin.TimelineTypeName, "ManicTime/Generic/Group");
        timeline.OutlookDotComCalendars = urls.Select(url => new OutlookDotComCalendar { URL = url, Name = OutlookDotComCalendarImporter.GetCalendarName(url) }).ToList();
        return timeline;
    }

    /// <summary>
    /// Days since 0001-01-01: "0001-01-02 18:00" parses to 1.75 days of ticks, and integer division
    /// drops the time of day, giving 1.
    /// </summary>
    private static int DayNumber(string date) => (int)(DateTime.Parse(date).Ticks / TimeSpan.TicksPerDay);

    private static void Print(IEnumerable<Activity> activities)
    {
        foreach (var a in activities)
            Console.WriteLine($"{a.StartTime:yyyy-MM-dd HH:mm}  {a.EndTime:yyyy-MM-dd HH:mm}  {a.Group.DisplayName}  {a.DisplayName}{(a.IsActive ? "" : "  (not active)")}");
    }
}
