// Stands in for ManicTime's WPF controls that the plug-ins' views use (WPF: runs only on Windows).
using System.Windows.Controls;

namespace Oblatix.ManicTime.Client.Main.Views
{
    public class ViewControl : UserControl
    {
    }

    public class PlaceholderTextBox : TextBox
    {
        public string Placeholder { get; set; }
    }
}
