/*
 * Holds the nested view models behind the personal CPR main page: Bluetooth device rows,
 * per-device evaluation panels, and display rows for results, books and micro documents. A
 * CPREvalPanel builds one CPRData tree in Data from live chest-compression events: the event with
 * run count 1 starts the tree, and each later event adds a child. UpdateCompleteData then writes
 * the summary scores onto that tree, adds an index entry to the CPREvalResults list in local
 * storage, saves the tree as a JSON file and starts a background cloud upload. Device must be
 * assigned before run count 1 arrives and before completion, because both read its Id and Name.
 */
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using TalmeRix.CloudServices;
using DeviceService;
using TalmeRix.Helpers;
using TalmeRix.TableDataEntity.Specific;
using CommunityToolkit.Maui.Layouts;
using DravaRen.Data;
using DravaRen.Helpers;
using VelleRio.CloudService.Azure.CloudServices;
using SkiaSharp;
using Syncfusion.Maui.DataForm;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.NavigationDrawer;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.JavaScript;
using System.Runtime.Intrinsics.Arm;
using System.Runtime.Intrinsics.X86;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Serialization;

namespace TalmeRix
{
    public partial class AXICPRPersonalMainPage : ContentPage
    {
        /// <summary>
        /// Builds the page on the first read of Value and hands back that same instance on every
        /// later read; the Lazy default is thread-safe creation.
        /// </summary>
        static readonly Lazy<AXICPRPersonalMainPage> instanceHolder = new Lazy<AXICPRPersonalMainPage>(() => new AXICPRPersonalMainPage());
        /// <summary>
        /// Two folder paths under the per-user local application data directory, one named
        /// "contents" and one "listcontents"; combining paths does not create the folders.
        /// </summary>
        static string WorkSpace = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "contents");
        static string WorkSpaceLC = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "listcontents");

        /// <summary>
        /// Plain row of a name and a height, with no change notification.
        /// </summary>
        public class CPRData
        {
            public string Name { get; set; }

            public double Height { get; set; }
        }

        /// <summary>
        /// Bound row for one discovered BLE device; its setters raise no events, so callers assign
        /// the properties and then call Update.
        /// </summary>
        public class BTDevice:INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Raises PropertyChanged for Name, Description and Icon only; a bound view does not
            /// refresh Device on its own.
            /// </summary>
            public void Update()
            {
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(Icon));
            }



            /// <summary>
            /// Plugin.BLE device handle kept beside its display text.
            /// </summary>
            public Plugin.BLE.Abstractions.Contracts.IDevice Device { get; set; }
            public string Name { get; set; }

            public string Description { get; set; }

            public string Icon { get; set; }

        }


        /// <summary>
        /// State of one device's evaluation: who is being evaluated, the live CPRData tree, the
        /// embedded panel view and the cloud entity. As in BTDevice, the auto-properties raise
        /// nothing, and changes reach the UI only through Update or an explicit OnPropertyChanged
        /// call.
        /// </summary>
        public class CPREvalPanel : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Refreshes the display and selection bindings; Mode, EvalStatus, Version and
            /// IsEvalStata are raised separately by UdapteStatus.
            /// </summary>
            public void Update()
            {
                this.OnPropertyChanged(nameof(Name));
                this.OnPropertyChanged(nameof(Description));
                this.OnPropertyChanged(nameof(Icon));
                this.OnPropertyChanged(nameof(EvalUserName));
                this.OnPropertyChanged(nameof(EvalUserContact));
                this.OnPropertyChanged(nameof(IsSelected));
                this.OnPropertyChanged(nameof(SelectedColor));
            }

            /// <summary>
            /// Defaults to "Public" until a user is assigned; UpdateCompleteData copies it into the
            /// stored result entry.
            /// </summary>
            public string EvalUserName { get; set; } = "Public";
            public string EvalUserContact { get; set; }
            public string EvalUserGuid { get; set; }

            public string EvalUserKey { get; set; }

            public string EvalUserAge { get; set; }
            public string EvalUserGender { get; set; }

            /// <summary>
            /// Set true by a completion event, UpdateCompleteData or a complete-mode status, and
            /// set false by a running event or training mode.
            /// </summary>
            public bool IsEvalCompleted { get; set; }

            public bool IsSelected { get; set; }

            /// <summary>
            /// True in training mode (mode 0) and false in evaluation mode (mode 1), as set by
            /// UdapteStatus.
            /// </summary>
            public bool IsEvalStata { get; set; }

            public string MicroCode { get; set; }


            public Plugin.BLE.Abstractions.Contracts.IDevice Device { get; set; }

            public string Name { get; set; }

            public string Description { get; set; }

            public string Icon { get; set; }

            public string Guid { get; set; }

            /// <summary>
            /// Starts as white; the code here never changes it, so selection highlighting comes
            /// from whoever assigns it and then calls Update.
            /// </summary>
            public Color SelectedColor { get; set; } = Colors.White;

            /// <summary>
            /// Command and parameter slots kept for list item taps and long presses; they are only
            /// stored here.
            /// </summary>
            public ICommand MDXItemCommand { get; set; }

            public CommandParamData CurrentCommandParamData { get; set; }
            public CommandParamData CurrentLongPressedCommandParamData { get; set; }

            /// <summary>
            /// Embedded view that receives every call to InitView, UpdateRealtimeData,
            /// UpdateCompleteData and UdapteStatus; when it is null, those forwards are skipped.
            /// </summary>
            public CPRTrainingPersonalPanelComponentView CPREvalPanelContent { get; set; }


            /// <summary>
            /// Root CPRData tree of the current run, null until the first run-count-1 event or
            /// completion. LastData is never written here.
            /// </summary>
            public DataItem Data { get; set; }
            public DataItem LastData { get; set; }

            /// <summary>
            /// Entity built by UpdateOnCloud for the latest completed evaluation.
            /// </summary>
            public AICPRDataItemEntity CurrentAICPRDataItemEntity { get; set; }

            public void InitView()
            {
                CPREvalPanelContent?.InitView();
            }


            /// <summary>
            /// Blob container that UpdateOnCloud uploads result files into.
            /// </summary>
            private const string axicprdatacontainer = "axicprdatacontainer";
            /// <summary>
            /// Records one live compression event. The event with run count 1 replaces Data with a
            /// fresh tree, so each new run drops the previous run's events; later events are
            /// appended. Example: run counts 1, 2 and 3 give one CPRData with three CPRDataEvent
            /// children.
            /// </summary>
            public void UpdateRealtimeData(ChestCompressionEvData data)
            {
                // A completion event only sets the flag and returns: it is not recorded as a
                // child, it is not forwarded to the panel view, and no change is raised, so the UI
                // learns of it later through UpdateCompleteData or Update.
                if (data.IsCPREvalComplete) 
                {
                    IsEvalCompleted = data.IsCPREvalComplete;
                    return;
                }
                else
                {
                    IsEvalCompleted = false;
                    OnPropertyChanged("IsEvalCompleted");
                }



                // The view is updated before the tree, so a failure while recording the data does
                // not hold back the display.
                this.CPREvalPanelContent?.UpdateRealtimeData(data);

                // Run count 1 marks the start of a run; that event becomes the first child of the
                // new tree.
                if (data.CPRRunCount == 1)
                {
                    Data = new DataItem { Name = "CPRData" };
                    // Guids are stored upper-case; this one later names the saved file
                    // "<Guid>.CPR.JSON" and becomes the index entry's Guid.
                    Data.Guid = System.Guid.NewGuid().ToString().ToUpper();
                    Data.Properties = new Properties();
                    Data.Items = new List<DataItem>();

                    {
                        // Dereferences Device, so a missing Device throws here at the start of a
                        // run.
                        Data.Properties.Set("DeviceID", Device.Id.ToString());
                        Data.Properties.Set("DeviceName", Device.Name);
                    }

                    // Timestamps are UTC in round-trip "O" format; the key is spelled "Timeestamp"
                    // throughout, and readers look it up by that spelling first.
                    Data.Properties.Set("Timeestamp", DateTime.UtcNow.ToString("O"));

                    // Ties the run to this panel's Guid.
                    Data.Properties.Set("PanelGuid", this.Guid);

                    {
                        {
                            // Every flag from the event is stored as a string in the child's
                            // Properties; this list of keys matches the one in the later-event
                            // branch.
                            var item = new DataItem { Name = "CPRDataEvent" };
                            item.Guid = System.Guid.NewGuid().ToString().ToUpper();
                            item.Properties = new Properties();
                            item.Items = new List<DataItem>();

                            item.Properties.Set("DataKind", nameof(ChestCompressionEvData));
                            item.Properties.Set("Timeestamp", DateTime.UtcNow.ToString("O"));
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

                            Data.Items.Add(item);
                        }
                    }
                }
                else
                {
                    // Same child layout as the first event, added to the existing tree.
                    var item = new DataItem { Name = "CPRDataEvent" };
                    item.Guid = System.Guid.NewGuid().ToString().ToUpper();
                    item.Properties = new Properties();
                    item.Items = new List<DataItem>();

                    item.Properties.Set("DataKind", nameof(ChestCompressionEvData));
                    item.Properties.Set("Timeestamp", DateTime.UtcNow.ToString("O"));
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

                    // When no run-count-1 event has started Data, the event is dropped rather than
                    // recorded.
                    Data?.Items.Add(item);
                }

            }

            /// <summary>
            /// Completes the evaluation: marks it done, fills the summary on Data, adds an index
            /// entry to local storage, saves the JSON file, plays the completion sound and starts
            /// the cloud upload. The file and date are recorded only when a non-empty file name is
            /// passed.
            /// </summary>
            public void UpdateCompleteData(CRPEvalCompleteData data, DateTime date, string file = null)
            {
                // Raised at once so the panel shows completion before the slower storage work
                // runs.
                IsEvalCompleted = true;
                OnPropertyChanged("IsEvalCompleted");

                this.CPREvalPanelContent?.UpdateCompleteData(data);


                // Device must already be set. Data is started here when no run-count-1 event
                // created it, so the result is still recorded.
                if (Data == null)
                {
                    Data = new DataItem { Name = "CPRData" };
                    Data.Guid = System.Guid.NewGuid().ToString().ToUpper();
                    Data.Properties = new Properties();
                    Data.Items = new List<DataItem>();
                }
                // Device properties and Timestamp are written again here, so for a run begun by
                // events, Timestamp is moved from the run start to the completion time. Version
                // "P" is written on every completed result.
                Data.Properties.Set("DeviceID", Device.Id.ToString());
                Data.Properties.Set("DeviceName", Device.Name);
                Data.Properties.Set("Timeestamp", DateTime.UtcNow.ToString("O"));
                Data.Properties.Set("PanelGuid", this.Guid);
                Data.Properties.Set("Version", "P");
                Data.Properties.Set("LastTimeestamp", DateTime.UtcNow.ToString("O"));

                // DataKind on the root marks the tree as a completed result, unlike the per-event
                // children.
                Data.Properties.Set("DataKind", nameof(CRPEvalCompleteData));

                if (!string.IsNullOrEmpty(file))
                {
                    Data.Properties.Set("EvalVideoFile", file);
                    Data.Properties.Set("EvalVideoRecordDate", date.ToString("O"));
                }




                // Each summary score from the device is stored as a string;
                // CRPEvalCompleteDataViewModel parses these same keys back into ints.
                Data.Properties.Set("CPREvalLevel", data.CPREvalLevel.ToString());
                Data.Properties.Set("CPRDeptLevel", data.CPRDeptLevel.ToString());
                Data.Properties.Set("CPRDeptSucessCount", data.CPRDeptSucessCount.ToString());
                Data.Properties.Set("CPRSpeedLevel", data.CPRSpeedLevel.ToString());
                Data.Properties.Set("CPRSpeedSucessCount", data.CPRSpeedSucessCount.ToString());
                Data.Properties.Set("CPRRelaxLevel", data.CPRRelaxLevel.ToString());
                Data.Properties.Set("CPRRelaSucessCount", data.CPRRelaSucessCount.ToString());
                Data.Properties.Set("CPRPostureLevel", data.CPRPostureLevel.ToString());
                Data.Properties.Set("CPRPostureSucessCount", data.CPRPostureSucessCount.ToString());

                // One RowKey shared by Data, the local index entry and the UpdateOnCloud call,
                // linking all three records.
                var gid = System.Guid.NewGuid().ToString().ToUpper();
                Data.Properties.Set("RowKey", gid);


                // Loads the shared local store and finds its CPREvalResults list; when the list is
                // missing, it is created, added and saved at once, so later completions find it.
                var dataitem = LocalStorageController.Instance.GetAXICPRDataItem();
                var ritem = dataitem.GetDataItemByName("CPREvalResults");

                if (ritem == null)
                {
                    ritem = new DataItem
                    {
                        Name = "CPREvalResults",
                        Guid = System.Guid.NewGuid().ToString().ToUpper(),
                        Properties = new Properties(),
                        Items = new List<DataItem>()
                    };

                    dataitem.Items.Add(ritem);
                    LocalStorageController.Instance.SaveAXICPRDataItem();
                }

                // Data was set above when null, so this block runs on every completion.
                if (Data != null)
                {
                    // The file name is derived from the run Guid, so the root tree, the index
                    // entry, the local file and the uploaded blob all share one name.
                    Data.Properties.Set("FileName", Data.Guid + ".CPR.JSON");

                    // Index entry for the results list: it has the run's Guid and copies the user
                    // fields and a selection of Data's properties, with no event children, so the
                    // list can be shown without opening the file.
                    DataItem item = new DataItem
                    {
                        Name = "LocalCPREvalResult",
                        Guid = this.Data.Guid,
                        Properties = new Properties(),
                        Items = new List<DataItem>()
                    };

                    // User fields are copied as they stand now; later edits to the panel do not
                    // change entries already saved.
                    item.Properties.Set("EvalUserName", this.EvalUserName);
                    item.Properties.Set("EvalUserContact", this.EvalUserContact);
                    item.Properties.Set("EvalUserGuid", this.EvalUserGuid);
                    item.Properties.Set("EvalUserKey", this.EvalUserKey);
                    item.Properties.Set("EvalUserAge", this.EvalUserAge);
                    item.Properties.Set("EvalUserGender", this.EvalUserGender);
                    item.Properties.Set("MicroCode", this.MicroCode);

                    // Values read back from Data with Get; EvalVideoFile and EvalVideoRecordDate
                    // are absent when no file was given, and whatever Get returns for a missing
                    // key is stored.
                    item.Properties.Set("DataKind", Data.Properties.Get("DataKind"));
                    item.Properties.Set("EvalVideoFile", Data.Properties.Get("EvalVideoFile"));
                    item.Properties.Set("EvalVideoRecordDate", Data.Properties.Get("EvalVideoRecordDate"));
                    item.Properties.Set("DeviceID", Data.Properties.Get("DeviceID"));
                    item.Properties.Set("DeviceName", Data.Properties.Get("DeviceName"));
                    item.Properties.Set("Timeestamp", Data.Properties.Get("Timeestamp"));
                    item.Properties.Set("LastTimeestamp", Data.Properties.Get("LastTimeestamp"));
                    item.Properties.Set("PanelGuid", Data.Properties.Get("PanelGuid"));

                    item.Properties.Set("FileName", Data.Guid + ".CPR.JSON");

                    item.Properties.Set("Version", Data.Properties.Get("Version"));
                    item.Properties.Set("CPREvalLevel", Data.Properties.Get("CPREvalLevel"));
                    item.Properties.Set("CPRDeptLevel", Data.Properties.Get("CPRDeptLevel"));
                    item.Properties.Set("CPRDeptSucessCount", Data.Properties.Get("CPRDeptSucessCount"));
                    item.Properties.Set("CPRSpeedLevel", Data.Properties.Get("CPRSpeedLevel"));
                    item.Properties.Set("CPRSpeedSucessCount", Data.Properties.Get("CPRSpeedSucessCount"));
                    item.Properties.Set("CPRRelaxLevel", Data.Properties.Get("CPRRelaxLevel"));
                    item.Properties.Set("CPRRelaSucessCount", Data.Properties.Get("CPRRelaSucessCount"));
                    item.Properties.Set("CPRPostureLevel", Data.Properties.Get("CPRPostureLevel"));
                    item.Properties.Set("CPRPostureSucessCount", Data.Properties.Get("CPRPostureSucessCount"));

                    item.Properties.Set("RowKey", gid);



                    // Putting the newest result at index 0 keeps the list newest-first; if Items
                    // rejects the insert, the entry is appended at the end instead.
                    try
                    {
                        ritem.Items.Insert(0, item);
                    }
                    catch
                    {
                        ritem.Items.Add(item);
                    }



                    // Full local path in the MAUI app data directory; the same path is rebuilt in
                    // UpdateOnCloud to find the file for upload.
                    string localFileUri = System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, Data.Guid + ".CPR.JSON");



                    // The file must be written before UpdateOnCloud starts, since the upload reads
                    // it from disk.
                    DataController.SaveDataItem(localFileUri, Data);

                    // Completion sound is played before the cloud work starts.
                    TalmeRix.Helpers.AudioHelper.Instance.PlayAudio("completeeval.mp3");

                    // Not awaited: UpdateOnCloud is async void, so completion goes on while the
                    // upload runs, and upload errors never reach this caller.
                    UpdateOnCloud(data, gid);
                }





                // Saves the store again so the newly inserted index entry is written, whether or
                // not CPREvalResults already existed.
                LocalStorageController.Instance.SaveAXICPRDataItem();




            }

            /// <summary>
            /// Display strings set by UdapteStatus from the device status; they are raised
            /// explicitly, since the setters do not notify.
            /// </summary>
            public string Mode { get; set; }
            public string EvalStatus { get; set; }
            public string Version { get; set; }

            /// <summary>
            /// async void handler for a device status report. It sets EvalStatus from complete
            /// mode, then Mode and IsEvalStata from data.Mode, and raises the changes only at the
            /// end. In mode 0 it waits for the spoken prompt to finish before raising them.
            /// </summary>
            async public void UdapteStatus(CPRDeviceStatus data)
            {
                this.CPREvalPanelContent?.UdapteStatus(data);

                // EvalStatus reads "evaluation complete" or "evaluating" in Korean, and
                // IsEvalCompleted follows the device's complete mode.
                if(data.IsCPREvalCompleteMode)
                {
                    this.EvalStatus = "평가완료상태";
                    this.IsEvalCompleted = true;
                }
                else
                {
                    this.EvalStatus = "평가중상태";
                    this.IsEvalCompleted = false;
                }

                // Only modes 0 and 1 are handled; any other value leaves Mode and IsEvalStata as
                // they were.
                switch (data.Mode)
                {
                    // Training mode forces IsEvalCompleted to false, overriding the complete-mode
                    // result set just above.
                    case 0://훈련 모드
                        {
                            this.Mode = "훈련모드";
                            this.IsEvalStata = true;
                            this.IsEvalCompleted = false; 
                            await TextToSpeech.Default.SpeakAsync("훈련모드입니다.");
                            break;
                        }
                    // Evaluation mode plays a preparation sound without waiting for it and leaves
                    // IsEvalCompleted as complete mode set it.
                    case 1://평가 모드
                        {
                            this.Mode = "평가모드";
                            this.IsEvalStata = false;
                            AudioHelper.Instance.PlayAudio("prepareeeval.mp3");
                            break;
                        }
                }

                // Version is taken as text from the status report.
                this.Version = data.Version.ToString();
                this.OnPropertyChanged("Mode");
                this.OnPropertyChanged("EvalStatus");
                this.OnPropertyChanged("Version");
                this.OnPropertyChanged("IsEvalStata");
                this.OnPropertyChanged("IsEvalCompleted");
            }

            /// <summary>
            /// Runs the upload on a thread-pool task. The blob is uploaded first, and the table
            /// entity is saved only when the upload reports true, so no entity points at a missing
            /// file. Any exception is caught and written to Trace with the inner message and stack,
            /// so failures are silent to the UI.
            /// </summary>
            async private void UpdateOnCloud(CRPEvalCompleteData data, string guid)
            {
                await Task.Run(async () =>
                {
                    try
                    {
                        // New entity with its own upper-case Guid and "Public", separate from the
                        // RowKey made in UpdateCompleteData. It stores the summary as JSON, the
                        // blob name, the device Id, MicroCode and an 8-digit random link code.
                        this.CurrentAICPRDataItemEntity = new AICPRDataItemEntity(System.Guid.NewGuid().ToString().ToUpper(), "Public")
                        {
                            BlobGuid = this.Data.Guid + ".CPR.JSON",
                            RegiserationDate = DateTime.UtcNow,
                            DataKind = "CRPEvalCompleteData",
                            JsonData = JsonDataController.GetJSONStringFromData(data),
                            DeviceID = Device.Id.ToString(),
                            MicroCode = this.MicroCode,
                            MicroCodeLink = gen_Digits(8),
                            PayStatus = "Assigned"
                        };

                        // Same path that UpdateCompleteData saved to; the blob name is the file
                        // name.
                        string localFileUri = System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, Data.Guid + ".CPR.JSON");

                        if (await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(localFileUri, Data.Guid + ".CPR.JSON", axicprdatacontainer))
                        {
                            await AICPRCloudServiceManagerV2.Instance.SaveAICPRDataItemEntityAsync(this.CurrentAICPRDataItemEntity);
                        }
                    }
                    catch (Exception ex) { Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}"); }
                });

            }

            /// <summary>
            /// Random digit string. It repeats "0123456789" length times, shuffles the characters
            /// by sorting on fresh Guids, and keeps the first length of them. For length 8 that is
            /// 80 characters with each digit 8 times, so digits can repeat and a leading 0 is kept,
            /// for example "30751093".
            /// </summary>
            public string gen_Digits(int length)
            {
                var sb = new StringBuilder().Insert(0, "0123456789", length);
                char[] array = sb.ToString().ToCharArray();
                string Before = String.Join("", array.OrderBy(o => System.Guid.NewGuid()).Take(length));
                return Before;
            }
        }

        /// <summary>
        /// Plain holder for an evaluated user's name, code, gender, age and description, with no
        /// change notification.
        /// </summary>
        public class EvalUserViewModel
        {
            public string Guid { get; set; }

            public string EvalUserNameValue { get; set; }

            public string EvalUserCodeValue { get; set; }


            public string MPValue { get; set; }

            public int Gender { get; set; }

            public int Age { get; set; }

            public string UserDescription { get; set; }
        }

        /// <summary>
        /// Results list model: an observable collection of result rows, so adding or removing rows
        /// updates a bound list, plus an item command.
        /// </summary>
        public class CRPEvalResultViewModel : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public ObservableCollection<CRPEvalCompleteDataViewModel> CPREvaltems { get; set; }

            public ICommand MDXContentItemCommand { get; set; }
        }

        /// <summary>
        /// One result row, built from a stored CPR result item. Its properties raise no change
        /// events, so it is meant to be filled before it is bound.
        /// </summary>
        public class CRPEvalCompleteDataViewModel : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Empty constructor for code that fills the properties itself.
            /// </summary>
            public CRPEvalCompleteDataViewModel()
            {

            }

            /// <summary>
            /// Parses the stored string scores to ints. If any key is missing or not numeric,
            /// int.Parse throws and the empty catch stops there, leaving that field and every later
            /// one, including Date and TimeStamp, at their defaults.
            /// </summary>
            public CRPEvalCompleteDataViewModel(DataItem data)
            {
                try
                {
                    this.CPREvalLevel = int.Parse(data?.Properties.Get("CPREvalLevel") as string);
                    this.CPRDeptLevel = int.Parse(data?.Properties.Get("CPRDeptLevel") as string);
                    this.CPRDeptSucessCount = int.Parse(data?.Properties.Get("CPRDeptSucessCount") as string);
                    this.CPRSpeedLevel = int.Parse(data?.Properties.Get("CPRSpeedLevel") as string);
                    this.CPRSpeedSucessCount = int.Parse(data?.Properties.Get("CPRSpeedSucessCount") as string);
                    this.CPRRelaxLevel = int.Parse(data?.Properties.Get("CPRRelaxLevel") as string);
                    this.CPRRelaSucessCount = int.Parse(data?.Properties.Get("CPRRelaSucessCount") as string);
                    this.CPRPostureLevel = int.Parse(data?.Properties.Get("CPRPostureLevel") as string);
                    this.CPRPostureSucessCount = int.Parse(data?.Properties.Get("CPRPostureSucessCount") as string);

                    // Accepts both the "Timeestamp" key written by this code and the spelling
                    // "TimeStamp".
                    var storedTime = data?.Properties.Get("Timeestamp") ?? data?.Properties.Get("TimeStamp");
                    // When no timestamp is stored, the local current time is used instead.
                    if (storedTime == null)
                    {
                        this.Date = DateTime.Now;
                    }
                    else
                    {
                        this.Date = DateTime.Parse(storedTime as string);
                    }

                    // Formats Date for display, passing Utc as the kind, which matches the UTC "O"
                    // strings written by the evaluation panel.
                    this.TimeStamp = DateTimeFormat.EasyFormat(this.Date, DateTimeKind.Utc);
                }
                catch
                {
                }
            }


            /// <summary>
            /// Scores parsed from the matching stored keys; Photo, Gender and Age are not filled by
            /// the DataItem constructor.
            /// </summary>
            public int CPREvalLevel { get; set; }
            public int CPRDeptLevel { get; set; }
            public int CPRDeptSucessCount { get; set; }
            public int CPRSpeedLevel { get; set; }
            public int CPRSpeedSucessCount { get; set; }
            public int CPRRelaxLevel { get; set; }
            public int CPRRelaSucessCount { get; set; }
            public int CPRPostureLevel { get; set; }
            public int CPRPostureSucessCount { get; set; }
            public string TimeStamp { get; set; }
            public DateTime Date { get; set; }

            public string Photo { get; set; }

            public string Gender { get; set; }

            public int Age { get; set; }
        }





        /// <summary>
        /// Display model for one book entry: title, abstract, cover, user image and codes, plus the
        /// command for a tapped item. It does not raise change events from its setters.
        /// </summary>
        public class PELTAVIABookViewModel : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public string MicroQRCode { get; set; } = "http://www.sample-host.example";

            public PELTAVIABookViewModel() { }

            public ICommand MDXContentItemCommand { get; set; }

            public string Guid { get; set; }
            public string PELTAVIABookGuid { get; set; }

            public string TitleText { get; set; }

            public string TimeStamp { get; set; }

            public string AbstractText { get; set; }

            public ImageSource CoverImage { get; set; }



            public ImageSource UserTImage { get; set; }

            public string User { get; set; }

            public string MicroDocumentGuid { get; set; }

            public string PELTAVIABookKind { get; set; }

            public string MicroCode { get; set; }
        }


        /// <summary>
        /// Display model for one micro document: its metadata, images, access details and item
        /// command.
        /// </summary>
        public class MicroDocumentViewModel : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Digit-code defaults, an eight-character MicroCode and two four-character halves,
            /// with HasQNCode true, until values are assigned.
            /// </summary>
            public bool IsActive { get; set; } = true;

            public string MicroCode { get; set; } = "00000000";

            public string QNCodeH { get; set; } = "0000";
            public string QNCodeL { get; set; } = "0000";
            public bool HasQNCode { get; set; } = true;
            public MicroDocumentViewModel() { }

            public string Guid { get; set; }

            public string TitleText { get; set; }

            public string TimeStamp { get; set; }

            public string AbstractText { get; set; }

            public string AuthorInfo { get; set; }

            public ImageSource CoverImage { get; set; }

            public string Date { get; set; }

            public string DataSize { get; set; }

            public string MicroDocumentGuid { get; set; }

            public ImageSource UserTImage { get; set; }

            public ImageSource MarkImage { get; set; }

            public string CollabUserInfo { get; set; }

            public string AccessLevel { get; set; }

            public string Permission { get; set; }

            public ICommand MDXContentItemCommand { get; set; }
        }

    }
}
