/*
 * Turns each real-time CPR reading into screen updates, spoken prompts and outgoing events for one
 * evaluation panel. UpdateRealtimeData passes the reading to the shared _CPRDataParaser, which
 * returns a CPRState; the switch on that state reads the parser's counters and stored cycle data
 * to drive the eval panel, chat panel and timeline chart. Most branches raise RealTimeDataEvent
 * with a CommandParam string, so listeners follow the session by those strings. On Complete the
 * scores are summarised, BuildDataOnStorage is awaited, and a DataItem carrying the totals is
 * raised as "CPRComplete". Exceptions from any branch are caught and shown in the chat panel.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.JavaScript;
using System.Text;
using Syncfusion.Maui.TabView;
using Azure.Search.Documents;
using TalmeRix.AXIUI.AXIUIComponents.Device;
using CommunityToolkit.Maui.Core;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using TalmeRix.Managers;
using TalmeRix.Models;
using TalmeRix.Resources.AppData;
using TalmeRix.TableDataEntity.Specific;
using TalmeRix.ViewModels;
using TalmeRix.Views;
using DeviceService;
using DravaRen;
using DravaRen.Data;
using DravaRen.Functions;
using DravaRen.Helpers;
using Newtonsoft.Json;
using Azure.Core;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Media;
using Syncfusion.Maui.DataForm;
using YoutubeExplode.Common;


namespace TalmeRix;

public partial class TalmeRixQuavilorProPage : ContentPage
{
   
    public partial class CPREvalPanel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Because the method is async void, callers cannot await it. A later call can start while
        /// an earlier one is still awaiting speech, an alert or storage, and both calls share the
        /// same parser state. The date and file arguments are used only on Complete, where they go
        /// to BuildDataOnStorage.
        /// </summary>
        public async void UpdateRealtimeData(CPRRealTimeData data,DateTime date,string? file=null)
        {
            
            try
            {

                // With no parser, the reading is dropped without a message, an event or a panel
                // update.
                if (_CPRDataParaser == null)
                {
                    return;
                }

                // Add must run first. Every counter, level and list read below is taken from the
                // parser after this reading has been applied.
                var state=_CPRDataParaser.Add(data);
                // The panel gets the run state and the raw reading for every reading, whatever
                // state Add returned.
                CPREvalPanelContent?.UpdateRealtimeItemData(_CPRDataParaser.CurrentCPRRunState,data);
                switch (state)
                {
                    case CPRState.CancelEvent:
                    // Depth fields are divided by 10 and the interval by 100 to match the mm and s
                    // labels. For example, Depth 523 shows as 52.3mm and CCEventInterval 55 shows
                    // as 0.55s.
                    ChatPELTAVIAViewPanelContent.Add($"CancelEvent : Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.CCRunCount}회:  {((double)_CPRDataParaser.Depth/10.0)}mm, {(double)_CPRDataParaser.DepthMax/10.0}mm. {(double)_CPRDataParaser.DepthMin/10.0}mm  Interval: {(double)_CPRDataParaser.CCEventInterval/100.0}s Timestamp{(double)_CPRDataParaser.TimeStamp}s" , Colors.DarkBlue,true);
                        RealTimeDataEvent?.Invoke(this, new CommandParamData() {Guid = this.Guid, CommandParam="CPRCancel"});
                        break;
                    case CPRState.Debug:
                        ChatPELTAVIAViewPanelContent.Add("DebugString :"+_CPRDataParaser.DebugString, Colors.Red,true);
                        break;
                    case CPRState.AREventReady:
                        // When MAXARRunCount is 0 this state does nothing, so courses without
                        // breaths skip the breath prompt.
                        if (_CPRDataParaser.MAXARRunCount > 0)
                        {
                            CPREvalPanelContent?.UpdateModeChange("ARReady", _CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount);
                            ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, $"인공호흡을 {_CPRDataParaser.MAXARRunCount}회를 진행에 주세요");
                            // Last() throws on an empty CurrentCPREvalListData. The exception is
                            // caught by the outer catch and written to the chat panel, and the
                            // speech below does not run.
                            RealTimeDataEvent?.Invoke(this, new CommandParamData() {Guid = this.Guid, CommandParam="AREventReady",Data=_CPRDataParaser.CurrentCPREvalListData.Last()});
                            // The speech is awaited after the event has been raised.
                            // ConfigureAwait(false) lets the rest of the method continue off the
                            // UI thread, and only break follows.
                            await TextToSpeech.Default.SpeakAsync($"인공호흡을 {_CPRDataParaser.MAXARRunCount}회를 진행에 주세요").ConfigureAwait(false);
                        }
                        break;
                    case CPRState.CCTrainingEventReady:
                        ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, $"가습압박을 {_CPRDataParaser.MAXCCRunCount}회를 진행에 주세요");
                        RealTimeDataEvent?.Invoke(this, new CommandParamData() { Guid = this.Guid, CommandParam="CCEventReady",Data=_CPRDataParaser.CurrentCPREvalListData.Last()});
                        GC.Collect();
                        break;
                    case CPRState.CCEventReady:
                        // The null check only covers a null last element. An empty list still
                        // throws from Last() and ends in the outer catch.
                        if(_CPRDataParaser.CurrentCPREvalListData.Last()!=null)
                        {
                            
                            CPREvalPanelContent?.UpdateModeChange("CCReady", _CPRDataParaser.CycleCount,_CPRDataParaser.CCRunCount);
                            // Past the last cycle only the panel mode changes. For example, with
                            // MaxCycleCount 5 and CycleCount 6, no prompt, event or speech
                            // follows.
                            if(_CPRDataParaser.CycleCount<=_CPRDataParaser.MaxCycleCount)
                            {

                                // Both branches add the same chat message and raise the same
                                // event. They differ only in what is spoken: with breaths the
                                // compression count is repeated, without breaths the current cycle
                                // number is announced.
                                if (_CPRDataParaser.MAXARRunCount > 0)
                                {
                                    ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, $"가습압박을 {_CPRDataParaser.MAXCCRunCount}회를 진행에 주세요");
                                    RealTimeDataEvent?.Invoke(this, new CommandParamData() {Guid = this.Guid, CommandParam="CCEventReady",Data=_CPRDataParaser.CurrentCPREvalListData.Last()});
                                    await TextToSpeech.Default.SpeakAsync($"가습압박을 {_CPRDataParaser.MAXCCRunCount}회를 진행에 주세요").ConfigureAwait(false);
                                }
                                else
                                {
                                    ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, $"가습압박을 {_CPRDataParaser.MAXCCRunCount}회를 진행에 주세요");
                                    RealTimeDataEvent?.Invoke(this, new CommandParamData() {Guid = this.Guid, CommandParam="CCEventReady",Data=_CPRDataParaser.CurrentCPREvalListData.Last()});
                                    await TextToSpeech.Default.SpeakAsync($"{_CPRDataParaser.CycleCount}번째 사이클로  가습압박을 진행중입니다.").ConfigureAwait(false);                                    
                                }                                
                            }                          
                        }                        
                        break;
                    case CPRState.CCEventCompression:
                        // Cycle 1 with CCRunCount 1 marks the first compression of the session. It
                        // records _starttime in UTC, raises CPREvalStart and switches the panel to
                        // Start. Later compressions skip this step.
                        if (_CPRDataParaser.CycleCount.Equals(1))
                        {
                            if (_CPRDataParaser.CCRunCount.Equals(1))
                            {
                                _starttime = DateTime.UtcNow;
                                RealTimeDataEvent?.Invoke(this, new CommandParamData() {Guid = this.Guid, CommandParam="CPREvalStart",Data=_CPRDataParaser.CurrentCPREvalListData.Last()});
                                CPREvalPanelContent?.UpdateModeChange("Start",_CPRDataParaser.CycleCount,_CPRDataParaser.CCRunCount);
                                

                            }
                        }
                        else
                        {
                            if (_CPRDataParaser.CCRunCount-1==1)
                            {
                                var lastardata=_CPRDataParaser.GetLastAREventDataOnCycle(_CPRDataParaser.CycleCount);
                                if (lastardata != null)
                                {
                                    foreach (var item in lastardata.List)
                                    {
                                        
                                    }
                                }                            
                            }                        
                        }
                            
                        // The data is looked up by the current cycle and run count. If nothing is
                        // stored for that pair, the debug message below is shown instead.
                        var lastccdata=_CPRDataParaser.GetLastCCDataOnCycleAndRunCount(_CPRDataParaser.CycleCount, _CPRDataParaser.CCRunCount);
                        if (lastccdata!=null)
                        {
                            // cycle and cccount are copied before Dispatch so the queued lambda
                            // uses this reading's values. The chart call inside still reads
                            // _CPRDataParaser.CCRunCount directly, which may already be newer when
                            // the lambda runs.
                            var cycle=_CPRDataParaser.CycleCount;
                            var cccount=_CPRDataParaser.CCRunCount;
                            var evaldata=_CPRDataParaser.CurrentCPREvalListData.Last();
                            // The "CC" row is updated on the calling thread. The mode change, the
                            // "CCR" row for the previous run and the chart entry are queued on the
                            // UI dispatcher. For example, cccount 7 updates CC row 7 now and CCR
                            // row 6 later.
                            CPREvalPanelContent?.UpdateRealtimeData("CC",cycle,cccount,lastccdata);
                            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
                            {
                                CPREvalPanelContent?.UpdateModeChange("CCReady",cycle,cccount);
                                CPREvalPanelContent?.UpdateRealtimeData("CCR",cycle,cccount-1,lastccdata);
                                CPREvalTimelineChartContent.Add(cycle,cccount,_CPRDataParaser.CCRunCount,_CPRDataParaser.MAXARRunCount);
                            });

                        }
                        else
                        {
                            ChatPELTAVIAViewPanelContent.Add($"DebugString Ouput : Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.CCRunCount}회", Colors.Red,true);
                        }
                        break;
                    case CPRState.CCEventRelaxation:
                        
                        // Relaxation data is looked up one run back. For example, CCRunCount 7
                        // reads run 6, and the panel's "CCR" row below uses the same index.
                        var relaxationccdata=_CPRDataParaser.GetLastCCDataOnCycleAndRunCount(_CPRDataParaser.CycleCount, _CPRDataParaser.CCRunCount-1);
                        if (relaxationccdata != null)
                        {
                            var cycle=_CPRDataParaser.CycleCount;
                            var cccount=_CPRDataParaser.CCRunCount;
                            var evaldata=_CPRDataParaser.CurrentCPREvalListData.Last();
                            
                            // Here the panel is updated directly and only the chart goes through
                            // the dispatcher. The event below can therefore reach listeners before
                            // the chart entry has been added.
                            CPREvalPanelContent?.UpdateModeChange("CCReady",cycle,cccount);
                            CPREvalPanelContent?.UpdateRealtimeData("CCR",cycle,cccount-1,relaxationccdata);
                            
                            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
                            {
                                CPREvalTimelineChartContent.Add(cycle,cccount,_CPRDataParaser.CCRunCount,_CPRDataParaser.MAXARRunCount);
                            });
                            RealTimeDataEvent?.Invoke(this, new CommandParamData() {Guid = this.Guid, CommandParam="CCEventRelaxation",Data=evaldata});
                        }
                        else
                        {
                            ChatPELTAVIAViewPanelContent.Add($"DebugString Ouput : Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.CCRunCount}회", Colors.Red,true);
                        }
                        
                        break;
                    
                    case CPRState.AREventInH:
                        // In evaluation mode the AR data comes from the parser's per-cycle,
                        // per-run lookup. Otherwise LastARCPRSequenceData supplies its own cycle
                        // and run counts, and the event carries that sequence object rather than
                        // the last evaluation item.
                        if (_CPRDataParaser.IsEvaluationMode)
                        {
                            var ardata=_CPRDataParaser.GetLastARDataOnCycleAndRunCount(_CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount);
                            if (ardata != null)
                            {
                                CPREvalPanelContent?.UpdateRealtimeData("AR",_CPRDataParaser.CycleCount,_CPRDataParaser.ARRunCount,ardata);
                                ChatPELTAVIAViewPanelContent.Add("AddEvalData","AREventInH",_CPRDataParaser.CycleCount,_CPRDataParaser.ARRunCount,ardata,null,MDXItemCommand);
                                RealTimeDataEvent?.Invoke(this, new CommandParamData() {Guid = this.Guid, CommandParam="AREventInH",Data=_CPRDataParaser.CurrentCPREvalListData.Last()});
                            }
                            else
                            {
                                ChatPELTAVIAViewPanelContent.Add($"DebugString Ouput  AREventInH: Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.ARRunCount}회", Colors.Red,true);
                            }
                        }
                        else
                        {
                            // The sequence's CycleCount and ARRunCount are used instead of the
                            // parser's current counters, so the panel shows the run the sequence
                            // belongs to.
                            var sequencedata=_CPRDataParaser.LastARCPRSequenceData;
                            if (sequencedata != null)
                            {
                                CPREvalPanelContent?.UpdateRealtimeData("AR",sequencedata.CycleCount,sequencedata.ARRunCount,sequencedata.Data);
                                var evaldata = sequencedata.Data as CRPEvalAREventData;
                                // Only the last entry of the sequence's AR list goes to the chat
                                // panel, while the panel update above got the whole Data object.
                                ChatPELTAVIAViewPanelContent.Add("AddEvalData","AREventInH",sequencedata.CycleCount,sequencedata.ARRunCount,evaldata.List.Last(),null,MDXItemCommand);
                                RealTimeDataEvent?.Invoke(this, new CommandParamData() {Guid = this.Guid, CommandParam="AREventInH",Data=sequencedata});
                            }
                            else
                            {
                                ChatPELTAVIAViewPanelContent.Add($"DebugString Ouput  AREventInH: Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.ARRunCount}회", Colors.Red,true);
                            }
                        }                        
                        break;
                    // Exhalation is reported against ARRunCount - 1. For example, ARRunCount 2 is
                    // shown as run 1.
                    case CPRState.AREventExH:
                        if (_CPRDataParaser.IsEvaluationMode)
                        {
                            _CPRDataParaser.GetLastARDataOnCycleAndRunCount(_CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount-1);

                            // GetAREventDataOnCycle returns the whole cycle's AR data rather than
                            // one run, and that object is what the chat panel receives.
                            var ardata=_CPRDataParaser.GetAREventDataOnCycle(_CPRDataParaser.CycleCount);
                            if (ardata != null)
                            {
                                ChatPELTAVIAViewPanelContent.Add("AddEvalData","AREventExH",_CPRDataParaser.CycleCount,_CPRDataParaser.ARRunCount-1,ardata,null,MDXItemCommand);
                                
                                RealTimeDataEvent?.Invoke(this, new CommandParamData() {Guid = this.Guid, CommandParam="AREventExH",Data=_CPRDataParaser.CurrentCPREvalListData.Last()});
                            }
                            else
                            {
                                ChatPELTAVIAViewPanelContent.Add($"DebugString Ouput  AREventExH: Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.ARRunCount}회", Colors.Red ,true);
                            }
                            // The chart gets the full evaluation list and its last element.
                            // LastOrDefault yields null on an empty list instead of throwing.
                            CPREvalTimelineChartContent.Add(_CPRDataParaser.CurrentCPREvalListData,_CPRDataParaser.CurrentCPREvalListData.LastOrDefault());
                        }
                        else
                        {
                            var sequencedata=_CPRDataParaser.LastARCPRSequenceData;
                            if (sequencedata != null)
                            {
                                var evaldata = sequencedata.Data as CRPEvalAREventData;
                                ChatPELTAVIAViewPanelContent.Add("AddEvalData","AREventExH",sequencedata.CycleCount,sequencedata.ARRunCount-1,evaldata.List.Last(),null,MDXItemCommand);
                                if (RealTimeDataEvent != null) RealTimeDataEvent.Invoke(this, new CommandParamData() {Guid = this.Guid, CommandParam="AREventExH",Data=sequencedata});
                            }
                            else
                            {
                                ChatPELTAVIAViewPanelContent.Add($"DebugString Ouput  AREventExH: Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.ARRunCount}회", Colors.Red ,true);
                            }
                            // Outside evaluation mode the panel is switched back to ARReady after
                            // each exhalation. The chart receives sequencedata even when it is
                            // null.
                            CPREvalPanelContent?.UpdateModeChange("ARReady", _CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount);
                            CPREvalTimelineChartContent.Add(_CPRDataParaser.CurrentCPREvalListData,sequencedata);
                        }
                        break;
                    // With breaths configured, the summary reports total, compression, breath, HOT
                    // and CCF scores; otherwise it reports total plus the four compression
                    // sub-scores. HOT and CCF use Math.Round, which rounds halves to even (86.5
                    // becomes 86), while the others use Ceiling (87.2 becomes 88).
                    case CPRState.Complete:
                        SystemMessageHelper.ToastMessage($"평가가 완료되어 데이터를 분석중입니다.....잠시 기다리세요", ToastDuration.Long, 18);
                        var sbss = new StringBuilder();
                        if (_CPRDataParaser.MAXARRunCount > 0)
                        {
                            sbss.AppendLine($"총평가점수 {(int)Math.Ceiling(_CPRDataParaser.TotalCPRLevel)} 압박점수 {(int)Math.Ceiling(_CPRDataParaser.TotalCCLevel)} 점  인공호흡점수 {(int)Math.Ceiling(_CPRDataParaser.TotalARLevel)} 점 HOT 점수: {(int)Math.Round(_CPRDataParaser.TotalHOTLevel)} 점  CCF 점수 {(int)Math.Round(_CPRDataParaser.TotalCCFLevel)} 점 ");
                        }
                        else
                        {
                            sbss.AppendLine($"총평가점수 {(int)Math.Ceiling(_CPRDataParaser.TotalCPRLevel)} 압박점수는 {Math.Ceiling(_CPRDataParaser.TotalCCCLevel)}점, 이완점수는 {Math.Ceiling(_CPRDataParaser.TotalCCRLevel)}점, 빈도점수는 {Math.Ceiling(_CPRDataParaser.TotalCCILevel)}점, 자세점수는 {Math.Ceiling(_CPRDataParaser.TotalCCPLevel)}점 ");
                        }
                        // The UI step and the storage step are in separate try blocks. A failure
                        // here shows an alert, but saving and the CPRComplete event still run.
                        try
                        {
                            // IsEvalCompleted is set and notified here, so bindings see completion
                            // before the panel and chart are finalised.
                            IsEvalCompleted = true;
                            OnPropertyChanged(nameof(IsEvalCompleted));
                            CPREvalPanelContent?.UpdateModeChange("Complete", _CPRDataParaser.CycleCount, _CPRDataParaser.CCRunCount);
                            ChatPELTAVIAViewPanelContent.Add(sbss.ToString(), Colors.Red, true);
                            CPREvalPanelContent?.CompleteCPRData(_CPRDataParaser);
                            CPREvalTimelineChartContent.Update(_CPRDataParaser.CurrentCPREvalListData);
                        }
                        catch (Exception ex)
                        {
                            await Application.Current.MainPage.DisplayAlert("오류발생", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}",
                                "확인");
                        }
                        try
                        {
                            // Storage is awaited first, and only then is the DataItem built from
                            // CurrentAICPRDataItemEntity and Data. If storage throws, no
                            // CPRComplete event is raised.
                            await this.BuildDataOnStorage(date, file);
                            var dataitem=new DataItem()
                            {
                                Name = "CPRDataP400",
                                Guid = System.Guid.NewGuid().ToString().ToUpper(),
                                Properties = new Properties(),
                                Items = new List<DataItem>()
                            };
                            // The NewGuid value set above is replaced, so the item's Guid is
                            // always the entity's PartitionKey.
                            dataitem.Guid = CurrentAICPRDataItemEntity.PartitionKey;
                            dataitem.Properties.Set("RowKey", CurrentAICPRDataItemEntity.RowKey);
                            dataitem.Properties.Set("DataGuid", this.Data.Guid);
                            dataitem.Properties.Set("EU", this.EvalUserName);
                            // The "as String" casts give null when the stored property is missing
                            // or is not a string.
                            dataitem.Properties.Set("LT", this.Data.Properties.Get("LastTimeestamp") as String);
                            dataitem.Properties.Set("TS", this.Data.Properties.Get("Timeestamp") as String);
                            // Each score is stored as text with one decimal, so 87.24 becomes
                            // "87.2". The format uses the current culture, so the decimal
                            // separator follows the device settings.
                            dataitem.Properties.Set("TCPR", _CPRDataParaser.TotalCPRLevel.ToString("0.0"));
                            dataitem.Properties.Set("TCC", _CPRDataParaser.TotalCCLevel.ToString("0.0"));
                            dataitem.Properties.Set("TCCC", _CPRDataParaser.TotalCCCLevel.ToString("0.0"));
                            dataitem.Properties.Set("TCCR", _CPRDataParaser.TotalCCRLevel.ToString("0.0"));
                            dataitem.Properties.Set("TCCI", _CPRDataParaser.TotalCCILevel.ToString("0.0"));
                            dataitem.Properties.Set("TCCP", _CPRDataParaser.TotalCCPLevel.ToString("0.0"));
                            dataitem.Properties.Set("TA", _CPRDataParaser.TotalARLevel.ToString("0.0"));
                            dataitem.Properties.Set("TH", _CPRDataParaser.TotalHOTLevel.ToString("0.0"));
                            dataitem.Properties.Set("TCCF", _CPRDataParaser.TotalCCFLevel.ToString("0.0"));
              
                            // Listeners receive the DataItem only after BuildDataOnStorage has
                            // completed.
                            if (RealTimeDataEvent != null) RealTimeDataEvent.Invoke(this, new CommandParamData() {Guid = this.Guid, CommandParam="CPRComplete",Data=dataitem});

                            if (_CPRDataParaser.MAXARRunCount > 0)
                            {
                                // The speech runs on a separate task that is not awaited, so the
                                // closing toast appears without waiting for it. Exceptions thrown
                                // inside that task do not reach the catch below.
                                Task.Run(async () =>
                                {
                                    await TextToSpeech.Default.SpeakAsync($"평가가 완료되었습니다.  최종평가점수는 {Math.Ceiling(_CPRDataParaser.TotalCPRLevel)}점입니다.").ConfigureAwait(false);
                                    await TextToSpeech.Default.SpeakAsync($"가슴압박점수는 {Math.Ceiling(_CPRDataParaser.TotalCCLevel)}점, 인공호흡점수는 {Math.Ceiling(_CPRDataParaser.TotalARLevel)}점, Hand off 시간점수는 {Math.Ceiling(_CPRDataParaser.TotalHOTLevel)}점입니다. ").ConfigureAwait(false);
                                });
                            }
                            else
                            {
                                Task.Run(async () =>
                                {
                                    await TextToSpeech.Default.SpeakAsync($"평가가 완료되었습니다.  최종평가점수는 {Math.Ceiling(_CPRDataParaser.TotalCPRLevel)}점입니다.").ConfigureAwait(false);
                                    await TextToSpeech.Default.SpeakAsync($"압박점수는 {Math.Ceiling(_CPRDataParaser.TotalCCCLevel)}점, 이완점수는 {Math.Ceiling(_CPRDataParaser.TotalCCRLevel)}점, 빈도점수는 {Math.Ceiling(_CPRDataParaser.TotalCCILevel)}점, 자세점수는 {Math.Ceiling(_CPRDataParaser.TotalCCPLevel)}점입니다.").ConfigureAwait(false);

                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            await Application.Current.MainPage.DisplayAlert("오류발생", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}",
                                "확인");
                        }
                        // This toast runs after both try blocks, including when either of them
                        // showed an error alert.
                        SystemMessageHelper.ToastMessage($"평가가 완료되어 데이터를 분석을 완료했습니다.", ToastDuration.Long, 18);
                        break;
                        
                }
            }
            catch (Exception ex)
            {   
                // Any exception from the switch is written to the chat panel. The empty inner
                // catch swallows a failure of that write, so nothing is rethrown out of this async
                // void method.
                try
                {
                    ChatPELTAVIAViewPanelContent.Add("DebugString :"+ex.Message+ex.InnerException?.Message+" "+ex.StackTrace, Colors.Red,true);
                }
                catch (Exception)
                {
                }                
            }
        }
    }
}
