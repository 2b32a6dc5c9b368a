using System.Diagnostics;
using CommunityToolkit.Maui.Views;
using TalmeRix.Headless;

namespace TalmeRix.Tests;

// J1 Start: the headless host starts the app through MauiProgram.CreateMauiApp(); App shows EmptyPage
// with the mode selector over it, and the mode chosen there reaches App.
public class StartTests
{
    [Fact]
    public void J1_Start_ShowsEmptyPage()
    {
        HeadlessHost.Start();

        Assert.IsType<App>(HeadlessHost.App);
        Assert.IsType<EmptyPage>(HeadlessHost.ShownPages[0]);
        Assert.True(HeadlessHost.Run(() => MainThread.IsMainThread));
        Assert.False(MainThread.IsMainThread);

        CuratorModeSelectorPopup popup = HeadlessHost.Run(() => Popup.OpenPopups.OfType<CuratorModeSelectorPopup>().Single());
        Assert.Same(HeadlessHost.Window.Page, popup.Parent);

        StringWriter trace = new();
        TextWriterTraceListener listener = new(trace);
        Trace.Listeners.Add(listener);
        HeadlessHost.Run(() => popup.NavigateCommand.Execute("SelectDeviceTestMode"));
        Trace.Listeners.Remove(listener);

        Assert.DoesNotContain(popup, HeadlessHost.Run(() => Popup.OpenPopups.ToList()));
        Assert.Contains("App = SelectDeviceTestMode", trace.ToString());
    }
}
