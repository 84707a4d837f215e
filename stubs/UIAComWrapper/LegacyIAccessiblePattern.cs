// Stands in for UIAComWrapper (which NuGet does not serve): its System.Windows.Automation adds the
// Legacy IAccessible pattern, which .NET's UI Automation lacks. .NET's UI Automation knows neither
// that property nor that pattern (LookupById gives null), so reading them throws, and the Skype
// helper's catch drops its cached element and reads the tree again. Compiled into Plugins.Skype;
// like all UI Automation here, it runs only on Windows.
using Accessibility;

namespace System.Windows.Automation
{
    public class LegacyIAccessiblePattern
    {
        public static readonly AutomationPattern Pattern = AutomationPattern.LookupById(10018);

        public IAccessible GetIAccessible() => throw new NotImplementedException();
    }
}

namespace Plugins.Skype
{
    public static class AutomationElementIdentifiers
    {
        public static readonly System.Windows.Automation.AutomationProperty IsLegacyIAccessiblePatternAvailableProperty = System.Windows.Automation.AutomationProperty.LookupById(30090);
    }
}
