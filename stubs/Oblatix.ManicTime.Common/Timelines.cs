// Stands in for ManicTime: timelines, their registries and factories, activities, the day view and
// search, written from what the plug-ins call.
using System;
using System.Collections.Generic;
using Oblatix.ManicTime.Client.Views;
using Oblatix.ManicTime.Client.Views.DayView;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Common.Core.Activities;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Folders;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.Xml;
using ManicTime.Client;

namespace Oblatix.ManicTime.Plugins.Timelines
{
    public class TimelineType
    {
        private readonly Func<string> _getDisplayName;

        public TimelineType(string spec, string typeName, Func<string> getDisplayName)
        {
            TypeName = typeName;
            _getDisplayName = getDisplayName;
        }

        public string TypeName { get; }

        public bool AllowMultipleInstances { get; private set; }

        public TimelineType WithAllowMultipleInstances(bool allowMultipleInstances)
        {
            AllowMultipleInstances = allowMultipleInstances;
            return this;
        }

        public string GetDefaultDisplayName() => _getDisplayName();
    }

    public class Timeline
    {
        private readonly Func<Timeline, string> _getDefaultDisplayName;
        private string _displayName;

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
            _getDefaultDisplayName = getDefaultDisplayName;
        }

        public TimelineType TimelineType { get; }

        public string TypeName { get; }

        public virtual string TextData { get; set; }

        public string DisplayName
        {
            get { return _displayName ?? _getDefaultDisplayName(this); }
            set { _displayName = value; }
        }

        public string Title
        {
            get { return DisplayName; }
            set { DisplayName = value; }
        }

        public string Description { get; set; }

        public TimeSpan UpdateInterval { get; set; }

        public string SourceTypeName { get; set; }

        public string SourceAddress { get; set; }

        /// <summary>The name the timeline is kept under.</summary>
        public string PersistedName { get; private set; }

        public void Persist(string name) => PersistedName = name;
    }

    /// <summary>Keeps a timeline's settings as XML text in its TextData.</summary>
    public class TextDataSerializer<T> where T : new()
    {
        private readonly MemoryXmlSerializer<T> _serializer = new MemoryXmlSerializer<T>();

        public T Data { get; private set; } = new T();

        public string TextData
        {
            get { return _serializer.Serialize(Data); }
            set { Data = string.IsNullOrEmpty(value) ? new T() : _serializer.Deserialize(value); }
        }

        public void SetValue(Func<bool> isSame, Action setValue)
        {
            if (!isSame())
                setValue();
        }
    }
}

namespace Oblatix.ManicTime.Common
{
    public interface ITimelineFactory
    {
        Timeline Create(string typeName, string genericTypeName);
    }
}

namespace Oblatix.ManicTime.Plugins
{
    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : new();
    }
}

namespace Oblatix.ManicTime.Client.ActivityTimelines
{
    public interface ITimelineTypeRegistry
    {
        void RegisterTimeline(TimelineType timelineType);

        void RegisterTimelineFactory(string typeName, Func<Timeline> createTimeline);

        void RegisterTimelineEntityFactory(string typeName, Func<object> createEntity);
    }

    public class TimelineTypeRegistry : ITimelineTypeRegistry, ITimelineFactory, ITimelineEntityFactory
    {
        private readonly Dictionary<string, Func<Timeline>> _timelineFactories = new Dictionary<string, Func<Timeline>>();
        private readonly Dictionary<string, Func<object>> _entityFactories = new Dictionary<string, Func<object>>();

        public Dictionary<string, TimelineType> TimelineTypes { get; } = new Dictionary<string, TimelineType>();

        public void RegisterTimeline(TimelineType timelineType) => TimelineTypes[timelineType.TypeName] = timelineType;

        public void RegisterTimelineFactory(string typeName, Func<Timeline> createTimeline) => _timelineFactories[typeName] = createTimeline;

        public void RegisterTimelineEntityFactory(string typeName, Func<object> createEntity) => _entityFactories[typeName] = createEntity;

        public Timeline Create(string typeName, string genericTypeName) => _timelineFactories[typeName]();

        /// <summary>The entity that the timeline's type registered, when it is a T; else a plain T.</summary>
        public T Create<T>(Timeline timeline) where T : new() =>
            _entityFactories.TryGetValue(timeline.TypeName, out var create) && create() is T entity ? entity : new T();
    }
}

namespace Oblatix.ManicTime.Client.Plugins
{
    public class SourceType
    {
        private readonly Func<string> _getDisplayName;
        private Func<string> _getDescription;

        public SourceType(string name, Func<string> getDisplayName, int order)
        {
            Name = name;
            _getDisplayName = getDisplayName;
        }

        public string Name { get; }

        public string DisplayName => _getDisplayName();

        public string Description => _getDescription?.Invoke();

        public string HelpTopic { get; private set; }

        public string Icon32Path { get; private set; }

        public SourceType WithHelpTopic(string helpTopic)
        {
            HelpTopic = helpTopic;
            return this;
        }

        public SourceType WithIcon32Path(string icon32Path)
        {
            Icon32Path = icon32Path;
            return this;
        }

        public SourceType WithGetDescription(Func<string> getDescription)
        {
            _getDescription = getDescription;
            return this;
        }
    }

    public interface ISourceTypeRegistry
    {
        void RegisterDayViewLoader(string typeName, IDayViewLoader dayViewLoader);

        void RegisterAddTimelineViewModelFactory(string typeName, Func<WizardModel<TimelineEditorWizardState>> createViewModel);

        void RegisterSourceType(SourceType sourceType);

        void RegisterActivityFetcher(string typeName, IActivityFetcher activityFetcher);
    }

    public class SourceTypeRegistry : ISourceTypeRegistry
    {
        public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new Dictionary<string, IDayViewLoader>();

        public Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>> AddTimelineViewModelFactories { get; } = new Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>>();

        public Dictionary<string, SourceType> SourceTypes { get; } = new Dictionary<string, SourceType>();

        public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new Dictionary<string, IActivityFetcher>();

        public void RegisterDayViewLoader(string typeName, IDayViewLoader dayViewLoader) => DayViewLoaders[typeName] = dayViewLoader;

        public void RegisterAddTimelineViewModelFactory(string typeName, Func<WizardModel<TimelineEditorWizardState>> createViewModel) => AddTimelineViewModelFactories[typeName] = createViewModel;

        public void RegisterSourceType(SourceType sourceType) => SourceTypes[sourceType.Name] = sourceType;

        public void RegisterActivityFetcher(string typeName, IActivityFetcher activityFetcher) => ActivityFetchers[typeName] = activityFetcher;
    }
}

namespace ManicTime.Client
{
    /// <summary>Search: the activities of the timelines from the start of startDate to the end of endDate.</summary>
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline[] timelines, int startDate, int endDate, string query, bool matchAdditionalData);
    }
}

namespace Oblatix.ManicTime.Shared
{
    public static class DayNumbers
    {
        /// <summary>A day number counts the days since 1 January of year 1; this is its start, in local time.</summary>
        public static DateTime AsStartDateTime(this int day) => new DateTime(day * TimeSpan.TicksPerDay, DateTimeKind.Local);
    }
}

namespace Oblatix.ManicTime.Client.Views.DayView
{
    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }

    public class DayViewLoadResult
    {
        public DayViewLoadResult(Activity[] activities, Folder[] folders, object timestamp)
        {
            Activities = activities;
        }

        public Activity[] Activities { get; }
    }
}

namespace Oblatix.ManicTime.Plugins.Activities
{
    public class Activity
    {
        public string SourceId { get; set; }

        public string DisplayName { get; set; }

        public string AdditionalData { get; set; }

        public Groups.Group Group { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public bool IsActive { get; protected set; } = true;
    }
}

namespace Oblatix.ManicTime.Plugins.Groups
{
    public class Group
    {
        public string DisplayName { get; set; }

        public int Color { get; set; }

        public string SourceId { get; set; }
    }
}

namespace Oblatix.ManicTime.Plugins.Folders
{
    public class Folder
    {
    }
}

namespace Oblatix.ManicTime.Common.Core.Activities
{
    public interface ICanSetIsActive
    {
        void SetIsActive(bool isActive);
    }
}

namespace Oblatix.ManicTime.Common.Plugins.Timelines.Generic.GenericSingleGroup
{
    public class GenericSingleGroupActivity : Activity, ICanSetIsActive
    {
        public void SetIsActive(bool isActive) => IsActive = isActive;
    }
}

namespace Oblatix.ManicTime.Common.Core
{
    public static class RandomColorGenerator
    {
        private static readonly Random Random = new Random();

        /// <summary>An opaque colour as an ARGB int, as groups keep it.</summary>
        public static int GetRandomColor() => unchecked((int)0xFF000000) | Random.Next(0x1000000);
    }
}
