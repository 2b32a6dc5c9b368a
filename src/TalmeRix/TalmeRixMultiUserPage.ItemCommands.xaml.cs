/*
 * Runs the multi-user CPR evaluation page. InitPage builds the page's two commands, creates the
 * bound collections, makes the page its own binding context and registers two
 * WeakReferenceMessenger handlers. MDXContentItemCommand first branches on the parameter's type
 * (string, AXIUICommandParam or CommandParamData) and then on a command string, driving the
 * BluetoothDeviceServiceManager and MAUISerialServiceManager singletons, the camera views and the
 * CPREvalltems panels. The DeviceMessage handler updates the evaluating-user list, answers
 * device-list requests with a reply message, and sets _hasAck, which later decides how StartEval
 * begins recording. OnAppearing does one-time setup on the first appearance and a lighter refresh
 * on every later one.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using TalmeRix.AXIUI;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.Messaging;
using DeviceService;
using DravaRen.Data;
using DravaRen.Helpers;
using Microsoft.Maui.ApplicationModel;
using Plugin.BLE.Abstractions.Contracts;

namespace TalmeRix;

public partial class TalmeRixMultiUserPage : ContentPage
{
    public ObservableCollection<EvalUserViewModel> EvalUserltems { get; set; }

    public bool IsEnablePELTAVIABook { get; set; }

    /// <summary>
    /// Plain auto-property with no change notification, so code that sets it also calls
    /// OnPropertyChanged("IsEnableCPREval") to update bindings.
    /// </summary>
    public bool IsEnableCPREval { get; set; }

    /// <summary>
    /// Must run before either command is used, because it assigns them. It should run only once per
    /// page: WeakReferenceMessenger throws InvalidOperationException when the same recipient
    /// registers twice for the same message type and token.
    /// </summary>
    private void InitPage()
    {
        // Every string parameter goes to ExecuteNavigateCommand, and the can-execute delegate
        // always returns true.
        NavigateCommand = new Command<string>((string param) =>
        {
            ExecuteNavigateCommand(param);
        },
        (string arg) => true);

        // The execute delegate is async, so Command starts it without awaiting it and returns at
        // its first await. Parameters are checked in this order: string, AXIUICommandParam,
        // CommandParamData. A parameter of any other type reaches only the trace at the end.
        MDXContentItemCommand = new Command<object>(async (object param) =>
        {
            if (param is string)
            {
                switch (param as string)
                {
                    // Resets every panel view. If a Bluetooth device is connected, it then sends
                    // four requests in a fixed order: dummy, ControlCommand with "Eval",
                    // ControlCommand with no argument, and a Status inquiry. There is a 500 ms
                    // pause between each pair, so the sequence takes about 1.5 s plus the request
                    // times.
                    case "RestartCPREval":
                        // Dispatched so the panel views are reset, and the requests started,
                        // through the page's dispatcher rather than inside the command's own
                        // continuation.
                        this.Dispatcher.Dispatch(async () =>
                        {
                            foreach (var m in CPREvalltems)
                            {
                                m.InitView();
                            }

                            if (BluetoothDeviceServiceManager.Instance.IsConnected)
                            {
                                await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
                                await Task.Delay(500);

                                await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval");
                                await Task.Delay(500);

                                await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand");
                                await Task.Delay(500);

                                await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
                            }
                        });
                        break;
                }
            }
            else
            if (param is AXIUICommandParam)
            {
                var param1 = param as AXIUICommandParam;

                // Logs the command name and the Guid of the element that raised it.
                Trace.WriteLine($"{param1.CommandParam} {param1.Guid}");
                
                switch (param1.CommandParam)
                {
                    case "MenuIconSelect":
                        // MenuIconSelect only opens the side drawer.
                        this.navigationDrawer.IsOpen = true;
                        break;

                    case "VideoCPRVideo":
                        // The second argument false pushes the modal education page without
                        // animation.
                        await Shell.Current.Navigation.PushModalAsync(new NavigationPage(new CPREducationPage()), false);
                        break;
                    // Both CheckBluetoothStatus outcomes end with the same steps. When the check
                    // fails, RequestBluetoothAccess is awaited first, and the scan then goes ahead
                    // whatever that request returned. If the adapter is off, the code asks to turn
                    // it on and waits 1000 ms before the toast and the scan. If it is already on,
                    // the toast and scan happen at once.
                    case "ScanBluetoothDevice":

                        // Read from local storage before the Bluetooth check, so both branches
                        // below can use it.
                        var axicprData = LocalStorageController.Instance.GetAXICPRDataItem();

                        if (await CheckBluetoothStatus())
                        {
                            var lastdevice = axicprData.Properties.Get("LastConnectedDevice");

                            if (!BluetoothDeviceServiceManager.Instance.IsOn())
                            {
                                await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                                // Gives the adapter a second to change state before
                                // StartScanningAndConnect runs.
                                await Task.Delay(1000);

                                // Long-duration toast with text size 14, shown before scanning
                                // begins.
                                var toast = CommunityToolkit.Maui.Alerts.Toast.Make("CPR 장치를  연결시도합니다.",
                                                                                    CommunityToolkit.Maui.Core.ToastDuration.Long,
                                                                                    14);
                                await toast.Show();

                                await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                            }
                            else
                            {
                                var toast = CommunityToolkit.Maui.Alerts.Toast.Make("CPR 장치를  연결시도합니다.",
                                                                                   CommunityToolkit.Maui.Core.ToastDuration.Long,
                                                                                   14);
                                await toast.Show();

                                await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                            }
                        }
                        else
                        {
                            // Awaited before the adapter state is checked. Its result is not
                            // examined, so the same path as the granted case follows.
                            await RequestBluetoothAccess();

                            var lastdevice = axicprData.Properties.Get("LastConnectedDevice");

                            if (!BluetoothDeviceServiceManager.Instance.IsOn())
                            {
                                await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                                await Task.Delay(1000);

                                var toast = CommunityToolkit.Maui.Alerts.Toast.Make("CPR 장치를  연결시도합니다.",
                                                                                    CommunityToolkit.Maui.Core.ToastDuration.Long,
                                                                                    14);
                                await toast.Show();

                                await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                            }
                            else
                            {
                                var toast = CommunityToolkit.Maui.Alerts.Toast.Make("CPR 장치를  연결시도합니다.",
                                                                                    CommunityToolkit.Maui.Core.ToastDuration.Long,
                                                                                    14);
                                await toast.Show();

                                await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                            }
                        }


                        break;

                    // Sets the evaluation flag and notifies bindings, then stops both page timers.
                    // On the dispatcher it resets every panel and calls InitCPREval. If a device
                    // is connected, it asks for RealTimeCPRData and sends ControlCommand 500 ms
                    // later.
                    case "StartCPEval":
                        IsEnableCPREval = true;
                        this.OnPropertyChanged("IsEnableCPREval");
                        this.timer.Stop();
                        this.updatetimer.Stop();

                        this.Dispatcher.Dispatch(async () =>
                        {
                            foreach (var m in CPREvalltems)
                            {
                                m.InitView();
                            }
                            InitCPREval();

                            if (BluetoothDeviceServiceManager.Instance.IsConnected)
                            {
                                await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControl", "RealTimeCPRData");

                                await Task.Delay(500);
                                await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand");
                            }
                        });
                        break;
                }
            }
            else
            if (param is CommandParamData)
            {
                // Commands of this type carry the Guid of the panel that raised them, and
                // GetSelectedCPREvalPanel resolves that Guid where the panel is needed.
                var paramdata = (CommandParamData)param;

                switch (paramdata.CommandParam)
                {
                    // Hides the start prompt if it is showing. Stop followed by Start restarts
                    // timerTimElpased, so its interval counts again from this event.
                    case "CPREvalStart":
                        if (startEvalMessage.IsVisible)
                        {
                            this.startEvalMessage.IsVisible = false;
                        }

                        this.timerTimElpased.Stop();
                        this.timerTimElpased.Start();
                        break;
                    // Hides the prompt and stops the elapsed timer without restarting it. Each
                    // P400 panel is then sent RealtimeStop with its device id, with no connection
                    // check, so such panels need a non-null Device here. After the request,
                    // recording is stopped on the dispatcher. L330 panels get no action.
                    case "Cancel":
                        if (startEvalMessage.IsVisible)
                        {
                            this.startEvalMessage.IsVisible = false;
                        }

                        this.timerTimElpased.Stop();
                        foreach (var m in this.CPREvalltems)
                        {
                            switch (m.Version)
                            {
                                case "P400":
                                    await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "RealtimeStop", m.Device.Id.ToString());

                                    this.Dispatcher.Dispatch(async () =>
                                    {
                                        try
                                        {
                                            Trace.WriteLine("StopRecordingAsync......");

                                            // Recording is stopped only when a camera was detected
                                            // and one is set. The flags and the record icon below
                                            // are updated whether or not a camera exists.
                                            if (this.cameraView.NumCamerasDetected > 0 && this.cameraView.Camera != null)
                                            {
                                                // Waits 1.5 s after the stop request before ending
                                                // the recording.
                                                await Task.Delay(1500);
                                                var result = await this.cameraView.StopRecordingAsync();
                                                Trace.WriteLine("StopRecordingAsync =" + result.ToString() + "......");
                                            }

                                            this._isplayed = true;
                                            this._isvideorecorderenable = false;
                                            this.recordStatus.Source = "stoprecord_64.png";
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any exception is logged with its inner message and
                                            // stack. When the exception is thrown before the flags
                                            // are set, _isplayed and the record icon keep their
                                            // previous values.
                                            Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                                        }
                                    });
                                    break;
                                case "L330":
                                    break;
                            }
                        }
                        break;

                    // Chest-compression events are handled like CPREvalStart: the prompt is hidden
                    // and the elapsed timer restarts from this event.
                    case "CCEventCompression":
                        if (startEvalMessage.IsVisible)
                        {
                            this.startEvalMessage.IsVisible = false;
                        }

                        this.timerTimElpased.Stop();
                        this.timerTimElpased.Start();
                        break;

                    // Inhalation events reset the prompt and the elapsed timer in the same way.
                    case "AREventInH":
                        if (startEvalMessage.IsVisible)
                        {
                            this.startEvalMessage.IsVisible = false;
                        }

                        this.timerTimElpased.Stop();
                        this.timerTimElpased.Start();
                        break;
                    
                    // Does nothing if the Guid matches no panel. For P400, RealtimeStop goes to
                    // every connected transport. Bluetooth is addressed by device id and serial by
                    // panel name, so both are sent when both are connected. Device?.Id passes null
                    // when the panel has no Device.
                    case "CPRComplete":
                        var selecteditem = GetSelectedCPREvalPanel(paramdata.Guid);

                        if (selecteditem == null)
                            break;

                        switch (selecteditem.Version)
                        {
                            case "L330":
                                break;
                            case "P400":
                                if (BluetoothDeviceServiceManager.Instance.IsConnected)
                                {
                                    await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "RealtimeStop",
                                                                                                selecteditem.Device?.Id.ToString()); 
                                }

                                if (MAUISerialServiceManager.Instance.IsConnected)
                                {
                                    await MAUISerialServiceManager.Instance.RequestCommand("ControlCommand", "RealtimeStop", selecteditem.Name);
                                }
                                break;
                        }
                        break;

                    // Needs a matching panel with a non-empty ActiveDeviceUUID. new Guid throws
                    // FormatException if that text is not in Guid format. The busy indicator shows
                    // while the connection is attempted.
                    case "Reconnect":

                        selecteditem = GetSelectedCPREvalPanel(paramdata.Guid);

                        if (selecteditem == null)
                            break;

                        if (string.IsNullOrEmpty(selecteditem.ActiveDeviceUUID))
                            break;

                        this.busyindicator.IsVisible = true;
                        this.busyindicator.IsRunning = true;

                        // First tries the stored UUID directly. A null result moves on to scanning
                        // for a device with the panel's name.
                        var dev = await BluetoothDeviceServiceManager.Instance.ConnectKnown(new Guid(selecteditem.ActiveDeviceUUID));

                        if (dev == null)
                        {
                            List<string> devicenameslist = new List<string>();
                            devicenameslist.Add(selecteditem.Name);

                            // The scan is limited to the one panel name. A null list means nothing
                            // usable was found, which gives the single failure toast in the else
                            // branch.
                            var foundDevices = await BluetoothDeviceServiceManager.Instance.ConnectWithScan(devicenameslist);

                            if (foundDevices != null)
                            {
                                foreach (var device in foundDevices)
                                {
                                    // This overload's result is tested with !, so it reports
                                    // success as a boolean. Each device that fails to connect gets
                                    // its own toast naming that device.
                                    var eval_device = await BluetoothDeviceServiceManager.Instance.ConnectKnown(device);

                                    if (!eval_device)
                                    {
                                        SystemMessageHelper.ToastMessage($"CPR 장치{device.Name}에  연결할수 없습니다.", ToastDuration.Long, 18);
                                    }
                                }
                            }
                            else
                            {
                                SystemMessageHelper.ToastMessage($"CPR 장치{selecteditem.Name}에  연결할수 없습니다.", ToastDuration.Long, 18);
                            }
                        }
                        
                        // Cleared after every path above that returns normally, including a
                        // successful direct connect, which skips the scan.
                        this.busyindicator.IsVisible = false;
                        this.busyindicator.IsRunning = false;

                        break;
                    // Does nothing if the Guid matches no panel. With a camera present and _hasAck
                    // still false, it checks storage permission, starts recording, waits 2 s and
                    // then starts the evaluation. With a camera present and _hasAck true, neither
                    // branch runs, so no evaluation starts. Without a camera, both _hasAck cases
                    // start the evaluation immediately.
                    case "StartEval":
                        var item = GetSelectedCPREvalPanel(paramdata.Guid);

                        if (item == null)
                            break;

                        this.Dispatcher.Dispatch(async () =>
                        {
                            // Same test as NumCamerasDetected > 0.
                            if (this.cameraView.NumCamerasDetected > 0 == true)
                            {
                                if (this._hasAck == false)
                                {
                                    // The returned status is not examined, so recording is
                                    // attempted even when permission is not granted.
                                    await this.CheckAndRequestStorageReadPermission();
                                    this._isplayed = false;

                                    try
                                    {
                                        // Records through cameraView2 to the same temp.mp4 path in
                                        // the cache directory on every run, while Cancel stops
                                        // recording through cameraView.
                                        await this.cameraView2.StartRecordingAsync(Path.Combine(FileSystem.CacheDirectory, "temp.mp4"));

                                        // Lets recording get going for two seconds before the
                                        // panel starts its evaluation.
                                        await Task.Delay(2000);
                                        await item.StartCPREvalAsync();

                                        // Set only after StartCPREvalAsync completes, so an
                                        // exception from either awaited call leaves it unchanged.
                                        this._runtemputation = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                                    }
                                }
                            }
                            else
                            {
                                if (this._hasAck == false)
                                {
                                    this._isplayed = false;

                                    await item.StartCPREvalAsync();

                                    this._runtemputation = true;

                                }
                                else
                                {
                                    this._isplayed = false;

                                    await item.StartCPREvalAsync();

                                    this._runtemputation = true;
                                }
                            }
                        });
                        break;
                    // Highlights the matching panel in orange and resets every other panel to
                    // white, calling Update on each so it redraws. The chat panel switches to the
                    // selected panel's talk list. The detail view then opens only if that panel's
                    // evaluation is complete. Selection itself happens either way.
                    case "Select":
                        var selepanel = GetSelectedCPREvalPanel(paramdata.Guid);

                        if (selepanel == null)
                            break;

                        foreach (var m in CPREvalltems)
                        {
                            if (selepanel.Guid == m.Guid)
                            {
                                m.IsSelected = true;
                                m.SelectedColor = Color.FromRgba("#FFAB40");
                                m.Update();

                                this.chatPELTAVIAViewPanel.TalkDataItemViewList = m.TalkDataItemViewList;
                                this.chatPELTAVIAViewPanel.Update();
                            }
                            else
                            {
                                m.IsSelected = false;
                                m.SelectedColor = Colors.White;
                                m.Update();
                            }
                        }

                        Trace.WriteLine("CommandParamData = " + selepanel.Name);

                        if (selepanel == null)
                            break;

                        if (!selepanel.IsEvalCompleted)
                            break;


                        try
                        {
                            this.detailEvalViewGrid.IsVisible = true;
                            // Fills the detail view from the panel's parser. An exception here is
                            // logged, and the grid stays visible.
                            this.detailEvalView.UpdateCompleteData(selepanel.CurrentCPRDataParaser);

                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
                        }
                        break;
                    // LongPressed has no effect beyond logging the panel's Device.
                    case "LongPressed":
                        var panel = GetSelectedCPREvalPanel(paramdata.Guid);
                        if (panel == null)
                            break;

                        Trace.WriteLine($"CommandParamData = {panel.Device}");
                        break;
                    // Unlike Select, EvalDetails opens the detail view without checking
                    // IsEvalCompleted.
                    case "EvalDetails":
                        var epanel = GetSelectedCPREvalPanel(paramdata.Guid);
                        if (epanel != null)
                        {
                            this.detailEvalViewGrid.IsVisible = true;
                            this.detailEvalView.UpdateCompleteData(epanel.CurrentCPRDataParaser);

                            Trace.WriteLine($"CommandParamData = {epanel.Device}");
                        }
                        break;
                }
            }

            // Runs after every branch, including for parameters no case matched.
            Trace.WriteLine($"MDXContentItemCommand = {param}");
        }, (object arg) =>
        {
            // The can-execute check always returns true. The "VoiceRecoginition" case leaves res
            // unchanged, and a non-string argument becomes null, which matches no case.
            var res = true;

            switch (arg as string)
            {
                case "VoiceRecoginition":
                    break;
            }

            return res;
        });

        // The collections are created here after the command delegates are defined. The delegates
        // read them only when they run, so the order is harmless as long as no command fires
        // during InitPage. CPREvaltems and CPREvalltems are separate collections with different
        // element types.
        this.CurrentSelectedPELTAVIABookViewModel = new PELTAVIABookViewModel();

        this.CPREvaltems = new ObservableCollection<CRPEvalCompleteDataViewModel>();
        this.Contentltems = new ObservableCollection<PELTAVIABookViewModel>();
        this.CPRDataList = new ObservableCollection<CPRData>();
        this.CPRBCDataList = new ObservableCollection<CPRData>();
        this.BTDeviceltems = new ObservableCollection<BTDevice>();
        this.CPREvalltems = new ObservableCollection<CPREvalPanel>();
        this.EvalUserltems = new ObservableCollection<EvalUserViewModel>();

        // The page binds to itself, so XAML bindings read these properties directly.
        this.BindingContext = this;

        // Replaces the manager's list of device names to connect to with these two fixed names.
        BluetoothDeviceServiceManager.Instance.ConnectDeviceName = new List<string> { "FBL601_H(D2A265)", "FBL601_H(22541B)" };

        // Registered with the class name as token, so only MessageData sent on that token reaches
        // this handler. Work moves to the main thread because the cases touch UI and navigation.
        WeakReferenceMessenger.Default.Register<MessageData, string>(this, $"{this.GetType().Name}", (r, m) =>
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                Trace.WriteLine($"{this.GetType().Name} = {m.Command}");

                switch (m.Command)
                {
                    // Shows a toast, enables evaluation mode and notifies bindings. Further
                    // main-thread work then calls InitCPREval, waits 100 ms and sends
                    // ControlCommand if a device is connected.
                    case "EvalCPR":
                        var toast = CommunityToolkit.Maui.Alerts.Toast.Make("평가화면으로 이동중입니다. 잠시기다리세요....",
                                                                                               CommunityToolkit.Maui.Core.ToastDuration.Long,
                                                                                               14);
                        await toast.Show();

                        IsEnableCPREval = true;
                        this.OnPropertyChanged("IsEnableCPREval");

                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            InitCPREval();
                            await Task.Delay(100);

                            if (BluetoothDeviceServiceManager.Instance.IsConnected)
                            {
                                await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand");
                            }
                        });
                        break;

                    case "ViewVideo":
                        // Same modal, non-animated navigation as the VideoCPRVideo command.
                        await Shell.Current.Navigation.PushModalAsync(new NavigationPage(new CPREducationPage()), false);
                        break;

                    // RunGameCPR and ExperienceCPR are accepted and do nothing.
                    case "RunGameCPR":
                        break;

                    case "ExperienceCPR":
                        break;
                }
            });
        });

        // Registered without a token, so this handler receives every DeviceMessage on the default
        // channel, including the reply this page sends below. That reply carries CommandParam
        // "CPRDeviceList", not the request value, so it does not trigger another reply.
        WeakReferenceMessenger.Default.Register<DeviceMessage>(this, new MessageHandler<object, DeviceMessage>((r, m) =>
        {
            this.Dispatcher.Dispatch(async () =>
            {
                ParserResult result = m.Value;

                // Result may be null. It is logged as empty, and a null Result matches no case
                // below.
                Trace.WriteLine(result.Result ?? "");

                switch (result.Result)
                {
                    case "CPREvalUserMssageParam":
                        var evaluserdata = result.Data as CPREvalUserMssageParam;

                        Trace.WriteLine(result.Result+ " " + evaluserdata.Command);

                        // Keyed by Guid. An existing entry is replaced at its index, which raises
                        // a replace notification instead of editing the item. For example, with
                        // items [A, B] and AddUser for B's Guid, index 1 is replaced and the count
                        // stays 2. An unknown Guid is appended.
                        if (evaluserdata.Command == "AddUser")
                        {
                            var findcprpanel = this.EvalUserltems.Where(itm => itm.Guid == evaluserdata.Guid);

                            if (findcprpanel.Any())
                            {
                                var userview = findcprpanel.FirstOrDefault();

                                var idx = this.EvalUserltems.IndexOf(userview);

                                this.EvalUserltems[idx] = new EvalUserViewModel { Guid = evaluserdata.Guid, EvalUserNameValue = evaluserdata.EvalUserNameValue };
                            }
                            else
                            {
                                this.EvalUserltems.Add(new EvalUserViewModel { Guid = evaluserdata.Guid, EvalUserNameValue = evaluserdata.EvalUserNameValue });
                            }
                        }
                        break;

                    case "DataItem":

                        var data = result.Data as DravaRen.Data.DataItem;

                        // Answers a device-list request with a "Command" item whose CommandParam
                        // is "CPRDeviceList". It has one child per panel, carrying the device id,
                        // device name and evaluating user. Every panel needs a non-null Device, or
                        // d.Device.Id throws.
                        if (data.Name == "Command" && data.Properties.Get("CommandParam") as string == "ReqeustCPRDeviceList")
                        {
                            var axidata = new DataItem
                            {
                                Guid = Guid.NewGuid().ToString().ToUpper(),
                                Name = "Command",
                                Properties = new DravaRen.Data.Properties(),
                                Items = new List<DataItem>()
                            };
                            axidata.Properties.Set("CommandParam", "CPRDeviceList");

                            foreach (var d in this.CPREvalltems)
                            {
                                var n1 = new DataItem
                                {
                                    Guid = Guid.NewGuid().ToString().ToUpper(),
                                    Name = "DeciceItem",
                                    Properties = new DravaRen.Data.Properties(),
                                    Items = new List<DataItem>()
                                };

                                n1.Properties.Set("DeviceID", d.Device.Id.ToString());
                                n1.Properties.Set("DeviceName", d.Device.Name);
                                n1.Properties.Set("EvalUserName", d.EvalUserName);

                                axidata.Items.Add(n1);
                            }

                            var parsedata = new ParserResult
                            {
                                Result = "DataItem",
                                Data = axidata
                            };

                            // The send runs on the thread pool. The one-second delay after it only
                            // postpones when this dispatched handler finishes; it does not delay
                            // the reply.
                            await Task.Run(async () =>
                            {
                                WeakReferenceMessenger.Default.Send(new DeviceMessage(parsedata));

                                await Task.Delay(1000);
                            });
                        }
                        break;

                    case "CRPAckData":
                        // _hasAck becomes true whatever IsAck holds, and this handler never sets
                        // it back to false.
                        var ack = (result.Data as CRPAckData).IsAck;
                        this._hasAck = true;

                        break;
                }
            });
        }));

        // Raises CanExecuteChanged so controls bound to NavigateCommand re-query it.
        this.NavigateCommand.ChangeCanExecute();
    }

    /// <summary>
    /// Adds nothing to the base size handling.
    /// </summary>
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
    }

    /// <summary>
    /// async void override. The body is posted to the dispatcher inside a try/catch. The first
    /// appearance sets _IsLoaded and does full setup after 1.2 s. Later appearances only refresh
    /// status, contents and the camera.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        this.Dispatcher.Dispatch(async () =>
        {
            try
            {
                if (!this._IsLoaded)
                {
                    this._IsLoaded = true;

                    await Task.Delay(1200);

                    // This inner dispatched work runs outside the enclosing try/catch, so an
                    // exception here, such as from int.Parse, is not logged by that catch.
                    this.Dispatcher.Dispatch(async () =>
                    {
                        this.busyindicator.IsVisible = true;
                        this.busyindicator.IsRunning = true;

                        // Called without await before the stored settings are read.
                        MAUISerialServiceManager.Instance.ScanSerialPort();

                        var commondata = LocalStorageController.Instance.GetCommonDataItem();
                        var curmode = commondata.Properties.Get("CuratorMode") as string;

                        // PublicCurator shows the back button and ProfessionalCurator hides it.
                        // Any other or missing mode leaves both mode switches and the button as
                        // they were.
                        switch (curmode)
                        {
                            case "PublicCurator":
                                this.aicprpublicmode.IsChecked = true;
                                backButton.IsVisible = true;
                                break;
                            case "ProfessionalCurator":
                                this.aicprpromode.IsChecked = true;
                                backButton.IsVisible = false;
                                break;
                        }

                        var cycnt = commondata.Properties.Get("CycleCount");
                        var cccnt = commondata.Properties.Get("CCCount");
                        var arcnt = commondata.Properties.Get("ARCount");
                        var stimcnt = commondata.Properties.Get("CCStandbyInterval");

                        // Stored counts are strings. A missing value keeps the current setting:
                        // "5" gives 5, and a missing key leaves CycleCount unchanged. int.Parse
                        // throws FormatException on non-numeric text, and a non-string value turns
                        // into null through as, so int.Parse throws ArgumentNullException.
                        CurrentCPREnvData.CycleCount = cycnt != null ? int.Parse(cycnt as string) : CurrentCPREnvData.CycleCount;
                        CurrentCPREnvData.CCCount = cccnt != null ? int.Parse(cccnt as string) : CurrentCPREnvData.CCCount;
                        CurrentCPREnvData.ARCount = arcnt != null ? int.Parse(arcnt as string) : CurrentCPREnvData.ARCount;
                        CurrentCPREnvData.CCStandbyInterval = stimcnt != null ? int.Parse(stimcnt as string) : CurrentCPREnvData.CCStandbyInterval;
                        

                        // Copies the limits into the parser of each panel present at this moment.
                        // Panels added later do not receive them here.
                        foreach (var itm in this.CPREvalltems)
                        {
                            itm.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                            itm.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                            itm.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
                            itm.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;
                        }

                        Trace.WriteLine($"CycleCount = {CurrentCPREnvData.CycleCount}, CCCount = {CurrentCPREnvData.CCCount} ARCount = {CurrentCPREnvData.ARCount} ");
                        // Shows the cycle, compression and breath counts that were just applied.
                        this.envStatusText.Text = $"훈련반복횟수: {CurrentCPREnvData.CycleCount}회, 흉뷰압박횟수: {CurrentCPREnvData.CCCount}회, 인공호흡횟수: {CurrentCPREnvData.ARCount}회";

                        // Awaited, so content and configuration are loaded before the pub/sub
                        // connection is opened with MicroCode.
                        await this.LoadContentAndConfig();

                        VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.Connect(MicroCode);

                        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                        {
                            InternetConnectionIocon = "internet_connection.png";
                        }
                        else
                        {
                            InternetConnectionIocon = "internet_connection_x.png";
                        }

                        // InternetConnectionIocon has no notification of its own, so the change is
                        // raised by name.
                        this.OnPropertyChanged("InternetConnectionIocon");

                        this.busyindicator.IsVisible = false;
                        this.busyindicator.IsRunning = false;
                    });
                }
                else
                {
                    // Later appearances refresh both status icons from the current network and
                    // Bluetooth state and raise their changes.
                    await Task.Delay(10);

                    if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                    {
                        InternetConnectionIocon = "internet_connection.png";
                    }
                    else
                    {
                        InternetConnectionIocon = "internet_connection_x.png";
                    }

                    if (BluetoothDeviceServiceManager.Instance.IsConnected)
                    {
                        BluetoothConnectionIocon = "bluetooth_96.png";
                    }
                    else
                    {
                        BluetoothConnectionIocon = "disconnect_b_50.png";
                    }

                    this.OnPropertyChanged("InternetConnectionIocon");
                    this.OnPropertyChanged("BluetoothConnectionIocon");

                    // Contents reload on every later appearance, and only this path starts the
                    // camera. The first appearance does not start it here.
                    await this.LoadContents();


                    await cameraView.StartCameraAsync();
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
            }
        });
    }

    /// <summary>
    /// Stops the camera only when at least one camera was detected. Like OnAppearing, this is async
    /// void, so the page does not wait for it.
    /// </summary>
    protected override async void OnDisappearing()
    {
        base.OnDisappearing();

        if (this.cameraView.NumCamerasDetected > 0)
        {
            await this.cameraView.StopCameraAsync();
        }
    }


    /// <summary>
    /// Returns at once when permission is already granted. On iOS, a Denied status is returned
    /// without asking, since iOS shows the system prompt only once. Otherwise the code requests
    /// permission and returns the new status.
    /// </summary>
    public async Task<PermissionStatus> CheckAndRequestStorageReadPermission()
    {
        PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

        if (status == PermissionStatus.Granted)
            return status;

        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
        {
            return status;
        }

        // Its boolean result is discarded, so no rationale is shown before the request.
        Permissions.ShouldShowRationale<Permissions.StorageRead>();

        status = await Permissions.RequestAsync<Permissions.StorageRead>();

        return status;
    }

}
