/*
 * Handles status reports from a CPR training device, saves finished evaluations, refreshes
 * answer-panel bindings and resizes images. Each device status report goes through UpdateStatus.
 * It turns the numeric mode and version codes into display strings and flags, speaks or posts
 * start prompts, raises change notifications and finally passes the report on to the panel
 * content. SaveCPREvalPanelData reads the totals and the per-event sequence collected by
 * _CPRDataParaser and builds a tree of DataItem objects. It then adds a summary entry to the
 * shared local CPREvalResults list, writes two JSON files named after the tree's Guid and sends
 * the totals to the cloud. AnswerPanel and ImageResizer stand apart from that flow: the first
 * republishes its text properties to bindings, and the second re-encodes image bytes at a fixed
 * size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using static System.Net.Mime.MediaTypeNames;
using System.Security.Cryptography.X509Certificates;
using System.Runtime;
using System.Threading.Tasks;
using System.CodeDom.Compiler;
using DravaRen.Data;
using DravaRen.Synthesis;
using Microsoft.Maui.Controls.Shapes;
using DravaRen.Helpers;
using TalmeRix.AXIUI;
using TalmeRix.AXIUI.AXIUIComponents.BasicComponents;
using TalmeRix.Service;
using System.Runtime.ConstrainedExecution;
using Windows.Media.Audio;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Windows.Media.Editing;
using DeviceServices;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using Microsoft.Maui.ApplicationModel;
using System.ComponentModel;
using Windows.Storage;
using Microsoft.Maui.Platform;
using Windows.ApplicationModel.VoiceCommands;
using Windows.UI.Text;
using Microsoft.Maui.Controls.Compatibility;
using Microsoft.Maui.Primitives;
using Plugin.BLE.Abstractions.Contracts;
using Microsoft.Maui.Dispatching;
using Windows.ApplicationModel.Activation;
using SkiaSharp;
using Syncfusion.Maui.Core.Carousel;
using Windows.Media.PlayTo;
using static Microsoft.Maui.ApplicationModel.Permissions;
using ABI.System;
using DravaRen.Devices;
using Windows.Devices.WiFiDirect;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;
using DravaRen.EnvManagement;
using static Plugin.BLE.Abstractions.Contracts.ICharacteristic;
using static Windows.Media.Devices.CallControl;
using Windows.Media.Devices;
using Image = SkiaSharp.SKBitmap;

namespace TalmeRix;

public partial class TalmeRixKioskModePage : ContentPage
{
    #region CPR Class
    public partial class CPREvalPanel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Applies one device status report to the panel's bound state in a fixed order. It derives
        /// the completion flag, lets the mode switch override flags, sets Version from the code,
        /// notifies bindings, and hands the report to CPREvalPanelContent last, so that content
        /// sees the panel state already updated. Because it is async void, callers cannot await it,
        /// and awaited speech inside a branch holds back the chat messages and notifications after
        /// it until speaking finishes.
        /// </summary>
        public async void UpdateStatus(DeviceService.CPRDeviceStatus data)
        {
            // The IsEvalCompleted value set here is only provisional. Mode 0, the real-time P400
            // branch and the L330 branch all reset it to false. It stays true only for a
            // non-real-time P400 report, a mode 1 report with another version code, or a mode code
            // other than 0 or 1.
            if (data.IsCPREvalCompleteMode)
            {
                this.EvalStatus = "평가완료상태";
                this.IsEvalCompleted = true;
            }
            else
            {
                this.EvalStatus = "평가중상태";
                this.IsEvalCompleted = false;
            }
            // Only mode codes 0 and 1 are handled. Any other value leaves Mode and the mode flags
            // as they were, although the notifications below still fire.
            switch (data.Mode)
            {
                // Training mode resets the view and posts the training prompt. Unlike the
                // real-time evaluation branch, it sets IsEvalStata to true.
                case 0: // 일반모드
                    Mode = "교육모드";
                    IsSelfTrainingMode = true;
                    IsEvalMode = false;
                    IsEvalStata = true;
                    IsEvalCompleted = false;
                    // The parser's evaluation flag is kept in step with IsEvalMode in both the
                    // training branch and the real-time evaluation branch.
                    _CPRDataParaser.IsEvaluationMode = false;
                    //여기서 화면 딜레이뷰 초기화 (화면 자세로 돌아가기.)
                    CPREvalPanelContent?.InitView();
                    // Two chat entries are posted in order: a start marker, then a message entry
                    // whose text is passed as the third argument with a null second argument.
                    this.ChatPELTAVIAViewPanelContent?.Add("AddStartEval");
                    this.ChatPELTAVIAViewPanelContent?.Add("AddStartEvalMsg", null,"교육모드입니다. 가슴압박을 시작하세요");
                    OnPropertyChanged(nameof(IsEvalMode));
                    OnPropertyChanged(nameof(IsSelfTrainingMode));
                    break;
                case 1: // 평가모드
                    Mode = "평가모드";
                    // Within evaluation mode only version codes 32 and 17 get their own handling.
                    // Any other code changes nothing here beyond Mode.
                    switch (data.Version)
                    {
                        case 32:
                            this.Version = "P400";
                            // Only a real-time P400 report starts a fresh evaluation: it resets
                            // the view, switches the flags from training to evaluation and turns
                            // on the parser's evaluation flag.
                            if(data.IsRealtimeMode)
                            {
                                CPREvalPanelContent?.InitView();
                                IsSelfTrainingMode = false;
                                IsEvalMode = true;
                                IsEvalStata = false;
                                IsEvalCompleted = false;
                                _CPRDataParaser.IsEvaluationMode = true;
                                // The spoken announcement depends on whether breaths are part of a
                                // cycle. With MAXCCRunCount 30, MAXARRunCount 2 and MaxCycleCount
                                // 5, it announces 30 compressions and 2 breaths repeated 5 times.
                                // With MAXARRunCount 0, it announces only 30 compressions over 5
                                // cycles. The chat entries appear after the announcement has been
                                // spoken.
                                if (_CPRDataParaser.MAXARRunCount > 0)
                                    await DravaRen.Helpers.AXIAPIController.SynthesisToSpeakerFromCSAsync($"가슴압박 {_CPRDataParaser.MAXCCRunCount}회와 인공호흡{_CPRDataParaser.MAXARRunCount}회로  {_CPRDataParaser.MaxCycleCount}회 반복합니다.");
                                else
                                    await DravaRen.Helpers.AXIAPIController.SynthesisToSpeakerFromCSAsync($"가슴압박 {_CPRDataParaser.MAXCCRunCount}회와 {_CPRDataParaser.MaxCycleCount} 싸이클을 반복합니다.");
                                this.ChatPELTAVIAViewPanelContent?.Add("AddStartEval");
                                this.ChatPELTAVIAViewPanelContent?.Add("AddStartEvalMsg", null,"CPR 평가를 시작합니다. 자세를 준비하고 3초후 가슴압박을 시작하세요");
                                OnPropertyChanged(nameof(IsEvalMode));
                                OnPropertyChanged(nameof(IsSelfTrainingMode));
                            }
                            else
                            {
                                // Without the real-time flag, a P400 report only marks evaluation
                                // mode. It does not reset the view, clear IsSelfTrainingMode or
                                // touch the parser.
                                IsEvalStata = true;
                                IsEvalMode = true;
                                OnPropertyChanged(nameof(IsEvalMode));
                                OnPropertyChanged(nameof(IsSelfTrainingMode));
                            }
                            break;
                        // The L330 branch speaks through the MAUI TextToSpeech service instead of
                        // the synthesis helper. It leaves the view, IsEvalMode, IsSelfTrainingMode
                        // and the parser flag unchanged.
                        case 17:
                            this.Version = "L330";
                            IsEvalStata = false;
                            IsEvalCompleted = false;
                            await Microsoft.Maui.Media.TextToSpeech.Default.SpeakAsync("평가 모드입니다.");
                            this.ChatPELTAVIAViewPanelContent?.Add("AddStartEval");
                            this.ChatPELTAVIAViewPanelContent?.Add("AddStartEvalMsg", null,"CPR 평가를 시작합니다. 자세를 준비하고 3초후 가슴압박을 시작하세요");
                            break;
                    }
                    break;
            }
            // Version is set again outside the mode switch, so training-mode and unhandled-mode
            // reports also get a version label. Codes other than 32 and 17 keep the previous
            // label.
            switch (data.Version)
            {
                case 32:
                    this.Version = "P400";
                    break;
                case 17:
                    this.Version = "L330";
                    break;
            }
            // Notifications are raised for every display property whichever branch ran, including
            // CurrentCPREnvData, which this method does not assign.
            OnPropertyChanged(nameof(Mode));
            OnPropertyChanged(nameof(EvalStatus));
            OnPropertyChanged(nameof(Version));
            OnPropertyChanged(nameof(IsEvalStata));
            OnPropertyChanged(nameof(IsEvalCompleted));
            OnPropertyChanged(nameof(CurrentCPREnvData));


            // A status report arriving means the device is communicating, so a set disconnected
            // flag is cleared. The notification is raised only when the flag actually changes.
            if (this.IsDeviceDisconnected)
            {
                this.IsDeviceDisconnected = false;
                this.OnPropertyChanged(nameof(IsDeviceDisconnected));
            }

            CPREvalPanelContent?.UdapteStatus(data);
        }

        /// <summary>
        /// Collects the finished evaluation into a DataItem tree, records it and persists it. The
        /// steps run in this order: build the root and its properties, add one child per handled
        /// sequence entry, ensure the CPREvalResults container exists, add a summary entry to it,
        /// write the two JSON files, upload the totals, then save local storage.
        /// </summary>
        public async Task SaveCPREvalPanelData(string file, DateTime date)
        {
            // The new root replaces whatever Data held before. Its Guid, an uppercase 36-character
            // string, later names both JSON files and becomes the summary entry's Guid.
            Data = new DravaRen.Data.DataItem
            {
                Name = "CPRDataP400",
                Guid = System.Guid.NewGuid().ToString().ToUpper(),
                Properties = new DravaRen.Data.Properties(),
                Items = new List<DataItem>(),
            };
            // DeviceKind is written as "Bluetooth" for either communication kind. Only DeviceID
            // depends on CurrentCPRCommKind, and for any other kind no DeviceID is set.
            Data.Properties.Set("DeviceKind", "Bluetooth");
            switch (CurrentCPRCommKind)
            {
                case CPRCommKind.Bluetooth:
                    Data.Properties.Set("DeviceID", Device?.Id.ToString());
                    break;
                case CPRCommKind.BluetoothSerial:
                    Data.Properties.Set("DeviceID", BTSDevice?.DeviceID);
                    break;
            }
            Data.Properties.Set("DeviceName", Name);
            Data.Properties.Set("Version", "P");
            // The start time comes from _starttime and the end time from the current UTC clock,
            // both in the round-trip "O" format so they parse back exactly. The keys are spelled
            // Timeestamp and LastTimeestamp, and readers must use the same spelling.
            Data.Properties.Set("Timeestamp", _starttime.ToString("O"));
            Data.Properties.Set("PanelGuid", Guid);

            Data.Properties.Set("EvalUserName", EvalUserName);
            Data.Properties.Set("EvalUserContact", EvalUserContact);
            Data.Properties.Set("EvalUserGuid", EvalUserGuid);
            Data.Properties.Set("EvalUserKey", EvalUserKey);
            Data.Properties.Set("EvalUserAge", EvalUserAge);
            Data.Properties.Set("EvalUserGender", EvalUserGender);
            Data.Properties.Set("MicroCode", MicroCode);

            // The configured cycle limits and the parser's totals are stored as strings, because
            // the property bag is filled with string values throughout.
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
            // Video properties are added only for a non-empty file name, so results without a
            // video have neither key on the root.
            if (!String.IsNullOrEmpty(file))
            {
                Data.Properties.Set("EvalVideoFile", file);
                Data.Properties.Set("EvalVideoRecordDate", date.ToString("O"));
            }
            // refGuid is a second identifier, stored as RowKey on both the root and the summary
            // entry. It is separate from the root Guid used for file names.
            string refGuid = System.Guid.NewGuid().ToString().ToUpper();
            Data.Properties.Set("RowKey", refGuid);

            // Each sequence entry becomes one child in the parser's list order. Entries whose
            // DataKind matches neither handled string are skipped without error.
            foreach (CPRSequenceData currentCPREvalListItemData in _CPRDataParaser.CurrentCPREvalListData)
            {
                switch (currentCPREvalListItemData.DataKind)
                {
                    // A compression event becomes a leaf item. It carries the cycle and
                    // compression counters from the sequence entry, plus depth, relaxation,
                    // posture, interval and event time from the event data.
                    case "CRPEvalCCEventData":
                        var data = currentCPREvalListItemData.Data as CRPEvalCCEventData;

                        var itemz = new DataItem
                        {
                            Name = "CRPEvalCCEventData",
                            Guid = System.Guid.NewGuid().ToString().ToUpper(),
                            Properties = new DravaRen.Data.Properties(),
                            Items = new List<DataItem>(),
                        };

                        itemz.Properties.Set("TimeStamp", data.Date.ToString("O"));
                        itemz.Properties.Set("CycleCount", currentCPREvalListItemData.CycleCount.ToString());
                        itemz.Properties.Set("CCRunCount", currentCPREvalListItemData.CCRunCount.ToString());
                        itemz.Properties.Set("CompressDept", data.CompressDept.ToString());
                        itemz.Properties.Set("RelaxationHeight", data.RelaxationHeight.ToString());
                        itemz.Properties.Set("IsCompressPostureStatus", data.IsCompressPostureStatus.ToString());
                        itemz.Properties.Set("CompressInterval", data.CompressInterval.ToString());
                        itemz.Properties.Set("EventTimestamp", data.EventTimestamp.ToString());
                        Data?.Items.Add(itemz);
                        break;
                    // A breathing event becomes an item with its own children, one per element of
                    // dataz.List. Each child is stamped with the same cycle and breath counters as
                    // its parent.
                    case "CRPEvalAREventData":
                        var dataz = currentCPREvalListItemData.Data as CRPEvalAREventData;

                        var itemz1 = new DataItem
                        {
                            Name = "CRPEvalAREventData",
                            Guid = System.Guid.NewGuid().ToString().ToUpper(),
                            Properties = new DravaRen.Data.Properties(),
                            Items = new List<DataItem>(),
                        };
                        itemz1.Properties.Set("TimeStamp", dataz.Date.ToString("O"));
                        itemz1.Properties.Set("CycleCount", currentCPREvalListItemData.CycleCount.ToString());
                        itemz1.Properties.Set("ARRunCount", currentCPREvalListItemData.ARRunCount.ToString());
                        itemz1.Properties.Set("HOT", dataz.HOT.ToString());
                        itemz1.Properties.Set("PostureChangeTime1", dataz.PostureChangeTime1.ToString());
                        itemz1.Properties.Set("PostureChangeTime2", dataz.PostureChangeTime2.ToString());
                        itemz1.Properties.Set("EventTimestamp", dataz.EventTimestamp.ToString());

                        foreach (var item in dataz.List)
                        {
                            var item1 = new DataItem
                            {
                                Name = "CRPEvalARItemEventData",
                                Guid = System.Guid.NewGuid().ToString().ToUpper(),
                                Properties = new DravaRen.Data.Properties(),
                                Items = new List<DataItem>(),
                            };

                            item1.Properties.Set("TimeStamp", item.Date.ToString("O"));
                            item1.Properties.Set("CycleCount", currentCPREvalListItemData.CycleCount.ToString());
                            item1.Properties.Set("ARRunCount", currentCPREvalListItemData.ARRunCount.ToString());
                            item1.Properties.Set("BreathingCapacity", item.BreathingCapacity.ToString());
                            item1.Properties.Set("BreathingInHTime", item.BreathingInHTime.ToString());
                            item1.Properties.Set("BreathingExHTime", item.BreathingExHTime.ToString());
                            item1.Properties.Set("BreathingTime", item.BreathingTime.ToString());
                            item1.Properties.Set("EventTimestamp", item.EventTimestamp.ToString());

                            itemz1?.Items.Add(item1);
                        }
                        Data?.Items.Add(itemz1);
                        break;
                }
            }

            // The CPREvalResults container is looked up by name in the local CPR data item. When
            // it is absent, it is created, added and saved at once, so the container is stored
            // even if later steps fail.
            DravaRen.Data.DataItem cPREvalResultsData = DravaRen.Helpers.LocalStorageController.Instance.GetAXICPRDataItem().GetDataItemByName("CPREvalResults");
            if (cPREvalResultsData == null)
            {
                cPREvalResultsData = new DravaRen.Data.DataItem
                {
                    Name = "CPREvalResults",
                    Guid = System.Guid.NewGuid().ToString().ToUpper(),
                    Properties = new DravaRen.Data.Properties(),
                    Items = new List<DataItem>(),
                };
                DravaRen.Helpers.LocalStorageController.Instance.GetAXICPRDataItem().Items.Add(cPREvalResultsData);
                DravaRen.Helpers.LocalStorageController.Instance.SaveAXICPRDataItem();
            }

            // Everything below hangs on Data: the summary entry, the two files and the cloud
            // upload.
            if (Data != null)
            {
                Data.Properties.Set("FileName", Data.Guid + ".CPR.JSON");
                Data.Properties.Set("ODFileName", Data.Guid + ".CPROD.JSON");

                // The summary entry shares Data's Guid and copies the user fields and stored
                // totals from Data's properties, so a results list can be shown without opening
                // the per-evaluation file.
                DataItem cprEvalResult = new DataItem
                {
                    Name = "LocalCPREvalP400Result",
                    Guid = Data.Guid,
                    Properties = new DravaRen.Data.Properties(),
                    Items = new List<DataItem>(),
                };
                cprEvalResult.Properties.Set("EvalUserName", EvalUserName);
                cprEvalResult.Properties.Set("EvalUserContact", EvalUserContact);
                cprEvalResult.Properties.Set("EvalUserGuid", EvalUserGuid);
                cprEvalResult.Properties.Set("EvalUserKey", EvalUserKey);
                cprEvalResult.Properties.Set("EvalUserAge", EvalUserAge);
                cprEvalResult.Properties.Set("EvalUserGender", EvalUserGender);
                cprEvalResult.Properties.Set("MicroCode", MicroCode);

                cprEvalResult.Properties.Set("DataKind", Data.Properties.Get("DataKind"));
                cprEvalResult.Properties.Set("EvalVideoFile", Data.Properties.Get("EvalVideoFile"));
                cprEvalResult.Properties.Set("EvalVideoRecordDate", Data.Properties.Get("EvalVideoRecordDate"));
                cprEvalResult.Properties.Set("DeviceID", Data.Properties.Get("DeviceID"));
                cprEvalResult.Properties.Set("DeviceName", Data.Properties.Get("DeviceName"));
                cprEvalResult.Properties.Set("Timeestamp", Data.Properties.Get("Timeestamp"));
                cprEvalResult.Properties.Set("LastTimeestamp", Data.Properties.Get("LastTimeestamp"));
                cprEvalResult.Properties.Set("PanelGuid", Data.Properties.Get("PanelGuid"));
                cprEvalResult.Properties.Set("FileName", Data.Guid + ".CPR.JSON");
                cprEvalResult.Properties.Set("ODFileName", Data.Guid + ".CPROD.JSON");
                cprEvalResult.Properties.Set("Version", Data.Properties.Get("Version"));
                cprEvalResult.Properties.Set("TotalCPRLevel", Data.Properties.Get("TotalCPRLevel"));
                cprEvalResult.Properties.Set("TotalCCLevel", Data.Properties.Get("TotalCCLevel"));
                cprEvalResult.Properties.Set("TotalCCCLevel", Data.Properties.Get("TotalCCCLevel"));
                cprEvalResult.Properties.Set("TotalCCRLevel", Data.Properties.Get("TotalCCRLevel"));
                cprEvalResult.Properties.Set("TotalCCILevel", Data.Properties.Get("TotalCCILevel"));
                cprEvalResult.Properties.Set("TotalCCPLevel", Data.Properties.Get("TotalCCPLevel"));
                cprEvalResult.Properties.Set("TotalARLevel", Data.Properties.Get("TotalARLevel"));
                cprEvalResult.Properties.Set("TotalHOTLevel", Data.Properties.Get("TotalHOTLevel"));
                cprEvalResult.Properties.Set("TotalCCFLevel", Data.Properties.Get("TotalCCFLevel"));
                cprEvalResult.Properties.Set("MAXCCRunCount", Data.Properties.Get("MAXCCRunCount"));
                cprEvalResult.Properties.Set("MAXARRunCount", Data.Properties.Get("MAXARRunCount"));
                cprEvalResult.Properties.Set("MaxCycleCount", Data.Properties.Get("MaxCycleCount"));

                cprEvalResult.Properties.Set("RowKey", refGuid);
                // Inserting at index 0 keeps the newest result first. If the insert throws, the
                // entry is appended instead so the result is still listed.
                try
                {
                    cPREvalResultsData.Items.Insert(0, cprEvalResult);
                }
                catch
                {
                    cPREvalResultsData.Items.Add(cprEvalResult);
                }

                // The DataItem tree goes to the Guid-named .CPR.JSON file and the parser's
                // streaming data to the .CPROD.JSON file, both in the app data directory. These
                // are the same names stored in FileName and ODFileName.
                DataController.SaveDataItem(System.IO.Path.Combine(FileSystem.AppDataDirectory, Data.Guid + ".CPR.JSON"), Data);
                DataController.SaveDataObject(System.IO.Path.Combine(FileSystem.AppDataDirectory, Data.Guid + ".CPROD.JSON"), _CPRDataParaser.CurrentStreamingData);

                // The cloud payload prefers the BLE device's Id and Name. It falls back to
                // BTSDevice's ID and the panel's Name when Device is null.
                CPREvalP400CompleteData c = new CPREvalP400CompleteData { DeviceID = Device?.Id.ToString() ?? BTSDevice?.DeviceID, DeviceName = Device?.Name ?? Name, TotalCPRLevel = _CPRDataParaser.TotalCPRLevel, TotalCCLevel = _CPRDataParaser.TotalCCLevel, TotalCCCLevel = _CPRDataParaser.TotalCCCLevel, TotalCCPLevel = _CPRDataParaser.TotalCCPLevel, TotalCCILevel = _CPRDataParaser.TotalCCILevel, TotalCCRLevel = _CPRDataParaser.TotalCCRLevel, TotalARLevel = _CPRDataParaser.TotalARLevel, TotalHOTLevel = _CPRDataParaser.TotalHOTLevel, TotalCCFLevel = _CPRDataParaser.TotalCCFLevel };
                // The upload is awaited before the final save. If UpdateOnCloud throws, the local
                // save below is skipped although both JSON files are already written.
                await UpdateOnCloud(c, Data.Guid);
            }
            // Saves the local CPR data item, which now holds the new summary entry at the front of
            // CPREvalResults.
            DravaRen.Helpers.LocalStorageController.Instance.SaveAXICPRDataItem();

        }

    }
    #endregion

    #region AnswerPanel
    public partial class AnswerPanel : DravaRen.Helpers.ObservableObject
    {
        /// <summary>
        /// These plain auto-properties raise no change notification when set, so Update must be
        /// called after assigning them for bindings to refresh.
        /// </summary>
        public string Answer1Text { get; set; }
        public string Answer2Text { get; set; }
        public string Answer3Text { get; set; }

        /// <summary>
        /// Raises change notifications for the three answer texts and their three RequestBK
        /// counterparts in one pass.
        /// </summary>
        public void Update()
        {
            this.OnPropertyChanged(nameof(Answer1Text));
            this.OnPropertyChanged(nameof(Answer2Text));
            this.OnPropertyChanged(nameof(Answer3Text));

            this.OnPropertyChanged(nameof(Answer1TextRequestBK));
            this.OnPropertyChanged(nameof(Answer2TextRequestBK));
            this.OnPropertyChanged(nameof(Answer3TextRequestBK));
        }
    }
    #endregion

    #region ImageResizer
    /// <summary>
    /// A stateless holder; its only member shown is the static ResizeImage.
    /// </summary>
    public class ImageResizer
    {
        /// <summary>
        /// Decodes the bytes, scales them to exactly width by height and returns PNG bytes whatever
        /// the input format. The aspect ratio is not preserved: a 400×200 image resized to 100×100
        /// shrinks four times horizontally and twice vertically.
        /// </summary>
        public static byte[] ResizeImage(byte[] imageData, int width, int height)
        {
            // The nested using blocks dispose every intermediate Skia object and stream when the
            // method returns, including on the return from the innermost block.
            using (var ms = new MemoryStream(imageData))
            {
                // SKBitmap으로 디코딩
                using (var originalBitmap = SKBitmap.Decode(ms))
                {
                    // 지정된 크기로 리사이즈
                    using (var resizedBitmap = originalBitmap.Resize(new SKImageInfo(width, height), SKFilterQuality.High))
                    {
                        // SKImage로 변환
                        using (var image = SKImage.FromBitmap(resizedBitmap))
                        {
                            // 리사이즈된 이미지를 메모리 스트림으로 저장
                            using (var outMs = new MemoryStream())
                            {
                                // ToArray copies the encoded bytes out before the stream is
                                // disposed, so the returned array outlives all the disposed
                                // objects.
                                image.Encode(SKEncodedImageFormat.Png, 90).SaveTo(outMs);
                                return outMs.ToArray();
                            }
                        }
                    }
                }
            }
        }
    }
    #endregion
}
