/*
 * Wraps AutomationRetreiverHelper with one fixed three-level rule path: a Pane, then a List, then
 * a ListItem. Callers can use it to test whether a window has a selected, named list item and to
 * read that item's text.
 */
using System;
using System.Windows.Automation;

namespace Plugins.Skype
{
    public class SkypeAutomation
    {
        private readonly AutomationRetreiverHelper _automationRetreiverHelper;
        private readonly ControlType[][] _chromeRules;

        public SkypeAutomation()
        {
            _automationRetreiverHelper = new AutomationRetreiverHelper();
            // Each inner array lists the control types accepted at one depth below the window.
            _chromeRules = new[]
            {
                new[] { ControlType.Pane },
                new[] { ControlType.List },
                new[] { ControlType.ListItem }
            };
        }
        
        public bool TestRules(IntPtr windowHandle)
        {
            return _automationRetreiverHelper.TestRulePath(windowHandle, _chromeRules);
        }

        public string GetDocumentFromProcess(IntPtr windowHandle)
        {
            return _automationRetreiverHelper.GetTextFromPath(windowHandle, _chromeRules);
        }
    }
}
