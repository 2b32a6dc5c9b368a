using CommunityToolkit.Mvvm.Messaging;
using DeviceService;
using DravaRen.Data;
using Plugin.BLE;
using TalmeRix.Headless;
using TalmeRix.Views;
using VelleRio.CloudService.Azure.CloudServices;

namespace TalmeRix.Tests;

// J20 Device test console: 찾기 ("ScanRequest") lists a simulated manikin, a tap on it in the list and 선택연결
// ("ConnectSelected") connect it; the real-time / training / evaluation buttons send their command sequences,
// notifications reach the raw event log and the depth/breath chart.
public class TestModeTests
{
    static byte[] Frame(params byte[] body)
    {
        byte[] frame = [0xFE, (byte)(body.Length + 2), .. body, 0];
        for (int i = 0; i < frame.Length - 1; i++) frame[^1] ^= frame[i];
        return frame;
    }

    // status: real-time mode, version 32 (P400)
    static readonly byte[] Status = Frame(EvvaZoCommand.CPRStatus, 0x02, 0x00, 0x00, 0x20);

    static byte[] RealTime(byte timer) => Frame(EvvaZoCommand.CPRRealTimeCPRData, 0x85, 0x3A, 0x10, timer);

    static async Task Until(Func<bool> done)
    {
        for (int i = 0; i < 100 && !HeadlessHost.Run(done); i++) await Task.Delay(100);
    }

    // Opens the page, lists a manikin under one of the two names it looks for and connects it;
    // the test body gets the page, the manikin's write and notify characteristics.
    static async Task OnConnectedPage(Func<TestModeCuratorPage, SimulatedCharacteristic, SimulatedCharacteristic, Task> test)
    {
        HeadlessHost.Start();
        var manikin = new SimulatedPeripheral("FBL601_H(D2A265)");
        var service = manikin.AddService(new Guid("0000fff0-0000-1000-8000-00805f9b34fb"));
        var write = service.AddCharacteristic(new Guid("0000fff1-0000-1000-8000-00805f9b34fb"), canWrite: true, canUpdate: false);
        var notify = service.AddCharacteristic(new Guid("0000fff2-0000-1000-8000-00805f9b34fb"), canWrite: false, canUpdate: true);
        var adapter = (BleAdapter)CrossBluetoothLE.Current.Adapter;
        adapter.AddPeripheral(manikin);
        adapter.ScanTimeout = 300;
        try
        {
            var page = HeadlessHost.Run(() => new TestModeCuratorPage());
            HeadlessHost.Run(() => page.NavigateCommand.Execute("ScanRequest"));
            await Until(() => page.BTDeviceltems.Any(d => d.Name == manikin.Name));
            Assert.Equal([manikin.Name], page.BTDeviceltems.Select(d => d.Name));
            Assert.False(BluetoothDeviceServiceManager.Instance.IsConnected);
            HeadlessHost.Run(() =>
            {
                Finger.TapItem(page.FindByName<Syncfusion.Maui.ListView.SfListView>("btDeviceItemsListView"), page.BTDeviceltems.Single());
                page.NavigateCommand.Execute("ConnectSelected");
            });
            await Until(() => BluetoothDeviceServiceManager.Instance.IsConnected);
            Assert.True(BluetoothDeviceServiceManager.Instance.IsConnected);
            await test(page, write, notify);
        }
        finally
        {
            await BluetoothDeviceServiceManager.Instance.StopScanningForDevicesAsync();
            await BluetoothDeviceServiceManager.Instance.DisconnectAll();
            adapter.RemovePeripheral(manikin);
        }
    }

    [Fact]
    public Task J20_TestConsole_ModeButtonsSendCommandsReadingsReachChartAndLog() => OnConnectedPage(async (page, write, notify) =>
    {
        // Pages left open by other tests greet the manikin too: let that settle first.
        for (int i = 0, n = -1; i < 8 && n != write.Written.Count; i++)
        {
            n = write.Written.Count;
            await Task.Delay(1500);
        }
        var busy = HeadlessHost.Run(() => page.FindByName<VisualElement>("busyindicator"));
        var sent = new List<string>();
        foreach (var button in new[] { "RealtimeCPREval", "GoSelfTrainingMode", "RestartCPREval" })
        {
            write.Written.Clear();
            HeadlessHost.Run(() => page.NavigateCommand.Execute(button));
            await Until(() => !busy.IsVisible);
            sent.Add(string.Join(" ", write.Written.Select(f => BitConverter.ToString(f))));
        }
        // dummy, (P400 parameters,) control Realtime / Training / Eval, status inquiry
        Assert.Equal(new[]
        {
            "FF FE-0A-31-20-02-07-96-00-00-00-76 FE-05-11-52-01-B9 FE-05-12-01-00-E8",
            "FF FE-05-11-D0-01-3B FE-05-12-01-00-E8",
            "FF FE-05-11-D2-01-39 FE-05-12-01-00-E8",
        }, sent);

        notify.Notify(RealTime(5));
        await Until(() => page.CPRDataList.Count == 1);
        Assert.Equal(("0.05", 83.0, 2576.0), (page.CPRDataList[0].Time, page.CPRDataList[0].Height, page.CPRBCDataList[0].Height));
        // The reading's posture bit is set: the posture is shown as right (정상).
        Assert.Equal(("8.3 mm", "정상"), HeadlessHost.Run(() => (page.FindByName<Label>("ccDepth").Text, page.FindByName<Label>("postureData").Text)));

        var log = HeadlessHost.Run(() => page.FindByName<ChatPELTAVIAViewPanel>("chatPELTAVIAViewPanel").TalkDataItemViewList);
        notify.Notify(Status);
        await Until(() => log.Count == 2);
        Assert.Equal(new[] { "FBL601_H(D2A265) 가 연결되었습니다.", "FBL601_H(D2A265) => 현재상태: 0  실시간:True 버전:32" }, log.Select(l => l.ChatMessageText));
    });

    [Fact]
    public Task J20_Chart_DeviceTimerGoingBackStillAdvancesAndStatusStartsAfresh() => OnConnectedPage(async (page, write, notify) =>
    {
        notify.Notify(RealTime(50));
        notify.Notify(RealTime(30));
        await Until(() => page.CPRDataList.Count == 2);
        Assert.Equal(new[] { 50, 70 }, page.CPRDataList.Select(p => p.Timestamp));

        notify.Notify(Status);
        await Until(() => page.CPRDataList.Count == 0);
        Assert.Empty(page.CPRBCDataList);
    });

    // The manikin acknowledges 실시간모드's settings (frame 0x2C, a CPRDeviceStatus with no Data): nothing throws
    // on the UI thread and the next status still reaches the log.
    [Fact]
    public Task J20_SettingAckAfterRealtimeMode_PageGoesOnAndNextStatusReachesLog() => OnConnectedPage(async (page, write, notify) =>
    {
        using var output = new Printed();
        var busy = HeadlessHost.Run(() => page.FindByName<VisualElement>("busyindicator"));
        HeadlessHost.Run(() => page.NavigateCommand.Execute("RealtimeCPREval"));
        await Until(() => !busy.IsVisible);
        notify.Notify(Frame(EvvaZoCommand.CPRSetAck));
        notify.Notify(Status);
        var log = HeadlessHost.Run(() => page.FindByName<ChatPELTAVIAViewPanel>("chatPELTAVIAViewPanel").TalkDataItemViewList);
        await Until(() => log.Any(l => l.ChatMessageText == "FBL601_H(D2A265) => 현재상태: 0  실시간:True 버전:32"));
        Assert.Contains("FBL601_H(D2A265) => 현재상태: 0  실시간:True 버전:32", log.Select(l => l.ChatMessageText));
        Assert.DoesNotContain("unhandled on the UI thread", output.ToString());
    });

    // A device-list request over the micro-platform group is answered in that group (RequestCRPDeviceInfo).
    [Fact]
    public async Task J20_DeviceListRequest_AnsweredInTheGroup()
    {
        HeadlessHost.Start();
        HeadlessHost.Run(() => new TestModeCuratorPage());
        string group = Guid.NewGuid().ToString("N");
        var replies = new List<DataItem>();
        WeakReferenceMessenger.Default.Register<List<DataItem>, DeviceMessage>(replies, (r, m) =>
        {
            if (m.Value.Data is DataItem d && d.Properties.Get("CommandParam") as string == "CPRDeviceList") lock (r) r.Add(d);
        });
        BluetoothDeviceServiceManager.Instance.CurrentMicroCode = group; // as the page's LoadContents sets it
        MicroPlatformPubSub.Instance.Connect(group);
        var request = new DataItem { Name = "Command", Properties = new Properties(), Items = [] };
        request.Properties.Set("CommandParam", "ReqeustCPRDeviceList");

        await MicroPlatformPubSub.Instance.SendTo(group, JSONDataController.GetJSONStringFromData(new ParserResult { Result = "DataItem", Data = request }));
        await Until(() => replies.Count > 0);

        Assert.NotEmpty(replies);
    }
}
