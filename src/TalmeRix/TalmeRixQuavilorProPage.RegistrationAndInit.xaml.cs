/*
 * Checks a visitor's reservation in on this CPR evaluation page and sets up the page at startup.
 * CheckRegisteration takes the code typed into editRegCode and looks up a reservation through the
 * curator service. It then checks the reservation's status and time window. On success it records
 * the user in EvalUserltems and the first CPREvalPanel, switches to video education, notifies the
 * paired unit over pub/sub, and starts the reservation timer and the video. InitPage builds the
 * commands, bound collections and messenger subscriptions, and makes the page its own binding
 * context. The read-only properties at the end derive what the UI may offer from the current
 * reservation, _videoEducationModeComplete and _cprEvalRecordList.
 */
using Syncfusion.Maui.NavigationDrawer;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using DravaRen.Data;
using DravaRen.Helpers;
using DravaRen;
using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Messaging;
using VelleRio.CloudService.Azure;
using System.Collections.Generic;
using VelleRio.CloudService;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE;
using System;
using Plugin.BLE.Abstractions;
using DeviceService;
using System.IO.Ports;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using RGPopup.Maui.Services;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel.Communication;
using CommunityToolkit.Maui.Alerts;
using Newtonsoft.Json.Linq;
using Syncfusion.Maui.Charts;
using Microsoft.Maui;
using Syncfusion.Maui.DataForm;
using Camera.MAUI;
using Syncfusion.Maui.ListView;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Storage;
using TalmeRix.AXIUI;
using TalmeRix.AXIUI.AXIUIComponents;
using TalmeRix.Helpers;
using VelleRio.CloudService.Azure.TableDataEntity;
using System.Linq.Expressions;
using VelleRio.CloudService.Azure.CloudServices;

namespace TalmeRix;

public partial class TalmeRixProPage : ContentPage
{
    /// <summary>
    /// Registers the person whose reservation code or ID is in editRegCode. Every path ends in
    /// either a toast plus spoken message or the full registration sequence below. An empty entry
    /// returns at once without touching the busy indicator. Exceptions from the lookup and save
    /// steps are logged rather than rethrown.
    /// </summary>
    async System.Threading.Tasks.Task CheckRegisteration()
    {
        // While HasWSLink is true, registration on this device is refused. A toast and speech
        // direct the user to the kiosk in front, and nothing else happens.
        if (HasWSLink)
        {
            SystemMessageHelper.ToastMessage("전면에 있는 키오스크에서 예약하세요.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
            await TextToSpeech.Default.SpeakAsync("전면에 있는 키오스크에서 예약하세요.").ConfigureAwait(false);
            return;
        }

        // Only a non-empty entry is processed, so clearing the field makes the call a no-op.
        if (!string.IsNullOrEmpty(editRegCode.Text))
        {
            try
            {
                // The indicator is hidden again at the end, after the catch, or just before each
                // early return inside the Reserved branch.
                busyindicator.IsVisible = true;

                PELTAVIACuratorReservationDataEntity entity = null;
            
                // The fixed eight-digit code is looked up without the booth RowKey. If it is
                // found, its window is rewritten to start now and last 30 minutes, its status is
                // set to Reserved and it is saved. The Reserved branch later skips the time check
                // for this code.
                if (string.Equals(editRegCode.Text, "00000000"))
                {
                    entity = await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorReservationDataEntityByReservationCodeAsync(editRegCode.Text);
                    if(entity != null)
                    {
                        entity.ReservationStartDate = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc);
                        entity.ReservationEndDate = entity.ReservationStartDate.AddMinutes(30);
                        entity.ReservationStatus = "Reserved";
                        await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorReservationDataEntityAsync(entity);  
                        // The half-second pause follows the save and comes before the status is
                        // evaluated.
                        await System.Threading.Tasks.Task.Delay(500);
                    }
                }
                else  if(IsNumberOnly(editRegCode.Text))
                {
                    entity = await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorReservationDataEntityByReservationCodeAsync(editRegCode.Text,CurrentPELTAVIACuratorDataEntity?.RowKey);
                }
                else
                {
                    // Any other text is treated as an ID. A fixed domain suffix is appended unless
                    // the text already contains '@', so "kim" and "kim@" + that domain resolve to
                    // the same lookup.
                    string id = editRegCode.Text+"@quavilor.com";
                    if (editRegCode.Text.Contains("@"))
                    {
                         id = editRegCode.Text;
                    }
                  entity  = await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorReservationDataEntityByReservationIDAsync(id, CurrentPELTAVIACuratorDataEntity?.RowKey);
                }

                if (entity != null)
                {
                    editRegCode.Unfocus();

                    // Only these status values are acted on. A found entity with any other status
                    // falls through silently, and only the busy indicator is reset.
                    switch (entity.ReservationStatus)
                    {
                        case "ReservedCheck":
                        case "Reserved":

                           // The fixed code bypasses the time-window check and becomes the current
                           // reservation directly.
                           if (string.Equals(entity.ReservationCode, "00000000"))
                            {
                                CurrentPELTAVIACuratorReservationDataEntity = entity;
                            }
                            else
                            {
                                var today = DateTime.Now;

                                // Check-in is allowed from 10 minutes before the start until the
                                // end. For a 14:00–14:30 slot, 13:52 passes, since 13:50 ≤ 13:52
                                // and 14:30 ≥ 13:52. 13:45 fails and gets the "not your reserved
                                // time slot" message, which uses "평가참여자" when Name is empty.
                                if (entity.ReservationStartDate.AddMinutes(-10) <= today && entity.ReservationEndDate >= today)
                                {
                                    // NotifyState, not ReservationStatus, is changed to
                                    // ReservedCheck, and the entity is saved before the
                                    // remaining-time test. The save therefore happens even when
                                    // the check below rejects the user.
                                    entity.NotifyState = "ReservedCheck";
                                    await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorReservationDataEntityAsync(entity);

                                  // The user is turned away when less than 18 minutes of the slot
                                  // remain. For a slot ending at 14:30, arriving at 14:15 leaves
                                  // 15 minutes, so the user is told to rebook and the method
                                  // returns.
                                  if(entity.ReservationEndDate - today < TimeSpan.FromMinutes(18)) 
                                  {
                                        SystemMessageHelper.ToastMessage("예약된 시간이 5분이상 경과해서 교육에 참여할 수없습니다. 다시 예약하시고 예약시간에 늦지 않도록 주의하세요.",
                                            CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                        await TextToSpeech.Default.SpeakAsync("예약된 시간이 5분이상 경과해서 교육에 참여할 수없습니다. 다시 예약하시고 예약시간에 늦지 않도록 주의하세요.").ConfigureAwait(true);
                                        busyindicator.IsVisible = false;
                                        return;
                                  }
                                }
                                else
                                {
                                    string name = string.IsNullOrEmpty(entity.Name) ? "평가참여자": entity.Name;  
                                    SystemMessageHelper.ToastMessage($"{name}님의 예약된 평가시간대가 아닙니다.",
                                        CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                    await TextToSpeech.Default.SpeakAsync( $"{name}님의 예약된 평가시간대가 아닙니다.").ConfigureAwait(true);
                                    busyindicator.IsVisible = false;
                                    return;
                                }
                            }


                            // Per-registration state is reset here: the evaluation count and the
                            // education-complete flag. The entity becomes the current reservation,
                            // which makes IsReservationEvalMode true.
                            _evalcount = 0;
                            CurrentPELTAVIACuratorReservationDataEntity = entity;
                            _stepEducationComplete = false;

                            //Add Evaluation User
                            var evalusers = EvalUserltems.Where(s => s.Guid == entity.RowKey);
                            // Matching is by entity.RowKey against EvalUserViewModel.Guid, so
                            // re-entering the same reservation replaces its row instead of adding
                            // a duplicate.
                            if (evalusers.Any())
                            {
                                var item = evalusers.FirstOrDefault();
                                var index = EvalUserltems.IndexOf(item);

                                var evalname = string.IsNullOrEmpty(entity.Name) ? "평가참여자" : entity.Name;
                                // The slot is assigned a new view model rather than the old one
                                // being edited, so the ObservableCollection raises a replace
                                // notification and bound lists refresh.
                                EvalUserltems[index] = new EvalUserViewModel { Guid = entity.RowKey, EvalUserNameValue = evalname };

                                // The loop breaks after the first panel. Only CPREvalltems[0]
                                // receives the user's name, RowKey, reservation code and ID, and
                                // if there are no panels no spoken confirmation is given.
                                foreach (var item1 in CPREvalltems)
                                {
                                    item1.EvalUserName = evalname;
                                    item1.EvalUserGuid = entity.RowKey;
                                    item1.EvalUserKey = entity.ReservationCode;
                                    item1.EvalUserID = entity.ID;
                                    item1.Update();
                                    await TextToSpeech.Default.SpeakAsync(item1.EvalUserName + "님을  등록하였습니다. ").ConfigureAwait(true);
                                    break;
                                }
                            }
                            else
                            {
                                var evalname = string.IsNullOrEmpty(entity.Name) ? "평가참여자" : entity.Name;  
                                // A new user is appended when no row with this RowKey exists yet.
                                // The first panel is then bound the same way as in the replace
                                // branch.
                                EvalUserltems.Add(new EvalUserViewModel { Guid = entity.RowKey, EvalUserNameValue = evalname });

                                foreach (var item1 in CPREvalltems)
                                {
                                    item1.EvalUserName = evalname;
                                    item1.EvalUserGuid = entity.RowKey;
                                    item1.EvalUserKey = entity.ReservationCode;
                                    item1.EvalUserID = entity.ID;
                                    item1.Update();
                                    await TextToSpeech.Default.SpeakAsync(item1.EvalUserName + "님을 등록하였습니다. ").ConfigureAwait(true);
                                    break;
                                }
                            }


                            // The null-conditional check makes a null list count as having no
                            // user.
                            if (EvalUserltems?.Count > 0)
                            {
                                HasCPREvalUser = true;
                            }
                            else
                            {
                                HasCPREvalUser = false;
                            }

                            // HasCPREvalUser, EvalUserInfo and UserName are raised by hand, so
                            // these assignments alone do not update bindings.
                            OnPropertyChanged(nameof(HasCPREvalUser));

                            UserName = string.IsNullOrEmpty(entity.Name) ? "평가참여자" : entity.Name;

                            if (string.Equals(editRegCode.Text, "00000000"))
                            {
                                // The info line shows the date with "MMMM d, dddd, yyyy" and both
                                // times with "tt h:mm:ss", using the current culture's month, day
                                // and AM/PM names.
                                EvalUserInfo = $"{entity.ReservationStartDate.Date.ToString("MMMM d, dddd, yyyy")}에 {entity.ReservationStartDate.ToString("tt h:mm:ss")} - {entity.ReservationEndDate.ToString("tt h:mm:ss")} 시간에 평가가 예약되었습니다.";
                            }
                            else
                            {
                                EvalUserInfo = $"{entity.ReservationStartDate.Date.ToString("MMMM d, dddd, yyyy")}에 {entity.ReservationStartDate.ToString("tt h:mm:ss")} - {entity.ReservationEndDate.ToString("tt h:mm:ss")} 시간에 평가가 예약되었습니다.";
                            }

                            OnPropertyChanged(nameof(EvalUserInfo));
                            OnPropertyChanged(nameof(UserName));

                            // Clearing this flag makes CanEvalOrTraining and CanCompleteEvalMode
                            // false until video education is marked complete again.
                            _videoEducationModeComplete = false;

                            SystemMessageHelper.ToastMessage(UserName + "님의 확인의 예약이 확인되었습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);

                            // The page switches to the VideoEducation operation state before the
                            // unit is told about the reservation.
                            await SetCheckCPROperationMode(CPROperationState.VideoEducation, true);

                            // The message names the reservation by RowKey, carries the code
                            // exactly as typed plus IsMasterMessage, and is wrapped as a
                            // "UserReservationRequest" ParserResult. It is serialised by
                            // JSONDataController and published to the Bluetooth manager's
                            // CurrentMicroCode.
                            var item3 = new DataItem
                            {
                                Guid = entity.RowKey,
                                Name = "UserReservation",
                                Properties = new DravaRen.Data.Properties(),
                                Items = new List<DataItem>()
                            };
                            item3.Properties.Set("RsvCode", editRegCode.Text);
                            item3.Properties.Set("IsMasterMessage", "True");
                            var arg = new ParserResult { Result = "UserReservationRequest", Data = item3 };
                            VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(arg));

                            // The timer is driven by the reservation window. For the fixed code,
                            // that is the now-plus-30-minutes window written above.
                            InitReservationTimer(entity.ReservationStartDate,entity.ReservationEndDate);
                            await System.Threading.Tasks.Task.Delay(100);
                            // The current CPR data is sent 100 ms after the timer starts.
                            SendCurrentCPRData();

                            // Video start-up runs as a separate UI-thread callback. Its async
                            // lambda is not awaited, so its exceptions never reach the surrounding
                            // catch, and the method continues without waiting for it.
                            Dispatcher.Dispatch(
                             async () =>
                            {
                              
                                // Playback always restarts from the first entry of _videolist.
                                _videoplayIndex = 0;
                                SetVideoIndex();

                                // With HasWSLink set, the video plays elsewhere, and this device
                                // only sends a StartVideEducation command.
                                if (HasWSLink)
                                {
                                    var item5 = new CPRDeviceCommand
                                    {
                                        Command = "StartVideEducation",
                                    };
                                    var rcdata = new ParserResult { Result = "CPRDeviceCommand", Data = item5 };

                                    // BLE is tried first. If it is not connected, or SendData
                                    // reports failure, the same JSON goes out over pub/sub
                                    // instead, so exactly one path is used per attempt.
                                    if (ServiceBLEManager.Instance.IsConnected)
                                    {
                                        var issend = await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(rcdata));
                                        if (!issend)
                                        {
                                            VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(rcdata));
                                        }
                                    }
                                    else
                                    {
                                        VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(rcdata));
                                    }

                                    SystemMessageHelper.ToastMessage("메인화면에서 비디오가 플레이됩니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                    videoMessageGrid.IsVisible = true;
                                }
                                else
                                {
                                    // Without a WS link, the first listed video is played from the
                                    // app cache directory. If that file does not exist, nothing
                                    // plays and no message is shown.
                                    var filename = _videolist[_videoplayIndex];
                                    var path = System.IO.Path.Combine(FileSystem.CacheDirectory, filename);
                                    if (System.IO.File.Exists(path))
                                    {
                                        mediaElement.Source = MediaSource.FromFile(path);
                                        mediaElement.ShouldAutoPlay = true;
                                        mediaElement.Play();
                                    }

                                    videoMessageGrid.IsVisible = false;
                                }

                            });


                            break;
                        // A cancelled or completed reservation clears the current reservation and
                        // only reports its state.
                        case "Cancel":
                            CurrentPELTAVIACuratorReservationDataEntity = null;
                            SystemMessageHelper.ToastMessage("평가가 취소된 예약입니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                            await TextToSpeech.Default.SpeakAsync("평가가 취소된 예약입니다.").ConfigureAwait(true);
                            break;
                        case "Complete":
                            CurrentPELTAVIACuratorReservationDataEntity = null;
                            SystemMessageHelper.ToastMessage("평가가 완료된 예약입니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                            await TextToSpeech.Default.SpeakAsync("평가가 완료된 예약입니다.").ConfigureAwait(true);
                            break;

                    }
                }
                else
                {
                    // No matching reservation clears the current reservation. Two spoken messages
                    // then ask the user to check the booth location and the code.
                    CurrentPELTAVIACuratorReservationDataEntity = null;
                    SystemMessageHelper.ToastMessage("현재 위치의 부스에서 예약코드를 확인할수 없습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                    await TextToSpeech.Default.SpeakAsync("현재 위치의 부스에서 예약코드를 확인할수 없습니다.").ConfigureAwait(true);
                    await TextToSpeech.Default.SpeakAsync("부스위치와 예약코드를 확인하세요").ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                // The log entry joins the message, the inner exception's message when there is
                // one, and the stack trace, filed under MicroCode.
                LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
            }


            // Reached after success, after a logged failure, and after the Cancel, Complete and
            // not-found paths. The two time-window rejections return earlier and hide the
            // indicator themselves.
            busyindicator.IsVisible = false;
        }
    }

    /// <summary>
    /// Defaults to false. When true, CheckRegisteration refuses local check-in and the video branch
    /// sends a command instead of playing locally.
    /// </summary>
    public bool HasWSLink { get; set; } = false;



    /// <summary>
    /// Re-establishes the BLE link to the device named by LastConnectedDevice. The adapter must be
    /// on, or CheckBLEAvailable must succeed, before anything else runs.
    /// </summary>
    async Task ReconnectBLE()
    {
        if (ServiceBLEManager.Instance.BluetoothAdapter == null || !ServiceBLEManager.Instance.BluetoothAdapter.IsOn)
        {
            var result = await CheckBLEAvailable();
            if (!result)
            {
                Debug.WriteLine("CheckBLEAvailable = false");
                return;
            }
        }

        // One-second pauses come before and after the connection test, each before the next
        // adapter step.
        await Task.Delay(1000);

        // An existing connection ends the method without rescanning.
        if (ServiceBLEManager.Instance.IsConnected)
        {
            Debug.WriteLine("ServiceBLEManager.Instance.IsConnected = false");
            return;
        }

        await Task.Delay(1000);

        // Any running scan is stopped before a new one starts.
        await ServiceBLEManager.Instance.StopScanningForDevices();

        try
        {
            await ServiceBLEManager.Instance.StartScanningForDevices();


            // Matching is by exact device name. The first device in BLEDeviceList with that name
            // is connected and the method returns.
            var device = ServiceBLEManager.Instance.BLEDeviceList.FirstOrDefault(s => s.Name == ServiceBLEManager.Instance.LastConnectedDevice);
            if (device != null)
            {
                await ServiceBLEManager.Instance.ConnectToDevice(device);
                return;
            }

            // If the first scan found no match, a second scan is run through the adapter, and its
            // device list is searched again by name.
            var abscan = await ServiceBLEManager.Instance.BluetoothAdapter.StartScanningForDevicesAsync();
            if (abscan)
            {

                foreach (var adevice in ServiceBLEManager.Instance.BLEDeviceList)
                {
                    Debug.WriteLine(adevice.Name);
                    if (adevice.Name == ServiceBLEManager.Instance.LastConnectedDevice)
                    {

                        // The loop stops after the first connection attempt.
                        await ServiceBLEManager.Instance.ConnectToDevice(adevice);

                        break;
                    }
                }
            }
        }
        catch (DeviceConnectionException)
        {

        }
    }


    public ICommand EnterAdminPopupAcceptCommand { get; set; }

    /// <summary>
    /// Set through binding from the admin popup. It is cleared only after a successful match.
    /// </summary>
    public String Password { get; set; }

    /// <summary>
    /// Opens the navigation drawer when Password equals the stored "AdminPassword" preference,
    /// falling back to a built-in default. On a mismatch nothing changes, and the typed value is
    /// kept.
    /// </summary>
    async void EnterAdminPopupAccept()
    {
        if (string.Equals(Password, Preferences.Default.Get("AdminPassword", "evvazo")))
        {
            navigationDrawer.IsOpen = true;
            Password = null;
        }
    }


    /// <summary>
    /// Wires the page together: commands, bound collections, the binding context, the device names
    /// given to the Bluetooth manager, and two messenger subscriptions. The collections and
    /// commands exist only after this runs.
    /// </summary>
    void InitPage()
    {

        CancelPopupAcceptCommand = new Command(CancelEvalPopupAccept);
        CompletePopupAcceptCommand = new Command(CompleteEvalPopupAccept);
        RestartEvalPopupAcceptCommand = new Command(RestartEvalPopupAccept);
        EnterAdminPopupAcceptCommand = new Command(EnterAdminPopupAccept);

        // "VoiceRecoginition" only shows a short toast. Every other parameter is passed to
        // ExecuteNavigateCommand.
        NavigateCommand = new Command<string>(async (param) =>
        {
            switch (param)
            {
                case "VoiceRecoginition":
                    SystemMessageHelper.ToastMessage("VoiceRecoginition", CommunityToolkit.Maui.Core.ToastDuration.Short, 18);
                    break;
                default:
                    await ExecuteNavigateCommand(param);
                    break;
            }
        }, (arg) => { return arg == "VoiceRecoginition" ? true : true;  });
        // Routes content-item commands by parameter type. Strings and AXIUICommandParam values are
        // handled by the switches below, CommandParamData is forwarded to OnCommand, and every
        // parameter is traced afterwards.
        MDXContentItemCommand = new Command<object>(
            async (param) =>
            {

                if (param is string)
                {
                    var cmd = param as string;
                    // Of the string commands, only "RestartCPREval" does anything. The rest,
                    // including the empty string, are accepted and ignored.
                    switch (cmd)
                    {
                        case "LongPressed":
                            break;
                        case "":
                            break;
                        case "Select":
                            break;
                        case "RestartCPREval":
                            Dispatcher.Dispatch(
                                async () => {
                                    // Every panel's view is reset before the device is addressed.
                                    foreach (var item in CPREvalltems)
                                    {
                                        item.InitView();
                                    }

                                    // When connected, four requests go out 500 ms apart:
                                    // SendDummy, ControlCommand with "Eval", a plain
                                    // ControlCommand, then an InqueryControlCommand for "Status".
                                    // When disconnected, only the panels are reset.
                                    if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                                    {
                                        await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");

                                        await Task.Delay(500);
                                        await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval");

                                        await Task.Delay(500);
                                        await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand");

                                        await Task.Delay(500);
                                        await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
                                    }
                                });
                            break;
                        default:
                            break;
                    }

                }
                else if (param is AXIUICommandParam)
                {
                    var peltaviaCommand = param as AXIUICommandParam;
                    System.Diagnostics.Trace.WriteLine(peltaviaCommand.CommandParam + " " + peltaviaCommand.Guid);

                    switch (peltaviaCommand.CommandParam)
                    {
                        case "MenuIconSelect":
                            navigationDrawer.IsOpen = true;
                            break;
                        case "VideoCPRVideo":
                            await Shell.Current.Navigation.PushModalAsync(new NavigationPage(new CPREducationPage()), false);
                            break;
                        // Both outer branches do the same work. They differ only in requesting
                        // Bluetooth access first when CheckBluetoothStatus returns false.
                        case "ScanBluetoothDevice":
                            {
                                var data = LocalStorageController.Instance.GetAXICPRDataItem();

                                if (!await CheckBluetoothStatus())
                                {
                                    await RequestBluetoothAccess();
                                    data.Properties.Get("LastConnectedDevice");
                                    // An adapter that is off is switched on, followed by a
                                    // one-second wait before the toast and
                                    // StartScanningAndConnect. An adapter that is already on scans
                                    // immediately.
                                    if (!BluetoothDeviceServiceManager.Instance.IsOn())
                                    {
                                        await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);

                                        await Task.Delay(1000);


                                        await Toast.Make("CPR 장치를  연결시도합니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 14).Show(new CancellationToken());
                                        await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                    }
                                    else
                                    {
                                        await Toast.Make("CPR 장치를  연결시도합니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 14).Show(new CancellationToken());

                                        await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                    }
                                }
                                else
                                {
                                    data.Properties.Get("LastConnectedDevice");
                                    if (!BluetoothDeviceServiceManager.Instance.IsOn())
                                    {
                                        await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);

                                        await Task.Delay(1000);

                                        await Toast.Make("CPR 장치를  연결시도합니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 14).Show(new CancellationToken());
                                        await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                    }
                                    else
                                    {
                                        await Toast.Make("CPR 장치를  연결시도합니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 14).Show(new CancellationToken());

                                        await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                    }
                                }
                            }
                            break;

                        case "StartCPEval":

                            // Enabling evaluation stops timer and updatetimer before the panels
                            // are reset and InitCPREval runs.
                            IsEnableCPREval = true;
                            OnPropertyChanged(nameof(IsEnableCPREval));
                            timer.Stop();
                            updatetimer.Stop();

                            Dispatcher.Dispatch(
                                async () =>
                            {
                                foreach (var item in CPREvalltems)
                                {
                                    item.InitView();
                                }

                                InitCPREval();

                                // When connected, real-time CPR data is requested, and 500 ms
                                // later a ControlCommand follows.
                                if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                                {
                                    await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControl", "RealTimeCPRData");

                                    await Task.Delay(500);
                                    await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand");
                                }

                            });


                            break;
                        default:
                            break;
                    }
                }
                else if (param is CommandParamData)
                {
                    // The panels' buttons send their CommandParamData here; the page's panel relay handles them.
                    OnCommand(param);
                }
                System.Diagnostics.Trace.WriteLine($"MDXContentItemCommand = {param}");


            },
            (arg) =>
            {
                // Like the navigate command, this predicate returns true for every argument.
                return arg is string && arg as string == "VoiceRecoginition" ? true : true;
            });

        CurrentSelectedPELTAVIABookViewModel = new PELTAVIABookViewModel();
        // Every bound collection is created empty here. Reassigning one later replaces the
        // instance the bindings were given.
        CPREvaltems = new ObservableCollection<CRPEvalCompleteDataViewModel>();
        Contentltems = new ObservableCollection<PELTAVIABookViewModel>();
        CPRDataList = new ObservableCollection<CPRData>();

        BTDeviceltems = new ObservableCollection<BTDevice>();
        CPREvalltems = new ObservableCollection<CPREvalPanel>();
        EvalUserltems = new ObservableCollection<EvalUserViewModel>();

        TimeChartPanelList = new ObservableCollection<TimeChartPanel>();

        CPResultDataList = new ObservableCollection<CPRResultData>();


        // The page is its own binding context, so XAML bindings resolve against these properties
        // and commands.
        this.BindingContext = this;


        // The list is replaced rather than appended to, so the Bluetooth manager ends up with
        // exactly these two device names.
        DeviceService.BluetoothDeviceServiceManager.Instance.ConnectDeviceName = new List<string>();
        DeviceService.BluetoothDeviceServiceManager.Instance.ConnectDeviceName.Add("FBL601_H(D2A265)");
        DeviceService.BluetoothDeviceServiceManager.Instance.ConnectDeviceName.Add("FBL601_H(22541B)");


        // Only messages sent with this page's type name as the token reach this handler. Each one
        // is handled on the main thread. The messenger holds the page through a weak reference.
        WeakReferenceMessenger.Default.Register<object, MessageData, string>(this, this.GetType().Name, (r, m) =>
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                System.Diagnostics.Trace.WriteLine($"{this.GetType().Name} = {m.Command}");
                switch (m.Command)
                {

                    case "EvalCPR":

                        // The "moving to the evaluation screen" toast is awaited before evaluation
                        // is enabled.
                        await Toast.Make("평가화면으로 이동중입니다. 잠시기다리세요....", CommunityToolkit.Maui.Core.ToastDuration.Long, 14).Show(new CancellationToken());

                        IsEnableCPREval = true;
                        OnPropertyChanged(nameof(IsEnableCPREval));

                        // InitCPREval runs in a further queued main-thread callback. After 100 ms
                        // it sends a ControlCommand if the device is connected.
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            InitCPREval();
                            await Task.Delay(100);
                            if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                            {
                                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand");
                            }

                        });

                        break;


                    case "ViewVideo":
                        await Shell.Current.Navigation.PushModalAsync(new NavigationPage(new CPREducationPage()), false);

                        break;

                    // RunGameCPR and ExperienceCPR are accepted and ignored.
                    case "RunGameCPR":


                        break;
                    case "ExperienceCPR":

                        break;
                }
            });
        });


        // Cloud (pub/sub) messages arrive as device messages; the page's message handler takes them.
        WeakReferenceMessenger.Default.Register<DeviceMessage>(this, (r, m) => OnWSReceived(this, m.Value));

        ((Command)NavigateCommand).ChangeCanExecute();
        
    }

   
    /// <summary>
    /// Set on a successful check-in and cleared on the Cancel, Complete and not-found paths. It
    /// raises no change notification itself, so the dependent properties below update in the UI
    /// only when raised elsewhere.
    /// </summary>
    public VelleRio.CloudService.Azure.TableDataEntity.PELTAVIACuratorReservationDataEntity
       CurrentPELTAVIACuratorReservationDataEntity
    {
        get; set;
    }

    /// <summary>
    /// True only when video education is complete and at least one evaluation record exists in
    /// _cprEvalRecordList.
    /// </summary>
    public bool CanCompleteEvalMode
    {
        get
        {
            if(_videoEducationModeComplete)
            {
                if(_cprEvalRecordList.Count > 0)
                {
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }
           
        }
    }

    /// <summary>
    /// True while a reservation is checked in, based on whether the current reservation is
    /// non-null.
    /// </summary>
    public bool IsReservationEvalMode
    {
        get
        {
            if(CurrentPELTAVIACuratorReservationDataEntity != null)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Without a reservation this is always true. With one, it waits for
    /// _videoEducationModeComplete, which CheckRegisteration clears at check-in.
    /// </summary>
    public bool CanEvalOrTraining
    {
        get
        {
            if(CurrentPELTAVIACuratorReservationDataEntity != null)
            {
                if(_videoEducationModeComplete)
                {
                    return true;
                }
                return false;
            }
            return true;
        }
    } 


}
