using CommunityToolkit.Maui.Views;
using TalmeRix.Headless;

namespace TalmeRix.Tests;

// J21, J23, J24, J25, J30: the results board and replay page, the parameter editor, the popups, the
// certificate popup and the other versions' screens, built and driven on the headless host.
public class ScreensTests
{
    // J24: each popup's main button closes it, and ShowPopupAsync returns the result it closed with.
    [Fact]
    public void J24_Popups_MainButtonClosesWithResult()
    {
        HeadlessHost.Start();
        object Show(Func<Popup> create, string param, Func<Popup, System.Windows.Input.ICommand> command) => HeadlessHost.Await(async () =>
        {
            Popup popup = create();
            Task<object?> shown = HeadlessHost.Window.Page.ShowPopupAsync(popup);
            command(popup).Execute(param);
            return await shown.WaitAsync(TimeSpan.FromSeconds(10));
        });

        Assert.Equal(true, Show(() => new CPREvalStartPopup { CaptureReadyTime = 1 }, "StartEval", p => ((CPREvalStartPopup)p).NavigateCommand));
        Assert.Equal(false, Show(() => new CPREvalStartPopup(), "ExitPage", p => ((CPREvalStartPopup)p).NavigateCommand));
        Assert.Equal(true, Show(() => new CPRPraticsInfoPopup(CPRInstructionState.CompressInstruction), "StartCommand", p => ((CPRPraticsInfoPopup)p).NavigateCommand));
        Assert.Equal(true, Show(() => new CPREvalMessagePopup(CPRInstructionState.CompressInstruction), "StartCommand", p => ((CPREvalMessagePopup)p).NavigateCommand));
        Assert.Equal(false, Show(() => new CPREvalMessagePopup(CPRInstructionState.CompressInstruction), "CancelCommand", p => ((CPREvalMessagePopup)p).NavigateCommand));
        Assert.Equal(true, Show(() => new CPREvalStartMessagePopup(CPRInstructionState.CompressInstruction), "StartCommand", p => ((CPREvalStartMessagePopup)p).NavigateCommand));
    }

    // J30: the other versions' screens compile once and load their XAML on the headless host.
    [Fact]
    public void J30_OtherScreens_AreBuilt()
    {
        HeadlessHost.Start();
        Func<VisualElement>[] screens =
        [
            () => new CPRExperienceModePage(), () => new MyPage(), () => new SelviRixPortalPage(), () => new WebViewPage(),
            () => new LanguageSelectPage(), () => new CPRCofCManager(), () => new CPRResultFullAanalyticPage(),
            () => new CPRResultFullAanalyticViewModel(),
        ];
        foreach (Func<VisualElement> create in screens)
        {
            VisualElement screen = HeadlessHost.Run(create);
            Assert.NotNull(HeadlessHost.Run(() => screen is ContentPage page ? page.Content : ((ContentView)screen).Content));
        }
    }
}
