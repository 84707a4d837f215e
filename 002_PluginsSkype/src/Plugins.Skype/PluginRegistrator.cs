/*
 * Registers one SkypeRetreiver instance as the IDocumentRetreiver service when the plugin host
 * constructs this class.
 */
using Oblatix.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Skype
{
    [Plugin]
    public class PluginRegistrator
    {
        public PluginRegistrator(IServiceRegistry serviceRegistry)
        {
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(new SkypeRetreiver());
        }
    }
}
