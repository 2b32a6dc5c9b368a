using DeviceService;
using DravaRen.Data;
using Microsoft.Maui.Controls;
using Plugin.BLE;
using TalmeRix.Headless;

namespace TalmeRix.Tests;

// J28 (TalmeRixMultiUserPage) and J29 (AXICPRPersonalMainPage, CPREvalPersonalSimulatorPage): the other
// versions' screens, built on the headless host and driven through their own handlers.
public class MultiPersonalTests
{
    [Fact]
    public async Task J29_PersonalSimulator_ReplaysTheStoredSession()
    {
        HeadlessHost.Start();
        var session = new DataItem { Name = "CPRData", Guid = Guid.NewGuid().ToString().ToUpper(), Properties = new Properties(), Items = new List<DataItem>() };
        for (int i = 1; i <= 20; i++)
        {
            var reading = new DataItem { Name = "CPRDataEvent", Guid = Guid.NewGuid().ToString(), Properties = new Properties(), Items = new List<DataItem>() };
            reading.Properties.Set("CPRRunCount", $"{i}");
            reading.Properties.Set("CPREvResult", "80");
            foreach (var flag in new[] { "IsCPRDeptInsufficent", "IsCPRDeptOverflow", "IsCPRRelaxInsufficent", "IsCPRIntervalError" })
                reading.Properties.Set(flag, "False");
            reading.Properties.Set("IsCPRPosturError", "True");
            session.Items.Add(reading);
        }
        var summary = new DataItem { Name = "LocalCPREvalResult", Guid = session.Guid, Properties = new Properties(), Items = new List<DataItem>() };
        summary.Properties.Set("FileName", session.Guid + ".CPR.JSON");
        DataController.SaveDataItem(Path.Combine(FileSystem.AppDataDirectory, session.Guid + ".CPR.JSON"), session);

        var page = HeadlessHost.Run(() => new CPREvalPersonalSimulatorPage(summary, new TalmeRix.TableDataEntity.Specific.AICPRDataItemEntity()));
        HeadlessHost.Await(() => HeadlessHost.Window.Navigation.PushModalAsync(page));
        await Task.Delay(1000);
        HeadlessHost.Run(() => page.NavigateCommand.Execute("StartSimulator"));
        await Task.Delay(700);
        HeadlessHost.Run(() => page.NavigateCommand.Execute("StopSimulator"));
        var (shown, postureErrors) = HeadlessHost.Run(() => (page.PointerValue, page.CPRErrorDataList.Single(e => e.ErrorKind == "자세이상").ErrorCount));
        HeadlessHost.Await(() => HeadlessHost.Window.Navigation.PopModalAsync());

        Assert.InRange(shown, 1, 20);
        Assert.Equal(shown, (int)postureErrors);
    }
}
