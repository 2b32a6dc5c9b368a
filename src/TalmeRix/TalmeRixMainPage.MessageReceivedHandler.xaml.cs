/*
 * Takes each parsed device message for the CPR training page, moves the work onto the UI thread,
 * and acts on it according to its Result string. The messages cover reservation lookups, live
 * compression and ventilation events, final result reports, remote commands and device status
 * changes. Live events collect in the shared _cprseqlist, which feeds the timeline chart and the
 * chat panel, and _isEvalStarted decides whether those events are also shown on the chart and in
 * the chat. A CPRComplete message turns the collected run into score properties, per-cycle chart
 * panels and colored levels. It reads either the cloud copy of the data item or the data the
 * device sent, depending on network access. Command and status messages reset or switch the page
 * through the operation-mode setter, tab selections and the video player, and one command sends a
 * reply back over BLE or pub/sub.
 */
using System.Diagnostics;
using System.Text;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using TalmeRix.CloudServices;
using TalmeRix.Models;
using TalmeRix.TableDataEntity.Specific;
using TalmeRix.Views;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Platform;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using DravaRen.Data;
using DravaRen.Helpers;
using Azure.Messaging.WebPubSub.Clients;
using Newtonsoft.Json;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;
using VelleRio.CloudService.General;
using VelleRio.CloudService.General.CloudDataEntity;
using Plugin.BLE.Abstractions.Exceptions;
using TalmeRix.AXIUI.AXIUIComponents.CommonComponents;
using TalmeRix.AXIUI.PELTAVIADocument;
using TalmeRix.AXIUI.AXIUIComponents;
using TalmeRix.Helpers;

namespace TalmeRix;

public partial class TalmeRixMainPage : ContentPage
{

    /// <summary>
    /// Handler for parsed device messages. It returns at once and does all its work in a dispatched
    /// async lambda, so a caller on a background thread never touches controls directly. If result
    /// is null, the first dereference inside the lambda throws, and the outer catch logs it.
    /// </summary>
    void OnMessageReceived(object? sender, DeviceService.ParserResult? result)
    {
        // Dispatch queues the async lambda on the UI thread. The lambda awaits network calls,
        // speech and mode changes, so a later message can start running while an earlier one is
        // paused at an await. The shared fields used here can therefore change between the steps
        // of one case.
        Dispatcher.Dispatch(async () =>
        {
            // Every case runs under this try. Any exception that a case does not catch itself is
            // logged through LogServiceHelper and never reaches the dispatcher. This includes an
            // as cast that yields null and is then dereferenced.
            try
            {
                Trace.WriteLine(result.Result ?? "");

                // Matching on the Result string is exact and case-sensitive. Any string that is
                // not listed falls to the default case and does nothing.
                switch (result.Result)
                {
                    case "WakeUp":
                        // A WakeUp result at this level only moves the operation state to
                        // reservation registration and shows tab 0. Unlike the WakeUp device
                        // command further down, it does not stop the video or clear the evaluation
                        // data.
                        await SetCheckCPROperationMode(CPROperationState.ReservationRegisteration, false);

                        if (kindMethodTab.SelectedIndex != 0)
                            kindMethodTab.SelectedIndex = 0;

                        break;
                    case "UserReservationRequest":
                        {
                            // The payload is taken with as, so a payload of another type gives
                            // null and the whole case is skipped without any message.
                            var param = result.Data as DataItem;
                            if (param != null)
                            {
                                // The empty catch that closes this block swallows failures from
                                // the lookup, the mode change or the speech calls. They are
                                // neither logged by the outer handler nor shown to the user.
                                try
                                {
                                    // An empty or null Guid is ignored and leaves the current
                                    // reservation untouched. Only a non-empty Guid clears it and
                                    // starts a lookup.
                                    if (!string.IsNullOrEmpty(param.Guid))
                                    {
                                        // The reservation is cleared before the lookup. A failed
                                        // lookup, an unhandled status or an exception swallowed
                                        // below therefore leaves no earlier reservation attached
                                        // to the page.
                                        CurrentPELTAVIACuratorReservationDataEntity = null;

                                        // Looks up the reservation using the Guid sent by the
                                        // device. The await yields the UI thread, so other
                                        // dispatched messages may run before the result arrives.
                                        var entity = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorReservationDataEntityByRowkeyAsync(param.Guid);
                                        if (entity != null)
                                        {
                                            // Only Reserved and Complete are handled. Any other
                                            // status leaves
                                            // CurrentPELTAVIACuratorReservationDataEntity null and
                                            // shows nothing.
                                            switch (entity.ReservationStatus)
                                            {
                                                case "Reserved":
                                                    {
                                                        // Later status and command messages test this field
                                                        // to decide whether the visitor holds a reservation.
                                                        // Storing the entity here is what lets them take the
                                                        // reservation paths.
                                                        CurrentPELTAVIACuratorReservationDataEntity = entity;

                                                        // A blank name falls back to a generic Korean label
                                                        // meaning evaluation participant.
                                                        UserName = string.IsNullOrEmpty(entity.Name) ? "평가참여자" : entity.Name;
                                                        // Builds a Korean sentence saying the evaluation is
                                                        // booked on the local date between the start and end
                                                        // times. The hh format is 12-hour with no AM/PM
                                                        // marker, so a local slot from 14:30 to 15:00 shows
                                                        // as 02:30:00 - 03:00:00. The month and weekday
                                                        // names follow the current culture.
                                                        EvalUserInfo = $"{entity.ReservationStartDate.ToLocalTime().Date.ToString("MMMM d, dddd, yyyy")}에 {entity.ReservationStartDate.ToLocalTime().ToString("hh:mm:ss")} - {entity.ReservationEndDate.ToLocalTime().ToString("hh:mm:ss")} 시간에 평가가 예약되었습니다.";

                                                        // Both properties are set by plain assignment, so
                                                        // their bindings refresh only because of these
                                                        // explicit notifications.
                                                        OnPropertyChanged("EvalUserInfo");
                                                        OnPropertyChanged("UserName");

                                                        // The toast confirms in Korean that the named user's
                                                        // reservation was found.
                                                        SystemMessageHelper.ToastMessage($"{UserName}님의 확인의 예약이 확인되었습니다.");

                                                        if (kindMethodTab.SelectedIndex != 0)
                                                            kindMethodTab.SelectedIndex = 0;

                                                        // Once the reservation is confirmed, the page moves
                                                        // straight into the video education state. The
                                                        // second argument here is true, whereas the WakeUp
                                                        // case above passes false.
                                                        await SetCheckCPROperationMode(CPROperationState.VideoEducation, true);
                                                    }

                                                    break;

                                                case "Complete":
                                                    // A completed reservation is only reported. The
                                                    // entity is not kept, so the page stays without a
                                                    // current reservation.
                                                    SystemMessageHelper.ToastMessage("평가가 완료된 예약입니다.");
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            // When no reservation is found, the same Korean
                                            // message is shown as a toast and then spoken,
                                            // followed by a spoken prompt to check the booth
                                            // location and the reservation code.
                                            SystemMessageHelper.ToastMessage("현재 위치의 부스에서 예약코드를 확인할수 없습니다.");

                                            // The two SpeakAsync calls are awaited in turn, so the
                                            // second phrase starts only after the first finishes.
                                            // ConfigureAwait(false) lets the continuation resume
                                            // off the UI thread, and nothing after it in this case
                                            // touches the page.
                                            await TextToSpeech.Default.SpeakAsync("현재 위치의 부스에서 예약코드를 확인할수 없습니다.").ConfigureAwait(false);
                                            await TextToSpeech.Default.SpeakAsync("부스위치와 예약코드를 확인하세요").ConfigureAwait(false);
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                        break;
                    case "ARReady":
                        {
                            // The payload is read but not used. Only the configured breath count
                            // from CurrentCPREnvData goes into the prompt.
                            var message = result.Data;

                            // Most cases create the list lazily because it may still be null when
                            // the first message of a session arrives. The event cases below then
                            // add to it without further checks.
                            if (_cprseqlist == null)
                                _cprseqlist = new List<CPRSequenceData>();

                            // Adds a Korean prompt asking for the configured number of rescue
                            // breaths. If CurrentCPREnvData is null, the null-conditional makes
                            // the count appear as an empty string instead of throwing.
                            chatPELTAVIAViewPanel.Add("AddStartEvalMsg", null, $"인공호흡을 {CurrentCPREnvData?.ARCount}회를 진행에 주세요");
                        }
                        break;
                    case "CCEventReady":
                        {
                            var message = result.Data;

                            if (_cprseqlist == null)
                                _cprseqlist = new List<CPRSequenceData>();

                            // Works like ARReady, but the prompt asks for the configured number of
                            // chest compressions, taken from CCCount.
                            chatPELTAVIAViewPanel.Add("AddStartEvalMsg", null, $"가슴압박을 {CurrentCPREnvData?.CCCount}회를 진행에 주세요");
                        }
                        break;

                    // Starts a fresh run. The sequence list is emptied in place rather than
                    // replaced, so every holder of this list instance sees it cleared.
                    case "CPREvalStart":
                        if (_cprseqlist == null)
                            _cprseqlist = new List<CPRSequenceData>();
                        else
                            _cprseqlist.Clear();

                        // Moves the segmented control to index 1 if it is not already there,
                        // before the chart and chat are reset.
                        if (segmentedControl.SelectedIndex != 1)
                            segmentedControl.SelectedIndex = 1;

                        // The chart and chat are reset after the list is cleared, so neither keeps
                        // showing the previous run.
                        cprEvalTimelineChartViewPanel.Init();
                        chatPELTAVIAViewPanel.Clear();
                        break;

                    case "CCEventCompression":
                        {
                            // Wraps the device record in a CPRSequenceData. If Data is not a
                            // CPRSequenceDataTR, the constructor receives null. A compression
                            // sample is never appended to _cprseqlist; the list stores only the
                            // relaxation records from the case below.
                            CPRSequenceData? cpr = new CPRSequenceData(result.Data as CPRSequenceDataTR);

                            if (_cprseqlist == null)
                                _cprseqlist = new List<CPRSequenceData>();

                            // Only outside an evaluation does the chat get a line for the
                            // compression, tagged with the cycle count and the compression run
                            // count.
                            if (!_isEvalStarted)
                                chatPELTAVIAViewPanel.Add("AddEvalData", "CCEventCompression", cpr.CycleCount, cpr.CCRunCount, cpr.Data, null, MDXContentItemCommand, true);
                        }
                        break;

                    case "CCEventRelaxation":
                        {
                            CPRSequenceData? cpr = new CPRSequenceData(result.Data as CPRSequenceDataTR);

                            if (_cprseqlist == null)
                                _cprseqlist = new List<CPRSequenceData>();
                            // The relaxation record is appended even during an evaluation, so the
                            // list keeps growing while the chart and chat are left untouched.
                            _cprseqlist.Add(cpr);


                            if (!_isEvalStarted)
                            {
                                // The chart receives the whole list plus the newest item. The chat
                                // gets two lines from the same record, one tagged as compression
                                // and one as relaxation, both with the same cycle, run count and
                                // data.
                                cprEvalTimelineChartViewPanel.Add(_cprseqlist, cpr);
                                chatPELTAVIAViewPanel.Add("AddEvalData", "CCEventCompression", cpr.CycleCount, cpr.CCRunCount, cpr.Data, null, MDXContentItemCommand, true);

                                chatPELTAVIAViewPanel.Add("AddEvalData", "CCEventRelaxation", cpr.CycleCount, cpr.CCRunCount, cpr.Data, null, MDXContentItemCommand, true);
                            }

                            // The counters are updated whatever the mode, but the bindings are
                            // notified only in evaluation mode. Outside it, the new values appear
                            // only when something else raises these property names, such as a
                            // status message in mode 0 or 1.
                            CurrentCycle = cpr.CycleCount;
                            CurrentCurrentRunCount = cpr.CCRunCount;

                            if (IsEvalMode)
                            {
                                OnPropertyChanged("CurrentCurrentRunCount");
                                OnPropertyChanged("CurrentCycle");
                            }
                        }
                        break;

                    case "AREventInH":
                        {
                            // Inhalation events already arrive as CPRSequenceData, unlike
                            // compression events, which need wrapping. If the cast fails, time is
                            // null and reading time.Data throws into the outer catch.
                            var time = result.Data as CPRSequenceData;

                            if (_cprseqlist == null)
                                _cprseqlist = new List<CPRSequenceData>();

                            // The chat receives only the last entry of the event log. Last()
                            // throws on an empty list, and the outer catch logs that; a null log
                            // simply passes null to the chat.
                            var Log = time.Data as CRPEvalAREventData;

                            // 평가가 시작되지 않았을 때만 talk 남긴다.
                            if (!_isEvalStarted)
                                chatPELTAVIAViewPanel.Add("AddEvalData", "AREventInH", time.CycleCount, time.ARRunCount, Log?.List.Last(), null, MDXContentItemCommand, true);
                        }
                        break;

                    case "AREventExH":
                        {
                            // Only the exhalation record goes into _cprseqlist and the chart. The
                            // inhalation event above is only written to the chat.
                            var cpr = result.Data as CPRSequenceData;

                            if (_cprseqlist == null)
                                _cprseqlist = new List<CPRSequenceData>();
                            // The record is appended whatever the value of _isEvalStarted, as in
                            // the relaxation case.
                            _cprseqlist.Add(cpr);

                            // 평가가 시작되지 않았을 때만 talk 남긴다.
                            if (!_isEvalStarted)
                            {
                                cprEvalTimelineChartViewPanel.Add(_cprseqlist, cpr);

                                var Log = cpr.Data as CRPEvalAREventData;
                                chatPELTAVIAViewPanel.Add("AddEvalData", "AREventExH", cpr.CycleCount, cpr.ARRunCount, Log?.List.Last(), null, MDXContentItemCommand, true);
                            }
                        }
                        break;
                    case "CPRComplete":
                        {
                            // The device sends a DataItem whose Guid identifies the stored run.
                            // The whole case is skipped while _cprseqlist is still null, that is,
                            // before any earlier message has created it.
                            var data = result.Data as DataItem;

                            if (_cprseqlist != null)
                            {
                                Trace.WriteLine(data.Guid ?? "");

                                // With internet access, the report is rebuilt from the cloud copy
                                // of the run. Otherwise, the data item sent by the device and the
                                // list collected during the session are used, and the two paths
                                // read different property keys.
                                if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                                {
                                    // Azure로 부터 CPR 데이터를 받아온다.
                                    var info = await AICPRCloudServiceManagerV2.Instance.GetAICPRDataItemEntityByDataGuidAsync(data.Guid);

                                    // If no cloud record exists, an alert names the Guid and asks
                                    // the user to contact the administrator. The page state is
                                    // left as it was.
                                    if (info != null)
                                    {
                                        // Downloads the blob named by info.BlobGuid from
                                        // axicprdatacontainer as text. This call, the lookup above
                                        // and the deserialization below sit outside the inner try
                                        // blocks, so their failures reach only the outer catch and
                                        // are logged, not shown.
                                        var txt = await AICPRCloudServiceManagerV2.Instance.DownloadToStringFromContainerAsync(info.BlobGuid, axicprdatacontainer);

                                        // DateParseHandling.None stops Newtonsoft from turning
                                        // date-looking strings into DateTime values. The timestamp
                                        // parsing further down reads these properties as strings
                                        // and parses them itself.
                                        var del = JsonConvert.DeserializeObject<DataItem>(txt, new JsonSerializerSettings()
                                        {
                                            DateParseHandling = DateParseHandling.None
                                        });
                                        // Data now holds the deserialized cloud item, and every
                                        // later read in this branch goes through it. The share
                                        // link still uses the data item sent by the device.
                                        this.Data = del;

                                        try
                                        {
                                            // A fresh parser reads Data. The same parser instance
                                            // then feeds the page timeline chart and the report
                                            // panel, and its CPRSequenceDataList feeds the
                                            // per-cycle charts below.
                                            var parser = new CPREvalDataItemParser();
                                            parser.Parse(Data);

                                            cprEvalTimelineChartViewPanel.Update(parser);

                                            // The report panel is made visible before it is
                                            // filled.
                                            if (!cprEvalReportViewPanel.IsVisible) cprEvalReportViewPanel.IsVisible = true;
                                            cprEvalReportViewPanel.Update(parser);

                                            try
                                            {
                                                // A user name stored as Public is shown as a generic
                                                // Korean label meaning the person being evaluated.
                                                // Otherwise the stored name is used, or null if the
                                                // key is missing.
                                                UserName = Data.Properties.Get("EvalUserName") as string == "Public" ? "평가생" : Data.Properties.Get("EvalUserName") as string;
                                                // A missing timestamp key falls back to the current
                                                // UTC time; if both keys are missing, the duration
                                                // comes out as 00:00. Present values are parsed with
                                                // DateTime.Parse under the current culture, and a
                                                // value that is not a string reaches it as null and
                                                // throws.
                                                var lasttime = Data.Properties.Get("LastTimeestamp") != null ? DateTime.Parse(Data.Properties.Get("LastTimeestamp") as string) : DateTime.UtcNow;
                                                var starttime = Data.Properties.Get("Timeestamp") != null ? DateTime.Parse(Data.Properties.Get("Timeestamp") as string) : DateTime.UtcNow;
                                                TimestampString = starttime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                                                // The mm\:ss format shows only the minutes and
                                                // seconds parts of the span. A start of 10:00:00 and
                                                // a last time of 10:02:35 give 02:35, and a span of
                                                // 1 h 5 min gives 05:00 because hours are not part
                                                // of the format.
                                                DurationString = (lasttime - starttime).ToString(@"mm\:ss");
                                                // The counts are stored as strings. A missing key
                                                // gives 0, while a present value that is not a
                                                // numeric string makes Int32.Parse throw into the
                                                // catch below.
                                                MaxCycleCount = Data.Properties.Get("MaxCycleCount") != null ? Int32.Parse(Data.Properties.Get("MaxCycleCount") as string) : 0;
                                                MAXARRunCount = Data.Properties.Get("MAXARRunCount") != null ? Int32.Parse(Data.Properties.Get("MAXARRunCount") as string) : 0;
                                                MAXCCRunCount = Data.Properties.Get("MAXCCRunCount") != null ? Int32.Parse(Data.Properties.Get("MAXCCRunCount") as string) : 0;


                                                // The list of per-cycle panels is rebuilt from
                                                // scratch each time a run completes.
                                                TimeChartPanelList.Clear();


                                                // Creates one panel per cycle, numbered from 1. With
                                                // MaxCycleCount 3, the loop builds panels for cycles
                                                // 1, 2 and 3, each filled with the parsed records
                                                // whose CycleCount equals that number. Records with
                                                // other cycle numbers, such as 0 or 4, appear in no
                                                // panel.
                                                for (int i = 0; i < MaxCycleCount; i++)
                                                {
                                                    var view = new TimeChartPanel() { Content = new CPREvalTimelineChartViewPanel(), Cycle = i + 1 };

                                                    TimeChartPanelList.Add(view);

                                                    var data1 = new List<CPRSequenceData>();
                                                    foreach (var source in parser.CPRSequenceDataList)
                                                    {
                                                        if (source.CycleCount == i + 1)
                                                        {
                                                            data1.Add(source);
                                                        }
                                                    }

                                                    // Each panel is filled synchronously here, whereas
                                                    // the device path defers each panel update through
                                                    // the dispatcher.
                                                    view.Content.Update(data1);


                                                    Trace.WriteLine($"TimeChartPanelList ={i}");
                                                }


                                                // Any ventilation run selects the full CPR layout,
                                                // and no ventilation runs select the
                                                // compression-only layout. This method only ever
                                                // sets HasAREval to true, so HasAREval keeps its
                                                // previous value when MAXARRunCount is 0.
                                                if (MAXARRunCount > 0)
                                                {
                                                    HasAREval = true;
                                                    IsCCOnlyMode = false;
                                                }
                                                else
                                                {
                                                    IsCCOnlyMode = true;
                                                }

                                                // Each total level is stored as a decimal string and
                                                // rounded up: 72.1 becomes 73 and 72.0 stays 72. A
                                                // missing key passes null to Double.Parse, which
                                                // throws and ends this block, so the colors, link
                                                // and tab change below are skipped.
                                                TotalCPRLevel = (int)Math.Ceiling(Double.Parse(Data.Properties.Get("TotalCPRLevel") as string));
                                                TotalCCLevel = (int)Math.Ceiling(Double.Parse(Data.Properties.Get("TotalCCLevel") as string));
                                                TotalCCCLevel = (int)Math.Ceiling(Double.Parse(Data.Properties.Get("TotalCCCLevel") as string));
                                                TotalCCRLevel = (int)Math.Ceiling(Double.Parse(Data.Properties.Get("TotalCCRLevel") as string));
                                                TotalCCILevel = (int)Math.Ceiling(Double.Parse(Data.Properties.Get("TotalCCILevel") as string));
                                                TotalCCPLevel = (int)Math.Ceiling(Double.Parse(Data.Properties.Get("TotalCCPLevel") as string));
                                                TotalARLevel = (int)Math.Ceiling(Double.Parse(Data.Properties.Get("TotalARLevel") as string));
                                                TotalHOTLevel = (int)Math.Ceiling(Double.Parse(Data.Properties.Get("TotalHOTLevel") as string));
                                                TotalCCFLevel = (int)Math.Ceiling(Double.Parse(Data.Properties.Get("TotalCCFLevel") as string));


                                                // The result list is cleared and refilled in display
                                                // order. Compression-only mode lists four
                                                // compression scores, labeled in Korean as
                                                // compression, relaxation, posture and rate. Full
                                                // mode lists chest compression, rescue breathing,
                                                // HOT and CCF.
                                                CPResultDataList.Clear();
                                                if (IsCCOnlyMode)
                                                {
                                                    CPResultDataList.Add(new CPRResultData() { Kind = "압박점수", Level = TotalCCCLevel });
                                                    CPResultDataList.Add(new CPRResultData() { Kind = "이완점수", Level = TotalCCRLevel });
                                                    CPResultDataList.Add(new CPRResultData() { Kind = "자세점수", Level = TotalCCPLevel });
                                                    CPResultDataList.Add(new CPRResultData() { Kind = "빈도점수", Level = TotalCCILevel });
                                                }
                                                else
                                                {
                                                    CPResultDataList.Add(new CPRResultData() { Kind = "가슴압박", Level = TotalCCLevel });
                                                    CPResultDataList.Add(new CPRResultData() { Kind = "인공호흡", Level = TotalARLevel });
                                                    CPResultDataList.Add(new CPRResultData() { Kind = "HOT", Level = TotalHOTLevel });
                                                    CPResultDataList.Add(new CPRResultData() { Kind = "CCF", Level = TotalCCFLevel });
                                                }

                                                Trace.WriteLine($"TotalCCCLevel = {TotalCCCLevel} TotalCCRLevel = {TotalCCRLevel} TotalCCILevel = {TotalCCILevel} TotalCCPLevel={TotalCCPLevel}");

                                                // The share link takes DataGuid and RowKey from the
                                                // data item sent by the device, not from the cloud
                                                // copy held in Data. Missing keys appear in the link
                                                // as empty strings.
                                                var guid = data.Properties.Get("DataGuid") as string;
                                                var rowkey = data.Properties.Get("RowKey") as string;
                                                WebAppLinkUrl = $"http://www.sharelink.example/ishareadv?guid={guid}&rowkey={rowkey}";

                                                // CuratorShareMicroCode is replaced only by a
                                                // non-blank stored value; otherwise it keeps
                                                // whatever it held before. MicroCodeLink falls back
                                                // to an empty string when CuratorShareMicroCode is
                                                // null.
                                                var localdata = LocalStorageController.Instance.GetCommonDataItem();
                                                if (!string.IsNullOrWhiteSpace(localdata.Properties.Get("CuratorShareMicroCode") as string))
                                                {
                                                    CuratorShareMicroCode = localdata.Properties.Get("CuratorShareMicroCode") as string;
                                                }
                                                MicroCodeLink = CuratorShareMicroCode ?? "";

                                                // The cloud path marks the view as detailed, while
                                                // the device path below sets this flag to false.
                                                IsDetailView = true;

                                                // Each level is colored by a strict comparison with
                                                // EvalPracticeLevel. With a practice level of 80, a
                                                // level of 81 is green and 80 or below is orange.
                                                // CurrentCPREnvData comes from an earlier
                                                // CurrentCPREnvData message; if it is null, this
                                                // dereference throws into the catch.
                                                if (TotalCPRLevel > CurrentCPREnvData.EvalPracticeLevel)
                                                {
                                                    TotalCPRLevelColor = Colors.Green;
                                                }
                                                else
                                                {
                                                    TotalCPRLevelColor = Colors.Orange;
                                                }

                                                if (TotalCCLevel > CurrentCPREnvData.EvalPracticeLevel)
                                                {
                                                    TotalCCLevelColor = Colors.Green;
                                                }
                                                else
                                                {
                                                    TotalCCLevelColor = Colors.Orange;
                                                }

                                                if (TotalARLevel > CurrentCPREnvData.EvalPracticeLevel)
                                                {
                                                    TotalARLevelColor = Colors.Green;
                                                }
                                                else
                                                {
                                                    TotalARLevelColor = Colors.Orange;
                                                }

                                                if (TotalHOTLevel > CurrentCPREnvData.EvalPracticeLevel)
                                                {
                                                    TotalHOTLevelColor = Colors.Green;
                                                }
                                                else
                                                {
                                                    TotalHOTLevelColor = Colors.Orange;
                                                }

                                                if (TotalCCCLevel > CurrentCPREnvData.EvalPracticeLevel)
                                                {
                                                    TotalCCCLevelColor = Colors.Green;
                                                }
                                                else
                                                {
                                                    TotalCCCLevelColor = Colors.Orange;
                                                }


                                                if (TotalCCRLevel > CurrentCPREnvData.EvalPracticeLevel)
                                                {
                                                    TotalCCRLevelColor = Colors.Green;
                                                }
                                                else
                                                {
                                                    TotalCCRLevelColor = Colors.Orange;
                                                }

                                                if (TotalCCPLevel > CurrentCPREnvData.EvalPracticeLevel)
                                                {
                                                    TotalCCPLevelColor = Colors.Green;
                                                }
                                                else
                                                {
                                                    TotalCCPLevelColor = Colors.Orange;
                                                }

                                                if (TotalCCILevel > CurrentCPREnvData.EvalPracticeLevel)
                                                {
                                                    TotalCCILevelColor = Colors.Green;
                                                }
                                                else
                                                {
                                                    TotalCCILevelColor = Colors.Orange;
                                                }

                                                // The derived properties are all set through plain
                                                // assignments, so this list of notifications is what
                                                // refreshes their bindings. A property added above
                                                // stays stale on screen unless its name is also
                                                // raised here.
                                                OnPropertyChanged("IsDetailView");
                                                OnPropertyChanged("WebAppLinkUrl");
                                                OnPropertyChanged("MicroCodeLink");
                                                OnPropertyChanged("UserName");
                                                OnPropertyChanged("MAXCCRunCount");
                                                OnPropertyChanged("MAXARRunCount");
                                                OnPropertyChanged("MaxCycleCount");
                                                OnPropertyChanged("TimestampString");
                                                OnPropertyChanged("DurationString");
                                                OnPropertyChanged("HasAREval");
                                                OnPropertyChanged("TotalCPRLevel");
                                                OnPropertyChanged("TotalCCLevel");
                                                OnPropertyChanged("TotalARLevel");
                                                OnPropertyChanged("TotalHOTLevel");
                                                OnPropertyChanged("TotalCCFLevel");
                                                OnPropertyChanged("TotalCCCLevel");
                                                OnPropertyChanged("TotalCCRLevel");
                                                OnPropertyChanged("TotalCCPLevel");
                                                OnPropertyChanged("TotalCCILevel");
                                                OnPropertyChanged("TotalCPRLevelColor");
                                                OnPropertyChanged("TotalCCLevelColor");
                                                OnPropertyChanged("TotalCCCLevelColor");
                                                OnPropertyChanged("TotalCCRLevelColor");
                                                OnPropertyChanged("TotalCCILevelColor");
                                                OnPropertyChanged("TotalCCPLevelColor");
                                                OnPropertyChanged("TotalARLevelColor");
                                                OnPropertyChanged("TotalHOTLevelColor");
                                                OnPropertyChanged("TotalCCFLevelColor");
                                                OnPropertyChanged("IsCCOnlyMode");

                                                // Selecting tab 2 is the last step, reached only
                                                // when every parse and update above has succeeded.
                                                kindMethodTab.SelectedIndex = 2;
                                            }
                                            catch (Exception exd)
                                            {
                                                // A failure while parsing properties or building the
                                                // panels shows an alert with the page type, the
                                                // message, the inner message and the stack trace.
                                                await Application.Current.MainPage.DisplayAlert("오류발생", $"{this.GetType().Name}= {exd.Message}{exd.InnerException?.Message} {exd.StackTrace}", "확인");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // This catch handles failures from the parser and from
                                            // the chart and report updates. Anything already
                                            // assigned before the failure keeps its new value.
                                            await Application.Current.MainPage.DisplayAlert("오류발생", $"{this.GetType().Name}= {e.Message}{e.InnerException?.Message} {e.StackTrace}", "확인");
                                        }
                                    }
                                    else
                                    {
                                        await Application.Current.MainPage.DisplayAlert("오류발생", $"클라우드에 {data.Guid} 데이터가 존재하지 않습니다. 관리자에게 문의하세요", "확인");
                                    }

                                }
                                else
                                {
                                    try
                                    {
                                        // Without internet, the device's own data item becomes
                                        // Data. It uses short property keys and carries its
                                        // timestamps as values that are cast straight to DateTime.
                                        this.Data = data;

                                        // The page chart is rebuilt from the sequence list
                                        // collected live during this session, not from a parser.
                                        cprEvalTimelineChartViewPanel.Update(_cprseqlist);

                                        // 장비에서 파싱하는 부분
                                        UserName = Data.Properties.Get("EU") as string == "Public" ? "평가생" : Data.Properties.Get("EU") as string;
                                        DateTime lasttime, starttime;

                                        // If LT or TS is missing or is not a boxed DateTime, the
                                        // unboxing cast throws. The catch then shows the data as
                                        // JSON together with the runtime type of TS, and the
                                        // previous timestamp and duration strings remain. If TS
                                        // itself is null, building that alert text throws as well,
                                        // and the catch further below ends the offline handling.
                                        try
                                        {
                                            lasttime = (DateTime)Data.Properties.Get("LT");
                                            starttime = (DateTime)Data.Properties.Get("TS");
                                            TimestampString = starttime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                                            DurationString = (lasttime - starttime).ToString(@"mm\:ss");
                                        }
                                        catch (Exception)
                                        {
                                            await DisplayAlert("", $"{JsonDataController.GetJSONStringFromData(data)}  -- {this.Data.Properties.Get("TS").GetType().ToString()} {this.Data.Properties.Get("TS") as string} {this.Data.Properties.Get("LT") as string}", "OK");
                                        }


                                        // These count keys are named as in the cloud path and
                                        // follow the same parsing rules.
                                        MaxCycleCount = Data.Properties.Get("MaxCycleCount") != null ? Int32.Parse(Data.Properties.Get("MaxCycleCount") as string) : 0;
                                        MAXARRunCount = Data.Properties.Get("MAXARRunCount") != null ? Int32.Parse(Data.Properties.Get("MAXARRunCount") as string) : 0;
                                        MAXCCRunCount = Data.Properties.Get("MAXCCRunCount") != null ? Int32.Parse(Data.Properties.Get("MAXCCRunCount") as string) : 0;


                                        TimeChartPanelList.Clear();


                                        // Each panel's update is queued with Dispatcher.Dispatch,
                                        // so it runs only after this handler yields or finishes.
                                        // The lambda captures the view from its own iteration, but
                                        // it reads _cprseqlist when it runs. A panel is therefore
                                        // filled from whatever the list holds at that later
                                        // moment.
                                        for (int i = 0; i < MaxCycleCount; i++)
                                        {
                                            var view = new TimeChartPanel() { Content = new CPREvalTimelineChartViewPanel(), Cycle = i + 1 };

                                            TimeChartPanelList.Add(view);

                                            Dispatcher.Dispatch(() =>
                                            {
                                                // Passes the whole list together with the panel's
                                                // cycle number, whereas the cloud path passes a list
                                                // that is already filtered by cycle.
                                                view.Content.Update(_cprseqlist, view.Cycle);
                                            });

                                            Trace.WriteLine($"TimeChartPanelList ={i}");
                                        }


                                        if (MAXARRunCount > 0)
                                        {
                                            HasAREval = true;
                                            IsCCOnlyMode = false;
                                        }
                                        else
                                        {
                                            IsCCOnlyMode = true;
                                        }

                                        // The device path reads the same nine totals under shorter
                                        // keys. The round-up rule and the failure behavior match
                                        // the cloud path.
                                        TotalCPRLevel = (int)Math.Ceiling(Double.Parse(Data.Properties.Get("TCPR") as string));
                                        TotalCCLevel = (int)Math.Ceiling(Double.Parse(Data.Properties.Get("TCC") as string));
                                        TotalCCCLevel = (int)Math.Ceiling(Double.Parse(Data.Properties.Get("TCCC") as string));
                                        TotalCCRLevel = (int)Math.Ceiling(Double.Parse(Data.Properties.Get("TCCR") as string));
                                        TotalCCILevel = (int)Math.Ceiling(Double.Parse(Data.Properties.Get("TCCI") as string));
                                        TotalCCPLevel = (int)Math.Ceiling(Double.Parse(Data.Properties.Get("TCCP") as string));
                                        TotalARLevel = (int)Math.Ceiling(Double.Parse(Data.Properties.Get("TA") as string));
                                        TotalHOTLevel = (int)Math.Ceiling(Double.Parse(Data.Properties.Get("TH") as string));
                                        TotalCCFLevel = (int)Math.Ceiling(Double.Parse(Data.Properties.Get("TCCF") as string));


                                        CPResultDataList.Clear();
                                        if (IsCCOnlyMode)
                                        {
                                            CPResultDataList.Add(new CPRResultData() { Kind = "압박점수", Level = TotalCCCLevel });
                                            CPResultDataList.Add(new CPRResultData() { Kind = "이완점수", Level = TotalCCRLevel });
                                            CPResultDataList.Add(new CPRResultData() { Kind = "자세점수", Level = TotalCCPLevel });
                                            CPResultDataList.Add(new CPRResultData() { Kind = "빈도점수", Level = TotalCCILevel });
                                        }
                                        else
                                        {
                                            CPResultDataList.Add(new CPRResultData() { Kind = "가슴압박", Level = TotalCCLevel });
                                            CPResultDataList.Add(new CPRResultData() { Kind = "인공호흡", Level = TotalARLevel });
                                            CPResultDataList.Add(new CPRResultData() { Kind = "HOT", Level = TotalHOTLevel });
                                            CPResultDataList.Add(new CPRResultData() { Kind = "CCF", Level = TotalCCFLevel });
                                        }

                                        // The share link is built from the data item in the same
                                        // way as in the cloud path.
                                        var guid = data.Properties.Get("DataGuid") as string;
                                        var rowkey = data.Properties.Get("RowKey") as string;
                                        WebAppLinkUrl = $"http://www.sharelink.example/ishareadv?guid={guid}&rowkey={rowkey}";

                                        var localdata = LocalStorageController.Instance.GetCommonDataItem();
                                        if (!string.IsNullOrWhiteSpace(localdata.Properties.Get("CuratorShareMicroCode") as string))
                                        {
                                            CuratorShareMicroCode = localdata.Properties.Get("CuratorShareMicroCode") as string;
                                        }
                                        MicroCodeLink = CuratorShareMicroCode ?? "";

                                        // Unlike the cloud path, the report is flagged as not
                                        // detailed. The report panel's visibility is also left
                                        // unchanged here.
                                        IsDetailView = false;

                                        // Applies the same strict greater-than rule against
                                        // EvalPracticeLevel as the cloud path.
                                        if (TotalCPRLevel > CurrentCPREnvData.EvalPracticeLevel)
                                        {
                                            TotalCPRLevelColor = Colors.Green;
                                        }
                                        else
                                        {
                                            TotalCPRLevelColor = Colors.Orange;
                                        }

                                        if (TotalCCLevel > CurrentCPREnvData.EvalPracticeLevel)
                                        {
                                            TotalCCLevelColor = Colors.Green;
                                        }
                                        else
                                        {
                                            TotalCCLevelColor = Colors.Orange;
                                        }

                                        if (TotalARLevel > CurrentCPREnvData.EvalPracticeLevel)
                                        {
                                            TotalARLevelColor = Colors.Green;
                                        }
                                        else
                                        {
                                            TotalARLevelColor = Colors.Orange;
                                        }

                                        if (TotalHOTLevel > CurrentCPREnvData.EvalPracticeLevel)
                                        {
                                            TotalHOTLevelColor = Colors.Green;
                                        }
                                        else
                                        {
                                            TotalHOTLevelColor = Colors.Orange;
                                        }

                                        if (TotalCCCLevel > CurrentCPREnvData.EvalPracticeLevel)
                                        {
                                            TotalCCCLevelColor = Colors.Green;
                                        }
                                        else
                                        {
                                            TotalCCCLevelColor = Colors.Orange;
                                        }


                                        if (TotalCCRLevel > CurrentCPREnvData.EvalPracticeLevel)
                                        {
                                            TotalCCRLevelColor = Colors.Green;
                                        }
                                        else
                                        {
                                            TotalCCRLevelColor = Colors.Orange;
                                        }

                                        if (TotalCCPLevel > CurrentCPREnvData.EvalPracticeLevel)
                                        {
                                            TotalCCPLevelColor = Colors.Green;
                                        }
                                        else
                                        {
                                            TotalCCPLevelColor = Colors.Orange;
                                        }

                                        if (TotalCCILevel > CurrentCPREnvData.EvalPracticeLevel)
                                        {
                                            TotalCCILevelColor = Colors.Green;
                                        }
                                        else
                                        {
                                            TotalCCILevelColor = Colors.Orange;
                                        }

                                        OnPropertyChanged("IsDetailView");
                                        OnPropertyChanged("WebAppLinkUrl");
                                        OnPropertyChanged("MicroCodeLink");
                                        OnPropertyChanged("UserName");
                                        OnPropertyChanged("MAXCCRunCount");
                                        OnPropertyChanged("MAXARRunCount");
                                        OnPropertyChanged("MaxCycleCount");
                                        OnPropertyChanged("TimestampString");
                                        OnPropertyChanged("DurationString");
                                        OnPropertyChanged("HasAREval");
                                        OnPropertyChanged("TotalCPRLevel");
                                        OnPropertyChanged("TotalCCLevel");
                                        OnPropertyChanged("TotalARLevel");
                                        OnPropertyChanged("TotalHOTLevel");
                                        OnPropertyChanged("TotalCCFLevel");
                                        OnPropertyChanged("TotalCCCLevel");
                                        OnPropertyChanged("TotalCCRLevel");
                                        OnPropertyChanged("TotalCCPLevel");
                                        OnPropertyChanged("TotalCCILevel");
                                        OnPropertyChanged("TotalCPRLevelColor");
                                        OnPropertyChanged("TotalCCLevelColor");
                                        OnPropertyChanged("TotalCCCLevelColor");
                                        OnPropertyChanged("TotalCCRLevelColor");
                                        OnPropertyChanged("TotalCCILevelColor");
                                        OnPropertyChanged("TotalCCPLevelColor");
                                        OnPropertyChanged("TotalARLevelColor");
                                        OnPropertyChanged("TotalHOTLevelColor");
                                        OnPropertyChanged("TotalCCFLevelColor");
                                        OnPropertyChanged("IsCCOnlyMode");

                                        // Tab 2 is selected only if every step above has
                                        // succeeded.
                                        kindMethodTab.SelectedIndex = 2;
                                    }
                                    catch (Exception exd)
                                    {
                                        // Errors are traced first and then shown in an alert with
                                        // the full data item as JSON ahead of the exception
                                        // details.
                                        System.Diagnostics.Trace.WriteLine($"{this.GetType().Name}= {exd.Message}{exd.InnerException?.Message} {exd.StackTrace}");

                                        await DisplayAlert("", $"{JsonDataController.GetJSONStringFromData(data)}  -- {this.GetType().Name}= {exd.Message}{exd.InnerException?.Message} {exd.StackTrace}", "OK");
                                    }
                                }

                            }
                        }
                        break;

                    case "CPREvalUserMssageParam":
                        {
                            // Only the AddUser command is acted on; it copies the name and code
                            // sent by the device into the bound properties. A payload of another
                            // type leaves args null, and the trace line then throws into the outer
                            // catch.
                            var args = result.Data as DeviceService.CPREvalUserMssageParam;
                            Trace.WriteLine($"{result.Result} {args.Command}");

                            if (args.Command == "AddUser")
                            {
                                UserName = args.EvalUserNameValue;
                                EvalUserInfo = args.EvalUserCodeValue;

                                OnPropertyChanged("UserName");
                                OnPropertyChanged("EvalUserInfo");
                            }
                        }
                        break;
                    case "CurrentCPREnvData":
                        {
                            // A payload that is not a CPREnvData ends the lambda through return.
                            // That has the same effect as break here, because nothing follows the
                            // switch.
                            var currentcpreenv = result.Data as CPREnvData;
                            if (currentcpreenv == null) return;

                            // Replaces the environment data that the prompts and color thresholds
                            // read, calls Update on the new object, and then notifies the binding.
                            CurrentCPREnvData = currentcpreenv;
                            CurrentCPREnvData?.Update();
                            OnPropertyChanged("CurrentCPREnvData");
                        }
                        break;
                    case "CPRDeviceCommand":
                        {
                            // The command name comes from a CPRDeviceCommand payload. A payload of
                            // another type throws when .Command is read, before the null check; a
                            // null Command ends the handler.
                            var cmd = (result.Data as CPRDeviceCommand).Command;
                            if (cmd == null)
                                return;

                            switch (cmd)
                            {
                                // These commands are accepted but take no action in this handler.
                                case "OpenARVideo":
                                    break;
                                case "OpenCCVideo":
                                    break;
                                case "OpenAEDVideo":
                                    break;
                                case "ChangeCCEvalMode":
                                    break;
                                case "ChangeAREVALMode":
                                    break;
                                case "StartReservation":
                                    break;
                                // StandByMode returns the page to standby. It shows a toast only
                                // when the state actually changes, then switches the state, then
                                // resets the reservation, video, timer and evaluation data, and
                                // finally calls ReplyAck.
                                case "StandByMode":

                                    if (CurrentCPROperationState != CPROperationState.StandBy)
                                    {
                                        SystemMessageHelper.ToastMessage("대기화면으로 이동합니다.");
                                    }


                                    // The mode change is awaited before the reset starts, so the
                                    // reset runs after the state has switched.
                                    await SetCheckCPROperationMode(CPROperationState.StandBy);

                                    try
                                    {
                                        // Stopping the media halts any education video.
                                        // _videoeducationcomplete goes back to false, so a later
                                        // reservation holder must finish the video again before a
                                        // status message moves them on.
                                        mediaElement.Stop();
                                        CurrentPELTAVIACuratorReservationDataEntity = null;
                                        _videoeducationcomplete = false;
                                        kindMethodTab.SelectedIndex = 0;
                                        // The reservation timer is stopped and its visibility flag
                                        // cleared. The flag is set by plain assignment, so it is
                                        // notified explicitly.
                                        StopReservationTimer();
                                        HasReservationTimer = false;
                                        OnPropertyChanged("HasReservationTimer");

                                        UserName = null;
                                        EvalUserInfo = null;

                                        InitEvalResult();

                                        // The sequence list is emptied in place. The segmented
                                        // control then returns to index 0, and the chart and chat
                                        // are reset.
                                        if (_cprseqlist == null)
                                            _cprseqlist = new List<CPRSequenceData>();
                                        else
                                            _cprseqlist.Clear();

                                        if (segmentedControl.SelectedIndex != 0)
                                            segmentedControl.SelectedIndex = 0;

                                        cprEvalTimelineChartViewPanel.Init();
                                        chatPELTAVIAViewPanel.Clear();
                                        OnPropertyChanged("EvalUserInfo");
                                        OnPropertyChanged("UserName");

                                        // ReplyAck is the last step, so the sender is acknowledged
                                        // only when the reset finished without an exception; a
                                        // failure shows an alert instead.
                                        ReplyAck();
                                    }
                                    catch (Exception exd)
                                    {
                                        await DisplayAlert("확인", $"{exd.Message}{exd.InnerException?.Message} {exd.StackTrace}", "확인");
                                    }

                                    break;
                                // This WakeUp command performs the same reset as StandByMode but
                                // targets the reservation registration state. It shows no toast
                                // and also acknowledges at the end.
                                case "WakeUp":
                                    await SetCheckCPROperationMode(CPROperationState.ReservationRegisteration);

                                    if (kindMethodTab.SelectedIndex != 0)
                                        kindMethodTab.SelectedIndex = 0;

                                    try
                                    {
                                        mediaElement.Stop();
                                        CurrentPELTAVIACuratorReservationDataEntity = null;
                                        _videoeducationcomplete = false;
                                        kindMethodTab.SelectedIndex = 0;
                                        StopReservationTimer();
                                        HasReservationTimer = false;
                                        OnPropertyChanged("HasReservationTimer");

                                        UserName = null;
                                        EvalUserInfo = null;

                                        InitEvalResult();

                                        if (_cprseqlist == null)
                                            _cprseqlist = new List<CPRSequenceData>();
                                        else
                                            _cprseqlist.Clear();

                                        if (segmentedControl.SelectedIndex != 0)
                                            segmentedControl.SelectedIndex = 0;

                                        cprEvalTimelineChartViewPanel.Init();
                                        chatPELTAVIAViewPanel.Clear();
                                        OnPropertyChanged("EvalUserInfo");
                                        OnPropertyChanged("UserName");

                                        ReplyAck();
                                    }
                                    catch (Exception exd)
                                    {
                                        await DisplayAlert("확인", $"{exd.Message}{exd.InnerException?.Message} {exd.StackTrace}", "확인");
                                    }

                                    break;
                                // CancelReservation resets the same fields, but without a try
                                // block and without ReplyAck. Here the reset comes first and the
                                // switch to standby is the last step, so an exception during the
                                // reset leaves the state unchanged and is only logged by the outer
                                // catch.
                                case "CancelReservation":

                                    mediaElement.Stop();
                                    CurrentPELTAVIACuratorReservationDataEntity = null;
                                    _videoeducationcomplete = false;
                                    kindMethodTab.SelectedIndex = 0;
                                    StopReservationTimer();
                                    HasReservationTimer = false;
                                    OnPropertyChanged("HasReservationTimer");

                                    UserName = null;
                                    EvalUserInfo = null;

                                    InitEvalResult();

                                    if (_cprseqlist == null)
                                        _cprseqlist = new List<CPRSequenceData>();
                                    else
                                        _cprseqlist.Clear();

                                    if (segmentedControl.SelectedIndex != 0)
                                        segmentedControl.SelectedIndex = 0;

                                    cprEvalTimelineChartViewPanel.Init();
                                    chatPELTAVIAViewPanel.Clear();
                                    OnPropertyChanged("EvalUserInfo");
                                    OnPropertyChanged("UserName");

                                    await SetCheckCPROperationMode(CPROperationState.StandBy);
                                    break;
                                // Self training pauses the video instead of stopping it. It opens
                                // tab 1 and segmented index 1 and clears the evaluation data.
                                case "CPRSelfTraining":

                                    if (_cprseqlist == null)
                                        _cprseqlist = new List<CPRSequenceData>();
                                    else
                                        _cprseqlist.Clear();

                                    if (segmentedControl.SelectedIndex != 1)
                                        segmentedControl.SelectedIndex = 1;
                                    if (kindMethodTab.SelectedIndex != 1)
                                        kindMethodTab.SelectedIndex = 1;

                                    mediaElement.Pause();
                                    cprEvalTimelineChartViewPanel.Init();
                                    chatPELTAVIAViewPanel.Clear();

                                    InitEvalResult();
                                    if (CurrentPELTAVIACuratorReservationDataEntity != null)//예약방문자는 예약교육가 완료되었으므로.
                                        _videoeducationcomplete = true;

                                    // The switch to self training is the last step, after the data
                                    // has been reset.
                                    await SetCheckCPROperationMode(CPROperationState.SelfTranining);
                                    break;
                                // OpenVideoEducation switches to the video education state, resets
                                // the evaluation data, and plays the selected entry of _videolist
                                // from the app data directory. Both the inner and the outer catch
                                // only log, so any failure leaves the video unplayed and shows no
                                // message.
                                case "OpenVideoEducation":
                                    try
                                    {
                                        await SetCheckCPROperationMode(CPROperationState.VideoEducation);

                                        try
                                        {
                                            if (kindMethodTab.SelectedIndex != 0)
                                                kindMethodTab.SelectedIndex = 0;

                                            if (_cprseqlist == null)
                                                _cprseqlist = new List<CPRSequenceData>();
                                            else
                                                _cprseqlist.Clear();

                                            cprEvalTimelineChartViewPanel.Init();
                                            chatPELTAVIAViewPanel.Clear();
                                            InitEvalResult();

                                            // The play index is set to 0 before SetVideoIndex
                                            // runs, and the file name is then read at whatever
                                            // index results. An index outside _videolist throws
                                            // and is logged.
                                            _videoplayIndex = 0;

                                            SetVideoIndex();
                                            var playvideoname = _videolist[_videoplayIndex];

                                            // Videos are looked up by name under
                                            // FileSystem.AppDataDirectory. A missing file produces
                                            // an alert naming it, but the toast announcing that
                                            // viewing has started is still shown.
                                            if (File.Exists(Path.Combine(FileSystem.AppDataDirectory, playvideoname)))
                                            {
                                                mediaElement.Source = MediaSource.FromFile(Path.Combine(FileSystem.AppDataDirectory, playvideoname));
                                                mediaElement.Play();
                                            }
                                            else
                                            {
                                                await DisplayAlert("확인", $"{playvideoname} 동영상이 존재하지 않습니다. 관리자에게 문의하세요", "확인");
                                            }

                                            SystemMessageHelper.ToastMessage("비디오 시청이 시작되었습니다.");
                                        }
                                        catch (Exception exd)
                                        {
                                            LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, $"{exd.Message}{exd.InnerException?.Message} {exd.StackTrace}");
                                        }
                                    }
                                    catch (Exception exd)
                                    {
                                        LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, $"{exd.Message}{exd.InnerException?.Message} {exd.StackTrace}");
                                    }
                                    break;
                                // StartVideEducation restarts the playlist and marks the video as
                                // not yet watched. It does not change the operation state or clear
                                // the evaluation data, and it skips a missing file without any
                                // message.
                                case "StartVideEducation":
                                    try
                                    {
                                        if (kindMethodTab.SelectedIndex != 0)
                                            kindMethodTab.SelectedIndex = 0;

                                        _videoplayIndex = 0;
                                        _videoeducationcomplete = false;

                                        SetVideoIndex();
                                        var playvideoname = _videolist[_videoplayIndex];

                                        if (File.Exists(Path.Combine(FileSystem.AppDataDirectory, playvideoname)))
                                        {
                                            mediaElement.Source = MediaSource.FromFile(Path.Combine(FileSystem.AppDataDirectory, playvideoname));
                                            mediaElement.Play();
                                        }
                                    }
                                    catch (Exception exd)
                                    {
                                        LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, $"{exd.Message}{exd.InnerException?.Message} {exd.StackTrace}");
                                    }

                                    break;

                                // CompleteReservationEval drops the reservation, clears the timer,
                                // announces completion with the current user name, and switches to
                                // the complete state. Only after that does it clear the user name
                                // and info, so the toast still includes the name.
                                case "CompleteReservationEval":

                                    CurrentPELTAVIACuratorReservationDataEntity = null;
                                    _videoeducationcomplete = false;
                                    kindMethodTab.SelectedIndex = 0;
                                    StopReservationTimer();
                                    HasReservationTimer = false;
                                    OnPropertyChanged("HasReservationTimer");

                                    SystemMessageHelper.ToastMessage($"{UserName}님의 확인의 평가가 완료되었습니다.");


                                    await SetCheckCPROperationMode(CPROperationState.Complete);


                                    UserName = null;
                                    EvalUserInfo = null;
                                    OnPropertyChanged("EvalUserInfo");
                                    OnPropertyChanged("UserName");

                                    break;
                                // SkipVideoEducation stops and unloads the video, marks it as
                                // watched, switches to self training on tab 1, and tells the other
                                // side that video education is complete. Any failure here is
                                // swallowed without logging.
                                case "SkipVideoEducation":

                                    try
                                    {
                                        _videoplayIndex = 0;

                                        mediaElement.Stop();
                                        mediaElement.Source = null;

                                        SetVideoIndex();

                                        _videoeducationcomplete = true;

                                        await SetCheckCPROperationMode(CPROperationState.SelfTranining);

                                        kindMethodTab.SelectedIndex = 1;
                                        // The reply uses the same ParserResult shape this handler
                                        // consumes: Result CPRDeviceCommand with Command
                                        // VideoEducationComplete, serialized to JSON.
                                        var del = new CPRDeviceCommand() { Command = "VideoEducationComplete" };

                                        var data = new DeviceService.ParserResult() { Result = "CPRDeviceCommand", Data = del };
                                        // The reply goes over the BLE server when that link is up,
                                        // encoded with Encoding.Default. Otherwise it is sent
                                        // through pub/sub to CuratorShareMicroCode.
                                        if (_isServiceBLEConnected)
                                        {
                                            DependencyService.Get<IBLEServerService>().Send(Encoding.Default.GetBytes(JSONDataController.GetJSONStringFromData(data)));
                                        }
                                        else
                                        {
                                            MicroPlatformPubSub.Instance.SendTo(CuratorShareMicroCode, JSONDataController.GetJSONStringFromData(data));
                                        }

                                        // Forces a full garbage collection after the video source
                                        // has been released and the reply sent.
                                        GC.Collect();
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    break;

                                default:
                                    break;
                            }
                        }
                        break;

                    // Completion data for a training device goes to the first panel whose Guid
                    // equals the message's DeviceID.
                    case "CRPEvalCompleteData":
                        {
                            var data1 = result.Data as DeviceService.CRPEvalCompleteData;
                            if (CPREvalltems.Where(s => s.Guid == data1.DeviceID).Any())
                            {
                                CPREvalltems.Where(s => s.Guid == data1.DeviceID).First().UpdateCompleteData(data1);
                            }
                            else
                            {
                                // An unknown DeviceID gets a new panel with a fresh component
                                // view. This first message is not applied to the new panel, so the
                                // panel starts showing data from the next message with the same
                                // id.
                                var item = new CPREvalPanel
                                {
                                    Guid = data1.DeviceID,
                                    Icon = "internet_connection.png",
                                    CPREvalPanelContent = new CPRTrainingPanelComponentView()
                                };
                                CPREvalltems.Add(item);
                                if (!cprEvaulationGrid.IsVisible)
                                    cprEvaulationGrid.IsVisible = true;
                            }

                            // The grid is made visible in either branch, so the check inside the
                            // else branch does not change the outcome.
                            if (!cprEvaulationGrid.IsVisible)
                                cprEvaulationGrid.IsVisible = true;
                        }
                        break;
                    // Real-time compression data follows the same find-or-create rule, but calls
                    // UpdateRealtimeData instead of UpdateCompleteData.
                    case "ChestCompressionEvData":
                        {
                            var data = result.Data as DeviceService.ChestCompressionEvData;
                            if (CPREvalltems.Where(s => s.Guid == data.DeviceID).Any())
                            {
                                CPREvalltems.Where(s => s.Guid == data.DeviceID).First().UpdateRealtimeData(data);
                            }
                            else
                            {
                                var item = new CPREvalPanel
                                {
                                    Guid = data.DeviceID,
                                    Icon = "internet_connection.png",
                                    CPREvalPanelContent = new CPRTrainingPanelComponentView()
                                };
                                CPREvalltems.Add(item);
                                if (!cprEvaulationGrid.IsVisible)
                                    cprEvaulationGrid.IsVisible = true;
                            }

                            if (!cprEvaulationGrid.IsVisible)
                                cprEvaulationGrid.IsVisible = true;
                        }
                        break;
                    case "CPRDeviceStatus":
                        {
                            // Status payloads are matched on their version rendered as text. Only
                            // versions 32 and 17 are handled, and any other version is ignored.
                            // Errors here, including a payload of another type, are only traced.
                            var status = result.Data as DeviceService.CPRDeviceStatus;
                            try
                            {
                                switch (status.Version.ToString())
                                {
                                    case "32":

                                        // Only modes 0 and 1 are handled; any other mode does
                                        // nothing.
                                        switch (status.Mode)
                                        {
                                            case 0://대기상태
                                                // Clearing _isEvalStarted lets the following
                                                // compression and ventilation events write to the
                                                // chart and chat again.
                                                _isEvalStarted = false;
                                                cprEvalTimelineChartViewPanel.Init();
                                                chatPELTAVIAViewPanel.Clear();

                                                InitEvalResult();
                                                if (_cprseqlist == null)
                                                    _cprseqlist = new List<CPRSequenceData>();
                                                else
                                                    _cprseqlist.Clear();


                                                // A reservation holder who has not finished the
                                                // video only gets a reminder toast, while one who
                                                // has is moved to self training on tab 1. A user
                                                // without a reservation gets only the reset above.
                                                if (CurrentPELTAVIACuratorReservationDataEntity != null)
                                                {
                                                    if (!_videoeducationcomplete)
                                                    {
                                                        SystemMessageHelper.ToastMessage("비디오 시청을 마무리해주세요.");
                                                    }
                                                    else
                                                    {
                                                        await SetCheckCPROperationMode(CPROperationState.SelfTranining, false);


                                                        if (kindMethodTab.SelectedIndex != 1)
                                                            kindMethodTab.SelectedIndex = 1;
                                                        SystemMessageHelper.ToastMessage("교육을 진행합니다.");
                                                    }
                                                }


                                                // Hiding the soft keyboard of editRegCode is queued
                                                // as a separate UI task, so it runs after this
                                                // handler yields.
                                                Dispatcher.Dispatch(async () =>
                                                {
                                                    if (editRegCode.IsSoftKeyboardShowing())
                                                    {
                                                        await editRegCode.HideKeyboardAsync(CancellationToken.None);
                                                    }
                                                });

                                                // The cycle and run counters are zeroed and always
                                                // notified here, unlike the relaxation case, which
                                                // notifies them only in evaluation mode.
                                                CurrentCycle = 0;
                                                CurrentCurrentRunCount = 0;
                                                OnPropertyChanged("CurrentCurrentRunCount");
                                                OnPropertyChanged("CurrentCycle");

                                                break;

                                            case 1://평가 
                                                // Setting _isEvalStarted hides live events from the
                                                // chart and chat until a mode 0 status arrives.
                                                // Relaxation and exhalation records still accumulate
                                                // in _cprseqlist during that time.
                                                _isEvalStarted = true;
                                                cprEvalTimelineChartViewPanel.Init();
                                                chatPELTAVIAViewPanel.Clear();

                                                InitEvalResult();
                                                if (_cprseqlist == null)
                                                    _cprseqlist = new List<CPRSequenceData>();
                                                else
                                                    _cprseqlist.Clear();


                                                // Uses the same reservation check as mode 0, but the
                                                // target state is Evaulation and the toast announces
                                                // the evaluation.
                                                if (CurrentPELTAVIACuratorReservationDataEntity != null)
                                                {
                                                    if (!_videoeducationcomplete)
                                                    {
                                                        SystemMessageHelper.ToastMessage("비디오 시청을 마무리해주세요.");
                                                    }
                                                    else
                                                    {
                                                        await SetCheckCPROperationMode(CPROperationState.Evaulation, false);


                                                        if (kindMethodTab.SelectedIndex != 1)
                                                            kindMethodTab.SelectedIndex = 1;
                                                        SystemMessageHelper.ToastMessage("평가를 진행합니다.");
                                                    }
                                                }

                                                Dispatcher.Dispatch(async () =>
                                                {
                                                    if (editRegCode.IsSoftKeyboardShowing())
                                                    {
                                                        await editRegCode.HideKeyboardAsync(CancellationToken.None);
                                                    }
                                                });
                                                CurrentCycle = 0;
                                                CurrentCurrentRunCount = 0;
                                                OnPropertyChanged("CurrentCurrentRunCount");
                                                OnPropertyChanged("CurrentCycle");

                                                break;
                                        }
                                        break;
                                    case "17":
                                        // For version 17, both modes hide the page timeline chart
                                        // and clear the chat. The evaluation flag, the sequence
                                        // list and the counters are left unchanged.
                                        switch (status.Mode)
                                        {
                                            case 0://대기상태
                                                cprEvalTimelineChartViewPanel.IsVisible = false;
                                                chatPELTAVIAViewPanel.Clear();
                                                break;

                                            case 1://평가 
                                                cprEvalTimelineChartViewPanel.IsVisible = false;
                                                chatPELTAVIAViewPanel.Clear();
                                                break;

                                        }
                                        break;

                                }
                            }
                            catch (Exception exd)
                            {
                                Trace.WriteLine($"{this.GetType().Name}= {exd.Message}{exd.InnerException?.Message} {exd.StackTrace}");
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // The log entry carries MicroCode, the level Error, the page type's full name, and
                // the exception text with its stack trace.
                LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, $"{e.Message}{e.InnerException?.Message} {e.StackTrace}");
            }
        });
    }
}
