/*
 * A timeline that keeps its calendar list inside the host's text data. TextData reads and writes
 * the serialized form through a TextDataSerializer. OutlookDotComCalendars reads and writes the
 * deserialized list through that same serializer.
 */
using System.Collections.Generic;
using Oblatix.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookDotComCalendar
{
  public class OutlookDotComCalendarTimeline : Timeline
  {
    private TextDataSerializer<OutlookDotComCalendarTextData> _textDataSerializer;

    private TextDataSerializer<OutlookDotComCalendarTextData> TextDataSerializer
    {
      // Created lazily on first access, so TextData and the calendar list always share one
      // serializer instance.
      get { return _textDataSerializer ?? (_textDataSerializer = new TextDataSerializer<OutlookDotComCalendarTextData>()); }
    }

    public override string TextData
    {
      get { return TextDataSerializer.TextData; }
      set { TextDataSerializer.TextData = value; }
    }

    public List<OutlookDotComCalendar> OutlookDotComCalendars
    {
      get
      {
        // A null list is replaced by assigning a new empty list through the setter, so the getter
        // never returns null.
        return TextDataSerializer.Data.OutlookDotComCalendars ?? (OutlookDotComCalendars = new List<OutlookDotComCalendar>());
      }
      set
      {
        // The equality check compares list references. A list changed in place therefore still
        // counts as equal to itself; only assigning a different list counts as a change.
        TextDataSerializer.SetValue(() => TextDataSerializer.Data.OutlookDotComCalendars == value, () =>
        {
          TextDataSerializer.Data.OutlookDotComCalendars = value;
        });
      }
    }

		public OutlookDotComCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, System.Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
		{
		}
  }
}
