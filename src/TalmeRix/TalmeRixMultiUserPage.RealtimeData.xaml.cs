using TalmeRix.Views;
using Camera.MAUI;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics.Platform;
using Plugin.BLE.Abstractions.Contracts;
using Syncfusion.Maui.Popup;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Intrinsics.X86;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using DravaRen.Data;
using RGPopup.Maui;
using SkiaSharp;
using System.Data.Common;
using System.Linq.Expressions;
using Microsoft.Maui.Graphics.Platform;
using DeviceService;
using System.Buffers;
using System.ComponentModel.Design;
using Syncfusion.Pdf;
using System.Diagnostics.Eventing.Reader;
using System.Text;
using Microsoft.Win32;
using static System.Runtime.InteropServices.JavaScript.JSType;
using static Azure.Core.HttpHeader;
using System.Threading.Tasks;
using Microsoft.Maui.Graphics;
using System.Runtime.CompilerServices;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using static Azure.Core.HttpHeader;
#if WINDOWS
using Microsoft.Maui.LifecycleEvents;
using Windows.ApplicationModel.Preview;
#else
#endif


namespace TalmeRix;

public partial class TalmeRixMultiUserPage : ContentPage
{
    public partial class CPREvalPanel : INotifyPropertyChanged, IDisposable
    {
        public async void UpdateRealtimeData(CPRRealTimeData data, DateTime date, string file = null)
        {
            var state = _CPRDataParaser.Add(data);
            CPREvalPanelContent?.UpdateRealtimeItemData(_CPRDataParaser.CurrentCPRRunState, data);
            switch (state)
            {
                case CPRState.CancelEvent:
                    ChatPELTAVIAViewPanelContent.Add($"CancelEvent : Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.CCRunCount}회:  {_CPRDataParaser.Depth/10.0}mm, {_CPRDataParaser.DepthMax/10.0}mm. {_CPRDataParaser.DepthMin/10.0}mm  Interval: {_CPRDataParaser.CCEventInterval /100.0}s Timestamp{_CPRDataParaser.TimeStamp}s", Colors.DarkBlue, true);
                    this.MDXItemCommand?.Execute(new CommandParamData { Guid = this.Guid, CommandParam = "CPRCancel" });
                    if (HasNotifyEvent != null) { HasNotifyEvent(this, new NotifiyEventData { Command="CPRCancel" }); 
                    }
                    break;
                case CPRState.Debug:
                    ChatPELTAVIAViewPanelContent.Add("DebugString :" + _CPRDataParaser.DebugString, Colors.Red, true);
                    break;
                case CPRState.AREventReady:
                    CPREvalPanelContent?.UpdateModeChange("ARReady", _CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount);
                    ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, $"인공호흡을 {_CPRDataParaser.MAXARRunCount}회를 진행에 주세요", null, null, true);
                    if(HasNotifyEvent != null)
                    {
                        HasNotifyEvent(this, new NotifiyEventData { Command = "ARReady" });
                    }
                    _ = Task.Run( async () =>
                    {
                        
                    });
                    break;
                case CPRState.CCEventReady:
                    {
                        var lastdata = _CPRDataParaser.GetLastARDataOnCycle(_CPRDataParaser.CycleCount);
                        
                        if (lastdata != null)
                        {
                            var _rdata = lastdata.Data;
                            CPREvalPanelContent?.UpdateModeChange("CCReady", _CPRDataParaser.CycleCount, _CPRDataParaser.CCRunCount);
                            if (_CPRDataParaser.CycleCount <= _CPRDataParaser.MaxCycleCount)
                            { 
                                ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, $"가습압박을 {_CPRDataParaser.MAXCCRunCount}회를 진행에 주세요", null, null, true);
                                
                                _ = Task.Run( async () =>
                                {

                                });
                            }
                            if(HasNotifyEvent != null)
                            {
                                HasNotifyEvent(this, new NotifiyEventData { Command = "CCReady" });
                            }

                        }
                    }
                    break;
                case CPRState.CCEventCompression:
                    {
                        
      
                        if (_CPRDataParaser.CycleCount == 1)
                        {
                            if (_CPRDataParaser.CCRunCount == 1)
                            {
                                _starttime = DateTime.UtcNow;
                                MDXItemCommand?.Execute(new CommandParamData { Guid = Guid, CommandParam = "CPREvalStart" });
                                CPREvalPanelContent?.UpdateModeChange("Start", _CPRDataParaser.CycleCount, _CPRDataParaser.CCRunCount);
                                if (HasNotifyEvent != null)
                                { HasNotifyEvent(this, new NotifiyEventData { Command = "CPREvalStart" }); }
                                if (HasEvalMessageView)
                                {
                                    HasEvalMessageView = false;
                                    this.OnPropertyChanged("HasEvalMessageView");
                                }
                            }
                            else
                            {
                                if (HasEvalMessageView)
                                {
                                    HasEvalMessageView = false;
                                    this.OnPropertyChanged("HasEvalMessageView");
                                }
                            }
                        }
                        else
                        {
                            if (_CPRDataParaser.CCRunCount -1 == 1)
                            {
                                var lastarevent = this._CPRDataParaser.GetLastAREventDataOnCycle(_CPRDataParaser.CycleCount);
                                if (lastarevent != null)
                                {
                                    foreach (var item in lastarevent.List)
                                    {
                                    }
                                }
                            }
                        }
                        var lastccitem = this._CPRDataParaser.GetLastCCDataOnCycleAndRunCount(_CPRDataParaser.CycleCount, _CPRDataParaser.CCRunCount);
                        if (lastccitem != null)
                        {
                            CPREvalPanelContent?.UpdateRealtimeData("CC", _CPRDataParaser.CycleCount, _CPRDataParaser.CCRunCount, lastccitem);
                            this.ChatPELTAVIAViewPanelContent.Add("AddEvalData", "CCEventCompression", this._CPRDataParaser.CycleCount, this._CPRDataParaser.CCRunCount, lastccitem, null, this.MDXItemCommand, true);
                            this.MDXItemCommand?.Execute(new CommandParamData { Guid = this.Guid, CommandParam = "CCEventCompression" });
                            if (HasNotifyEvent != null)
                            {
                                HasNotifyEvent(this, new NotifiyEventData { Command = "CCEventCompression" });
                            }
                        }
                        else
                        {
                            
                            this.ChatPELTAVIAViewPanelContent.Add($"DebugString Ouput : Cycle {this._CPRDataParaser.CycleCount} 회 /{this._CPRDataParaser.CCRunCount}회", Colors.Red, true);

                            if (HasNotifyEvent != null)
                            {
                                HasNotifyEvent(this, new NotifiyEventData { Command = "Debug" });
                            }

                        }
                    }
                    break;
                case CPRState.CCEventRelaxation:
                    {
                        var lastccitem = this._CPRDataParaser.GetLastCCDataOnCycleAndRunCount(_CPRDataParaser.CycleCount, _CPRDataParaser.CCRunCount-1);
                        if(lastccitem != null)
                        {
                            CPREvalPanelContent?.UpdateRealtimeData("CCR", _CPRDataParaser.CycleCount, _CPRDataParaser.CCRunCount-1, lastccitem);
                            this.ChatPELTAVIAViewPanelContent.Add("AddEvalData", "CCEventRelaxation", this._CPRDataParaser.CycleCount, this._CPRDataParaser.CCRunCount-1, lastccitem, null, this.MDXItemCommand, true);
                            this.MDXItemCommand?.Execute(new CommandParamData { Guid = this.Guid, CommandParam = "CCEventRelaxation" });

                            if (HasNotifyEvent != null)
                            {
                                 HasNotifyEvent(this, new NotifiyEventData { Command = "CCEventRelaxation" });
                            }
                        }
                        else
                        {
                            this.ChatPELTAVIAViewPanelContent.Add($"DebugString Ouput : Cycle {this._CPRDataParaser.CycleCount} 회 /{this._CPRDataParaser.CCRunCount}회", Colors.Red, true);
                            if (HasNotifyEvent != null)
                            {
                                HasNotifyEvent(this, new NotifiyEventData { Command = "Debug" });
                            }
                        }
                    }
                    break;

                case CPRState.AREventInH:
                    {
                        var lastarditem = this._CPRDataParaser.GetLastARDataOnCycleAndRunCount(_CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount);
                        if (lastarditem != null)
                        {
                            CPREvalPanelContent?.UpdateRealtimeData("AR", _CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount, lastarditem);
                            this.ChatPELTAVIAViewPanelContent.Add("AddEvalData", "AREventInH", this._CPRDataParaser.CycleCount, this._CPRDataParaser.ARRunCount, lastarditem, null, this.MDXItemCommand, true);
                            this.MDXItemCommand?.Execute(new CommandParamData { Guid = this.Guid, CommandParam = "AREventInH" });

                            if (HasNotifyEvent != null)
                            {
                                 HasNotifyEvent(this, new NotifiyEventData { Command = "AREventInH" });
                            }
                        }
                        else
                        {
                            this.ChatPELTAVIAViewPanelContent.Add($"DebugString Ouput  AREventInH: Cycle {this._CPRDataParaser.CycleCount} 회 /{this._CPRDataParaser.ARRunCount}회", Colors.Red, true);
                            if (HasNotifyEvent != null)
                            {
                                HasNotifyEvent(this, new NotifiyEventData { Command = "AREventInHDebug" });
                            }
                        }
                      }
                      break;
                case CPRState.AREventExH:
                    {
                        var lastarditem = this._CPRDataParaser.GetLastARDataOnCycleAndRunCount(_CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount-1);
                        var lasteventitem = this._CPRDataParaser.GetAREventDataOnCycle(_CPRDataParaser.CycleCount);
                        if (lasteventitem != null)
                        {
                            this.ChatPELTAVIAViewPanelContent.Add("AddEvalData", "AREventExH", this._CPRDataParaser.CycleCount, this._CPRDataParaser.ARRunCount-1, lasteventitem, null, this.MDXItemCommand, true);
                            if (HasNotifyEvent != null)
                            {
                                 HasNotifyEvent(this, new NotifiyEventData { Command = "AREventExH" });
                            }
                        }
                        else
                        {
                            this.ChatPELTAVIAViewPanelContent.Add($"DebugString Ouput  AREventExH: Cycle {this._CPRDataParaser.CycleCount} 회 /{this._CPRDataParaser.ARRunCount}회", Colors.Red, true);
                            if (HasNotifyEvent != null)
                            {
                                HasNotifyEvent(this, new NotifiyEventData { Command = "AREventExHDebug" });
                            }
                        }
                     }
                    break;
                case CPRState.Complete:
                    {
                        var b = new StringBuilder();
                        b.AppendLine($"총평가점수 {(int)Math.Round(this._CPRDataParaser.TotalCPRLevel)} 압박점수 {(int)Math.Round(this._CPRDataParaser.TotalCCLevel)} 점  인공호흡점수 {(int)Math.Round(this._CPRDataParaser.TotalARLevel)} 점 HOT 점수: {(int)Math.Round(this._CPRDataParaser.TotalHOTLevel)} 점  CCF 점수 {(int)Math.Round(this._CPRDataParaser.TotalCCFLevel)} 점 ");
                        CPREvalPanelContent?.UpdateModeChange("Complete", _CPRDataParaser.CycleCount, _CPRDataParaser.CCRunCount);
                        {
                            double ccroundtime = 0;
                            double ccinterval = 0;
                            double ccpressdept = 0;
                            double relaxheight = 0;
                            double ccposture = 0;


                            double _ccinterval = 0;
                            double _ccpressdept = 0;
                            double _relaxheight = 0;
                            double _ccposture = 0;

                            for (int i = 1; i <= this._CPRDataParaser.MaxCycleCount; i++)
                            {

                                double stime = 0, etime = 0;
                                for (int j = 1; j <= this._CPRDataParaser.MAXCCRunCount; j++)
                                {
                                    var lasteventitem = this._CPRDataParaser.GetLastCCDataOnCycleAndRunCount(i, j);
                                    if (lasteventitem != null)
                                    {
                                        ccinterval += CPRDataParaser.GetCompressionIntervalLevel(lasteventitem.CompressInterval / 100.0);
                                        _ccinterval += CPRDataParaser.GetCompressionIntervalLevel(lasteventitem.CompressInterval / 100.0);
                                        ccpressdept += CPRDataParaser.GetCompressionDepthLevel(lasteventitem.CompressDept / 100.0);
                                        _ccpressdept += CPRDataParaser.GetCompressionDepthLevel(lasteventitem.CompressDept / 100.0);
                                        relaxheight += CPRDataParaser.GetCompressionRelaxationLevel(lasteventitem.RelaxationHeight / 10.0);
                                        _relaxheight += CPRDataParaser.GetCompressionRelaxationLevel(lasteventitem.RelaxationHeight / 10.0);
                                        ccposture += CPRDataParaser.GetCompressionLocationLevel(lasteventitem.IsCompressPostureStatus ? 0 : 3);
                                        _ccposture += CPRDataParaser.GetCompressionLocationLevel(lasteventitem.IsCompressPostureStatus ? 0 : 3);
                                        if (j == 1)
                                        {
                                            stime = lasteventitem.EventTimestamp;
                                        }
                                        if (j == this._CPRDataParaser.MAXCCRunCount)
                                        {
                                            etime = lasteventitem.EventTimestamp;
                                        }
                                    }
                                }
                                var diff = etime - stime;

                                ccroundtime += diff;

                                double ratio = CPRDataParaser.GetTotalCompressionLevel(diff / 100.0);
                                b.AppendLine($"{i}번쩨 흉부압축점수: {(int)((_ccpressdept * 100.0) / this._CPRDataParaser.MAXCCRunCount)}점  이완점수 {(int)((_relaxheight * 100.0) / this._CPRDataParaser.MAXCCRunCount)} 점  구간점수 {(int)((_ccinterval * 100.0) / this._CPRDataParaser.MAXCCRunCount)} 자세점수: {(int)((_ccposture * 100.0) / this._CPRDataParaser.MAXCCRunCount)} 점");

                                _ccposture = 0;
                                _ccinterval = 0;
                                _ccpressdept = 0;
                                _relaxheight = 0;
                            }
                            ccinterval /= (this._CPRDataParaser.MAXCCRunCount * this._CPRDataParaser.MaxCycleCount);
                            ccpressdept /= (this._CPRDataParaser.MAXCCRunCount * this._CPRDataParaser.MaxCycleCount);
                            relaxheight /= (this._CPRDataParaser.MAXCCRunCount * this._CPRDataParaser.MaxCycleCount);
                            ccposture /= (this._CPRDataParaser.MAXCCRunCount * this._CPRDataParaser.MaxCycleCount);
                            double ARERFREQ = 0.0;
                            double ARINT = 0.0;
                            double ARBCFREQ = 0.0;
                            double ARBC = 0.0;
                            double AREXH = 0.0;
                            double hot = 0;
                            double pg1 = 0;
                            double pg2 = 0;
                            double _hot = 0;
                            double _pg1 = 0;
                            double _pg2 = 0;
                            double _arexh = 0;
                            double _arint = 0;
                            double _arbc = 0;
                            double _arbcfreq = 0;

                            for (int i = 1; i <= this._CPRDataParaser.MaxCycleCount; i++)
                            {
                                var lasteventitem = this._CPRDataParaser.GetAREventDataOnCycle(i);

                                if (lasteventitem != null)
                                {
                                    ARERFREQ += lasteventitem.HOT;
                                    ARINT += CPRDataParaser.GetRespirationIntervalTimeLevel((lasteventitem.List.Last().EventTimestamp - lasteventitem.List.First().EventTimestamp) / 100.0);
                                    hot += CPRDataParaser.GetRespirationHOTLevel(lasteventitem.HOT / 100.0);
                                    pg1 += CPRDataParaser.GetRespirationPostureChangeTime1Level(lasteventitem.PostureChangeTime1 / 100.0);
                                    pg2 += CPRDataParaser.GetRespirationPostureChangeTime2Level(lasteventitem.PostureChangeTime2 / 100.0);
                                    _arint += CPRDataParaser.GetRespirationIntervalTimeLevel((lasteventitem.List.Last().EventTimestamp - lasteventitem.List.First().EventTimestamp) / 100.0);
                                    _hot += CPRDataParaser.GetRespirationHOTLevel(lasteventitem.HOT / 100.0);
                                    _pg1 += CPRDataParaser.GetRespirationPostureChangeTime1Level(lasteventitem.PostureChangeTime1 / 100.0);
                                    _pg2 += CPRDataParaser.GetRespirationPostureChangeTime2Level(lasteventitem.PostureChangeTime2 / 100.0);

                                    foreach (var item in lasteventitem.List)
                                    {
                                        ARBC += CPRDataParaser.GetRespirationCapacityLevel(item.BreathingCapacity);
                                        ARBCFREQ += CPRDataParaser.GetRespirationInHTimeLevel(item.BreathingInHTime / 100.0);
                                        AREXH += CPRDataParaser.GetRespirationExHTimeLevel(item.BreathingExHTime / 100.0);
                                        _arbc += CPRDataParaser.GetRespirationCapacityLevel(item.BreathingCapacity);
                                        _arbcfreq += CPRDataParaser.GetRespirationInHTimeLevel(item.BreathingInHTime / 100.0);
                                        _arexh += CPRDataParaser.GetRespirationExHTimeLevel(item.BreathingExHTime / 100.0);
                                    }
                                }

                                b.AppendLine($"{i}번째 호흡량점수: {(int)((_arbc * 100.0) / this._CPRDataParaser.MAXARRunCount)}점  흡기점수 {(int)((_arbcfreq * 100.0) / this._CPRDataParaser.MAXARRunCount)} 점  호기점수 {(int)((_arexh * 100.0) / this._CPRDataParaser.MAXARRunCount)} 점");
                                _hot = 0;
                                _pg1 = 0;
                                _pg2 = 0;
                                _arexh = 0;
                                _arint = 0;
                                _arbc = 0;
                                _arbcfreq = 0;

                            }
                            ARBC /= (this._CPRDataParaser.MAXARRunCount * this._CPRDataParaser.MaxCycleCount);
                            ARBCFREQ /= (this._CPRDataParaser.MAXARRunCount * this._CPRDataParaser.MaxCycleCount);
                            AREXH /= (this._CPRDataParaser.MAXARRunCount * this._CPRDataParaser.MaxCycleCount);
                            pg1 /= this._CPRDataParaser.MaxCycleCount;
                            pg2 /= this._CPRDataParaser.MaxCycleCount;
                            hot /= this._CPRDataParaser.MaxCycleCount;
                            b.AppendLine($"HOT 점수: {(int)(hot * 100)}점  자세전환1점수 {(int)(pg1 * 100)} 점  자세전환2점수 {(int)(pg2 * 100)}점");

                            try
                            {
                                BuildDataOnStorage(date, file);
                            }
                            catch(System.Exception ex)
                            {

                            }
                        }

                        this.ChatPELTAVIAViewPanelContent.Add(b.ToString(), Colors.Red, true);
                        CPREvalPanelContent?.CompleteCPRData(this._CPRDataParaser);
                        this.MDXItemCommand?.Execute(new CommandParamData { Guid = this.Guid, CommandParam = "CPRComplete" });
                        IsEvalCompleted = true;
                        if (HasNotifyEvent != null)
                        {
                            HasNotifyEvent(this, new NotifiyEventData { Command = "CPRComplete" });
                        }
                        OnPropertyChanged("IsEvalCompleted");
                    }
                    break;
            }
        }
        public void UpdateRealtimeData(string kind, object obj)
        {
            if (kind == "CPRCompleteStatusExtData")
            {

            }
            else if (kind == "CRPEvalEventData")
            {
                var data = obj as CRPEvalEventData;
                switch (data.CRPEvalEventDataKind)
                {
                    case 1:
                        ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"시작 : D{data.CRPEvalEventDataKind}, 횟수: {data.CRPEvalEventDataIndex} 압박시작시간: {data.CRPEvalEventData1 * 100}ms, HOT:{data.CRPEvalEventData1 * 100}ms ", null, null, true);

                        break;
                    case 2:
                        ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"흉부압박 : D{data.CRPEvalEventDataKind}, 횟수: {data.CRPEvalEventDataIndex} 압박깊이: {data.CRPEvalEventData1}mm, 이완높이:{data.CRPEvalEventData2}mm 압박간견:{data.CRPEvalEventData3 * 10}ms ", null, null, true);
                        break;
                    case 3:
                        ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"인공호흡시작/간격 : D{data.CRPEvalEventDataKind}, 횟수: {data.CRPEvalEventDataIndex} 인공호흡시작: {data.CRPEvalEventData1 * 100}ms, 인공호흡사이:{data.CRPEvalEventData2 * 100}ms ", null, null, true);
                        break;
                    case 4:
                        ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"인공호흡 : D{data.CRPEvalEventDataKind}, 횟수: {data.CRPEvalEventDataIndex} 인공호흡량: {data.CRPEvalEventData1 * 10}ml, 흡기:{data.CRPEvalEventData2 * 10}ms, 호흡:{data.CRPEvalEventData3 * 100}ms ", null, null, true);
                        break;
                    case 5:
                        ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"인공호흡 : D{data.CRPEvalEventDataKind}, 횟수: {data.CRPEvalEventDataIndex} 호기: {data.CRPEvalEventData1 * 10}ms", null, null, true);
                        break;
                    default:
                        break;
                }

            }
            else if (kind == "CRPEvalExtTotalCompleteData")
            {
                var data = obj as CRPEvalExtTotalCompleteData;
                ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"CRPEvalExtTotalCompleteData Index = {data.CPREvalLevel}", null, null, true);

            }
        }


        public void UpdateRealtimeData(ChestCompressionEvData data)
        {
            if (data.IsCPREvalComplete)
            {
                this.IsEvalCompleted = data.IsCPREvalComplete;
                return;
            }
            if (IsEvalCompleted)
            {
                IsEvalCompleted = false;  //새로운 데이터가 수신되면 완료 상태를 해제 한다.
                OnPropertyChanged("IsEvalCompleted");
            }

            CPREvalPanelContent?.UpdateRealtimeData(data);
            if (data.CPRRunCount == 1)
            {
                this.Data = new DataItem
                {
                    Name = "CPRData",
                    Guid = System.Guid.NewGuid().ToString().ToUpper(),
                    Properties = new Properties(),
                    Items = new List<DataItem>()

                };
                
                this.Data.Properties.Set<string>("DeviceID", this.Device.Id.ToString());
                this.Data.Properties.Set<string>("DeviceName", this.Device.Name);
                this.Data.Properties.Set<string>("Timeestamp", DateTime.UtcNow.ToString("O"));
                this.Data.Properties.Set<string>("PanelGuid", this.Guid);

                var ditem = new DataItem
                {
                    Name = "CPRDataEvent",
                    Guid = System.Guid.NewGuid().ToString().ToUpper(),
                    Properties = new Properties(),
                    Items = new List<DataItem>()

                };

                ditem.Properties.Set<string>("DataKind", "ChestCompressionEvData");
                ditem.Properties.Set<string>("Timeestamp", DateTime.UtcNow.ToString("O"));
                ditem.Properties.Set<string>("CPRRunCount", data.CPRRunCount.ToString());
                ditem.Properties.Set<string>("CPREvResult", data.CPREvResult.ToString());
                ditem.Properties.Set<string>("CPRInterval", data.CPRInterval.ToString());
                ditem.Properties.Set<string>("CPRError", data.CPRError.ToString());
                ditem.Properties.Set<string>("IsCPRRelaxInsufficent", data.IsCPRRelaxInsufficent.ToString());
                ditem.Properties.Set<string>("IsCPRDeptInsufficent", data.IsCPRDeptInsufficent.ToString());
                ditem.Properties.Set<string>("IsCPRDeptOverflow", data.IsCPRDeptOverflow.ToString());
                ditem.Properties.Set<string>("IsCPRPosturError", data.IsCPRPosturError.ToString());
                ditem.Properties.Set<string>("IsCPRIntervalError", data.IsCPRIntervalError.ToString());
                ditem.Properties.Set<string>("IsCPRNoactive", data.IsCPRNoactive.ToString());
                ditem.Properties.Set<string>("IsCPREvalComplete", data.IsCPREvalComplete.ToString());

                this.Data.Items.Add(ditem);
            }
            else
            {
                var ditem = new DataItem
                {
                    Name = "CPRDataEvent",
                    Guid = System.Guid.NewGuid().ToString().ToUpper(),
                    Properties = new Properties(),
                    Items = new List<DataItem>()

                };
                ditem.Properties.Set<string>("DataKind", "ChestCompressionEvData");
                ditem.Properties.Set<string>("Timeestamp", DateTime.UtcNow.ToString("O"));
                ditem.Properties.Set<string>("CPRRunCount", data.CPRRunCount.ToString());
                ditem.Properties.Set<string>("CPREvResult", data.CPREvResult.ToString());
                ditem.Properties.Set<string>("CPRInterval", data.CPRInterval.ToString());
                ditem.Properties.Set<string>("CPRError", data.CPRError.ToString());
                ditem.Properties.Set<string>("IsCPRRelaxInsufficent", data.IsCPRRelaxInsufficent.ToString());
                ditem.Properties.Set<string>("IsCPRDeptInsufficent", data.IsCPRDeptInsufficent.ToString());
                ditem.Properties.Set<string>("IsCPRDeptOverflow", data.IsCPRDeptOverflow.ToString());
                ditem.Properties.Set<string>("IsCPRPosturError", data.IsCPRPosturError.ToString());
                ditem.Properties.Set<string>("IsCPRIntervalError", data.IsCPRIntervalError.ToString());
                ditem.Properties.Set<string>("IsCPRNoactive", data.IsCPRNoactive.ToString());
                ditem.Properties.Set<string>("IsCPREvalComplete", data.IsCPREvalComplete.ToString());

                this.Data?.Items.Add(ditem);
            }
            this.ChatPELTAVIAViewPanelContent.Add("AddEvalData", "ChestCompressionEvData", data, null, this.MDXItemCommand, true);
        }
    }
}
