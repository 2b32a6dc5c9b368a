/*
 * Turns messages from a CPR training device into chat entries, spoken prompts and a saved record
 * of each evaluation run. Per-compression events arrive through UpdateRealtimeData, which opens a
 * root DataItem in the shared Data field when the run count is 1 and appends one child item per
 * event. UpdateCompleteData then fills that root with the final scores, writes it to a JSON file
 * in the app data folder, files a summary under the local CPREvalResults list and starts a cloud
 * upload. UdapteStatus reacts to device status messages by switching between training and
 * evaluation mode, announcing the mode by text-to-speech and raising property-change notifications
 * for bound views. Data is the state these methods share, so a run's events must arrive before its
 * completion message to end up in the saved file.
 */
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using DeviceService;
using DravaRen.Data;
using DravaRen.Helpers;
using System.ComponentModel;
using static System.Net.Mime.MediaTypeNames;
using System.Diagnostics;
using CommunityToolkit.Maui.Alerts;
using Microsoft.Maui.Media;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Controls.Shapes;
using System.Windows;
using TalmeRix.Helpers;
using Plugin.BLE.Abstractions.Contracts;
using TalmeRix.AXIUI.AXIUIComponents;
using TalmeRix.Helpers;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using TalmeRix.CloudServices;
using TalmeRix.TableDataEntity.Specific;

namespace TalmeRix
{
    public partial class TalmeRixProPage : ContentPage
    {
        
        public partial class CPREvalPanel : INotifyPropertyChanged, IDisposable
        {
            /// <summary>
            /// Writes one readable chat line for each diagnostic message, chosen by the kind
            /// string; kinds not listed here add nothing.
            /// </summary>
            public void UpdateRealtimeData(string kind, Object obj)
            {
                switch (kind)
                {
                    case "CRPEvalEventData":
                        {
                            // Precondition: obj must be a CRPEvalEventData, because `as` yields
                            // null for any other type and the member access on the next line would
                            // then throw a NullReferenceException.
                            var cpredobj = obj as CRPEvalEventData;
                            // Raw fields are scaled per event type before printing: start and
                            // breath timings are in units of 100 ms, compression interval, inhale
                            // and exhale in 10 ms, volume in 10 ml, and depths are printed as they
                            // are in mm. For example, Data1 = 12 on event 1 prints 1200ms. Event
                            // numbers outside 1 to 5 add no line.
                            switch (cpredobj.CRPEvalEventDataKind)
                            {
                                case 1: ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"시작 : D{cpredobj.CRPEvalEventDataKind}, 횟수: {cpredobj.CRPEvalEventDataIndex} 압박시작시간: {cpredobj.CRPEvalEventData1 * 100}ms, HOT:{cpredobj.CRPEvalEventData1 * 100}ms "); break;
                                case 2: ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"흉부압박 : D{cpredobj.CRPEvalEventDataKind}, 횟수: {cpredobj.CRPEvalEventDataIndex} 압박깊이: {cpredobj.CRPEvalEventData1}mm, 이완높이:{cpredobj.CRPEvalEventData2}mm 압박간견:{cpredobj.CRPEvalEventData3 * 10}ms "); break;
                                case 3: ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"인공호흡시작/간격 : D{cpredobj.CRPEvalEventDataKind}, 횟수: {cpredobj.CRPEvalEventDataIndex} 인공호흡시작: {cpredobj.CRPEvalEventData1 * 100}ms, 인공호흡사이:{cpredobj.CRPEvalEventData2 * 100}ms "); break;
                                case 4: ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"인공호흡 : D{cpredobj.CRPEvalEventDataKind}, 횟수: {cpredobj.CRPEvalEventDataIndex} 인공호흡량: {cpredobj.CRPEvalEventData1 * 10}ml, 흡기:{cpredobj.CRPEvalEventData2 * 10}ms, 호흡:{cpredobj.CRPEvalEventData3 * 100}ms "); break;
                                case 5: ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"인공호흡 : D{cpredobj.CRPEvalEventDataKind}, 횟수: {cpredobj.CRPEvalEventDataIndex} 호기: {cpredobj.CRPEvalEventData1 * 10}ms"); break;
                            }
                        }
                        break;
                    case "CRPEvalExtTotalCompleteData":
                        {
                            // The same null-yielding `as` precondition holds here; only the level
                            // of the summary message is shown.
                            var cpredobj = obj as CRPEvalExtTotalCompleteData;
                            ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"CRPEvalExtTotalCompleteData Index = {cpredobj.CPREvalLevel}");
                        }
                        break;

                    // This kind is accepted but produces no output, the same as an unknown kind.
                    case "CPRCompleteStatusExtData":
                        {

                        }
                        break;
                    default: break;
                }
            }

            /// <summary>
            /// Records one chest-compression event into the open run record and mirrors it to the
            /// evaluation panel and the chat, unless the event only reports that the evaluation is
            /// complete.
            /// </summary>
            public void UpdateRealtimeData(ChestCompressionEvData data)
            {
                // A completion flag ends the handling here: only the flag is stored, no event is
                // recorded, no chat entry is added, and this method itself raises no change
                // notification on this path.
                if(data.IsCPREvalComplete)
                {
                    IsEvalCompleted=data.IsCPREvalComplete;
                    return;
                }
                // The first ordinary event after a finished run clears the completed state and
                // tells bound views, so a new run can start without a separate reset.
                if(IsEvalCompleted)
                {
                    IsEvalCompleted = false;
                    OnPropertyChanged("IsEvalCompleted");
                }

                // Forwarded before any record handling, so the evaluation panel updates even when
                // no record is open.
                CPREvalPanelContent?.UpdateRealtimeData(data);
                // A run count of 1 marks a new run. The previous root record in Data is replaced,
                // not saved, so a run that never reached UpdateCompleteData is discarded here.
                if (data.CPRRunCount == 1)
                {
                    Data = new DataItem()
                    {
                        Name = "CPRData",
                        Guid = System.Guid.NewGuid().ToString().ToUpper(),
                        Properties = new DravaRen.Data.Properties(),
                        Items = new List<DataItem>(),
                    };
                    // Device and PanelGuid identify which device and panel produced the run. The
                    // key is spelled "Timeestamp", and anything reading these files has to use the
                    // same spelling.
                    Data.Properties.Set("DeviceID", Device.Id.ToString());
                    Data.Properties.Set("DeviceName", Device.Name);
                    Data.Properties.Set("Timeestamp", DateTime.UtcNow.ToString("O"));
                    Data.Properties.Set("PanelGuid", Guid);
                    var devdata = new DataItem()
                    {
                        Name = "CPRDataEvent",
                        Guid = System.Guid.NewGuid().ToString().ToUpper(),
                        Properties = new DravaRen.Data.Properties(),
                        Items = new List<DataItem>(),
                    };
                    // Every value is stored as its ToString text, for example "True" or "False",
                    // so the record holds strings, not typed values. IsCPREvalComplete is always
                    // "False" here, because a true flag returned earlier.
                    devdata.Properties.Set("DataKind", "ChestCompressionEvData");
                    devdata.Properties.Set("Timeestamp", DateTime.UtcNow.ToString("O"));
                    devdata.Properties.Set("CPRRunCount", data.CPRRunCount.ToString());
                    devdata.Properties.Set("CPREvResult", data.CPREvResult.ToString());
                    devdata.Properties.Set("CPRInterval", data.CPRInterval.ToString());
                    devdata.Properties.Set("CPRError", data.CPRError.ToString());
                    devdata.Properties.Set("IsCPRRelaxInsufficent", data.IsCPRRelaxInsufficent.ToString());
                    devdata.Properties.Set("IsCPRDeptInsufficent", data.IsCPRDeptInsufficent.ToString());
                    devdata.Properties.Set("IsCPRDeptOverflow", data.IsCPRDeptOverflow.ToString());
                    devdata.Properties.Set("IsCPRPosturError", data.IsCPRPosturError.ToString());
                    devdata.Properties.Set("IsCPRIntervalError", data.IsCPRIntervalError.ToString());
                    devdata.Properties.Set("IsCPRNoactive", data.IsCPRNoactive.ToString());
                    devdata.Properties.Set("IsCPREvalComplete", data.IsCPREvalComplete.ToString());
                    Data.Items.Add(devdata);
                }
                else
                {
                    // Later events are built field for field like the first one, so both branches
                    // have to be changed together to keep the event layout the same.
                    var devdata = new DataItem()
                    {
                        Name = "CPRDataEvent",
                        Guid = System.Guid.NewGuid().ToString().ToUpper(),
                        Properties = new DravaRen.Data.Properties(),
                        Items = new List<DataItem>(),
                    };
                    devdata.Properties.Set("DataKind", "ChestCompressionEvData");
                    devdata.Properties.Set("Timeestamp", DateTime.UtcNow.ToString("O"));
                    devdata.Properties.Set("CPRRunCount", data.CPRRunCount.ToString());
                    devdata.Properties.Set("CPREvResult", data.CPREvResult.ToString());
                    devdata.Properties.Set("CPRInterval", data.CPRInterval.ToString());
                    devdata.Properties.Set("CPRError", data.CPRError.ToString());
                    devdata.Properties.Set("IsCPRRelaxInsufficent", data.IsCPRRelaxInsufficent.ToString());
                    devdata.Properties.Set("IsCPRDeptInsufficent", data.IsCPRDeptInsufficent.ToString());
                    devdata.Properties.Set("IsCPRDeptOverflow", data.IsCPRDeptOverflow.ToString());
                    devdata.Properties.Set("IsCPRPosturError", data.IsCPRPosturError.ToString());
                    devdata.Properties.Set("IsCPRIntervalError", data.IsCPRIntervalError.ToString());
                    devdata.Properties.Set("IsCPRNoactive", data.IsCPRNoactive.ToString());
                    devdata.Properties.Set("IsCPREvalComplete", data.IsCPREvalComplete.ToString());
                    // If no run-count-1 event opened a record, Data is null and the event is
                    // dropped without an error.
                    Data?.Items.Add(devdata);
                }
                // Every ordinary event, first or later, also becomes a chat item wired to
                // MDXItemCommand.
                ChatPELTAVIAViewPanelContent.Add("AddEvalData", "ChestCompressionEvData", data, null, MDXItemCommand);

            }
            /// <summary>
            /// Closes a run: shows the result, stores the full record as a file plus a summary in
            /// local storage, and starts the upload. file and date describe an optional video; date
            /// is used only when file is non-empty.
            /// </summary>
            public void UpdateCompleteData(CRPEvalCompleteData data, DateTime date, string file = null)
            {

                // The chat update is queued to the UI thread and not awaited, so the steps below
                // run before the entry appears.
                _ = Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
                {
                    ChatPELTAVIAViewPanelContent.Add("AddEvalData", "CRPEvalCompleteData", data, null, MDXItemCommand);

                });
                // The completed state is set and announced on the calling thread, before the
                // queued chat entry is shown.
                IsEvalCompleted = true;
                OnPropertyChanged("IsEvalCompleted");
                CPREvalPanelContent?.UpdateCompleteData(data);

                // If no message with run count 1 started a record, an empty one is created here.
                // These writes also overwrite Timeestamp with the completion
                // time, so the root record ends with the completion time in both Timeestamp and
                // LastTimeestamp.
                Data ??= new DataItem()
                {
                    Name = "CPRData",
                    Guid = System.Guid.NewGuid().ToString().ToUpper(),
                    Properties = new DravaRen.Data.Properties(),
                    Items = new List<DataItem>(),
                };
                Data.Properties.Set("DeviceID", Device.Id.ToString());
                Data.Properties.Set("DeviceName", Device.Name);
                Data.Properties.Set("Timeestamp", DateTime.UtcNow.ToString("O"));
                Data.Properties.Set("PanelGuid", Guid);
                // Version is fixed to "P" for every record written here, whatever model sent the
                // result.
                Data.Properties.Set("Version", "P");
                Data.Properties.Set("LastTimeestamp", DateTime.UtcNow.ToString("O"));                
                // DataKind on the root marks the whole record as a finished evaluation; the
                // per-event children carry their own DataKind.
                Data.Properties.Set("DataKind", "CRPEvalCompleteData");
                // Without a file name, the video keys are never set on the root, and the summary
                // below copies whatever Get returns for them.
                if(!String.IsNullOrEmpty(file))
                {
                    Data.Properties.Set("EvalVideoFile", file);
                    Data.Properties.Set("EvalVideoRecordDate", date.ToString("O"));
                }
                Data.Properties.Set("CPREvalLevel", data.CPREvalLevel.ToString());
                Data.Properties.Set("CPRDeptLevel", data.CPRDeptLevel.ToString());
                Data.Properties.Set("CPRDeptSucessCount", data.CPRDeptSucessCount.ToString());
                Data.Properties.Set("CPRSpeedLevel", data.CPRSpeedLevel.ToString());
                Data.Properties.Set("CPRSpeedSucessCount", data.CPRSpeedSucessCount.ToString());
                Data.Properties.Set("CPRRelaxLevel", data.CPRRelaxLevel.ToString());
                Data.Properties.Set("CPRRelaSucessCount", data.CPRRelaSucessCount.ToString());
                Data.Properties.Set("CPRPostureLevel", data.CPRPostureLevel.ToString());
                Data.Properties.Set("CPRPostureSucessCount", data.CPRPostureSucessCount.ToString());
                // One RowKey is shared by the full record and its summary, so the two can be
                // matched later.
                var rowKey = System.Guid.NewGuid().ToString().ToUpper();
                Data.Properties.Set("RowKey", rowKey);

                // The summary list lives under "CPREvalResults" in the local store. It is created
                // on first use and saved at once, so the container exists even if a later step
                // throws.
                var localdata = LocalStorageController.Instance.GetAXICPRDataItem();
                var evaldata = localdata.GetDataItemByName("CPREvalResults");
                if(evaldata == null)
                {
                    evaldata = new DataItem()
                    {
                        Name = "CPREvalResults",
                        Guid = System.Guid.NewGuid().ToString().ToUpper(),
                        Properties = new DravaRen.Data.Properties(),
                        Items = new List<DataItem>(),
                    };
                    localdata.Items.Add(evaldata);
                    LocalStorageController.Instance.SaveAXICPRDataItem();
                }

                if (Data != null)
                {
                    // The file name is derived from Data.Guid. The summary reuses the same Guid
                    // and file name, which is how a summary leads back to its JSON file.
                    Data.Properties.Set("FileName", $"{Data.Guid}.CPR.JSON");
                    // The summary holds the evaluated user's details from this panel plus a copy
                    // of the root's scores, so a results list can be shown without loading each
                    // file.
                    var savingdata = new DataItem()
                    {
                        Name = "LocalCPREvalResult",
                        Guid = Data.Guid,
                        Properties = new DravaRen.Data.Properties(),
                        Items = new List<DataItem>(),
                    };
                    savingdata.Properties.Set("EvalUserName", EvalUserName);
                    savingdata.Properties.Set("EvalUserContact", EvalUserContact);
                    savingdata.Properties.Set("EvalUserGuid", EvalUserGuid);
                    savingdata.Properties.Set("EvalUserKey", EvalUserKey);
                    savingdata.Properties.Set("EvalUserAge", EvalUserAge);
                    savingdata.Properties.Set("EvalUserGender", EvalUserGender);
                    savingdata.Properties.Set("MicroCode", MicroCode);
                    savingdata.Properties.Set("DataKind", Data.Properties.Get("DataKind"));
                    savingdata.Properties.Set("EvalVideoFile", Data.Properties.Get("EvalVideoFile"));
                    savingdata.Properties.Set("EvalVideoRecordDate", Data.Properties.Get("EvalVideoRecordDate"));
                    savingdata.Properties.Set("DeviceID", Data.Properties.Get("DeviceID"));
                    savingdata.Properties.Set("DeviceName", Data.Properties.Get("DeviceName"));
                    savingdata.Properties.Set("Timeestamp", Data.Properties.Get("Timeestamp"));
                    savingdata.Properties.Set("LastTimeestamp", Data.Properties.Get("LastTimeestamp"));
                    savingdata.Properties.Set("PanelGuid", Data.Properties.Get("PanelGuid"));
                    savingdata.Properties.Set("FileName", $"{Data.Guid}.CPR.JSON");
                    savingdata.Properties.Set("Version", Data.Properties.Get("Version"));
                    savingdata.Properties.Set("CPREvalLevel", Data.Properties.Get("CPREvalLevel"));
                    savingdata.Properties.Set("CPRDeptLevel", Data.Properties.Get("CPRDeptLevel"));
                    savingdata.Properties.Set("CPRDeptSucessCount", Data.Properties.Get("CPRDeptSucessCount"));
                    savingdata.Properties.Set("CPRSpeedLevel", Data.Properties.Get("CPRSpeedLevel"));
                    savingdata.Properties.Set("CPRSpeedSucessCount", Data.Properties.Get("CPRSpeedSucessCount"));
                    savingdata.Properties.Set("CPRRelaxLevel", Data.Properties.Get("CPRRelaxLevel"));
                    savingdata.Properties.Set("CPRRelaSucessCount", Data.Properties.Get("CPRRelaSucessCount"));
                    savingdata.Properties.Set("CPRPostureLevel", Data.Properties.Get("CPRPostureLevel"));
                    savingdata.Properties.Set("CPRPostureSucessCount", Data.Properties.Get("CPRPostureSucessCount"));

                    savingdata.Properties.Set("RowKey", rowKey);

                    try
                    {
                        // Newest results go to the front of the list; appending at the end is used
                        // only if the insert throws.
                        evaldata.Items.Insert(0, savingdata);
                    }
                    catch
                    {
                        evaldata.Items.Add(savingdata);
                    }

                    // The file has to be written before UpdateOnCloud runs, because the upload
                    // reads it back from this same path.
                    DataController.SaveDataItem(System.IO.Path.Combine(FileSystem.AppDataDirectory,$"{Data.Guid}.CPR.JSON"), Data);
                    Helpers.AudioHelper.Instance.PlayAudio("completeeval.mp3");
                    // Resolves to the CRPEvalCompleteData overload, which is async void. It
                    // returns at its first await, and the upload then carries on in the background
                    // with its errors only traced.
                    UpdateOnCloud(data, Data.Guid);
                }

                // Saved on every call, which persists the summary inserted above together with any
                // newly created container.
                LocalStorageController.Instance.SaveAXICPRDataItem();
            }

            /// <summary>
            /// These are plain auto-properties; bound views see new values only through the
            /// OnPropertyChanged calls at the end of UdapteStatus.
            /// </summary>
            public string Mode { get; set; }
            public string EvalStatus { get; set; }
            public string Version { get; set; }
            /// <summary>
            /// Applies a device status message: sets the mode texts and flags, switches the parser
            /// between training and evaluation, and speaks a prompt. Because it is async void and
            /// awaits speech, the notifications at its end wait until the prompt has been spoken,
            /// and a second status message arriving meanwhile can run interleaved with this one.
            /// </summary>
            public async void UdapteStatus(CPRDeviceStatus data)
            {
                // The completed flag set here can be overwritten by the mode branches below; for
                // example, mode 0 always clears it.
                if (data.IsCPREvalCompleteMode)
                {
                    EvalStatus = "평가완료상태";
                    IsEvalCompleted = true;
                }
                else
                {
                    EvalStatus = "평가중상태";
                    IsEvalCompleted = false;
                }
                switch (data.Mode)
                {
                    // Mode 0 is training: the parser leaves evaluation mode, IsEvalStata turns on,
                    // and the completed state is cleared even if the device reported complete
                    // mode.
                    case 0:
                        {
                            Mode = "교육모드";
                            IsEvalStata = true;
                            IsEvalCompleted = false;
                            _CPRDataParaser.IsEvaluationMode = false;
                            var locales = await TextToSpeech.GetLocalesAsync();
                            await TextToSpeech.Default.SpeakAsync("교육 모드로 전환합니다.");
                            // CPREvalPanelContent must already be set here, because this call is
                            // not null-guarded, unlike the forward at the end of the method.
                            CPREvalPanelContent.InitView();
                            ChatPELTAVIAViewPanelContent.Add("AddStartEval");
                            ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, "교육모드입니다. 가슴압박을 시작하세요");
                        }
                        break;
                    // Mode 1 is evaluation; what else happens depends on the hardware version,
                    // compared as text. Versions other than "32" and "17" only set Mode.
                    case 1:
                        {
                            Mode = "평가모드";
                            switch (data.Version.ToString())
                            {
                                case "32":
                                    {
                                        Version = "P400";
                                        // Only a realtime P400 evaluation resets the view and puts
                                        // the parser into evaluation mode. Non-realtime only turns
                                        // IsEvalStata on and leaves the parser's mode as it was.
                                        if (data.IsRealtimeMode)
                                        {
                                            CPREvalPanelContent.InitView();
                                            IsEvalStata = false;
                                            IsEvalCompleted = false;
                                            _CPRDataParaser.IsEvaluationMode = true;
                                            // The spoken prompt mentions rescue breaths only when
                                            // MAXARRunCount is above 0. For example, with 30
                                            // compressions, 2 breaths and 5 cycles all three
                                            // counts are spoken; with 0 breaths only the
                                            // compressions and cycles are.
                                            if (_CPRDataParaser.MAXARRunCount > 0)
                                                await TextToSpeech.Default.SpeakAsync($"가슴압박 {_CPRDataParaser.MAXCCRunCount}회와 인공호흡{_CPRDataParaser.MAXARRunCount}회로  {_CPRDataParaser.MaxCycleCount}회 반복합니다.");
                                            else
                                                await TextToSpeech.Default.SpeakAsync($"가슴압박 {_CPRDataParaser.MAXCCRunCount}회와 {_CPRDataParaser.MaxCycleCount} 싸이클을 반복합니다.");
                                            // The trace line always uses the wording that includes
                                            // breaths, whatever was spoken.
                                            Trace.WriteLine($"가슴압박 {_CPRDataParaser.MAXCCRunCount}회와 인공호흡{_CPRDataParaser.MAXARRunCount}회로  {_CPRDataParaser.MaxCycleCount}회 반복합니다.");
                                            ChatPELTAVIAViewPanelContent.Add("AddStartEval");
                                            ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, "CPR 평가를 시작합니다. 자세를 준비하고 3초후 가슴압박을 시작하세요");
                                        }
                                        else
                                        {
                                            IsEvalStata = true;
                                        }
                                    }
                                    break;
                                // For L330 the parser's IsEvaluationMode is not changed and the
                                // view is not reset; only the flags and the prompt are set.
                                case "17":
                                    {
                                        Version = "L330";
                                        IsEvalStata = false;
                                        IsEvalCompleted = false;

                                        await TextToSpeech.Default.SpeakAsync("평가 모드입니다.");
                                        {             
                                            ChatPELTAVIAViewPanelContent.Add("AddStartEval");
                                            ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, "CPR 평가를 시작합니다. 자세를 준비하고 3초후 가슴압박을 시작하세요");
                                        }
                                    }
                                    break;
                            }
                        }
                        break;
                }
                // This second switch sets Version for every mode, so training mode also shows the
                // model name; other version numbers keep the previous text.
                switch (data.Version)
                {
                    case 32:
                        Version = "P400";
                        break;
                    case 17:
                        Version = "L330";
                        break;
                }

                // All notifications are raised after the awaited speech, so bound views change
                // only once the prompt has finished.
                OnPropertyChanged("Mode");
                OnPropertyChanged("EvalStatus");
                OnPropertyChanged("Version");
                OnPropertyChanged("IsEvalStata");
                OnPropertyChanged("IsEvalCompleted");
                OnPropertyChanged("CurrentCPREnvData");
                // A status message arriving is taken as proof that the device is connected again;
                // the flag is notified only if it actually changes.
                if(IsDeviceDisconnected)
                {
                    IsDeviceDisconnected = false;
                    OnPropertyChanged("IsDeviceDisconnected");
                }
                // The evaluation panel is updated last, after the speech and notifications.
                CPREvalPanelContent?.UdapteStatus(data);
            }


            /// <summary>
            /// Uploads a finished run on a thread-pool task, but only while NetworkAccess reports
            /// Internet; otherwise nothing is uploaded and the result stays local. The entity gets
            /// a new id plus the record's guid.
            /// </summary>
            async void UpdateOnCloud(CRPEvalCompleteData data, string guid)
            {
                await Task.Run(async () =>
                {
                    try
                    {
                        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                        {
                            CurrentAICPRDataItemEntity = new AICPRDataItemEntity(
                                                                 System.Guid.NewGuid().ToString().ToUpper(),
                                                                 guid
                                                                );

                            // Blob names read Data.Guid at the moment these lines run, not the
                            // guid parameter. The caller passes Data.Guid, so the two match unless
                            // Data is replaced before the task gets here.
                            CurrentAICPRDataItemEntity.BlobGuid = $"{Data.Guid}.CPR.JSON";
                            CurrentAICPRDataItemEntity.RegiserationDate = DateTime.UtcNow;
                            CurrentAICPRDataItemEntity.DataKind = "CPREvalP400CompleteData";
                            CurrentAICPRDataItemEntity.JsonData = JsonDataController.GetJSONStringFromData(data);
                            CurrentAICPRDataItemEntity.DeviceID = Name;
                            CurrentAICPRDataItemEntity.MicroCode = MicroCode;
                            // Each entity gets a fresh eight-digit link code from gen_Digits.
                            CurrentAICPRDataItemEntity.MicroCodeLink = gen_Digits(8);
                            CurrentAICPRDataItemEntity.PayStatus = "Assigned";
                            CurrentAICPRDataItemEntity.UserGuid = EvalUserGuid;
                            CurrentAICPRDataItemEntity.UserKey = EvalUserKey;
                            CurrentAICPRDataItemEntity.UserID = EvalUserID;

                            CurrentAICPRDataItemEntity.UserName = EvalUserName;
                            CurrentAICPRDataItemEntity.UserContact = EvalUserContact;

                            // Uploads run in order: first the record file, then the CPROD file,
                            // and the entity is saved only after both succeed. If either upload
                            // returns false, nothing further happens and there is no retry,
                            // although CurrentAICPRDataItemEntity still holds the unsaved entity.
                            if (await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(
                                System.IO.Path.Combine(FileSystem.AppDataDirectory, $"{Data.Guid}.CPR.JSON"),
                                $"{Data.Guid}.CPR.JSON",
                                axicprdatacontainer))
                            {
                                if (await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(
                                    System.IO.Path.Combine(FileSystem.AppDataDirectory, $"{Data.Guid}.CPROD.JSON"),
                                    $"{Data.Guid}.CPROD.JSON",
                                    axicprdatacontainer))
                                {
                                    await AICPRCloudServiceManagerV2.Instance.SaveAICPRDataItemEntityAsync(CurrentAICPRDataItemEntity);
                                }
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception in any step is only traced, with type name, message, inner
                        // message and stack, and is not rethrown.
                        System.Diagnostics.Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                    }
                });
            }

            /// <summary>
            /// Awaitable variant for CPREvalP400CompleteData with the same steps, run on the
            /// caller's context without Task.Run. It catches everything, so the returned task does
            /// not fault.
            /// </summary>
            async Task UpdateOnCloud(CPREvalP400CompleteData data, string guid)
            {
                try
                {
                    if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                    {
                        CurrentAICPRDataItemEntity = new AICPRDataItemEntity(
                                                             System.Guid.NewGuid().ToString().ToUpper(),
                                                             guid
                                                            );

                        CurrentAICPRDataItemEntity.BlobGuid = $"{Data.Guid}.CPR.JSON";
                        CurrentAICPRDataItemEntity.RegiserationDate = DateTime.UtcNow;
                        CurrentAICPRDataItemEntity.DataKind = "CPREvalP400CompleteData";
                        CurrentAICPRDataItemEntity.JsonData = JsonDataController.GetJSONStringFromData(data);
                        CurrentAICPRDataItemEntity.DeviceID = Name;
                        CurrentAICPRDataItemEntity.MicroCode = MicroCode;
                        CurrentAICPRDataItemEntity.MicroCodeLink = gen_Digits(8);
                        CurrentAICPRDataItemEntity.PayStatus = "Assigned";
                        CurrentAICPRDataItemEntity.UserGuid = EvalUserGuid;
                        CurrentAICPRDataItemEntity.UserKey = EvalUserKey;
                        CurrentAICPRDataItemEntity.UserID = EvalUserID;

                        CurrentAICPRDataItemEntity.UserName = EvalUserName;
                        CurrentAICPRDataItemEntity.UserContact = EvalUserContact;

                        if (await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(
                            System.IO.Path.Combine(FileSystem.AppDataDirectory, $"{Data.Guid}.CPR.JSON"),
                            $"{Data.Guid}.CPR.JSON",
                            axicprdatacontainer))
                        {
                            if (await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(
                                System.IO.Path.Combine(FileSystem.AppDataDirectory, $"{Data.Guid}.CPROD.JSON"),
                                $"{Data.Guid}.CPROD.JSON",
                                axicprdatacontainer))
                            {
                                await AICPRCloudServiceManagerV2.Instance.SaveAICPRDataItemEntityAsync(CurrentAICPRDataItemEntity);
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                }
            }

            /// <summary>
            /// Returns a random string of exactly length decimal digits, used as a link code.
            /// </summary>
            public string gen_Digits(int length)
            {
                // Insert with a count repeats the text, so length 8 gives 80 characters with each
                // digit appearing eight times.
                var sb = new System.Text.StringBuilder().Insert(0, "0123456789", length);
                // Ordering by fresh GUIDs shuffles the pool and the first length characters are
                // kept, so digits may repeat and the result can begin with 0. A length of 0 gives
                // an empty string; a negative length makes Insert throw
                // ArgumentOutOfRangeException.
                return string.Join("", sb.ToString().ToCharArray().OrderBy(o => System.Guid.NewGuid()).Take(length));
            }
        }
    }
}
