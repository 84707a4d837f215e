using System;
using System.IO;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.OutlookDotComCalendar;
using Oblatix.ManicTime.Shared.Plugins;
using Plugins.Skype;

/// <summary>This project's plug-ins as the host stand-in loads them, with their files in a temporary folder.</summary>
public static class TestPlugins
{
    /// <summary>
    /// This is static, so one random folder serves every test in the run.
    /// </summary>
    public static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    public static PluginHost Load()
    {
        // It is set again on each load, always to the same folder.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder); // where the Google plug-in keeps sign-ins
        var host = new PluginHost();
        host.LoadPlugin(typeof(PluginRegistrator).Assembly);
        host.LoadPlugin(typeof(OutlookDotComCalendarLoaderPlugin).Assembly);
        host.LoadPlugin(typeof(GoogleCalendarLoaderPlugin).Assembly);
        return host;
    }

    public static string WriteFile(string name, string text)
    {
        var path = Path.Combine(Folder, name);
        File.WriteAllText(path, text);
        // A file URI lets the plug-ins read it as they would a web address.
        return new Uri(path).AbsoluteUri;
    }
}
