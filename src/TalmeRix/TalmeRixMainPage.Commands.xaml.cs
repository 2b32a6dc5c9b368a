/*
 * Sets up the page's commands, bound collections and message subscriptions, all from InitPage.
 * NavigateCommand switches on a string argument to move the CPR training flow between states, to
 * send CPRDeviceCommand requests to the booth device and to scan, connect and disconnect Bluetooth
 * devices. Those requests go over BLE when _isServiceBLEConnected is set, and otherwise over the
 * MicroPlatformPubSub channel named by CuratorShareMicroCode. MDXContentItemCommand handles tile
 * taps by opening the content popup, the navigation drawer or modal pages. Two
 * WeakReferenceMessenger registrations bring device messages onto the UI thread, where evaluation
 * data creates or updates one panel per device. EnterAdminPopupAccept compares a stored QR code
 * with the shared curator's MicroCode and records curator authentication.
 */
using DravaRen.Data;
using VelleRio.CloudService.Azure.CloudServices;
using static Microsoft.Maui.ApplicationModel.Permissions;
using CommunityToolkit.Mvvm.Messaging;
using DravaRen.Helpers;
using Microsoft.Maui.Controls;

using TalmeRix.AXIUI;
using TalmeRix.AXIUI.AXIUIComponents;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;

using Plugin.BLE.Abstractions.Contracts;
using Microsoft.Maui.Platform;

using System.Collections.ObjectModel;
using System.Linq;

using System.Xml.Linq;
using DeviceService;
using System.Diagnostics;
using Azure.Messaging.WebPubSub;
using Syncfusion.Maui.DataForm;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;

using Microsoft.Maui.Media;
using Microsoft.Maui.ApplicationModel;
using Syncfusion.Maui.Charts;
using System.Net.Sockets;

using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Graphics;
using RGPopup.Maui.Pages;
using Newtonsoft.Json;

namespace TalmeRix
{    
    public partial class TalmeRixMainPage : ContentPage
    {
        /// <summary>
        /// Assigns every command, collection and messenger registration the page uses, and then
        /// makes the page its own BindingContext. WeakReferenceMessenger throws when the same
        /// recipient registers twice for the same message type, so a second call on the same page
        /// instance would fail at the registrations below.
        /// </summary>
        private void InitPage()
        {
            // The admin popup's accept button runs EnterAdminPopupAccept through this
            // parameterless command.
            EnterAdminPopupAcceptCommand = new Command(EnterAdminPopupAccept);

            // The execute delegate is an async lambda, so Command runs it fire-and-forget. Execute
            // returns at the first await, and an exception thrown after that point is not seen by
            // the caller. The second delegate passed at the end is CanExecute.
            NavigateCommand = new Command<string>(async (param) =>
            {
                // A null argument matches no case, so it falls through to the trace at the end, as
                // unknown strings do.
                switch (param)
                {
                    case "DownloadVideo":
                        {
                            // DownloadCPRContent is called with true, and the command finishes
                            // only after the download call completes.
                            await DownloadCPRContent(true);
                        }
                        break;
                    case "GoVideoEducation":
                        {
                            // Video education needs an active reservation. With one,
                            // _videoeducationcomplete chooses between entering VideoEducation mode
                            // and a toast that the video has already been completed.
                            if(CurrentPELTAVIACuratorReservationDataEntity != null)
                            {
                                if(_videoeducationcomplete == false)
                                {                                    
                                    await SetCheckCPROperationMode(CPROperationState.VideoEducation, true);
                                }
                                else
                                {                                   
                                    SystemMessageHelper.ToastMessage("영상교육이 완료되었습니다.", ToastDuration.Long, 18);
                                }
                            }
                            else
                            {                                
                                // Without a reservation entity the only effect is a toast saying
                                // no training is in progress.
                                SystemMessageHelper.ToastMessage("교육이 진행중이지 않습니다.", ToastDuration.Long, 18);
                            }
                        }
                        break;
                    // Self training needs a reservation and a completed video, in that order.
                    // Missing either one shows a toast and leaves the mode unchanged.
                    case "GoSelfTrainingMode":
                        {
                            if(CurrentPELTAVIACuratorReservationDataEntity != null)
                            {
                                if (_videoeducationcomplete == true)
                                {
                                    // The device request is a ParserResult envelope with Result
                                    // "CPRDeviceCommand" and the command object as Data,
                                    // serialized to JSON. RestartCPREval and the wake-up paths
                                    // below build it in the same shape.
                                    var command = new CPRDeviceCommand { Command = "GoSelfTrainingMode" };
                                    var request = new DeviceService.ParserResult() { Result = "CPRDeviceCommand", Data = command };
                                    
                                    // Transport choice: the BLE server service when the service
                                    // link is up, otherwise the cloud channel named by
                                    // CuratorShareMicroCode. On .NET, Encoding.Default is UTF-8,
                                    // so the BLE payload is the UTF-8 bytes of the same JSON text
                                    // the channel receives.
                                    if (_isServiceBLEConnected)
                                    {
                                        var BLEService = DependencyService.Get<IBLEServerService>();
                                        BLEService.Send(System.Text.Encoding.Default.GetBytes(JSONDataController.GetJSONStringFromData(request)));
                                    }
                                    else
                                    {
                                        MicroPlatformPubSub.Instance.SendTo(CuratorShareMicroCode, JSONDataController.GetJSONStringFromData(request));
                                    }
                                    
                                    // The second tab (index 1) is selected before the mode change.
                                    // Assigning only when it differs leaves an already selected
                                    // tab untouched.
                                    if(kindMethodTab.SelectedIndex != 1)
                                    {
                                        kindMethodTab.SelectedIndex = 1;
                                    }

                                    // SelfTranining is entered with the second argument false,
                                    // while the video and registration paths pass true.
                                    await SetCheckCPROperationMode(CPROperationState.SelfTranining, false);
                                }
                                else
                                {
                                    SystemMessageHelper.ToastMessage("비디오 시청을 마무리해주세요.", ToastDuration.Long, 18);
                                }
                            }
                            else
                            {
                                SystemMessageHelper.ToastMessage("예약된 피평가자 정보가 확인되지 않아 진행할수 없습니다.", ToastDuration.Long, 18);
                            }
                        }
                        break;
                    // The checks run in this order: instruction state first, then reservation,
                    // then video completion. A missing reservation is therefore reported only once
                    // the instruction state has reached DoComplexPraticsInstruction.
                    case "RestartCPREval":
                        {                            
                            if( _CurrentCPRInstructionState != CPRInstructionState.DoComplexPraticsInstruction)
                            {
                                SystemMessageHelper.ToastMessage("단계별 실습과정을 마무리해주세요", ToastDuration.Long, 18);
                            }
                            else
                            {
                                if (CurrentPELTAVIACuratorReservationDataEntity != null)
                                {
                                    if (_videoeducationcomplete == true)
                                    {
                                        var command = new CPRDeviceCommand { Command = "RestartCPREval" };
                                        var request = new DeviceService.ParserResult() { Result = "CPRDeviceCommand", Data = command };
                                        
                                        if (_isServiceBLEConnected)
                                        {
                                            var BLEService = DependencyService.Get<IBLEServerService>();
                                            BLEService.Send(System.Text.Encoding.Default.GetBytes(JSONDataController.GetJSONStringFromData(request)));
                                        }
                                        else
                                        {
                                            MicroPlatformPubSub.Instance.SendTo(CuratorShareMicroCode, JSONDataController.GetJSONStringFromData(request));
                                        }

                                        if (kindMethodTab.SelectedIndex != 1)
                                        {
                                            kindMethodTab.SelectedIndex = 1;
                                        }

                                        // The mode change is awaited after the restart command has
                                        // been handed to the transport, so the device is told
                                        // before the page switches to Evaulation.
                                        await SetCheckCPROperationMode(CPROperationState.Evaulation, false);
                                    }
                                    else
                                    {
                                        SystemMessageHelper.ToastMessage("비디오 시청을 마무리해주세요.", ToastDuration.Long, 18);
                                    }
                                }
                                else
                                {
                                    SystemMessageHelper.ToastMessage("예약된 피평가자 정보가 확인되지 않아 진행할수 없습니다.", ToastDuration.Long, 18);
                                }
                            }
                        }
                        break;
                    // Leaving the standby panel always sends WakeUp, with no reservation check,
                    // and then moves to reservation registration.
                    case "ExitStandByViewPanel":
                        {
                            var command = new CPRDeviceCommand { Command = "WakeUp" };
                            var request = new DeviceService.ParserResult() { Result = "CPRDeviceCommand", Data = command };                            
                            if (_isServiceBLEConnected)
                            {
                                var BLEService = DependencyService.Get<IBLEServerService>();
                                BLEService.Send(System.Text.Encoding.Default.GetBytes(JSONDataController.GetJSONStringFromData(request)));
                            }
                            else
                            {
                                MicroPlatformPubSub.Instance.SendTo(CuratorShareMicroCode, JSONDataController.GetJSONStringFromData(request));
                            }
                            
                            await SetCheckCPROperationMode(CPROperationState.ReservationRegisteration, true);
                            // The registration code entry gets focus only after the awaited mode
                            // switch has returned.
                            editRegCode.Focus();
                        }
                        break;
                    case "GoCheckReservation":
                        {
                            // With a reservation present and a state other than StandBy, the
                            // device is not woken. The page announces the running session by toast
                            // and speech instead. With no reservation, or while in StandBy, it
                            // behaves exactly like ExitStandByViewPanel.
                            if(CurrentPELTAVIACuratorReservationDataEntity != null && (CurrentCPROperationState != CPROperationState.StandBy))
                            {
                                // An empty or null Name falls back to a generic participant label.
                                // For example, Name "Kim" gives a message that starts with "Kim",
                                // and an empty Name gives one that starts with the fallback label.
                                string name = string.IsNullOrEmpty(CurrentPELTAVIACuratorReservationDataEntity?.Name) ? "평가참여자" : CurrentPELTAVIACuratorReservationDataEntity?.Name;
                                SystemMessageHelper.ToastMessage(name + "님의 심소생술 훈련이 진행중입니다.", ToastDuration.Long, 18);
                                // ConfigureAwait(false) means anything after this await in the
                                // lambda, including the trace at the end, may run off the main
                                // thread. UI access added after it would need dispatching.
                                await TextToSpeech.Default.SpeakAsync(name + "님의 심소생술 훈련이 진행중입니다. 평가를 취소하거나 계속 진행해주세요").ConfigureAwait(false);                                                                
                            }
                            else
                            {
                                var command = new CPRDeviceCommand { Command = "WakeUp" };
                                var request = new DeviceService.ParserResult() { Result = "CPRDeviceCommand", Data = command };

                                if (_isServiceBLEConnected)
                                {
                                    var BLEService = DependencyService.Get<IBLEServerService>();
                                    BLEService.Send(System.Text.Encoding.Default.GetBytes(JSONDataController.GetJSONStringFromData(request)));
                                }
                                else
                                {
                                    MicroPlatformPubSub.Instance.SendTo(CuratorShareMicroCode, JSONDataController.GetJSONStringFromData(request));
                                }

                                await SetCheckCPROperationMode(CPROperationState.ReservationRegisteration, true);
                                editRegCode.Focus();
                            }
                        }                                    
                        break;
                    // Copies the selected list item's fields into a fresh view model, so the popup
                    // is bound to a separate instance rather than the list entry. Reference values
                    // such as CoverImage are still shared.
                    case "ContentItemSelect":
                        {
                            var tempitem = contentsItemsListView.SelectedItem as PELTAVIABookViewModel;
                            if(tempitem == null)
                            {
                                // This break leaves the switch, not the lambda, so the trace at
                                // the end still runs with no selection.
                                break;                                
                            }

                            IsEnablePELTAVIABook = true;
                            // These properties are plain auto-properties, so bindings refresh only
                            // through explicit OnPropertyChanged calls with the exact property
                            // name.
                            OnPropertyChanged("IsEnablePELTAVIABook");

                            CurrentSelectedPELTAVIABookViewModel = new PELTAVIABookViewModel()
                            {
                                Guid = tempitem.Guid,
                                TitleText = tempitem.TitleText,
                                AbstractText = tempitem.AbstractText,
                                CoverImage = tempitem.CoverImage,
                                MicroCode = tempitem.MicroCode,
                                MicroQRCode = tempitem.MicroQRCode,
                                PELTAVIABookKind = tempitem.PELTAVIABookKind
                            };
                            OnPropertyChanged("CurrentSelectedPELTAVIABookViewModel");
                        }
                        break;
                    case "CheckRegisteration":
                        {
                            // CheckRegisteration is queued to the main thread and not awaited, so
                            // the command completes before it runs.
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                CheckRegisteration();
                            });

                        }
                        break;
                    #region Experimental
                    // Each of the three video cases works only in test mode. It picks a fixed
                    // index into _videolist (0, 1 or 2), so _videolist needs at least three
                    // entries. The file must exist under AppDataDirectory, or the page shows a
                    // toast naming the missing file.
                    case "OpenAEDVideo":
                        {
                            if (IsTestMode == false)
                            {
                                break;
                            }

                            // _videoplayIndex is a page field, so the chosen index stays set after
                            // the case returns, even when the file turns out to be missing.
                            _videoplayIndex = 0;

                            var videoname = _videolist[_videoplayIndex];
                            string path = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, videoname);
                            if(System.IO.File.Exists(path))
                            {
                                mediaElement.Source = CommunityToolkit.Maui.Views.MediaSource.FromFile(path);
                                mediaElement.Play();
                            }
                            else
                            {
                                SystemMessageHelper.ToastMessage(videoname + " 동영상이 존재하지 않습니다.", ToastDuration.Long, 18);
                            }
                        }
                        break;
                    case "OpenCCVideo":
                        {
                            if (IsTestMode == false)
                            {
                                break;
                            }

                            _videoplayIndex = 1;

                            var videoname = _videolist[_videoplayIndex];
                            string path = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, videoname);
                            if (System.IO.File.Exists(path))
                            {
                                mediaElement.Source = CommunityToolkit.Maui.Views.MediaSource.FromFile(path);
                                mediaElement.Play();
                            }
                            else
                            {
                                SystemMessageHelper.ToastMessage(videoname + " 동영상이 존재하지 않습니다.", ToastDuration.Long, 18);
                            }
                        }
                        break;
                    case "OpenARVideo":
                        {
                            if (IsTestMode == false)
                            {
                                break;
                            }

                            _videoplayIndex = 2;

                            var videoname = _videolist[_videoplayIndex];
                            string path = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, videoname);
                            if (System.IO.File.Exists(path))
                            {
                                mediaElement.Source = CommunityToolkit.Maui.Views.MediaSource.FromFile(path);
                                mediaElement.Play();
                            }
                            else
                            {
                                SystemMessageHelper.ToastMessage(videoname + " 동영상이 존재하지 않습니다.", ToastDuration.Long, 18);
                            }
                        }
                        break;

                    // Proceeds only when UpdateServiceManager reports an update. It sets the
                    // page's CanUpdate, shows the new VersionString in a toast and starts
                    // UpdateApk without awaiting it.
                    case "UpdateAPK":
                        {
                            if (TalmeRix.Services.UpdateServiceManager.Instance.CanUpdate == false)
                            {
                                break;
                            }

                            CanUpdate = true;

                            SystemMessageHelper.ToastMessage("새로운 업데이트 버전: " + TalmeRix.Services.UpdateServiceManager.Instance.VersionString + "이 준비되었습니다. 업데이트를 준비합니다.", ToastDuration.Long, 18);

                            TalmeRix.Services.UpdateServiceManager.Instance.UpdateApk();

                        }
                        break;

                    #endregion

                    #region 큐레이터 공유
                    // Shares a curator channel typed into editMessage. Blank or whitespace text
                    // does nothing.
                    case "SaveToDisk":
                        {
                            string channel = editMessage.Text;
                            if (string.IsNullOrWhiteSpace(channel))
                                break;

                            // The code is written to local storage before the curator lookup, so a
                            // code that later proves unknown still stays saved.
                            DravaRen.Helpers.LocalStorageController.Instance.GetCommonDataItem().Properties.Set("CuratorShareMicroCode", editMessage.Text);
                            DravaRen.Helpers.LocalStorageController.Instance.SaveCommonDataItem();

                            // From here on, every non-BLE device request above is sent to this
                            // channel.
                            CuratorShareMicroCode = channel;

                            // 공유 큐레이터 체크 
                            CurrentPeerPELTAVIACuratorDataEntity = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByMicroCodeAsync(CuratorShareMicroCode);
                            // A curator found for the code turns on HasWSLink and connects the
                            // pub/sub channel. It also builds AddUSerUrl with the code as its
                            // microcode query value. For channel "ABC" the URL ends with
                            // "microcode=ABC".
                            if (CurrentPeerPELTAVIACuratorDataEntity != null)
                            {
                                HasWSLink = true;
                                OnPropertyChanged("HasWSLink");
                                MicroPlatformPubSub.Instance.Connect(channel);

                                AddUSerUrl = $"http://www.curatorshare.example/iam?microcode={channel}";
                                System.Diagnostics.Trace.WriteLine("AddUSerUrl = " + AddUSerUrl);
                                OnPropertyChanged("AddUSerUrl");

                                await DisplayAlert("확인", "큐레이터 [" + editMessage.Text + "]를 공유합니다.", "확인");

                            }
                            else
                            {
                                // An unknown code leaves the channel unconnected, but
                                // CuratorShareMicroCode has already been changed above.
                                HasWSLink = false;
                                OnPropertyChanged("HasWSLink");
                                await DisplayAlert("확인", "큐레이터 [" + editMessage.Text + "]가 존재하지 않습니다..", "확인");

                            }

                        }
                        break;
                    // Stops sharing. The stored key is removed, and the entry's current text is
                    // used as the channel to disconnect. CuratorShareMicroCode and HasWSLink keep
                    // their values here.
                    case "RemoveFromDisk":
                        {
                            DravaRen.Helpers.LocalStorageController.Instance.GetCommonDataItem().Properties.Remove("CuratorShareMicroCode");
                            DravaRen.Helpers.LocalStorageController.Instance.SaveCommonDataItem();

                            MicroPlatformPubSub.Instance.DisConnect(editMessage.Text);
                            await DisplayAlert("확인", $"큐레이터 [{editMessage.Text}]를 공유를 해제합니다.", "확인");
                        }
                        break;
                    #endregion

                    #region 여기부터 DeviceService 명령
                    // Disconnects every Bluetooth device and forgets the known-device list. The
                    // persisted "BluetoothDeviceList" is cleared and saved only if it exists,
                    // while the on-screen BTDeviceltems is cleared in every case.
                    case "DisconnectAll":
                        {
                            busyindicator.IsVisible = true;
                            DeviceService.BluetoothDeviceServiceManager.Instance.DisconnectAll();
                            var datahandler = LocalStorageController.Instance.GetAXICPRDataItem();
                            var datalist = datahandler.GetDataItemByName("BluetoothDeviceList");
                            if(datalist != null)
                            {
                                datalist.Items.Clear();
                                LocalStorageController.Instance.SaveAXICPRDataItem();
                            }
                            BTDeviceltems.Clear();

                            busyindicator.IsVisible = false;
                        }
                        break;

                    // Lists nearby devices. When the status check fails, access is requested and
                    // no scan runs. When the radio is off, it is switched on and given one second
                    // before the same scan sequence as the else branch.
                    case "ScanRequest":
                        {
                            var Datahandler = LocalStorageController.Instance.GetAXICPRDataItem();

                            var result = await CheckBluetoothStatus();
                            if (result == true)
                            {
                                BTDeviceltems.Clear();

                                if (BluetoothDeviceServiceManager.Instance.IsOn() == false)
                                {
                                    await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                                    await Task.Delay(1000);

                                    // Auto-connect is switched off while the scan fills
                                    // FoundBTDevice and is switched back on afterwards. If the
                                    // scan throws, it stays off and the busy indicator stays
                                    // visible.
                                    BluetoothDeviceServiceManager.Instance.IsAutoConnect = false;
                                    // A new list means only devices found in this scan are shown,
                                    // not ones left over from an earlier scan.
                                    BluetoothDeviceServiceManager.Instance.FoundBTDevice = new List<IDevice>();
                                    busyindicator.IsVisible = true;
                                    await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();

                                    foreach (var item in BluetoothDeviceServiceManager.Instance.FoundBTDevice)
                                    {
                                        System.Diagnostics.Trace.WriteLine($"{item.Name} = {item.State}");
                                        // Each found device becomes a BTDevice whose Description
                                        // is its connection state as text.
                                        BTDevice device = new BTDevice()
                                        {
                                            Device = item,
                                            Name = item.Name,
                                            Description = $"{item.State}",
                                        };

                                        BTDeviceltems.Add(device);
                                    }
                                    BluetoothDeviceServiceManager.Instance.IsAutoConnect = true;

                                    busyindicator.IsVisible = false;
                                }
                                else
                                {
                                    BluetoothDeviceServiceManager.Instance.IsAutoConnect = false;
                                    BluetoothDeviceServiceManager.Instance.FoundBTDevice = new List<IDevice>();
                                    busyindicator.IsVisible = true;
                                    await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();

                                    foreach (var item in BluetoothDeviceServiceManager.Instance.FoundBTDevice)
                                    {
                                        System.Diagnostics.Trace.WriteLine($"{item.Name} = {item.State}");
                                        BTDevice device = new BTDevice()
                                        {
                                            Device = item,
                                            Name = item.Name,
                                            Description = $"{item.State}",
                                        };

                                        BTDeviceltems.Add(device);
                                    }
                                    BluetoothDeviceServiceManager.Instance.IsAutoConnect = true;
                                    busyindicator.IsVisible = false;
                                }

                            }
                            else
                            {
                                await RequestBluetoothAccess();
                            }
                        }
                        break;
                    #endregion

                    case "GoMenu":
                        {
                            // The menu is shown by opening sfWaitPopup.
                            sfWaitPopup.IsOpen = true; 
                        }
                        break;
                    case "CheckCPRDevice":
                        {
                            // Only when connected: a dummy request goes first, then a 500 ms
                            // pause, then the status inquiry. RealtimeMode follows the same
                            // sequence with "RealTimeCPRData" as the inquiry argument.
                            if(DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                            {
                                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null);
                                await Task.Delay(500);
                                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
                            }
                        }
                        break;
                    case "RealtimeMode":
                        {
                            if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                            {
                                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null);
                                await Task.Delay(500);
                                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "RealTimeCPRData");
                            }
                        }
                        break;
                    case "ViewVideo":
                        {                            
                            // A new education page is pushed modally, wrapped in a NavigationPage
                            // and without animation. The same pattern is used by VideoCPRVideo and
                            // by the "ViewVideo" message.
                            var page = new CPREducationPage();                            
                            await Shell.Current.Navigation.PushModalAsync(new NavigationPage(page), false);
                        }
                        break;
                    // Marks evaluation as enabled and stops both page timers. It then pushes the
                    // shared TalmeRixProPage instance after SetParam, so each push reuses one page
                    // object.
                    case "DoEvalCPR":
                        {
                            IsEnableCPREval = true;
                            OnPropertyChanged("IsEnableCPREval");

                            timer.Stop();
                            updatetimer.Stop();

                            TalmeRixProPage page = TalmeRixProPage.Instance;
                            page.SetParam();
                            await Shell.Current.Navigation.PushModalAsync(new NavigationPage(page), false);
                        }
                        break;
                    // Closes the evaluation grid and stops both timers. Nothing here restarts
                    // them.
                    case "ExitCPREval":
                        {
                            cprEvaulationGrid.IsVisible = false;

                            IsEnableCPREval = false;
                            OnPropertyChanged("IsEnableCPREval");

                            timer.Stop();
                            updatetimer.Stop();
                        }
                        break;
                    // Reconnects to the device stored as "LastConnectedDevice" when one is saved,
                    // and otherwise scans. The stored string is parsed with new Guid, which throws
                    // FormatException if it is not a valid GUID.
                    case "ConnectDeviceDirect":
                        {
                            var curator = LocalStorageController.Instance.GetAXICPRDataItem();
                            var result = await CheckBluetoothStatus();
                            if (result == true)
                            {
                                var connection = curator.Properties.Get("LastConnectedDevice") as string;

                                // The radio is switched on first when needed, with a one-second
                                // wait. The known-device or scan choice is then the same in both
                                // branches.
                                if (BluetoothDeviceServiceManager.Instance.IsOn() == false)
                                {
                                    await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                                    await Task.Delay(1000);
                                    
                                    if (string.IsNullOrEmpty(connection) == false)
                                    {
                                        var platform = await BluetoothDeviceServiceManager.Instance.ConnectKnown(new Guid(connection));
                                    }
                                    else
                                    {
                                        await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();                                        
                                    }
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(connection) == false)
                                    {
                                        var platform = await BluetoothDeviceServiceManager.Instance.ConnectKnown(new Guid(connection));
                                    }
                                    else
                                    {
                                        await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();                                        
                                    }
                                }
                            }
                            else
                            {
                                await RequestBluetoothAccess();
                            }
                        }
                        break;
                    // Only while connected: the device is asked to disconnect, and the stored
                    // "LastConnectedDevice" is removed. The next ConnectDeviceDirect then scans
                    // instead of reconnecting.
                    case "DisConnect":
                        {
                            if(DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                            {
                                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("DisconnectDevice", null);
                                LocalStorageController.Instance.GetAXICPRDataItem().Properties.Remove("LastConnectedDevice");
                                LocalStorageController.Instance.SaveAXICPRDataItem();
                            }
                        }
                        break;

                    // Always scans, with no attempt to reconnect the stored device. When the
                    // status check fails, it requests access and then still runs the same
                    // power-on-and-scan sequence.
                    case "FindDevice":
                        {
                            var curator = LocalStorageController.Instance.GetAXICPRDataItem();
                            var result = await CheckBluetoothStatus();
                            if (result == true)
                            {
                                var connection = curator.Properties.Get("LastConnectedDevice") as string;

                                if (BluetoothDeviceServiceManager.Instance.IsOn() == false)
                                {
                                    await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                                    await Task.Delay(1000);
                                    await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                }
                                else
                                {
                                    await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                }
                            }
                            else
                            {
                                await RequestBluetoothAccess();

                                    curator.Properties.Get("LastConnectedDevice");
                                    if (BluetoothDeviceServiceManager.Instance.IsOn() == false)
                                    {
                                        await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                                        await Task.Delay(1000);
                                        await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                    }
                                    else
                                    {
                                        await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                    }
                            }
                        }                        
                        break;
                        #region
                    case "DeleteChatData":
                        {
                            var datahandler = LocalStorageController.Instance.GetAXICPRDataItem();

                            LocalStorageController.Instance.SaveAXICPRDataItem();
                        }
                        break;
                    #endregion

                    // Hides the content popup. CurrentSelectedPELTAVIABookViewModel keeps its last
                    // value.
                    case "ExitPELTAVIABook":
                        {
                            IsEnablePELTAVIABook = false;
                            OnPropertyChanged("IsEnablePELTAVIABook");
                        }
                        break;

                    default:

                        break;
                }

                // Reached after every case, including those that leave early with break.
                System.Diagnostics.Trace.WriteLine($"NavigateCommand = {param}");

            }, (arg) =>
            {
                // CanExecute returns true for every argument, so controls bound to NavigateCommand
                // stay enabled.
                var result = true;

                switch (arg)
                {
                    case "VoiceRecoginition":
                        {

                        }
                        break;


                    default:
                        break;
                }

                return result;
            });

            // Accepts either a plain string or an AXIUICommandParam from tile components. Only the
            // AXIUICommandParam path changes page state.
            MDXContentItemCommand = new Command<object>(async (param) =>
            {
                if (param is string)
                {
                    switch (param as string)
                    {
                        case "Selected":
                            {
                            }
                            break;



                        default:
                            break;
                    }


                }

                else if (param is AXIUI.AXIUICommandParam peltaviaCommandParam)
                {
                    // Logs the command name and the tile Guid before dispatching.
                    System.Diagnostics.Trace.WriteLine($"{peltaviaCommandParam.CommandParam} { peltaviaCommandParam.Guid}");

                    switch (peltaviaCommandParam.CommandParam)
                    {
                        case "MenuIconSelect":
                            {
                                // The menu icon opens the side navigation drawer.
                                this.navigationDrawer.IsOpen = true;
                            }
                            break;
                        case "ShowMostActiveContent":
                            {
                                // Looks up the tile by Guid inside mainViewGrid. Its binding
                                // context must be an PELTAVIABookViewModel for the content popup to
                                // open.
                                var item = AXIUIFrameManager.Instance.GetAXUIbyGuid(mainViewGrid, peltaviaCommandParam.Guid);

                                // Only BlockContent is null-checked, so the Guid must resolve to a
                                // tile inside mainViewGrid.
                                var selected = item.BlockContent?.BindingContext as PELTAVIABookViewModel;
                                if (selected == null)
                                {
                                    break;
                                }

                                // The popup flag is raised before the cover image load is awaited.
                                // Until the change notification after the try, the popup shows the
                                // previously selected model.
                                IsEnablePELTAVIABook = true;
                                OnPropertyChanged("IsEnablePELTAVIABook");

                                // If the image load throws, the assignment never happens.
                                // CurrentSelectedPELTAVIABookViewModel then keeps its old value,
                                // and the notification below re-raises it unchanged.
                                try
                                {
                                    // The cover image is fetched from microdocumentblobcontainer
                                    // by the "CoverImage" property of the tile's Data. When Data
                                    // is null, a null name is passed.
                                    CurrentSelectedPELTAVIABookViewModel = new PELTAVIABookViewModel()
                                    {
                                        Guid = selected.Guid,
                                        TitleText = selected.TitleText,
                                        AbstractText = selected.AbstractText,
                                        CoverImage = await SCUtility.Instance.GetImageFileAsync(microdocumentblobcontainer, selected.Data?.Properties.Get("CoverImage") as string, true, false),                                        
                                        MicroCode = selected.MicroCode,
                                        MicroQRCode = selected.MicroQRCode,
                                        PELTAVIABookKind = selected.PELTAVIABookKind,
                                    };
                                }
                                catch
                                {

                                }
                                OnPropertyChanged("CurrentSelectedPELTAVIABookViewModel");
                            }
                            break;

                        case "VideoCPRVideo":
                            {
                                var page = new CPREducationPage();                                
                                await Shell.Current.Navigation.PushModalAsync(new NavigationPage(page), false);
                            }
                            break;

                        case "ShowActiveCPRValResultContent":
                            {
                                // ShowActiveCPRValResultContent and ShowCPRValResultContent do the
                                // same thing: they push the shared result board instance after
                                // SetParam.
                                var page = AXICPREvalResultBoardPage.Instance;
                                page.SetParam();

                                await Shell.Current.Navigation.PushModalAsync(new NavigationPage(page), false);
                            }
                            break;
                        case "ShowCPRValResultContent":
                            {
                                var page = AXICPREvalResultBoardPage.Instance;
                                page.SetParam();
                                await Shell.Current.Navigation.PushModalAsync(new NavigationPage(page), false);
                            }
                            break;
                        case "StartCPEval":
                            {
                                // Unlike DoEvalCPR, this pushes the evaluation page without
                                // setting IsEnableCPREval and without stopping the timers.
                                TalmeRixProPage page = TalmeRixProPage.Instance;
                                page.SetParam();
                                await Shell.Current.Navigation.PushModalAsync(new NavigationPage(page), false);
                            }
                            break;

                        default:
                            break;
                    }
                }
                System.Diagnostics.Trace.WriteLine($"MDXContentItemCommand = {param}");

            }, (arg) =>
            {
                // Every argument is allowed, so tile commands are never disabled.
                var result = true;
                if (arg is string param)
                {
                    switch (param)
                    {
                        case "VoiceRecoginition":
                            {

                            }
                            break;
                        default:
                            break;
                    }



                }
                return result;
            });

            // An empty view model gives the popup bindings a non-null target before any content is
            // selected.
            CurrentSelectedPELTAVIABookViewModel = new PELTAVIABookViewModel();
            CPREvaltems = new ObservableCollection<CRPEvalCompleteDataViewModel>();
            Contentltems = new ObservableCollection<PELTAVIABookViewModel>();
            CPRDataList = new ObservableCollection<CPRData>();
            BTDeviceltems = new ObservableCollection<BTDevice>();
            CPREvalltems = new ObservableCollection<CPREvalPanel>();

            // Four fixed score rows (compression, relaxation, speed and posture), each starting at
            // Level 0, in this order.
            CPResultDataList = new ObservableCollection<CPRResultData>();
            CPResultDataList.Add(new CPRResultData() { Kind = "압박점수", Level = 0 });
            CPResultDataList.Add(new CPRResultData() { Kind = "이완점수", Level = 0 });
            CPResultDataList.Add(new CPRResultData() { Kind = "속도점수", Level = 0 });
            CPResultDataList.Add(new CPRResultData() { Kind = "자세점수", Level = 0 });

            TimeChartPanelList = new ObservableCollection<TimeChartPanel>();

            // Set after every collection is assigned. Bindings evaluated from this point see the
            // new instances, and replacing a collection later would not notify them, because the
            // properties are plain auto-properties.
            BindingContext = this;

            // Messages from the console through the cloud channel (MicroPlatformPubSub hands them on in-process)
            // go to the page's message handler, as those over the booth's Bluetooth link do.
            WeakReferenceMessenger.Default.Register<DeviceMessage>(this, (r, m) => Dispatcher.Dispatch(() => _Instance_CRPDataIncomingMessageProtocal(this, m.Value)));

            // The token is the page's runtime type name, so only MessageData sent with that token,
            // such as "TalmeRixMainPage", reaches this handler. Its body is queued onto the main
            // thread.
            WeakReferenceMessenger.Default.Register<MessageData, string>(this, GetType().Name, (r, m) =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    System.Diagnostics.Trace.WriteLine(this.GetType().Name + " = " + m.Command);

                    switch (m.Command)
                    {
                        case "ChestCompressionEvData":
                            {
                                // The as cast gives null when Data is some other type, and
                                // data.DeviceID inside the filter would then throw when Any
                                // evaluates it.
                                var data = m.Data as DeviceService.ChestCompressionEvData;
                                // The Where query is lazy, so it runs once for Any and again for
                                // First.
                                var panels = CPREvalltems.Where(k => k.Guid == data.DeviceID);
                                if (panels.Any() == false)
                                {
                                    // A DeviceID that has no panel yet gets a new one, with an
                                    // icon and a fresh training view. Data for an existing panel
                                    // is pushed into that panel instead.
                                    CPREvalPanel panel = new CPREvalPanel()
                                    {
                                        Guid = data.DeviceID,
                                        Icon = "internet_connection.png",
                                        CPREvalPanelContent = new CPRTrainingPanelComponentView()
                                    };
                                    CPREvalltems.Add(panel);
                                }
                                else
                                {
                                    panels.First().UpdateRealtimeData(data);
                                }

                                // Any evaluation message makes the evaluation grid visible.
                                if (cprEvaulationGrid.IsVisible == false)
                                {
                                    cprEvaulationGrid.IsVisible = true;
                                }
                            }
                            break;
                        case "CRPEvalCompleteData":
                            {
                                // Same per-device lookup as the realtime case, but existing panels
                                // receive the completed-evaluation data through
                                // UpdateCompleteData.
                                var data = m.Data as DeviceService.CRPEvalCompleteData;
                                var panels = CPREvalltems.Where(k => k.Guid == data.DeviceID);
                                if (panels.Any() == false)
                                {
                                    CPREvalPanel panel = new CPREvalPanel()
                                    {
                                        Guid = data.DeviceID,
                                        Icon = "internet_connection.png",
                                        CPREvalPanelContent = new CPRTrainingPanelComponentView()
                                    };
                                    CPREvalltems.Add(panel);
                                }
                                else
                                {
                                    panels.First().UpdateCompleteData(data);
                                }

                                if (cprEvaulationGrid.IsVisible == false)
                                {
                                    cprEvaulationGrid.IsVisible = true;
                                }
                            }
                            break;
                        case "EvalCPR":
                            {
                                // The toast is awaited before the flag changes, so the evaluation
                                // view appears only after the toast call returns.
                                await Toast.Make("평가화면으로 이동중입니다. 잠시기다리세요....", ToastDuration.Long, 14).Show();

                                IsEnableCPREval = true;
                                OnPropertyChanged("IsEnableCPREval");

                                // The nested BeginInvokeOnMainThread queues InitCPREval for a
                                // later main-thread pass. The 100 ms pause after it comes before
                                // ControlCommand is sent, and that command goes out only while a
                                // device is connected.
                                MainThread.BeginInvokeOnMainThread(async () =>
                                {
                                    InitCPREval();
                                    await Task.Delay(100);
                                    if (BluetoothDeviceServiceManager.Instance.IsConnected)
                                    {
                                        await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", null);
                                    }
                                });
                            }
                            break;
                        case "ViewVideo":
                            {
                                var page = new CPREducationPage();
                                await Shell.Current.Navigation.PushModalAsync(new NavigationPage(page), false);
                            }
                            break;

                        default:
                            break;
                    }
                });
            });

            // Makes bound controls query NavigateCommand's CanExecute once all handlers are in
            // place.
            NavigateCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Bound to the admin popup's accept button. Only this page assigns it.
        /// </summary>
        public Command EnterAdminPopupAcceptCommand { private set; get; }

        /// <summary>
        /// Reads "QRCode" from secure storage and takes its MicroCode. Nothing happens when no peer
        /// curator is loaded. On a match, authentication is stored twice: as the string "true" in
        /// Preferences and as the bool true in the AXICPR data item.
        /// </summary>
        async void EnterAdminPopupAccept()
        {
            string qrstring = Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("QRCode").Result;
            string microcode = "";
            if (qrstring != null)
            {
                var data = JSONDataController.GetJSONDataFromString(qrstring) as JSONData;
                if (data != null) microcode = data.GetValue("MicroCode");
                // A QR string that parses to JSONData with a MicroCode value gives that value.
                // Otherwise the raw string is the code. For example, a plain "M1" is used as "M1".
                if (string.IsNullOrEmpty(microcode)) microcode = qrstring;
            }

            if (this.CurrentPeerPELTAVIACuratorDataEntity == null) return;
            if (microcode == this.CurrentPeerPELTAVIACuratorDataEntity.MicroCode)
            {
                Preferences.Set("IsAuthenticatedAsCurator", "true");

                LocalStorageController.Instance.GetAXICPRDataItem().Properties.Set("IsAuthenticatedAsCurator", true);
                LocalStorageController.Instance.SaveAXICPRDataItem();

            }
        }


        #region PELTAVIASessionData
        /// <summary>
        /// All of these are plain auto-properties with no change notification. Code that replaces
        /// one must call OnPropertyChanged with its name, as the handlers above do.
        /// </summary>
        public PELTAVIABookViewModel CurrentSelectedPELTAVIABookViewModel { set; get; }
        public ObservableCollection<CRPEvalCompleteDataViewModel> CPREvaltems { set; get; }

        public ObservableCollection<PELTAVIABookViewModel> Contentltems { set; get; }

        public ObservableCollection<CPRData> CPRDataList { set; get; }
        /// <summary>
        /// Filled by ScanRequest from the scan results and cleared by DisconnectAll.
        /// </summary>
        public ObservableCollection<BTDevice> BTDeviceltems { set; get; }

        /// <summary>
        /// Holds one panel per device, keyed by the DeviceID carried in evaluation messages.
        /// </summary>
        public ObservableCollection<CPREvalPanel> CPREvalltems { set; get; }

        /// <summary>
        /// Starts with the four fixed score rows added in InitPage.
        /// </summary>
        public ObservableCollection<CPRResultData> CPResultDataList { set; get; }

        

        public ObservableCollection<TimeChartPanel> TimeChartPanelList { set; get; }

        /// <summary>
        /// Assigned once in InitPage, where the string argument selects the handler case.
        /// </summary>
        public Command<string> NavigateCommand { private set; get; }

        /// <summary>
        /// Assigned once in InitPage and driven by tile component commands.
        /// </summary>
        public Command<object> MDXContentItemCommand { private set; get; }
  

        #endregion

    }
}
