using DeviceService;
using DravaRen.Data;
using DravaRen.Helpers;
using Plugin.BLE;
using RGPopup.Maui.Services;
using TalmeRix.Headless;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;

namespace TalmeRix.Tests;

// J19: the operator console TalmeRixProPage, built on the headless host and driven through its own
// handlers and controls, with simulated manikins on the Bluetooth stand-in.
public class ProPageTests
{
    static BleAdapter Adapter => (BleAdapter)CrossBluetoothLE.Current.Adapter;

    static T Until<T>(Func<T> probe)
    {
        for (int i = 0; i < 200; i++)
        {
            T value = HeadlessHost.Run(probe);
            if (value is not null && !value.Equals(false)) return value;
            Thread.Sleep(50);
        }
        throw new TimeoutException();
    }

    // Each new panel starts its manikin (training mode, then a status inquiry); the test waits until
    // the manikin has been quiet for a second and starts from an empty write log.
    static void Settle(SimulatedCharacteristic write)
    {
        for (int count = -1; count != write.Written.Count; Thread.Sleep(1000)) count = write.Written.Count;
        lock (write.Written) write.Written.Clear();
    }

    static byte[] Frame(params byte[] body)
    {
        byte[] frame = [0xFE, (byte)(body.Length + 2), .. body, 0];
        for (int i = 0; i < frame.Length - 1; i++) frame[^1] ^= frame[i];
        return frame;
    }

    // A depth reading (tenths of a millimetre) at the manikin's timer tick t.
    static byte[] Reading(int depth, byte t) => Frame(EvvaZoCommand.CPRRealTimeCPRData, (byte)(0x80 | depth / 16), (byte)(depth % 16 * 16), 0, t);

    // The trainee's strokes: two full compressions, then the manikin at rest.
    static void TwoCompressions(SimulatedCharacteristic notify)
    {
        byte t = 0;
        int[] stroke = [110, 220, 330, 440, 550, 450, 350, 250, 150, 50, 0];
        foreach (int depth in stroke.Concat(stroke).Concat(new int[5]))
        {
            notify.Notify(Reading(depth, t += 5));
            Thread.Sleep(30);
        }
    }

    // The operator types the evaluation's size into the drawer (cycles, compressions; no breaths) and saves it.
    static void SetEvaluationSize(TalmeRixProPage page, int cycles, int compressions) => HeadlessHost.Run(() =>
    {
        var entries = ((Layout)page.FindByName<Syncfusion.Maui.NavigationDrawer.SfNavigationDrawer>("navigationDrawer").DrawerContentView).Children.OfType<Entry>().ToList();
        (entries[0].Text, entries[1].Text, entries[2].Text) = (cycles.ToString(), compressions.ToString(), "0");
        page.NavigateCommand.Execute("SaveCPREnvData");
    });

    // A manikin in range: its write (fff1) and notify (fff2) characteristics.
    static (SimulatedPeripheral Device, SimulatedCharacteristic Write, SimulatedCharacteristic Notify) Manikin(string name)
    {
        var manikin = new SimulatedPeripheral(name);
        var service = manikin.AddService(new Guid("0000fff0-0000-1000-8000-00805f9b34fb"));
        var write = service.AddCharacteristic(new Guid("0000fff1-0000-1000-8000-00805f9b34fb"), canWrite: true, canUpdate: false);
        var notify = service.AddCharacteristic(new Guid("0000fff2-0000-1000-8000-00805f9b34fb"), canWrite: false, canUpdate: true);
        Adapter.AddPeripheral(manikin);
        Adapter.ScanTimeout = 300;
        return (manikin, write, notify);
    }

    static async Task Cleanup(params SimulatedPeripheral[] manikins)
    {
        await BluetoothDeviceServiceManager.Instance.DisconnectAll();
        foreach (var manikin in manikins) Adapter.RemovePeripheral(manikin);
    }

    static TalmeRixProPage NewPage()
    {
        HeadlessHost.Start();
        return HeadlessHost.Run(() => new TalmeRixProPage());
    }

    // The operator presses 찾기 in the drawer, taps the manikin in the list it fills and presses 선택연결.
    static void ScanAndSelect(TalmeRixProPage page, string name)
    {
        HeadlessHost.Run(() => page.NavigateCommand.Execute("ScanRequest"));
        Pick(page, Until(() => page.BTDeviceltems.FirstOrDefault(d => d.Name == name)));
    }

    static void Pick(TalmeRixProPage page, object listed) => HeadlessHost.Run(() =>
    {
        Finger.TapItem(page.FindByName<Syncfusion.Maui.ListView.SfListView>("btDeviceItemsListView"), listed);
        page.NavigateCommand.Execute("ConnectSelected");
    });

    // Connects a manikin through the console's own controls, runs the test, then takes it away.
    static async Task WithManikin(string name, Func<TalmeRixProPage, SimulatedCharacteristic, SimulatedCharacteristic, Task> test, Func<TalmeRixProPage> open = null)
    {
        var (manikin, write, notify) = Manikin(name);
        try
        {
            var page = (open ?? NewPage)();
            ScanAndSelect(page, name);
            Until(() => page.CPREvalltems.SingleOrDefault(p => p.Name == name && p.Device == manikin));
            await test(page, write, notify);
        }
        finally
        {
            await Cleanup(manikin);
        }
    }

    // The console opened as the app opens it (its Loaded handler runs); it reconnects the stored manikins.
    static TalmeRixProPage Restart() => HeadlessHost.Run(() =>
    {
        var page = new TalmeRixProPage();
        HeadlessHost.Window.Page = new Shell { Items = { page } };
        return page;
    });

    // A trainee checks in with a reservation code of this booth (azurite), skips the videos in test mode.
    static async Task CheckIn(TalmeRixProPage page, string name = "홍길동")
    {
        string code = Random.Shared.Next(10000000, 99999999).ToString();
        string booth = HeadlessHost.Run(() => page.CurrentPELTAVIACuratorDataEntity?.RowKey) ?? Guid.NewGuid().ToString().ToUpper();
        var reservation = new PELTAVIACuratorReservationDataEntity(Guid.NewGuid().ToString().ToUpper(), booth)
        {
            Name = name, Number = "01012345678", ReservationCode = code, ReservationStatus = "Reserved",
            ReservationStartDate = DateTime.UtcNow, ReservationEndDate = DateTime.UtcNow.AddMinutes(30),
        };
        Assert.True(await PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorReservationDataEntityAsync(reservation));
        HeadlessHost.Run(() =>
        {
            page.FindByName<Entry>("editRegCode").Text = code;
            page.NavigateCommand.Execute("CheckRegisteration");
        });
        Until(() => page.UserName == name);
    }

    // Picked from the drawer's list the manikin gets a panel; selecting it marks it, and "RestartCPREval"
    // sends the manikin its control command. After a restart the console reconnects it by itself.
    [Fact]
    public Task J19_ManikinConnectedFromTheList_CommandReachesIt_ReconnectedAfterRestart() => WithManikin("FBL601_H(PRO01)", async (page, write, _) =>
    {
        var panel = HeadlessHost.Run(() => page.CPREvalltems.Single());
        HeadlessHost.Run(() => page.MDXContentItemCommand.Execute(panel.CurrentCommandParamData));
        Until(() => panel.IsSelected);

        Settle(write);
        HeadlessHost.Run(() => page.NavigateCommand.Execute("RestartCPREval"));
        Until(() => write.Written.Count > 0);
        Assert.Equal("FE-05-11-D2-01-39", BitConverter.ToString(write.Written[0]));

        await BluetoothDeviceServiceManager.Instance.DisconnectAll();
        var again = Restart();
        Until(() => again.CPREvalltems.Any(p => p.Name == "FBL601_H(PRO01)" && p.Device?.State == Plugin.BLE.Abstractions.DeviceState.Connected));
    });

    // Picked from the list but gone out of range before 선택연결: the console shows its connection error.
    [Fact]
    public async Task J19_ListedManikinOutOfRange_ShowsConnectionError()
    {
        var (manikin, _, _) = Manikin("FBL601_H(PRO04)");
        using var output = new Printed();
        try
        {
            var page = NewPage();
            HeadlessHost.Run(() => page.NavigateCommand.Execute("ScanRequest"));
            var listed = Until(() => page.BTDeviceltems.FirstOrDefault(d => d.Name == manikin.Name));
            Adapter.RemovePeripheral(manikin);
            Pick(page, listed);
            Until(() => output.ToString().Contains("[alert] 블루트스 연결오류: FBL601_H(PRO04)을 연결할수 없습니다."));
        }
        finally
        {
            await Cleanup(manikin);
        }
    }

    // FindDevice (beside 찾기) connects the two manikins the console names, one panel each; a reading reaches
    // only its manikin's panel, and one panel's StartEval puts only its manikin (a P400, by its status) into
    // real-time evaluation: nothing goes to the other.
    [Fact]
    public async Task J19_FindDevice_ConnectsTheNamedManikins_EachPanelOnItsOwn()
    {
        var a = Manikin("FBL601_H(D2A265)");
        var b = Manikin("FBL601_H(22541B)");
        try
        {
            var page = NewPage();
            HeadlessHost.Run(() => Finger.Press(page.FindByName<Syncfusion.Maui.NavigationDrawer.SfNavigationDrawer>("navigationDrawer").DrawerContentView, "FindDevice"));
            var panelA = Until(() => page.CPREvalltems.SingleOrDefault(p => p.Device == a.Device));
            var panel = Until(() => page.CPREvalltems.SingleOrDefault(p => p.Device == b.Device));
            // Each panel greets its manikin, ending with a status inquiry.
            Until(() => new[] { a, b }.All(m => m.Write.Written.ToList().Any(f => f.Length > 2 && f[2] == 0x12)));
            a.Notify.Notify(Reading(330, 5));
            Until(() => panelA.CPREvalPanelContent.PointerLevelPercentValue == 33);
            Assert.Equal(0, HeadlessHost.Run(() => panel.CPREvalPanelContent.PointerLevelPercentValue));

            await CheckIn(page);
            HeadlessHost.Run(() =>
            {
                page.FindByName<Syncfusion.Maui.Buttons.SfCheckBox>("testmodeCheckBox").IsChecked = true;
                page.NavigateCommand.Execute("SkipVideoEducation");
            });
            b.Notify.Notify(Frame(EvvaZoCommand.CPRStatus, 0x02, 0x00, 0x00, 0x20)); // B answers its inquiry: a P400
            Until(() => panel.Version == "P400" && page.CanEvalOrTraining);
            Settle(a.Write);
            Settle(b.Write);

            HeadlessHost.Run(() => page.MDXContentItemCommand.Execute(panel.CurrentCommandParamDataStartEval));
            Until(() => b.Write.Written.Count == 3);
            Assert.Equal("FF FE-05-11-52-01-B9 FE-05-12-01-00-E8", string.Join(" ", b.Write.Written.Select(f => BitConverter.ToString(f))));
            Thread.Sleep(1000);
            Assert.Empty(a.Write.Written);
        }
        finally
        {
            await Cleanup(a.Device, b.Device);
        }
    }

    // Two manikins picked from the list; the operator taps one and presses 선택연결끊기, answering yes:
    // only that manikin loses its panel and its connection, the other stays connected.
    [Fact]
    public async Task J19_DisconnectSelected_LeavesTheOtherManikinConnected()
    {
        var a = Manikin("FBL601_H(PRO09)");
        var b = Manikin("FBL601_H(PRO10)");
        try
        {
            var page = NewPage();
            ScanAndSelect(page, a.Device.Name);
            Until(() => page.CPREvalltems.SingleOrDefault(p => p.Device == a.Device));
            ScanAndSelect(page, b.Device.Name);
            var panel = Until(() => page.CPREvalltems.SingleOrDefault(p => p.Device == b.Device));
            HeadlessHost.AlertAnswer = true;
            HeadlessHost.Run(() =>
            {
                Finger.TapItem(page.FindByName<Syncfusion.Maui.ListView.SfListView>("btDeviceItemsListView"), page.BTDeviceltems.First(d => d.Name == a.Device.Name));
                Finger.Press(page.FindByName<Syncfusion.Maui.NavigationDrawer.SfNavigationDrawer>("navigationDrawer").DrawerContentView, "선택연결끊기");
            });
            Until(() => page.CPREvalltems.Count == 1 && a.Device.State == Plugin.BLE.Abstractions.DeviceState.Disconnected);
            Assert.Equal(Plugin.BLE.Abstractions.DeviceState.Connected, HeadlessHost.Run(() => panel.Device.State));
        }
        finally
        {
            HeadlessHost.AlertAnswer = false;
            await Cleanup(a.Device, b.Device);
        }
    }

    // An older manikin sends its own result (CPRStatusExt) with no readings before it: the panel still
    // starts a record and keeps the result.
    [Fact]
    public Task J19_ManikinsOwnResult_WithoutReadings_IsRecorded() => WithManikin("FBL601_H(PRO11)", async (page, write, notify) =>
    {
        var panel = HeadlessHost.Run(() => page.CPREvalltems.Single());
        notify.Notify(Frame(EvvaZoCommand.CPRStatusExt, 80, 60, 4, 70, 4, 50, 4, 90, 4));
        Until(() => panel.Data?.Properties.Get("DataKind") as string == "CRPEvalCompleteData");
        await Task.CompletedTask;
    });

    // The manikin starts an evaluation (status: mode 1, version 17) on a console whose camera has no square
    // size: the evaluation is recorded all the same, at the camera's own size.
    [Fact]
    public Task J19_EvaluationStart_RecordsOnACameraWithoutSquareSizes() => WithManikin("FBL601_H(PRO12)", async (page, write, notify) =>
    {
        using var output = new Printed();
        DateTime start = DateTime.UtcNow;
        HeadlessHost.Run(() => page.FindByName<Camera.MAUI.CameraView>("cameraView").Camera = new Camera.MAUI.CameraInfo { Name = "Back Camera", AvailableResolutions = { new Size(640, 480) } });
        notify.Notify(Frame(EvvaZoCommand.CPRStatus, 0x08, 0x00, 0x00, 0x11));
        Until(() => page.FindByName<Image>("recordStatus").Source is FileImageSource { File: "startrecord_60.png" });
        Assert.Contains(Directory.GetFiles(FileSystem.CacheDirectory, "*.mp4"), f => File.GetLastWriteTimeUtc(f) >= start.AddSeconds(-1));
        Assert.DoesNotContain("[host] unhandled", output.ToString());
        await Task.CompletedTask;
    });

    // A P400 in real-time evaluation (1 cycle of 2 compressions): after the readings its Result
    // button shows the panel's scores as SaveStreamingData wrote them.
    [Fact]
    public Task J19_ResultButton_ShowsTheScoreOfTheReadings() => WithManikin("FBL601_H(PRO07)", async (page, write, notify) =>
    {
        var panel = HeadlessHost.Run(() => page.CPREvalltems.Single());
        SetEvaluationSize(page, 1, 2);
        notify.Notify(Frame(EvvaZoCommand.CPRStatus, 0x0A, 0x00, 0x00, 0x20));
        Until(() => panel.Version == "P400" && panel.CurrentCPRDataParaser.IsEvaluationMode);
        TwoCompressions(notify);
        Until(() => panel.IsEvalCompleted && panel.Data?.Properties.Get("TotalCPRLevel") != null);

        HeadlessHost.Run(() => page.MDXContentItemCommand.Execute(panel.CurrentCommandParamDataViewCPRResult));
        Until(() => page.IsCPREvalResultShow);
        Assert.Equal("100", HeadlessHost.Run(() => page.FindByName<Label>("TotalScoreLabel").Text));
    });

    // A checked-in trainee passes the evaluation on a manikin picked from the list: the complete popup opens,
    // and accepting it completes the reservation and texts the trainee the result.
    [Fact]
    public Task J19_PassedEvaluation_CompletesTheReservationAndTextsTheResult() => WithManikin("FBL601_H(PRO08)", async (page, write, notify) =>
    {
        var panel = HeadlessHost.Run(() => page.CPREvalltems.Single(p => p.Device != null));
        Until(() => page.CurrentPELTAVIACuratorDataEntity);
        await CheckIn(page);
        string reservation = HeadlessHost.Run(() => page.CurrentPELTAVIACuratorReservationDataEntity.RowKey);
        SetEvaluationSize(page, 1, 2);
        HeadlessHost.Run(() =>
        {
            page.FindByName<Syncfusion.Maui.Buttons.SfCheckBox>("testmodeCheckBox").IsChecked = true;
            page.NavigateCommand.Execute("SkipVideoEducation");
        });
        notify.Notify(Frame(EvvaZoCommand.CPRStatus, 0x02, 0x00, 0x00, 0x20));
        Until(() => panel.Version == "P400" && page.CanEvalOrTraining);
        HeadlessHost.Run(() => page.MDXContentItemCommand.Execute(panel.CurrentCommandParamDataStartEval));
        notify.Notify(Frame(EvvaZoCommand.CPRStatus, 0x0A, 0x00, 0x00, 0x20));
        Until(() => panel.CurrentCPRDataParaser.IsEvaluationMode);
        TwoCompressions(notify);
        var popup = Until(() => page.FindByName<Syncfusion.Maui.Popup.SfPopup>("completeReservationpopup") is { IsOpen: true } open ? open : null);

        using var output = new Printed();
        HeadlessHost.Run(() => popup.AcceptCommand.Execute(null));
        Until(() => output.ToString().Contains("[toast] 평가를 완료하였습니다."));
        Assert.Contains("[sms] TX_1800 to 01012345678 (홍길동)", output.ToString());
        var stored = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorReservationDataEntityByRowkeyAsync(reservation);
        Assert.Equal("Complete", stored.ReservationStatus);
    }, () => { HeadlessHost.Start(); return Restart(); });

    // Self-training needs a checked-in trainee: without a reservation nothing is sent to the manikin.
    [Fact]
    public Task J19_SelfTraining_WithoutReservation_SendsNothing() => WithManikin("FBL601_H(PRO02)", async (page, write, _) =>
    {
        Settle(write);

        HeadlessHost.Run(() => page.NavigateCommand.Execute("GoSelfTrainingMode"));
        await Task.Delay(500);

        Assert.Empty(write.Written);
        Assert.False(HeadlessHost.Run(() => page.IsReservationEvalMode));
    });

    // Reservation check-in (azurite): the typed code checks the trainee in for the reservation.
    [Fact]
    public async Task J19_CheckIn_ReservationCodeRegistersTheTrainee()
    {
        var page = NewPage();
        await CheckIn(page);

        Assert.True(HeadlessHost.Run(() => page.IsReservationEvalMode));
        var stored = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorReservationDataEntityByRowkeyAsync(page.CurrentPELTAVIACuratorReservationDataEntity.RowKey);
        Assert.Equal("ReservedCheck", stored.NotifyState);
    }

    // Registration and licence (azurite): a booth whose licence key has no licence row shows the
    // "no licence" icon once the licence is read again (after any popup closes).
    [Fact]
    public async Task J19_Licence_UnknownKeyShowsNoLicence()
    {
        HeadlessHost.Start();
        string machineid = Guid.NewGuid().ToString().ToUpper();
        HeadlessHost.Run(() =>
        {
            LocalStorageController.Instance.GetCommonDataItem().Properties.Set("MachineID", machineid);
            LocalStorageController.Instance.SaveCommonDataItem();
        });
        var booth = new PELTAVIACuratorDataEntity(machineid, "AndroidSMARTKiosk") { MicroCode = "12345678", CuratorLicenseKey = Guid.NewGuid().ToString("N") };
        Assert.True(await PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorDataEntityAsync(booth));
        TalmeRixProPage page = NewPage();

        HeadlessHost.Await(async () =>
        {
            await PopupNavigation.Instance.PushAsync(new RGPopup.Maui.Pages.PopupPage());
            await PopupNavigation.Instance.PopAsync();
        });

        Assert.Equal("license_x.png", Until(() => page.LicIocon));
    }
}
