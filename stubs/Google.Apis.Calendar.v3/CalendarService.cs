// Stands in for Google's Calendar API client (Google.Apis.Calendar.v3, which NuGet does not serve)
// and for Google's server: just what GoogleCalendarService calls. It reads one account's colours,
// calendar list and events, in the API's own JSON shapes, from the file that the environment variable
// GOOGLE_CALENDAR_DATA names, and answers as the server does: the events of a calendar that overlap
// [TimeMin, TimeMax), cancelled ones only with ShowDeleted. It keeps no recurring events, so
// SingleEvents (give each instance of one) changes nothing. One object serves as each resource.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService
    {
        private readonly Account _account;

        /// <summary>
        /// The credential in the initializer is ignored, unlike the real client, which signs its
        /// requests with it.
        /// </summary>
        public CalendarService(BaseClientService.Initializer initializer)
        {
            _account = JsonConvert.DeserializeObject<Account>(File.ReadAllText(Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_DATA")),
                new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Local });
        }

        public CalendarService Colors => this;

        public CalendarService CalendarList => this;

        public CalendarService Events => this;

        public Request<Data.Colors> Get() => new Request<Data.Colors>(_account.Colors);

        public Request<Data.CalendarList> List() => new Request<Data.CalendarList>(_account.CalendarList);

        /// <summary>
        /// An unknown calendar id throws KeyNotFoundException here; the real API answers 404, which
        /// the client throws as GoogleApiException.
        /// </summary>
        public EventsRequest List(string calendarId) => new EventsRequest(_account.Events[calendarId]);

        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }

        private class Account
        {
            public Data.Colors Colors { get; set; }

            public Data.CalendarList CalendarList { get; set; }

            public Dictionary<string, Data.Events> Events { get; set; }
        }
    }

    public class Request<T>
    {
        private readonly T _response;

        public Request(T response)
        {
            _response = response;
        }

        public Task<T> ExecuteAsync() => Task.FromResult(_response);
    }

    public class EventsRequest
    {
        private readonly Events _events;

        public EventsRequest(Events events)
        {
            _events = events;
        }

        public DateTime TimeMin { get; set; }

        public DateTime TimeMax { get; set; }

        public bool ShowDeleted { get; set; }

        public bool SingleEvents { get; set; }

        public Task<Events> ExecuteAsync() => Task.FromResult(new Events
        {
            Items = _events.Items.Where(e => (ShowDeleted || e.Status != "cancelled") && When(e.Start) < TimeMax && When(e.End) > TimeMin).ToList()
        });

        private static DateTime When(EventDateTime time) => time.DateTime ?? DateTime.Parse(time.Date);
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    public class Colors
    {
        public IDictionary<string, ColorDefinition> Calendar { get; set; }
    }

    public class ColorDefinition
    {
        public string Background { get; set; }
    }

    public class CalendarList
    {
        public IList<CalendarListEntry> Items { get; set; }
    }

    public class CalendarListEntry
    {
        public string Id { get; set; }

        public string Summary { get; set; }

        public string Description { get; set; }

        public string ColorId { get; set; }

        public bool? Selected { get; set; }
    }

    public class Events
    {
        public IList<Event> Items { get; set; }
    }

    public class Event
    {
        public string Id { get; set; }

        public string Summary { get; set; }

        public string Status { get; set; }

        public EventDateTime Start { get; set; }

        public EventDateTime End { get; set; }
    }

    public class EventDateTime
    {
        /// <summary>The day of an all-day event, as yyyy-mm-dd.</summary>
        public string Date { get; set; }

        public DateTime? DateTime { get; set; }
    }
}
