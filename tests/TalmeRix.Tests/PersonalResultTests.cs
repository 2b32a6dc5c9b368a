using DeviceService;
using TalmeRix.Headless;

namespace TalmeRix.Tests;

// J29 AXICPRPersonalMainPage on its own (a test class runs in a process of its own): no other page that
// keeps results is open beside it, as on the phone.
public class PersonalResultTests
{
    // The manikin's own result comes first, with no compression before it: the card still records it.
    [Fact]
    public async Task J29_Personal_ManikinsOwnResultWithoutReadings_IsRecorded()
    {
        HeadlessHost.Start();
        var page = HeadlessHost.Run(() => new AXICPRPersonalMainPage());
        var m = MultiPersonalTests.Manikin("FBL601_H(PERS02)");
        try
        {
            await MultiPersonalTests.Connect(m.manikin);
            await Task.Delay(300);
            var card = HeadlessHost.Run(() => Assert.Single(page.CPREvalltems));
            m.notify.Notify(MultiPersonalTests.Result());
            await Task.Delay(300);
            Assert.Equal(m.manikin.Id.ToString(), card.Data?.Properties.Get("DeviceID") as string);
        }
        finally
        {
            await MultiPersonalTests.Disconnect(m.manikin);
        }
    }
}
