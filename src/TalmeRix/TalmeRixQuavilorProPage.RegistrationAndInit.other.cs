/*
 * InitPage sets up the page. It creates the popup commands, NavigateCommand and
 * MDXContentItemCommand, builds the bound collections, makes the page its own BindingContext, sets
 * the BLE device-name list and registers two WeakReferenceMessenger handlers.
 * MDXContentItemCommand branches on the runtime type of its parameter: string, AXIUICommandParam
 * or CommandParamData. Most paths that touch hardware follow one sequence. They request Bluetooth
 * access when CheckBluetoothStatus fails, turn the adapter on and wait 1 s if it is off, show a
 * toast, then either scan and connect or start robot-arm demo mode. Evaluation starts stop the
 * page timers first and pace device requests with 500 ms delays.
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
using WELNONOR.Platform.Helper;
using VelleRio.CloudService.Azure;
using System.Collections.Generic;
using WELNONOR.Platform.Logger;
using VelleRio.CloudService;
using DravaRen.Logger;
using FBL_601_P_STUDIO.BLE.Droid.Services;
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
using Microsoft.AspNetCore.SignalR.Client;
using RGPopup.Maui.Services;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel.Communication;
using CommunityToolkit.Maui.Alerts;
using Plugin.BLE.Abstractions.Extensions;
using Newtonsoft.Json.Linq;
using Syncfusion.Maui.Charts;
using Microsoft.Maui;
using Syncfusion.ListView.XForms;
using Syncfusion.Maui.DataForm;
using CommunityToolkit.Maui.MediaElement;
using Camera.MAUI;
using Camera.MAUI.ZXing;
using Syncfusion.Maui.ListView;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Storage;
using Cyleto.Messages;
using PELTAVIAPlatform_TalmeRix.Msgs;
using TalmeRix.Helpers.BLE;
using PELTAVIAPlatform_TalmeRix.Maui.Platforms;
using TalmeRix.AXIUI;
using TalmeRixSharedProject;
using TalmeRix.AXIUI.AXIUIComponents;
using TalmeRix.Controls;
using TalmeRix.Popups;
using TalmeRix.Helpers;
using TalmeRix.Helpers.Azure;
using TalmeRixProject.DataEntity.AzureTable;
using PELTAVIAPlatform_TalmeRix.Data;
using PELTAVIAPlatform_TalmeRix;
using PELTAVIAPlatform_TalmeRix.ViewModels;
using VelleRio.CloudService.Azure.TableDataEntity;
using VelleRio.CloudService.Azure.Interface;
using VelleRio.CloudService.Azure.Service;
using CommunityServices;
using System.Linq.Expressions;
using VelleRio.CloudService.Azure.CloudServices;

namespace TalmeRix;

public partial class TalmeRixQuavilorProPage : ContentPage
{
    /// <summary>
    /// The command properties and collections are assigned before BindingContext is set to the
    /// page, so the first binding pass sees these instances.
    /// </summary>
    void InitPage()
    {

        CancelPopupAcceptCommand = new Command(CancelEvalPopupAccept);
        CompletePopupAcceptCommand = new Command(CompleteEvalPopupAccept);
        RestartEvalPopupAcceptCommand = new Command(RestartEvalPopupAccept);
        EnterAdminPopupAcceptCommand = new Command(EnterAdminPopupAccept);

        // Only "VoiceRecoginition" does anything, which is to show a toast. Both arms of the
        // CanExecute conditional return true, so every argument is executable.
        NavigateCommand = new Command<string>(async (param) =>
        {
            switch (param)
            {
                case "VoiceRecoginition":
                    SystemMessageHelper.ToastMessage("VoiceRecoginition", CommunityToolkit.Maui.Core.ToastDuration.Short, 18);
                    break;
            }
        }, (arg) => { return arg == "VoiceRecoginition" ? true : true;  });
        MDXContentItemCommand = new Command<object>(
            async (param) =>
            {

                // Among string parameters only "RestartCPREval" does work; "LongPressed", "" and
                // "Select" are handled as no-ops.
                if (param is string)
                {
                    var cmd = param as string;
                    switch (cmd)
                    {
                        case "LongPressed":
                            break;
                        case "":
                            break;
                        case "Select":
                            break;
                        case "RestartCPREval":
                            // Every panel's view is reset. If the device is connected, four
                            // requests go out 500 ms apart: SendDummy, ControlCommand "Eval",
                            // ControlCommand with no argument and InqueryControlCommand "Status".
                            // Each is awaited before the delay, so they never overlap.
                            Dispatcher.Dispatch(
                                async () => {
                                    foreach (var item in CPREvalltems)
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
                    var peltaviaCommand = param as AXIUICommandParam;
                    // Traces the command name and Guid of every AXIUICommandParam before it is
                    // dispatched.
                    System.Diagnostics.Trace.WriteLine(peltaviaCommand.CommandParam + " " + peltaviaCommand.Guid);

                    switch (peltaviaCommand.CommandParam)
                    {
                        case "MenuIconSelect":
                            // Opens the drawer directly, with no password check.
                            navigationDrawer.IsOpen = true;
                            break;
                        case "VideoCPRVideo":
                            // CPREducationPage is pushed as a modal, without animation, inside its
                            // own NavigationPage.
                            await Shell.Current.Navigation.PushModalAsync(new NavigationPage(new CPREducationPage()), false);
                            break;
                        case "ScanBluetoothDevice":
                            {
                                // Permission handling differs between the branches, but both then
                                // do the same thing. If the adapter is off, they try to switch it
                                // on and wait 1 s, show a toast, then scan and connect. HasWSLink
                                // plays no part here.
                                var data = LocalStorageController.Instance.GetAXICPRDataItem();

                                if (!await CheckBluetoothStatus())
                                {
                                    await RequestBluetoothAccess();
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

                            // The flag is raised and notified first. Both page timers are then
                            // stopped before the evaluation view is rebuilt.
                            IsEnableCPREval = true;
                            OnPropertyChanged(nameof(IsEnableCPREval));
                            timer.Stop();
                            updatetimer.Stop();

                            Dispatcher.Dispatch(
                                async () =>
                            {
                                // On the dispatcher, every panel is reset and InitCPREval runs. If
                                // the device is connected, real-time CPR data is requested, then
                                // ControlCommand is sent 500 ms later.
                                foreach (var item in CPREvalltems)
                                {
                                    item.InitView();
                                }

                                InitCPREval();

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
                    var cmd = param as CommandParamData;
                    // CommandParamData is handled on the main thread, and only
                    // "RobotArmDemoOperation" acts. The trace below runs before this queued work.
                    MainThread.BeginInvokeOnMainThread(
                    async () =>
                    {
                        switch (cmd.Command)
                        {
                            case "RobotArmDemoOperation":
                                // Access is requested first when the status check fails; otherwise
                                // both branches choose the mode the same way. Adapter off: switch
                                // it on, wait 1 s, then call
                                // InitCPRRobotArmDemoMode("EmbedBluetooth") if HasWSLink is set,
                                // or scan and connect if not. Adapter on: call
                                // InitCPRRobotArmDemoMode("BluetoothWireless") if HasWSLink is
                                // set, or InitCPRRobotArmDemoMode() with no argument if not.
                                if (!await CheckBluetoothStatus())
                                {
                                    var data = LocalStorageController.Instance.GetAXICPRDataItem();

                                    await RequestBluetoothAccess();

                                    var prelastdevice = data.Properties.Get<string>("LastConnectedDevice");
                                    if (!BluetoothDeviceServiceManager.Instance.IsOn())
                                    {
                                        await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);

                                        await Task.Delay(1000);


                                        await Toast.Make("CPR 장치를  연결시도합니다.", CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show(new CancellationToken());
                                        if (HasWSLink)
                                        {
                                            await InitCPRRobotArmDemoMode("EmbedBluetooth");
                                        }
                                        else
                                        {
                                            await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                        }

                                    }
                                    else
                                    {
                                       
                                        await Toast.Make("CPR 장치를  연결시도합니다.", CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show(new CancellationToken());
                                        if (HasWSLink)
                                        {
                                            await InitCPRRobotArmDemoMode("BluetoothWireless");

                                        }
                                        else
                                        {
                                            await InitCPRRobotArmDemoMode();

                                        }
                                    }
                                }
                                else
                                {
                                    var data = LocalStorageController.Instance.GetAXICPRDataItem();
                                    var lastdevice = data.Properties.Get<string>("LastConnectedDevice");
                                    if (!BluetoothDeviceServiceManager.Instance.IsOn())
                                    {
                                        await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);

                                        await Task.Delay(1000);

                        
                                        await Toast.Make("CPR 장치를  연결시도합니다.", CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show(new CancellationToken());
                                        if (HasWSLink)
                                        {
                                            await InitCPRRobotArmDemoMode("EmbedBluetooth");

                                        }
                                        else
                                        {
                                            await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();

                                        }

                                    }
                                    else
                                    {
                                   
                                        await Toast.Make("CPR 장치를  연결시도합니다.", CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show(new CancellationToken());
                                        if (HasWSLink)
                                        {
                                            await InitCPRRobotArmDemoMode("BluetoothWireless");

                                        }
                                        else
                                        {
                                            await InitCPRRobotArmDemoMode();

                                        }
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    });
                }
                // Logs every parameter, including ones that matched no branch.
                System.Diagnostics.Trace.WriteLine($"MDXContentItemCommand = {param}");


            },
            (arg) =>
            {
                // Returns true for every argument, as in NavigateCommand.
                return arg is string && arg as string == "VoiceRecoginition" ? true : true;
            });

        CurrentSelectedPELTAVIABookViewModel = new PELTAVIABookViewModel();
        // Fresh, empty collections each time InitPage runs, so earlier items are dropped.
        CPREvaltems = new ObservableCollection<CRPEvalCompleteDataViewModel>();
        Contentltems = new ObservableCollection<PELTAVIABookViewModel>();
        CPRDataList = new ObservableCollection<CPRData>();

        BTDeviceltems = new ObservableCollection<BTDevice>();
        CPREvalltems = new ObservableCollection<CPREvalPanel>();
        EvalUserltems = new ObservableCollection<EvalUserViewModel>();

        TimeChartPanelList = new ObservableCollection<TimeChartPanel>();

        CPResultDataList = new ObservableCollection<CPRResultData>();


        this.BindingContext = this;


        // Replaces the shared singleton's device-name list with these two names; the setting
        // applies beyond this page.
        DeviceService.BluetoothDeviceServiceManager.Instance.ConnectDeviceName = new List<string>();
        DeviceService.BluetoothDeviceServiceManager.Instance.ConnectDeviceName.Add("FBL601_H(D2A265)");
        DeviceService.BluetoothDeviceServiceManager.Instance.ConnectDeviceName.Add("FBL601_H(22541B)");


        // Registered with this type's name as the channel token, so only messages sent on that
        // channel arrive. WeakReferenceMessenger keeps only a weak reference to this page. The
        // work is marshalled to the main thread.
        WeakReferenceMessenger.Default.Register<object, MessageData, string>(this, this.GetType().Name, (r, m) =>
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                System.Diagnostics.Trace.WriteLine($"{this.GetType().Name} = {m.Command}");
                switch (m.Command)
                {

                    // Shows a toast and enables evaluation. A second main-thread step then runs
                    // InitCPREval, waits 100 ms, and sends ControlCommand if the device is
                    // connected.
                    case "EvalCPR":

                        await Toast.Make("평가화면으로 이동중입니다. 잠시기다리세요....", CommunityToolkit.Maui.Core.ToastDuration.Long, 14).Show(new CancellationToken());

                        IsEnableCPREval = true;
                        OnPropertyChanged(nameof(IsEnableCPREval));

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

                    // "RunGameCPR" and "ExperienceCPR" are accepted but do nothing; other commands
                    // are ignored.
                    case "RunGameCPR":


                        break;
                    case "ExperienceCPR":

                        break;
                }
            });
        });


        // Only Command-type messages with "DemoModeOperation" act. Unlike RobotArmDemoOperation,
        // HasWSLink is not checked. An adapter that was off is switched on, followed by a 1 s wait
        // and a scan-and-connect. An adapter already on goes straight to InitCPRRobotArmDemoMode()
        // with no argument.
        WeakReferenceMessenger.Default.Register<DeviceMessage>(this, (r, m) =>
        {
            Dispatcher.Dispatch(
           async () =>
           {
               switch (m.Type)
               {
                   case MessageData_Type.Command:
                       switch (m.Command)
                       {
                           case "DemoModeOperation":
                               if (!await CheckBluetoothStatus())
                               {
                                   var data = LocalStorageController.Instance.GetAXICPRDataItem();

                                   await RequestBluetoothAccess();

                                   var prelastdevice = data.Properties.Get<string>("LastConnectedDevice");
                                   if (!BluetoothDeviceServiceManager.Instance.IsOn())
                                   {
                                       await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);

                                       await Task.Delay(1000);


                                       await Toast.Make("CPR 장치를  연결시도합니다.", CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show(new CancellationToken());

                                       await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();

                                   }
                                   else
                                   {
                                    
                                       await Toast.Make("CPR 장치를  연결시도합니다.", CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show(new CancellationToken());

                                       await InitCPRRobotArmDemoMode();
                                   }
                               }
                               else
                               {
                                   var data = LocalStorageController.Instance.GetAXICPRDataItem();
                                   var lastdevice = data.Properties.Get<string>("LastConnectedDevice");
                                   if (!BluetoothDeviceServiceManager.Instance.IsOn())
                                   {
                                       await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);

                                       await Task.Delay(1000);

                                     
                                       await Toast.Make("CPR 장치를  연결시도합니다.", CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show(new CancellationToken());

                                       await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();

                                   }
                                   else
                                   {
                                 
                                       await Toast.Make("CPR 장치를  연결시도합니다.", CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show(new CancellationToken());

                                       await InitCPRRobotArmDemoMode();
                                   }
                               }
                               break;

                       }
                       break;
               }
           });
        });

        ((Command)NavigateCommand).ChangeCanExecute();
        
    }
}
