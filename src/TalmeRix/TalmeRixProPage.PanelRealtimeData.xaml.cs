/*
 * Turns each real-time CPR sample into panel updates, chat entries, spoken prompts and outward
 * events for one evaluation panel. UpdateRealtimeData passes the sample to _CPRDataParaser, whose
 * Add call returns a CPRState. The switch then reads the parser's counters (cycle, CC run and AR
 * run counts) and its stored evaluation data to decide what to show. Each branch that reports
 * progress raises RealTimeDataEvent with this panel's Guid and a CommandParam string, so listeners
 * can follow the session. On Complete the scores are summarised, the streamed data is saved
 * through SaveStreamingData, and a DataItem holding the totals is sent out.
 */
using TalmeRix.AXIUI.AXIUIComponents;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using TalmeRix.TableDataEntity.Specific;
using TalmeRix.Views;
using DeviceService;
using DravaRen.Data;
using DravaRen.Helpers;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace TalmeRix;
public partial class TalmeRixProPage
{
    #region CPR PAnel
    public partial class CPREvalPanel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Called once per incoming sample. date and the optional file are used only by
        /// SaveStreamingData on completion. Because the method is async void, it returns to its
        /// caller at the first await that does not finish at once, such as a speech prompt or the
        /// save. The next sample can therefore be processed while this call is still suspended.
        /// Callers cannot await it or see its exceptions, which is why the whole body sits inside a
        /// try/catch.
        /// </summary>
        public async void UpdateRealtimeData(CPRRealTimeData data, DateTime date,string? file = null)
        {
            try
            {
                // Without a parser there is nothing to evaluate, so the sample is dropped and
                // nothing is reported.
                if (_CPRDataParaser == null)
                {
                    return;
                }
                // Add feeds this sample to the parser and returns the state it reached. Everything
                // below reads the parser's properties after this update, so this call must come
                // first.
                var rtn = _CPRDataParaser.Add(data);
                // The live item view is refreshed for every sample, whatever state comes back,
                // before any state-specific handling.
                CPREvalPanelContent?.UpdateRealtimeItemData(_CPRDataParaser.CurrentCPRRunState, data);
                switch (rtn)
                {
                    case CPRState.CancelEvent:
                        {
                            // In this message Depth values are divided by 10 to give millimetres
                            // and the interval by 100 to give seconds. For example, Depth 523
                            // prints as 52.3mm and CCEventInterval 55 prints as 0.55s.
                            ChatPELTAVIAViewPanelContent.Add($"CancelEvent : Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.CCRunCount}회:  {_CPRDataParaser.Depth / 10.0}mm, {_CPRDataParaser.DepthMax / 10.0}mm. {_CPRDataParaser.DepthMin / 10.0}mm  Interval: {_CPRDataParaser.CCEventInterval/100.0}s Timestamp{_CPRDataParaser.TimeStamp}s", Colors.DarkBlue, true);
                            // Listeners can tell what happened only from the CommandParam string,
                            // so names such as "CPRCancel", "AREventReady" and "CCEventReady" form
                            // the contract with subscribers.
                            if (RealTimeDataEvent != null)
                            {
                                RealTimeDataEvent.Invoke(this, new CommandParamData() { Guid = Guid, CommandParam = "CPRCancel" });
                            }
                            break;
                        }
                    case CPRState.Debug:
                        {
                            // A Debug state only writes the parser's DebugString to the chat panel
                            // in red; no event is raised.
                            ChatPELTAVIAViewPanelContent.Add("DebugString :" + _CPRDataParaser.DebugString, Colors.Red, true);
                            break;
                        }
                    case CPRState.AREventReady:
                        {
                            // The mode switch, prompt, event and speech happen only when
                            // MAXARRunCount is above zero. When it is 0, this state produces no
                            // output at all.
                            if (_CPRDataParaser.MAXARRunCount > 0)
                            {
                                CPREvalPanelContent?.UpdateModeChange("ARReady", _CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount);
                                ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, content: $"인공호흡을 {_CPRDataParaser.MAXARRunCount}회를 진행에 주세요");
                                if (RealTimeDataEvent != null)
                                {
                                    // The event carries the newest entry of
                                    // CurrentCPREvalListData, so Last() relies on that list
                                    // holding at least one entry by this point.
                                    RealTimeDataEvent.Invoke(this, new CommandParamData() { Guid = Guid, CommandParam = "AREventReady", Data = _CPRDataParaser.CurrentCPREvalListData.Last() });
                                }

                                // Speech is awaited last, after the chat entry and the event, so
                                // those appear without waiting for the prompt to finish.
                                // ConfigureAwait(false) lets the continuation, which only reaches
                                // break, resume off the UI thread.
                                await TextToSpeech.Default.SpeakAsync($"인공호흡을 {_CPRDataParaser.MAXARRunCount}회를 진행에 주세요").ConfigureAwait(false);
                            }
                            break;
                        }
                    case CPRState.CCTrainingEventReady:
                        {
                            // Unlike CCEventReady, this state posts the prompt and event with no
                            // null, cycle or MAXARRunCount checks and speaks nothing.
                            ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, content: $"가습압박을 {_CPRDataParaser.MAXCCRunCount}회를 진행에 주세요");
                            if (RealTimeDataEvent != null)
                            {
                                RealTimeDataEvent.Invoke(this, new CommandParamData() { Guid = Guid, CommandParam = "CCEventReady", Data = _CPRDataParaser.CurrentCPREvalListData.Last() });
                            }
                            GC.Collect();
                            break;
                        }
                    case CPRState.CCEventReady:
                        {
                            // Nothing in this state is shown unless the newest evaluation entry is
                            // non-null.
                            if (_CPRDataParaser.CurrentCPREvalListData.Last() != null)
                            {
                                // The panel switches to CCReady before the cycle limit is checked,
                                // so this update still happens after CycleCount has passed
                                // MaxCycleCount.
                                CPREvalPanelContent?.UpdateModeChange("CCReady", _CPRDataParaser.CycleCount, _CPRDataParaser.CCRunCount);
                                // Prompts are given only while CycleCount has not passed
                                // MaxCycleCount. With MaxCycleCount 5, for example, cycle 5 still
                                // prompts but cycle 6 does not.
                                if (_CPRDataParaser.CycleCount <= _CPRDataParaser.MaxCycleCount)
                                {
                                    // Both branches post the same chat entry and CCEventReady
                                    // event and differ only in what is spoken. When MAXARRunCount
                                    // is above zero the spoken text includes MAXCCRunCount;
                                    // otherwise it includes the current CycleCount.
                                    if (_CPRDataParaser.MAXARRunCount > 0)
                                    {
                                        ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, content: $"가습압박을 {_CPRDataParaser.MAXCCRunCount}회를 진행에 주세요");
                                        if (RealTimeDataEvent != null)
                                        {
                                            RealTimeDataEvent.Invoke(this, new CommandParamData() { Guid = Guid, CommandParam = "CCEventReady", Data = _CPRDataParaser.CurrentCPREvalListData.Last() });
                                        }
                                        await TextToSpeech.Default.SpeakAsync($"가습압박을 {_CPRDataParaser.MAXCCRunCount}회를 진행에 주세요").ConfigureAwait(false);
                                    }
                                    else
                                    {
                                        ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, content: $"가습압박을 {_CPRDataParaser.MAXCCRunCount}회를 진행에 주세요");
                                        if (RealTimeDataEvent != null)
                                        {
                                            RealTimeDataEvent.Invoke(this, new CommandParamData() { Guid = Guid, CommandParam = "CCEventReady", Data = _CPRDataParaser.CurrentCPREvalListData.Last() });
                                        }
                                        await TextToSpeech.Default.SpeakAsync($"{_CPRDataParaser.CycleCount}번째 사이클로  가습압박을 진행중입니다.").ConfigureAwait(false);
                                    }
                                }
                            }
                            break;
                        }

                    case CPRState.CCEventCompression:
                        {
                            #region Save Realtime data
                            // Only the first CC run of the first cycle marks the start of the
                            // evaluation. It records _starttime in UTC, raises CPREvalStart and
                            // puts the panel into Start mode; later runs in cycle 1 skip this.
                            if (_CPRDataParaser.CycleCount == 1)
                            {
                                if (_CPRDataParaser.CCRunCount == 1)
                                {
                                    _starttime = DateTime.UtcNow;
                                    if (RealTimeDataEvent != null)
                                    {
                                        RealTimeDataEvent.Invoke(this, new CommandParamData() { Guid = Guid, CommandParam = "CPREvalStart", Data = _CPRDataParaser.CurrentCPREvalListData.Last() });
                                    }
                                    CPREvalPanelContent?.UpdateModeChange("Start", _CPRDataParaser.CycleCount, _CPRDataParaser.CCRunCount);
                                }
                            }
                            else
                            {
                                if (_CPRDataParaser.CCRunCount - 1 == 1)
                                {
                                    var aar = _CPRDataParaser.GetLastAREventDataOnCycle(_CPRDataParaser.CycleCount);
                                    if (aar != null)
                                    {
                                        foreach (var a in aar.List)
                                        {
                                        }
                                    }
                                }
                            }
                            // The CC record is looked up by the current cycle and CC run count. A
                            // null result falls through to a red debug line that names that cycle
                            // and run.
                            var lastccdata = _CPRDataParaser.GetLastCCDataOnCycleAndRunCount(_CPRDataParaser.CycleCount, _CPRDataParaser.CCRunCount);
                            if (lastccdata != null)
                            {
                                // Cycle and run count are copied into locals before the dispatch.
                                // The queued delegate then uses this sample's values rather than
                                // whatever the parser holds when the UI thread runs it, after
                                // later samples have moved the counters.
                                int cycle = _CPRDataParaser.CycleCount;
                                int cccount = _CPRDataParaser.CCRunCount;
                                _ = _CPRDataParaser.CurrentCPREvalListData.Last();
                                CPREvalPanelContent?.UpdateRealtimeData("CC", cycle, cccount, lastccdata);
                                void AddCompressionData()
                                {
                                    ChatPELTAVIAViewPanelContent.AddCCData(cycle, cccount, lastccdata);
                                }
                                // AddCCData is posted to the application dispatcher rather than
                                // called directly, so the chat list is changed on the UI thread.
                                // Dispatch returns at once, and the entry appears later.
                                Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(AddCompressionData);
                            }
                            else
                            {
                                ChatPELTAVIAViewPanelContent.Add($"DebugString Ouput : Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.CCRunCount}회", Colors.Red, true);
                            }
                            #endregion
                            break;
                        }
                    case CPRState.CCEventRelaxation:
                        {
                            #region Save Realtime data
                            // A relaxation is matched to the run number before the current one.
                            // With CCRunCount 5, the record for run 4 is fetched, and both the
                            // panel and the chat entry below are labelled 4.
                            var lastccdata = _CPRDataParaser.GetLastCCDataOnCycleAndRunCount(_CPRDataParaser.CycleCount, _CPRDataParaser.CCRunCount-1);
                            if (lastccdata != null)
                            {
                                int cycle = _CPRDataParaser.CycleCount;
                                int cccount = _CPRDataParaser.CCRunCount;
                                var evaldata = _CPRDataParaser.CurrentCPREvalListData.Last();
                                // The panel goes back to CCReady with the current count, while the
                                // relaxation data itself is reported under cccount - 1.
                                CPREvalPanelContent?.UpdateModeChange("CCReady", cycle, cccount);
                                CPREvalPanelContent?.UpdateRealtimeData("CCR", cycle, cccount - 1, lastccdata);
                                void AddRelaxationData()
                                {
                                    // The trailing true makes this AddCCData entry a relaxation
                                    // entry rather than a compression entry.
                                    ChatPELTAVIAViewPanelContent.AddCCData(cycle, cccount-1, lastccdata, true);
                                }
                                Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(AddRelaxationData);
                                if (RealTimeDataEvent != null)
                                {
                                    // evaldata was read before the dispatch, so the event carries
                                    // the evaluation entry as it stood when this sample was
                                    // handled.
                                    RealTimeDataEvent.Invoke(this, new CommandParamData() { Guid = Guid, CommandParam = "CCEventRelaxation", Data = evaldata });
                                }
                            }
                            else
                            {
                                ChatPELTAVIAViewPanelContent.Add($"DebugString Ouput : Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.CCRunCount}회", Colors.Red, true);
                            }
                            break;
                        }
                    #endregion
                    case CPRState.AREventInH:
                        {
                            #region Save Realtime data
                            // The AR data comes from one of two sources. In evaluation mode the
                            // parser is queried by the current cycle and AR run count. Otherwise
                            // the parser's LastARCPRSequenceData record supplies its own cycle,
                            // run count and data.
                            if (_CPRDataParaser.IsEvaluationMode)
                            {
                                var lastardata = _CPRDataParaser.GetLastARDataOnCycleAndRunCount(_CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount);
                                if (lastardata != null)
                                {
                                    CPREvalPanelContent?.UpdateRealtimeData("AR", _CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount, lastardata);
                                    ChatPELTAVIAViewPanelContent.Add("AddEvalData", "AREventInH", _CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount, lastardata, null, MDXItemCommand);
                                    if (RealTimeDataEvent != null)
                                    {
                                        RealTimeDataEvent.Invoke(this, new CommandParamData() { Guid = Guid, CommandParam = "AREventInH", Data = _CPRDataParaser.CurrentCPREvalListData.Last() });
                                    }
                                }
                                else
                                {
                                    ChatPELTAVIAViewPanelContent.Add($"DebugString Ouput  AREventInH: Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.ARRunCount}회", Colors.Red, true);
                                }
                            }
                            else
                            {
                                var evaldata = _CPRDataParaser.LastARCPRSequenceData;
                                if (evaldata != null)
                                {
                                    CPREvalPanelContent?.UpdateRealtimeData("AR", evaldata.CycleCount, evaldata.ARRunCount, evaldata.Data);
                                    // The record's Data is cast with as, and the chat entry uses
                                    // the last item of its List. This path therefore depends on
                                    // Data being a CRPEvalAREventData with a non-empty List.
                                    var or = (evaldata.Data as CRPEvalAREventData);
                                    ChatPELTAVIAViewPanelContent.Add("AddEvalData", "AREventInH", evaldata.CycleCount, evaldata.ARRunCount, or.List.Last(), null, MDXItemCommand);
                                    if (RealTimeDataEvent != null)
                                    {
                                        RealTimeDataEvent.Invoke(this, new CommandParamData() { Guid = Guid, CommandParam = "AREventInH", Data = evaldata });
                                    }
                                }
                                else
                                {
                                    ChatPELTAVIAViewPanelContent.Add($"DebugString Ouput  AREventInH: Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.ARRunCount}회", Colors.Red, true);
                                }
                            }
                            #endregion
                            break;
                        }
                    case CPRState.AREventExH:
                        {
                            #region Save Realtime data
                            if (_CPRDataParaser.IsEvaluationMode)
                            {
                                var lastardata = _CPRDataParaser.GetLastARDataOnCycleAndRunCount(_CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount - 1);
                                // The chat entry carries the whole AR event data of the current
                                // cycle and is labelled ARRunCount - 1, one below the count used
                                // in the AREventInH case. With ARRunCount 2, for example, the
                                // entry is labelled 1.
                                var areventdata = _CPRDataParaser.GetAREventDataOnCycle(_CPRDataParaser.CycleCount);
                                if (areventdata != null)
                                {
                                    ChatPELTAVIAViewPanelContent.Add("AddEvalData", "AREventExH", _CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount - 1, areventdata, null, MDXItemCommand);
                                    if (RealTimeDataEvent != null)
                                    {
                                        RealTimeDataEvent.Invoke(this, new CommandParamData() { Guid = Guid, CommandParam = "AREventExH", Data = _CPRDataParaser.CurrentCPREvalListData.Last() });
                                    }
                                }
                                else
                                {
                                    ChatPELTAVIAViewPanelContent.Add($"DebugString Ouput  AREventExH: Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.ARRunCount}회", Colors.Red, true);
                                }
                                // After every AREventExH in evaluation mode, the timeline chart
                                // gets the whole evaluation list plus its last entry, even when
                                // the AR data was missing. LastOrDefault yields null for an empty
                                // list.
                                CPREvalTimelineChartContent.Add(_CPRDataParaser.CurrentCPREvalListData, _CPRDataParaser.CurrentCPREvalListData.LastOrDefault());
                            }
                            else
                            {
                                var evaldata = _CPRDataParaser.LastARCPRSequenceData;
                                if (evaldata != null)
                                {
                                    var or = (evaldata.Data as CRPEvalAREventData);
                                    // As in the evaluation branch, the label is one below the
                                    // record's own ARRunCount, and the chat entry uses the last
                                    // item of the cast List.
                                    ChatPELTAVIAViewPanelContent.Add("AddEvalData", "AREventExH", evaldata.CycleCount, evaldata.ARRunCount - 1, or.List.Last(), null, MDXItemCommand);
                                    if (RealTimeDataEvent != null)
                                    {
                                        RealTimeDataEvent.Invoke(this, new CommandParamData() { Guid = Guid, CommandParam = "AREventExH", Data = evaldata });
                                    }
                                }
                                else
                                {
                                    ChatPELTAVIAViewPanelContent.Add($"DebugString Ouput  AREventExH: Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.ARRunCount}회", Colors.Red, true);
                                }
                                // Outside evaluation mode the panel is also put back into ARReady
                                // after each AREventExH. The chart receives the sequence record,
                                // which may be null here.
                                CPREvalPanelContent?.UpdateModeChange("ARReady", _CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount);
                                CPREvalTimelineChartContent.Add(_CPRDataParaser.CurrentCPREvalListData, evaldata);
                            }
                            #endregion
                            break;
                        }
                    case CPRState.Complete:
                        {
                            // A long toast opens the completion work, and a matching toast at the
                            // end closes it. The closing toast appears after both try blocks
                            // below, whether or not either of them failed.
                            SystemMessageHelper.ToastMessage("평가가 완료되어 데이터를 분석중입니다.....잠시 기다리세요", CommunityToolkit.Maui.Core.ToastDuration.Long);
                            StringBuilder sb = new StringBuilder();
                            // When MAXARRunCount is above zero, the summary lists the total, CC,
                            // AR, HOT and CCF scores; otherwise it lists the total and the four CC
                            // sub-scores. Math.Ceiling rounds up, so 87.2 becomes 88. HOT and CCF
                            // use Math.Round, which by default rounds halves to even: 86.5 becomes
                            // 86 and 87.5 becomes 88.
                            if (_CPRDataParaser.MAXARRunCount > 0)
                            {
                                sb.AppendLine($"총평가점수 {(int)Math.Ceiling(_CPRDataParaser.TotalCPRLevel)} 압박점수 {(int)Math.Ceiling(_CPRDataParaser.TotalCCLevel)} 점  인공호흡점수 {(int)Math.Ceiling(_CPRDataParaser.TotalARLevel)} 점 HOT 점수: {(int)Math.Round(_CPRDataParaser.TotalHOTLevel)} 점  CCF 점수 {(int)Math.Round(_CPRDataParaser.TotalCCFLevel)} 점 ");
                            }
                            else
                            {
                                sb.AppendLine($"총평가점수 {(int)Math.Ceiling(_CPRDataParaser.TotalCPRLevel)} 압박점수는 {Math.Ceiling(_CPRDataParaser.TotalCCCLevel)}점, 이완점수는 {Math.Ceiling(_CPRDataParaser.TotalCCRLevel)}점, 빈도점수는 {Math.Ceiling(_CPRDataParaser.TotalCCILevel)}점, 자세점수는 {Math.Ceiling(_CPRDataParaser.TotalCCPLevel)}점 ");

                            }
                            try
                            {
                                // IsEvalCompleted is raised by name so that bindings refresh. The
                                // display steps have their own try, so a failure here is shown in
                                // an alert but does not stop the save block below.
                                IsEvalCompleted = true;
                                OnPropertyChanged("IsEvalCompleted");
                                CPREvalPanelContent?.UpdateModeChange("Complete", _CPRDataParaser.CycleCount, _CPRDataParaser.CCRunCount);
                                ChatPELTAVIAViewPanelContent.Add(sb.ToString(), Colors.Red, true);
                                CPREvalPanelContent?.CompleteCPRData(_CPRDataParaser);
                                CPREvalTimelineChartContent.Update(_CPRDataParaser.CurrentCPREvalListData);
                            }
                            catch (Exception ex)
                            {
                                // The alert shows the panel's type name together with the
                                // exception message, inner message and stack trace.
                                await Application.Current.MainPage.DisplayAlert("오류발생", $"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "확인");
                            }

                            try
                            {
                                // The streamed data is saved before the result item is built. An
                                // exception here skips the CPRComplete event and the spoken
                                // summary and goes straight to the alert.
                                await SaveStreamingData(file, date);
                                var dataItem = new DataItem()
                                {
                                    Name = "CPRDataP400",
                                    Guid = System.Guid.NewGuid().ToString().ToUpper(),
                                    Properties = new Properties(),
                                    Items = new List<DataItem>(),
                                };
                                // The random Guid from the initializer is replaced at once by the
                                // partition key of CurrentAICPRDataItemEntity, and that entity's
                                // row key is stored alongside it.
                                dataItem.Guid = CurrentAICPRDataItemEntity.PartitionKey;
                                dataItem.Properties.Set<string>("RowKey", CurrentAICPRDataItemEntity.RowKey);
                                dataItem.Properties.Set<string>("DataGuid", Data.Guid);
                                dataItem.Properties.Set<string>("EU", EvalUserName);
                                // LT and TS are copied from Data's properties; the as cast gives
                                // null whenever the stored value is not a string.
                                dataItem.Properties.Set<string>("LT", (Data.Properties.Get("LastTimeestamp") as string));
                                dataItem.Properties.Set<string>("TS", (Data.Properties.Get("Timeestamp") as string));
                                // Scores are stored as text with one decimal place in the current
                                // culture's format, so 87.24 becomes "87.2". Listeners to
                                // CPRComplete read them under these short keys.
                                dataItem.Properties.Set<string>("TCPR", _CPRDataParaser.TotalCPRLevel.ToString("0.0"));
                                dataItem.Properties.Set<string>("TCC", _CPRDataParaser.TotalCCLevel.ToString("0.0"));
                                dataItem.Properties.Set<string>("TCCC", _CPRDataParaser.TotalCCCLevel.ToString("0.0"));
                                dataItem.Properties.Set<string>("TCCR", _CPRDataParaser.TotalCCRLevel.ToString("0.0"));
                                dataItem.Properties.Set<string>("TCCI", _CPRDataParaser.TotalCCILevel.ToString("0.0"));
                                dataItem.Properties.Set<string>("TCCP", _CPRDataParaser.TotalCCPLevel.ToString("0.0"));
                                dataItem.Properties.Set<string>("TA", _CPRDataParaser.TotalARLevel.ToString("0.0"));
                                dataItem.Properties.Set<string>("TH", _CPRDataParaser.TotalHOTLevel.ToString("0.0"));
                                dataItem.Properties.Set<string>("TCCF", _CPRDataParaser.TotalCCFLevel.ToString("0.0"));
                                if (RealTimeDataEvent != null)
                                {
                                    RealTimeDataEvent.Invoke(this, new CommandParamData() { Guid = Guid, CommandParam = "CPRComplete", Data = dataItem });
                                }
                                // Speech runs in a Task.Run that is not awaited, so the final
                                // toast is not held up by it. The two SpeakAsync calls inside
                                // still run one after the other.
                                if (_CPRDataParaser.MAXARRunCount > 0)
                                {
                                    _ = Task.Run(async () =>
                                    {
                                        await TextToSpeech.Default.SpeakAsync($"평가가 완료되었습니다.  최종평가점수는 {Math.Ceiling(_CPRDataParaser.TotalCPRLevel)}점입니다.").ConfigureAwait(false);
                                        await TextToSpeech.Default.SpeakAsync($"가슴압박점수는 {Math.Ceiling(_CPRDataParaser.TotalCCLevel)}점, 인공호흡점수는 {Math.Ceiling(_CPRDataParaser.TotalARLevel)}점, Hand off 시간점수는 {Math.Ceiling(_CPRDataParaser.TotalHOTLevel)}점입니다. ").ConfigureAwait(false);
                                    });
                                }
                                else
                                {
                                    _ = Task.Run(async () =>
                                    {
                                        await TextToSpeech.Default.SpeakAsync($"평가가 완료되었습니다.  최종평가점수는 {Math.Ceiling(_CPRDataParaser.TotalCPRLevel)}점입니다.").ConfigureAwait(false);
                                        await TextToSpeech.Default.SpeakAsync($"압박점수는 {Math.Ceiling(_CPRDataParaser.TotalCCCLevel)}점, 이완점수는 {Math.Ceiling(_CPRDataParaser.TotalCCRLevel)}점, 빈도점수는 {Math.Ceiling(_CPRDataParaser.TotalCCILevel)}점, 자세점수는 {Math.Ceiling(_CPRDataParaser.TotalCCPLevel)}점입니다.").ConfigureAwait(false);
                                    });
                                }
                            }
                            catch (Exception ex)
                            {
                                await Application.Current.MainPage.DisplayAlert("오류발생", $"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "확인");
                            }

                            SystemMessageHelper.ToastMessage("평가가 완료되어 데이터를 분석을 완료했습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long);

                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // The outer handler writes any exception to the chat panel, and a failure while
                // doing so is swallowed. As a result, no exception leaves this async void method,
                // where it would be raised on the synchronization context with no caller able to
                // catch it.
                try
                {
                    ChatPELTAVIAViewPanelContent.Add($"DebugString :{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", Colors.Red, true);
                }
                catch (Exception)
                {

                }

            }

        }
    }
    #endregion CPR Panel

}
