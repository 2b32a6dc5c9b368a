/*
 * Drives the public booth page on the headless host, touching the page only through
 * HeadlessHost.Run so that it runs on the host's UI thread. NewBooth builds the page, and Until
 * polls a condition until the page's background work has finished. CheckIn saves a reservation in
 * the emulator, then types its code and runs the check command as a trainee would. Console
 * commands reach the booth over the ServiceBLEManager connection. The licence test saves a
 * registry row before the page is shown.
 */
using DeviceService;
using DravaRen.Data;
using DravaRen.Helpers;
using Syncfusion.Maui.Core;
using TalmeRix.Headless;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;

namespace TalmeRix.Tests;

// J18 Public booth TalmeRixMainPage on the headless host: console commands arrive over the booth's Bluetooth
// server (IBLEServerService.Received), a trainee checks in with a reservation code kept in azurite.
public class MainPageTests
{
    static TalmeRixMainPage NewBooth()
    {
        HeadlessHost.Start();
        // The page is built on the host's UI thread, and every later read of it goes through Run
        // as well.
        return HeadlessHost.Run(() => new TalmeRixMainPage());
    }

    static async Task Until(Func<bool> shown)
    {
        // Polls up to 100 times, 100 ms apart (about 10 s), then asserts, so a timeout fails the
        // test instead of hanging it.
        for (int i = 0; i < 100 && !HeadlessHost.Run(shown); i++)
            await Task.Delay(100);
        Assert.True(HeadlessHost.Run(shown));
    }

    static async Task<TalmeRixMainPage> CheckIn(DateTime start, DateTime end)
    {
        var page = NewBooth();
        // A six-digit code from 100000 to 999998, since Next excludes its upper bound.
        string code = Random.Shared.Next(100000, 999999).ToString();
        // The reservation is saved under a random curator id, so the page must find it by its code
        // alone.
        var reservation = new PELTAVIACuratorReservationDataEntity(Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N"))
        { Name = "홍길동", ReservationCode = code, ReservationStatus = "Reserved", ReservationStartDate = start, ReservationEndDate = end };
        Assert.True(await PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorReservationDataEntityAsync(reservation));

        HeadlessHost.Run(() =>
        {
            page.FindByName<Entry>("editRegCode").Text = code;
            page.NavigateCommand.Execute("CheckRegisteration");
        });
        // The check has finished once the page holds this code's reservation and the busy
        // indicator is hidden again.
        await Until(() => page.CurrentPELTAVIACuratorReservationDataEntity?.ReservationCode == code && !page.FindByName<SfBusyIndicator>("busyindicator").IsVisible);
        return page;
    }

    [Fact]
    public async Task J18_ConsoleWakeUpThenStandBy_BoothShowsCheckInThenStandBy()
    {
        var page = NewBooth();
        var console = ServiceBLEManager.Instance;
        // The console connection is a singleton that lives across tests, so it is scanned for and
        // connected only when it is not already up.
        if (!console.IsConnected)
        {
            await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
            BluetoothDeviceServiceManager.Instance.DiscoveryDisable = true;
            await console.StartScanningAndConnect();
            BluetoothDeviceServiceManager.Instance.DiscoveryDisable = false;
        }

        await console.SendData(JSONDataController.GetJSONStringFromData(new ParserResult { Result = "CPRDeviceCommand", Data = new CPRDeviceCommand { Command = "WakeUp" } }));
        // WakeUp must bring the page to reservation registration in check mode and take it out of
        // standby.
        await Until(() => page.CurrentCPROperationState == CPROperationState.ReservationRegisteration && page.IsReservationCheckMode && !page.IsStandByMode);

        await console.SendData(JSONDataController.GetJSONStringFromData(new ParserResult { Result = "CPRDeviceCommand", Data = new CPRDeviceCommand { Command = "StandByMode" } }));
        await Until(() => page.CurrentCPROperationState == CPROperationState.StandBy && page.IsStandByMode);
    }

    [Fact]
    public async Task J18_CheckIn_ReservationInItsTime_ShowsTraineeAndCountdown()
    {
        // The reservation started 5 minutes ago and ends in 25, so 25 minutes are left, above the
        // 13-minute limit.
        var page = await CheckIn(DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(25));

        Assert.Equal(("홍길동", true), HeadlessHost.Run(() => (page.UserName, page.HasReservationTimer)));
    }

    // Less than 13 minutes left: the trainee is asked to book again and no session starts.
    [Fact]
    public async Task J18_CheckIn_TooLittleTimeLeft_NoSessionStarts()
    {
        // Only 10 minutes are left, which is under 13, so no trainee name is shown and no timer
        // runs.
        var page = await CheckIn(DateTime.UtcNow.AddMinutes(-20), DateTime.UtcNow.AddMinutes(10));

        Assert.Equal((null, false), HeadlessHost.Run(() => (page.UserName, page.HasReservationTimer)));
    }

    // Issue 14: a booth found again in the registry by its device id (its stored MachineID unknown there) keeps
    // the registry's licence key only when the key has a licence row.
    [Fact]
    public async Task J18_Licence_BoothFoundAgainByDeviceId_KeyWithoutLicenceRowShowsNoLicenceAndIsNotKept()
    {
        var page = NewBooth();
        var common = HeadlessHost.Run(() => LocalStorageController.Instance.GetCommonDataItem());
        // A random MachineID that the registry does not know, so the page can only find the booth
        // again by its device id.
        HeadlessHost.Run(() => common.Properties.Set("MachineID", Guid.NewGuid().ToString().ToUpper()));
        // The registry answers in key order: this key (falling with time) comes first among the rows of this device id.
        var booth = new PELTAVIACuratorDataEntity($"0000000{DateTime.MaxValue.Ticks - DateTime.UtcNow.Ticks:D19}", "AndroidSMARTKiosk")
        {
            CuratorPlatform = "Android", CuratorDeviceUID = HeadlessHost.Run(() => new banditoth.MAUI.DeviceId.DeviceIdProvider().GetDeviceId()),
            MicroCode = Random.Shared.Next(10000000, 99999999).ToString(), CuratorLicenseKey = Guid.NewGuid().ToString("N"), CuratorLicenseStatus = "Active"
        };
        // The row carries this machine's device id and a random licence key that has no licence
        // row.
        Assert.True(await PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorDataEntityAsync(booth));

        // Pushing the page modally on the host window shows it, which starts its registry lookup.
        HeadlessHost.Await(() => HeadlessHost.Window.Page.Navigation.PushModalAsync(page));
        // Waits up to 300 × 100 ms (about 30 s) for the page to adopt the registry row's RowKey as
        // the stored MachineID.
        for (int i = 0; i < 300 && HeadlessHost.Run(() => common.Properties.Get("MachineID") as string) != booth.RowKey; i++)
            await Task.Delay(100);

        // The row's key is adopted, the no-licence icon shows, and the stored LicenseKey is an
        // empty string rather than the unlicensed key.
        Assert.Equal((booth.RowKey, "license_x.png", ""), HeadlessHost.Run(() =>
            (common.Properties.Get("MachineID") as string, page.LicIocon, common.Properties.Get("LicenseKey") as string)));
    }
}
