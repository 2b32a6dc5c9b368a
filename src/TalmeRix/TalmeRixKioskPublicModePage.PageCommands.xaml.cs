/*
 * Builds the kiosk page's commands and message handlers, and ends a reserved evaluation session.
 * InitPage creates the commands, collections and messenger subscriptions, then makes the page its
 * own binding context. MDXContentItemCommand routes on the parameter's runtime type (string,
 * AXIUICommandParam or CommandParamData) to actions that send Bluetooth device requests, restart
 * timers, show popups or push modal pages. CompleteReservationEval saves the reservation's final
 * status to the cloud, announces it to the device over BLE and pub-sub, then resets the panels and
 * user state. The gating properties derive their values from _videoEducationModeComplete,
 * _cprEvalRecordList and the current reservation entity.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using DeviceService;
using DravaRen.Data;
using DravaRen.Helpers;
using Microsoft.Maui.Graphics;
using VelleRio.CloudService.Azure;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;
using Plugin.BLE.Abstractions.Contracts;
using Syncfusion.Maui.NavigationDrawer;
namespace TalmeRix
{
    public partial class TalmeRixKioskPublicModePage : ContentPage
    {
        /// <summary>
        /// Everything is created here before BindingContext is set, so the first binding pass finds
        /// non-null commands and collections. A second call would register this page with
        /// WeakReferenceMessenger again for the same message types, which the messenger rejects by
        /// throwing.
        /// </summary>
        void InitPage()
        {
            // Each popup command wraps a handler method of this page that runs when the matching
            // popup is accepted.
            CancelPopupAcceptCommand = new Command(CancelEvalPopupAccept);
            CompletePopupAcceptCommand = new Command(CompleteEvalPopupAccept);
            RestartEvalPopupAcceptCommand = new Command(RestartEvalPopupAccept);

            // "VoiceRecoginition" is accepted but does nothing; every other string goes to
            // NavigateCommandHandler. The canExecute delegate returns true for every argument,
            // because its switch never changes the result.
            NavigateCommand = new Command<string>(
    execute: async (string param) =>
    {
        switch (param)
        {
            case "VoiceRecoginition":
                break;

            default:
                NavigateCommandHandler.Execute(param);
                break;
        }
    },
    canExecute: (arg) => { bool result = true; switch (arg) { case "VoiceRecoginition": break; default: break; } return result; });
            // Routes on the parameter's runtime type, and the three branches are exclusive. A
            // parameter of any other type, or null, matches no branch and is only traced by the
            // final line of the handler.
            MDXContentItemCommand = new Command<object>(
            execute: async (object param) =>
            {
                // Of the string parameters, only "RestartCPREval" does anything. "LongPressed",
                // "", "Select" and unmatched strings fall through to the trace.
                if (param is string)
                {
                    switch (param as string)
                    {
                        case "LongPressed":
                            {
                                break;
                            }

                        case "":
                            {
                                break;
                            }

                        case "Select":
                            {
                                break;
                            }
                        case "RestartCPREval":
                            {
                                // The reset and the device requests run in a dispatched block, so
                                // the command returns before the requests finish. Panels are reset
                                // even when no device is connected.
                                Dispatcher.Dispatch(async () =>
                                {
                                    foreach (CPREvalPanel panel in CPREvalltems)
                                    {
                                        panel.InitView();
                                    }
                                    if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                                    {
                                        // Four requests are sent in a fixed order, with a 500 ms
                                        // pause before each of the last three. A full restart
                                        // therefore takes at least 1.5 s after the first request
                                        // completes.
                                        await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, null);
                                        await Task.Delay(500);
                                        await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval", null);
                                        await Task.Delay(500);
                                        await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", null, null);
                                        await Task.Delay(500);
                                        await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", null);
                                    }
                                });

                                break;
                            }

                        default:
                            {
                                break;
                            }
                    }
                }
                else if (param is TalmeRix.AXIUI.AXIUICommandParam)
                {
                    // The type test above has already passed, so this cast cannot yield null.
                    TalmeRix.AXIUI.AXIUICommandParam data = param as TalmeRix.AXIUI.AXIUICommandParam;
                    Trace.WriteLine($"{data.CommandParam} {data.Guid}");
                    switch (data.CommandParam)
                    {
                        case "MenuIconSelect":
                            {
                                // Opens the side navigation drawer. Closing it is left to the
                                // drawer control.
                                navigationDrawer.IsOpen = true;
                                break;
                            }
                        case "VideoCPRVideo":
                            {
                                // Wraps the education page in a NavigationPage so it has its own
                                // navigation stack, and pushes it modally without animation.
                                await Shell.Current.Navigation.PushModalAsync(new NavigationPage(new CPREducationPage()), false);
                                break;
                            }
                        case "ScanBluetoothDevice":
                            {
                                // Reads the locally stored CPR data item. Its
                                // "LastConnectedDevice" property is read in both branches below
                                // but not passed to the scan.
                                var dataitem = LocalStorageController.Instance.GetAXICPRDataItem();
                                // When the permission check fails, access is requested and the
                                // flow continues into the same radio-on, toast and scan steps
                                // whatever the request returned. Both branches therefore end in
                                // StartScanningAndConnect.
                                if (await CheckBluetoothStatus())
                                {
                                    var lastdevice = dataitem.Properties.Get("LastConnectedDevice");
                                    // If the radio is off, a state change is requested and the
                                    // code waits 1 s before scanning, giving the adapter time to
                                    // come up. When the radio is already on, the scan starts right
                                    // after the toast.
                                    if (DeviceService.BluetoothDeviceServiceManager.Instance.IsOn() is false)
                                    {
                                        await DeviceService.BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                                        await Task.Delay(1000);
                                        string text1 = "CPR 장치를  연결시도합니다.";
                                        ToastDuration duration1 = ToastDuration.Long;
                                        double fontSize1 = 14;
                                        // A long toast in 14 pt text. Awaiting Show finishes
                                        // before the scan is started.
                                        await Toast.Make(text1, duration1, fontSize1).Show();
                                        await DeviceService.BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                    }
                                    else
                                    {
                                        string text1 = "CPR 장치를  연결시도합니다.";
                                        ToastDuration duration1 = ToastDuration.Long;
                                        double fontSize1 = 14;
                                        await Toast.Make(text1, duration1, fontSize1).Show();
                                        await DeviceService.BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                    }
                                }
                                else
                                {
                                    await RequestBluetoothAccess();
                                    var lastdevice = dataitem.Properties.Get("LastConnectedDevice");
                                    if (DeviceService.BluetoothDeviceServiceManager.Instance.IsOn() is false)
                                    {
                                        await DeviceService.BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                                        await Task.Delay(1000);
                                        string text1 = "CPR 장치를  연결시도합니다.";
                                        ToastDuration duration1 = ToastDuration.Long;
                                        double fontSize1 = 14;
                                        await Toast.Make(text1, duration1, fontSize1).Show();
                                        await DeviceService.BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                    }
                                    else
                                    {
                                        string text1 = "CPR 장치를  연결시도합니다.";
                                        ToastDuration duration1 = ToastDuration.Long;
                                        double fontSize1 = 14;
                                        await Toast.Make(text1, duration1, fontSize1).Show();
                                        await DeviceService.BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                    }
                                }
                                break;
                            }
                        case "StartCPEval":
                            {
                                // IsEnableCPREval is a plain auto-property with no change
                                // notification, so the name is raised by hand for bindings to
                                // update.
                                IsEnableCPREval = true;
                                this.OnPropertyChanged("IsEnableCPREval");
                                // Both timers stop before the evaluation view is initialised.
                                // Nothing in this branch restarts them.
                                timer.Stop();
                                updatetimer.Stop();
                                Dispatcher.Dispatch(async () =>
                                {
                                    // Resets each panel, then the evaluation state. If a device is
                                    // connected, real-time CPR data is requested and, 500 ms
                                    // later, a ControlCommand with no argument is sent.
                                    foreach (CPREvalPanel panel in CPREvalltems)
                                    {
                                        panel.InitView();
                                    }
                                    InitCPREval();
                                    if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                                    {
                                        await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControl", "RealTimeCPRData", null);
                                        await Task.Delay(500);
                                        await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", null, null);
                                    }
                                });
                                break;
                            }
                    }
                }
                else if (param is CommandParamData)
                {
                    CommandParamData data = (CommandParamData)param;
                    // Device event names arrive here inside CommandParamData. Unknown names reach
                    // the default case and do nothing.
                    switch (data.CommandParam)
                    {
                        // This and the next six event cases all restart timerTimElpased: Stop then
                        // Start resets its countdown. As long as CPR events keep arriving, the
                        // timer does not complete an interval.
                        case "CPREvalStart":
                            timerTimElpased.Stop();
                            timerTimElpased.Start();
                            break;
                        case "AREventReady":
                            timerTimElpased.Stop();
                            timerTimElpased.Start();
                            break;
                        case "CCEventReady":
                            timerTimElpased.Stop();
                            timerTimElpased.Start();
                            break;
                        case "CCEventRelaxation":
                            timerTimElpased.Stop();
                            timerTimElpased.Start();
                            break;
                        case "CCEventCompression":
                            timerTimElpased.Stop();
                            timerTimElpased.Start();
                            break;
                        case "AREventInH":
                            timerTimElpased.Stop();
                            timerTimElpased.Start();
                            break;
                        case "AREventExH":
                            timerTimElpased.Stop();
                            timerTimElpased.Start();
                            break;
                        // Stopping the timer first keeps it from firing while results are computed
                        // and shown. Only "P400" panels are processed; "L330" and other versions
                        // are skipped.
                        case "CPRComplete":
                            timerTimElpased.Stop();
                            try
                            {
                                foreach (CPREvalPanel item in CPREvalltems)
                                {
                                    switch (item.Version)
                                    {
                                        case "P400":
                                            {

                                                // Input is blocked while results are computed. It is
                                                // re-enabled inside the dispatched block, after a
                                                // 10 s wait, or by the catch below.
                                                this.InputTransparent = true;
                                                Dispatcher.Dispatch(async () =>
                                                {
                                                });
                                                // The result is computed and awaited here, in the
                                                // command handler itself. Only the wait and the
                                                // popup that follow run later on the dispatcher.
                                                await UpdateCPREvalResult(item.Data);
                                                await Task.Delay(100);
                                                Dispatcher.Dispatch(async () =>
                                                {
                                                    // The 10 s wait runs inside a dispatched block, so
                                                    // the command handler has already moved on. The page
                                                    // stays input-transparent for that whole time and
                                                    // becomes interactive again just before the popup
                                                    // opens.
                                                    await Task.Delay(10000);
                                                    this.InputTransparent = false;
                                                    // The popup is sized to 70% of the page's width and
                                                    // 80% of its height. For a 1000 × 1600 page that
                                                    // gives 700 × 1280.
                                                    CPRCofCPublicManagerPopup popuppage =
                                                    new CPRCofCPublicManagerPopup(item)
                                                    {
                                                        Size = new Microsoft.Maui.Graphics.Size(this.Width * 0.7, this.Height * 0.8),
                                                    };
                                                    var result = await this.ShowPopupAsync<CPRCofCPublicManagerPopup>(popuppage, CancellationToken.None);
                                                    // A true result hides the result view, clears it,
                                                    // switches the method tab to index 3 and resets the
                                                    // system timer. False does the same without the tab
                                                    // switch. A non-bool result, such as null, leaves
                                                    // the result view as it is.
                                                    if (result is bool)
                                                    {
                                                        bool returndata = (bool)result;
                                                        if (returndata)
                                                        {
                                                            Dispatcher.Dispatch(() =>
                                                            {
                                                                IsCPREvalResultShow = false;
                                                                InitEvalResult();
                                                                this.OnPropertyChanged("IsCPREvalResultShow");
                                                                kindMethodTab.SelectedIndex = 3;
                                                                ResetSysTimer();
                                                            });
                                                        }
                                                        else
                                                        {
                                                            Dispatcher.Dispatch(() =>
                                                            {
                                                                IsCPREvalResultShow = false;
                                                                InitEvalResult();
                                                                this.OnPropertyChanged("IsCPREvalResultShow");
                                                                ResetSysTimer();
                                                            });
                                                        }
                                                    }
                                                    GC.Collect();
                                                });
                                                break;
                                            }
                                        case "L330":
                                            {
                                                break;
                                            }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // This catch only sees exceptions thrown by the loop itself or by
                                // the awaited UpdateCPREvalResult. Failures inside the dispatched
                                // lambdas are raised later and do not reach it, so input is
                                // re-enabled here only for synchronous failures.
                                this.InputTransparent = false;
                                Dispatcher.Dispatch(async () =>
                                {
                                    // The alert text joins the page type name, the exception
                                    // message, any inner message and the stack trace.
                                    await Application.Current.MainPage.DisplayAlert("Alert",
    $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");
                                });

                            }
                            break;

                        case "Cancel":
                            {
                                // Cancelling stops the timer. Each P400 panel then gets a
                                // RealtimeStop request addressed by its device id, so a P400 panel
                                // must have a non-null Device here.
                                timerTimElpased.Stop();
                                foreach (CPREvalPanel item in CPREvalltems)
                                {
                                    switch (item.Version)
                                    {
                                        case "P400":
                                            {
                                                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand(
                                                    "ControlCommand", "RealtimeStop", item.Device.Id.ToString());
                                                Dispatcher.Dispatch(async () =>
                                                {
                                                    try
                                                    {
                                                        Trace.WriteLine("StopRecordingAsync......");
                                                        // Recording is stopped only when a camera was
                                                        // detected and selected, after a 1.5 s pause. The
                                                        // played and recorder flags and the stop icon are
                                                        // updated even when there is no camera.
                                                        if (cameraView.NumCamerasDetected > 0 && cameraView.Camera != null)
                                                        {
                                                            await Task.Delay(1500);
                                                            var t = await cameraView.StopRecordingAsync();
                                                            Trace.WriteLine("StopRecordingAsync =" + t.ToString() + "......");
                                                        }
                                                        _isplayed = true;
                                                        _isvideorecorderenable = false;
                                                        recordStatus.Source = "stoprecord_64.png";
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failed stop is only traced. It is not shown to
                                                        // the user and does not stop the loop over panels.
                                                        Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                                                    }
                                                });
                                                break;
                                            }
                                        case "L330":
                                            {
                                                break;
                                            }
                                    }
                                }
                                break;
                            }
                        case "Reconnect":
                            {

                                // Reconnect needs a matching panel with a non-empty
                                // ActiveDeviceUUID. That string must parse as a Guid, because the
                                // Guid constructor throws FormatException otherwise.
                                var selecteditem = GetSelectedCPREvalPanel(data.Guid);
                                if (selecteditem == null || string.IsNullOrEmpty(selecteditem.ActiveDeviceUUID))
                                {
                                    break;
                                }

                                // The busy indicator is shown for both the direct connect and the
                                // scan fallback, and hidden once both have been attempted.
                                busyindicator.IsVisible = true;
                                var isok = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectKnown(
                    new Guid(selecteditem.ActiveDeviceUUID));

                                // A null result from the Guid-based connect triggers a scan for
                                // devices named like the panel. Any non-null result ends the
                                // attempt here with no message.
                                if (isok is null)
                                {
                                    List<string> deviceNames = new List<string>()
            {
                selecteditem.Name
            };
                                    // Each device the scan returns is connected in turn, with a
                                    // long 18 pt toast for each one that fails. A null list
                                    // produces a single toast naming the panel.
                                    List<IDevice> devices = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectWithScan(deviceNames);
                                    if (devices is not null)
                                    {
                                        foreach (IDevice device in devices)
                                        {
                                            if (await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectKnown(device) is false)
                                            {
                                                SystemMessageHelper.ToastMessage("CPR 장치" + device.Name + "에  연결할수 없습니다.", ToastDuration.Long, 18d);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        SystemMessageHelper.ToastMessage("CPR 장치" + selecteditem.Name + "에  연결할수 없습니다.", ToastDuration.Long, 18d);
                                    }
                                }
                                busyindicator.IsVisible = false;
                                break;
                            }
                        case "StartEval":
                            {
                                var selecteditem = GetSelectedCPREvalPanel(data.Guid);
                                if (selecteditem == null)
                                {
                                    break;
                                }
                                Dispatcher.Dispatch(async () =>
                                {

                                });
                                break;
                            }

                        case "ViewCPRResultPanel":
                            {

                                // The loop breaks after its first pass, so only the first panel's
                                // data is shown. An empty collection leaves the result untouched.
                                foreach (CPREvalPanel panel in CPREvalltems)
                                {
                                    await UpdateCPREvalResult(panel.Data);
                                    break;
                                }
                                break;
                            }

                        case "Select":
                            {
                                // The selected panel is highlighted in #FFAB40 and every other
                                // panel is reset to white. Update is called on each so its view
                                // refreshes.
                                var selecteditem = GetSelectedCPREvalPanel(data.Guid);
                                if (selecteditem == null)
                                {
                                    break;
                                }
                                foreach (CPREvalPanel item in CPREvalltems)
                                {
                                    if (selecteditem.Guid == item.Guid)
                                    {
                                        item.IsSelected = true;
                                        item.SelectedColor = Color.FromRgba("#FFAB40");
                                        item.Update();
                                    }
                                    else
                                    {
                                        item.IsSelected = false;
                                        item.SelectedColor = Colors.White;
                                        item.Update();
                                    }
                                }

                                Trace.WriteLine($"CommandParamData = {selecteditem.Device}");
                                // Only panels whose evaluation has completed open the simulator.
                                // It gets the panel's data and entity, with a fixed 781 × 1250
                                // size request.
                                if (selecteditem == null || !selecteditem.IsEvalCompleted)
                                {
                                    break;
                                }
                                else
                                {
                                    await Shell.Current.Navigation.PushModalAsync(
                        new CPREvalSimulatorPage(selecteditem.Data, selecteditem.CurrentAICPRDataItemEntity)
                        {
                            WidthRequest = 781.0,
                            HeightRequest = 1250.0,
                        });
                                }
                                break;
                            }
                        case "LongPressed":
                            {
                                // A long press only traces the matching panel's device. Unknown
                                // Guids are ignored.
                                var selecteditem = GetSelectedCPREvalPanel(data.Guid);
                                if (selecteditem != null)
                                {
                                    Trace.WriteLine($"CommandParamData = {selecteditem.Device}");
                                }
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
                // Runs after every branch, including parameters of unmatched types, as long as no
                // awaited call above throws.
                Trace.WriteLine(string.Format("MDXContentItemCommand = {0}", param));
            },
            canExecute: (object arg) =>
            {
                bool result = true;
                // arg as string yields null for non-string arguments, which reaches the default
                // case, so the result is always true.
                switch (arg as string)
                {
                    case "VoiceRecoginition":
                        break;

                    default:
                        break;
                }
                return result;
            });
            // Collections are created once here. Bindings attach to these instances when
            // BindingContext is set below.
            CurrentSelectedPELTAVIABookViewModel = new PELTAVIABookViewModel();
            CPREvaltems = new ObservableCollection<CRPEvalCompleteDataViewModel>();
            Contentltems = new ObservableCollection<PELTAVIABookViewModel>();
            CPRDataList = new ObservableCollection<CPRData>();
            BTDeviceltems = new ObservableCollection<BTDevice>();
            CPREvalltems = new ObservableCollection<CPREvalPanel>();
            EvalUserltems = new ObservableCollection<EvalUserViewModel>();
            TimeChartPanelList = new ObservableCollection<TimeChartPanel>();
            CPResultDataList = new ObservableCollection<CPRResultData>();
            // The page is its own binding context. Its auto-properties are refreshed only through
            // explicit OnPropertyChanged calls.
            this.BindingContext = this;
            // Assigning a new list discards any names the shared manager held before, leaving
            // exactly the two fixed device names below.
            DeviceService.BluetoothDeviceServiceManager.Instance.ConnectDeviceName = new List<string>();
            DeviceService.BluetoothDeviceServiceManager.Instance.ConnectDeviceName.Add("FBL601_H(D2A265)");
            DeviceService.BluetoothDeviceServiceManager.Instance.ConnectDeviceName.Add("FBL601_H(22541B)");

            // Registered with the page's class name as the token, so only MessageData sent with
            // that token arrives here. Every handler body is moved onto the main thread before it
            // touches UI state.
            WeakReferenceMessenger.Default.Register<MessageData, string>(this, this.GetType().Name, (r, m) =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {

                    Trace.WriteLine($"{this.GetType().Name} = {m.Command}");
                    switch (m.Command)
                    {
                        case "EvalCPR":
                            {
                                // The toast is awaited before the evaluation view is enabled, so
                                // the message appears first.
                                string text2 = "평가화면으로 이동중입니다. 잠시기다리세요....";
                                ToastDuration duration2 = ToastDuration.Long;
                                double fontSize2 = 14;
                                await Toast.Make(text2, duration2, fontSize2).Show();
                                IsEnableCPREval = true;
                                this.OnPropertyChanged("IsEnableCPREval");
                                // Queued as a separate main-thread work item. The evaluation is
                                // initialised and, after 100 ms, a ControlCommand with no argument
                                // goes to a connected device.
                                MainThread.BeginInvokeOnMainThread(async () =>
                                {
                                    InitCPREval();
                                    await Task.Delay(100);
                                    if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                                    {
                                        await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", null, null);
                                    }
                                });
                                break;
                            }
                        case "ViewVideo":
                            {
                                // Opens the same education page, in the same way, as the
                                // "VideoCPRVideo" command.
                                await Shell.Current.Navigation.PushModalAsync(new NavigationPage(new CPREducationPage()), false);
                                break;
                            }
                        // "RunGameCPR" and "ExperienceCPR" are accepted with no action. Other
                        // command names match no case and are ignored.
                        case "RunGameCPR":
                            {
                                break;
                            }
                        case "ExperienceCPR":
                            {
                                break;
                            }
                    }
                });
            });
            // Links a registered evaluation user to the panel whose active device sent the
            // message. Both lookups compare the device id as a string. Pub-sub messages arrive
            // here too and go to OnPELTAVIASubscribeMessage.
            WeakReferenceMessenger.Default.Register<DeviceMessage>(this, (r, m) =>
            {
                // Every device message first goes to the subscribe handler. The page then fills
                // evaluation-user details into the panel whose active device matches.
                Dispatcher.Dispatch(async () =>
                {
                    OnPELTAVIASubscribeMessage(this, new DeviceEventArgs { Param = m.Value });
                    // The device id is compared as a string against the user's DeviceUUID. When
                    // m.Device is null the comparison is with null and yields false, so no user
                    // matches.
                    if (EvalUserltems.FirstOrDefault(x => x.DeviceUUID?.Equals(m.Device?.Id.ToString()) == true) != null)
                    {
                        EvalUserViewModel userItem =
                        EvalUserltems.FirstOrDefault(x => x.DeviceUUID?.Equals(m.Device?.Id.ToString()) == true);
                        // The panel is found by ActiveDeviceUUID. When no panel uses that device,
                        // the user is left unlinked.
                        var item = CPREvalltems.FirstOrDefault(x => x.ActiveDeviceUUID?.Equals(m.Device?.Id.ToString()) == true);
                        if (item is not null)
                        {
                            item.EvalUserName = userItem.UserName;
                            item.EvalUserGuid = userItem == null ? null : userItem.UserGuid;
                            item.EvalUserContact = userItem == null ? null : userItem.UserContact;
                        }
                    }
                    // Raised for every device message, whether or not a user or panel matched.
                    this.OnPropertyChanged("CPREvalItem");
                });
            });
            // Makes controls bound to NavigateCommand query its canExecute delegate again.
            NavigateCommand.ChangeCanExecute();
        }


        /// <summary>
        /// A non-null value puts the page in reservation mode. CompleteReservationEval clears it
        /// once the reservation ends.
        /// </summary>
        public PELTAVIACuratorReservationDataEntity CurrentPELTAVIACuratorReservationDataEntity { get; set; }

        /// <summary>
        /// True only when video education is complete and at least one evaluation record exists.
        /// With education complete and 0 records it is false; with 2 records it is true.
        /// </summary>
        public bool CanCompleteEvalMode
        {
            get
            {
                if (_videoEducationModeComplete)
                {
                    if (_cprEvalRecordList.Count > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;

                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Reservation mode is simply whether a reservation entity is set.
        /// </summary>
        public bool IsReservationEvalMode
        {
            get
            {
                if (CurrentPELTAVIACuratorReservationDataEntity != null)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Without a reservation this is always true. With a reservation it mirrors
        /// _videoEducationModeComplete, so a reserved user must finish the video before evaluating
        /// or training.
        /// </summary>
        public bool CanEvalOrTraining
        {
            get
            {
                if (CurrentPELTAVIACuratorReservationDataEntity != null)
                {
                    if (_videoEducationModeComplete)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Does nothing when no reservation is set. Otherwise it records the outcome, notifies the
        /// device, then resets the panels and session state. After it runs, IsReservationEvalMode
        /// is false and the next call returns immediately.
        /// </summary>
        public async Task CompleteReservationEval(bool canceleveal = false)
        {
            if (CurrentPELTAVIACuratorReservationDataEntity != null)
            {
                if (canceleveal)
                {
                    CurrentPELTAVIACuratorReservationDataEntity.ReservationStatus = "Cancel";
                    // The cancelled status is saved before any notification. If the save throws,
                    // the notifications and the reset below are skipped and the reservation entity
                    // stays set.
                    await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorReservationDataEntityAsync(CurrentPELTAVIACuratorReservationDataEntity);
                    if (DeviceService.ServiceBLEManager.Instance.IsConnected)
                    {
                        // The command is wrapped in a ParserResult tagged "CPRDeviceCommand" and
                        // serialised to JSON, and the same text goes to both channels.
                        CPRDeviceCommand command = new CPRDeviceCommand()
                        {
                            Command = "CancelReservation"
                        };
                        ParserResult result = new ParserResult()
                        {
                            Result = "CPRDeviceCommand",
                            Data = command
                        };
                        await DeviceService.ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(result));

                        // The pub-sub send is discarded rather than awaited, so a failure there
                        // does not stop the mode change. It is addressed by the Bluetooth
                        // manager's current micro code.
                        _ = VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance
                        .SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(result));
                        // Even on cancel, the mode becomes Complete when education is done and
                        // records exist, and StandBy otherwise.
                        if (CanCompleteEvalMode)
                        {
                            await this.SetCheckCPROperationMode(CPROperationState.Complete, true);
                        }
                        else
                        {
                            await this.SetCheckCPROperationMode(CPROperationState.StandBy, true);
                        }
                    }
                    else
                    {
                        // Without a BLE connection, the cancel goes out only through pub-sub and
                        // the mode always becomes StandBy.
                        CPRDeviceCommand command = new CPRDeviceCommand()
                        {
                            Command = "CancelReservation"
                        };
                        ParserResult result = new ParserResult()
                        {
                            Result = "CPRDeviceCommand",
                            Data = command
                        };
                        _ = VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance
                        .SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(result));
                        await this.SetCheckCPROperationMode(CPROperationState.StandBy, true);
                    }
                }
                else
                {
                    // The reservation counts as completed only when CanCompleteEvalMode holds.
                    // Otherwise it is saved as cancelled, though the device is still sent
                    // CompleteReservationEval.
                    if (CanCompleteEvalMode)
                    {
                        CurrentPELTAVIACuratorReservationDataEntity.ReservationStatus = "Complete";
                    }
                    else
                    {
                        CurrentPELTAVIACuratorReservationDataEntity.ReservationStatus = "Cancel";
                    }
                    // Saved before the device is told, so a failed save leaves the device
                    // notification unsent.
                    await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorReservationDataEntityAsync(CurrentPELTAVIACuratorReservationDataEntity);
                    if (DeviceService.ServiceBLEManager.Instance.IsConnected)
                    {
                        CPRDeviceCommand command = new CPRDeviceCommand()
                        {
                            Command = "CompleteReservationEval"
                        };
                        ParserResult result = new ParserResult()
                        {
                            Result = "CPRDeviceCommand",
                            Data = command
                        };
                        await DeviceService.ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(result));

                        _ = VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance
                        .SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(result));
                        if (CanCompleteEvalMode)
                        {
                            await this.SetCheckCPROperationMode(CPROperationState.Complete, true);
                        }
                        else
                        {
                            await this.SetCheckCPROperationMode(CPROperationState.StandBy, true);
                        }
                    }
                    else
                    {
                        CPRDeviceCommand command = new CPRDeviceCommand()
                        {
                            Command = "CompleteReservationEval"
                        };
                        ParserResult result = new ParserResult()
                        {
                            Result = "CPRDeviceCommand",
                            Data = command
                        };
                        // Without BLE, pub-sub carries the command alone. The mode choice still
                        // follows CanCompleteEvalMode.
                        _ = VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance
                        .SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(result));
                        // CanCompleteEvalMode is read here, before _cprEvalRecordList is cleared
                        // in the reset below. After the reset it would always be false.
                        if (CanCompleteEvalMode)
                        {
                            await this.SetCheckCPROperationMode(CPROperationState.Complete, true);
                        }
                        else
                        {
                            await this.SetCheckCPROperationMode(CPROperationState.StandBy, true);
                        }
                    }

                    // The completion path clears the user list and name here. The shared reset
                    // below clears them again for both paths.
                    EvalUserltems.Clear();
                    EvalUserInfo = null;
                    UserName = null;
                    this.OnPropertyChanged("EvalUserInfo");
                    this.OnPropertyChanged("UserName");
                }
                // Every panel returns to the "Public" user with no user guid or contact, and its
                // view is reset.
                foreach (CPREvalPanel panel in CPREvalltems)
                {
                    panel.EvalUserName = "Public";
                    panel.EvalUserGuid = null;
                    panel.EvalUserContact = null;
                    panel.InitView();
                }
                InitEvalResult();
                HasReservationTimer = false;
                this.OnPropertyChanged("HasReservationTimer");
                StopReservationTimer();
                // Clearing the records and the education flag makes CanCompleteEvalMode false.
                // Once the entity is null, CanEvalOrTraining is true again.
                EvalUserltems.Clear();
                _cprEvalRecordList.Clear();
                _videoEducationModeComplete = false;
                CurrentPELTAVIACuratorReservationDataEntity = null;
                // Clears the name entry directly, because the UserName property does not feed the
                // entry by itself.
                editUserName.Text = null;
                UserName = null;
                EvalUserInfo = null;
                this.OnPropertyChanged("UserName");
                this.OnPropertyChanged("EvalUserInfo");
            }
        }
        public bool HasReconnectView
        {
            get;
            set;
        }

        /// <summary>
        /// Replaced values raise no change notification. InitPage assigns the collection once and
        /// later code clears it instead of replacing it.
        /// </summary>
        public ObservableCollection<EvalUserViewModel> EvalUserltems
        {
            get;
            set;
        }
        public bool IsEnablePELTAVIABook
        {
            get;
            set;
        }
        /// <summary>
        /// This and the other auto-properties here raise no change notification. Code that changes
        /// them calls OnPropertyChanged by name.
        /// </summary>
        public bool IsEnableCPREval
        {
            get;
            set;
        }
        public string EvalUserInfo
        {
            get;
            set;
        }
        public string UserName
        {
            get;
            set;
        }
        public bool HasCPREvalUser
        {
            get;
            set;
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

        }
        /// <summary>
        /// Downloads each listed video into the cache directory under the same name it has in the
        /// "cprcontents" container. Files already cached are skipped.
        /// </summary>
        private async Task DownloadCPRContent()
        {
            busyindicator.IsVisible = true;
            string container = "cprcontents";
            // With no internet access nothing is downloaded, and the busy indicator is simply
            // shown and hidden again.
            if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                foreach (var item in _videolist)
                {
                    string savepath = Path.Combine(FileSystem.CacheDirectory, item);
                    if (!File.Exists(savepath))
                    {
                        await VelleRio.CloudService.Azure.CloudServices.ElleRelCloudServiceManagerV2.Instance.DownloadFileFromContainerAsync(savepath, item, container);
                    }
                }
            }
            busyindicator.IsVisible = false;
        }
        public CPREvalParamters CurrentCPREvalParamters
        {
            get;
            set;
        }
    }
}
