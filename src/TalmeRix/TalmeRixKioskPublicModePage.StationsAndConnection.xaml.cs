using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Alerts;
using DravaRen;
using DravaRen.Data;
using DravaRen.Helpers;
using DravaRen.UI;
using DravaRen.UI.Animations;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using VelleRio.CloudService.Azure.TableDataEntity;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using VelleRio;
using DravaRen.Services;
using RestSharp.Serializers;
using System.Diagnostics;
using Syncfusion.Maui.ProgressBar;
using System.Timers;
using Newtonsoft.Json.Linq;
using DeviceMessage = DeviceService.Model.DeviceMessage;
using Point = Microsoft.Maui.Graphics.Point;
using Rect = Microsoft.Maui.Graphics.Rect;
using Size = Microsoft.Maui.Graphics.Size;
using AmbientLEDController = DeviceService.AmbientLEDController;




#if WINDOWS
using Windows.Devices.Radios;
using WinRT.Interop;
#endif

namespace TalmeRix;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TalmeRixKioskPublicModePage : ContentPage
{

    private async void WriteReservationInfo()
    {
        var found = CPREvalltems.Where(s => s.Device?.Id.ToString() == devoc?.Id.ToString());
        if (found is not null)
        {
            if (found.Count() > 0)
            {
                if (found.First().Device != null)
                {
                    found.First().DisconnecStates("ConnectionLost");
                    await AXIAPIController.SynthesisToSpeakerAsync("00000000-0000-0000-0000-000000000000", "마네킹과 통신이 끊어졌습니다. ");
                }
            }

        }
    }

    private void UpdateDisconnectedStates(BTDevice selected)
    {
        var search = PELTAVIASystemSettings.Instance.PELTAVIASystemDB.MetaData.Where(s =>
            s.Properties.Get("LastConnectedDeviceName") as string == selected.Name);

        if (search.Count() > 0)
        {
            var found1 = CPREvalltems.Where(s => s.Name == selected.Name);
            if (found1 is not null)
            {
                if (found1.Count() > 0)
                {
                    if (found1.First().Device != null)
                    {
                        found1.First().DisconnecStates();
                    }
                    else
                    {
                        found1.First().DisconnecStates("ConnectionLost");
                    }
                }

            }
        }
    }

    private Action<long> CreateUploadProgressHandler(long length)
    {
        return finishedBytes =>
        {
            Trace.WriteLine($"finishedBytes = {finishedBytes}");
            progMsg.Text = FileSizeFormat.ByteSize(finishedBytes) + " / " + FileSizeFormat.ByteSize(length) + " 전숭중...";
            uploadProg.Progress = length > 0 ? finishedBytes * 100 / length : 100;
        };
    }

    private void RequestEvaluationStart(CPREvalPanel selecteditem)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            busyindicator.IsVisible = true;
            selecteditem.InitView();
            if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
            {
                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, selecteditem.Device.Id.ToString());
                await Task.Delay(500);
                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval", selecteditem.Device.Id.ToString());
                await Task.Delay(500);
                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", null, selecteditem.Device.Id.ToString());
                await Task.Delay(500);
                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", selecteditem.Device.Id.ToString());
            }
            await Task.Delay(1000);
            busyindicator.IsVisible = false;
        });
    }

    private void UpdateReservationLocationData(DataItem data)
    {
        var isFound = CPREvalls.Where(s => s.Guid == data.Guid);
    }

    private void OnSettingsReceived(object sender, PELTAVIASystemSettingsChangedEventArgs e)
    {
        JObject obj = (JObject)e.Properties;

        if (obj["Command"] is not null)
        {
            string? dataString = (string?)obj["Command"];

#pragma warning disable CS8602 // Dereference of a possibly null reference.
            switch (dataString)
            {
                case "ConnectionLost":

                    if(AXIUIService.MainPage is NavigationPage nav && nav.CurrentPage is PELTAVIAContentPage cp)
                    {
                        cp.PELTAVIAMessageServices.ChangeConnectionStatus(nav.CurrentPage.GetType().Name, "연결이 해제되었습니다.");
                    }

                    WriteReservationInfo();
                    break;
                case "DataUpdated":
                    var obj1 = obj["Data"]?.ToObject<DataItem>();
                    UpdateReservationLocationData(obj1);
                    break;
                case "ExecuteBlockEditor":
                    LaunchEditorApp.LaunchApp("DravaRenBlockEditor.exe");
                    break;
            }
#pragma warning restore CS8602 // Dereference of a possibly null reference.
        }


        if (obj["CMD"] is JObject objects)
        {
            if (objects["Device"] is JObject objJObj)
            {
                var device = objJObj.ToObject<DeviceMessage>();
                if(device is not null)
                {
                    if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                    {
                        if (device.Source == "DEVICE")
                        {
                            ProcessCommandReceiived(device);
                        }
                    }
                }
            }
        }



    }
    private async Task OnDeviceConectionLostd(SemaphoreSlim sem)
    {
        await sem.WaitAsync();
        using var l = new DisposableDummy(() => sem.Release());
        try
        {
#pragma warning disable CS8604 // Possible null reference argument.
            var found = CPREvalltems.Where(s => s.Device?.Id.ToString() == devoc.Id.ToString()).FirstOrDefault();
            if (found is not null)
            {
                found.DisconnecStates("ConnectionLost");
                ConnectionCall(found);
            }
#pragma warning restore CS8604 // Possible null reference argument.
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"{ex.Message}");
        }
    }

    private void dialogService_OnDismissRequested(object? sender, EventArgs e)
    {
        try
        {

            Microsoft.Maui.Controls.NavigationPage.SetHasNavigationBar(this, false);
            previousdisplayoption = false;
            DismissFile();
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex.Message);
        }
    }

    private void OnDeviceConntected(object sender, DeviceEventArgs e)
    {
        try
        {
            BluetoothManager?.ClearConnectedDevice();
            BluetoothManager?.SetConnectedDevice(e.Device);

            ConnectedDevice = e.Device;
            Preferences.Default.Set(nameof(TalmeRixKioskPublicModePage) + "LastDeviceId", e.Device.Id.ToString());

        }
        catch (Exception ex)
        {
            Debug.WriteLine($"{ex.Message}");
        }
    }

    private async void OnDeviceUnConntected(object sender, DeviceEventArgs e)
    {
        if (@lock is null) return;
        await @lock.WaitAsync();
        using var l = new DisposableDummy(() => @lock.Release());
        try
        {
            BluetoothManager?.ClearConnectedDevice();
            ConnectedDevice = null;

            AXIUIService.Instance.SetActivatedTtimer(1000);
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"{ex.Message}");
            ConnectedDevice = null;
        }
    }

    private async void OnDevicesStateChanged(object sender, EventArgs e)
    {
        if (devoc is not null)
        {
            await Task.Delay(5000); //비동기로 호출되므로 5초정도 대기시간을 가지는 것이 좋다.
            await OnDeviceConectionLostd(@lock);

        }
    }



    private async Task OnDeviceConectionLost()
    {
        if (@lock is null) return;
        await @lock.WaitAsync();
        using var l = new DisposableDummy(() => @lock.Release());
        if (devoc is not null && ConnectedDevice is not null)
        {
            if (devoc.ConnectionId.ToString() != ConnectedDevice.ConnectionId.ToString())
            {
                var found = CPREvalltems.Where(s => s.Device?.Id.ToString() == devoc.Id.ToString()).FirstOrDefault();
                if (found is not null)
                {
                    found.DisconnecStates("ConnectionLost");
                    await AXIAPIController.SynthesisToSpeakerAsync("00000000-0000-0000-0000-000000000000", "마네킹과 통신이 끊어졌습니다. ");
                    ConnectionCall(found);
                }
            }
        }

    }

    private async Task LoadComponents()
    {
        StationNames.Clear();


        if (PELTAVIASystemSettings.Instance is null) return;

        PELTAVIASystemSettings.Instance.PELTAVIASystemDB.CloudStorage().GetEntitiesTaskWithComplete<PELTAVIACuratorReservationDataEntity>(
                     at: DateTime.Now,
                     filter: (e) => (e.StationOnboardID == PELTAVIASystemSettings.Instance.CurrentStationOnbooardID),
                     dataLodedOverrideAction:
                     async (data) =>
                   {
                       if (dialogService.IsShowing || dialogService.IsProcessing)
                       {
                           dialogService.Dismiss();
                       }

                       try
                       {

                           var dupCheck = CPREvalls.Where(s => s.StationID == data.StationID);

                           if (dupCheck is not null)
                           {
                               if (dupCheck.Count() < 1)
                               {
                                   if (!StationNames.Contains(data.StationName))
                                   {
                                       StationNames.Add(data.StationName);

                                   }
                                   else
                                   {
                                       Trace.WriteLine($"{data.StationName} is existed. Blue-tooth address update. {data.BluetoothAddress}");

                                   }



                                   double utcb = System.TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalHours;
                                   EvalUserViewModel h = new EvalUserViewModel
                                   {
                                       BluetoothAddress = data.BluetoothAddress,
                                       LastEvaluationDate = data.LastEvaluationDate,
                                       Name = data.Name,
                                       State = null,
                                       Sequqnce = 0,
                                       StationID = data.StationID,
                                       StationName = data.StationName,
                                       StationOnboardID = data.StationOnboardID,
                                       CurrentLocationID = data.CurrentLocationID,
                                       RepresentLocationID = data.RepresentLocationID,
                                       ReservationStartTime =
                                           TimeZoneInfo.ConvertTimeFromUtc(data.ReservationStartTime,
                                           TimeZoneInfo.Local),
                                       ReservationEndTime =
                                           TimeZoneInfo.ConvertTimeFromUtc(data.ReservationEndTime,
                                           TimeZoneInfo.Local),
                                       StationReservationJsonBody = data.StationReservationJsonBody,
                                       Kind = data.Kind,
                                       Guid = $"{TimeZoneInfo.ConvertTimeFromUtc(data.ReservationStartTime, TimeZoneInfo.Local).ToLongTimeString()}_{data.StationName}",
                                       ETag = data.ETag,
                                       Timestamp = data.Timestamp,
                                       VersionDate = data.VersionDate,
                                       UtcOffset = utcb

                                   };

                                   await LoadContentAsync(token.Token, h);

                                   PELTAVIASystemSettings.Instance.UserValue = h;
                               }
                               else
                               {
                                   var search = dupCheck.First();
                                   search.Timestamp = data.Timestamp;
                                   search.VersionDate = data.VersionDate;
                                   search.BluetoothAddress = data.BluetoothAddress;
                                   search.ReservationStartTime = TimeZoneInfo.ConvertTimeFromUtc(data.ReservationStartTime, TimeZoneInfo.Local);
                                   search.ReservationEndTime = TimeZoneInfo.ConvertTimeFromUtc(data.ReservationEndTime, TimeZoneInfo.Local);
                                   search.StationReservationJsonBody = data.StationReservationJsonBody;
                                   search.LastEvaluationDate = data.LastEvaluationDate;
                                   search.StationName = data.StationName;
                               }


                           }

                       }
                       catch (Exception ex)
                       {
                           Debug.WriteLine(ex.Message);
                           dialogService.Dismiss();
                           throw;
                       }
                   });
    }

    private async void LoadData()
    {
        try
        {


            if (CPREvalltems.Count > 0)
            {
                CPREvalltems.Clear();
            }

            await LoadComponents();


            if (PELTAVIASystemSettings.Instance is null) return;


            if (
                PELTAVIASystemSettings.Instance.PELTAVIASystemDB.MetaData.Where(item =>
                (string)item.Properties.Get("LastConnectedDeviceName") == selected.Name) is not null)
            {
                var enumerable = PELTAVIASystemSettings.Instance.PELTAVIASystemDB.MetaData.Where(item =>
                    (string)item.Properties.Get("LastConnectedDeviceName") == selected.Name);
                if (enumerable != null)
                {
                    foreach (var item in enumerable)
                    {
                        DataItemGuid.Add(item.Guid);

                        EvalUserViewModel h = new EvalUserViewModel
                        {
                            BluetoothAddress = (string)item.Properties.Get("LastConnectedDeviceName"),
                            Name = (string)item.Properties.Get("LastConnectedDeviceName"),
                            State = null,
                            Sequqnce = 0,
                        };

                        if (@lock is not null)
                            await LoadContentAsync(@lock, h);

                        break;
                    }
                }
            }


        }
        catch (Exception)
        {
            throw;
        }
    }


    private async Task LoadContentAsync(SemaphoreSlim sem, EvalUserViewModel item)
    {
        // Ensure no other task is manipulating ItemsSource until this has finished
        if (sem is not null)
        {
            await sem.WaitAsync();
        }

        using var l = new DisposableDummy(() => sem.Release());
        var found = from t in CPREvalls where item.Guid == t.Guid select t;
        if ((found is null) || (!found.Any()))
        {
            CPREvalls.Add(item);

        }
    }
}
