/*
 * Serializable data kept by a calendar timeline. Each OutlookDotComCalendar records one feed's
 * name, colour and URL, and OutlookDotComCalendarTextData wraps the list that the timeline
 * persists.
 */
using System.Collections.Generic;

namespace ClientPlugins.Timelines.OutlookDotComCalendar
{
  [System.Serializable]
	public class OutlookDotComCalendar
	{
	  public string Name { get; set; }
    public int Color { get; set; }
		public string URL { get; set; }
	}

  [System.Serializable]
  public class OutlookDotComCalendarTextData
  {
    /// <summary>
    /// Starts null; OutlookDotComCalendarTimeline swaps null for an empty list on first read.
    /// </summary>
    private List<OutlookDotComCalendar> _outlookDotComCalendars;
    public List<OutlookDotComCalendar> OutlookDotComCalendars
    {
      get { return _outlookDotComCalendars; }
      set
      {
        _outlookDotComCalendars = value;
      }
    }
  }
}
