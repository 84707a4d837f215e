/*
 * Registers the Google Calendar timeline with the host, all of it inside the constructor of this
 * [Plugin] class, which receives the host's registries. It first puts one GoogleCalendarService
 * over the sign-in folder into the service registry. It then registers a timeline type, a factory
 * that makes GoogleCalendarTimeline objects, a source type with its help topic, and the factory of
 * the add-timeline wizard. All of these are keyed by the single type name read from entry 1 of the
 * string table.
 */
using System;
using System.IO;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Oblatix.ManicTime.Client.ActivityTimelines;
using Oblatix.ManicTime.Client.Plugins;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Resources.Languages;
using Oblatix.ManicTime.Shared.Ioc;
using Oblatix.ManicTime.Shared.Plugins;
using Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarLoaderPlugin
    {
        /// <summary>The folder that keeps the users' Google sign-ins.</summary>
        public static readonly string KeyPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ManicTime", "GoogleCalendar");

        public GoogleCalendarLoaderPlugin(IServiceRegistry serviceRegistry, IServiceLocator serviceLocator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, PluginContext pluginContext)
        {
            // This one name keys the timeline type, the timeline factory, the source type and the
            // wizard factory, so all four registrations must use the same value.
            var timelineTypeName = StringTable.GetString(1);

            serviceRegistry.RegisterInstance(new GoogleCalendarService(KeyPath));

            var timelineType = new TimelineType(pluginContext.Spec, timelineTypeName, () => BasicResources.GoogleTimelineTitle)
                .WithAllowMultipleInstances(true);

            timelineTypeRegistry.RegisterTimeline(timelineType);

            // The factory runs once for each timeline it creates. Every timeline it makes shares
            // the single timelineType object built above.
            timelineTypeRegistry.RegisterTimelineFactory(timelineTypeName, () => new GoogleCalendarTimeline(timelineType, timelineTypeName,
                StringTable.GetString(669), t => t.TimelineType.GetDefaultDisplayName()));

            sourceTypeRegistry.RegisterSourceType(new SourceType(timelineTypeName, () => BasicResources.GoogleTimelineTitle, 5)
                .WithHelpTopic(WebTopics.HelpAddGoogleTimeline));

            // Passed as a method group, so GetInstance is called each time the factory is invoked
            // rather than once here at registration.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(timelineTypeName, serviceLocator.GetInstance<AddGoogleCalendarTimelineViewModel>);
        }
    }
}
