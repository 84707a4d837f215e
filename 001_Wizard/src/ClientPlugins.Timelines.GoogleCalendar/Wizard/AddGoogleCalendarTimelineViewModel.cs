/*
 * A wizard page view model that adds a new calendar timeline backed by Google or edits an existing
 * one. When `State.Timeline` is set, `OnViewLoaded` loads that timeline's title and calendars,
 * with its saved selections checked, and disables authorization. For a new timeline, `Authorize`
 * first gets a credential for the current user from `GoogleCalendarService` and then loads that
 * user's calendars. The `credential` and `Error` fields, together with `State.Timeline`, decide
 * `ConnectionSuccessful`. When the wizard advances, `SaveTimeline` runs on the UI dispatcher and
 * records the timeline in the wizard state.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using App.Instances;
using Oblatix.ManicTime.Client;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Common.Core;
using Oblatix.ManicTime.Client.Main.Views;
using Oblatix.ManicTime.Client.Views;
using Oblatix.ManicTime.Resources.Languages;
using Oblatix.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory _timelineFactory;
        private readonly GoogleCalendarService _googleCalendarService;
        /// <summary>
        /// Starts the authorization.
        /// </summary>
        public DelegateCommand AuthorizeCommand { get; private set; }

        private string _title;

        /// <summary>
        /// Title of the timeline.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title == value)
                    return;

                _title = value;
                PropertyChangedNotification(nameof(Title));
            }
        }

        private bool _connectionStatusVisible;

        /// <summary>
        /// Is the connection status visible?
        /// </summary>
        public bool ConnectionStatusVisible
        {
            get { return _connectionStatusVisible; }
            set
            {
                if (_connectionStatusVisible == value)
                    return;

                _connectionStatusVisible = value;
                PropertyChangedNotification(nameof(ConnectionStatusVisible));
                // ConnectionSuccessful has no backing field, so it is raised here as well, which
                // makes the view read it again whenever the status is shown or hidden.
                PropertyChangedNotification(nameof(ConnectionSuccessful));
            }
        }

        private Exception _error;
        
        /// <summary>
        /// Error (or null if none).
        /// </summary>
        public Exception Error
        {
            get { return _error; }
            set
            {
                if (_error == value)
                    return;

                _error = value;
                // Each change, including a reset to null, goes to ErrorHandler.Handle before
                // notifying. Assigning the same instance again does neither.
                ErrorHandler.Handle(_error, null);
                PropertyChangedNotification(nameof(Error));
            }
        }

        private GoogleCalendarListItem[] _calendarList;

        /// <summary>
        /// Calendars of the account.
        /// </summary>
        public GoogleCalendarListItem[] CalendarList
        {
            get { return _calendarList; }
            set
            {
                if (_calendarList == value)
                    return;

                _calendarList = value;
                PropertyChangedNotification(nameof(CalendarList));
            }
        }

        private bool _calendarListVisible;
        
        /// <summary>
        /// Is the calendar list visible?
        /// </summary>
        public bool CalendarListVisible
        {
            get { return _calendarListVisible; }
            set
            {
                if (_calendarListVisible == value)
                    return;

                _calendarListVisible = value;
                PropertyChangedNotification(nameof(CalendarListVisible));
            }
        }

        /// <summary>
        /// Editing an existing timeline counts as connected without a credential. For a new
        /// timeline whose authorization threw, credential is null and Error is set, so this is
        /// false.
        /// </summary>
        public bool ConnectionSuccessful => (State.Timeline != null || credential != null) && Error == null;

        /// <summary>
        /// Set by WaitForCredentialsAsync and reset to null when authorization fails. SaveTimeline
        /// will not create a new timeline while it is null.
        /// </summary>
        private UserCredential credential;

        public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory,
            GoogleCalendarService googleCalendarService)
        {
            _timelineFactory = timelineFactory;
	        _googleCalendarService = googleCalendarService;
            DisplayName = BasicResources.GoogleTimelineTitle;
            Title = BasicResources.GoogleTimelineTitle;
            Help = WebTopics.HelpAddGoogleTimeline;
            AuthorizeCommand = new DelegateCommand(Authorize);
        }

        /// <summary>
        /// Read once at construction. It serves as the key for a new timeline's credential and
        /// calendar list, and it becomes the TimelineKey of timelines created here.
        /// </summary>
        readonly string userId = User.CurrentUser.ToString();

        public override async void OnViewLoaded(bool isReloaded)
        {
            TimelineLoaded(isReloaded);

            bool isNewTimeline = State.Timeline == null;
            if (!isNewTimeline)
            {
                Title = string.IsNullOrEmpty(State.Timeline.Title)
                    ? BasicResources.GoogleTimelineTitle
                    : State.Timeline.Title;
                try
                {
                    await LoadCalendarListAsync();
                }
                catch (Exception exc)
                {
                    Error = exc;
                }
            }

            // Only a new timeline can be authorized. An existing one loads its calendars through
            // its stored TimelineKey.
            AuthorizeCommand.IsEnabled = isNewTimeline;
        }

        private async void Authorize()
        {
            try
            {
                try
                {
                    // Busy and cancel state are reset in the finally block, so the page leaves the
                    // busy state on success, cancellation and failure alike.
                    IsBusy = true;
                    CanCancel = true;
                    cts = new CancellationTokenSource();
                    await WaitForCredentialsAsync(cts.Token);
                    // Clears an error from an earlier attempt so ConnectionSuccessful can become
                    // true.
                    Error = null;
                }
                catch (OperationCanceledException){}
                catch (Exception exc)
                {
                    credential = null;
                    Error = exc;
                }
            }
            finally
            {
                CanCancel = false;
                IsBusy = false;
                cts = null;
            }

            try
            {
                // A cancelled attempt leaves credential as it was, so calendars load only if a
                // credential exists from this attempt or an earlier one.
                if (credential != null)
                    await LoadCalendarListAsync();
            }
            catch (Exception exc)
            {
                Error = exc;
            }

            // Raised explicitly because ConnectionStatusVisible may already be true from an
            // earlier attempt, and its setter would then return without notifying.
            PropertyChangedNotification(nameof(ConnectionSuccessful));
            ConnectionStatusVisible = true;
        }

        private async Task LoadCalendarListAsync()
        {
            // A null timeline means a new one, so calendars are listed by the current user's id.
            // Otherwise they are listed by the timeline's stored key.
            var timeline = (GoogleCalendarTimeline)State.Timeline;
            if (timeline == null)
            {
                CalendarList = await _googleCalendarService.GetCalendarList(userId);
            }
            else
            {
                CalendarList = await _googleCalendarService.GetCalendarList(timeline.TimelineKey);
                if (timeline.CalendarsToShow != null)
                    CalendarList.Each(s => {
                        if (timeline.CalendarsToShow.Contains(s.Id))
                            s.IsChecked = true;
                    });
            }
            CalendarListVisible = true;
        }

        public override async Task<bool> CanMoveToNextPage()
        {
            // StartNew runs the save on a thread-pool thread, and that thread marshals the work
            // back to the UI dispatcher.
            return await Task.Factory.StartNew(SaveTimelineOnUiThread);
        }

        CancellationTokenSource cts;

        /// <summary>
        /// Saves the timeline into the wizard state, showing the error when no calendar is selected.
        /// </summary>
        /// <returns>Success?</returns>
        private bool SaveTimeline()
        {
            // Hidden first so that, if validation fails below, setting it to true again raises the
            // notifications.
            ConnectionStatusVisible = false;

            GoogleCalendarTimeline timeline = null;

            if (State.Timeline == null)
            {
                // Without a credential, returns false and shows no error message.
                if (credential == null)
                    return false;

                timeline = (GoogleCalendarTimeline)_timelineFactory.Create(StringTable.GetString(1), StringTable.GetString(669));

                timeline.Persist(StringTable.GetString(1));

                timeline.TimelineKey = userId;
                timeline.Description = "";
            }
            else
            {
                timeline = (GoogleCalendarTimeline)State.Timeline;

            }

            timeline.Title = string.IsNullOrEmpty(Title) ? BasicResources.GoogleTimelineTitle : Title;
            // Every save sets a fixed 10-minute interval, including for an edited timeline.
            timeline.UpdateInterval = TimeSpan.FromMinutes(10);

            var checkedCalendars = CalendarList.Where(c => c.IsChecked).ToArray();

            // For example, three listed calendars with none checked give an error, the status is
            // shown again, and the page does not advance.
            if (!checkedCalendars.Any())
            {
                Error = new Exception("At least one calendar must be selected.");
                ConnectionStatusVisible = true;
                return false;
            }

            timeline.CalendarsToShow = checkedCalendars.Select(c => c.Id).ToArray();

            // Whether the wizard started with a timeline decides which state collection receives
            // it.
            if (State.Timeline == null)
                State.NewTimelines.Add(timeline);
            else
                State.EditedTimelines.Add(timeline);

            return true;
        }

        private async Task<bool> WaitForCredentialsAsync(CancellationToken cancellationToken)
        {
            // The credential is kept in the field, which Authorize, ConnectionSuccessful and
            // SaveTimeline read.
            credential = await _googleCalendarService.GetCredentialsAsync(userId, cancellationToken);

            return credential != null;
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // This is the only page: there is no next page, and IsLastPage is true.
            return null;
        }

        public override bool IsLastPage => true;

        protected override void OnCancel()
        {
            // cts is set only while Authorize is waiting for a credential. At any other time this
            // override does nothing.
            if (cts != null)
            {
                cts.Cancel();
                this.FinishWizard(MessageButtons.Cancel);
            }
        }

        private void TimelineLoaded(bool isReloaded)
        {
            this.InvokeTimelineLoaded(isReloaded);
        }

        private bool SaveTimelineOnUiThread()
        {
            // Dispatcher.Invoke blocks the calling thread until SaveTimeline has run on the UI
            // thread and returns its result.
            return Application.Current.Dispatcher.Invoke(() => SaveTimeline());
        }
    }
}
