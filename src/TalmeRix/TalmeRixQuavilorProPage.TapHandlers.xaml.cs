using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents.AXICPRViewer;
using TalmeRix.CommandProcessor;
using TalmeRix.CommandProcessor.AXICPRCommand;
using TalmeRix.Constants;
using TalmeRix.DeviceService;
using TalmeRix.TableDataEntity.Specific;
using TalmeRix.Views;
using AXIICTs.Constants;
using AXIICTs.EntityProcess.AIChat.AXIUCentralLogics.Action.Controller.AXIUIInteraction;
using AXIICTs.EntityProcess.AIChat.AXIUCentralLogics.Action.Controller.SystemState;
using AXIICTs.EntityProcess.AIChat.AXIUCentralLogics.Action.Dispatcher;
using AXIICTs.Helpers;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Primitives;
using Microsoft.Maui.Controls;
using DravaRen;
using DravaRen.Data;
using DravaRen.Data.Models;
using DravaRen.EntityProcess;
using DravaRen.Helpers;
using VelleRio.CloudService.Azure.CloudServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using YoutubeExplode;
using TalmeRix.Service;
using AXIui.HEs.RSAs.CRP1.RequestAccess;
using AXIui.HEs.RSAs.CRP1;
using TalmeRix.Constants.Commands.Contexts;
using AXIui.HEs.HE.Protecteds;
using AXIui.HEs.IHEs.CRP1;
using TalmeRix.Constants.Queries.Contexts;
using TalmeRix.AXIUI.Components.PageViewer;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Extensions;
#if ANDROID
using Android.Content;
using TalmeRix.Platforms.Android.Services;
#endif
#if WINDOWS
using TalmeRix.Platforms.Windows.Services;
#endif
namespace TalmeRix;

public partial class TalmeRixQuavilorProPage : ContentPage
{
    private static readonly Lazy<TalmeRixQuavilorProPage> instanceHolder =new Lazy<TalmeRixQuavilorProPage>(() =>{return new TalmeRixQuavilorProPage();});
    
    static string WorkSpace { get; } = Path.Join(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "contents");
    static string WorkSpaceLC { get; } = Path.Join(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "listcontents");

    #region Event Handlers

    async void StartTrainingTapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
    {
        if (IsReservationEvalMode == true)
        {
            if(CanEvalOrTraining == false)
            {
                SystemMessageHelper.ToastMessage("훈련이나 평가가 가능하지 않습니다.", ToastDuration.Long, 18);
                return;
            }
        }
        else
        {
            SystemMessageHelper.ToastMessage("예약된 피평가자 정보가 확인되지 않아 진행할수 없습니다.", ToastDuration.Long, 18);
            return;
        }

        busyindicator.IsVisible = true;
        StopEvalTimer();

        if (_isvideorecorderenable == true)
        {
            timerTimElpased.Stop();
            _isplayed = true;
            _isvideorecorderenable = false;
            recordStatus.Source = "stoprecord_64.png";
        }

        foreach (var item in CPREvalltems)
        {
            item.InitView();
        }

        if (BluetoothDeviceServiceManager.Instance.IsConnected == true)
        {

            await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");

            await Task.Delay(500);

            await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Training");

            await Task.Delay(500);

            _statuscommandrequest = true;

            await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
        }

        busyindicator.IsVisible = false;

        if (IsReservationEvalMode == true && CanEvalOrTraining == true)
        {
            //Bluetooth LE  Device Command
            if (ServiceBLEManager.Instance.IsConnected == true)
            {
                var cmd = new CPRDeviceCommand() { Command = "CPRSelfTrainingMode" };
                var finalresult = new ParserResult() { Result = "CPRDeviceCommand", Data = cmd };

                await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(finalresult));
            }
            else
            {
                var cmd = new CPRDeviceCommand() { Command = "CPRSelfTrainingMode" };
                var finalresult = new ParserResult() { Result = "CPRDeviceCommand", Data = cmd };
                MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(finalresult));
            }

            await SetCheckCPROperationMode(CPROperationState.SelfTranining);
        }



    }


    async void StartEvalTapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
    {
        if (_stepEducationComplete == false)
        {
            SystemMessageHelper.ToastMessage("단계별 실습과정을 마무리해주세요", ToastDuration.Long, 18);
            return;
        }

        if (IsReservationEvalMode == true)
        {
            if (CanEvalOrTraining == true)
            {
                //Bluetooth LE  Device Command
                if (ServiceBLEManager.Instance.IsConnected == true)
                {
                    var cmd = new CPRDeviceCommand() { Command = "EvaulationMode" };
                    var finalresult = new ParserResult() { Result = "CPRDeviceCommand", Data = cmd };

                    await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(finalresult));
                }
                else
                {
                    var cmd = new CPRDeviceCommand() { Command = "EvaulationMode" };
                    var finalresult = new ParserResult() { Result = "CPRDeviceCommand", Data = cmd };
                    MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(finalresult));
                }

                await SetCheckCPROperationMode(CPROperationState.Evaulation);
            }
            else
            {
                SystemMessageHelper.ToastMessage("훈련이나 평가가 가능하지 않습니다.", ToastDuration.Long, 18);
                return;
            }
        }
        else
        {
            SystemMessageHelper.ToastMessage("예약된 피평가자 정보가 확인되지 않아 진행할수 없습니다.", ToastDuration.Long, 18);
            return;
        }

        busyindicator.IsVisible = true;

        
        foreach (var item in CPREvalltems)
        {
            item.InitView();
        }

        if (BluetoothDeviceServiceManager.Instance.IsConnected == true)
        {
            await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");

            await Task.Delay(500);

            
            foreach (var item in CPREvalltems)
            {
                if (item.Device == null)
                    continue;

                switch (item.Version)
                {
                    case "P400":
                        await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Realtime",item.Device.Id.ToString());
                        break;
                    case "L330":
                        await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval", item.Device.Id.ToString());
                        break;
                }
            }


            await Task.Delay(500);

            _statuscommandrequest = true;

            await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
        }

        await Task.Delay(1000);

        busyindicator.IsVisible = false;
    }

    //취소버트
    async void ResetTapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
    {
        foreach(var cpreval in CPREvalltems)
        {
            cpreval.InitView();
        }

        InitCPREval();
        //Bluetooth LE  Device Command
        if(BluetoothDeviceServiceManager.Instance.IsConnected == true)
        {
            await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", null);
        }
    }

    public partial class CPREvalPanel : INotifyPropertyChanged, IDisposable
    {
        CPREvalParamters _parameters;

        private const string axicprdatacontainer = "axicprdatacontainer";

        CPRDataParaser _CPRDataParaser = new CPRDataParaser();

        public DateTime _starttime = DateTime.UtcNow;

        public event EventHandler<CommandParamData> RealTimeDataEvent;

        public CPREnvData CurrentCPREnvData { get; set; }
        public CPREvalPanel()
        {
            ChatPELTAVIAViewPanelContent = new TalmeRix.Views.ChatPELTAVIAViewPanel();

            CPREvalTimelineChartContent = new TalmeRix.Views.CPREvalTimelineChartViewPanel();

            _CPRDataParaser = new CPRDataParaser();


        }

        public void Dispose()
        {
            ChatPELTAVIAViewPanelContent = null;
            CPREvalPanelContent = null;
            CurrentAICPRDataItemEntity = null;

            GC.Collect();
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null)
                return;

            handler(this, new PropertyChangedEventArgs(propertyName));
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

        public void DisconnecStates(string state)
        {
          
            IsDeviceDisconnected = true;
            OnPropertyChanged("IsDeviceDisconnected");
        }

        public void Update()
        {
            OnPropertyChanged("IsDeviceDisconnected");
            OnPropertyChanged("Name");
            OnPropertyChanged("Description");
            OnPropertyChanged("Icon");
            OnPropertyChanged("EvalUserName");
            OnPropertyChanged("EvalUserContact");
            OnPropertyChanged("IsSelected");
            OnPropertyChanged("SelectedColor");
            OnPropertyChanged("CurrentCPREnvData");
        }

        public void Update(IDevice device)
        {
            Device = device;
            CPREvalPanelContent.Device = Device;
            if (Device != null)
            {
                IsDeviceDisconnected = false;
            }
            else
            {
                IsDeviceDisconnected = true;
            }

            OnPropertyChanged("IsDeviceDisconnected");
            OnPropertyChanged("Name");
            OnPropertyChanged("Description");
            OnPropertyChanged("Icon");
            OnPropertyChanged("EvalUserName");
            OnPropertyChanged("EvalUserContact");
            OnPropertyChanged("IsSelected");
            OnPropertyChanged("SelectedColor");
        }


        public string EvalUserName { get; set; } = "Public";
        public string EvalUserContact { get; set; }
        public string EvalUserGuid { get; set; }
        public string EvalUserKey { get; set; }

        public string EvalUserID { get; set; }

        public string EvalUserAge { get; set; }
        public string EvalUserGender { get; set; }

        public bool IsEvalCompleted { get; set; } = false;

        public bool IsEvalStata { get; set; } = true;
        public bool IsSelected { get; set; }
        public string MicroCode { get; set; }
        public IDevice Device { get; set; }
        public string ActiveDeviceUUID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }
        public string Guid { get; set; }

        public System.Windows.Input.ICommand MDXItemCommand { get; set; }

        public Microsoft.Maui.Graphics.Color SelectedColor { get; set; }  = Microsoft.Maui.Graphics.Colors.White;

        public CommandParamData CurrentCommandParamData { get; set; }

        public CommandParamData CurrentCommandParamDataViewCPRResult { get; set; }

        public CommandParamData CurrentCommandParamDataReconnect { get; set; }

        public CommandParamData CurrentCommandParamDataStartEval { get; set; }

        public CommandParamData CurrentLongPressedCommandParamData { get; set; }

        public CPRTrainingPanelComponentView CPREvalPanelContent { get; set; }

        public ChatPELTAVIAViewPanel ChatPELTAVIAViewPanelContent { get; set; }

        public CPREvalTimelineChartViewPanel CPREvalTimelineChartContent { get; set; }

        public double Height { get; set; } = -1;
        public bool IsDeviceDisconnected { get; set; } = true;

        public DataItem Data { get; set; }

        public DataItem LastData { get; set; }

        public AICPRDataItemEntity CurrentAICPRDataItemEntity { get; set; }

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
                IsEvalStata = true;
                IsEvalCompleted = false;

                var _maxcyclecount = 2;
                var _maxcccount = 30;
                var _maxarcount = 0;

                if (_CPRDataParaser != null)
                {
                    _maxarcount = _CPRDataParaser.MAXARRunCount;
                    _maxcccount = _CPRDataParaser.MAXCCRunCount;
                    _maxcyclecount = _CPRDataParaser.MaxCycleCount;

                    _CPRDataParaser.Dispose();
                }

                _CPRDataParaser = null;

                GC.Collect();

                _CPRDataParaser = new CPRDataParaser();

                _CPRDataParaser.MaxCycleCount = _maxcyclecount;

                _CPRDataParaser.MAXARRunCount = _maxarcount;

                _CPRDataParaser.MAXCCRunCount = _maxcccount;

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    CPREvalPanelContent?.InitView();

                    CPREvalTimelineChartContent?.Init();

                    ChatPELTAVIAViewPanelContent?.Clear();

                    OnPropertyChanged("CurrentCPREnvData");
                });

            }
            catch (Exception e)
            {

            }
        }

        public void Start()
        {
            //start
            CPREvalPanelContent?.InitView();

            CPREvalTimelineChartContent?.Init();
        }

        public List<CycleResult> CycleResultList { get; set; }

        private void CalacCPREvalResult()
        {
            CycleResultList = new List<CycleResult>();

            double ElapsedTimeLevel = 0;

            //CC
            double IntervalLevel = 0;
            double DepthLevel = 0;
            double RelaxLevel = 0;
            double LocationLevel = 0;

            var IntervalLevelCycle = 0.0;
            var DepthLevelCycle = 0.0;
            var RelaxLevelCycle = 0.0;
            var LocationLevelCycle = 0.0;

            double BreatheCapacityLevelCycle = 0;

            double HOTLevelCycle = 0;
            double TimeLevelCycle = 0;


            for(int i =1; i <= _CPRDataParaser.MaxCycleCount; i++)
            {
                double elapsedtimeMS = 0.0;

                double starteventtimestamp = 0;

                double completeventtimestamp = 0;

                for (int j = 1; j <= _CPRDataParaser.MAXCCRunCount; j++)
                {
                    var ccEventData = _CPRDataParaser.GetLastCCDataOnCycleAndRunCount(i, j);

                    if (ccEventData != null)
                    {
                        IntervalLevel += CPRDataParaser.GetCompressionIntervalLevel(ccEventData.CompressInterval / 100.0);
                        DepthLevel += CPRDataParaser.GetCompressionDepthLevel(ccEventData.CompressDept / 100.0);
                        RelaxLevel += CPRDataParaser.GetCompressionRelaxationLevel(ccEventData.RelaxationHeight / 10.0);
                        LocationLevel += CPRDataParaser.GetCompressionLocationLevel(ccEventData.IsCompressPostureStatus == true ? 3 : 0);

                        IntervalLevelCycle += CPRDataParaser.GetCompressionIntervalLevel(ccEventData.CompressInterval / 100.0);
                        DepthLevelCycle += CPRDataParaser.GetCompressionDepthLevel(ccEventData.CompressDept / 100.0);
                        RelaxLevelCycle += CPRDataParaser.GetCompressionRelaxationLevel(ccEventData.RelaxationHeight / 10.0);
                        LocationLevelCycle += CPRDataParaser.GetCompressionLocationLevel(ccEventData.IsCompressPostureStatus == true ? 3 : 0);

                        if (j == 1)
                        {
                            starteventtimestamp = ccEventData.EventTimestamp;
                        }

                        if (ccEventData.EventTimestamp > completeventtimestamp)
                        {
                            completeventtimestamp = ccEventData.EventTimestamp;
                        }

                    }
                }
                elapsedtimeMS = completeventtimestamp - starteventtimestamp;

                ElapsedTimeLevel += elapsedtimeMS;


                var cycleresult = new CycleResult();

                cycleresult.Cycle = i;
                cycleresult.LocationLevel = LocationLevelCycle / _CPRDataParaser.MAXCCRunCount;
                cycleresult.DepthLevel = DepthLevelCycle / _CPRDataParaser.MAXCCRunCount;
                cycleresult.RelaxLevel = RelaxLevelCycle / _CPRDataParaser.MAXCCRunCount;
                cycleresult.IntervalLevel = IntervalLevelCycle / _CPRDataParaser.MAXCCRunCount;

                CycleResultList.Add(cycleresult);

                IntervalLevelCycle = 0;
                DepthLevelCycle = 0;
                RelaxLevelCycle = 0;
                LocationLevelCycle = 0;
            }

            IntervalLevel = IntervalLevel / (_CPRDataParaser.MAXCCRunCount * _CPRDataParaser.MaxCycleCount);
            DepthLevel = DepthLevel / (_CPRDataParaser.MAXCCRunCount * _CPRDataParaser.MaxCycleCount);
            RelaxLevel = RelaxLevel / (_CPRDataParaser.MAXCCRunCount * _CPRDataParaser.MaxCycleCount);
            LocationLevel = LocationLevel / (_CPRDataParaser.MAXCCRunCount * _CPRDataParaser.MaxCycleCount);

            _CPRDataParaser.TotalCCLevel = ((DepthLevel + RelaxLevel + IntervalLevel + LocationLevel) / (4)) * 100.0;



            var TotalARTime = 0.0;
            var TotalHOT = 0.0;



            double RespirationInHTimeLevel = 0;
            double RespirationExHTimeLevel = 0;


            //Check Breathing Cycle data

            var respirationtimelevel = 0.0;
            var ps1level = 0.0;
            var ps2level = 0.0;
            var hotlevel = 0.0;

            var _ps1level = 0.0;
            var _ps2level = 0.0;
            var _hotlevel = 0.0;

            for (int i = 1; i <= _CPRDataParaser.MaxCycleCount; i++)
            {
                var arEvenT = _CPRDataParaser.GetAREventDataOnCycle(i);

                if(arEvenT != null)
                {
                    TotalHOT += arEvenT.HOT;

                    _hotlevel += CPRDataParaser.GetRespirationHOTLevel(arEvenT.HOT / 100.0);
                    _ps1level += CPRDataParaser.GetRespirationPostureChangeTime1Level(arEvenT.PostureChangeTime1 / 100.0);
                    _ps2level += CPRDataParaser.GetRespirationPostureChangeTime2Level(arEvenT.PostureChangeTime2 / 100.0);


                    respirationtimelevel += CPRDataParaser.GetRespirationIntervalTimeLevel((arEvenT.List.Last().EventTimestamp - arEvenT.List.First().EventTimestamp)/100.0);
                    hotlevel += CPRDataParaser.GetRespirationHOTLevel(arEvenT.HOT / 100.0);
                    ps1level += CPRDataParaser.GetRespirationPostureChangeTime1Level(arEvenT.PostureChangeTime1 / 100.0);
                    ps2level += CPRDataParaser.GetRespirationPostureChangeTime2Level(arEvenT.PostureChangeTime2 / 100.0);


                    foreach (var arevent in arEvenT.List)
                    {
                        TotalARTime += CPRDataParaser.GetRespirationCapacityLevel(arevent.BreathingCapacity);
                        RespirationInHTimeLevel += CPRDataParaser.GetRespirationInHTimeLevel((arevent.BreathingInHTime / 100.0));
                        RespirationExHTimeLevel += CPRDataParaser.GetRespirationExHTimeLevel((arevent.BreathingExHTime / 100.0));

                        BreatheCapacityLevelCycle += CPRDataParaser.GetRespirationCapacityLevel(arevent.BreathingCapacity);

                        HOTLevelCycle += CPRDataParaser.GetRespirationInHTimeLevel((arevent.BreathingInHTime / 100.0));
                        TimeLevelCycle += CPRDataParaser.GetRespirationExHTimeLevel((arevent.BreathingExHTime / 100.0));
                    }
                }

                var cyclerlsult = CycleResultList[i - 1];
                cyclerlsult.BreatheCapacityLevel = BreatheCapacityLevelCycle / _CPRDataParaser.MAXARRunCount;
                cyclerlsult.RespirationTimeLevel = respirationtimelevel;
                cyclerlsult.HOTLevel = hotlevel;
                cyclerlsult.PS1Level = ps1level;
                cyclerlsult.PS2Level = ps2level;
                cyclerlsult.RespirationExHTimeLevel = TimeLevelCycle / _CPRDataParaser.MAXARRunCount;
                cyclerlsult.RespirationIhHTimeLevel = HOTLevelCycle / _CPRDataParaser.MAXARRunCount;
                cyclerlsult.HasAREval = true;

                respirationtimelevel = 0;
                ps1level = 0;
                ps2level = 0;
                hotlevel = 0;

                HOTLevelCycle = 0;
                TimeLevelCycle = 0;
                BreatheCapacityLevelCycle = 0;
            }


            TotalARTime = TotalARTime / (_CPRDataParaser.MAXARRunCount * _CPRDataParaser.MaxCycleCount);
            RespirationInHTimeLevel = RespirationInHTimeLevel / (_CPRDataParaser.MAXARRunCount * _CPRDataParaser.MaxCycleCount);
            RespirationExHTimeLevel = RespirationExHTimeLevel / (_CPRDataParaser.MAXARRunCount * _CPRDataParaser.MaxCycleCount);

            _CPRDataParaser.TotalARLevel = ((TotalARTime + RespirationInHTimeLevel + RespirationExHTimeLevel) / (3)) * 100.0;


            _ps1level /= _CPRDataParaser.MaxCycleCount;
            _ps2level /= _CPRDataParaser.MaxCycleCount;
            _hotlevel /= _CPRDataParaser.MaxCycleCount;

            _CPRDataParaser.TotalHOTLevel = ((_ps1level + _ps2level + _hotlevel) / 3.0) * 100.0;



            /// Total Level
            _CPRDataParaser.TotalCCFLevel = (ElapsedTimeLevel / (TotalHOT + ElapsedTimeLevel)) * 100.0;

            _CPRDataParaser.TotalHOTTime = TotalHOT;
            _CPRDataParaser.TotalComressionTime = ElapsedTimeLevel;

            _CPRDataParaser.TotalCPRLevel = (_CPRDataParaser.TotalCCLevel + _CPRDataParaser.TotalARLevel + _CPRDataParaser.TotalHOTLevel) / (3);
        }


    }

    public class CPRData
    {
        public string Name { get; set; }

        public double Height { get; set; }
    }

    async void CompletedTapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
    {
        
        CompleteEvalPopupAccept();
    }

    async void CompleteEvalPopupCanceld_Clicked(System.Object sender, System.EventArgs e)
    {
        
        completeReservationpopup.IsOpen = false;
    }

    async void ShowRunningPageButtonTouchDown(System.Object sender, System.EventArgs e)
    {

        if (IsReservationEvalMode == true)
        {
            if (CanEvalOrTraining == true)
            {
                await SetCheckCPROperationMode(CPROperationState.SelfTranining, false);
            }
            else
            {
                SystemMessageHelper.ToastMessage("훈련이나 평가가 가능하지 않습니다.", ToastDuration.Long, 18);
                return;
            }
        }
        else
        {
            SystemMessageHelper.ToastMessage("예약된 피평가자 정보가 확인되지 않아 진행할수 없습니다.", ToastDuration.Long, 18);
            return;
        }

        busyindicator.IsVisible = true;
        StopEvalTimer();

        if (_isvideorecorderenable == true)
        {
            timerTimElpased.Stop();
            _isplayed = true;
            _isvideorecorderenable = false;
            recordStatus.Source = "stoprecord_64.png";
        }

        foreach (var item in CPREvalltems)
        {
            item.InitView();
        }

        if (BluetoothDeviceServiceManager.Instance.IsConnected == true)
        {
            await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");

            await Task.Delay(500);

            await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Training");

            await Task.Delay(500);

            _statuscommandrequest = true;

            await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
        }


        busyindicator.IsVisible = false;
    }

    

    async void StartEvalTapGestureRecognizer_TapDown(System.Object sender, System.EventArgs e)
    {
       if (IsReservationEvalMode == true)
        {
            if (CanEvalOrTraining == true)
            {
                await SetCheckCPROperationMode(CPROperationState.Evaulation, false);
            }
            else
            {
                SystemMessageHelper.ToastMessage("훈련이나 평가가 가능하지 않습니다.", ToastDuration.Long, 18);
                return;
            }
        }
        else
        {
            SystemMessageHelper.ToastMessage("예약된 피평가자 정보가 확인되지 않아 진행할수 없습니다.", ToastDuration.Long, 18);
            return;
        }

        busyindicator.IsVisible = true;


        foreach (var item in CPREvalltems)
        {
            item.InitView();
        }

        if (BluetoothDeviceServiceManager.Instance.IsConnected == true)
        {
            await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");

            await Task.Delay(500);


            foreach (var item in CPREvalltems)
            {
                switch (item.Version)
                {
                    case "P400":
                        await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Realtime", item.Device.Id.ToString());
                        break;
                    case "L330":
                        await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval", item.Device.Id.ToString());
                        break;
                }
            }


            await Task.Delay(500);

            _statuscommandrequest = true;

            await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
        }

        busyindicator.IsVisible = false;
    }

    #endregion

    #region UX Event Handler

    void OpenedTapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
    {
        IsCPREvalResultShow = true;
        OnPropertyChanged("IsCPREvalResultShow");
    }

    #endregion


    #region VideoPlay

    //open
    async void OpenEduVideoButton_Clicked_1(System.Object sender, System.EventArgs e)
    {
        _videoplayIndex = 0;
        SetVideoIndex();

        if (ServiceBLEManager.Instance.IsConnected == true)
        {
            await SetCheckCPROperationMode(CPROperationState.VideoEducation);

            var cmd = new CPRDeviceCommand() { Command = "OpenVideoEducation" };
            var finalresult = new ParserResult() { Result = "CPRDeviceCommand", Data = cmd };

            await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(finalresult));

            SystemMessageHelper.ToastMessage("메인화면에서 비디오가 플레이됩니다.", ToastDuration.Long, 18);

            videoMessageGrid.IsVisible = true;
        }
        else
        {
            await SetCheckCPROperationMode(CPROperationState.VideoEducation);

            var cmd = new CPRDeviceCommand() { Command = "OpenVideoEducation" };
            var finalresult = new ParserResult() { Result = "CPRDeviceCommand", Data = cmd };
            MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(finalresult));

            SystemMessageHelper.ToastMessage("메인화면에서 비디오가 플레이됩니다.", ToastDuration.Long, 18);

            videoMessageGrid.IsVisible = true;

            await Task.Delay(100);

            SendCurrentCPRData();
        }
    }
    #endregion
}
