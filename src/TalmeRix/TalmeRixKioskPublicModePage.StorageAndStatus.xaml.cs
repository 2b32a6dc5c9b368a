/*
 * Turns a finished CPR evaluation into stored records, and keeps the kiosk's evaluation panel in
 * step with device status reports. BuildDataOnStorage builds a DataItem tree from the panel's user
 * fields, the parser's totals and its event list. It writes that tree and the parser's streaming
 * data to two JSON files in app data, puts a summary entry at the front of the local
 * CPREvalResults list, and sends the totals to UpdateOnCloud. OnCPRDataUpdated maps the device's
 * completion flag, mode and version code to bindable properties, view resets and spoken or chat
 * prompts, then raises change notifications. ImageResizer re-encodes image bytes as PNG at a fixed
 * size, and AnswerPanel.Update re-raises notifications for its answer properties.
 */
using CommunityToolkit.Maui.Views;
using DravaRen;
using DravaRen.Data;
using DravaRen.Helpers;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using RGPopup.Maui.Extensions;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace TalmeRix
{
    public partial class TalmeRixKioskPublicModePage : ContentPage
    {
        public partial class CPREvalPanel : INotifyPropertyChanged, IDisposable
        {
            /// <summary>
            /// Runs once per finished session and replaces the panel's Data field with a new
            /// record. The video arguments are stored only when file is non-empty. Every key is set
            /// on Data before the summary entry further down copies from it, so a new key must be
            /// set here first if the summary is to carry it.
            /// </summary>
            async Task BuildDataOnStorage(DateTime date, string file) 
            {
                // The root's uppercase Guid names both JSON files and is reused as the summary
                // entry's Guid, which is how a list entry finds its files.
                Data = new DravaRen.Data.DataItem()
                {
                    Name = "CPRDataP400",
                    Guid = System.Guid.NewGuid().ToString().ToUpper(),
                    Properties = new Properties(),
                    Items = new List<DataItem>()
                };
                Data.Properties.Set("DeviceKind", "Bluetooth");
                // DeviceID comes from the BLE device id or the serial device's DeviceID, depending
                // on the comm kind. Any other kind leaves DeviceID unset, and a missing device
                // object stores null through the null-conditional.
                switch (CurrentCPRCommKind)
                {
                    case CPRCommKind.Bluetooth: Data.Properties.Set("DeviceID", Device?.Id.ToString()); break;
                    case CPRCommKind.BluetoothSerial: Data.Properties.Set("DeviceID", BTSDevice?.DeviceID); break;
                }

                Data.Properties.Set("DeviceName", Name);
                Data.Properties.Set("Version", "P");
                // Start time and, below, LastTimeestamp (current UTC time) are both written in
                // round-trip "O" format, so they parse back without loss.
                Data.Properties.Set("Timeestamp", _starttime.ToString("O"));
                Data.Properties.Set("PanelGuid", Guid);

                Data.Properties.Set("EvalUserName", EvalUserName);
                Data.Properties.Set("EvalUserContact", EvalUserContact);
                Data.Properties.Set("EvalUserGuid", EvalUserGuid);
                Data.Properties.Set("EvalUserKey", EvalUserKey);
                Data.Properties.Set("EvalUserAge", EvalUserAge);
                Data.Properties.Set("EvalUserGender", EvalUserGender);
                Data.Properties.Set("MicroCode", MicroCode);

                // The parser's counts and level totals are stored as strings here, so the summary
                // entry later copies strings rather than numbers.
                Data.Properties.Set("MaxCycleCount", _CPRDataParaser.MaxCycleCount.ToString());
                Data.Properties.Set("MAXARRunCount", _CPRDataParaser.MAXARRunCount.ToString());
                Data.Properties.Set("MAXCCRunCount", _CPRDataParaser.MAXCCRunCount.ToString());
                Data.Properties.Set("TotalCPRLevel", _CPRDataParaser.TotalCPRLevel.ToString());
                Data.Properties.Set("TotalCCLevel", _CPRDataParaser.TotalCCLevel.ToString());
                Data.Properties.Set("TotalCCCLevel", _CPRDataParaser.TotalCCCLevel.ToString());
                Data.Properties.Set("TotalCCRLevel", _CPRDataParaser.TotalCCRLevel.ToString());
                Data.Properties.Set("TotalCCILevel", _CPRDataParaser.TotalCCILevel.ToString());
                Data.Properties.Set("TotalCCPLevel", _CPRDataParaser.TotalCCPLevel.ToString());
                Data.Properties.Set("TotalARLevel", _CPRDataParaser.TotalARLevel.ToString());
                Data.Properties.Set("TotalHOTLevel", _CPRDataParaser.TotalHOTLevel.ToString());
                Data.Properties.Set("TotalCCFLevel", _CPRDataParaser.TotalCCFLevel.ToString());
                Data.Properties.Set("LastTimeestamp", DateTime.UtcNow.ToString("O"));
                Data.Properties.Set("DataKind", "CRPEvalCompleteData");
                // With no video file these two keys are never set on Data, and the summary entry
                // then copies whatever Get returns for an absent key.
                if (!string.IsNullOrEmpty(file))
                {
                    Data.Properties.Set("EvalVideoFile", file);
                    Data.Properties.Set("EvalVideoRecordDate", date.ToString("O"));
                }

                // RowKey is a second GUID, separate from Data.Guid, and is set on both Data and
                // the summary entry.
                string rowkey = System.Guid.NewGuid().ToString().ToUpper();
                Data.Properties.Set("RowKey", rowkey);
                // Each parsed event becomes a child of Data, and the event's DataKind string is
                // matched against the two event type names. Any other kind hits the default's
                // continue, so it is skipped and a null rdata is never appended.
                foreach (var item in _CPRDataParaser.CurrentCPREvalListData)
                {
                    DataItem? rdata = null;
                    switch (item.DataKind)
                    { 
                        case nameof(CRPEvalCCEventData):
                            
                            // Cycle and run counts come from the list entry. The measurements come
                            // from the event payload cast with as.
                            var CC = item.Data as CRPEvalCCEventData;
                            var ccdata = new DataItem()
                            {
                                Name = nameof(CRPEvalCCEventData),
                                Guid = System.Guid.NewGuid().ToString().ToUpper(),
                                Properties = new Properties(),
                                Items = new List<DataItem>()
                            };
                            rdata = ccdata;
                            ccdata.Properties.Set("TimeStamp", CC.Date.ToString("O"));
                            ccdata.Properties.Set("CycleCount", item.CycleCount.ToString());
                            ccdata.Properties.Set("CCRunCount", item.CCRunCount.ToString());
                            ccdata.Properties.Set("CompressDept", CC.CompressDept.ToString());
                            ccdata.Properties.Set("RelaxationHeight", CC.RelaxationHeight.ToString());
                            ccdata.Properties.Set("IsCompressPostureStatus", CC.IsCompressPostureStatus.ToString());
                            ccdata.Properties.Set("CompressInterval", CC.CompressInterval.ToString());
                            ccdata.Properties.Set("EventTimestamp", CC.EventTimestamp.ToString());
                            break;
                        // An AR event gets its own node with one nested child per breath. For
                        // example, an AR event holding 2 breaths yields one CRPEvalAREventData
                        // node with two CRPEvalARItemEventData children. Each child repeats the
                        // parent entry's CycleCount and ARRunCount.
                        case nameof(CRPEvalAREventData):
                            var AR = item.Data as CRPEvalAREventData;
                            var ardata = new DataItem()
                                {
                                    Name = nameof(CRPEvalAREventData),
                                    Guid = System.Guid.NewGuid().ToString().ToUpper(),
                                    Properties = new Properties(),
                                    Items = new List<DataItem>()
                                };
                                rdata = ardata;
                            ardata.Properties.Set("TimeStamp", AR.Date.ToString("O"));
                            ardata.Properties.Set("CycleCount", item.CycleCount.ToString());
                            ardata.Properties.Set("ARRunCount", item.ARRunCount.ToString());
                            ardata.Properties.Set("HOT", AR.HOT.ToString());
                            ardata.Properties.Set("PostureChangeTime1", AR.PostureChangeTime1.ToString());
                            ardata.Properties.Set("PostureChangeTime2", AR.PostureChangeTime2.ToString());
                            ardata.Properties.Set("EventTimestamp", AR.EventTimestamp.ToString());

                            foreach (var ARItem in AR.List)
                            {
                                var Artdata = new DataItem()
                                {
                                    Name = nameof(CRPEvalARItemEventData),
                                    Guid = System.Guid.NewGuid().ToString().ToUpper(),
                                    Properties = new Properties(),
                                    Items = new List<DataItem>()
                                };

                                Artdata.Properties.Set("TimeStamp", ARItem.Date.ToString("O"));
                                Artdata.Properties.Set("CycleCount", item.CycleCount.ToString());
                                Artdata.Properties.Set("ARRunCount", item.ARRunCount.ToString());
                                Artdata.Properties.Set("BreathingCapacity", ARItem.BreathingCapacity.ToString());
                                Artdata.Properties.Set("BreathingInHTime", ARItem.BreathingInHTime.ToString());
                                Artdata.Properties.Set("BreathingExHTime", ARItem.BreathingExHTime.ToString());
                                Artdata.Properties.Set("BreathingTime", ARItem.BreathingTime.ToString());
                                Artdata.Properties.Set("EventTimestamp", ARItem.EventTimestamp.ToString());

                                ardata?.Items.Add(Artdata);
                            }
                            break;
                        default:
                            continue;
                    }
                        // Reached only after one of the two handled cases breaks, so children keep
                        // the order of the parser's list.
                        Data?.Items.Add(rdata);
                }


                // Makes sure the CPREvalResults container exists under the stored root. A newly
                // created container is saved at once, before any entry goes in. The insert is
                // persisted by the save at the end of the method.
                var dataItem = LocalStorageController.Instance.GetAXICPRDataItem();
                var localresultdata = dataItem.GetDataItemByName("CPREvalResults");
                if (localresultdata == null)
                {
                    localresultdata = new DataItem()
                    {
                        Name = "CPREvalResults",
                        Guid = System.Guid.NewGuid().ToString().ToUpper(),
                        Properties = new Properties(),
                        Items = new List<DataItem>()
                    };
                    dataItem.Items.Add(localresultdata);
                    LocalStorageController.Instance.SaveAXICPRDataItem();
                }

                if (Data != null)
                {
                    // File names are derived from Data.Guid. The same names are written to disk
                    // further down and copied onto the summary entry.
                    Data.Properties.Set("FileName", Data.Guid + ".CPR.JSON");
                    Data.Properties.Set("ODFileName", Data.Guid + ".CPROD.JSON");

                    // The summary entry shares Data's Guid and copies the user fields and totals,
                    // but not the event children. That keeps the results list small while the full
                    // detail stays in the .CPR.JSON file.
                    var resultdata = new DataItem()
                    {
                        Name = "LocalCPREvalP400Result",
                        Guid = Data.Guid,
                        Properties = new Properties(),
                        Items = new List<DataItem>()
                    };
                    resultdata.Properties.Set("EvalUserName", EvalUserName);
                    resultdata.Properties.Set("EvalUserContact", EvalUserContact);
                    resultdata.Properties.Set("EvalUserGuid", EvalUserGuid);
                    resultdata.Properties.Set("EvalUserKey", EvalUserKey);
                    resultdata.Properties.Set("EvalUserAge", EvalUserAge);
                    resultdata.Properties.Set("EvalUserGender", EvalUserGender);
                    resultdata.Properties.Set("MicroCode", MicroCode);

                    resultdata.Properties.Set("DataKind", Data.Properties.Get("DataKind"));
                    resultdata.Properties.Set("EvalVideoFile", Data.Properties.Get("EvalVideoFile"));
                    resultdata.Properties.Set("EvalVideoRecordDate", Data.Properties.Get("EvalVideoRecordDate"));
                    resultdata.Properties.Set("DeviceID", Data.Properties.Get("DeviceID"));
                    resultdata.Properties.Set("DeviceName", Data.Properties.Get("DeviceName"));
                    resultdata.Properties.Set("Timeestamp", Data.Properties.Get("Timeestamp"));
                    resultdata.Properties.Set("LastTimeestamp", Data.Properties.Get("LastTimeestamp"));
                    resultdata.Properties.Set("PanelGuid", Data.Properties.Get("PanelGuid"));
                    resultdata.Properties.Set("FileName", Data.Guid + ".CPR.JSON");
                    resultdata.Properties.Set("ODFileName", Data.Guid + ".CPROD.JSON");
                    resultdata.Properties.Set("Version", Data.Properties.Get("Version"));
                    resultdata.Properties.Set("TotalCPRLevel", Data.Properties.Get("TotalCPRLevel"));
                    resultdata.Properties.Set("TotalCCLevel", Data.Properties.Get("TotalCCLevel"));
                    resultdata.Properties.Set("TotalCCCLevel", Data.Properties.Get("TotalCCCLevel"));
                    resultdata.Properties.Set("TotalCCRLevel", Data.Properties.Get("TotalCCRLevel"));
                    resultdata.Properties.Set("TotalCCILevel", Data.Properties.Get("TotalCCILevel"));
                    resultdata.Properties.Set("TotalCCPLevel", Data.Properties.Get("TotalCCPLevel"));
                    resultdata.Properties.Set("TotalARLevel", Data.Properties.Get("TotalARLevel"));
                    resultdata.Properties.Set("TotalHOTLevel", Data.Properties.Get("TotalHOTLevel"));
                    resultdata.Properties.Set("TotalCCFLevel", Data.Properties.Get("TotalCCFLevel"));
                    resultdata.Properties.Set("MAXCCRunCount", Data.Properties.Get("MAXCCRunCount"));
                    resultdata.Properties.Set("MAXARRunCount", Data.Properties.Get("MAXARRunCount"));
                    resultdata.Properties.Set("MaxCycleCount", Data.Properties.Get("MaxCycleCount"));
                    resultdata.Properties.Set("RowKey", rowkey);
                    // Inserting at index 0 puts the newest result first. If the insert throws, the
                    // entry is appended at the end instead.
                    try
                    {
                        localresultdata.Items.Insert(0, resultdata);
                    }
                    catch
                    {
                        localresultdata.Items.Add(resultdata);
                    }

                    // The full DataItem tree goes to the .CPR.JSON file and the parser's raw
                    // streaming data to the .CPROD.JSON file, both in the app data directory.
                    DataController.SaveDataItem(Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, Data.Guid + ".CPR.JSON"), Data);
                    DataController.SaveDataObject(Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, Data.Guid + ".CPROD.JSON"), _CPRDataParaser.CurrentStreamingData);
                    // The cloud payload prefers the BLE device's id and name, falling back to the
                    // serial device id and the panel's Name. It carries the parser totals as their
                    // own types, not as strings.
                    CPREvalP400CompleteData completeData = new CPREvalP400CompleteData()
                    {
                        DeviceID = Device?.Id.ToString() ?? BTSDevice?.DeviceID,
                        DeviceName = Device?.Name ?? Name,
                        TotalCPRLevel = _CPRDataParaser.TotalCPRLevel,
                        TotalCCLevel = _CPRDataParaser.TotalCCLevel,
                        TotalCCCLevel = _CPRDataParaser.TotalCCCLevel,
                        TotalCCPLevel = _CPRDataParaser.TotalCCPLevel,
                        TotalCCILevel = _CPRDataParaser.TotalCCILevel,
                        TotalCCRLevel = _CPRDataParaser.TotalCCRLevel,
                        TotalARLevel = _CPRDataParaser.TotalARLevel,
                        TotalHOTLevel = _CPRDataParaser.TotalHOTLevel,
                        TotalCCFLevel = _CPRDataParaser.TotalCCFLevel,

                    };
                    // The cloud update is awaited before the final local save that follows.
                    await UpdateOnCloud(completeData, Data.Guid);
                }
                // Persists the summary entry inserted into CPREvalResults.
                LocalStorageController.Instance.SaveAXICPRDataItem();
            }

            /// <summary>
            /// Handles each device status report. The completion flag first sets EvalStatus and
            /// IsEvalCompleted, but the mode branches below may set IsEvalCompleted back to false.
            /// As an async void handler, its awaited speech calls finish after the caller has
            /// already returned.
            /// </summary>
            private async void OnCPRDataUpdated(DeviceService.CPRDeviceStatus data)
            {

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

                // Mode 0 is training and mode 1 is evaluation. Any other value leaves the
                // mode-related flags as they were, and only the status, version and disconnect
                // handling below apply.
                var mode = data.Mode;
                switch (mode)
                { 
                    // Training resets the panel view, turns parser evaluation off, posts the start
                    // messages to the chat panel and clears IsEvalCompleted, whatever the
                    // completion flag said.
                    case 0:
                        Mode = "교육모드";
                        IsSelfTrainingMode = true;
                        IsEvalMode = false;
                        IsEvalStata = true;
                        IsEvalCompleted = false;
                        _CPRDataParaser.IsEvaluationMode = false;
                        CPREvalPanelContent?.InitView();
                        ChatPELTAVIAViewPanelContent?.Add("AddStartEval", null, null, null, null, true);
                        ChatPELTAVIAViewPanelContent?.Add("AddStartEvalMsg", null, "교육모드입니다. 가슴압박을 시작하세요", null, null, true);
                        OnPropertyChanged("IsEvalMode");
                        OnPropertyChanged("IsSelfTrainingMode");
                        break;
                    case 1:
                        Mode = "평가모드";
                        // The version code is compared as a string: "32" selects P400 and "17"
                        // selects L330. Any other code skips evaluation setup entirely.
                        switch(data.Version.ToString())
                        { 
                            case "32":
                                Version = "P400";
                                // Non-realtime P400 reports only set the evaluation flags, raise
                                // two notifications and break out of the version switch. The
                                // parser's evaluation flag, speech and chat messages are left
                                // untouched. Realtime reports reset the view and go on with the
                                // full start sequence.
                                if (data.IsRealtimeMode)
                                {
                                    CPREvalPanelContent?.InitView();
                                }
                                else
                                {
                                    IsEvalStata = true;
                                    IsEvalMode = true;
                                    OnPropertyChanged("IsEvalMode");
                                    OnPropertyChanged("IsSelfTrainingMode");
                                    break;
                                }
                                IsSelfTrainingMode = false;
                                IsEvalMode = true;
                                IsEvalStata = false;
                                IsEvalCompleted = false;
                                _CPRDataParaser.IsEvaluationMode = true;
                                // The spoken announcement mentions breaths only when MAXARRunCount
                                // is above zero. With 30 compressions, 2 breaths and 5 cycles it
                                // names all three numbers. With 0 breaths it names only the
                                // compression and cycle counts. Speech is awaited before the chat
                                // messages are posted.
                                if (_CPRDataParaser.MAXARRunCount > 0)
                                {
                                    await AXIAPIController.SynthesisToSpeakerFromCSAsync($"가슴압박 {_CPRDataParaser.MAXCCRunCount}회와 인공호흡{_CPRDataParaser.MAXARRunCount}회로  {_CPRDataParaser.MaxCycleCount}회 반복합니다.");
                                }
                                else
                                {
                                    await AXIAPIController.SynthesisToSpeakerFromCSAsync($"가슴압박 {_CPRDataParaser.MAXCCRunCount}회와 {_CPRDataParaser.MaxCycleCount} 싸이클을 반복합니다.");
                                }
                                ChatPELTAVIAViewPanelContent?.Add("AddStartEval", null, null, null, null, true);
                                ChatPELTAVIAViewPanelContent?.Add("AddStartEvalMsg", null, "CPR 평가를 시작합니다. 자세를 준비하고 3초후 가슴압박을 시작하세요", null, null, true);
                                OnPropertyChanged("IsEvalMode");
                                OnPropertyChanged("IsSelfTrainingMode");
                                break;
                            // L330 speaks through the platform TextToSpeech and posts the same
                            // chat messages. It does not change IsEvalMode, IsSelfTrainingMode or
                            // the parser's evaluation flag.
                            case "17":
                                Version = "L330";
                                IsEvalStata = false;
                                IsEvalCompleted = false;
                                await TextToSpeech.Default.SpeakAsync("평가 모드입니다.");
                                ChatPELTAVIAViewPanelContent?.Add("AddStartEval", null, null, null, null, true);
                                ChatPELTAVIAViewPanelContent?.Add("AddStartEvalMsg", null, "CPR 평가를 시작합니다. 자세를 준비하고 3초후 가슴압박을 시작하세요", null, null, true);
                                break;
                        }
                        break;
                }
                
                // Version is set again regardless of mode, so training-mode and unknown-mode
                // reports still update it.
                switch (data.Version.ToString())
                { 
                    case "32":
                        Version = "P400";
                        break;
                    case "17":
                        Version = "L330";
                        break;
                }

                // These notifications run on every report. IsEvalMode and IsSelfTrainingMode are
                // raised only inside the branches that change them.
                OnPropertyChanged("Mode");
                OnPropertyChanged("EvalStatus");
                OnPropertyChanged("Version");
                OnPropertyChanged("IsEvalStata");
                OnPropertyChanged("IsEvalCompleted");
                OnPropertyChanged("CurrentCPREnvData");
                // Any status report counts as proof of connection and clears the disconnected
                // flag.
                if (IsDeviceDisconnected)
                {
                    IsDeviceDisconnected = false;
                    OnPropertyChanged("IsDeviceDisconnected");


                }
                // The raw status goes to the panel content last, after every property has been
                // updated and announced.
                CPREvalPanelContent?.UdapteStatus(data);

            }



        }


        /// <summary>
        /// Decodes the bytes, resamples them to exactly width by height with a Mitchell cubic
        /// filter and encodes the result as PNG. The aspect ratio is not kept, so an 800x600 image
        /// resized to 200x200 comes out stretched.
        /// </summary>
        public class ImageResizer
        {
            public static byte[]? ResizeImage(byte[] imageData, int width, int height)
            {
                using var stream = new MemoryStream(imageData);
                {
                    using var bitmap = SKBitmap.Decode(stream);
                    using var resized = bitmap.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKCubicResampler.Mitchell));

                    using (var image = SKImage.FromBitmap(resized))
                    using (var output = new MemoryStream())
                    {
                        image.Encode(SKEncodedImageFormat.Png, 90).SaveTo(output);
                        return output.ToArray();
                    }
                }
            }
        }




        public partial class AnswerPanel : ObservableObject
        {

            /// <summary>
            /// Raises change notifications for all six answer properties at once. Bindings then
            /// reread values that were assigned without notifying, for example through the
            /// auto-property below.
            /// </summary>
            public void Update()
            {

                OnPropertyChanged(nameof(Answer1Text));
                OnPropertyChanged(nameof(Answer2Text));
                OnPropertyChanged(nameof(Answer3Text));
                OnPropertyChanged(nameof(Answer1TextRequestBK));
                OnPropertyChanged(nameof(Answer2TextRequestBK));
                OnPropertyChanged(nameof(Answer3TextRequestBK));
            }
            /// <summary>
            /// A plain auto-property that raises nothing when set, so callers rely on Update to
            /// refresh bindings.
            /// </summary>
            public string? Answer1Text { get; set; }
        }

    }

}
