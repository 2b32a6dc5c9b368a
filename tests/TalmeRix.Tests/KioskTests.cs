using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Views;
using Syncfusion.Maui.TabView;
using TalmeRix.Headless;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;

namespace TalmeRix.Tests;

// J27 the kiosk page (TalmeRixKioskPublicModePage, built from both kiosk versions): its XAML loads on the
// headless host and its own tab switch and NavigateCommand drive the closing quiz.
public class KioskTests
{
    static (TalmeRixKioskPublicModePage page, TalmeRixKioskPublicModePage.AnswerPanel answers) OpenQuiz()
    {
        HeadlessHost.Start();
        var page = HeadlessHost.Run(() => new TalmeRixKioskPublicModePage());
        HeadlessHost.Run(() => page.FindByName<SfTabView>("kindMethodTab").SelectedIndex = 3);
        return (page, HeadlessHost.Run(() => page.CurrentAnswerPanel));
    }

    static void Until(Func<bool> done)
    {
        for (int i = 0; i < 200 && !HeadlessHost.Run(done); i++) Thread.Sleep(50);
        Assert.True(HeadlessHost.Run(done));
    }

    [Fact]
    public void J27_Kiosk_QuizTab_AnswerFillsTheSelectedBlank()
    {
        var (page, answers) = OpenQuiz();
        Assert.Equal(-1, answers.SelectedItem);

        HeadlessHost.Run(() => page.NavigateCommand.Execute("Answer2TextRequest"));
        Assert.Equal((1, Colors.Red), (answers.SelectedItem, answers.Answer2TextRequestBK));

        HeadlessHost.Run(() => page.NavigateCommand.Execute("Answer1"));
        Assert.Equal("119에 신고", answers.Answer2Text);
    }

    // The answer buttons are cross-wired to the blanks: "Answer1" fills only the second blank.
    [Fact]
    public void J27_Kiosk_QuizAnswerForAnotherBlank_FillsNothing()
    {
        var (page, answers) = OpenQuiz();

        HeadlessHost.Run(() => page.NavigateCommand.Execute("Answer1TextRequest"));
        HeadlessHost.Run(() => page.NavigateCommand.Execute("Answer1"));

        Assert.True(string.IsNullOrEmpty(answers.Answer1Text));
        Assert.True(string.IsNullOrEmpty(answers.Answer2Text));
    }

    // The video buttons play the file of the index they set (AED 0, CC 1, AR 2).
    [Fact]
    public void J27_Kiosk_CCAndARVideoCommandsPlayTheirFiles()
    {
        HeadlessHost.Start();
        var page = HeadlessHost.Run(() => new TalmeRixKioskPublicModePage());
        var media = HeadlessHost.Run(() => page.FindByName<MediaElement>("mediaElement"));
        foreach (var (command, file) in new[] { ("OpenCCVideo", "cprcontents_cc.mp4"), ("OpenARVideo", "cprcontents_ar.mp4") })
        {
            File.WriteAllBytes(Path.Combine(FileSystem.CacheDirectory, file), new byte[16]);
            HeadlessHost.Run(() => page.NavigateCommand.Execute(command));
            Assert.Equal((file, MediaElementState.Playing), HeadlessHost.Run(() => (Path.GetFileName(media.Source?.Path), media.CurrentState)));
        }
    }

    // A trainee checks in with a reservation code (azurite) typed into the entry; then the console wakes
    // the booth over the page's group. The page acts on it and nothing throws on the UI thread.
    [Fact]
    public async Task J27_Kiosk_AfterACheckIn_AConsoleMessageIsActedOnWithoutThrowing()
    {
        HeadlessHost.Start();
        var page = HeadlessHost.Run(() =>
        {
            var shown = new TalmeRixKioskPublicModePage();
            HeadlessHost.Window.Page = new Shell { Items = { shown } };
            return shown;
        });
        // Loaded joins the booth's group (its micro code), then gives the join link.
        Until(() => page.AddUSerUrl.EndsWith("?microcode=" + page.MicroCode));
        string code = Random.Shared.Next(10000000, 99999999).ToString();
        string booth = HeadlessHost.Run(() => page.CurrentPELTAVIACuratorDataEntity?.RowKey) ?? Guid.NewGuid().ToString().ToUpper();
        var reservation = new PELTAVIACuratorReservationDataEntity(Guid.NewGuid().ToString().ToUpper(), booth)
        {
            Name = "홍길동", ReservationCode = code, ReservationStatus = "Reserved",
            ReservationStartDate = DateTime.UtcNow, ReservationEndDate = DateTime.UtcNow.AddMinutes(30),
        };
        Assert.True(await PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorReservationDataEntityAsync(reservation));
        using var output = new Printed();
        HeadlessHost.Run(() => { var entry = page.FindByName<Entry>("editUserName"); entry.Text = code; entry.SendCompleted(); });
        Until(() => page.CurrentCPROperationState == CPROperationState.VideoEducation);

        await MicroPlatformPubSub.Instance.SendTo(page.MicroCode, "{\"Result\":\"CPRDeviceCommand\",\"Data\":{\"Command\":\"WakeUp\"}}");
        Until(() => page.CurrentCPROperationState == CPROperationState.ReservationRegisteration);
        Assert.DoesNotContain("[host] unhandled", output.ToString());
    }
}
