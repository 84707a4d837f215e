// Stands in for ManicTime, the program that loads these plug-ins: its plug-in loading, service
// container, translations and string resources, written from what the plug-ins call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using Oblatix.ManicTime.Client.ActivityTimelines;
using Oblatix.ManicTime.Client.Plugins;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Common.Localization;
using Oblatix.ManicTime.Common.ObjectBuilding;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Ioc;
using Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace Oblatix.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }

    public interface IServiceRegistry
    {
        void RegisterInstance<T>(T instance);
    }

    /// <summary>
    /// The host's part: a container that keeps every instance registered for a type, builds other
    /// classes from their constructors, and builds every [Plugin] class of a plug-in assembly.
    /// </summary>
    public class PluginHost : IServiceRegistry, IServiceLocator, IObjectBuilder
    {
        private readonly Dictionary<Type, List<object>> _instances = new Dictionary<Type, List<object>>();

        public PluginHost()
        {
            RegisterInstance<IServiceRegistry>(this);
            RegisterInstance<IServiceLocator>(this);
            RegisterInstance<IObjectBuilder>(this);
            RegisterInstance<ITranslator>(Translation.Current);
            var timelineTypeRegistry = new TimelineTypeRegistry();
            RegisterInstance<ITimelineTypeRegistry>(timelineTypeRegistry);
            RegisterInstance<ITimelineFactory>(timelineTypeRegistry);
            RegisterInstance<ITimelineEntityFactory>(timelineTypeRegistry);
            RegisterInstance<ISourceTypeRegistry>(new SourceTypeRegistry());
        }

        /// <summary>Reads the plug-in's strings file (its assembly's name, .strings) and builds its [Plugin] classes.</summary>
        public void LoadPlugin(Assembly assembly)
        {
            var strings = Path.ChangeExtension(new Uri(assembly.CodeBase).LocalPath, ".strings");
            if (File.Exists(strings))
                Translation.Current.Load(strings);

            RegisterInstance(new PluginContext { Spec = assembly.GetName().Name });

            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types; // WPF views don't load under Mono
            }

            foreach (var type in types.Where(t => t != null && t.IsDefined(typeof(PluginAttribute), false)))
                Build(type);
        }

        public void RegisterInstance<T>(T instance)
        {
            if (!_instances.TryGetValue(typeof(T), out var list))
                _instances[typeof(T)] = list = new List<object>();
            list.Add(instance);
        }

        public T GetInstance<T>() => (T)Resolve(typeof(T));

        public IEnumerable<T> GetAllInstances<T>() => _instances.TryGetValue(typeof(T), out var list) ? list.Cast<T>() : Enumerable.Empty<T>();

        public T Build<T>() => (T)Build(typeof(T));

        private object Resolve(Type type) => _instances.TryGetValue(type, out var list) ? list.Last() : Build(type);

        private object Build(Type type)
        {
            var constructor = type.GetConstructors().First();
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }
}

namespace Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public class PluginContext
    {
        public string Spec { get; set; }
    }
}

namespace Oblatix.ManicTime.Shared.Ioc
{
    public interface IServiceLocator
    {
        T GetInstance<T>();
    }
}

namespace Oblatix.ManicTime.Common.ObjectBuilding
{
    public interface IObjectBuilder
    {
        T Build<T>();
    }
}

namespace Oblatix.ManicTime.Common
{
    public interface ITranslator
    {
        string GetTranslation(string key);
    }

    public static class WebTopics
    {
        public const string HelpAddOutlookDotComTimeline = "timelines/add-outlook-com-calendar";
        public const string HelpAddGoogleTimeline = "timelines/add-google-calendar";
    }

    public static class StringTable
    {
        private static readonly Dictionary<int, string> Strings = new Dictionary<int, string>
        {
            { 1, "ManicTime/GoogleCalendar" },
            { 669, "ManicTime/Generic/Group" },
        };

        public static string GetString(int id) => Strings[id];
    }
}

namespace Oblatix.ManicTime.Common.Localization
{
    /// <summary>The plug-ins' strings, read from their key=value files; a key not found reads as itself.</summary>
    public class Translation : ITranslator
    {
        private readonly Dictionary<string, string> _strings = new Dictionary<string, string>();

        public static Translation Current { get; } = new Translation();

        public string this[string key] => _strings.TryGetValue(key, out var value) ? value : key;

        public string GetTranslation(string key) => this[key];

        public void Load(string path)
        {
            foreach (var pair in File.ReadAllLines(path).Select(l => l.SplitFirst("=")))
                _strings[pair.Item1.Trim()] = pair.Item2.Trim();
        }
    }

    public class Translate : MarkupExtension
    {
        private readonly string _key;

        public Translate(string key)
        {
            _key = key;
        }

        public override object ProvideValue(IServiceProvider serviceProvider) => Translation.Current[_key];
    }
}

namespace Oblatix.ManicTime.Resources.Languages
{
    public static class BasicResources
    {
        public const string GoogleTimelineTitle = "Google Calendar";
    }
}

namespace App.Instances
{
    public static class User
    {
        public static string CurrentUser => Environment.UserName;
    }
}
