using System.ComponentModel;
using System.Security.Cryptography;
using System.Linq;
using Azure;
using System.Diagnostics;

#if IOS || MACCATALYST
using Foundation;
#elif ANDROID
using Java.IO;
using Java.Util.Jar;
using Android.Provider;
#elif WINDOWS
using WinRT;
#endif

using Plugin.BLE.Abstractions.Contracts;
using System.Xml.Linq;
using DravaRen.Helpers;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Platform;
using System.Diagnostics;
using System.Net.NetworkInformation;
using TalmeRix.CloudServices;
using Microsoft.Maui.Controls.Xaml;


using DravaRen.Data;
using Syncfusion.Maui.Popup;
using TalmeRix.AXIUI;
using SkiaSharp;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.ObjectModel;
using Azure.Storage.Blobs.Models;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Alerts;
using Azure.Storage;
using Microsoft.Maui.Storage;

namespace TalmeRix;


public partial class AXICPRPersonalMainPage : ContentPage
{

    void InitPage()
    {


        NavigateCommand = new Command<string>(
        async (param) =>
        {
            switch (param)
            {
                case "SaveToDisk":
                    LocalStorageController.Instance.GetCommonDataItem().Properties.Set("CuratorShareMicroCode", editMessage.Text);
                    LocalStorageController.Instance.SaveCommonDataItem();
                    await this.DisplayAlert("확인", "큐레이터 [" + editMessage.Text + "]를 공유합니다.", "확인");
                    break;

                case "RemoveFromDisk":
                    LocalStorageController.Instance.GetCommonDataItem().Properties.Remove("CuratorShareMicroCode");
                    LocalStorageController.Instance.SaveCommonDataItem();
                    await this.DisplayAlert("확인", "큐레이터 [" + editMessage.Text + "]를 공유합니다.", "확인");
                    break;

                case "ReconnectDevice":
                    this.busyindicator.IsVisible = true;
                    this.busyindicator.IsRunning = true;
                    var alist = LocalStorageController.Instance.GetAXICPRDataItem().GetDataItemByName("BluetoothDeviceList");
                    List<string> conecteddevices = new List<string>();
                    foreach (var item in alist?.Items ?? Enumerable.Empty<DataItem>())
                    {

                        var lf = item.Properties.Get("LastConnectedDevice");
                        var s = item.Properties.Get("LastConnectedDeviceName") as string;
                        if (string.IsNullOrEmpty(s) == false)
                        {
                            conecteddevices.Add(s);
                        }

                    }

                    if (conecteddevices.Count > 0)
                    {
                        SystemMessageHelper.ToastMessage("CPR 장치" + conecteddevices.FirstOrDefault() + "에  연결을 시도합니다.", ToastDuration.Long, 18);
                        var result0 = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectWithScan(conecteddevices);
                        if (result0 != null)
                        {
                            foreach (var alfj in result0)
                            {
                                var result = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectKnown(alfj.Id);
                                if (result == null)
                                {
                                    SystemMessageHelper.ToastMessage("CPR 장치" + conecteddevices.FirstOrDefault() + "에  연결할수 없습니다.", ToastDuration.Long, 18);
                                }
                            }
                            this.reconnectDeviceGrid.IsVisible = false;
                        }
                        else
                        {
                            this.reconnectDeviceGrid.IsVisible = true;
                            SystemMessageHelper.ToastMessage("CPR 장치" + conecteddevices.FirstOrDefault() + "에  연결할수 없습니다.", ToastDuration.Long, 18);
                        }
                    }
                    this.busyindicator.IsVisible = false;
                    this.busyindicator.IsRunning = false;
                    break;

                case "ExitPage":
                    await Navigation.PopModalAsync();
                    break;

                case "ViewCPRResultRecords":


                    var eriPage = AXICPREvalResultBoardPage.Instance;
                    eriPage.SetParam();
                    await Shell.Current.Navigation.PushModalAsync(eriPage, false);
                    break;

                case "AddEvalUser":
                    AddUSerUrl = "http://www.cpr-share.example/iam?microcode=" + this.MicroCode;
                    System.Diagnostics.Trace.WriteLine("AddUSerUrl = " + this.AddUSerUrl);
                    this.OnPropertyChanged("AddUSerUrl");
                    this.addUserControlView.IsVisible = true;
                    break;

                case "ExitAddUserMode":
                    this.addUserControlView.IsVisible = false;
                    this.startEvalMessage.IsVisible = false;
                    linkTOSNSControlView.IsVisible = false;

                    break;

                case "LinkToSNS":

                    if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                    {
                        foreach (CPREvalPanel cpr in CPREvalltems)
                        {

                            if (cpr.IsEvalCompleted)
                            {
                                this.uploadprogGrid.IsVisible = true;

                                var evalvideourl = cpr.Data.Properties.Get("EvalVideoFile") as string;
                                if (string.IsNullOrEmpty(evalvideourl) == false && System.IO.File.Exists(System.IO.Path.Combine(FileSystem.CacheDirectory, evalvideourl)))
                                {
                                    var path = System.IO.Path.Combine(FileSystem.CacheDirectory, evalvideourl);
                                    var flen = new System.IO.FileInfo(path).Length;
                                    var result = await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(path, evalvideourl, axicprdatacontainer, new Progress<long>((finishedBytes) =>
                                    {
                                        System.Diagnostics.Trace.WriteLine(string.Format($"finishedBytes = {finishedBytes}"));
                                        progMsg.Text = DravaRen.Helpers.FileSizeFormat.ByteSize(finishedBytes) + " / " + DravaRen.Helpers.FileSizeFormat.ByteSize(flen) + " 전숭중...";
                                        uploadProg.Progress = (finishedBytes * 100 / flen);
                                    }));
                                    if (result)
                                    {
                                        Trace.WriteLine($"length ={flen}");
                                        this.WebAppLinkUrl = "http://www.cpr-share.example/ishare?guid=" + cpr.Data.Guid + "&rowkey=" + cpr.CurrentAICPRDataItemEntity.RowKey;
                                        this.MicroCodeLink = cpr.CurrentAICPRDataItemEntity.MicroCodeLink ?? "";
                                        await Share.Default.RequestAsync(new ShareTextRequest
                                        {
                                            Uri = WebAppLinkUrl,
                                            Title = "CPR 평가 데이터 공유하기"
                                        });
                                    }
                                    else
                                    {
                                        await this.DisplayAlert("전송오류", "영상전송중 오류가 발생했습니다. 인터넷 연결을 확인하세요", "확인");
                                    }


                                }
                                this.uploadprogGrid.IsVisible = false;
                                break;
                            }
                        }


                    }
                    else
                    {
                        await this.DisplayAlert("인터넷 연결확인", "이 기능은 인터넷이 연결된 상태에서 가능합니다. 인터넷연결을 확인하세요", "확인");
                    }

                    break;

                case "ExitLinkTOSNSMode":
                    this.addUserControlView.IsVisible = false;
                    this.startEvalMessage.IsVisible = false;
                    linkTOSNSControlView.IsVisible = false;
                    break;

                case "DisconnectAll":
                    this.busyindicator.IsRunning = true;
                    this.busyindicator.IsVisible = true;
                    DeviceService.BluetoothDeviceServiceManager.Instance.DisconnectAll();
                    var ax = LocalStorageController.Instance.GetAXICPRDataItem().GetDataItemByName("BluetoothDeviceList");
                    if (ax != null)
                    {
                        ax.Items.Clear();
                        LocalStorageController.Instance.SaveAXICPRDataItem();
                    }
                    this.BTDeviceltems.Clear();
                    this.busyindicator.IsRunning = false;
                    this.busyindicator.IsVisible = false;
                    break;

                case "BTDeviceItemSelect":
                    var selecteditem = btDeviceItemsListView.SelectedItem as BTDevice;
                    if (selecteditem != null)
                    {
                    }

                    break;

                case "ConnectSelected":
                    var selectedItem = btDeviceItemsListView.SelectedItem as BTDevice;
                    if (selectedItem == null)
                        break;

                    this.navigationDrawer.IsOpen = false;
                    this.busyindicator.IsVisible = true;
                    this.busyindicator.IsRunning = true;
                    SystemMessageHelper.ToastMessage(selectedItem.Name+"와 연결을 시도합니다.", ToastDuration.Long, 18);
                    var connectresult = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectKnown(selectedItem.Device.Id);
                    if (connectresult == null)
                    {
                        await this.DisplayAlert("블루트스 연결오류", selectedItem.Name + "을 연결할수 없습니다. 점시후 연결을 다시 시도하세요", "확인");
                    }
                    else
                    {
                        SystemMessageHelper.ToastMessage(selectedItem.Name + "와 연결됩니다. 잠시 기다리세요", ToastDuration.Long, 18);
                    }

                    this.busyindicator.IsVisible = false;
                    this.busyindicator.IsRunning = false;
                    break;

                case "ScanRequest":
                    var commondataitem = LocalStorageController.Instance.GetAXICPRDataItem();
                    try
                    {
                        navigationDrawer.IsOpen = true;
                        var result00 = await CheckBluetoothStatus();
                        if (result00 == true)
                        {
                            this.BTDeviceltems.Clear();

                            if(!DeviceService.BluetoothDeviceServiceManager.Instance.IsOn())
                            {
                                await DeviceService.BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                                await Task.Delay(1000);
                                DeviceService.BluetoothDeviceServiceManager.Instance.IsAutoConnect = false;
                                DeviceService.BluetoothDeviceServiceManager.Instance.FoundBTDevice = new List<IDevice>();
                                this.busyindicator.IsVisible = true;
                                this.busyindicator.IsRunning = true;

                                await DeviceService.BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();

                                foreach (var item in DeviceService.BluetoothDeviceServiceManager.Instance.FoundBTDevice)
                                {
                                    Trace.WriteLine($"{item.Name} = {item.State}");
                                    var btdevice = new BTDevice() { Device = item, Name = item.Name };
                                    btdevice.Description = $"{item.State}";
                                    BTDeviceltems.Add(btdevice);
                                }
                                DeviceService.BluetoothDeviceServiceManager.Instance.IsAutoConnect = true;
                                this.busyindicator.IsRunning = false;
                                this.busyindicator.IsVisible = false;
                            }
                            else
                            {
                                DeviceService.BluetoothDeviceServiceManager.Instance.IsAutoConnect = false;
                                DeviceService.BluetoothDeviceServiceManager.Instance.FoundBTDevice = new List<IDevice>();
                                this.busyindicator.IsVisible = true;
                                this.busyindicator.IsRunning = true;

                                await DeviceService.BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();

                                foreach (var item in DeviceService.BluetoothDeviceServiceManager.Instance.FoundBTDevice)
                                {
                                    Trace.WriteLine($"{item.Name} = {item.State}");
                                    var btdevice = new BTDevice() { Device = item, Name = item.Name };
                                    btdevice.Description = $"{item.State}";
                                    BTDeviceltems.Add(btdevice);
                                }
                                DeviceService.BluetoothDeviceServiceManager.Instance.IsAutoConnect = true;
                                this.busyindicator.IsRunning = false;
                                this.busyindicator.IsVisible = false;
                            }
     
                        }
                        else
                        {
                            await RequestBluetoothAccess();
                        }
                    }
                    catch (Exception e)
                    {
                        DeviceService.BluetoothDeviceServiceManager.Instance.IsAutoConnect = true;
                        this.busyindicator.IsRunning = false;
                        this.busyindicator.IsVisible = false;
                        SystemMessageHelper.ToastMessage($"{this.GetType().Name}= {e.Message}{e.InnerException?.Message} {e.StackTrace}", ToastDuration.Long, 18);
                        System.Diagnostics.Trace.WriteLine($"{this.GetType().Name}= {e.Message}{e.InnerException?.Message} {e.StackTrace}");
                        await RequestBluetoothAccess();
                    }

                    break;

                case "GoMenu":
                    this.navigationDrawer.IsOpen = true;
                    break;

                case "GoSelfTrainingMode":
                    this.Dispatcher.Dispatch(async () =>
                    {
                        if (_isvideorecorderenable == true)
                        {
                            this.timerTimElpased.Stop();
                            if (cameraView.NumCamerasDetected > 0)
                            {
                                if (this.cameraView.Camera != null)
                                {
                                    var response = await cameraView.StopRecordingAsync();

                                    System.Diagnostics.Trace.WriteLine("StopRecordingAsync =" + response.ToString() + "......");
                                }
                            }
                            this._isplayed = true;
                            this._isvideorecorderenable = false;
                            this.recordStatus.Source = "stoprecord_64.png";
                        }
                        foreach (var item in this.CPREvalltems)
                        {
                            item.InitView();
                        }
                        if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                        {
                            await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
                            await Task.Delay(500);
                            await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Training");
                            await Task.Delay(500);
                            await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
                        }
                    });

                    break;

                case "RestartCPREval":
                    this.Dispatcher.Dispatch(async () =>
                    {
                        foreach (var item in this.CPREvalltems)
                        {
                            item.InitView();
                        }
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

                case "CheckCPRDevice":
                    if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                    {
                        await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
                        await Task.Delay(500);
                        await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
                    }
                    break;

                case "RealtimeMode":
                    if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                    {
                        await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
                        await Task.Delay(500);
                        await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "RealTimeCPRData");
                    }
                    break;
                case "ViewVideo":

                    await Shell.Current.Navigation.PushModalAsync(new NavigationPage(new CPREducationPage()), false);
                    break;

                case "DoEvalCPR":
                    IsEnableCPREval = true;
                    this.OnPropertyChanged("IsEnableCPREval");
                    this.timer.Stop();
                    this.updatetimer.Stop();

                    this.Dispatcher.Dispatch(async () =>
                    {
                        foreach (var item in this.CPREvalltems)
                        {
                            item.InitView();
                        }
                        InitCPREval();
                        if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                        {
                            await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand");
                        }
                    });
                    break;

                case "ExitCPREval":
                    this.IsEnableCPREval = false;
                    this.OnPropertyChanged("IsEnableCPREval");
                    this.timer.Stop();
                    this.updatetimer.Stop();
                    break;

                case "ConnectDeviceDirect":
                    var commondataitem1 = LocalStorageController.Instance.GetAXICPRDataItem();
                    var result01 = await CheckBluetoothStatus();
                    if (result01 == true)
                    {
                        var device = commondataitem1.Properties.Get("LastConnectedDevice") as string;

                        if (!DeviceService.BluetoothDeviceServiceManager.Instance.IsOn())
                        {
                            await DeviceService.BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                            await Task.Delay(1000);
                            if (string.IsNullOrEmpty(device) == false)
                            {
                                var result = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectKnown(new Guid(device));
                                if (result != null)
                                {
                                }
                                else
                                {
                                }
                            }
                            else
                            {
                                await DeviceService.BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(device) == false)
                            {
                                var result = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectKnown(new Guid(device));
                                if (result != null)
                                {
                                }
                                else
                                {
                                }
                            }
                            else
                            {
                                await DeviceService.BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                            }
                        }
                    }
                    else
                    {
                        await RequestBluetoothAccess();
                    }
                    break;

                case "DisConnect":
                    if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                    {
                        await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("DisconnectDevice");

                        var commondataitem_1 = LocalStorageController.Instance.GetAXICPRDataItem();
                        commondataitem_1.Properties.Remove("LastConnectedDevice");
                        LocalStorageController.Instance.SaveAXICPRDataItem();
                    }
                    break;
                case "FindDevice":
                    var commondataitem2 = LocalStorageController.Instance.GetAXICPRDataItem();
                    var result02 = await CheckBluetoothStatus();
                    if (result02 == true)
                    {
                        var device = commondataitem2.Properties.Get("LastConnectedDevice") as string;

                        if (!DeviceService.BluetoothDeviceServiceManager.Instance.IsOn())
                        {
                            await DeviceService.BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                            await Task.Delay(1000);
                            await DeviceService.BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                        }
                        else
                        {
                            await DeviceService.BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                        }
                    }
                    else
                    {
                        await RequestBluetoothAccess();
                        var device = commondataitem2.Properties.Get("LastConnectedDevice") as string;
                        if (!DeviceService.BluetoothDeviceServiceManager.Instance.IsOn())
                        {
                            await DeviceService.BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                            await Task.Delay(1000);
                            await DeviceService.BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                        }
                        else
                        {
                            await DeviceService.BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                        }
                    }

                    break;
                case "DeleteChatData":
                    var cdataitem = LocalStorageController.Instance.GetAXICPRDataItem();


                    LocalStorageController.Instance.SaveAXICPRDataItem();
                    break;

                case "ExitPELTAVIABook":
                    IsEnablePELTAVIABook = false;
                    this.OnPropertyChanged("IsEnablePELTAVIABook");
                    break;


                default:
                    break;
            }

            System.Diagnostics.Trace.WriteLine("NavigateCommand = " + param);
        }, (arg) =>
        {
            bool retvalue = true;
            return retvalue;
        });

        MDXContentItemCommand = new Command<object>(
        async (param) =>
        {
            if (param is string)
            {
                string param0 = param as string;
                switch (param0)
                {

                    case "LongPressed":
                        break;

                    case "Select":
                        break;

                    case "RestartCPREval":
                        this.Dispatcher.Dispatch(async () =>
                        {
                            foreach (var item in this.CPREvalltems)
                            {
                                item.InitView();
                            }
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
                AXIUICommandParam item = param as AXIUICommandParam;
                System.Diagnostics.Trace.WriteLine(item.CommandParam + " " + item.Guid);

                switch (item.CommandParam)
                {
                    case "MenuIconSelect":
                        this.navigationDrawer.IsOpen = true;
                        break;
                    case "VideoCPRVideo":

                        await Shell.Current.Navigation.PushModalAsync(new NavigationPage(new CPREducationPage()), false);
                        break;
                    case "ScanBluetoothDevice":

                        var commondataitemq0 = LocalStorageController.Instance.GetAXICPRDataItem();
                        var result = await CheckBluetoothStatus();
                        if (result == true)
                        {
                            var device2 = commondataitemq0.Properties.Get("LastConnectedDevice") as string;

                            if (!DeviceService.BluetoothDeviceServiceManager.Instance.IsOn())
                            {
                                await DeviceService.BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                                await Task.Delay(1000);
                                var toast = Toast.Make("CPR 장치를  연결시도합니다.", ToastDuration.Long, 14);
                                await toast.Show();
                                await DeviceService.BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                            }
                            else
                            {
                                var toast = Toast.Make("CPR 장치를  연결시도합니다.", ToastDuration.Long, 14);
                                await toast.Show();
                                await DeviceService.BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                            }
                        }
                        else
                        {
                            await RequestBluetoothAccess();
                            var device2 = commondataitemq0.Properties.Get("LastConnectedDevice") as string;
                            if (!DeviceService.BluetoothDeviceServiceManager.Instance.IsOn())
                            {
                                await DeviceService.BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                                await Task.Delay(1000);
                                var toast = Toast.Make("CPR 장치를  연결시도합니다.", ToastDuration.Long, 14);
                                await toast.Show();
                                await DeviceService.BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                            }
                            else
                            {
                                var toast = Toast.Make("CPR 장치를  연결시도합니다.", ToastDuration.Long, 14);
                                await toast.Show();
                                await DeviceService.BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                            }
                        }
                        break;
                    case "StartCPEval":
                        IsEnableCPREval = true;
                        this.OnPropertyChanged("IsEnableCPREval");
                        this.timer.Stop();
                        this.updatetimer.Stop();

                        this.Dispatcher.Dispatch(async () =>
                        {
                            foreach (var ioz in this.CPREvalltems)
                            {
                                ioz.InitView();
                            }
                            InitCPREval();
                            if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                            {
                                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControl", "RealTimeCPRData");
                                await Task.Delay(500);
                                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand");                            }
                        });

                        break;
                    default:

                        break;
                }
            }
            else if (param is CommandParamData)
            {
                CommandParamData item = (CommandParamData)param;
                switch (item.CommandParam)
                {
                    case "Select":
                        var x = GetSelectedCPREvalPanel(item.Guid);
                        if (x != null)
                        {
                            foreach (var p in this.CPREvalltems)
                            {
                                if (x.Guid == p.Guid)
                                {
                                    p.IsSelected = true;
                                    p.SelectedColor = Color.FromRgba("#FFAB40");
                                    p.Update();
                                }
                                else
                                {
                                    p.IsSelected = false;
                                    p.SelectedColor = Color.FromRgba("#FFFFFF");
                                    p.Update();
                                }
                            }

                            Trace.WriteLine($"CommandParamData = {x.Device}");

                            if (x != null && x.IsEvalCompleted == true)
                            {
                                await Shell.Current.Navigation.PushModalAsync(new CPREvalPersonalSimulatorPage(x.Data, x.CurrentAICPRDataItemEntity));
                            }
                        }
                        break;

                    case "LongPressed":
                        var y = GetSelectedCPREvalPanel(item.Guid);
                        if (y != null)
                        {
                            Trace.WriteLine($"CommandParamData = {y.Device}");
                        }
                        break;
                    default:

                        break;
                }
            }
            System.Diagnostics.Trace.WriteLine("MDXContentItemCommand = " + param);
        }, (arg) =>
        {
            bool retvalue = true;
            return retvalue;
        });
        this.CurrentSelectedPELTAVIABookViewModel = new PELTAVIABookViewModel();
        this.CPREvaltems = new ObservableCollection<CRPEvalCompleteDataViewModel>();
        this.Contentltems = new ObservableCollection<PELTAVIABookViewModel>();
        this.CPRDataList = new ObservableCollection<CPRData>();
        this.BTDeviceltems = new ObservableCollection<BTDevice>();
        this.CPREvalltems = new ObservableCollection<CPREvalPanel>();
        this.EvalUserltems = new ObservableCollection<EvalUserViewModel>();
        this.BindingContext = this;

        DeviceService.BluetoothDeviceServiceManager.Instance.ConnectDeviceName = new List<string>();
        DeviceService.BluetoothDeviceServiceManager.Instance.ConnectDeviceName.Add("FBL601_H(D2A265)");
        DeviceService.BluetoothDeviceServiceManager.Instance.ConnectDeviceName.Add("FBL601_H(22541B)");


        WeakReferenceMessenger.Default.Register<MessageData, string>(this, this.GetType().Name, (r, m) =>
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                System.Diagnostics.Trace.WriteLine(this.GetType().Name + " = " + m.Command);
                switch (m.Command)
                {
                    case "EvalCPR":

                        var toast = Toast.Make("평가화면으로 이동중입니다. 잠시기다리세요....", ToastDuration.Long, 14);
                        await toast.Show();
                        IsEnableCPREval = true;
                        this.OnPropertyChanged("IsEnableCPREval");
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
                    case "RunGameCPR":

                        break;

                    case "ExperienceCPR":
                        break;

                    default:
                        break;
                }



            });
        });

        WeakReferenceMessenger.Default.Register<DeviceMessage>(this, (r, m) =>
        {
            base.Dispatcher.Dispatch(async () =>
            {
                var data = m.Value as DeviceService.ParserResult;
                Trace.WriteLine(data.Result ?? "");
                switch (data.Result)
                {
                    case "CPREvalUserMssageParam":
                        {
                            var result = data.Data as DeviceService.CPREvalUserMssageParam;

                            Trace.WriteLine(data.Result + " " + result.Command);
                            switch (result.Command)
                            {
                                case "AddUser":
                                    {
                                        var filteredItems = EvalUserltems.Where(x => x.Guid == result.Guid);

                                        if (filteredItems.Any())
                                        {
                                            var el0 = filteredItems.FirstOrDefault();
                                            var index = EvalUserltems.IndexOf(el0);
                                            EvalUserltems[index] = new EvalUserViewModel() { Guid = result.Guid, EvalUserNameValue = result.EvalUserNameValue };
                                        }
                                        else
                                        {
                                            EvalUserltems.Add(new EvalUserViewModel() { Guid = result.Guid, EvalUserNameValue = result.EvalUserNameValue });
                                        }

                                    }
                                    break;
                            }

                        }
                        break;
                    case "DataItem":
                        {
                            var item = data.Data as DravaRen.Data.DataItem;
                            if (item.Name == "Command")
                            {
                                if (item.Properties.Get("CommandParam") as string == "ReqeustCPRDeviceList")
                                {
                                    DataItem newitem = new DataItem()
                                    {
                                        Guid = Guid.NewGuid().ToString().ToUpper(),
                                        Name = "Command",
                                        Properties = new Properties(),
                                        Items = new List<DataItem>()
                                    };
                                    newitem.Properties.Set("CommandParam", "CPRDeviceList");
                                    foreach (var iteml in CPREvalltems)
                                    {
                                        var newitem0 = new DataItem()
                                        {
                                            Guid = Guid.NewGuid().ToString().ToUpper(),
                                            Name = "DeciceItem",
                                            Properties = new Properties(),
                                            Items = new List<DataItem>()
                                        };
                                        newitem0.Properties.Set("DeviceID", iteml.Device.Id.ToString());
                                        newitem0.Properties.Set("DeviceName", iteml.Device.Name);
                                        newitem0.Properties.Set("EvalUserName", iteml.EvalUserName);
                                        newitem.Items.Add(newitem0);
                                    }
                                    var parseretult = new DeviceService.ParserResult();
                                    parseretult.Result = "DataItem";
                                    parseretult.Data = newitem;
                                    await Task.Run(async () =>
                                    {
                                        await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand(parseretult);
                                    });

                                }

                            }
                        }
                        break;

                    case "CRPAckData":
                        this._hasAck = true;
                        break;
                        case "ChestCompressionEvData":
                        break;
                        case "CRPEvalCompleteData":
                        break;
                    case "CPRRealTimeData":
                        break;


                    default:
                        break;
                }
            });
        });


        WeakReferenceMessenger.Default.Register<MessageData, string>(this, "UserUpdate", (r, m) =>
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                System.Diagnostics.Trace.WriteLine(this.GetType().Name + " = " + m.Command);
                if (m.Command == "UserUpdateInfo")
                {
                    var result = m.Data as CPREvalUserInfo;

                    foreach (CPREvalPanel item in this.CPREvalltems)
                    {
                        item.EvalUserName = result.UserName;
                        item.EvalUserKey = result.UserCertiCode;
                        item.EvalUserContact = result.UserMobilePhone;
                        item.Update();
                    }

                }
            });
        });

        ((Command)NavigateCommand).ChangeCanExecute();
    }

}
