/*
 * Reads a user's Google Calendar data with read-only access and turns it into plugin-side calendar
 * groups and list items. Each public entry point first obtains an OAuth credential for a timeline
 * key, whose tokens persist in a file store shared by the instance, then builds a new
 * CalendarService over it. Calendar colour definitions are fetched once and cached in
 * CalendarColors, which GetCalendarEvents fills on demand before mapping each calendar's ColorId
 * to a background colour. Event fetching lists the calendars first, then sends one events request
 * per chosen calendar, one after another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Json;
using Google.Apis.Services;
using Google.Apis.Util.Store;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarService
    {
        /// <summary>
        /// Token store shared by every credential request of this instance; the user key passed to
        /// AuthorizeAsync decides which stored entry is read or written.
        /// </summary>
        private readonly FileDataStore _store;

        /// <summary>
        /// Null until GetColors runs or a caller sets it; a non-null value makes GetCalendarEvents
        /// skip the colour fetch.
        /// </summary>
        private IDictionary<string, ColorDefinition> _calendarColors;
        private readonly string _clientSecret = @"YOUR_CLIENT_SECRET";
        private readonly string _clientId = @"YOUR_CLIENT_ID.apps.googleusercontent.com";

        public GoogleCalendarService(string keyPath)
        {
            // Passing true makes keyPath the storage folder itself rather than a folder under the
            // user's application data directory.
            _store = new FileDataStore(keyPath, true);
        }

        public IDictionary<string, ColorDefinition> CalendarColors
        {
            get { return _calendarColors; }
            set { _calendarColors = value; }
        }

        public async Task GetColors(string timelineKey)
        {
            // Credentials are requested on every call, and the store supplies saved tokens when it
            // has them.
            var userCredential = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            var service = new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = userCredential,
                ApplicationName = "ManicTime Client"
            });
            var colors = await service.Colors.Get().ExecuteAsync();
            // Only the calendar colour palette is kept; the event palette in the same response is
            // discarded.
            CalendarColors = colors.Calendar;
        }

        public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
        {
            try
            {
                var secrets = new ClientSecrets();
                secrets.ClientId = _clientId;
                secrets.ClientSecret = _clientSecret;

                string[] scopes = {CalendarService.Scope.CalendarReadonly};

                // timelineKey is the user key, so each timeline keeps its own stored token;
                // without one, authorization may require an interactive browser sign-in.
                return
                    await
                    GoogleWebAuthorizationBroker.AuthorizeAsync(
                        secrets,
                        scopes,
                        timelineKey,
                        cancellationToken,
                        _store).ConfigureAwait(false);

            }
            catch (ArgumentException)
            {
                // An ArgumentException from authorization is replaced by a plain Exception whose
                // message is a file name, and the original exception is not attached.
                throw new Exception("google_credentials.json");
            }
        }

        public async Task<CalendarGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
        {
            // The colour lookup below needs the palette, so it is loaded here once per instance.
            if (CalendarColors == null)
            {
                await GetColors(timelineKey);
            }

            var userCredential = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            var service = new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = userCredential,
                ApplicationName = "ManicTime Client"
            });
            var calendarList = await service.CalendarList.List().ExecuteAsync();
            // Keeps only calendars the user has marked selected, narrowed further by calendarIds
            // when given; for example, selected A and B, unselected C, and ids {B, C} yield only
            // B.
            var calendars = calendarList.Items.Where(entry =>
            {
                if (entry.Selected == true)
                {
                    if (calendarIds != null)
                    {
                        return calendarIds.Contains(entry.Id);
                    }
                    return true;
                }
                return false;
            });
            var calendarGroups = new List<CalendarGroup>();
            // Each calendar's events are awaited before the next request starts.
            foreach (var calendar in calendars)
            {
                var events = await GetCalendarEvents(service, calendar.Id, from, to);

                // calendar.ColorId must be a key in CalendarColors, otherwise the dictionary
                // indexer throws.
                var calendarGroup=new CalendarGroup()
                {
                    Id = calendar.Id,
                    Title = calendar.Summary,
                    Color = CalendarColors[calendar.ColorId].Background.Convert(),
                    CalendarEvents = events.Items.Select(CalendarEvent.FromGoogleEvent).ToArray()
                };

                calendarGroups.Add(calendarGroup);
            }
            return calendarGroups.ToArray();
        }

        public async Task<Events> GetCalendarEvents(CalendarService service, string calendarId, DateTime from, DateTime to)
        {
            var request = service.Events.List(calendarId);
            request.TimeMin = from;
            request.TimeMax = to;
            // Cancelled events are included, and SingleEvents expands recurring events into
            // separate instances within the range.
            request.ShowDeleted = true;
            request.SingleEvents = true;
            return await request.ExecuteAsync();
        }

        private System.Windows.Media.Color GetColor(int calendarColorId)
        {
            // The integer is read as packed ARGB bytes; for 1, alpha, red and green are 0 and blue
            // is 1.
            var color = System.Drawing.Color.FromArgb(calendarColorId);
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        private GoogleCalendarListItem CreateGoogleCalendarListItem(CalendarListEntry calendar)
        {
            return new GoogleCalendarListItem()
            {
                IsChecked = false,
                Summary = calendar.Summary,
                Id = calendar.Id,
                Description = calendar.Description,
                BackgroundColor = GetColor(int.Parse(calendar.ColorId)).ToString()
            };
        }

        public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
        {
            var userCredential = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            var service = new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = userCredential,
                ApplicationName = "ManicTime Client",
            });
            
            var calendarList = await service.CalendarList.List().ExecuteAsync();

            // Every listed calendar is returned unchecked regardless of its selected state, and
            // each ColorId must parse as an int.
            return calendarList.Items.Select(CreateGoogleCalendarListItem).ToArray();
        }
    }
}
