using TalmeRix.Headless;

namespace TalmeRix.Tests;

// J1 Start: the headless host starts the app through MauiProgram.CreateMauiApp().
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
    }
}
