/*
 * Registers the Outlook.com calendar timeline with the host when the plugin object is constructed.
 * All registrations happen in the constructor and are keyed by TimelineTypeName. Each registration
 * ties one piece to that name: how timelines and their entities are created, how the day view and
 * activity searches get events, and which wizard page adds a timeline.
 */
using System.Windows.Controls;
using ClientPlugins.Timelines.OutlookDotComCalendar.Wizard;
using Oblatix.ManicTime.Client.ActivityTimelines;
using Oblatix.ManicTime.Client.Plugins;
using Oblatix.ManicTime.Client.Views.DayView;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Common.ObjectBuilding;
using Oblatix.ManicTime.Common.Plugins.Timelines.Generic.GenericSingleGroup;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.Ioc;
using Oblatix.ManicTime.Shared.Plugins;
using Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.OutlookDotComCalendar
{
	[Plugin]
	public class OutlookDotComCalendarLoaderPlugin
	{
		private readonly ITranslator _translator;

		/// <summary>
		/// Used for both the timeline type's name and the source type's name; the wizard view model
		/// looks up the same key directly.
		/// </summary>
		private const string TranslationKeyOutlookDotComCalendar = "ManicTime.Plugin.OutlookDotComCalendar.Name";
		/// <summary>
		/// SourceTypeName and TimelineTypeName hold the same string. The wizard stamps
		/// SourceTypeName on new timelines, while every registration here uses TimelineTypeName.
		/// </summary>
		public const string SourceTypeName = "ManicTime/OutlookDotComCalendar";
		public const string TimelineTypeName = "ManicTime/OutlookDotComCalendar";

		public OutlookDotComCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, IObjectBuilder objectBuilder, PluginContext pluginContext)
		{
			_translator = translator;

			// Built once, so the same loader instance serves every timeline of this type.
			var dayViewLoader = objectBuilder.Build<OutlookDotComCalendarDayViewLoader>();

			// The display name is passed as a delegate, so the translation is looked up each time
			// the name is read rather than once here.
			var timelineType = new TimelineType(pluginContext.Spec,
				TimelineTypeName, () => _translator.GetTranslation(TranslationKeyOutlookDotComCalendar))
				.WithAllowMultipleInstances(true);

			timelineTypeRegistry.RegisterTimeline(timelineType);

			// Each new timeline gets the generic group type name, the same one the wizard passes
			// to ITimelineFactory.Create. Its default display name comes from its timeline type.
			timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () => new OutlookDotComCalendarTimeline(timelineType, TimelineTypeName,
				"ManicTime/Generic/Group", t => t.TimelineType.GetDefaultDisplayName()));

			// Timeline entities of this type are created as GenericSingleGroupActivity.
			timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new GenericSingleGroupActivity());

			sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, dayViewLoader);

			// Passing the method group means the service locator is asked for a view model each
			// time the factory is called.
			sourceTypeRegistry.RegisterAddTimelineViewModelFactory(TimelineTypeName, serviceLocator.GetInstance<AddOutlookDotComCalendarSourceTimelineViewModel>);

			sourceTypeRegistry.RegisterSourceType(new SourceType(TimelineTypeName, () => _translator.GetTranslation(TranslationKeyOutlookDotComCalendar), 4)
				.WithHelpTopic(WebTopics.HelpAddOutlookDotComTimeline)
				.WithIcon32Path("pack://application:,,,/ClientPlugins.Timelines.OutlookDotComCalendar;component/Images/OutlookDotCom.png")
				.WithGetDescription(() => translator.GetTranslation("ManicTime.Plugin.OutlookDotComCalendar.Description")));

			// Built through objectBuilder, which supplies the ITimelineEntityFactory the fetcher's
			// constructor needs.
			sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, objectBuilder.Build<OutlookDotComCalendarActivityFetcher>());
		}
	}
}
