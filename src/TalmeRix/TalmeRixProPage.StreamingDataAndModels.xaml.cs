/*
 * Saves one finished CPR evaluation. SaveStreamingData builds a DataItem tree from the panel's
 * user and device fields, the parser's totals and its per-event list. It writes that tree and the
 * parser's raw streaming data to two JSON files in app data, adds a summary entry at the front of
 * the local "CPREvalResults" list, and sends the numeric totals to UpdateOnCloud. The rest of the
 * file declares small holder and view-model classes made of auto-properties. Most of them have an
 * OnPropertyChanged raiser, but only BTDevice.Update calls it.
 */
using TalmeRix.TableDataEntity.Specific;
using DravaRen.Data;
using DravaRen.Helpers;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace TalmeRix;

public partial class TalmeRixProPage : ContentPage
{
    public partial class CPREvalPanel : INotifyPropertyChanged, IDisposable
    {
        public async Task SaveStreamingData(string file, DateTime date)
        {
            // Data is replaced on every call. Its upper-case GUID later names both output files
            // and becomes the summary entry's Guid, so one save produces exactly one detail file,
            // one raw-data file and one summary entry.
            Data = new DataItem { Name = "CPRDataP400", Guid = System.Guid.NewGuid().ToString().ToUpper(), Properties = new Properties(), Items = new List<DataItem>() };


            Data.Properties.Set("DeviceKind", "Bluetooth");
            Data.Properties.Set("DeviceID", Device.Id.ToString());
            Data.Properties.Set("DeviceName", Name);
            // The start time is written in round-trip "O" format, so DateTime.Parse can read it
            // back without losing the kind or the fractional seconds.
            Data.Properties.Set("Timeestamp", _starttime.ToString("O"));
            Data.Properties.Set("PanelGuid", Guid);

            Data.Properties.Set("EvalUserName", EvalUserName);
            Data.Properties.Set("EvalUserContact", EvalUserContact);
            Data.Properties.Set("EvalUserGuid", EvalUserGuid);
            Data.Properties.Set("EvalUserKey", EvalUserKey);


            Data.Properties.Set("EvalUserAge", EvalUserAge);
            Data.Properties.Set("EvalUserGender", EvalUserGender);
            Data.Properties.Set("MicroCode", MicroCode);

            // The parser's counts and levels are stored as text through ToString. The summary
            // entry below copies these same strings, so readers of either record see identical
            // values.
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
            // This is the save moment in UTC. Together with Timeestamp it bounds the evaluation in
            // time.
            Data.Properties.Set("LastTimeestamp", DateTime.UtcNow.ToString("O"));

            Data.Properties.Set("DataKind", "CRPEvalCompleteData");
            // The video keys are only set when a file name is given. With a null or empty name the
            // summary below copies whatever Get returns for these absent keys.
            if (!string.IsNullOrEmpty(file))
            {
                Data.Properties.Set("EvalVideoFile", file);
                Data.Properties.Set("EvalVideoRecordDate", date.ToString("O"));
            }
            // This GUID is independent of Data.Guid. It is written as RowKey on both the detail
            // tree and the summary entry, which links the two records.
            var dataKind = System.Guid.NewGuid().ToString().ToUpper();
            Data.Properties.Set("RowKey", dataKind);

            // Events are appended in the parser's list order. Any DataKind other than the two
            // cases below is skipped without error.
            foreach (var item in _CPRDataParaser.CurrentCPREvalListData)
            {
                switch (item.DataKind)
                {

                    case "CRPEvalCCEventData":
                        // If item.Data is not a CRPEvalCCEventData, the as cast yields null and
                        // the first member access below throws NullReferenceException.
                        var sleepctx = item.Data as CRPEvalCCEventData;

                        var datactx = new DataItem { Name = "CRPEvalCCEventData", Guid = System.Guid.NewGuid().ToString().ToUpper(), Properties = new Properties(), Items = new List<DataItem>() };

                        datactx.Properties.Set("TimeStamp", sleepctx.Date.ToString("O"));

                        datactx.Properties.Set("CycleCount", item.CycleCount.ToString());
                        datactx.Properties.Set("CCRunCount", item.CCRunCount.ToString());

                        datactx.Properties.Set("CompressDept", sleepctx.CompressDept.ToString());
                        datactx.Properties.Set("RelaxationHeight", sleepctx.RelaxationHeight.ToString());
                        datactx.Properties.Set("IsCompressPostureStatus", sleepctx.IsCompressPostureStatus.ToString());
                        datactx.Properties.Set("CompressInterval", sleepctx.CompressInterval.ToString());
                        // EventTimestamp uses default ToString, unlike the Date value above, which
                        // uses the "O" format.
                        datactx.Properties.Set("EventTimestamp", sleepctx.EventTimestamp.ToString());
                        Data?.Items.Add(datactx);
                        break;

                    case "CRPEvalAREventData":
                        // The same as-cast rule applies here: a mismatched payload gives null, and
                        // the property reads below throw.
                        var sleepaxix = item.Data as CRPEvalAREventData;

                        var dataaxix = new DataItem { Name = "CRPEvalAREventData", Guid = System.Guid.NewGuid().ToString().ToUpper(), Properties = new Properties(), Items = new List<DataItem>() };

                        dataaxix.Properties.Set("TimeStamp", sleepaxix.Date.ToString("O"));

                        dataaxix.Properties.Set("CycleCount", item.CycleCount.ToString());
                        dataaxix.Properties.Set("ARRunCount", item.ARRunCount.ToString());

                        dataaxix.Properties.Set("HOT", sleepaxix.HOT.ToString());
                        dataaxix.Properties.Set("PostureChangeTime1", sleepaxix.PostureChangeTime1.ToString());
                        dataaxix.Properties.Set("PostureChangeTime2", sleepaxix.PostureChangeTime2.ToString());
                        dataaxix.Properties.Set("EventTimestamp", sleepaxix.EventTimestamp.ToString());

                        // Each breath in the AR event's List becomes a child of that AR event's
                        // item, not of Data. Each child repeats the parent's CycleCount and
                        // ARRunCount so it can be read on its own.
                        foreach (var arvent in sleepaxix.List)
                        {
                        
                            var arvitem = new DataItem { Name = "CRPEvalARItemEventData", Guid = System.Guid.NewGuid().ToString().ToUpper(), Properties = new Properties(), Items = new List<DataItem>() };

                            arvitem.Properties.Set("TimeStamp", arvent.Date.ToString("O"));

                            arvitem.Properties.Set("CycleCount", item.CycleCount.ToString());
                            arvitem.Properties.Set("ARRunCount", item.ARRunCount.ToString());

                            arvitem.Properties.Set("BreathingCapacity", arvent.BreathingCapacity.ToString());
                            arvitem.Properties.Set("BreathingInHTime", arvent.BreathingInHTime.ToString());
                            arvitem.Properties.Set("BreathingExHTime", arvent.BreathingExHTime.ToString());
                            arvitem.Properties.Set("BreathingTime", arvent.BreathingTime.ToString());
                            arvitem.Properties.Set("EventTimestamp", arvent.EventTimestamp.ToString());


                            dataaxix?.Items.Add(arvitem);
                        }

                        Data?.Items.Add(dataaxix);
                        break;
                }
            }

            // This loads the shared local root item and finds its "CPREvalResults" child. If the
            // child is missing, it is created and persisted straight away, so the list exists even
            // if a later step throws.
            var lcdat = LocalStorageController.Instance.GetAXICPRDataItem();
            DataItem targetDataItem = lcdat.GetDataItemByName("CPREvalResults");
            if (targetDataItem == null)
            {
                targetDataItem = new DataItem{Name = "CPREvalResults", Guid = System.Guid.NewGuid().ToString().ToUpper(), Properties = new Properties(), Items = new List<DataItem>()};
                lcdat.Items.Add(targetDataItem);
                LocalStorageController.Instance.SaveAXICPRDataItem();
            }

            // Data was assigned at the top of this method. This block adds file names, builds the
            // list summary, writes the files and uploads.
            if (Data != null)
            {
                // File names come from the GUID. For a Guid G, the detail tree goes to
                // "G.CPR.JSON" and the raw stream goes to "G.CPROD.JSON".
                Data.Properties.Set("FileName", Data.Guid+".CPR.JSON");
                Data.Properties.Set("ODFileName", Data.Guid + ".CPROD.JSON");

                // The summary shares Data's Guid and file names, so a list entry can find its
                // detail file. It has user and device fields and totals but no event children.
                var datav = new DataItem
                {
                    Name = "LocalCPREvalP400Result",
                    Guid = Data.Guid,
                    Properties = new Properties(),
                    Items = new List<DataItem>()
                };
                datav.Properties.Set("EvalUserName", EvalUserName);
                datav.Properties.Set("EvalUserContact", EvalUserContact);
                datav.Properties.Set("EvalUserGuid", EvalUserGuid);
                datav.Properties.Set("EvalUserKey", EvalUserKey);

                datav.Properties.Set("EvalUserAge", EvalUserAge);
                datav.Properties.Set("EvalUserGender", EvalUserGender);
                datav.Properties.Set("MicroCode", MicroCode);


                // These values are copied from Data rather than read again from the parser, so the
                // summary matches what is written to the detail file.
                datav.Properties.Set("DataKind", Data.Properties.Get("DataKind"));
                datav.Properties.Set("EvalVideoFile", Data.Properties.Get("EvalVideoFile"));
                datav.Properties.Set("EvalVideoRecordDate", Data.Properties.Get("EvalVideoRecordDate"));
                datav.Properties.Set("DeviceID", Data.Properties.Get("DeviceID"));
                datav.Properties.Set("DeviceName", Data.Properties.Get("DeviceName"));
                datav.Properties.Set("Timeestamp", Data.Properties.Get("Timeestamp"));
                datav.Properties.Set("LastTimeestamp", Data.Properties.Get("LastTimeestamp"));
                datav.Properties.Set("PanelGuid", Data.Properties.Get("PanelGuid"));
                datav.Properties.Set("FileName", Data.Guid + ".CPR.JSON");
                datav.Properties.Set("ODFileName", Data.Guid + ".CPROD.JSON");

                datav.Properties.Set("Version", Data.Properties.Get("Version"));
                datav.Properties.Set("TotalCPRLevel", Data.Properties.Get("TotalCPRLevel"));

                datav.Properties.Set("TotalCCLevel", Data.Properties.Get("TotalCCLevel"));
                datav.Properties.Set("TotalCCCLevel", Data.Properties.Get("TotalCCCLevel"));
                datav.Properties.Set("TotalCCRLevel", Data.Properties.Get("TotalCCRLevel"));
                datav.Properties.Set("TotalCCILevel", Data.Properties.Get("TotalCCILevel"));
                datav.Properties.Set("TotalCCPLevel", Data.Properties.Get("TotalCCPLevel"));
                datav.Properties.Set("TotalARLevel", Data.Properties.Get("TotalARLevel"));
                datav.Properties.Set("TotalHOTLevel", Data.Properties.Get("TotalHOTLevel"));
                datav.Properties.Set("TotalCCFLevel", Data.Properties.Get("TotalCCFLevel"));

                datav.Properties.Set("MAXCCRunCount", Data.Properties.Get("MAXCCRunCount"));
                datav.Properties.Set("MAXARRunCount", Data.Properties.Get("MAXARRunCount"));
                datav.Properties.Set("MaxCycleCount", Data.Properties.Get("MaxCycleCount"));


                datav.Properties.Set("RowKey", dataKind);
                // Inserting at index 0 keeps the newest evaluation first in the list. If Insert
                // throws, the entry is appended at the end instead.
                try
                {
                    targetDataItem.Items.Insert(0, datav);
                }
                catch
                {
                    targetDataItem.Items.Add(datav);
                }
                // Both files go to FileSystem.AppDataDirectory under the names already stored in
                // the properties above.
                DataController.SaveDataItem(Path.Combine(FileSystem.AppDataDirectory, Data.Guid + ".CPR.JSON"), Data);
                DataController.SaveDataObject(Path.Combine(FileSystem.AppDataDirectory, Data.Guid + ".CPROD.JSON"), _CPRDataParaser.CurrentStreamingData);

                // The cloud payload takes the totals as numbers straight from the parser, not the
                // strings stored in Data. Device id and name use null-conditional access and
                // become null when Device is null.
                var completeData = new CPREvalP400CompleteData();

                completeData.DeviceID = Device?.Id.ToString();
                completeData.DeviceName = Device?.Name;

                completeData.TotalCPRLevel = _CPRDataParaser.TotalCPRLevel;
                completeData.TotalCCLevel = _CPRDataParaser.TotalCCLevel;
                completeData.TotalCCCLevel = _CPRDataParaser.TotalCCCLevel;
                completeData.TotalCCPLevel = _CPRDataParaser.TotalCCPLevel;
                completeData.TotalCCILevel = _CPRDataParaser.TotalCCILevel;
                completeData.TotalCCRLevel = _CPRDataParaser.TotalCCRLevel;
                completeData.TotalARLevel = _CPRDataParaser.TotalARLevel;
                completeData.TotalHOTLevel = _CPRDataParaser.TotalHOTLevel;
                completeData.TotalCCFLevel = _CPRDataParaser.TotalCCFLevel;

                var data = completeData;                
                // This call is awaited before the final save, so an exception from UpdateOnCloud
                // propagates and skips the SaveAXICPRDataItem call below.
                await UpdateOnCloud(data, Data.Guid);
            }
            // This persists the local list with the newly inserted summary. When Data is null, it
            // still saves any list created above.
            LocalStorageController.Instance.SaveAXICPRDataItem();
        }
    }

#region 公共类
    /// <summary>
    /// Wraps a Plugin.BLE IDevice with display fields. Setters do not raise change events. Update
    /// raises them for Name, Description and Icon only, so a caller must call Update after changing
    /// those. Rssi and Device changes are never announced.
    /// </summary>
    public class BTDevice : INotifyPropertyChanged
    {
        public IDevice Device { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the invoke cannot cause a null call.
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }
        public void Update()
        {
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(Icon));
        }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }
        public int Rssi { get; set; }
    }
    /// <summary>
    /// Plain holder pairing a saved DataItem with its video file, an entity and a numeric total. It
    /// has no change notification and no logic.
    /// </summary>
    public class CPREvalRecord
    {
        public DataItem Data { get; set; }
        public string CPRVideoFile { get; set; }

        public AICPRDataItemEntity Entity { get; set; }

        public double TotalCPRLevel { get; set; }
    }
    /// <summary>
    /// Plain user data for binding. It does not implement INotifyPropertyChanged, so edits after
    /// binding are not pushed to the view.
    /// </summary>
    public class EvalUserViewModel
    {
        public string Guid { get; set; }
        public string EvalUserNameValue
        {get;set;}
        public string EvalUserCodeValue
        {get;set;}
        public string MPValue
        {get;set;}

        public int Gender
        {get;set;}

        public int Age
        {get;set;}

        public string UserDescription
        {get;set;}
    }
    public class CRPEvalResultViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The ObservableCollection reports its own adds and removes. Assigning a new collection to
        /// this property raises nothing.
        /// </summary>
        public ObservableCollection<CRPEvalCompleteDataViewModel> CPREvaltems { get; set; }
        public System.Windows.Input.ICommand MDXContentItemCommand { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }
    }
    public class CRPEvalCompleteDataViewModel : INotifyPropertyChanged
    {
        public CRPEvalCompleteDataViewModel()
        {
            
        }
        /// <summary>
        /// Each level and count is read with int.Parse. A missing key gives null, and
        /// int.Parse(null) throws ArgumentNullException. The catch swallows any failure, so fields
        /// parsed before the failure keep their values and the rest stay at defaults. For example,
        /// if only CPRSpeedLevel is absent, the first three fields are set, the others are 0, Date
        /// is DateTime.MinValue and TimeStamp is null.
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
                // Date prefers "Timeestamp" and falls back to "TimeStamp". If both are null it
                // uses local DateTime.Now. DateTime.Parse applies the current culture, and text it
                // cannot parse throws into the catch above.
                Date = (data?.Properties.Get("Timeestamp") ?? data?.Properties.Get("TimeStamp")) != null? DateTime.Parse((data?.Properties.Get("Timeestamp") ?? data?.Properties.Get("TimeStamp")) as string):DateTime.Now;
                // Date is passed to EasyFormat with DateTimeKind.Utc, whatever kind the parsed
                // value had.
                TimeStamp = DateTimeFormat.EasyFormat(Date, DateTimeKind.Utc);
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
        public string Photo { get; set; }

        public string Gender { get; set; }


        public int Age { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }
    }
    /// <summary>
    /// Display model for a book entry. Only MicroQRCode has a default, so a new instance binds to a
    /// non-empty code string before one is assigned.
    /// </summary>
    public class PELTAVIABookViewModel : INotifyPropertyChanged
    {
        public string Guid { get; set; }
        public string PELTAVIABookGuid { get; set; }

        public string TitleText { get; set; }
        public string TimeStamp { get; set; }
        public string AbstractText { get; set; }

        public string MicroQRCode { get; set; } = "http://www.qrcode-home.example";

        public System.Windows.Input.ICommand MDXContentItemCommand { get; set; }

        public ImageSource CoverImage { get; set; }
        public ImageSource UserTImage { get; set; }
        public string User { get; set; }

        public string MicroDocumentGuid { get; set; }
        public string PELTAVIABookKind { get; set; }
        public string MicroCode { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }
    }
    /// <summary>
    /// Display model for a document entry. IsActive and HasQNCode start true, and the three code
    /// strings start as fixed-length digit placeholders. A fresh instance therefore shows codes and
    /// counts as active until real values are set.
    /// </summary>
    public class MicroDocumentViewModel : INotifyPropertyChanged
    {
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
        public bool IsActive { get; set; } = true;

        public string MicroCode { get; set; } = "00000000";
        public string QNCodeH { get; set; } = "0000";
        public string QNCodeL { get; set; } = "0000";
        public bool HasQNCode { get; set; } = true;
        public System.Windows.Input.ICommand MDXContentItemCommand { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }
    }
    /// <summary>
    /// Pairs a cycle number with the timeline chart view that renders it. Like the other view
    /// models here, its setters raise no change events.
    /// </summary>
    public class TimeChartPanel : INotifyPropertyChanged
    {
        
        
        public int Cycle { get; set; }

        public Views.CPREvalTimelineChartViewPanel Content { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }
    }
    #endregion
}
