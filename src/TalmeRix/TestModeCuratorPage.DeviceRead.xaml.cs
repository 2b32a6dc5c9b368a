/*
 * Handles messages from the device service for the test-mode curator page and turns each one into
 * log lines in chatPELTAVIAViewPanel, chart points and label text. Each message is posted onto the
 * UI thread and dispatched on its Command string. Real-time CPR samples go through
 * _CPRDataParaser, whose returned state decides which summary line to write. The samples then feed
 * two rolling chart lists capped at 200 points. A CPRDeviceStatus message replaces the parser and
 * clears both lists, which starts a fresh session. The other commands only read the incoming data
 * and log it.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using TalmeRix.Views;
using DeviceService;

namespace TalmeRix;

public partial class TestModeCuratorPage : ContentPage
{
    /// <summary>
    /// Each branch casts e.Param to ParserResult and then casts its Data to the type that matches
    /// the Command string.
    /// </summary>
    private void Instance_DeviceRead(object sender, DeviceEventArgs e)
    {
        // All work runs inside a delegate posted to the main thread, including edits to the chart
        // lists and labels. That delegate runs after the handler itself has returned.
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            string command = e.Command;

            // A Command string that matches no case is ignored.
            switch (command)
            {
                case "CRPAckData":
                    {
                        CRPAckData data = (e.Param as ParserResult).Data as CRPAckData;
                        // Acknowledgements use the panel's six-argument Add overload with the
                        // fixed tag "AddTestData", not the colored three-argument form used for
                        // the other log lines.
                        chatPELTAVIAViewPanel.Add("AddTestData", null, $"{data.DeviceName} => Ack: {data.IsAck}", null, null, true);
                        break;
                    }
                case "CPRRealTimeData":
                    {
                        CPRRealTimeData data = (e.Param as ParserResult).Data as CPRRealTimeData;

                        // Add folds the sample into the parser's running state and returns a
                        // CPRState naming the event this sample produced. The running state covers
                        // the cycle count, the run counts, depth, timestamps and stored event
                        // data. Every counter read in the cases below reflects the state after
                        // this call.
                        var state = _CPRDataParaser.Add(data);

                        switch (state)
                        {
                            case CPRState.CancelEvent:
                                {
                                    // Depths are shown in tenths of a millimetre divided by 10.0
                                    // and intervals in hundredths of a second divided by 100.0.
                                    // For example, Depth 523 prints as 52.3mm and CCEventInterval
                                    // 45 prints as 0.45s.
                                    chatPELTAVIAViewPanel.Add($"CancelEvent : Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.CCRunCount}회:  {_CPRDataParaser.Depth / 10.0}mm, {_CPRDataParaser.DepthMax / 10.0}mm. {_CPRDataParaser.DepthMin / 10.0}mm  Interval: {_CPRDataParaser.CCEventInterval / 100.0}s Timestamp{_CPRDataParaser.TimeStamp}s", Colors.DarkBlue, true);
                                }
                                break;

                            case CPRState.Debug:
                                {
                                    chatPELTAVIAViewPanel.Add($"DebugString :{_CPRDataParaser.DebugString}", Colors.Red, true);
                                }
                                break;

                            case CPRState.AREventReady:
                                {
                                    chatPELTAVIAViewPanel.Add($"AREventReady : Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.CCRunCount}회 Timestamp{_CPRDataParaser.TimeStamp}s", Colors.DarkBlue, true);
                                }
                                break;

                            case CPRState.CCEventReady:
                                {
                                    // Looks up the last AR entry recorded for the current cycle;
                                    // when there is none yet, this state logs nothing.
                                    var lastAR = _CPRDataParaser.GetLastARDataOnCycle(_CPRDataParaser.CycleCount);
                                    if (lastAR != null)
                                    {
                                        var ardata = lastAR.Data as CRPEvalAREventData;
                                        // If the entry's Data is not a CRPEvalAREventData, ardata
                                        // is null and the HOT value prints as empty text.
                                        chatPELTAVIAViewPanel.Add($"CCEventReady : Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.CCRunCount}회 HOT: {ardata?.HOT / 100.0}s  Timestamp{_CPRDataParaser.TimeStamp}s", Colors.DarkBlue, true);
                                    }
                                }
                                break;

                            case CPRState.CCEventCompression:
                                {
                                    // On the first cycle only the very first compression prints a
                                    // start marker. On later cycles the previous AR summary prints
                                    // once per cycle.
                                    if (_CPRDataParaser.CycleCount == 1)
                                    {
                                        if (_CPRDataParaser.CCRunCount == 1)
                                        {
                                            chatPELTAVIAViewPanel.Add($"DebugString Ouput : Start.... ", Colors.Red, true);
                                        }
                                    }
                                    else if (_CPRDataParaser.CCRunCount - 1 == 1)
                                    {
                                        // This branch runs on cycle 2 and later when CCRunCount is
                                        // 2, because CCRunCount - 1 == 1. It prints HOT, both
                                        // posture change times, and one line for each breath in
                                        // List.
                                        var ardata = _CPRDataParaser.GetLastAREventDataOnCycle(_CPRDataParaser.CycleCount);

                                        if (ardata != null)
                                        {
                                            chatPELTAVIAViewPanel.Add($"LastAR Data : HOT  {ardata.HOT / 100.0}s  PostureChangeTime1  {ardata.PostureChangeTime1 / 100.0}s PostureChangeTime2  {ardata.PostureChangeTime2 / 100.0}s :Timestamp{_CPRDataParaser.TimeStamp}s", Colors.Red, true);
                                            foreach (var item in ardata.List)
                                            {
                                                chatPELTAVIAViewPanel.Add($"LastAR DataItem : {item.BreathingCapacity}ml   BreathingInHTime  {item.BreathingInHTime / 100.0}s  BreathingExHTime  {item.BreathingExHTime / 100.0} :Timestamp{_CPRDataParaser.TimeStamp}s", Colors.Red, true);

                                            }
                                        }
                                        else
                                        {
                                            chatPELTAVIAViewPanel.Add($"DebugString Ouput : ardata = null", Colors.Red, true);
                                        }
                                    }

                                    // This lookup runs for every compression whatever the branch
                                    // above did, and fetches the entry for this exact cycle and
                                    // run. A missing entry is logged in red with only the
                                    // counters.
                                    var ccData = _CPRDataParaser.GetLastCCDataOnCycleAndRunCount(_CPRDataParaser.CycleCount, _CPRDataParaser.CCRunCount);

                                    if (ccData != null)
                                    {
                                        chatPELTAVIAViewPanel.Add($"CCEventCompression : Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.CCRunCount}회: {ccData.CompressDept / 10.0}mm,  {ccData.RelaxationHeight / 10.0}mm, Interval: {ccData.CompressInterval / 100.0}s  :EvtTimestamp{ccData.EventTimestamp / 100.0}s :Timestamp{_CPRDataParaser.TimeStamp}s", Colors.DarkBlue, true);
                                    }
                                    else
                                    {
                                        chatPELTAVIAViewPanel.Add($"DebugString Ouput : Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.CCRunCount}회", Colors.Red, true);
                                    }
                                }
                                break;

                            case CPRState.AREventInH:
                                {
                                    // Inhalation is looked up and printed against the current
                                    // ARRunCount.
                                    var ardata = _CPRDataParaser.GetLastARDataOnCycleAndRunCount(_CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount);

                                    if (ardata != null)
                                    {
                                        chatPELTAVIAViewPanel.Add($"AREventInH :Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.ARRunCount}회: {ardata.BreathingCapacity}ml {ardata.BreathingInHTime / 100.0}s / {ardata.BreathingExHTime / 100.0}s  Timestamp{_CPRDataParaser.TimeStamp}s", Colors.DarkBlue, true);
                                    }
                                }
                                break;

                            case CPRState.AREventExH:
                                {
                                    // Exhalation looks up run ARRunCount - 1, but the line prints
                                    // ARRunCount. For example, with ARRunCount 3 the line shows 3회
                                    // and carries the data of run 2.
                                    var ardata = _CPRDataParaser.GetLastARDataOnCycleAndRunCount(_CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount - 1);
                                    if (ardata != null)
                                    {
                                        chatPELTAVIAViewPanel.Add($"AREventExH : Cycle {_CPRDataParaser.CycleCount} 회 / {_CPRDataParaser.ARRunCount}회: {ardata.BreathingCapacity}ml {ardata.BreathingInHTime / 100.0}s / {ardata.BreathingExHTime / 100.0}s   Timestamp{_CPRDataParaser.TimeStamp}s", Colors.DarkBlue, true);
                                    }
                                }
                                break;

                            case CPRState.Complete:
                                {
                                    // The totals print as level scores, and the two total times
                                    // are converted from hundredths of a second.
                                    chatPELTAVIAViewPanel.Add($"Complete : Total {_CPRDataParaser.TotalCPRLevel} CC {_CPRDataParaser.TotalCCLevel} 점 AR {_CPRDataParaser.TotalARLevel} 점 HOT {_CPRDataParaser.TotalHOTLevel} 점  CCF {_CPRDataParaser.TotalCCFLevel} 점  CCTime {_CPRDataParaser.TotalComressionTime / 100.0}s HOTTime {_CPRDataParaser.TotalHOTTime / 100.0}s", Colors.Red, true);
                                }
                                break;
                        }


                        // Chart timeline: the new point's Timestamp is the last point's Timestamp
                        // plus the absolute gap between this sample's TimerElasped and the last
                        // point's TimeTag. Example: with a last Timestamp of 1000 and a last
                        // TimeTag of 300, a TimerElasped of 350 or of 250 both give 1050, shown as
                        // Time "10.5". With an empty list both bases are 0, so the first point's
                        // Timestamp equals its TimerElasped.
                        var lastTime = CPRDataList.LastOrDefault() != null ? CPRDataList.LastOrDefault().Timestamp : 0;
                        var lastSenTime = CPRDataList.LastOrDefault() != null ? CPRDataList.LastOrDefault().TimeTag : 0;

                        var timestamp = lastTime + (data.TimerElasped < lastSenTime ? (lastSenTime - data.TimerElasped) : data.TimerElasped - lastSenTime);

                        // PHeight is a fixed 500 when posture is normal and 0 otherwise. This
                        // draws an on/off band on the same series as Depth.
                        var param = new CPRData
                        {
                            TimeTag = data.TimerElasped,
                            Timestamp = timestamp,
                            Time = $"{timestamp / 100.0}",
                            Height = data.Depth,
                            PHeight = data.IsNormalPressurePosture ? 500 : 0,
                        };
                        CPRDataList.Add(param);

                        // Trims the depth series to at most 200 points by dropping the oldest
                        // point after each append.
                        if (CPRDataList.Count > 200)
                        {
                            CPRDataList.RemoveAt(0);
                        }


                        // The breathing capacity point reuses the Time computed above but sets no
                        // TimeTag or Timestamp. The next timeline is therefore always derived from
                        // CPRDataList alone.
                        var param2 = new CPRData
                        {
                            Time = $"{timestamp / 100.0}",
                            Height = data.BreathingCapacity,
                        };
                        CPRBCDataList.Add(param2);

                        // The same 200-point cap applies to the breathing capacity series.
                        if (CPRBCDataList.Count > 200)
                        {
                            CPRBCDataList.RemoveAt(0);
                        }

                        // The live labels show only the latest sample. Depth is converted from
                        // tenths of a millimetre, and breathing capacity is shown as received.
                        ccDepth.Text = $"{data.Depth / 10.0} mm";

                        arBC.Text = $"{data.BreathingCapacity}ml";

                        // The posture label shows one of two fixed texts, chosen by
                        // IsNormalPressurePosture.
                        postureData.Text = data.IsNormalPressurePosture ? "정상" : "오류";
                    }
                    break;
                case "CPRCompleteStatusExtData":
                    {
                        var data = (e.Param as ParserResult).Data as CPRCompleteStatusExtData;
                        // CRPEvalEventDataKind selects the error category; kinds 1 to 3 are
                        // handled and any other value logs nothing. Each set flag adds its label
                        // to the line, while an unset flag interpolates null, which adds no text.
                        var index = data.CRPEvalEventDataKind;

                        switch (index)
                        {
                            case 1:
                                chatPELTAVIAViewPanel.Add($"평가진행상태: 평가진행상태 =  오류종류: 가슴압박, 결과 = {data.CPREvResultLevel} 반복(Cycle)횟수:{data.CRPEvalEventDataCycle} 회수:{data.CRPEvalEventDataIndex} {(data.HasCCRelaxError ? " 이완오류 " : null)}{(data.HasCCDepthInSufficentError ? " 깊이부족 " : null)}{(data.HasCCDepthOverflowError ? " 깊이초과 " : null)}{(data.HasCCPostureError ? " 자세오류 " : null)}{(data.HasCCIntervalError ? " 압박시간부족 " : null)}", Colors.Red, true);
                                break;
                            case 2:
                                chatPELTAVIAViewPanel.Add($"평가진행상태: 평가진행상태 =  오류종류: 인공호흡, 결과 = {data.CPREvResultLevel} 반복(Cycle)횟수:{data.CRPEvalEventDataCycle} 회수:{data.CRPEvalEventDataIndex} {(data.HasARCapacityInsufficentError ? " 인공호흡부족 " : null)}{(data.HasARCapacityOverflowError ? " 인공호흡초과 " : null)}{(data.HasARInHInsufficentError ? " 흡기부족 " : null)}{(data.HasARInHOverflowError ? " 흡기초과 " : null)}{(data.HasARExHInsufficentError ? " 호기부족 " : null)}{(data.HasARExHOverflowError ? " 호기초과 " : null)}{(data.HasARBreathInsufficentError ? " 호흡부족 " : null)}{(data.HasABBreathOverflowError ? " 호흡초과 " : null)}", Colors.Red, true);
                                break;
                            case 3:
                                chatPELTAVIAViewPanel.Add($"평가진행상태: 평가진행상태 =  오류종류: 자세전환, 결과 = {data.CPREvResultLevel} 반복(Cycle)횟수:{data.CRPEvalEventDataCycle} 회수:{data.CRPEvalEventDataIndex} {(data.HasPC1InsufficentError ? " 자세전환1부족 " : null)}{(data.HasPC1OverflowError ? " 자세전환1초과 " : null)}{(data.HasPC2InsufficentError ? " 자세전환2부족 " : null)}{(data.HasPC2OverflowError ? " 자세전환2초과 " : null)}{(data.HasHOTInsufficentError ? " HOT시간부족 " : null)}{(data.HasHOTOverflowError ? " HOT시간초과 " : null)}", Colors.Red, true);
                                break;
                        }
                    }
                    break;
                case "CRPEvalEventData":
                    {
                        var data = (e.Param as ParserResult).Data as CRPEvalEventData;
                        // Kinds 1 to 5 each log a different subset of fields in black, and any
                        // other kind logs nothing. These values are printed as received with ms or
                        // mm labels, without the /10.0 and /100.0 scaling used in the real-time
                        // branch.
                        var index = data.CRPEvalEventDataKind;

                        switch (index)
                        {
                            case 1:
                                chatPELTAVIAViewPanel.Add($"{data.DeviceName}=> 가슴압박 : D{data.CRPEvalEventDataKind}, Cycle:{data.CRPEvalEventDataCycle} 횟수: {data.CRPEvalEventDataIndex} 자세전환2: {data.PostureChangeTime2}ms, HOT:{data.HOT}ms ", Colors.Black, true);
                                break;
                            case 2:
                                chatPELTAVIAViewPanel.Add($"{data.DeviceName}=> 흉부압박중 : D{data.CRPEvalEventDataKind}, Cycle:{data.CRPEvalEventDataCycle} 횟수: {data.CRPEvalEventDataIndex} 압박깊이: {data.CompressDept}mm, 이완높이:{data.RelaxationHeight}mm  압축시간:{data.CompressInterval}ms  자세상태:{data.CompressPostureStatus}", Colors.Black, true);
                                break;
                            case 3:
                                chatPELTAVIAViewPanel.Add($"{data.DeviceName}=> 인공호흡시작 : D{data.CRPEvalEventDataKind}, Cycle:{data.CRPEvalEventDataCycle} 횟수: {data.CRPEvalEventDataIndex} 자세전환1: {data.PostureChangeTime1}ms", Colors.Black, true);
                                break;
                            case 4:
                                chatPELTAVIAViewPanel.Add($"{data.DeviceName}=> 인공호흡 : D{data.CRPEvalEventDataKind}, Cycle:{data.CRPEvalEventDataCycle} 횟수: {data.CRPEvalEventDataIndex} 호흡량: {data.BreathingCapacity}ml 흡기시간: {data.BreathingInHTime}ms 호흡시간: {data.BreathingTime}ms ", Colors.Black, true);
                                break;
                            case 5:
                                chatPELTAVIAViewPanel.Add($"{data.DeviceName}=> 인공호흡중 호기 : D{data.CRPEvalEventDataKind}, Cycle:{data.CRPEvalEventDataCycle} 횟수: {data.CRPEvalEventDataIndex}  호기시간: {data.BreathingExHTime}ms  ", Colors.Black, true);
                                break;
                        }
                    }
                    break;

                case "CRPEvalExtTotalCompleteData":
                    {
                        var data = (e.Param as ParserResult).Data as CRPEvalExtTotalCompleteData;

                        // Logs all final per-item scores in a single red line, without scaling.
                        chatPELTAVIAViewPanel.Add($"항목별최종점수  최종점수:{data.CPREvalLevel} 깊이점수:{data.CPRDeptLevel} 속도점수:{data.CPRSpeedLevel} 이완점수:{data.CPRRelaxLevel} 압박자세:{data.CPRPostureLevel} 인공호흡량:{data.BreathingCapacityLevel} HOT:{data.HOTLevel}", Colors.Red, true);
                    }
                    break;

                case "ChestCompressionEvData":
                    var tt = (e.Param as ParserResult).Data as ChestCompressionEvData;
                    // This message goes only to the trace output and is not shown on the page. It
                    // pairs the page's PointerValueCoount with the device ID, which prints empty
                    // if the cast gave null.
                    System.Diagnostics.Trace.WriteLine($"{$"PointerValueCoount = {PointerValueCoount}"} {tt?.DeviceID}");
                    break;

                case "CRPEvalCompleteData":
                    var ttt = (e.Param as ParserResult).Data;
                    break;


                case "CPRDeviceStatus":
                    var cprDeciveliusmData = (e.Param as ParserResult).Data as CPRDeviceStatus;
                    // A status message starts a fresh session. A new parser discards all cycle and
                    // run counters, and both chart series are emptied. As a result, the next
                    // real-time sample's timeline restarts at 0 plus its TimerElasped.
                    _CPRDataParaser = new CPRDataParaser();
                    CPRDataList.Clear();
                    CPRBCDataList.Clear();
                    // The null-conditional reads let a failed cast still log a line, with empty
                    // fields.
                    chatPELTAVIAViewPanel.Add("AddTestData", null, $"{cprDeciveliusmData?.DeviceName} => 현재상태: {cprDeciveliusmData?.Mode}  실시간:{cprDeciveliusmData?.IsRealtimeMode} 버전:{cprDeciveliusmData?.Version}", null, null, true);

                    // The full status, including CPRCount and the three evaluation mode flags, is
                    // written only to the trace output.
                    System.Diagnostics.Trace.WriteLine($"CPRDeviceStatus: Mode={cprDeciveliusmData?.Mode} Version = {cprDeciveliusmData?.Version} = {cprDeciveliusmData?.CPRCount} IsRealtimeMode = {cprDeciveliusmData?.IsRealtimeMode} IsCPREvalMode =  {cprDeciveliusmData?.IsCPREvalMode} IsCPREvalCompleteMode =  {cprDeciveliusmData?.IsCPREvalCompleteMode}");
                    break;
            }
        });
    }

}
