using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Maui.Graphics;

namespace TalmeRix {
    
    
    /// <summary>
    /// TalmeRixKioskPublicModePage
    /// </summary>
    public partial class TalmeRixKioskPublicModePage : Microsoft.Maui.Controls.ContentPage {
        public partial class CPREvalPanel : System.ComponentModel.INotifyPropertyChanged, System.IDisposable {
            
            /// <summary>
            ///  Add Realtime Event using cpr Device and DateTime and filepath (optional for saveing file)
            /// </summary>
            /// <param name="data"></param>
            /// <param name="date"></param>
            /// <param name="file"></param>
            public async void UpdateRealtimeData(DeviceService.CPRRealTimeData data, global::System.DateTime date, string @file = null) {
                // The method is async void, so any exception escaping it could not be observed by
                // the caller. Everything is therefore wrapped and reported to the chat panel
                // instead.
                try {
                    // Without a parser, realtime packets are dropped with no message and no state
                    // change.
                    if (this._CPRDataParaser == null) {
                        return;
                    }
                    // The parser consumes the packet and returns a single state. That state alone
                    // selects the branch below; states with no case do nothing beyond the panel
                    // update on the next line.
                    CPRState state = this._CPRDataParaser.Add(data);
                    // The panel is refreshed for every packet, before and regardless of the state
                    // handling.
                    this.CPREvalPanelContent?.UpdateRealtimeItemData(this._CPRDataParaser.CurrentCPRRunState, data);
                    switch (state) {
                        case CPRState.CancelEvent:
                            // Raw depths are in tenths of a millimetre and the interval is in
                            // hundredths of a second. For example, Depth 523 shows as 52.3mm and
                            // CCEventInterval 60 shows as 0.6s.
                            this.ChatPELTAVIAViewPanelContent.Add((string)($"CancelEvent : Cycle {this._CPRDataParaser.CycleCount} 회 /{this._CPRDataParaser.CCRunCount}회:  {this._CPRDataParaser.Depth / 10.0}mm, {this._CPRDataParaser.DepthMax / 10.0}mm. {this._CPRDataParaser.DepthMin / 10.0}mm  Interval: {this._CPRDataParaser.CCEventInterval / 100.0}s Timestamp{this._CPRDataParaser.TimeStamp}s"), Colors.DarkBlue, true);
                            this.MDXItemCommand?.Execute(new CommandParamData() { Guid = this.Guid, CommandParam = "CPRCancel" });
                            break;
                        case CPRState.Debug:
                            this.ChatPELTAVIAViewPanelContent.Add((string)("DebugString :" + this._CPRDataParaser.DebugString), Colors.Red, true);
                            break;
                        case CPRState.AREventReady:
                            this.CPREvalPanelContent?.UpdateModeChange(kind: "ARReady", cycle: this._CPRDataParaser.CycleCount, this._CPRDataParaser.ARRunCount);
                            this.ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, $"인공호흡을 {this._CPRDataParaser.MAXARRunCount}회를 진행에 주세요");
                            // Last() throws on an empty list. That exception ends in the outer
                            // catch, so this state requires at least one eval entry.
                            this.MDXItemCommand?.Execute(new CommandParamData() { Guid = this.Guid, CommandParam = "AREventReady", Data = this._CPRDataParaser.CurrentCPREvalListData.Last() });
                            // Nothing follows this await in the method, so resuming off the UI
                            // thread after ConfigureAwait(false) has no effect here.
                            await Microsoft.Maui.Media.TextToSpeech.Default.SpeakAsync($"인공호흡을 {this._CPRDataParaser.MAXARRunCount}회를 진행에 주세요").ConfigureAwait(false);
                            break;
                        case CPRState.CCTrainingEventReady:
                            this.ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, $"가습압박을 {this._CPRDataParaser.MAXCCRunCount}회를 진행에 주세요");
                            this.MDXItemCommand?.Execute(new CommandParamData() { Guid = this.Guid, CommandParam = "CCEventReady", Data = this._CPRDataParaser.CurrentCPREvalListData.Last() });
                            System.GC.Collect();
                            break;
                        case CPRState.CCEventReady:
                            {
                                // Last() throws on an empty list before the null check runs. The
                                // check only guards against a null element.
                                var ccData = this._CPRDataParaser.CurrentCPREvalListData.Last();
                                if (ccData != null) {
                                    this.CPREvalPanelContent?.UpdateModeChange(kind: "CCReady", cycle: this._CPRDataParaser.CycleCount, this._CPRDataParaser.CCRunCount);
                                    // Prompts are issued only while the cycle count is within
                                    // MaxCycleCount. Past that, only the panel mode changes.
                                    if (this._CPRDataParaser.CycleCount <= this._CPRDataParaser.MaxCycleCount) {
                                        // The two branches differ only in the spoken text. With
                                        // breaths configured, the compression count is announced;
                                        // without breaths, the current cycle number is announced
                                        // instead.
                                        if (this._CPRDataParaser.MAXARRunCount > 0) //인공호흡포함
                            {
                                            this.ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, $"가습압박을 {this._CPRDataParaser.MAXCCRunCount}회를 진행에 주세요");
                                            this.MDXItemCommand?.Execute(new CommandParamData() { Guid = this.Guid, CommandParam = "CCEventReady", Data = this._CPRDataParaser.CurrentCPREvalListData.Last() });
                                            await DravaRen.Helpers.AXIAPIController.SynthesisToSpeakerFromCSAsync($"가습압박을 {this._CPRDataParaser.MAXCCRunCount}회를 진행에 주세요");
                                        }
                                        else {
                                            this.ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, $"가습압박을 {this._CPRDataParaser.MAXCCRunCount}회를 진행에 주세요");
                                            this.MDXItemCommand?.Execute(new CommandParamData() { Guid = this.Guid, CommandParam = "CCEventReady", Data = this._CPRDataParaser.CurrentCPREvalListData.Last() });
                                            await DravaRen.Helpers.AXIAPIController.SynthesisToSpeakerFromCSAsync($"{this._CPRDataParaser.CycleCount}번째 사이클로  가습압박을 진행중입니다.");
                                        }
                                    }
                                }
                            }
                            break;
                        case CPRState.CCEventCompression:
                            {
                                // The first compression of the first cycle marks the start of the
                                // evaluation. The start time is taken in UTC and CPREvalStart is
                                // sent once at that point.
                                if ((this._CPRDataParaser.CycleCount == 1))
                                {
                                    if (this._CPRDataParaser.CCRunCount == 1) {
                                        this._starttime = System.DateTime.UtcNow;
                                        this.MDXItemCommand?.Execute(new CommandParamData() { Guid = this.Guid, CommandParam = "CPREvalStart", Data = this._CPRDataParaser.CurrentCPREvalListData.Last() });
                                        this.CPREvalPanelContent?.UpdateModeChange(kind: "Start", cycle: this._CPRDataParaser.CycleCount, this._CPRDataParaser.CCRunCount);
                                    }
                                }
                                // During compression the current run count is used. The relaxation
                                // branch looks up run count minus one instead.
                                var lastccdata = this._CPRDataParaser.GetLastCCDataOnCycleAndRunCount(this._CPRDataParaser.CycleCount, this._CPRDataParaser.CCRunCount);
                                if (lastccdata != null) {
                                    // Counters and the last eval entry are captured before
                                    // dispatching. The dispatched chart and chat update runs
                                    // later, when the parser may already have moved on.
                                    var cycle = this._CPRDataParaser.CycleCount;
                                    var cccount = this._CPRDataParaser.CCRunCount;
                                    var evaldata = this._CPRDataParaser.CurrentCPREvalListData.Last();
                                    this.CPREvalPanelContent?.UpdateRealtimeData("CC", cycle, cccount, lastccdata);
                                    // The chart and chat views are updated through the application
                                    // dispatcher rather than on the thread that delivered the
                                    // packet.
                                    Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() => {
                                        this.CPREvalTimelineChartContent.Add(this._CPRDataParaser.CurrentCPREvalListData, evaldata);
                                        this.ChatPELTAVIAViewPanelContent.Add("AddEvalData", "CCEventCompression", cycle, cccount, lastccdata, null, this.MDXItemCommand);
                                    });
                                }
                                else {
                                    this.ChatPELTAVIAViewPanelContent.Add((string)($"DebugString Ouput : Cycle {this._CPRDataParaser.CycleCount} 회 /{this._CPRDataParaser.CCRunCount}회"), Colors.Red, true);
                                }
                            }
                            break;
                        case CPRState.CCEventRelaxation:
                            {
                                // A relaxation belongs to the preceding compression. With
                                // CCRunCount 5, for example, the data is read and shown as
                                // compression 4.
                                var lastccdata = this._CPRDataParaser.GetLastCCDataOnCycleAndRunCount(this._CPRDataParaser.CycleCount, this._CPRDataParaser.CCRunCount - 1);
                                if (lastccdata != null) {
                                    var cycle = this._CPRDataParaser.CycleCount;
                                    var cccount = this._CPRDataParaser.CCRunCount;
                                    var evaldata = this._CPRDataParaser.CurrentCPREvalListData.Last();
                                    if (this.IsEvalMode) {
                                        this.CurrentCycle = cycle;
                                        this.CurrentCurrentRunCount = cccount - 1;
                                        OnPropertyChanged("CurrentCycle");
                                        OnPropertyChanged("CurrentCurrentRunCount");
                                        this.CPREvalPanelContent?.UpdateModeChange(kind: "CCReady", cycle: this.CurrentCycle, this.CurrentCurrentRunCount);
                                    }
                                    else {
                                        this.CurrentCycle = cycle;
                                        this.CurrentCurrentRunCount = cccount - 1;
                                        OnPropertyChanged("CurrentCycle");
                                        OnPropertyChanged("CurrentCurrentRunCount");
                                        this.CPREvalPanelContent?.UpdateModeChange(kind: "CCReady", cycle: this.CurrentCycle, this.CurrentCurrentRunCount);
                                    }
                                    // The panel receives run count minus one here, while the chat
                                    // entry below receives the unadjusted count.
                                    this.CPREvalPanelContent?.UpdateRealtimeData("CCR", cycle, cccount - 1, lastccdata);
                                    Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() => {
                                        this.CPREvalTimelineChartContent.Add(this._CPRDataParaser.CurrentCPREvalListData, evaldata);
                                        this.ChatPELTAVIAViewPanelContent.Add("AddEvalData", "CCEventRelaxation", cycle, cccount, lastccdata, null, this.MDXItemCommand);
                                    });
                                    this.MDXItemCommand?.Execute(new CommandParamData() { Guid = this.Guid, CommandParam = "CCEventRelaxation", Data = evaldata });
                                }
                                else {
                                    this.ChatPELTAVIAViewPanelContent.Add((string)($"DebugString Ouput : Cycle {this._CPRDataParaser.CycleCount} 회 /{this._CPRDataParaser.CCRunCount}회"), Colors.Red, true);
                                }
                            }
                            break;

                        case CPRState.AREventInH:
                            {
                                // In evaluation mode, breath data is looked up by cycle and run
                                // count. Otherwise the parser's last breath sequence entry is
                                // used.
                                if (this._CPRDataParaser.IsEvaluationMode) {
                                    var item = this._CPRDataParaser.GetLastARDataOnCycleAndRunCount(this._CPRDataParaser.CycleCount, this._CPRDataParaser.ARRunCount);
                                    if (item != null) {
                                        this.CPREvalPanelContent?.UpdateRealtimeData("AR", this._CPRDataParaser.CycleCount, this._CPRDataParaser.ARRunCount, item);
                                        this.ChatPELTAVIAViewPanelContent.Add("AddEvalData", "AREventInH", this._CPRDataParaser.CycleCount, this._CPRDataParaser.ARRunCount, item, null, this.MDXItemCommand);
                                        this.MDXItemCommand?.Execute(new CommandParamData() { Guid = this.Guid, CommandParam = "AREventInH", Data = this._CPRDataParaser.CurrentCPREvalListData.Last() });
                                    }
                                    else {
                                        this.ChatPELTAVIAViewPanelContent.Add((string)($"DebugString Ouput  AREventInH: Cycle {this._CPRDataParaser.CycleCount} 회 /{this._CPRDataParaser.ARRunCount}회"), Colors.Red, true);
                                    }
                                }
                                else {
                                    var aritem = this._CPRDataParaser.LastARCPRSequenceData;
                                    if (aritem != null) {
                                        this.CPREvalPanelContent?.UpdateRealtimeData("AR", aritem.CycleCount, aritem.ARRunCount, aritem.Data);
                                        // The as-cast yields null if Data is not
                                        // CRPEvalAREventData. The next line then throws, as does
                                        // Last() on an empty List; both end in the outer catch.
                                        var ardata = aritem.Data as CRPEvalAREventData;
                                        this.ChatPELTAVIAViewPanelContent.Add("AddEvalData", "AREventInH", aritem.CycleCount, aritem.ARRunCount, ardata.List.Last(), null, this.MDXItemCommand);
                                        this.MDXItemCommand?.Execute(new CommandParamData() { Guid = this.Guid, CommandParam = "AREventInH", Data = aritem });
                                    }
                                    else {
                                        this.ChatPELTAVIAViewPanelContent.Add((string)($"DebugString Ouput  AREventInH: Cycle {this._CPRDataParaser.CycleCount} 회 /{this._CPRDataParaser.ARRunCount}회"), Colors.Red, true);
                                    }
                                }
                            }
                            break;
                        case CPRState.AREventExH:
                            {
                                if (this._CPRDataParaser.IsEvaluationMode) {
                                    var item2 = this._CPRDataParaser.GetLastARDataOnCycleAndRunCount(this._CPRDataParaser.CycleCount, this._CPRDataParaser.ARRunCount - 1);
                                    // Exhalation is reported with the whole cycle's breath data,
                                    // labelled with run count minus one.
                                    var ardata = this._CPRDataParaser.GetAREventDataOnCycle(this._CPRDataParaser.CycleCount);
                                    if (ardata != null) {
                                        this.ChatPELTAVIAViewPanelContent.Add("AddEvalData", "AREventExH", this._CPRDataParaser.CycleCount, this._CPRDataParaser.ARRunCount - 1, ardata, null, this.MDXItemCommand);
                                        this.MDXItemCommand?.Execute(new CommandParamData() { Guid = this.Guid, CommandParam = "AREventExH", Data = this._CPRDataParaser.CurrentCPREvalListData.Last() });
                                    }
                                    else {
                                        this.ChatPELTAVIAViewPanelContent.Add((string)($"DebugString Ouput  AREventExH: Cycle {this._CPRDataParaser.CycleCount} 회 /{this._CPRDataParaser.ARRunCount}회"), Colors.Red, true);
                                    }
                                    // In evaluation mode the chart is updated on every exhalation,
                                    // even when no breath data was found. Unlike the compression
                                    // cases, this call is not dispatched.
                                    this.CPREvalTimelineChartContent.Add(this._CPRDataParaser.CurrentCPREvalListData, this._CPRDataParaser.CurrentCPREvalListData.LastOrDefault());
                                }
                                else {
                                    var aritem = this._CPRDataParaser.LastARCPRSequenceData;
                                    if (aritem != null) {
                                        var ardata = aritem.Data as CRPEvalAREventData;
                                        this.ChatPELTAVIAViewPanelContent.Add("AddEvalData", "AREventExH", aritem.CycleCount, aritem.ARRunCount - 1, ardata.List.Last(), null, this.MDXItemCommand);
                                        this.MDXItemCommand?.Execute(new CommandParamData() { Guid = this.Guid, CommandParam = "AREventExH", Data = aritem });
                                    }
                                    else {
                                        this.ChatPELTAVIAViewPanelContent.Add((string)($"DebugString Ouput  AREventExH: Cycle {this._CPRDataParaser.CycleCount} 회 /{this._CPRDataParaser.ARRunCount}회"), Colors.Red, true);
                                    }
                                    this.CPREvalPanelContent?.UpdateModeChange(kind: "ARReady", cycle: this._CPRDataParaser.CycleCount, this._CPRDataParaser.ARRunCount);
                                    // aritem can be null here; it is passed to the chart either
                                    // way.
                                    this.CPREvalTimelineChartContent.Add(this._CPRDataParaser.CurrentCPREvalListData, aritem);
                                }
                            }
                            break;

                        case CPRState.Complete:
                            // A chart failure is swallowed so that scoring, storage and speech
                            // still run.
                            try {
                                this.CPREvalTimelineChartContent.Update(this._CPRDataParaser.CurrentCPREvalListData);
                            }
                            catch (System.Exception) {
                            }

                            var sb = new StringBuilder();
                            // The summary format depends on whether breaths are configured. Most
                            // scores are rounded up, while HOT and CCF are rounded to nearest:
                            // 72.4 shows as 73 with Ceiling but as 72 with Round.
                            if (this._CPRDataParaser.MAXARRunCount > 0) {
                                sb.AppendLine($"총평가점수 {(int)System.Math.Ceiling(this._CPRDataParaser.TotalCPRLevel)} 압박점수 {(int)System.Math.Ceiling(this._CPRDataParaser.TotalCCLevel)} 점  인공호흡점수 {(int)System.Math.Ceiling(this._CPRDataParaser.TotalARLevel)} 점 HOT 점수: {(int)System.Math.Round(this._CPRDataParaser.TotalHOTLevel)} 점  CCF 점수 {(int)System.Math.Round(this._CPRDataParaser.TotalCCFLevel)} 점 ");
                            }
                            else {
                                sb.AppendLine($"총평가점수 {(int)System.Math.Ceiling(this._CPRDataParaser.TotalCPRLevel)} 압박점수는 {(System.Math.Ceiling(this._CPRDataParaser.TotalCCCLevel))}점, 이완점수는 {(System.Math.Ceiling(this._CPRDataParaser.TotalCCRLevel))}점, 빈도점수는 {(System.Math.Ceiling(this._CPRDataParaser.TotalCCILevel))}점, 자세점수는 {(System.Math.Ceiling(this._CPRDataParaser.TotalCCPLevel))}점 ");
                            }
                            this.CPREvalPanelContent?.UpdateModeChange(kind: "Complete", cycle: this._CPRDataParaser.CycleCount, this._CPRDataParaser.CCRunCount);
                            this.ChatPELTAVIAViewPanelContent.Add(sb.ToString(), Colors.Red, true);
                            this.CPREvalPanelContent?.CompleteCPRData(this._CPRDataParaser);
                            // Completion is flagged before storage, so the UI shows the evaluation
                            // as complete even if saving fails below.
                            this.IsEvalCompleted = true;
                            OnPropertyChanged("IsEvalCompleted");
                            try {
                                // Storage is awaited first. The summary item below reads
                                // CurrentAICPRDataItemEntity only after it has finished.
                                await this.BuildDataOnStorage(date, file);
                                var item = new DravaRen.Data.DataItem() { Name = "CPRDataP400", Guid = System.Guid.NewGuid().ToString().ToUpper(), Properties = new DravaRen.Data.Properties(), Items = new List<DravaRen.Data.DataItem>() };
                                // The freshly generated Guid is replaced by the entity's partition
                                // key.
                                item.Guid = this.CurrentAICPRDataItemEntity.PartitionKey;
                                item.Properties.Set("RowKey", this.CurrentAICPRDataItemEntity.RowKey);
                                item.Properties.Set("DataGuid", this.Data.Guid);
                                item.Properties.Set("EU", this.EvalUserName);
                                item.Properties.Set("LT", this.Data.Properties.Get("LastTimeestamp") as string);
                                item.Properties.Set("TS", this.Data.Properties.Get("Timeestamp") as string);
                                // Scores are stored as text with one decimal in the current
                                // culture. For example, 87.26 becomes "87.3".
                                item.Properties.Set("TCPR", this._CPRDataParaser.TotalCPRLevel.ToString("0.0"));
                                item.Properties.Set("TCC", this._CPRDataParaser.TotalCCLevel.ToString("0.0"));
                                item.Properties.Set("TCCC", this._CPRDataParaser.TotalCCCLevel.ToString("0.0"));
                                item.Properties.Set("TCCR", this._CPRDataParaser.TotalCCRLevel.ToString("0.0"));
                                item.Properties.Set("TCCI", this._CPRDataParaser.TotalCCILevel.ToString("0.0"));
                                item.Properties.Set("TCCP", this._CPRDataParaser.TotalCCPLevel.ToString("0.0"));
                                item.Properties.Set("TA", this._CPRDataParaser.TotalARLevel.ToString("0.0"));
                                item.Properties.Set("TH", this._CPRDataParaser.TotalHOTLevel.ToString("0.0"));
                                item.Properties.Set("TCCF", this._CPRDataParaser.TotalCCFLevel.ToString("0.0"));
                                this.MDXItemCommand?.Execute(new CommandParamData() { Guid = this.Guid, CommandParam = "CPRComplete", Data = item });
                                await DravaRen.Helpers.AXIAPIController.SynthesisToSpeakerFromCSAsync($"평가가 완료되었습니다.  최종평가점수는 {(System.Math.Ceiling(this._CPRDataParaser.TotalCPRLevel))}점입니다.");
                                // The spoken result follows the same breath/no-breath split as the
                                // text summary.
                                if (this._CPRDataParaser.MAXARRunCount > 0) {
                                    await DravaRen.Helpers.AXIAPIController.SynthesisToSpeakerFromCSAsync($"평가가 완료되었습니다.  최종평가점수는 {(System.Math.Ceiling(this._CPRDataParaser.TotalCPRLevel))}점입니다.");
                                }
                                else {
                                    await DravaRen.Helpers.AXIAPIController.SynthesisToSpeakerFromCSAsync($"압박점수는 {(System.Math.Ceiling(this._CPRDataParaser.TotalCCCLevel))}점, 이완점수는 {(System.Math.Ceiling(this._CPRDataParaser.TotalCCRLevel))}점, 빈도점수는 {(System.Math.Ceiling(this._CPRDataParaser.TotalCCILevel))}점, 자세점수는 {(System.Math.Ceiling(this._CPRDataParaser.TotalCCPLevel))}점입니다.");
                                }
                            }
                            catch (System.Exception ex) {
                                // Failures in storage, the command or speech land here after
                                // IsEvalCompleted is already set.
                                this.ChatPELTAVIAViewPanelContent.Add((string)("Error: " + ex.Message), Colors.Red, true);
                            }
                            break;
                    }
                }
                catch (System.Exception ex) {
                    this.ChatPELTAVIAViewPanelContent.Add((string)("Error: " + ex.Message), Colors.Red, true);
                }
            }
            
            /// <summary>
            ///  Add Realtime Event using event kind and event data object
            /// </summary>
            /// <param name="kind"></param>
            /// <param name="obj"></param>
            public void UpdateRealtimeData(string kind, object obj) {
                // obj must match kind. A mismatched type makes the as-cast return null, and
                // nothing in this method catches the resulting exception.
                if ((kind == "CRPEvalEventData")) {
                    var m = obj as DeviceService.CRPEvalEventData;
                    // Only event kinds 1 to 5 are shown; any other kind is ignored.
                    switch (m.CRPEvalEventDataKind) {
                        case 1:
                            // Times in this event are in units of 100ms. For example, 12 shows as
                            // 1200ms.
                            this.ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"시작 : D{m.CRPEvalEventDataKind}, 횟수: {m.CRPEvalEventDataIndex} 압박시작시간: {(m.CRPEvalEventData1) * 100}ms, HOT:{(m.CRPEvalEventData1) * 100}ms ");
                            break;
                        case 2:
                            // Depth and recoil are shown as raw millimetres. The interval is in
                            // units of 10ms, so 55 shows as 550ms.
                            this.ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"가슴압박 : D{m.CRPEvalEventDataKind}, 횟수: {m.CRPEvalEventDataIndex} 압박깊이: {m.CRPEvalEventData1}mm, 이완높이:{m.CRPEvalEventData2}mm 압박간견:{(m.CRPEvalEventData3) * 10}ms ");
                            break;
                        case 3:
                            this.ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"인공호흡시작/간격 : D{m.CRPEvalEventDataKind}, 횟수: {m.CRPEvalEventDataIndex} 인공호흡시작: {(m.CRPEvalEventData1) * 100}ms, 인공호흡사이:{(m.CRPEvalEventData2) * 100}ms ");
                            break;
                        case 4:
                            // Volume is in units of 10ml and inhalation in units of 10ms. For
                            // example, 50 shows as 500ml.
                            this.ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"인공호흡 : D{m.CRPEvalEventDataKind}, 횟수: {m.CRPEvalEventDataIndex} 인공호흡량: {(m.CRPEvalEventData1) * 10}ml, 흡기:{(m.CRPEvalEventData2) * 10}ms, 호흡:{(m.CRPEvalEventData3) * 100}ms ");
                            break;
                        case 5:
                            this.ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"인공호흡 : D{m.CRPEvalEventDataKind}, 횟수: {m.CRPEvalEventDataIndex} 호기: {(m.CRPEvalEventData1) * 10}ms");
                            break;
                    }
                }
                else if ((kind == "CRPEvalExtTotalCompleteData")) {
                    var m = obj as DeviceService.CRPEvalExtTotalCompleteData;
                    this.ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"CRPEvalExtTotalCompleteData Index = {m.CPREvalLevel}", null, null);
                }
            }
            
            /// <summary>
            /// Records each chest compression packet into the current data item and forwards it to
            /// the panel and chat.
            /// </summary>
            public void UpdateRealtimeData(DeviceService.ChestCompressionEvData data) {
                // A completion packet only sets the flag. No property change is raised, and the
                // packet is not recorded or forwarded.
                if (data.IsCPREvalComplete) {
                    this.IsEvalCompleted = data.IsCPREvalComplete;
                    return;
                }
                // Any packet after a completion starts a new round, so the flag is cleared and the
                // UI is notified.
                if (this.IsEvalCompleted) {
                    this.IsEvalCompleted = false;
                    OnPropertyChanged("IsEvalCompleted");
                }
                this.CPREvalPanelContent?.UpdateRealtimeData(data);
                // Run count 1 begins a new record carrying the device details. Later counts append
                // to that record.
                if (data.CPRRunCount == 1) {
                    this.Data = new DravaRen.Data.DataItem() { Name = "CPRData", Guid = System.Guid.NewGuid().ToString().ToUpper(), Properties = new DravaRen.Data.Properties(), Items = new List<DravaRen.Data.DataItem>() };
                    // Device must be set here; a null Device throws, and nothing in this method
                    // catches it.
                    this.Data.Properties.Set("DeviceID", Device.Id.ToString());
                    this.Data.Properties.Set("DeviceName", Device.Name);
                    // Timestamps use the round-trip "O" format of UTC time.
                    this.Data.Properties.Set("Timeestamp", System.DateTime.UtcNow.ToString("O"));
                    this.Data.Properties.Set("PanelGuid", this.Guid);
                    var item = new DravaRen.Data.DataItem() { Name = "CPRDataEvent", Guid = System.Guid.NewGuid().ToString().ToUpper(), Properties = new DravaRen.Data.Properties(), Items = new List<DravaRen.Data.DataItem>() };
                    item.Properties.Set("DataKind", "ChestCompressionEvData");
                    item.Properties.Set("Timeestamp", System.DateTime.UtcNow.ToString("O"));
                    item.Properties.Set("CPRRunCount", data.CPRRunCount.ToString());
                    item.Properties.Set("CPREvResult", data.CPREvResult.ToString());
                    item.Properties.Set("CPRInterval", data.CPRInterval.ToString());
                    item.Properties.Set("CPRError", data.CPRError.ToString());
                    item.Properties.Set("IsCPRRelaxInsufficent", data.IsCPRRelaxInsufficent.ToString());
                    item.Properties.Set("IsCPRDeptInsufficent", data.IsCPRDeptInsufficent.ToString());
                    item.Properties.Set("IsCPRDeptOverflow", data.IsCPRDeptOverflow.ToString());
                    item.Properties.Set("IsCPRPosturError", data.IsCPRPosturError.ToString());
                    item.Properties.Set("IsCPRIntervalError", data.IsCPRIntervalError.ToString());
                    item.Properties.Set("IsCPRNoactive", data.IsCPRNoactive.ToString());
                    item.Properties.Set("IsCPREvalComplete", data.IsCPREvalComplete.ToString());
                    this.Data.Items.Add(item);
                }
                else {
                    var item = new DravaRen.Data.DataItem() { Name = "CPRDataEvent", Guid = System.Guid.NewGuid().ToString().ToUpper(), Properties = new DravaRen.Data.Properties(), Items = new List<DravaRen.Data.DataItem>() };
                    item.Properties.Set("DataKind", "ChestCompressionEvData");
                    item.Properties.Set("Timeestamp", System.DateTime.UtcNow.ToString("O"));
                    item.Properties.Set("CPRRunCount", data.CPRRunCount.ToString());
                    item.Properties.Set("CPREvResult", data.CPREvResult.ToString());
                    item.Properties.Set("CPRInterval", data.CPRInterval.ToString());
                    item.Properties.Set("CPRError", data.CPRError.ToString());
                    item.Properties.Set("IsCPRRelaxInsufficent", data.IsCPRRelaxInsufficent.ToString());
                    item.Properties.Set("IsCPRDeptInsufficent", data.IsCPRDeptInsufficent.ToString());
                    item.Properties.Set("IsCPRDeptOverflow", data.IsCPRDeptOverflow.ToString());
                    item.Properties.Set("IsCPRPosturError", data.IsCPRPosturError.ToString());
                    item.Properties.Set("IsCPRIntervalError", data.IsCPRIntervalError.ToString());
                    item.Properties.Set("IsCPRNoactive", data.IsCPRNoactive.ToString());
                    item.Properties.Set("IsCPREvalComplete", data.IsCPREvalComplete.ToString());
                    // Until a packet with run count 1 arrives, Data can be null and these events
                    // are dropped.
                    this.Data?.Items.Add(item);
                }

                // The chat receives every packet, including the one that opens a new record.
                this.ChatPELTAVIAViewPanelContent.Add("AddEvalData", "ChestCompressionEvData", data, null, this.MDXItemCommand);
            }
        }
    }
}
