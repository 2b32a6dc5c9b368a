using DeviceService;
using DravaRen.Helpers;
using Plugin.BLE;
using RGPopup.Maui.Services;
using TalmeRix.Headless;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;

namespace TalmeRix.Tests;

// J19: the operator console TalmeRixProPage, built on the headless host and driven through its own
// handlers, with a simulated manikin on the Bluetooth stand-in.
public class ProPageTests
{
    static T Until<T>(Func<T> probe)
    {
        for (int i = 0; i < 100; i++)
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

    // Connects a simulated manikin while the page listens, runs the test, then disconnects it.
    static async Task WithManikin(string name, Func<TalmeRixProPage, SimulatedCharacteristic, Task> test)
    {
        HeadlessHost.Start();
        TalmeRixProPage page = HeadlessHost.Run(() => new TalmeRixProPage());
        var manikin = new SimulatedPeripheral(name);
        var service = manikin.AddService(new Guid("0000fff0-0000-1000-8000-00805f9b34fb"));
        var write = service.AddCharacteristic(new Guid("0000fff1-0000-1000-8000-00805f9b34fb"), canWrite: true, canUpdate: false);
        service.AddCharacteristic(new Guid("0000fff2-0000-1000-8000-00805f9b34fb"), canWrite: false, canUpdate: true);
        var adapter = (BleAdapter)CrossBluetoothLE.Current.Adapter;
        adapter.AddPeripheral(manikin);
        adapter.ScanTimeout = 300;
        var manager = BluetoothDeviceServiceManager.Instance;
        try
        {
            await manager.TrySetStateAsync(true);
            manager.ConnectDeviceName = new List<string> { manikin.Name };
            await manager.StartScanningAndConnect();
            await test(page, write);
        }
        finally
        {
            await manager.DisconnectAll();
            adapter.RemovePeripheral(manikin);
        }
    }

    // The connected manikin gets a panel; selecting it marks it, and "RestartCPREval" sends the
    // manikin its control command.
    [Fact]
    public Task J19_ManikinPanel_SelectedAndRestarted_CommandReachesTheManikin() => WithManikin("FBL601_H(PRO01)", async (page, write) =>
    {
        var panel = Until(() => page.CPREvalltems.SingleOrDefault());
        Assert.Equal("FBL601_H(PRO01)", panel.Name);

        HeadlessHost.Run(() => page.MDXContentItemCommand.Execute(panel.CurrentCommandParamData));
        Until(() => panel.IsSelected);

        Settle(write);
        HeadlessHost.Run(() => page.NavigateCommand.Execute("RestartCPREval"));
        Until(() => write.Written.Count > 0);
        Assert.Equal("FE-05-11-D2-01-39", BitConverter.ToString(write.Written[0]));
    });

    // Self-training needs a checked-in trainee: without a reservation nothing is sent to the manikin.
    [Fact]
    public Task J19_SelfTraining_WithoutReservation_SendsNothing() => WithManikin("FBL601_H(PRO02)", async (page, write) =>
    {
        Until(() => page.CPREvalltems.SingleOrDefault());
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
        HeadlessHost.Start();
        string code = Random.Shared.Next(10000000, 99999999).ToString();
        var reservation = new PELTAVIACuratorReservationDataEntity(Guid.NewGuid().ToString().ToUpper(), Guid.NewGuid().ToString().ToUpper())
        {
            Name = "홍길동", ReservationCode = code, ReservationStatus = "Reserved",
            ReservationStartDate = DateTime.UtcNow, ReservationEndDate = DateTime.UtcNow.AddMinutes(30),
        };
        Assert.True(await PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorReservationDataEntityAsync(reservation));
        TalmeRixProPage page = HeadlessHost.Run(() => new TalmeRixProPage());

        HeadlessHost.Run(() =>
        {
            page.FindByName<Entry>("editRegCode").Text = code;
            page.NavigateCommand.Execute("CheckRegisteration");
        });

        Assert.Equal("홍길동", Until(() => page.UserName));
        Assert.True(HeadlessHost.Run(() => page.IsReservationEvalMode));
        var stored = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorReservationDataEntityByRowkeyAsync(reservation.RowKey);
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
        TalmeRixProPage page = HeadlessHost.Run(() => new TalmeRixProPage());

        HeadlessHost.Await(async () =>
        {
            await PopupNavigation.Instance.PushAsync(new RGPopup.Maui.Pages.PopupPage());
            await PopupNavigation.Instance.PopAsync();
        });

        Assert.Equal("license_x.png", Until(() => page.LicIocon));
    }
}
