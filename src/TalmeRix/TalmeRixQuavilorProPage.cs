/*
 * Turns a finished CPR evaluation session held by the panel's parser into stored records, and
 * declares the small data and view-model classes the page binds to. SaveEvalResult builds a
 * DataItem tree from the parser's totals and its event list, with CC events and AR events with
 * their breath items as children. It adds a summary entry to the "CPREvalResults" index in local
 * storage and writes two JSON files to the app data folder. It then sends the numeric totals to
 * the cloud and saves local storage again. The other classes hold device, user, result, book,
 * document and chart data for binding.
 */
using TalmeRix.Views;
using DravaRen.Data;
using DravaRen.UIComponents;
using DravaRen.ViewComponents;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using static TalmeRix.Views.MicroDXMarkNoteDetailPanel;
using Microsoft.Maui.Dispatching;
using DravaRen.Helpers;
using Windows.Media.AppBroadcasting;
using DravaRen.Platforms;
using DravaRen.Apps;
using static TalmeRix.TalmeRixQuavilorProPage;
using Microsoft.Maui.Storage;
using System.IO;
using Microsoft.Maui.ApplicationModel;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Extensions.Logging;

namespace TalmeRix;

[XamlCompilation(XamlCompilationOptions.Compile)]
[WinRT.GeneratedBindableCustomProperty]
public partial class TalmeRixQuavilorProPage : ContentPage
{
    public partial class CPREvalPanel : INotifyPropertyChanged , IDisposable
    {
        /// <summary>
        /// Each call builds a fresh tree and replaces this.Data. The date argument is only stored
        /// when file is non-empty. The only await is the cloud update near the end, so everything
        /// before it runs synchronously.
        /// </summary>
        public async Task SaveEvalResult(string file,DateTime date)
        {
            // This uppercase Guid string becomes the stem of both file names and the Guid of the
            // summary entry, which is how an index entry finds its files.
            DataItem dataItem = new DataItem { Name = "CPRDataP400", Guid = Guid.NewGuid().ToString().ToUpper() };

            dataItem.Properties = new Properties();
            dataItem.Items = new List<DataItem>();

            // Later steps read values back out of this.Data, so it has to be assigned before any
            // of the Set calls.
            this.Data = dataItem;
            this.Data.Properties.Set("DeviceKind", "Bluetooth");
            this.Data.Properties.Set("DeviceID", this.Device.Id.ToString());

            this.Data.Properties.Set("DeviceName", this.Name);
            // The "O" round-trip format lets DateTime.Parse read the value back, as the
            // CRPEvalCompleteDataViewModel constructor does with the "Timeestamp" key.
            this.Data.Properties.Set("Timeestamp", this._starttime.ToString("O"));

            this.Data.Properties.Set("PanelGuid", this.Guid);

            this.Data.Properties.Set("EvalUserName", this.EvalUserName);
            this.Data.Properties.Set("EvalUserContact", this.EvalUserContact);
            this.Data.Properties.Set("EvalUserGuid", this.EvalUserGuid);
            this.Data.Properties.Set("EvalUserKey", this.EvalUserKey);
            this.Data.Properties.Set("EvalUserAge", this.EvalUserAge);
            this.Data.Properties.Set("EvalUserGender", this.EvalUserGender);
            this.Data.Properties.Set("MicroCode", this.MicroCode);

            // The parser's counters and level totals are stored as strings. The summary entry
            // later copies these same strings instead of reading the parser again.
            this.Data.Properties.Set("MaxCycleCount", _CPRDataParaser.MaxCycleCount.ToString());
            this.Data.Properties.Set("MAXARRunCount", _CPRDataParaser.MAXARRunCount.ToString());
            this.Data.Properties.Set("MAXCCRunCount", _CPRDataParaser.MAXCCRunCount.ToString());
            this.Data.Properties.Set("TotalCPRLevel", _CPRDataParaser.TotalCPRLevel.ToString());
            this.Data.Properties.Set("TotalCCLevel", _CPRDataParaser.TotalCCLevel.ToString());
            this.Data.Properties.Set("TotalCCCLevel", _CPRDataParaser.TotalCCCLevel.ToString());
            this.Data.Properties.Set("TotalCCRLevel", _CPRDataParaser.TotalCCRLevel.ToString());
            this.Data.Properties.Set("TotalCCILevel", _CPRDataParaser.TotalCCILevel.ToString());
            this.Data.Properties.Set("TotalCCPLevel", _CPRDataParaser.TotalCCPLevel.ToString());
            this.Data.Properties.Set("TotalARLevel", _CPRDataParaser.TotalARLevel.ToString());
            this.Data.Properties.Set("TotalHOTLevel", _CPRDataParaser.TotalHOTLevel.ToString());
            this.Data.Properties.Set("TotalCCFLevel", _CPRDataParaser.TotalCCFLevel.ToString());

            // This is the moment of saving in UTC, while "Timeestamp" above comes from _starttime.
            this.Data.Properties.Set("LastTimeestamp", DateTime.UtcNow.ToString("O"));
            this.Data.Properties.Set("DataKind", "CRPEvalCompleteData");
            // When no video file is given, both video keys are left off Data, and the summary
            // copies whatever Get returns for them.
            if(!String.IsNullOrEmpty(file))
            {
                this.Data.Properties.Set("EvalVideoFile", file);
                this.Data.Properties.Set("EvalVideoRecordDate", date.ToString("O"));
            }
            // rowguid is separate from Data.Guid and is written to both the full record and the
            // summary entry, so the two share one RowKey.
            var rowguid = Guid.NewGuid().ToString().ToUpper();

            this.Data.Properties.Set("RowKey", rowguid);

            // Each list entry becomes one child of Data, in list order. Kinds other than the two
            // handled here fall to the default branch and are not saved.
            foreach (var item in _CPRDataParaser.CurrentCPREvalListData)
            {
                switch (item.DataKind)
                {
                    case "CRPEvalCCEventData":
                        {
                            // The as cast yields null when the payload is a different type, and
                            // the data.Date access below would then throw out of this method.
                            var data = item.Data as CRPEvalCCEventData;
                            DataItem dataItem1 = new DataItem { Name = "CRPEvalCCEventData", Guid = Guid.NewGuid().ToString().ToUpper() };
                            dataItem1.Properties = new Properties();
                            dataItem1.Items = new List<DataItem>();

                            var node = dataItem1;
                            // The event's own time is stored in "O" format. The cycle and run
                            // counters come from the list entry, not from the event payload.
                            node.Properties.Set("TimeStamp", data.Date.ToString("O"));
                            node.Properties.Set("CycleCount", item.CycleCount.ToString());
                            node.Properties.Set("CCRunCount", item.CCRunCount.ToString());

                            node.Properties.Set("CompressDept", data.CompressDept.ToString());
                            node.Properties.Set("RelaxationHeight", data.RelaxationHeight.ToString());
                            node.Properties.Set("IsCompressPostureStatus", data.IsCompressPostureStatus.ToString());
                            node.Properties.Set("CompressInterval", data.CompressInterval.ToString());
                            node.Properties.Set("EventTimestamp", data.EventTimestamp.ToString());
                            this.Data?.Items.Add(dataItem1);
                        }
                        break;
                    case "CRPEvalAREventData":
                        {
                            var data = item.Data as CRPEvalAREventData;
                            DataItem dataItem2 = new DataItem { Name = "CRPEvalAREventData", Guid = Guid.NewGuid().ToString().ToUpper() };
                            dataItem2.Properties = new Properties();
                            dataItem2.Items = new List<DataItem>();

                            // The AR node is filled before it is attached. For example, an AR
                            // event whose List holds 3 breaths becomes one AR child of Data with 3
                            // children of its own.
                            var anode = dataItem2;
                            anode.Properties.Set("TimeStamp", data.Date.ToString("O"));
                            anode.Properties.Set("CycleCount", item.CycleCount.ToString());
                            anode.Properties.Set("ARRunCount", item.ARRunCount.ToString());
                            anode.Properties.Set("HOT", data.HOT.ToString());
                            anode.Properties.Set("PostureChangeTime1", data.PostureChangeTime1.ToString());
                            anode.Properties.Set("PostureChangeTime2", data.PostureChangeTime2.ToString());
                            anode.Properties.Set("EventTimestamp", data.EventTimestamp.ToString());

                            // Every breath item repeats its parent's CycleCount and ARRunCount, so
                            // a single breath record can be placed without looking up its parent.
                            foreach (var subitem in data.List)
                            {
                                DataItem dataItem22 = new DataItem { Name = "CRPEvalARItemEventData", Guid = Guid.NewGuid().ToString().ToUpper() };
                                dataItem22.Properties = new Properties();
                                dataItem22.Items = new List<DataItem>();

                                var subentity = dataItem22;
                                subentity.Properties.Set("TimeStamp", subitem.Date.ToString("O"));
                                subentity.Properties.Set("CycleCount", item.CycleCount.ToString());
                                subentity.Properties.Set("ARRunCount", item.ARRunCount.ToString());
                                subentity.Properties.Set("BreathingCapacity", subitem.BreathingCapacity.ToString());
                                subentity.Properties.Set("BreathingInHTime", subitem.BreathingInHTime.ToString());
                                subentity.Properties.Set("BreathingExHTime", subitem.BreathingExHTime.ToString());
                                subentity.Properties.Set("BreathingTime", subitem.BreathingTime.ToString());
                                subentity.Properties.Set("EventTimestamp", subitem.EventTimestamp.ToString());
                                anode.Items.Add(subentity);
                            }
                            this.Data?.Items.Add(dataItem2);

                        }
                        break;
                    default:
                        break;
                }

            }


            // The index lives under the shared root item returned by the storage controller. The
            // same root is saved twice in this method.
            var re = DravaRen.Helpers.LocalStorageController.Instance.GetAXICPRDataItem();
            var list = re.GetDataItemByName("CPREvalResults");

            // On the first save the index does not exist yet. It is created, added to the root and
            // persisted at once, before any entry is inserted.
            if (list == null)
            {
                list = new DataItem { Name = "CPREvalResults", Guid = Guid.NewGuid().ToString().ToUpper() };
                list.Properties = new Properties();
                list.Items = new List<DataItem>();

                re.Items.Add(list);
                DravaRen.Helpers.LocalStorageController.Instance.SaveAXICPRDataItem();
            }


            if(this.Data != null)
            {
                // Both names are built from Data.Guid. A Guid G gives "G.CPR.JSON" for the tree
                // and "G.CPROD.JSON" for the raw stream, and the summary gets the same names.
                this.Data.Properties.Set("FileName", this.Data.Guid + ".CPR.JSON");
                this.Data.Properties.Set("ODFileName", this.Data.Guid + ".CPROD.JSON");

                // The summary entry shares its Guid with Data and copies the user, device, time,
                // file and total strings. It carries no event children, so the index stays small
                // while the detail sits in the file.
                var subentity = new DataItem { Name = "LocalCPREvalP400Result", Guid = this.Data.Guid, Properties = new Properties(), Items = new List<DataItem>() };
                subentity.Properties.Set("EvalUserName", this.EvalUserName);
                subentity.Properties.Set("EvalUserContact", this.EvalUserContact);
                subentity.Properties.Set("EvalUserGuid", this.EvalUserGuid);
                subentity.Properties.Set("EvalUserKey", this.EvalUserKey);
                subentity.Properties.Set("EvalUserAge", this.EvalUserAge);
                subentity.Properties.Set("EvalUserGender", this.EvalUserGender);
                subentity.Properties.Set("MicroCode", this.MicroCode);
                subentity.Properties.Set("DataKind", this.Data.Properties.Get("DataKind"));

                subentity.Properties.Set("EvalVideoFile", this.Data.Properties.Get("EvalVideoFile"));
                subentity.Properties.Set("EvalVideoRecordDate", this.Data.Properties.Get("EvalVideoRecordDate"));

                subentity.Properties.Set("DeviceID", this.Data.Properties.Get("DeviceID"));
                subentity.Properties.Set("DeviceName", this.Data.Properties.Get("DeviceName"));
                subentity.Properties.Set("Timeestamp", this.Data.Properties.Get("Timeestamp"));
                subentity.Properties.Set("LastTimeestamp", this.Data.Properties.Get("LastTimeestamp"));
                subentity.Properties.Set("PanelGuid", this.Data.Properties.Get("PanelGuid"));

                subentity.Properties.Set("FileName", this.Data.Guid + ".CPR.JSON");
                subentity.Properties.Set("ODFileName", this.Data.Guid + ".CPROD.JSON");
                subentity.Properties.Set("Version", this.Data.Properties.Get("Version"));

                subentity.Properties.Set("TotalCPRLevel", this.Data.Properties.Get("TotalCPRLevel"));
                subentity.Properties.Set("TotalCCLevel", this.Data.Properties.Get("TotalCCLevel"));
                subentity.Properties.Set("TotalCCCLevel", this.Data.Properties.Get("TotalCCCLevel"));

                subentity.Properties.Set("TotalCCRLevel", this.Data.Properties.Get("TotalCCRLevel"));
                subentity.Properties.Set("TotalCCILevel", this.Data.Properties.Get("TotalCCILevel"));
                subentity.Properties.Set("TotalCCPLevel", this.Data.Properties.Get("TotalCCPLevel"));

                subentity.Properties.Set("TotalARLevel", this.Data.Properties.Get("TotalARLevel"));
                subentity.Properties.Set("TotalHOTLevel", this.Data.Properties.Get("TotalHOTLevel"));
                subentity.Properties.Set("TotalCCFLevel", this.Data.Properties.Get("TotalCCFLevel"));

                subentity.Properties.Set("MAXCCRunCount", this.Data.Properties.Get("MAXCCRunCount"));
                subentity.Properties.Set("MAXARRunCount", this.Data.Properties.Get("MAXARRunCount"));
                subentity.Properties.Set("MaxCycleCount", this.Data.Properties.Get("MaxCycleCount"));

                subentity.Properties.Set("RowKey", rowguid); 

                // Inserting at index 0 keeps the newest evaluation at the front of the index. If
                // Insert throws, the entry is appended at the end instead.
                try
                {
                    list.Items.Insert(0, subentity);
                }
                catch (Exception ex)
                {
                    list.Items.Add(subentity);
                }

                // The full tree, including every event child, is written under the first file
                // name.
                string path = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, Data.Guid + ".CPR.JSON");

                DravaRen.Data.DataController.SaveDataItem(path, this.Data);

                path = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, Data.Guid + ".CPROD.JSON");
                // The second file holds the parser's CurrentStreamingData, written with
                // SaveDataObject instead of SaveDataItem.
                DravaRen.Data.DataController.SaveDataObject(path, this._CPRDataParaser.CurrentStreamingData);

                // Unlike the string copies above, these totals are taken as values straight from
                // the parser. The Device?. accesses leave the ID and name null when Device is
                // null.
                var completedata = new CPREvalP400CompleteData();
                completedata.DeviceID = this.Device?.Id.ToString();
                completedata.DeviceName = this.Device?.Name;
                completedata.TotalCPRLevel = this._CPRDataParaser.TotalCPRLevel;
                completedata.TotalCCLevel = this._CPRDataParaser.TotalCCLevel;
                completedata.TotalCCCLevel = this._CPRDataParaser.TotalCCCLevel;
                completedata.TotalCCPLevel = this._CPRDataParaser.TotalCCPLevel;
                completedata.TotalCCILevel = this._CPRDataParaser.TotalCCILevel;
                completedata.TotalCCRLevel = this._CPRDataParaser.TotalCCRLevel;
                completedata.TotalARLevel = this._CPRDataParaser.TotalARLevel;
                completedata.TotalHOTLevel = this._CPRDataParaser.TotalHOTLevel;
                completedata.TotalCCFLevel = this._CPRDataParaser.TotalCCFLevel;

                var detail = completedata;

                // The cloud update is awaited before the final local save. If it throws, the
                // summary entry stays in memory but the save below is not reached.
                await this.UpdateOnCloud(detail, this.Data.Guid);

            }

            // This second save persists the root with the newly inserted summary entry.
            DravaRen.Helpers.LocalStorageController.Instance.SaveAXICPRDataItem();
        }
    }

    /// <summary>
    /// Wraps a BLE device with display fields. The setters raise no notifications. Update raises
    /// them for Name, Description and Icon after a caller changes those, but never for Rssi or
    /// Device.
    /// </summary>
    public class BTDevice : INotifyPropertyChanged
    {
        public Plugin.BLE.Abstractions.Contracts.IDevice Device { get; set; }

        public string Name { get; set; }

        public string Description
        { get; set; }

        public string Icon
        { get; set; }

        public int Rssi { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Update()
        {
            this.OnPropertyChanged(nameof(Name));
            this.OnPropertyChanged(nameof(Description));
            this.OnPropertyChanged(nameof(Icon));
        }
    }

    /// <summary>
    /// Plain holder that pairs a stored record with its video file, its table entity and a numeric
    /// total. It has no change notifications.
    /// </summary>
    public class CPREvalRecord
    {
        public DravaRen.Data.DataItem Data { get; set; }
        public string CPRVideoFile { get; set; }
        public TalmeRix.TableDataEntity.Specific.AICPRDataItemEntity Entity { get; set; }
        public double TotalCPRLevel { get; set; }
    }

    /// <summary>
    /// Plain user data for binding. Gender and Age are ints here, while
    /// CRPEvalCompleteDataViewModel keeps Gender as a string.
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
    /// Replacing CPREvaltems raises no notification, so a bound view only follows changes made
    /// inside the existing collection, which raises its own events.
    /// </summary>
    public class CRPEvalResultViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public ObservableCollection<CRPEvalCompleteDataViewModel> CPREvaltems { get; set; }

        public ICommand MDXContentItemCommand { get; set; }
    }

    public class CRPEvalCompleteDataViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Used when a caller sets the properties directly instead of reading them from a DataItem.
        /// </summary>
        public CRPEvalCompleteDataViewModel()
        {

        }
        /// <summary>
        /// Fields are parsed in order inside one try. int.Parse throws on a missing key (null) or
        /// non-numeric text, and the empty catch then leaves that field and all later ones at their
        /// defaults. For example, if CPRSpeedLevel is missing, only the first three ints are set
        /// and Date and TimeStamp stay unset.
        /// </summary>
        public CRPEvalCompleteDataViewModel(DataItem data)
        {

            try
            {
                CPREvalLevel = int.Parse(data?.Properties.Get("CPREvalLevel") as string);
                CPRDeptLevel = int.Parse(data?.Properties.Get("CPRDeptLevel") as string);
                CPRDeptSucessCount = int.Parse(data?.Properties.Get("CPRDeptSucessCount") as string);
                CPRSpeedLevel = int.Parse(data?.Properties.Get("CPRSpeedLevel") as string);
                CPRSpeedSucessCount = int.Parse(data?.Properties.Get("CPRSpeedSucessCount") as string);
                CPRRelaxLevel = int.Parse(data?.Properties.Get("CPRRelaxLevel") as string);
                CPRRelaSucessCount = int.Parse(data?.Properties.Get("CPRRelaSucessCount") as string);
                CPRPostureLevel = int.Parse(data?.Properties.Get("CPRPostureLevel") as string);
                CPRPostureSucessCount = int.Parse(data?.Properties.Get("CPRPostureSucessCount") as string);
                // Date prefers "Timeestamp", falls back to "TimeStamp", and uses the local
                // DateTime.Now only when neither key has a value.
                Date = (data?.Properties.Get("Timeestamp") ?? data?.Properties.Get("TimeStamp")) != null ? DateTime.Parse((data?.Properties.Get("Timeestamp") ?? data?.Properties.Get("TimeStamp")) as string) : DateTime.Now;
                // The display string is formatted from Date with the UTC kind passed in.
                TimeStamp = DateTimeFormat.EasyFormat(Date,DateTimeKind.Utc);
            }
            catch
            {
            }
        }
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
        /// <summary>
        /// Photo, Gender and Age are not read by the DataItem constructor, so the caller has to
        /// fill them.
        /// </summary>
        public string Photo { get; set; }
        public string Gender { get; set; }
        public int Age { get; set; }
    }
    /// <summary>
    /// Bindable book data. The properties raise no change notifications, so values must be set
    /// before binding.
    /// </summary>
    public class PELTAVIABookViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ICommand MDXContentItemCommand { get; set; }

        public string Guid { get; set; }
        public string PELTAVIABookGuid { get; set; }
        public string MicroQRCode { get; set; } = "http://www.qrlink.example";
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
    /// Defaults make a new document active with a QN code, using zero-filled codes of eight and
    /// four digits until real values are assigned.
    /// </summary>
    public class MicroDocumentViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool IsActive { get; set; } = true;
        public string MicroCode { get; set; } = "00000000";

        public string QNCodeH { get; set; } = "0000";
        public string QNCodeL { get; set; } = "0000";

        public bool HasQNCode { get; set; } = true;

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

    /// <summary>
    /// Pairs a cycle number with the timeline chart view that shows that cycle.
    /// </summary>
    public class TimeChartPanel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public int Cycle { get; set; }

        public TalmeRix.Views.CPREvalTimelineChartViewPanel Content { get; set; }
    }
}
