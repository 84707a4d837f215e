using System;
using System.Windows.Automation;

namespace Plugins.Skype
{
    public class SkypeAutomation
    {
        private readonly AutomationRetreiverHelper _urlRetreiverHelper;
        private readonly ControlType[][] _chromeRules;

        public SkypeAutomation()
        {
            _urlRetreiverHelper = new AutomationRetreiverHelper();
            _chromeRules = new[]
            {
                new[] { ControlType.Pane },
                new[] { ControlType.List },
                new[] { ControlType.ListItem }
            };
        }
        
        public bool TestRules(IntPtr windowHandle)
        {
            return _urlRetreiverHelper.TestRulePath(windowHandle, _chromeRules);
        }

        public string GetDocumentFromProcess(IntPtr windowHandle)
        {
            return _urlRetreiverHelper.GetTextFromPath(windowHandle, _chromeRules);
        }
    }
}
