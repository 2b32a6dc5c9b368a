/*
 * Handles the Bluetooth device events and user commands of the CPR evaluation page. InitPage
 * builds the page's two commands, creates empty collections, makes the page its own binding
 * context, seeds the device names the Bluetooth manager should connect to, and registers two
 * messenger handlers. Device-connected events record each device by name under a
 * "BluetoothDeviceList" node in local storage, then update the device cards in BTDeviceltems and
 * the evaluation panels in CPREvalltems. Commands and messages reset panels and send requests
 * through the shared BluetoothDeviceServiceManager singleton. OnAppearing skips its refresh on the
 * first appearance, and the permission helpers check a permission before requesting it.
 */
using System.Diagnostics;
using System.Text.Json;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using DeviceService;
using DravaRen.Data;
using DravaRen.Helpers;
using Microsoft.Maui.Devices;
using Newtonsoft.Json;
using Syncfusion.Maui.DataForm;
using System.Collections.ObjectModel;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Input;
using Syncfusion.Maui.NavigationDrawer;
using TalmeRix.AXIUI;
using Plugin.BLE.Abstractions.Contracts;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Storage;


namespace TalmeRix
{
    public partial class TestModeCuratorPage : ContentPage
    {
        /// <summary>
        /// Holds one card per device name seen in connect events; Instance_DeviceConnected matches
        /// cards by Name, so two devices that share a name share one card.
        /// </summary>
        public ObservableCollection<BTDevice>  BTDeviceltems { get; set; }

        /// <summary>
        /// Evaluation panels, found by Guid for commands and by Name when a device connects; the
        /// "Select" command leaves only the chosen panel with IsSelected true.
        /// </summary>
        public ObservableCollection<CPREvalPanel> CPREvalltems { get; set; }
        /// <summary>
        /// Linear search by Guid that returns the first match or null; each CommandParamData case
        /// below stops when it gets null.
        /// </summary>
        private CPREvalPanel GetSelectedCPREvalPanel(string guid)
        {
            foreach(var item in CPREvalltems) 
            {
                if (item.Guid == guid)
                    return item; 
            }    
            return null;
        }
        /// <summary>
        /// Runs on the UI thread via Dispatcher: stores the device in local storage, then syncs the
        /// cards and panels and finally the Bluetooth icon.
        /// </summary>
        private void Instance_DeviceConnected(object? sender, DeviceEventArgs e)
        {
            Dispatcher.Dispatch(async () =>
            {
                // The cast uses "as", so a param that is not an IDevice gives null; the ?.
                // accesses in the logging and storage steps then yield null names instead of
                // throwing.
                var device =  e.Param as IDevice;
                
                Trace.WriteLine(device?.Name + " 가 연결되었습니다. ");
                chatPELTAVIAViewPanel.Add("AddTestData", null, device?.Name + " 가 연결되었습니다.");

                // Root of the stored data tree; its "BluetoothDeviceList" child holds one
                // "BluetoothDevice" item per remembered device name.
                var di = LocalStorageController.Instance.GetAXICPRDataItem();
                var dl =  di.GetDataItemByName("BluetoothDeviceList");
                // First connection with no list node stored: create it with a fresh upper-case
                // Guid and save, so the lookup below has a list to search.
                if (dl == null)
                {
                    dl = new DataItem() { Name = "BluetoothDeviceList",Guid = Guid.NewGuid().ToString().ToUpper(), Properties = new Properties(),
                        Items = new List<DataItem>()
                    };
                    di.Items.Add(dl);
                    LocalStorageController.Instance.SaveAXICPRDataItem();
                }    

                // Remembered entries are matched by name, not by Id; for example, a device that
                // reconnects under the same name but reports a new Id updates its existing entry
                // rather than adding a second one.
                var cdev = dl.Items.Find(s =>
                {
                    var lc = s.Properties.Get("LastConnectedDevice");
                    var lcn = s.Properties.Get("LastConnectedDeviceName") as string;
                    if (device?.Name == lcn) return true;
                    return false;
                });
                

                // Known name: overwrite the stored Id and name with the current values, then save.
                if (cdev != null) 
                {
                    cdev.Properties.Set("LastConnectedDevice", device?.Id.ToString());
                    cdev.Properties.Set("LastConnectedDeviceName", device?.Name);
                    LocalStorageController.Instance.SaveAXICPRDataItem();
                }
                else
                {
                    // Unknown name: append a new "BluetoothDevice" entry holding the Id and name,
                    // then save.
                    var m = new DataItem() { Name = "BluetoothDevice",Guid = Guid.NewGuid().ToString().ToUpper(), Properties = new Properties(), Items = new List<DataItem>() };
                    m.Properties.Set<string>("LastConnectedDevice", device?.Id.ToString());
                    m.Properties.Set<string>("LastConnectedDeviceName", device?.Name);
                    dl.Items.Add(m);
                    LocalStorageController.Instance.SaveAXICPRDataItem();
                }

                // The on-screen card list is matched by name in the same way as storage.
                var devices =  BTDeviceltems.Where((s)=>s.Name == device.Name);
                // No card yet for this name: add one built from the device, showing its current
                // State as text.
                if (devices.Count() == 0)
                {
                    var btd = new BTDevice();
                    btd.Device = device;
                    btd.Name = device.Name;
                    btd.Description = $"{device.State}";
                    btd.Icon = "internet_connection.png";
                    BTDeviceltems.Add(btd);
                    var lid = Guid.NewGuid().ToString().ToUpper();

                }
                else
                {
                    // A card exists: point it at the new device object, refresh its text and icon,
                    // then look for an evaluation panel with the same name.
                    var btd = devices.First();
                    btd.Device = device;
                    btd.Description = $"{device.State}";
                    btd.Icon = "internet_connection.png";
                    btd.Update();
                    var ibds = CPREvalltems.Where((s) => s.Name == device.Name);
                    if (ibds.Count() > 0)
                    {
                        // The matching panel is rebound to the new device and its content
                        // restarted on it through Start(device).
                        ibds.First().Device = device;
                        ibds.First().Description = $"{device.State}";
                        ibds.First().Icon = "internet_connection.png";
                        ibds.First().Update(device); 
                        ibds.First().CPREvalPanelContent.Start(device); 
                    }
                    else
                    {
                        // No panel carries this name, so the reconnect grid is hidden.
                        reconnectDeviceGrid.IsVisible = false;
                    }
                }    
                SystemMessageHelper.ToastMessage(device?.Name + " 가 연결되었습니다.", ToastDuration.Long);

                // The icon follows the manager's overall IsConnected flag, not only this device;
                // raising the change by property name makes bindings re-read it.
                if (BluetoothDeviceServiceManager.Instance.IsConnected)
                {
                    BluetoothConnectionIocon = "bluetooth_96.png";
                }
                else
                {
                    BluetoothConnectionIocon = "disconnect_b_50.png";
                }
                OnPropertyChanged("BluetoothConnectionIocon");
            });
        }

        /// <summary>
        /// Only makes sure the list node exists and saves storage; the found device itself is not
        /// recorded here.
        /// </summary>
        private void Instance_DeviceFound(object? sender, DeviceEventArgs e)
        {
            Dispatcher.Dispatch(async () =>
            {
                var di = LocalStorageController.Instance.GetAXICPRDataItem();
                var dl = di.GetDataItemByName("BluetoothDeviceList");
                if (dl == null)
                {
                    dl = new DataItem()
                    {
                        Name = "BluetoothDeviceList",
                        Guid = Guid.NewGuid().ToString().ToUpper(),
                        Properties = new Properties(),
                        Items = new List<DataItem>()
                    };
                    di.Items.Add(dl);
                    LocalStorageController.Instance.SaveAXICPRDataItem();
                }

                // Storage is saved on every found event, whether or not the node was just created.
                LocalStorageController.Instance.SaveAXICPRDataItem();
            });
        }
        public string MicroCodeLink { get; set; }

        public ICommand NavigateCommand { get; set; }
        public ICommand MDXContentItemCommand { get; set; }
        /// <summary>
        /// Must run before the page is shown with bindings, because the commands, collections and
        /// BindingContext are all set here.
        /// </summary>
        private void InitPage()
        {
            // Every parameter other than "VoiceRecoginition" is forwarded to OnCommandBtClicked;
            // that one value does nothing.
            NavigateCommand = new Command<string>(async (param) =>
            {
                switch (param)
                {
                    case "VoiceRecoginition":
                        break;
                    default:
                        OnCommandBtClicked(this, param);
                        break;
                }
            }, (arg) =>
            {
                // The can-execute check returns true for any argument.
                bool retval = true;

                switch (arg)
                {
                    case "VoiceRecoginition":
                        break;
                }
                return retval;
            });

            // Dispatches on the runtime type of param: plain strings, AXIUICommandParam and
            // CommandParamData each have their own switch; any other type only reaches the trace
            // at the end.
            MDXContentItemCommand = new Command<object>(async (param) =>
            {
                if (param is string)
                {
                    switch (param as string)
                    {
                        case "LongPressed":
                            break;
                        case "":
                            break;  
                        case "Select":
                           
                                break;
                        // Resets every panel view, then, if connected, sends four requests in a
                        // fixed order.
                        case "RestartCPREval":
                            Dispatcher.Dispatch(async () =>
                            {
                                foreach (var epanel in CPREvalltems)
                                {
                                    epanel.InitView();
                                }
                                if (BluetoothDeviceServiceManager.Instance.IsConnected)
                                {
                                    // Each request is awaited and followed by a 500 ms pause, so
                                    // the whole sequence takes at least 1.5 s plus the time of the
                                    // requests.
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

                        default:
                            break;
                    }
                }
                else if(param is AXIUICommandParam)
                {
                    
                    var p = param as AXIUICommandParam; 

                    Trace.WriteLine(p.CommandParam + " " + p.Guid);
                    switch (p.CommandParam )
                    {
                        case "MenuIconSelect":
                            // Opens the side navigation drawer.
                            this.navigationDrawer.IsOpen = true;
                            break;
                        case "VideoCPRVideo":
                            // Shows the education page modally inside a NavigationPage, without
                            // animation.
                            await Shell.Current.Navigation.PushModalAsync(new NavigationPage(new CPREducationPage()), false);
                            break;
                        // If CheckBluetoothStatus passes, scanning starts directly; otherwise
                        // RequestBluetoothAccess runs first and the same steps follow whatever its
                        // outcome.
                        case "ScanBluetoothDevice":
                            var data = LocalStorageController.Instance.GetAXICPRDataItem();
                            if (await CheckBluetoothStatus())
                            {
                                var lcn = data.Properties.Get("LastConnectedDevice") as string;
                                
                                if (BluetoothDeviceServiceManager.Instance.IsOn() == false)
                                {
                                    // Radio off: ask the manager to switch it on, wait 1000 ms,
                                    // show the toast, then start scanning.
                                    await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);

                                    await Task.Delay(1000);

                                    string text = $"CPR 장치를  연결시도합니다.";
                                    var toast = Toast.Make(text,ToastDuration.Long, 14);
                                    await toast.Show();

                                    await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();                                
                                }
                                else
                                {
                                    // Radio already on: show the toast and start scanning with no
                                    // wait.
                                    string text = $"CPR 장치를  연결시도합니다.";
                                    var toast = Toast.Make(text, ToastDuration.Long, 14);
                                    await toast.Show();

                                    await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                }
                            }
                            else
                            {
                                // Access is requested, but its result is not checked before the
                                // scan below.
                                await this.RequestBluetoothAccess();
                                
                                var lcn = data.Properties.Get("LastConnectedDevice") as string;
                                
                                if (BluetoothDeviceServiceManager.Instance.IsOn() == false)
                                {
                                    await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                                    await Task.Delay(1000);
                                    string text = $"CPR 장치를  연결시도합니다.";
                                    var toast = Toast.Make(text, ToastDuration.Long, 14);
                                    await toast.Show();
                                                                  await     BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();

                                }
                                else
                                {
                                    string text = $"CPR 장치를  연결시도합니다.";
                                    var toast = Toast.Make(text, ToastDuration.Long, 14);
                                    await toast.Show();

                                    await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                }
                            }
                            break; 
                        // Both page timers are stopped before the evaluation restarts.
                        case "StartCPEval":
                            this.timer.Stop();
                            this.updatetimer.Stop();
                    

                            // On the UI thread: reset every panel, run InitCPREval, then, if
                            // connected, send the real-time data request and, 500 ms later,
                            // "ControlCommand".
                            Dispatcher.Dispatch(async () =>
                            {
                                foreach (var epanel in CPREvalltems)
                                {
                                    epanel.InitView();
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
                else if(param is CommandParamData)
                {
                    var c = (CommandParamData)param;
                    switch (c.CommandParam)
                    {
                        // Reconnects the panel whose Guid came with the command, showing the busy
                        // indicator while it works.
                        case "Reconnect":
                            var selecteditem = GetSelectedCPREvalPanel(c.Guid);
                            if (selecteditem == null)
                                break;

                            this.busyindicator.IsVisible = true;
                            this.busyindicator.IsRunning = true;

                            var lst = new List<string>
                            {
                                selecteditem.Name
                            };

                            // Scans only for the selected panel's name; a null result means
                            // nothing was found, and that case gets one failure toast.
                            var cdev = await BluetoothDeviceServiceManager.Instance.ConnectWithScan(lst);
                            if(cdev != null)
                            {
                                foreach (var device in cdev)
                                {
                                    // Each device the scan returns is connected in turn, and a
                                    // toast is shown for every attempt that returns false.
                                    var result = await BluetoothDeviceServiceManager.Instance.ConnectKnown(device);

                                    if (result==false)
                                    {
                                        SystemMessageHelper.ToastMessage("CPR 장치" + device.Name + "에  연결할수 없습니다.", ToastDuration.Long);

                                    }
                                }
                            }
                            else
                            {
                                SystemMessageHelper.ToastMessage("CPR 장치" + selecteditem.Name + "에  연결할수 없습니다.", ToastDuration.Long);

                            }
                            // The indicator is hidden once all attempts have finished.
                            this.busyindicator.IsVisible = false;
                            this.busyindicator.IsRunning = false;

       
                            break;
                        // The Guid only decides whether the action runs; every panel is reset, not
                        // only the selected one, and then "ControlCommand" is sent if connected.
                        case "StartEval":

                            var selecteditemEval = GetSelectedCPREvalPanel(c.Guid);
                            if (selecteditemEval == null)
                                break;

                            Dispatcher.Dispatch(async () =>
                            {
                                foreach (var epanel in CPREvalltems)
                                {
                                    epanel.InitView();
                                }

                                InitCPREval();

                                if (BluetoothDeviceServiceManager.Instance.IsConnected)
                                    await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand");
                            });
                            break;

                        // Marks the chosen panel selected in orange (#FFAB40) and every other
                        // panel unselected in white, calling Update on each so its view redraws.
                        case "Select":
                            var selecteditem2 = GetSelectedCPREvalPanel(c.Guid);
                            if (selecteditem2 == null)
                                break;
                            foreach (var epanel in CPREvalltems)
                            {
                                if (selecteditem2.Guid == epanel.Guid)
                                {
                                    epanel.IsSelected = true;
                                    epanel.SelectedColor = Microsoft.Maui.Graphics.Color.FromRgba("#FFAB40");
                                    epanel.Update();
                                }
                                else
                                {
                                    epanel.IsSelected = false;
                                    epanel.SelectedColor = Microsoft.Maui.Graphics.Colors.White;
                                    epanel.Update();
                                }
                            }

                            Trace.WriteLine($"CommandParamData = {selecteditem2.Device}");

                            if (selecteditem2 != null)
                            {
                                // Only a panel whose evaluation has completed opens the simulator
                                // page, which gets that panel's data and entity.
                                if(selecteditem2.IsEvalCompleted == true)
                                {
                                    await Shell.Current.Navigation.PushModalAsync(new CPREvalSimulatorPage(selecteditem2.Data, selecteditem2.CurrentAICPRDataItemEntity));
                                }    
                            }

                            break;

                        // A long press only traces the matching panel's device.
                        case "LongPressed":
                            var selecteditem3 = GetSelectedCPREvalPanel(c.Guid);
                            if (selecteditem3 != null)
                            {
                                Trace.WriteLine($"CommandParamData = {selecteditem3.Device}");

                            }
                            break;

                    }
                }

                // Every call, whatever its type, ends by tracing the parameter.
                Trace.WriteLine(String.Format("MDXContentItemCommand = {0}", param));
                
            }, (arg) =>
            {
                bool retval = true;

                switch (arg)
                {
                    case "VoiceRecoginition":
                        break;
                }
                return retval;
            });
            // Collection expressions create new empty collections, so any earlier contents are
            // dropped when InitPage runs again.
            this.CPRDataList = [];
            this.CPRBCDataList = [];

            this.BTDeviceltems = [];

            this.CPREvalltems = [];

            // The page is its own binding context, so XAML bindings resolve against these
            // properties and commands.
            this.BindingContext = this;

            // Replaces the manager's list of names to connect with exactly these two.
            DeviceService.BluetoothDeviceServiceManager.Instance.ConnectDeviceName = new List<string>();
            DeviceService.BluetoothDeviceServiceManager.Instance.ConnectDeviceName.Add("FBL601_H(D2A265)");
            DeviceService.BluetoothDeviceServiceManager.Instance.ConnectDeviceName.Add("FBL601_H(22541B)");

            // Registers for MessageData on the token equal to this class's name, so only messages
            // sent with that token arrive; the handler moves its work to the main thread.
            CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Register<object, MessageData, string>(this, this.GetType().Name,  
                (r, m) => {
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
                {
                    Trace.WriteLine(this.GetType().Name + " = " + m.Command);
                    switch (m.Command)
                    {
                        // Shows a waiting toast, then queues a second main-thread action that runs
                        // InitCPREval, waits 100 ms, and sends "ControlCommand" if connected.
                        case "EvalCPR":
                            string text = $"평가화면으로 이동중입니다. 잠시기다리세요....";
                            var toast = Toast.Make(text, ToastDuration.Long, 14);
                            await toast.Show();
                            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                this.InitCPREval();
                                await Task.Delay(100);
                                if (BluetoothDeviceServiceManager.Instance.IsConnected)
                                    await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand");
                            });

                            break;
                        case "ViewVideo":
                          await  Shell.Current.Navigation.PushModalAsync(new NavigationPage(new CPREducationPage()), false);
                            break;
                        // These two commands are accepted and do nothing.
                        case "RunGameCPR":
                            break;
                        case "ExperienceCPR":
                            break;
                    }
                    
                });
            });
           

            // Registered with no token, so every DeviceMessage sent to this recipient is handled
            // here on the UI thread, switching on the parsed Result.
            CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Register<DeviceMessage>(this, (r, m) =>
            {
                Dispatcher.Dispatch(async () =>
                {
                    var pd = m.Value;
                    Trace.WriteLine(pd.Result ?? "");
                    
                    switch (pd.Result)
                    {
                        case "DataItem":
                            var di = pd.Data as DataItem;
                            // A device-list request is answered with a "Command" item whose
                            // CommandParam is "CPRDeviceList" and which holds one child per panel
                            // carrying the device Id, device name and user name.
                            if (di.Name == "Command" && di.Properties.Get("CommandParam") as string == "ReqeustCPRDeviceList")
                            {
                                ParserResult parsedata = new ParserResult();

                                var dataItem = new DataItem()
                                {
                                    Guid = Guid.NewGuid().ToString().ToUpper(),
                                    Name = "Command",    
                                    Properties = new  Properties(),    
                                    Items = new List<DataItem>()
                                };
                                dataItem.Properties.Set("CommandParam", "CPRDeviceList");
                                foreach (var id in  CPREvalltems)
                                {
                                    var cpd = new DataItem()
                                    {
                                        Guid = Guid.NewGuid().ToString().ToUpper(),
                                        Name = "DeciceItem",
                                        Properties = new Properties(),
                                        Items = new List<DataItem>()
                                    };
                                    // Reads each panel's Device, so every panel needs a device
                                    // assigned when this reply is built.
                                    cpd.Properties.Set("DeviceID", id.Device.Id.ToString());    
                                    cpd.Properties.Set("DeviceName", id.Device.Name);
                                    cpd.Properties.Set("EvalUserName", id.EvalUserName);
                                    dataItem.Items.Add(cpd);    
                                }

                                parsedata.Result = "DataItem";
                                parsedata.Data = dataItem;
                                // The reply is sent from a thread-pool task, and the handler
                                // awaits it.
                                await Task.Run(async () =>
                                {
                                    await BluetoothDeviceServiceManager.Instance.RequestCRPDeviceInfo(parsedata);

                                });
                            }
                            break;
                        case "CRPAckData":
                            // _hasAck is set to true for any ack message, whether its IsAck is
                            // true or false.
                            var cyo = pd.Data as CRPAckData; 
                            bool state = cyo.IsAck;
                            _hasAck = true;
                            break;
                        // Real-time data and evaluation-complete results are accepted here with no
                        // action.
                        case "CPRRealTimeData":
                            break;

                        case "CRPEvalCompleteData":
                            
                            break;

                    }
                });
            });
            
            ((Command)this.NavigateCommand).ChangeCanExecute();

        }


        /// <summary>
        /// The first appearance only sets _IsLoaded and waits 1.2 s before returning; later
        /// appearances refresh the internet and Bluetooth icons and then call LoadContents.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            Dispatcher.Dispatch(async () =>
            {
                try
                {
                    if (_IsLoaded == false)
                    {
                        _IsLoaded = true;
                        await Task.Delay(1200);
                        Dispatcher.Dispatch(() =>
                        {
                        });
                        return;
                    }


                    await Task.Delay(10);

                    // The internet icon depends only on the current NetworkAccess value being
                    // Internet.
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
                    // Change notices are raised by name because the icon properties are set
                    // directly.
                    OnPropertyChanged("InternetConnectionIocon");
                    OnPropertyChanged("BluetoothConnectionIocon");
                    await LoadContents();
                           


                }

                catch (Exception e)
                {
                    // Errors are traced with the message, the inner message and the stack trace,
                    // and are not rethrown.
                    Trace.WriteLine(e.Message + e.InnerException?.Message + " " + e.StackTrace);
                }



                });
        }

        /// <summary>
        /// Only calls the base implementation.
        /// </summary>
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

          

        }


        /// <summary>
        /// A granted status returns at once; a denied status on iOS returns without asking;
        /// otherwise the permission is requested and that result returned. The rationale branch is
        /// empty, so it does not change the outcome.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestStorageReadPermission()
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

            if (status == PermissionStatus.Granted)
                return status;

            if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // On iOS once a permission has been denied it may not be requested again from the application
                return status;
            }

            if (Permissions.ShouldShowRationale<Permissions.StorageRead>())
            {
            }

            status = await Permissions.RequestAsync<Permissions.StorageRead>();

            return status;
        }

        /// <summary>
        /// Same check-then-request steps as the read helper, for storage write.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestStorageWritePermission()
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();

            if (status == PermissionStatus.Granted)
                return status;

            if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // On iOS once a permission has been denied it may not be requested again from the application
                return status;
            }

            if (Permissions.ShouldShowRationale<Permissions.StorageWrite>())
            {
            }

            status = await Permissions.RequestAsync<Permissions.StorageWrite>();

            return status;
        }

        /// <summary>
        /// Same check-then-request steps, for media access.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestMediaPermission()
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Media>();

            if (status == PermissionStatus.Granted)
                return status;

            if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // On iOS once a permission has been denied it may not be requested again from the application
                return status;
            }

            if (Permissions.ShouldShowRationale<Permissions.Media>())
            {
            }

            status = await Permissions.RequestAsync<Permissions.Media>();

            return status;
        }
        /// <summary>
        /// Same check-then-request steps, for location while the app is in use.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestLocationPermission()
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            if (status == PermissionStatus.Granted)
                return status;

            if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // On iOS once a permission has been denied it may not be requested again from the application
                return status;
            }

            if (Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>())
            {
            }

            status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

            return status;
        }



        private void SaveConfigData()
        {
        }

        private void SaveLastPlayedContent(string guid)
        {
           
        }
    }
}
