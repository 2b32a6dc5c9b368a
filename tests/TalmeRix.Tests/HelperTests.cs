using CommunityToolkit.Maui.Core;
using DravaRen.Helpers;
using TalmeRix.Headless;

namespace TalmeRix.Tests;

// J17 Toast: SystemMessageHelper shows its text through the toolkit's Toast, on the main thread.
public class HelperTests
{
    [Fact]
    public void J17_ToastMessage_ReachesTheToolkitToast()
    {
        HeadlessHost.Start();
        using var output = new Printed();
        SystemMessageHelper.ToastMessage("예약 정보를 확인했습니다.", ToastDuration.Long, 18);
        HeadlessHost.Run(() => { });

        Assert.Contains("[toast] 예약 정보를 확인했습니다.", output.ToString());
    }
}
