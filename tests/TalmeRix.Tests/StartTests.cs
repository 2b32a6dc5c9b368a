/*
 * Checks the app's opening screen and then runs one mode selector per mode, checking where each
 * choice navigates.
 */
using System.Reflection;
using CommunityToolkit.Maui.Views;
using TalmeRix.Headless;

namespace TalmeRix.Tests;

// J1 Start: the headless host starts the app through MauiProgram.CreateMauiApp(); App shows EmptyPage
// with the mode selector over it, and each mode chosen there opens its page.
public class StartTests
{
    [Fact]
    public void J1_Start_ShowsEmptyPage_AndEachModeOpensItsPage()
    {
        HeadlessHost.Start();

        Assert.IsType<App>(HeadlessHost.App);
        Assert.IsType<EmptyPage>(HeadlessHost.ShownPages[0]);
        // Run executes its delegate on the host's UI thread, while the test body itself runs off
        // it, as the next assertion checks.
        Assert.True(HeadlessHost.Run(() => MainThread.IsMainThread));
        Assert.False(MainThread.IsMainThread);

        CuratorModeSelectorPopup popup = HeadlessHost.Run(() => Popup.OpenPopups.OfType<CuratorModeSelectorPopup>().Single());
        Assert.Same(HeadlessHost.Window.Page, popup.Parent);
        // The private token is read by reflection so that later selectors can be built with the
        // same token App gave its own.
        string token = (string)typeof(App).GetField("_modeToken", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(HeadlessHost.App)!;

        foreach ((string mode, Type page) in new[]
        {
            ("SelectDeviceTestMode", typeof(TestModeCuratorPage)),
            ("SelectProfessionalMode", typeof(TalmeRixProPage)),
            ("SelectPublicMode", typeof(TalmeRixMainPage)),
        })
        {
            // The first pass reuses the selector App opened; each choice closes its selector, so
            // later passes build a fresh one.
            popup ??= HeadlessHost.Run(() => new CuratorModeSelectorPopup(token));
            HeadlessHost.Run(() => popup.NavigateCommand.Execute(mode));

            // The chosen page must be both the Shell's current page and the last page the host
            // recorded as shown.
            Assert.IsType(page, HeadlessHost.Run(() => ((Shell)HeadlessHost.Window.Page!).CurrentPage));
            Assert.IsType(page, HeadlessHost.ShownPages[^1]);
            Assert.DoesNotContain(popup, HeadlessHost.Run(() => Popup.OpenPopups.ToList()));
            popup = null;
        }
    }
}
