/*
 * Wizard page for adding or editing an Outlook.com calendar timeline. When the page loads, it
 * fills the URL text, title and update interval from the edited timeline if there is one. When the
 * user moves on, CanMoveToNextPage checks the interval and calls CreateOrUpdateTimeline. That
 * method turns each line of the URL text into a calendar entry and then adds or updates the
 * timeline in the wizard state. This is the only page, so GetNextPage returns null and IsLastPage
 * is true.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Oblatix.ManicTime.Client.Views;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Common.Localization;
using Oblatix.ManicTime.Common.Plugins.Timelines.Generic.GenericSingleGroup;
using Oblatix.ManicTime.Common.Core;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookDotComCalendar.Wizard
{
	public class AddOutlookDotComCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		private readonly ITimelineFactory _timelineFactory;
		private string _url;
		private string _title;
		private string _updateInterval;
		private bool _connectionStatusVisible;
		private Exception _error;

		public AddOutlookDotComCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory)
		{
			_timelineFactory = timelineFactory; 

      Name = Translation.Current["ManicTime.Plugin.OutlookDotComCalendar.Name"];

			Title = Translation.Current["ManicTime.Plugin.OutlookDotComCalendar.Name"];

			// The interval is in seconds, held as text.
			UpdateInterval = "60";

			HelpTopic = WebTopics.HelpAddOutlookDotComTimeline;
		}

    public override void OnViewLoaded(bool isReloaded)
    {
      base.OnViewLoaded(isReloaded);

      if (State.EditedTimeline != null)
      {
        // Rebuilds the URL text with one stored URL per line, each followed by a newline. For
        // example, calendars A and B give A, newline, B, newline; splitting later drops the empty
        // last entry.
        Url = ((OutlookDotComCalendarTimeline)State.EditedTimeline).OutlookDotComCalendars.Aggregate("", (s, g) => s + g.URL + Environment.NewLine);

        Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current["ManicTime.Plugin.OutlookDotComCalendar.Name"] : State.EditedTimeline.DisplayName;

        // TotalSeconds is a double, so a fractional value such as 90.5 won't parse as an int later
        // and gets reset to 60.
        UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
      }
    }

    public string Url
    {
      get { return _url; }
      set
      {
        if (_url == value)
        {
          return;
        }

        _url = value;

        OnPropertyChanged("Url");

        OnUpdateNavigation();

        OnUrlChanged();
      }
    }

		public string Title
		{
			get { return _title; }
			set
			{
				if (_title == value)
				{
					return;
				}

				_title = value;

				OnPropertyChanged("Title");
			}
		}

		public string UpdateInterval
		{
			get { return _updateInterval; }
			set
			{
				if (_updateInterval == value)
				{
					return;
				}

				_updateInterval = value;

				OnPropertyChanged("UpdateInterval");
			}
		}

    public bool ConnectionStatusVisible
    {
      get { return _connectionStatusVisible; }
      set
      {
        if (_connectionStatusVisible == value)
        {
          return;
        }

        _connectionStatusVisible = value;

        OnPropertyChanged("ConnectionStatusVisible");
      }
    }

    public Exception Error
    {
      get { return _error; }
      set
      {
        if (_error == value)
        {
          return;
        }

        _error = value;

        OnPropertyChanged("Error");
      }
    }

    public override Task<bool> CanMoveToNextPage()
    {
      // Task.Run moves the work off the caller, but Dispatcher.Invoke runs the body on the UI
      // thread, so property changes and state updates happen there.
      return Task.Run(() => Application.Current.Dispatcher.Invoke(() =>
      {
        // Empty or non-numeric text such as abc becomes 60. Only parsing is checked, so a negative
        // number passes unchanged.
        if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
        {
          UpdateInterval = "60";
        }

        if (!string.IsNullOrEmpty(Url))
        {
          if (CreateOrUpdateTimeline())
          {
            return true;
          }
        }

        // Reached for an empty URL or a failed save. It shows the connection status and returns
        // false so the wizard stays on this page.
        ConnectionStatusVisible = true;
        return false;
      }));
    }

    private void OnUrlChanged()
    {
      // Hides the status shown after a failed attempt once the user edits the URL.
      if (ConnectionStatusVisible)
      {
        ConnectionStatusVisible = false;
      }
    }

    private bool CreateOrUpdateTimeline()
    {
      // Splits on Environment.NewLine and drops empty lines. Every occurrence of webcals becomes
      // https, which turns a webcals scheme into https. The query is lazy, so it runs again on
      // each enumeration.
      var urls = Url.Split(new string[] {Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Select(u => u.Replace("webcals", "https"));

      // Text made only of newlines gives no URLs, so nothing is saved and false is returned.
      if (urls.Any())
      {
        try
        {
          OutlookDotComCalendarTimeline timeline;
          if (State.EditedTimeline == null)
          {
            // New timelines get the generic group type name that the plugin's timeline factory
            // also uses, and are stamped with the source type name.
            timeline = (OutlookDotComCalendarTimeline)_timelineFactory.Create(OutlookDotComCalendarLoaderPlugin.TimelineTypeName, "ManicTime/Generic/Group");
            timeline.SourceTypeName = OutlookDotComCalendarLoaderPlugin.SourceTypeName;
          }
          else
          {
            timeline = (OutlookDotComCalendarTimeline)State.EditedTimeline;
          }

          // GetCalendarName and GetGroupColor run inside the try. An exception from either is
          // caught, stored in Error, and nothing is added or updated.
          var cals = urls.Select(url => new {url, name = OutlookDotComCalendarImporter.GetCalendarName(url)}).Select(c =>
            new OutlookDotComCalendar() { URL = c.url, Name = c.name, Color = GetGroupColor(c.url) }).ToList();

          // Assigning replaces the whole list, so calendars whose URLs were removed from the text
          // are dropped.
          timeline.OutlookDotComCalendars = cals;

          timeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current["ManicTime.Plugin.OutlookDotComCalendar.Name"];

          // int.Parse throws on text that doesn't parse; CanMoveToNextPage resets such text to 60
          // before calling here.
          timeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? 1800 : int.Parse(UpdateInterval));

          timeline.SourceAddress = "";

          // Picks add or update with the same EditedTimeline check used above, so an edited
          // timeline is updated rather than added again.
          if (State.EditedTimeline == null)
          {
            State.AddTimeline(timeline);
          }
          else
          {
            State.UpdateTimeline(timeline);
          }

          return true;
        }
        catch (Exception e)
        {
          // The error is only recorded. False is returned, and CanMoveToNextPage then shows the
          // connection status.
          Error = e;
        }
      }

      return false;
    }

    private int GetGroupColor(string url)
    {
      if (State.EditedTimeline != null)
      {
        // Keeps the colour of a calendar whose URL was already stored, so editing doesn't recolour
        // existing groups. URLs are compared after the webcals replacement. If the same URL was
        // stored twice, SingleOrDefault throws, and CreateOrUpdateTimeline's catch reports it
        // through Error.
        var cal = ((OutlookDotComCalendarTimeline)State.EditedTimeline).OutlookDotComCalendars.SingleOrDefault(o => o.URL == url);

        if (cal != null)
        {
          return cal.Color;
        }
      }

      // URLs not found in the edited timeline get a random colour.
      return RandomColorGenerator.GetRandomColor();
    }

		public override WizardModel<TimelineEditorWizardState> GetNextPage()
		{
			return null;
		}

		public override bool IsLastPage
		{
			get { return true; }
		}
	}
}
