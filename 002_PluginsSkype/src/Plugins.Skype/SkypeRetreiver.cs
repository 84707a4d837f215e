/*
 * Reports the Skype contact whose chat is selected as a chat document. For a process named skype,
 * it takes the first running skype process and checks its main window for the Pane, List, ListItem
 * path. It then reads the selected item's text and keeps the part before the first comma as the
 * contact name.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Automation;
using Oblatix.ManicTime.Common.Localization;
using Oblatix.ManicTime.Shared.DocumentTracking;
using Oblatix.ManicTime.Shared.Helpers;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.Skype
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.By_Process)]
    public class SkypeRetreiver : DocumentRetreiverBase
    {
        protected override bool CheckForProcess(ApplicationInfo application)
        {
            return string.Equals(application.ProcessName, "skype", StringComparison.OrdinalIgnoreCase);
        }

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
        {
            return GetDocumentFromProcess();
        }

        private DocumentInfo GetDocumentFromProcess()
        {
            string contactName = GetContactName();

            // A null or empty name gives no DocumentInfo.
            if (string.IsNullOrEmpty(contactName))
                return null;

            return new DocumentInfo()
            {
                DocumentGroupName = $"chat:{contactName}",
                DocumentName = string.Format("{1} {0}", contactName, Translation.Current["ManicTime.Plugin.Skype.ChatWith"]),
                DocumentType = DocumentTypes.Chat,
            };
        }
        
        private string GetContactName()
        {
            // A new SkypeAutomation, and with it an empty element cache, is created on every call.
            SkypeAutomation sa = new SkypeAutomation();
            
            var process = Process.GetProcessesByName("skype").FirstOrDefault();
            if (process != null)
            {
                IntPtr windowHandle = process.MainWindowHandle;

                if (sa.TestRules(windowHandle))
                {
                    string contactName = sa.GetDocumentFromProcess(windowHandle);

                    // For example, "Name, status" yields "Name"; text without a comma is returned
                    // unchanged.
                    return contactName.Any(c => c == ',') ? contactName.SplitFirst(",").Item1 : contactName;
                }
            }

            // An empty string is returned when no skype process exists or its window lacks the
            // rule path.
            return String.Empty;
        }
    }
}
