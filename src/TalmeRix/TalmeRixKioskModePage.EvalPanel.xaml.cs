using System;
using Windows.Gaming.Preview.GamesEnumeration;
using Windows.Graphics.Printing.Workflow;

using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using System.Runtime.Versioning;
using System.ComponentModel;
using System.Collections.Generic;

using TalmeRix.Printing;
using System.Linq;
using Microsoft.CognitiveServices.Speech;
using Windows.Media.Ocr;
using static System.Runtime.InteropServices.JavaScript.JSType;
using TalmeRix.Views;
using TalmeRix.Speech;


using UnityJSONDotNetDataPortable;
using DataPortableObjectPersistence;
using System.Runtime.CompilerServices;


#if WINDOWS
using MVVMFramework.PlatformHandlers;
using TalmeRix.Utility;
using Windows.Data.Pdf;
using Windows.UI.Core;
using TalmeRix.Windows;
#endif
using DravaRen.Data;
using TalmeRix.TableDataEntity.Specific;
using RestSharp;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using DeviceService;
using VelleRio.CloudService.Azure.CloudServices;
using static TalmeRix.TalmeRixKioskModePage;

namespace TalmeRix
{
    partial class TalmeRixKioskModePage
    {
        private async void PrintWithCountdown()
        {
            IsCPREvalResultShow = false;

            OnPropertyChanged(nameof(IsCPREvalResultShow));

            IsPrinting = true;
            OnPropertyChanged(nameof(IsPrinting));
            CaptureReadyTime = 5;
            OnPropertyChanged(nameof(CaptureReadyTime));

            await Task.Delay(100);
            await Task.Run(async () =>
            {
                while (CaptureReadyTime > 0)
                {
                    await Task.Delay(1000);
                    this.CaptureReadyTime = CaptureReadyTime - 1;
                    this.Dispatcher.Dispatch(() =>
                    {
                        OnPropertyChanged(nameof(this.CaptureReadyTime));
                    });
                }
            });

            IsPrinting = false;
            OnPropertyChanged(nameof(IsPrinting));
            await Task.Delay(100);

            await Print();

 
        }

        private async void StartSelfTraining()
        {
            busyindicator.IsVisible = true;
            StopEvalTimer();


            if (_isvideorecorderenable == true)
            {
                timerTimElpased.Stop();
                _isplayed = true;
                _isvideorecorderenable = false;
                recordStatus.Source = "stoprecord_64.png";
            }



            #region [Eval Panel View Init...]
            foreach (var v in this.CPREvalltems) v.InitView();
            #endregion

            await SetCheckCPROperationMode(CPROperationState.SelfTranining, true);

    
            // 2. send command to all selected device
            if (DeviceService.MAUISerialServiceManager.Instance.IsConnected == true)
            {
                await MAUISerialServiceManager.Instance.RequestCommand("SendDummy", null, null);

                await Task.Delay(500);

               
                foreach(var selectedDevice in this.CPREvalltems)
                {
                    switch (selectedDevice.Version)
                    {
                        case "P400":
                            await MAUISerialServiceManager.Instance.RequestCommand("ControlCommand", "Training", selectedDevice.Name);
                            break;
                        case "L330":
                            await MAUISerialServiceManager.Instance.RequestCommand("ControlCommand", "Training", selectedDevice.Name);
                            break;
                        default:
                            await MAUISerialServiceManager.Instance.RequestCommand("ControlCommand", "Training", selectedDevice.Name);
                            break;
                    }
                    await Task.Delay(100);
                    await MAUISerialServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", selectedDevice.Name);
                }
            }

            if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected == true)
            {
                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, null);
                await Task.Delay(500);

                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Training", null);
                await Task.Delay(500);
                this._statuscommandrequest = true;
                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", null);
            }



            busyindicator.IsVisible = false;

            if (this.IsReservationEvalMode == true
                && this.CanEvalOrTraining == true)
            {
                if (ServiceBLEManager.Instance.IsConnected == true)
                {
                    CPRDeviceCommand cpr = new() { Command = "CPRSelfTrainingMode" };
                    ParserResult result = new ParserResult() { Result = nameof(CPRDeviceCommand), Data = cpr };
                    await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(result));
                }
                else
                {
                    CPRDeviceCommand cpr = new() { Command = "CPRSelfTrainingMode" };
                    ParserResult result = new ParserResult() { Result = nameof(CPRDeviceCommand), Data = cpr };
                    MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(result));
                }

                await SetCheckCPROperationMode(CPROperationState.SelfTranining, true);
            }

        }




        private async void StartEvaluation()
        {
          
            busyindicator.IsVisible = true;

            #region [Eval Panel View Init...]
            foreach (var v in this.CPREvalltems) v.InitView();
            #endregion

            await SetCheckCPROperationMode(CPROperationState.Evaulation, true);

           

            // 2. send command to all selected device
            if (DeviceService.MAUISerialServiceManager.Instance.IsConnected == true)
            {
                await MAUISerialServiceManager.Instance.RequestCommand("SendDummy", null, null);
                await Task.Delay(500);


                foreach (var selectedDevice in this.CPREvalltems)
                {
                    switch (selectedDevice.Version)
                    {
                        case "P400":
                            await MAUISerialServiceManager.Instance.RequestCommand("ControlCommand", "Realtime", selectedDevice.Name);
                            break;
                        case "L330":
                            await MAUISerialServiceManager.Instance.RequestCommand("ControlCommand", "Eval", selectedDevice.Name);
                            break;
                        default:
                            await MAUISerialServiceManager.Instance.RequestCommand("ControlCommand", "Realtime", selectedDevice.Name);
                            break;
                    }
                    await Task.Delay(100);
                    await MAUISerialServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", selectedDevice.Name);

                }
            }

            if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected == true)
            {
                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, null);
                await Task.Delay(500);

                foreach (var selectedDevice in this.CPREvalltems)
                {
                    switch (selectedDevice.Version)
                    {
                        case "P400":
                            await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Realtime", selectedDevice.Device.Id.ToString());
                            break;
                        case "L330":
                            await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval", selectedDevice.Device.Id.ToString());
                            break;
                        default:
                            break;

                    }

                }
                await Task.Delay(500);
                this._statuscommandrequest = true;
                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", null);
            }

            await Task.Delay(1000);
            busyindicator.IsVisible = false;
        }

        private async void ResetEvaluation()
        {
            foreach (var v in this.CPREvalltems) v.InitView();

            InitCPREval();

            if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected == true)
            {
                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", null, null);
            }
        }

        
        private async void StartVideoEducation()
        {
            _videoplayIndex = 0;
            SetVideoIndex();

            if (ServiceBLEManager.Instance.IsConnected == true)
            {
                await SetCheckCPROperationMode(CPROperationState.VideoEducation, true);
                CPRDeviceCommand cpr = new() { Command = "OpenVideoEducation" };
                ParserResult result = new ParserResult() { Result = nameof(CPRDeviceCommand), Data = cpr };
                await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(result));
            }
            else
            {
                await SetCheckCPROperationMode(CPROperationState.VideoEducation, true);
                CPRDeviceCommand cpr = new() { Command = "OpenVideoEducation" };
                ParserResult result = new ParserResult() { Result = nameof(CPRDeviceCommand), Data = cpr };
                MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(result));
                DravaRen.Helpers.SystemMessageHelper.ToastMessage("메인화면에서 비디오가 플레이됩니다.", CommunityToolkit.Maui.Core.ToastDuration.Long);
            }
        }



        public class CPRData
        {
            public string Name { get; set; }
            public double Height { get; set; }
        }


        public class BTDevice : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                var handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            public void Update()
            {
                OnPropertyChanged(nameof(this.Name));
                OnPropertyChanged(nameof(this.Description));
                OnPropertyChanged(nameof(this.Icon));
            }

            public IDevice Device { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string Icon { get; set; }
            public int Rssi { get; set; }


        }
    }




    public partial class TalmeRixKioskModePage
    {
       

        public partial class CPREvalPanel : INotifyPropertyChanged, IDisposable
        {
            private CPREvalParamters _parameters = null;

            const string axicprdatacontainer = "axicprdatacontainer";
            public bool IsSelfTrainingMode { get; set; } = false;
            public double Height { get; set; } = -1;

            public string EvalUserName { get; set; } = "Public";

            public Color SelectedColor { get; set; } = Colors.White;

            public CPRCommKind CurrentCPRCommKind { get; set; }

            public bool IsEvalStata { get; set; } = true;


            public bool IsDeviceDisconnected { get; set; } = true;


            public CPREnvData CurrentCPREnvData { get; set; } = null;
            CPRDataParaser _CPRDataParaser = new CPRDataParaser();

            public DateTime _starttime = DateTime.UtcNow;

            public int CurrentCycle { get; set; } = 1;
            public int CurrentCurrentRunCount { get; set; } = 1;


            public CPREvalPanel()
            {
                this.ChatPELTAVIAViewPanelContent = new TalmeRix.Views.ChatPELTAVIAViewPanel();
                this.CPREvalTimelineChartContent = new TalmeRix.Views.CPREvalTimelineChartViewPanel();
                _CPRDataParaser = new CPRDataParaser();
                

            }


            public void Dispose()
            {
                this.ChatPELTAVIAViewPanelContent = null;
                this.CPREvalPanelContent = null;
                this.CurrentAICPRDataItemEntity = null;

                GC.Collect();
            }
            #region [Binding...]
            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                var handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }


            public CPREvalParamters CurrentCPREvalParamters
            {
                get
                {
                    return _parameters;
                }
                set
                {
                    _parameters = value;
                }
            }

            


            #endregion
            public void DisconnecStates(string state)
            {
                this.IsDeviceDisconnected = true;
                OnPropertyChanged(nameof(this.IsDeviceDisconnected));
            }
            public void Update()
            {
                OnPropertyChanged(nameof(this.IsDeviceDisconnected));
                OnPropertyChanged(nameof(this.Name));
                OnPropertyChanged(nameof(this.Description));
                OnPropertyChanged(nameof(this.Icon));
                OnPropertyChanged(nameof(this.EvalUserName));
                OnPropertyChanged(nameof(this.EvalUserContact));
                OnPropertyChanged(nameof(this.IsSelected));
                OnPropertyChanged(nameof(this.SelectedColor));
                OnPropertyChanged(nameof(this.CurrentCPREnvData));

            }
            public void Update(IDevice device)
            {
                this.Device = device;

                this.CPREvalPanelContent.Device = this.Device;

                if (this.Device != null)
                {
                    this.IsDeviceDisconnected = false;
                }
                else
                {
                    this.IsDeviceDisconnected = true;
                }

                OnPropertyChanged(nameof(this.IsDeviceDisconnected));
                OnPropertyChanged(nameof(this.Name));
                OnPropertyChanged(nameof(this.Description));
                OnPropertyChanged(nameof(this.Icon));
                OnPropertyChanged(nameof(this.EvalUserName));
                OnPropertyChanged(nameof(this.EvalUserContact));
                OnPropertyChanged(nameof(this.IsSelected));
                OnPropertyChanged(nameof(this.SelectedColor));

            }
            public void Update(MAUIBTSerialDevice device)
            {
                this.BTSDevice = device;

                this.CPREvalPanelContent.Device = this.Device;

                if (this.BTSDevice != null)
                {
                    this.IsDeviceDisconnected = false;
                }
                else
                {
                    this.IsDeviceDisconnected = true;
                }
                OnPropertyChanged(nameof(this.IsDeviceDisconnected));
                OnPropertyChanged(nameof(this.Name));
                OnPropertyChanged(nameof(this.Description));
                OnPropertyChanged(nameof(this.Icon));
                OnPropertyChanged(nameof(this.EvalUserName));
                OnPropertyChanged(nameof(this.EvalUserContact));
                OnPropertyChanged(nameof(this.IsSelected));
                OnPropertyChanged(nameof(this.SelectedColor));
            }
            public string EvalUserContact { get; set; }
            public string EvalUserGuid { get; set; }
            public string EvalUserKey { get; set; }
            public string EvalUserID { get; set; }
            public string EvalUserAge { get; set; }
            public string EvalUserGender { get; set; }
            public bool IsEvalCompleted { get; set; } = false;
            public bool IsSelected { get; set; } = false;

            public string MicroCode { get; set; }
            public IDevice Device { get; set; } = null;
            public MAUIBTSerialDevice BTSDevice { get; set; } = null;

            public string BTSerialDeviceIndex { get; set; } = null;
            public string ActiveDeviceUUID { get; set; } = null;
            public string Name { get; set; }
            public string Description { get; set; }
            public string Icon { get; set; }
            public string Guid { get; set; }

            public System.Windows.Input.ICommand MDXItemCommand { get; set; }

            public CommandParamData CurrentCommandParamData { get; set; } = null;
            public CommandParamData CurrentCommandParamDataViewCPRResult { get; set; } = null;
            public CommandParamData CurrentCommandParamDataReconnect { get; set; } = null;
            public CommandParamData CurrentCommandParamDataStartEval { get; set; } = null;
            public CommandParamData CurrentLongPressedCommandParamData { get; set; } = null;

            public TalmeRix.AXIUI.AXIUIComponents.SpecificComponents.CPRTrainingPanelComponentView CPREvalPanelContent { get; set; } = null;
            public ChatPELTAVIAViewPanel ChatPELTAVIAViewPanelContent { get; set; } = null;
            public CPREvalTimelineChartViewPanel CPREvalTimelineChartContent { get; set; } = null;

            public DravaRen.Data.DataItem Data { get; set; } = null;

            public DravaRen.Data.DataItem LastData { get; set; } = null;

            public AICPRDataItemEntity CurrentAICPRDataItemEntity { get; set; } = null;

            public CPRDataParaser CurrentCPRDataParaser
            {
                get
                {
                    return _CPRDataParaser;
                }
            }
            public async void InitView()
            {
                try
                {

                    var maxcycle = 2;
                    var maxcc = 30;
                    var maxar = 0;
                    if (this._CPRDataParaser != null)
                    {
                        maxar = this._CPRDataParaser.MAXARRunCount;
                        maxcc = this._CPRDataParaser.MAXCCRunCount;
                        maxcycle = this._CPRDataParaser.MaxCycleCount;
                        
                        this._CPRDataParaser.Dispose();
                       
                    }
                    this._CPRDataParaser = null;

                    GC.Collect();

                    this._CPRDataParaser = new CPRDataParaser();
                    this._CPRDataParaser.MaxCycleCount = maxcycle;
                    this._CPRDataParaser.MAXARRunCount = maxar;
                    this._CPRDataParaser.MAXCCRunCount = maxcc;

                    

                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        this.CPREvalPanelContent?.InitView();
                        this.CPREvalTimelineChartContent?.Init();

                        this.OnPropertyChanged(nameof(this.CurrentCPREnvData));
                        this.CurrentCurrentRunCount = 0;
                        this.CurrentCycle = 1;

                        this.OnPropertyChanged(nameof(this.CurrentCycle));
                        this.OnPropertyChanged(nameof(this.CurrentCurrentRunCount));
                    });




                }
                catch (Exception e)
                {
                    
                }
                
            }

            public void Start()
            {
                this.CPREvalPanelContent?.InitView();
                this.CPREvalTimelineChartContent?.Init();
            }
            public async Task BuildDataOnStorage(DateTime date, string file = null)
            {
                await CloudSubscribeServices.RestAzureDataContionARContainerDir(this.CurrentCPREnvData.EvalID);


                if (!this.CPREvalTimelineChartContent.CalacOverhalfCount && !this.CPREvalTimelineChartContent.CalacIsOverCCF)
                {
                    this.IsEvalCompleted = false;
                    return;
                }

                




                try
                {
                    if (file == null)
                    {
                        using var reader = new MAUIResourceManager();
                        var json = await reader.GetContentTextAssets($"{date.ToString("yyyyMMdd")}-evalcpr.txt");

                        _CPRDataParaser.OnCalacData += (v1, v2, v3, v4, v5, v6) =>
                        {
                            this.CalacCPREvalResult();
                        };
                        _CPRDataParaser.Load(json);


                          await UploadAzureBlobs();
                    }
                    else if (file != null)
                    {
                        await UploadAzureBlobs();

                        _CPRDataParaser.OnCalacData += (v1, v2, v3, v4, v5, v6) =>
                        {
                            this.CalacCPREvalResult();
                           

                        };


                        
                        
                        _CPRDataParaser.Load(System.IO.File.ReadAllText($"{file}"));
                    }


                    return;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error! Can't Calac Costom.");
                }



            }


            public List<CycleResult> CycleResultList { get; set; }




            private void CalacCPREvalResult()
            {

                CycleResultList = new List<CycleResult>();
                //CCData...................

                double totalcctime = 0;
                double locationConditionLevel = 0.0;
                double intervalConditionLevel = 0.0;
                double depthConditionLevel = 0.0;
                double relaxConditionLevel = 0.0;

                double locationConditionLevelCompare = 0.0;
                double intervalConditionLevelCompare = 0.0;
                double depthConditionLevelCompare = 0.0;
                double relaxConditionLevelCompare = 0.0;

                


                for (int comp = 1; comp <= this._CPRDataParaser.MaxCycleCount; ++comp)
                {


                    double totalcompresstime = 0;

                    double start1Time = 0.0;
                    double end30Time = 0.0;

                    CycleResult cr;
                    for (int comp2 = 1; comp2 <= this._CPRDataParaser.MAXCCRunCount; ++comp2)
                    {
                        var ccitem = this._CPRDataParaser.GetLastCCDataOnCycleAndRunCount(comp, comp2);

                        if (ccitem != null)
                        {
                            //평균계산.
                            intervalConditionLevel = intervalConditionLevel + CPRDataParaser.GetCompressionIntervalLevel((ccitem.CompressInterval / 100));
                            depthConditionLevel = depthConditionLevel + CPRDataParaser.GetCompressionDepthLevel(ccitem.CompressDept / 100);
                            relaxConditionLevel = relaxConditionLevel + CPRDataParaser.GetCompressionRelaxationLevel(ccitem.RelaxationHeight / 10);
                            locationConditionLevel = locationConditionLevel + CPRDataParaser.GetCompressionLocationLevel(ccitem.IsCompressPostureStatus == true ? 3 : 0);

                            /// per Cycle
                            intervalConditionLevelCompare = intervalConditionLevelCompare = intervalConditionLevelCompare + CPRDataParaser.GetCompressionIntervalLevel((ccitem.CompressInterval / 100));
                            depthConditionLevelCompare = depthConditionLevelCompare = depthConditionLevelCompare + CPRDataParaser.GetCompressionDepthLevel(ccitem.CompressDept / 100);
                            relaxConditionLevelCompare = relaxConditionLevelCompare = relaxConditionLevelCompare + CPRDataParaser.GetCompressionRelaxationLevel(ccitem.RelaxationHeight / 10);
                            locationConditionLevelCompare = locationConditionLevelCompare + CPRDataParaser.GetCompressionLocationLevel(ccitem.IsCompressPostureStatus == true ? 3 : 0);

                            if (comp2 == 1) start1Time = ccitem.EventTimestamp;
                            end30Time = ccitem.EventTimestamp;
                        }
                    }

                    totalcompresstime = end30Time - start1Time;
                    totalcctime = totalcctime + totalcompresstime;

                    CPRDataParaser.GetTotalCompressionLevel((totalcompresstime / 100));

                    cr = new CycleResult();
                    cr.Cycle = comp;
                    cr.LocationLevel = locationConditionLevelCompare / this._CPRDataParaser.MAXCCRunCount;

                    cr.DepthLevel = (depthConditionLevelCompare) / this._CPRDataParaser.MAXCCRunCount;
                    cr.RelaxLevel = (relaxConditionLevelCompare) / this._CPRDataParaser.MAXCCRunCount;
                    cr.IntervalLevel = (intervalConditionLevelCompare) / this._CPRDataParaser.MAXCCRunCount;

                    this.CycleResultList.Add(cr);
                    intervalConditionLevelCompare = 0;
                    depthConditionLevelCompare = 0;
                    relaxConditionLevelCompare = 0;
                    locationConditionLevelCompare = 0;

                }

                intervalConditionLevel = intervalConditionLevel / (this._CPRDataParaser.MAXCCRunCount * this._CPRDataParaser.MaxCycleCount);
                depthConditionLevel = depthConditionLevel / (this._CPRDataParaser.MAXCCRunCount * this._CPRDataParaser.MaxCycleCount);
                relaxConditionLevel = relaxConditionLevel / (this._CPRDataParaser.MAXCCRunCount * this._CPRDataParaser.MaxCycleCount);
                locationConditionLevel = locationConditionLevel / (this._CPRDataParaser.MAXCCRunCount * this._CPRDataParaser.MaxCycleCount);

                this._CPRDataParaser.TotalCCLevel = ((depthConditionLevel + relaxConditionLevel + intervalConditionLevel + locationConditionLevel) / 4) * 100;

                //ARData...............
                double totalHOTTime = 0.0;
                double capacityConditionLevel = 0.0;
                double inhaleTimeConditionLevel = 0.0;
                double exhaleTimeConditionLevel = 0.0;
                double hotConditionLevel = 0.0;
                double postureChange1ConditionLevel = 0.0;
                double postureChange2ConditionLevel = 0.0;

                double respirationTimeConditionLevelCompare = 0.0;
                double capacityConditionLevelCompare = 0.0;
                double inhaleTimeConditionLevelCompare = 0.0;
                double exhaleTimeConditionLevelCompare = 0.0;
                double hotConditionLevelCompare = 0.0;
                double postureChange1ConditionLevelCompare = 0.0;
                double postureChange2ConditionLevelCompare = 0.0;

                for (int cycle = 1; cycle <= this._CPRDataParaser.MaxCycleCount; ++cycle)
                {
                    var ardata = this._CPRDataParaser.GetAREventDataOnCycle(cycle);

                    if (ardata != null)
                    {
                        totalHOTTime = totalHOTTime + ardata.HOT;

                        var respirationTime = (ardata.List.Last().EventTimestamp - ardata.List.First().EventTimestamp) / 100.0;
                        var respirationTimeLevel = CPRDataParaser.GetRespirationIntervalTimeLevel(respirationTime);
                        var hotLevel = CPRDataParaser.GetRespirationHOTLevel(ardata.HOT / 100.0);
                        var postureChange1Level = CPRDataParaser.GetRespirationPostureChangeTime1Level(ardata.PostureChangeTime1 / 100.0);
                        var postureChange2Level = CPRDataParaser.GetRespirationPostureChangeTime2Level(ardata.PostureChangeTime2 / 100.0);

                        hotConditionLevel = hotConditionLevel + hotLevel;
                        postureChange1ConditionLevel = postureChange1ConditionLevel + postureChange1Level;
                        postureChange2ConditionLevel = postureChange2ConditionLevel + postureChange2Level;

                        /// per Cycle
                        respirationTimeConditionLevelCompare = respirationTimeConditionLevelCompare + respirationTimeLevel;
                        hotConditionLevelCompare = hotConditionLevelCompare + hotLevel;
                        postureChange1ConditionLevelCompare = postureChange1ConditionLevelCompare + postureChange1Level;
                        postureChange2ConditionLevelCompare = postureChange2ConditionLevelCompare + postureChange2Level;

                        foreach (var arItem in ardata.List)
                        {
                            var capacityLevel = CPRDataParaser.GetRespirationCapacityLevel(arItem.BreathingCapacity);
                            var inhaleTimeLevel = CPRDataParaser.GetRespirationInHTimeLevel(arItem.BreathingInHTime / 100.0);
                            var exhaleTimeLevel = CPRDataParaser.GetRespirationExHTimeLevel(arItem.BreathingExHTime / 100.0);

                            capacityConditionLevel = capacityConditionLevel + capacityLevel;
                            inhaleTimeConditionLevel = inhaleTimeConditionLevel + inhaleTimeLevel;
                            exhaleTimeConditionLevel = exhaleTimeConditionLevel + exhaleTimeLevel;

                            capacityConditionLevelCompare = capacityConditionLevelCompare + capacityLevel;
                            inhaleTimeConditionLevelCompare = inhaleTimeConditionLevelCompare + inhaleTimeLevel;
                            exhaleTimeConditionLevelCompare = exhaleTimeConditionLevelCompare + exhaleTimeLevel;
                        }
                    }

                    var cycleResult = this.CycleResultList[cycle - 1];
                    cycleResult.BreatheCapacityLevel = capacityConditionLevelCompare / this._CPRDataParaser.MAXARRunCount;
                    cycleResult.RespirationTimeLevel = respirationTimeConditionLevelCompare;
                    cycleResult.HOTLevel = hotConditionLevelCompare;
                    cycleResult.PS1Level = postureChange1ConditionLevelCompare;
                    cycleResult.PS2Level = postureChange2ConditionLevelCompare;
                    cycleResult.RespirationExHTimeLevel = exhaleTimeConditionLevelCompare / this._CPRDataParaser.MAXARRunCount;
                    cycleResult.RespirationIhHTimeLevel = inhaleTimeConditionLevelCompare / this._CPRDataParaser.MAXARRunCount;
                    cycleResult.HasAREval = true;

                    respirationTimeConditionLevelCompare = 0;
                    inhaleTimeConditionLevelCompare = 0;
                    capacityConditionLevelCompare = 0;
                    exhaleTimeConditionLevelCompare = 0;
                    hotConditionLevelCompare = 0;
                    postureChange1ConditionLevelCompare = 0;
                    postureChange2ConditionLevelCompare = 0;
                }

                capacityConditionLevel = capacityConditionLevel / (this._CPRDataParaser.MAXARRunCount * this._CPRDataParaser.MaxCycleCount);
                inhaleTimeConditionLevel = inhaleTimeConditionLevel / (this._CPRDataParaser.MAXARRunCount * this._CPRDataParaser.MaxCycleCount);
                exhaleTimeConditionLevel = exhaleTimeConditionLevel / (this._CPRDataParaser.MAXARRunCount * this._CPRDataParaser.MaxCycleCount);

                this._CPRDataParaser.TotalARLevel = ((capacityConditionLevel + inhaleTimeConditionLevel + exhaleTimeConditionLevel) / 3) * 100;

                postureChange1ConditionLevel = postureChange1ConditionLevel / this._CPRDataParaser.MaxCycleCount;
                postureChange2ConditionLevel = postureChange2ConditionLevel / this._CPRDataParaser.MaxCycleCount;
                hotConditionLevel = hotConditionLevel / this._CPRDataParaser.MaxCycleCount;

                this._CPRDataParaser.TotalHOTLevel = ((postureChange1ConditionLevel + postureChange2ConditionLevel + hotConditionLevel) / 3) * 100;

                this._CPRDataParaser.TotalCCFLevel = totalcctime / (totalHOTTime + totalcctime) * 100;
                this._CPRDataParaser.TotalHOTTime = totalHOTTime;
                this._CPRDataParaser.TotalComressionTime = totalcctime;

                this._CPRDataParaser.TotalCPRLevel = (this._CPRDataParaser.TotalCCLevel + this._CPRDataParaser.TotalARLevel + this._CPRDataParaser.TotalHOTLevel) / 3;
            }
        }
    }
}
