/*
 * Finishes a CPR evaluation for one device panel and reacts to device status reports. When a
 * completed result arrives, the panel posts it to the chat view on the UI thread and writes its
 * scores into the record held in Data. It saves that record as <Guid>.CPR.JSON in app data,
 * inserts a matching summary at the front of the CPREvalResults index, and starts a background
 * upload. Status reports set the mode, evaluation and version labels, the parser's evaluation flag
 * and the chat prompts, then raise change notifications by name. The uploads read the saved file
 * from disk, so the file must be written before UpdateOnCloud runs.
 */
using CommunityToolkit.Maui.Views;
using DravaRen.Data;
using DravaRen.Helpers;
using TalmeRix.CloudServices;
using DeviceService;
using TalmeRix.Helpers;

using Plugin.BLE.Abstractions.Contracts;
using Newtonsoft.Json;
using RGPopup.Maui.Extensions;
using System.Diagnostics;
using System.Text;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Timers;

using DateTime = System.DateTime;
using File = System.IO.File;
using ApplicationModel = Microsoft.Maui.ApplicationModel;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using TalmeRix.Views;
using TalmeRix.TableDataEntity.Specific;
using System.Linq;
using Microsoft.Maui.Media;
using System.Net.Mail;
using TalmeRix.Services;
namespace TalmeRix;

public partial class TalmeRixMultiUserPage : ContentPage
{
    public partial class CPREvalPanel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Takes each finished evaluation; date and file describe an optional recorded video. Each
        /// call overwrites the same keys on Data, gives it a fresh RowKey and adds one more index
        /// entry. Two calls on the same Data therefore give two index entries that share one Guid
        /// and one file name, and the file on disk holds only the latest scores.
        /// </summary>
        public void UpdateCompleteData(DeviceService.CRPEvalCompleteData data, DateTime date, string file = null)
        {
            // Dispatch queues the chat entry on the UI thread and returns at once, so the entry
            // may be added after the rest of this method has run.
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
            {

                 ChatPELTAVIAViewPanelContent.Add("AddEvalData", "CRPEvalCompleteData", data, null, MDXItemCommand);
            });



            IsEvalCompleted = true;
            OnPropertyChanged("IsEvalCompleted");

            // The child panel, when present, receives the same result object.
            CPREvalPanelContent?.UpdateCompleteData(data);



            // These keys go into the saved result file; the same values are copied into the index
            // entry further down, so a new key must be added in both places. A record is started
            // here when no run count of 1 has started one.
            Data ??= new DataItem() { Name = "CPRData", Guid = System.Guid.NewGuid().ToString().ToUpper(), Properties = new Properties(), Items = new List<DataItem>() };
            Data.Properties.Set("DeviceID", Device.Id.ToString());
            Data.Properties.Set("DeviceName", Device.Name);
            // Timeestamp and LastTimeestamp both get the call time in UTC round-trip ("O") format;
            // CRPEvalCompleteDataViewModel reads Timeestamp back with DateTime.Parse.
            Data.Properties.Set("Timeestamp", $"{System.DateTime.UtcNow:O}");
            Data.Properties.Set("PanelGuid", this.Guid);
            Data.Properties.Set("Version", "P");
            Data.Properties.Set("LastTimeestamp", $"{System.DateTime.UtcNow:O}");
            Data.Properties.Set("DataKind", "CRPEvalCompleteData");

            // With no video file, EvalVideoFile and EvalVideoRecordDate keep whatever Data already
            // held, and the index entry below copies those values.
            if (!string.IsNullOrEmpty(file))
            {
                Data.Properties.Set("EvalVideoFile", file);
                Data.Properties.Set("EvalVideoRecordDate", date.ToString("O"));
            }

            // Scores are stored as strings. CRPEvalCompleteDataViewModel reads these same key
            // names back with int.Parse, so renaming a key here makes that parse fail.
            Data.Properties.Set("CPREvalLevel", data.CPREvalLevel.ToString());
            Data.Properties.Set("CPRDeptLevel", data.CPRDeptLevel.ToString());
            Data.Properties.Set("CPRDeptSucessCount", data.CPRDeptSucessCount.ToString());
            Data.Properties.Set("CPRSpeedLevel", data.CPRSpeedLevel.ToString());
            Data.Properties.Set("CPRSpeedSucessCount", data.CPRSpeedSucessCount.ToString());
            Data.Properties.Set("CPRRelaxLevel", data.CPRRelaxLevel.ToString());
            Data.Properties.Set("CPRRelaSucessCount", data.CPRRelaSucessCount.ToString());
            Data.Properties.Set("CPRPostureLevel", data.CPRPostureLevel.ToString());
            Data.Properties.Set("CPRPostureSucessCount", data.CPRPostureSucessCount.ToString());


            // RowKey is new on every call and is copied to the index entry, so the file record and
            // its index entry share it; Guid, by contrast, stays fixed with Data.
            var guid1 = System.Guid.NewGuid().ToString().ToUpper();
            Data.Properties.Set("RowKey", guid1);

            // The index document comes from the shared LocalStorageController instance. The
            // CPREvalResults child is created and saved only when it is absent, so later calls
            // find it by name.
            var masterDocumentItem = DravaRen.Helpers.LocalStorageController.Instance.GetAXICPRDataItem();

            var masterDataItem = masterDocumentItem.GetDataItemByName("CPREvalResults");
            if (masterDataItem == null)
            {

                masterDataItem = new DataItem();
                masterDataItem.Name = "CPREvalResults";
                masterDataItem.Guid = System.Guid.NewGuid().ToString().ToUpper();
                masterDataItem.Properties = new DravaRen.Data.Properties();
                masterDataItem.Items = new List<DataItem>();
                masterDocumentItem.Items.Add(masterDataItem);
                LocalStorageController.Instance.SaveAXICPRDataItem();
            }



            if (Data != null)
            {
                // The file name is Data.Guid followed by .CPR.JSON. The same expression is rebuilt
                // in the save call and in both UpdateOnCloud overloads, so all of them must change
                // together.
                Data.Properties.Set("FileName", Data.Guid + ".CPR.JSON");

                // The index entry carries the evaluated user's fields, which Data itself does not
                // hold, plus copies of Data's keys. Its Guid equals Data.Guid, which ties the
                // entry to its file.
                DataItem di1 = new DataItem();
                di1.Name = "LocalCPREvalResult"; ;
                di1.Guid = Data.Guid;
                di1.Properties = new DravaRen.Data.Properties();
                di1.Items = new List<DataItem>();
                di1.Properties.Set("EvalUserName", EvalUserName);
                di1.Properties.Set("EvalUserContact", EvalUserContact);
                di1.Properties.Set("EvalUserGuid", EvalUserGuid);
                di1.Properties.Set("EvalUserKey", EvalUserKey);
                di1.Properties.Set("EvalUserAge", EvalUserAge);
                di1.Properties.Set("EvalUserGender", EvalUserGender);
                di1.Properties.Set("MicroCode", MicroCode);
                di1.Properties.Set("DataKind", Data.Properties.Get("DataKind"));



                di1.Properties.Set("EvalVideoFile", Data.Properties.Get("EvalVideoFile"));
                di1.Properties.Set("EvalVideoRecordDate", Data.Properties.Get("EvalVideoRecordDate"));

                di1.Properties.Set("DeviceID", Data.Properties.Get("DeviceID"));
                di1.Properties.Set("DeviceName", Data.Properties.Get("DeviceName"));
                di1.Properties.Set("Timeestamp", Data.Properties.Get("Timeestamp"));
                di1.Properties.Set("LastTimeestamp", Data.Properties.Get("LastTimeestamp"));
                di1.Properties.Set("PanelGuid", Data.Properties.Get("PanelGuid"));
                di1.Properties.Set("FileName", Data.Guid + ".CPR.JSON");
                di1.Properties.Set("Version", Data.Properties.Get("Version"));
                di1.Properties.Set("CPREvalLevel", Data.Properties.Get("CPREvalLevel"));
                di1.Properties.Set("CPRDeptLevel", Data.Properties.Get("CPRDeptLevel"));
                di1.Properties.Set("CPRDeptSucessCount", Data.Properties.Get("CPRDeptSucessCount"));
                di1.Properties.Set("CPRSpeedLevel", Data.Properties.Get("CPRSpeedLevel"));
                di1.Properties.Set("CPRSpeedSucessCount", Data.Properties.Get("CPRSpeedSucessCount"));
                di1.Properties.Set("CPRRelaxLevel", Data.Properties.Get("CPRRelaxLevel"));
                di1.Properties.Set("CPRRelaSucessCount", Data.Properties.Get("CPRRelaSucessCount"));
                di1.Properties.Set("CPRPostureLevel", Data.Properties.Get("CPRPostureLevel"));
                di1.Properties.Set("CPRPostureSucessCount", Data.Properties.Get("CPRPostureSucessCount"));
                di1.Properties.Set("RowKey", guid1);


                try
                {
                    // Inserting at position 0 keeps the newest result first in the index; if
                    // Insert throws, the entry is appended at the end instead.
                    masterDataItem.Items.Insert(0, di1);
                }
                catch
                {
                    masterDataItem.Items.Add(di1);
                }

                // The result file must be on disk before UpdateOnCloud starts, because the upload
                // reads it from this same path.
                DravaRen.Data.DataController.SaveDataItem(Path.Combine(FileSystem.AppDataDirectory, Data.Guid + ".CPR.JSON"), Data);

                TalmeRix.Helpers.AudioHelper.Instance.PlayAudio("completeeval.mp3");
                // UpdateOnCloud is async void and is not awaited, so uploading continues in the
                // background while this method goes on to save the index.
                UpdateOnCloud(data, Data.Guid);
            }

            // This save persists the newly inserted entry; the earlier save ran only when the
            // CPREvalResults node had to be created.
            LocalStorageController.Instance.SaveAXICPRDataItem();



        }

        /// <summary>
        /// Mode, EvalStatus and Version are plain auto-properties, so bindings see their changes
        /// only through the explicit OnPropertyChanged calls at the end of UdapteStatus.
        /// </summary>
        public string Mode { get; set; }
        public string EvalStatus { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// Applies one device status report. It is async void, so callers cannot await it. In mode
        /// 0 it awaits a locale query, so the chat prompts, notifications and forwarding in that
        /// case run only after the query completes. Mode 0 sets education mode and mode 1
        /// evaluation mode; any other mode changes only the status, completion and version labels.
        /// </summary>
        public async void UdapteStatus(DeviceService.CPRDeviceStatus data)
        {


            // IsEvalCompleted follows the device's complete-mode flag here, but the mode branches
            // below can overwrite it, so mode 0 always ends with it false.
            if (data.IsCPREvalCompleteMode)
            {
                EvalStatus = "평가완료상태";
                IsEvalCompleted = true;
            }
            else
            {
                EvalStatus = "평가중상태";
                IsEvalCompleted = false;

            };

            switch (data.Mode)
            {
                case 0:
                    {

                        Mode = "교육모드";

                        IsWaitingResponse = false;

                        IsEvalStata = false;
                        HasEvalMessageView = false;
                        IsEvalCompleted = false;


   
                        // The shared parser's evaluation flag is cleared in education mode and set
                        // only in the real-time P400 branch below.
                        _CPRDataParaser.IsEvaluationMode = false;


                        var localEs = await TextToSpeech.GetLocalesAsync();

     
                        ChatPELTAVIAViewPanelContent.Add("AddStartEval", null, null, null, null);
                        ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, "교육모드입니다. 흉부압축을 시작하세요", null, null);

                        break;
                    }
                case 1:
                    {

                        Mode = "평가모드";

                        // Inside evaluation mode the device version picks the model label: 32
                        // gives P400 and 17 gives L330. Any other value leaves the flags unchanged
                        // and adds no chat prompt.
                        switch (data.Version.ToString())
                        {
                            case "32":
                                { Version= "P400"; 


                                    IsWaitingResponse = false;
                                    // Only a real-time P400 shows the message view and turns on
                                    // the parser's evaluation flag; otherwise only IsEvalStata is
                                    // set, and the other flags keep their earlier values.
                                    if (data.IsRealtimeMode)
                                    {
                                        IsEvalStata = true;
                                        HasEvalMessageView = true;
                                        // The text is built from the parser's limits at call time.
                                        // For example, counts of 30, 2 and 5 fill the placeholders
                                        // as compressions, ventilations and cycles, in that order.
                                        EvalMessageViewText = $"흉부압박 {_CPRDataParaser.MAXCCRunCount}회와 인공호흡{_CPRDataParaser.MAXARRunCount}회를  {_CPRDataParaser.MaxCycleCount}회 반복하여 평가합니다.";
                                        IsEvalCompleted = false;

                                        _CPRDataParaser.IsEvaluationMode = true;


                                        ChatPELTAVIAViewPanelContent.Add("AddStartEval", null, null, null, null);
                                        ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, "CPR 평가를 시작합니다. 자세를 준비하고 3초후 가슴압박을 시작하세요", null, null);
                                    }
                                    else
                                    {
                                        IsEvalStata = true;
                                    }

                                    break; }
                            // The L330 branch posts the start prompts but leaves the parser's
                            // evaluation flag and the message view untouched.
                            case "17":
                                { Version= "L330";
                                    IsWaitingResponse = false;

                                    IsEvalStata = false;
                                    IsEvalCompleted = false;

                                    ChatPELTAVIAViewPanelContent.Add("AddStartEval", null, null, null, null);
                                    ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, "CPR 평가를 시작합니다. 자세를 준비하고 3초후 가슴압박을 시작하세요", null, null);



                                    break; }

                            default: break;

                        }


                        break;
                    }

                default: break;
            }

            // This second mapping runs for every mode, so the Version label is updated in
            // education mode and unknown modes as well, not only inside mode 1.
            switch (data.Version.ToString())
            {
                case "32":
                    {
                        Version = "P400";
                        break;
                    }
                case "17":
                    {
                        Version = "L330";
                        break;
                    }

                default: break;
            }







            // Notifications are raised together, after every branch has assigned its values.
            OnPropertyChanged("Mode");
            OnPropertyChanged("EvalStatus");

            OnPropertyChanged("Version");


            OnPropertyChanged("IsEvalStata");

            OnPropertyChanged("HasEvalMessageView");
            OnPropertyChanged("EvalMessageViewText");
            OnPropertyChanged("IsEvalCompleted");

            OnPropertyChanged("IsWaitingResponse");
            // Any arriving status report clears a set disconnected flag and announces the change.
            if (IsDeviceDisconnected)
            {
                IsDeviceDisconnected = false;
                OnPropertyChanged("IsDeviceDisconnected");
            }

            // The child panel, when present, gets the same report after this panel's labels are
            // updated.
            CPREvalPanelContent?.UdapteStatus(data);
        }



        /// <summary>
        /// Uploads the saved result file and then registers a cloud entity for it. The work runs on
        /// the thread pool, and only while Connectivity reports internet access. With no internet,
        /// or with a communication kind other than Bluetooth or BluetoothSerial, nothing is sent
        /// and nothing is retried. Exceptions are caught and written to Trace, not rethrown.
        /// </summary>
        private async void UpdateOnCloud(CRPEvalCompleteData data, string guid)
        {
            await Task.Run(async () =>
            {
                try
                {

                    if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                    {
                        switch (CurrentCPRCommKind)
                        {
                            case CPRCommKind.Bluetooth:
                                {

                                    // The entity is keyed by a new Guid and the result Guid passed
                                    // in. JsonData holds the serialized result, and MicroCodeLink
                                    // gets a fresh 8-digit string from gen_Digits on each upload.
                                    // BlobGuid is rebuilt from Data.Guid, read when the task runs
                                    // rather than when it was started.
                                    CurrentAICPRDataItemEntity =
                                        new AICPRDataItemEntity(System.Guid.NewGuid().ToString().ToUpper(), guid)
                                        {
                                            BlobGuid = Data.Guid + ".CPR.JSON",
                                            RegiserationDate = System.DateTime.UtcNow,
                                            DataKind = "CRPEvalCompleteData",
                                            JsonData = DravaRen.Helpers.JsonDataController.GetJSONStringFromData(data),
                                            DeviceID = Name,
                                            MicroCode = MicroCode,
                                            MicroCodeLink = gen_Digits(8),
                                            PayStatus = "Assigned",
                                            UserGuid = EvalUserGuid,
                                            UserKey = EvalUserKey,
                                            UserID = EvalUserID,
                                            UserName = EvalUserName,
                                            UserContact = EvalUserContact

                                        };




                                    // The entity is saved only when the upload call returns true,
                                    // so a failed upload leaves no cloud record for this result.
                                    if (await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(Path.Combine(FileSystem.AppDataDirectory, Data.Guid + ".CPR.JSON"),
                                        Data.Guid + ".CPR.JSON", axicprdatacontainer))
                                    {

                                        await AICPRCloudServiceManagerV2.Instance.SaveAICPRDataItemEntityAsync(CurrentAICPRDataItemEntity);
                                    }




                                    break;
                                }
                            // The BluetoothSerial case builds and uploads exactly as the Bluetooth
                            // case does, so a change to one must be copied to the other.
                            case CPRCommKind.BluetoothSerial:
                                {


                                    CurrentAICPRDataItemEntity =
                                            new AICPRDataItemEntity(System.Guid.NewGuid().ToString().ToUpper(), guid)
                                            {
                                                BlobGuid = Data.Guid + ".CPR.JSON",
                                                RegiserationDate = System.DateTime.UtcNow,
                                                DataKind = "CRPEvalCompleteData",
                                                JsonData = DravaRen.Helpers.JsonDataController.GetJSONStringFromData(data),
                                                DeviceID = Name,
                                                MicroCode = MicroCode,
                                                MicroCodeLink = gen_Digits(8),
                                                PayStatus = "Assigned",
                                                UserGuid = EvalUserGuid,
                                                UserKey = EvalUserKey,
                                                UserID = EvalUserID,
                                                UserName = EvalUserName,
                                                UserContact = EvalUserContact
                                            };





                                    if (await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(Path.Combine(FileSystem.AppDataDirectory, Data.Guid + ".CPR.JSON"),
                                        Data.Guid + ".CPR.JSON", axicprdatacontainer))
                                    {



                                        await AICPRCloudServiceManagerV2.Instance.SaveAICPRDataItemEntityAsync(CurrentAICPRDataItemEntity);





                                    }
                                    break;
                                }



                            default: break;
                        }
                    }

                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                }
            });

        }


        /// <summary>
        /// Same flow for P400 results. DataKind is CPREvalP400CompleteData, and a second file,
        /// &lt;Guid&gt;.CPROD.JSON, is uploaded after the main one. Both files must already exist
        /// in app data.
        /// </summary>
        private async void UpdateOnCloud(CPREvalP400CompleteData data, string guid)
        {


            await Task.Run(async () =>
            {
                try
                {
                    if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                    {
                        switch (CurrentCPRCommKind)
                        {
                            case CPRCommKind.Bluetooth:
                                {

                                    CurrentAICPRDataItemEntity =
                                        new AICPRDataItemEntity(System.Guid.NewGuid().ToString().ToUpper(),guid)
                                        {
                                            BlobGuid = Data.Guid + ".CPR.JSON",
                                            RegiserationDate = System.DateTime.UtcNow,
                                            DataKind = "CPREvalP400CompleteData",       
                                            JsonData = DravaRen.Helpers.JsonDataController.GetJSONStringFromData(data),
                                            DeviceID = Name,
                                            MicroCode = MicroCode,
                                            MicroCodeLink = gen_Digits(8),
                                            PayStatus = "Assigned",
                                            UserGuid = EvalUserGuid,
                                            UserKey = EvalUserKey,
                                            UserID = EvalUserID,
                                            UserName = EvalUserName,
                                            UserContact = EvalUserContact

                                        };


                                

                                // The uploads are chained: the CPROD file is sent only after the
                                // CPR file succeeds, and the entity is saved only when both
                                // succeed. A failure at the second step therefore leaves the CPR
                                // blob with no saved entity.
                                if (await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(Path.Combine(FileSystem.AppDataDirectory, Data.Guid + ".CPR.JSON"),
                                    Data.Guid + ".CPR.JSON", axicprdatacontainer))
                                {
                                    if (await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(Path.Combine(FileSystem.AppDataDirectory, Data.Guid + ".CPROD.JSON"),
                                   Data.Guid + ".CPROD.JSON", axicprdatacontainer))
                                    {

                                        {

                                            await AICPRCloudServiceManagerV2.Instance.SaveAICPRDataItemEntityAsync(CurrentAICPRDataItemEntity);
                                        }
                                    }
                                }
                                break;
                                }
                            // Mirrors the Bluetooth case, including the two-step upload.
                            case CPRCommKind.BluetoothSerial:
                                {


                                    CurrentAICPRDataItemEntity =
                                            new AICPRDataItemEntity(System.Guid.NewGuid().ToString().ToUpper(), guid)
                                            {
                                                BlobGuid = Data.Guid + ".CPR.JSON",
                                                RegiserationDate = System.DateTime.UtcNow,
                                                DataKind = "CPREvalP400CompleteData",
                                                JsonData = DravaRen.Helpers.JsonDataController.GetJSONStringFromData(data),
                                                DeviceID = Name,
                                                MicroCode = MicroCode,
                                                MicroCodeLink = gen_Digits(8),
                                                PayStatus = "Assigned",
                                                UserGuid = EvalUserGuid,
                                                UserKey = EvalUserKey,
                                                UserID = EvalUserID,
                                                UserName = EvalUserName,
                                                UserContact = EvalUserContact
                                            };



                                    if (await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(Path.Combine(FileSystem.AppDataDirectory, Data.Guid + ".CPR.JSON"),
                                        Data.Guid + ".CPR.JSON", axicprdatacontainer))
                                    {
                                        if (await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(Path.Combine(FileSystem.AppDataDirectory, Data.Guid + ".CPROD.JSON"),
                                           Data.Guid + ".CPROD.JSON", axicprdatacontainer))
                                        {
                                            {
                                                await AICPRCloudServiceManagerV2.Instance.SaveAICPRDataItemEntityAsync(CurrentAICPRDataItemEntity);
                                            }
                                        }
                                    }
                                    break;
                                }



                            default: break;

                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                }
            });

        }

        /// <summary>
        /// Returns length random digits. It builds a pool holding length copies of 0123456789,
        /// shuffles it by ordering on new Guids, and takes the first length characters. For length
        /// 8 the pool has 80 characters, so digits may repeat and a leading 0 is possible. A length
        /// of 0 gives an empty string, and a negative length throws from StringBuilder.Insert.
        /// </summary>
        public string gen_Digits(int length)
        {
            //defining a stringbuilder for storing the numeric string
            StringBuilder str_build = new StringBuilder();


            char[] digits = str_build.Insert(0, "0123456789", length).ToString().ToCharArray();

            //scrambling the characters of digits
            string result = string.Join("", digits.OrderBy(o => System.Guid.NewGuid()).Take(length));

            return result;

        }


    }
}
