/*
 * A timeline that keeps its settings, the key of the user's Google sign-in and the ids of the
 * calendars to show, as serialised text. TextData reads and writes the serializer's text.
 * TimelineKey and CalendarsToShow read and write fields of the serializer's Data object.
 */
using System;
using Oblatix.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarTimeline : Timeline
    {
        /// <summary>
        /// One serializer per timeline; it holds the settings object that the properties below read
        /// and write.
        /// </summary>
        private readonly TextDataSerializer<GoogleCalendarTextData> _textDataSerializer = new TextDataSerializer<GoogleCalendarTextData>();

        public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }

        public override string TextData
        {
            get { return _textDataSerializer.TextData; }
            set { _textDataSerializer.TextData = value; }
        }

        /// <summary>The user whose Google sign-in the timeline reads.</summary>
        public string TimelineKey
        {
            get { return _textDataSerializer.Data.TimelineKey; }
            set { _textDataSerializer.Data.TimelineKey = value; }
        }

        /// <summary>The ids of the calendars that the timeline shows.</summary>
        public string[] CalendarsToShow
        {
            get { return _textDataSerializer.Data.CalendarsToShow; }
            set { _textDataSerializer.Data.CalendarsToShow = value; }
        }
    }

    [Serializable]
    public class GoogleCalendarTextData
    {
        public string TimelineKey { get; set; }

        public string[] CalendarsToShow { get; set; }
    }
}
