// Stands in for ManicTime's wizard that adds and edits timelines, and its commands and error
// handling, written from what the plug-ins call. The wizard's window itself is WPF: not here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Oblatix.ManicTime.Client.Main.Views;
using Oblatix.ManicTime.Plugins.Timelines;

namespace Oblatix.ManicTime.Client.Views
{
    public abstract class WizardModel<TState> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public TState State { get; set; }

        public string Name { get; set; }

        public string DisplayName
        {
            get { return Name; }
            set { Name = value; }
        }

        public string HelpTopic { get; set; }

        public string Help
        {
            get { return HelpTopic; }
            set { HelpTopic = value; }
        }

        public bool IsBusy { get; set; }

        public bool CanCancel { get; set; }

        /// <summary>How the wizard was finished, once it is.</summary>
        public MessageButtons? Result { get; set; }

        public abstract bool IsLastPage { get; }

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<TState> GetNextPage();

        protected virtual void OnCancel()
        {
        }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected void PropertyChangedNotification(string propertyName) => OnPropertyChanged(propertyName);

        /// <summary>The wizard's window reads its buttons again here; this stand-in has no window.</summary>
        protected void OnUpdateNavigation()
        {
        }
    }

    public class TimelineEditorWizardState
    {
        public Timeline EditedTimeline { get; set; }

        public Timeline Timeline
        {
            get { return EditedTimeline; }
            set { EditedTimeline = value; }
        }

        public List<Timeline> NewTimelines { get; } = new List<Timeline>();

        public List<Timeline> EditedTimelines { get; } = new List<Timeline>();

        public void AddTimeline(Timeline timeline) => NewTimelines.Add(timeline);

        public void UpdateTimeline(Timeline timeline) => EditedTimelines.Add(timeline);
    }

    public static class WizardExtensions
    {
        public static void FinishWizard<TState>(this WizardModel<TState> wizard, MessageButtons result) => wizard.Result = result;

        /// <summary>The wizard's window is told that the timeline is shown; this stand-in has no window.</summary>
        public static void InvokeTimelineLoaded<TState>(this WizardModel<TState> wizard, bool isReloaded)
        {
        }
    }
}

namespace Oblatix.ManicTime.Client.Main.Views
{
    public enum MessageButtons
    {
        Cancel,
    }
}

namespace Oblatix.ManicTime.Client
{
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private bool _isEnabled = true;

        public DelegateCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter) => IsEnabled;

        public void Execute(object parameter) => _execute();
    }

    public static class ErrorHandler
    {
        public static void Handle(Exception exception, object context)
        {
            if (exception != null)
                Console.Error.WriteLine(exception.Message);
        }
    }
}
