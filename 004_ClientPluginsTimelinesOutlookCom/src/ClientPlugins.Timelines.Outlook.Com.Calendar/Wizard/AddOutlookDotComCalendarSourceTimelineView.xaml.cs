/*
 * Code-behind for the wizard page view; the constructor only loads its XAML.
 */
using System.Windows;
using Oblatix.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.OutlookDotComCalendar.Wizard
{
	public partial class AddOutlookDotComCalendarSourceTimelineView : ViewControl
	{
		public AddOutlookDotComCalendarSourceTimelineView()
		{
			InitializeComponent();
		}
	}
}
