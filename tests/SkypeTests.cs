/*
 * Checks that loading the plug-ins registers a single document retriever, the Skype one, and that
 * it gives no document for a process of another name.
 */
using System.Linq;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.Skype;
using Xunit;

public class SkypeTests
{
    [Fact]
    public void RegistersItsRetreiverWhichGivesNoDocumentForAnotherProcess()
    {
        var retreiver = TestPlugins.Load().GetAllInstances<IDocumentRetreiver>().Single();

        Assert.IsType<SkypeRetreiver>(retreiver);
        Assert.Null(retreiver.GetDocument(new ApplicationInfo { ProcessName = "notepad" }));
    }
}
