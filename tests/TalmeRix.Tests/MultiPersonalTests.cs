/*
 * Builds simulated BLE manikins on the Plugin.BLE adapter, connects them through
 * BluetoothDeviceServiceManager, and feeds them hand-built notification frames to check what the
 * multi-user, personal and simulator pages show. Each test starts the headless host, creates the
 * page on its UI thread with HeadlessHost.Run, then connects, notifies, and waits with fixed
 * delays before reading the page's state back through Run. Manikins are added to the shared
 * adapter in Manikin and removed in Disconnect, usually from a finally block, so one test's
 * peripherals do not stay visible to the next scan. The replay test instead writes a stored
 * session file and lets the simulator page read it.
 */
using Azure.Messaging.WebPubSub;
using Azure.Messaging.WebPubSub.Clients;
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
    /// <summary>
    /// Gives the peripheral one service holding two characteristics: a write-only one whose writes
    /// collect in Written, and an update-only one whose Notify pushes frames to the app; the
    /// peripheral is registered with the adapter before returning.
    /// </summary>
    internal static (SimulatedPeripheral manikin, SimulatedCharacteristic write, SimulatedCharacteristic notify) Manikin(string name)
    {
        var manikin = new SimulatedPeripheral(name);
        var service = manikin.AddService(new Guid("0000fff0-0000-1000-8000-00805f9b34fb"));
        var write = service.AddCharacteristic(new Guid("0000fff1-0000-1000-8000-00805f9b34fb"), canWrite: true, canUpdate: false);
        var notify = service.AddCharacteristic(new Guid("0000fff2-0000-1000-8000-00805f9b34fb"), canWrite: false, canUpdate: true);
        ((BleAdapter)CrossBluetoothLE.Current.Adapter).AddPeripheral(manikin);
        return (manikin, write, notify);
    }

    // One compression (CPRComplete frame): run count 1, no error flags, interval 300, result 80.
    static byte[] Compression()
    {
        byte[] frame = { 0xFE, 0x08, EvvaZoCommand.CPRComplete, 0x01, 0x00, 0x01, 0x2C, 0x50, 0x00 };
        // The last byte starts at zero and XOR-folds every earlier byte into itself, so it ends as
        // the XOR checksum of the frame.
        for (int i = 0; i < frame.Length - 1; i++) frame[^1] ^= frame[i];
        return frame;
    }

    // The manikin's own result (CPRStatusExt frame): overall 80, then level and count for depth, speed, relax, posture.
    internal static byte[] Result()
    {
        byte[] frame = { 0xFE, 0x0C, EvvaZoCommand.CPRStatusExt, 80, 60, 4, 70, 4, 50, 4, 90, 4, 0x00 };
        // Same XOR checksum into the trailing byte as in Compression.
        for (int i = 0; i < frame.Length - 1; i++) frame[^1] ^= frame[i];
        return frame;
    }

    /// <summary>
    /// ScanTimeout is cut to 300 so the scan ends quickly; the state must be turned on before
    /// scanning, and ConnectDeviceName limits connections to these manikins' names.
    /// </summary>
    internal static async Task Connect(params SimulatedPeripheral[] manikins)
    {
        var manager = BluetoothDeviceServiceManager.Instance;
        ((BleAdapter)CrossBluetoothLE.Current.Adapter).ScanTimeout = 300;
        await manager.TrySetStateAsync(true);
        manager.ConnectDeviceName = manikins.Select(m => m.Name).ToList();
        await manager.StartScanningAndConnect();
    }

    internal static async Task Disconnect(params SimulatedPeripheral[] manikins)
    {
        await BluetoothDeviceServiceManager.Instance.DisconnectAll();
        // Dropping the peripherals from the adapter keeps later scans in this process from finding
        // them.
        foreach (var m in manikins) ((BleAdapter)CrossBluetoothLE.Current.Adapter).RemovePeripheral(m);
    }

    [Fact]
    public async Task J28_MultiUser_EachManikinGetsACardAndItsReadingReachesThatCard()
    {
        HeadlessHost.Start();
        var page = HeadlessHost.Run(() => new TalmeRixMultiUserPage());
        var a = Manikin("FBL601_H(MULTIA)");
        var b = Manikin("FBL601_H(MULTIB)");
        try
        {
            await Connect(a.manikin, b.manikin);
            // Gives the manager time to raise its connected events, which is when the page adds
            // its cards.
            await Task.Delay(300);
            var cards = HeadlessHost.Run(() => page.CPREvalltems.ToList());
            // Both lists are ordered first, since the card order depends on connection order.
            Assert.Equal(new[] { a.manikin.Name, b.manikin.Name }.Order(), cards.Select(c => c.Name).Order());

            // The restart command is sent, then two seconds pass before any frame, so the reading
            // arrives after the evaluation has restarted.
            HeadlessHost.Run(() => page.MDXContentItemCommand.Execute("RestartCPREval"));
            await Task.Delay(2000);
            b.notify.Notify(Compression());
            await Task.Delay(300);

            var cardB = cards.Single(c => c.Name == b.manikin.Name);
            Assert.Equal(b.manikin.Id.ToString(), cardB.Data?.Properties.Get("DeviceID") as string);
            // Only manikin B was notified, so A's card must still have no data; this checks that
            // readings are routed by device.
            Assert.Null(cards.Single(c => c.Name == a.manikin.Name).Data);
        }
        finally
        {
            await Disconnect(a.manikin, b.manikin);
        }
    }

    [Fact]
    public async Task J29_Personal_TrainingModeIsSentAndAReadingFillsTheCard()
    {
        HeadlessHost.Start();
        var page = HeadlessHost.Run(() => new AXICPRPersonalMainPage());
        var m = Manikin("FBL601_H(PERS01)");
        try
        {
            await Connect(m.manikin);
            await Task.Delay(300);
            var card = HeadlessHost.Run(() => Assert.Single(page.CPREvalltems));

            m.notify.Notify(Compression());
            await Task.Delay(300);
            Assert.Equal(m.manikin.Id.ToString(), card.Data?.Properties.Get("DeviceID") as string);

            // Earlier writes, such as those made while connecting, are cleared so the assertion
            // sees only what GoSelfTrainingMode sends.
            lock (m.write.Written) m.write.Written.Clear();
            HeadlessHost.Run(() => page.NavigateCommand.Execute("GoSelfTrainingMode"));
            await Task.Delay(1500);
            // Written frames are matched as hyphenated hex, so this only checks that some write
            // begins with these four bytes.
            Assert.Contains(m.write.Written, w => BitConverter.ToString(w).StartsWith("FE-05-11-D0"));
        }
        finally
        {
            await Disconnect(m.manikin);
        }
    }

    // A remote viewer in the page's group asks for the device list: the page answers through
    // BluetoothDeviceServiceManager.RequestCommand(parseretult) with its cards' manikins.
    [Fact]
    public async Task J29_Personal_ARemoteViewerAsksForTheDeviceListAndGetsTheManikins()
    {
        HeadlessHost.Start();
        var page = HeadlessHost.Run(() => new AXICPRPersonalMainPage());
        var m = Manikin("FBL601_H(PERS02)");
        var viewer = new WebPubSubClient(new WebPubSubServiceClient("Endpoint=https://pubsub.example;AccessKey=<ACCESS_KEY>;Version=1.0;", "chatcpr").GetClientAccessUri());
        // RunContinuationsAsynchronously keeps the awaiting test from resuming inline inside the
        // client's receive handler.
        var reply = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Any group message whose data contains DeciceItem completes the reply; other group
        // traffic is ignored.
        viewer.GroupMessageReceived += e => { if (e.Message.Data.ToString().Contains("DeciceItem")) reply.TrySetResult(e.Message.Data.ToString()); return Task.CompletedTask; };
        try
        {
            await Connect(m.manikin);
            HeadlessHost.Await(() => HeadlessHost.Window.Navigation.PushModalAsync(page));
            // Polls for up to 10 seconds (100 times 100 ms) until the pushed page has a micro code
            // and the manager reports the same one; it does not fail on timeout, and the reply
            // wait below then decides.
            for (int i = 0; i < 100 && (page.MicroCode == null || BluetoothDeviceServiceManager.Instance.CurrentMicroCode != page.MicroCode); i++) await Task.Delay(100);
            await viewer.StartAsync();
            await viewer.JoinGroupAsync(page.MicroCode);
            var ask = new DataItem { Name = "Command", Guid = Guid.NewGuid().ToString().ToUpper(), Properties = new Properties(), Items = new List<DataItem>() };
            ask.Properties.Set("CommandParam", "ReqeustCPRDeviceList");
            // The request is a DataItem named Command with CommandParam ReqeustCPRDeviceList,
            // wrapped in a ParserResult and sent to the page's group as JSON.
            await viewer.SendToGroupAsync(page.MicroCode, BinaryData.FromString(JSONDataController.GetJSONStringFromData(new ParserResult { Result = "DataItem", Data = ask })), WebPubSubDataType.Json);

            Assert.Contains(m.manikin.Name, await reply.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        }
        finally
        {
            HeadlessHost.Await(() => HeadlessHost.Window.Navigation.PopModalAsync());
            await Disconnect(m.manikin);
        }
    }

    // A manikin gone out of range, tapped in the device list: the page shows its connection error.
    [Fact]
    public async Task J29_Personal_AManikinOutOfRangeTappedInTheListShowsTheConnectionError()
    {
        HeadlessHost.Start();
        var page = HeadlessHost.Run(() => new AXICPRPersonalMainPage());
        var m = Manikin("FBL601_H(PERS03)");
        await Connect(m.manikin);
        await Task.Delay(300);
        // The manikin is disconnected and removed after its entry is listed, so tapping the entry
        // below must fail to connect.
        await Disconnect(m.manikin);

        HeadlessHost.Run(() =>
        {
            // Walks SfListView, its ScrollView, then its Layout to the entries; Single requires
            // exactly one entry, the one for this manikin.
            var entry = ((Layout)((ScrollView)((Syncfusion.Maui.ListView.SfListView)page.FindByName("btDeviceItemsListView")).Content).Content).Children.OfType<View>().Single();
            Finger.Tap(entry);
        });
        await Task.Delay(500);
        Assert.True(HeadlessHost.Run(() => ((View)page.FindByName("connectDeviceGrid")).IsVisible));
    }

    // A replay of three readings, left running past its end: it stops at the last reading and shows
    // the counts of all three; nothing throws on the UI thread.
    [Fact]
    public async Task J29_PersonalSimulator_ReplaysTheStoredSession()
    {
        HeadlessHost.Start();
        var session = new DataItem { Name = "CPRData", Guid = Guid.NewGuid().ToString().ToUpper(), Properties = new Properties(), Items = new List<DataItem>() };
        // Each of the three readings has run count 1 to 3, result 80, every error flag False
        // except posture, which is True.
        for (int i = 1; i <= 3; i++)
        {
            var reading = new DataItem { Name = "CPRDataEvent", Guid = Guid.NewGuid().ToString(), Properties = new Properties(), Items = new List<DataItem>() };
            reading.Properties.Set("CPRRunCount", $"{i}");
            reading.Properties.Set("CPREvResult", "80");
            foreach (var flag in new[] { "IsCPRDeptInsufficent", "IsCPRDeptOverflow", "IsCPRRelaxInsufficent", "IsCPRIntervalError" })
                reading.Properties.Set(flag, "False");
            reading.Properties.Set("IsCPRPosturError", "True");
            session.Items.Add(reading);
        }
        foreach (var (key, value) in new[] { ("CPREvalLevel", 80), ("CPRDeptLevel", 60), ("CPRSpeedLevel", 70), ("CPRRelaxLevel", 50), ("CPRPostureLevel", 90) })
            session.Properties.Set(key, $"{value}");
        foreach (var count in new[] { "CPRDeptSucessCount", "CPRSpeedSucessCount", "CPRRelaSucessCount", "CPRPostureSucessCount" })
            session.Properties.Set(count, "3");
        var summary = new DataItem { Name = "LocalCPREvalResult", Guid = session.Guid, Properties = new Properties(), Items = new List<DataItem>() };
        summary.Properties.Set("FileName", session.Guid + ".CPR.JSON");
        // The session is saved under AppDataDirectory with the name stored in the summary's
        // FileName, so the simulator page can load it from the summary.
        DataController.SaveDataItem(Path.Combine(FileSystem.AppDataDirectory, session.Guid + ".CPR.JSON"), session);

        var page = HeadlessHost.Run(() => new CPREvalPersonalSimulatorPage(summary, new TalmeRix.TableDataEntity.Specific.AICPRDataItemEntity()));
        HeadlessHost.Await(() => HeadlessHost.Window.Navigation.PushModalAsync(page));
        await Task.Delay(1000);
        using var output = new Printed();
        HeadlessHost.Run(() => page.NavigateCommand.Execute("StartSimulator"));
        // 1.5 seconds is meant to outlast the three-reading replay, so the check also covers the
        // replay running past its end.
        await Task.Delay(1500);
        var (shown, postureErrors) = HeadlessHost.Run(() => (page.PointerValue, page.CPRErrorDataList.Single(e => e.ErrorKind == "자세이상").ErrorCount));
        // The full analysis shows the stored levels, not a perfect score.
        var analysis = HeadlessHost.Run(() => (Grid)page.FindByName<CPRResultFullAanalyticViewModel>("fullAanalyticViewModel").Content);
        var levels = HeadlessHost.Run(() => ((CPRResultFullAanalyticPage)analysis.BindingContext).CPResultDataList.Select(d => d.Level).ToList());
        // Finds the result card whose label's first span reads 자세, takes its first child as the
        // radial gauge, and reads its first axis's first pointer.
        var postureGauge = HeadlessHost.Run(() => ((Syncfusion.Maui.Gauges.SfRadialGauge)analysis.Children.OfType<Grid>().SelectMany(g => g.Children.OfType<Border>())
            .Select(card => (Grid)card.Content).First(g => g.Children.OfType<Label>().Any(l => l.FormattedText?.Spans[0].Text == "자세")).Children[0]).Axes[0].Pointers[0].Value);
        HeadlessHost.Await(() => HeadlessHost.Window.Navigation.PopModalAsync());

        // 3 is the last reading's run count, and 3 posture errors come from the one True posture
        // flag per reading.
        Assert.Equal((3, 3), (shown, (int)postureErrors));
        // These are the stored depth, speed, relax and posture levels from the session properties;
        // the overall CPREvalLevel 80 is not in this list.
        Assert.Equal([60, 70, 50, 90], levels);
        Assert.Equal(90, postureGauge);
        Assert.DoesNotContain("[host] unhandled", output.ToString());
    }
}
