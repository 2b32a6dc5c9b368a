/*
 * Turns a stored CPR evaluation record (a DataItem) into display-ready values for a list, and
 * chooses each list row's template. The constructor branches on the item's Name. The P400 branch
 * copies the user name, times, run counts and rounded totals as strings. The other branch may
 * first reload the full record from a JSON file in app data, then parses the per-category levels
 * into ints and builds a four-entry collection for charting. Parse failures are caught, so fields
 * set before the failing line keep their values and later ones stay at their defaults. The
 * template selector reads Kind, which the constructor never sets, so the code that creates an item
 * must assign it.
 */
using DravaRen.Data;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;

namespace TalmeRix
{

    public class CPREvalResultDataItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name. Copying the delegate to a local
        /// first means a handler removed on another thread between the null check and the call
        /// cannot cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public CPREvalResultDataItem()
        {

        }

        /// <summary>
        /// The outer catch logs the type name, message, inner message and stack trace to Trace. A
        /// null data throws at data.Name after Data is set, so the object is left holding null.
        /// </summary>
        public CPREvalResultDataItem(DataItem data)
        {
            try
            {
                Data = data;
                switch (data.Name)
                {
                    case "LocalCPREvalP400Result":
                        {
                            try
                            {
                                // A stored name of "Public" is shown as the 평가생 label; any other
                                // name is copied as is, and a missing key gives null.
                                UserName = Data.Properties.Get("EvalUserName") as string == "Public" ? "평가생" : Data.Properties.Get("EvalUserName") as string;

                                // A missing timestamp falls back to the current UTC time, so if
                                // both are missing the duration is near zero.
                                DateTime startCPR = Data.Properties.Get("LastTimeestamp") != null ? DateTime.Parse(Data.Properties.Get("LastTimeestamp") as string) : DateTime.UtcNow;
                                DateTime lastCPR = Data.Properties.Get("Timeestamp") != null ? DateTime.Parse(Data.Properties.Get("Timeestamp") as string) : DateTime.UtcNow;

                                DateTime LocalCPRtime = lastCPR.ToLocalTime();
                                TimestampString = LocalCPRtime.ToString("yyyy-MM-dd HH:mm:ss");
                                // The duration is LastTimeestamp minus Timeestamp. For example,
                                // 10:05:30 minus 10:03:00 gives 02:30. Only the minutes and
                                // seconds components are shown, so a span of 1:02:30 also shows as
                                // 02:30.
                                DurationString = (startCPR - lastCPR).ToString("mm\\:ss");

                                MaxCycleCount = Data.Properties.Get("MaxCycleCount") as string;
                                MAXARRunCount = Data.Properties.Get("MAXARRunCount") as string;
                                MAXCCRunCount = Data.Properties.Get("MAXCCRunCount") as string;

                                // This is true only when the count parses to a positive int. A
                                // non-numeric count throws into the inner catch, which skips every
                                // total below.
                                if (!string.IsNullOrEmpty(MAXARRunCount) && int.Parse(MAXARRunCount) > 0)
                                {
                                    HasAREval = true;
                                }

                                // Math.Round rounds halves to even by default, so "2.5" becomes
                                // "2" and "3.5" becomes "4". A missing key passes null to
                                // double.Parse, which throws; the inner catch then leaves that
                                // total and every later total null.
                                TotalCPRLevel = Math.Round(double.Parse(Data.Properties.Get("TotalCPRLevel") as string)).ToString();
                                TotalCCLevel = Math.Round(double.Parse(Data.Properties.Get("TotalCCLevel") as string)).ToString();
                                TotalARLevel = Math.Round(double.Parse(Data.Properties.Get("TotalARLevel") as string)).ToString();
                                TotalHOTLevel = Math.Round(double.Parse(Data.Properties.Get("TotalHOTLevel") as string)).ToString();
                                TotalCCFLevel = Math.Round(double.Parse(Data.Properties.Get("TotalCCFLevel") as string)).ToString();

                            }
                            catch (Exception)
                            {

                            }
                        }
                        break;
                    case "LocalCPREvalResult":
                        {
                            // When the item names a file that exists in app data, Data is replaced
                            // by the full record from that file. Otherwise the passed item's own
                            // properties are read.
                            var tempFiledata = data.Properties.Get("FileName") as string;

                            if (!string.IsNullOrEmpty(tempFiledata))
                            {
                                var fileFullPath = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, tempFiledata);

                                if (File.Exists(fileFullPath))
                                {
                                    var cprResultJSON = File.ReadAllText(fileFullPath);
                                    // With DateParseHandling.None, date-like values stay strings,
                                    // so the later "as string" casts and DateTime.Parse still see
                                    // text.
                                    Data = JsonConvert.DeserializeObject<DataItem>(cprResultJSON, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                                }
                            }

                            // These parses have no inner try. Any missing or non-integer value
                            // jumps to the outer catch, leaving CPResultDataList null and
                            // TimeStamp unset.
                            CPREvalLevel = int.Parse(Data.Properties.Get("CPREvalLevel") as string);
                            CPRDeptLevel = int.Parse(Data.Properties.Get("CPRDeptLevel") as string);
                            CPRDeptSucessCount = int.Parse(Data.Properties.Get("CPRDeptSucessCount") as string);
                            CPRSpeedLevel = int.Parse(Data.Properties.Get("CPRSpeedLevel") as string);
                            CPRSpeedSucessCount = int.Parse(Data.Properties.Get("CPRSpeedSucessCount") as string);
                            CPRRelaxLevel = int.Parse(Data.Properties.Get("CPRRelaxLevel") as string);
                            CPRRelaSucessCount = int.Parse(Data.Properties.Get("CPRRelaSucessCount") as string);
                            CPRPostureLevel = int.Parse(Data.Properties.Get("CPRPostureLevel") as string);
                            CPRPostureSucessCount = int.Parse(Data.Properties.Get("CPRPostureSucessCount") as string);

                            // The collection holds four entries in a fixed order (depth, speed,
                            // relax, posture), and each int level widens to double.
                            CPResultDataList = new ObservableCollection<CPRResultData>();

                            CPResultDataList.Add(new CPRResultData()
                            {
                                Kind = "깊이",
                                Level = CPRDeptLevel
                            });


                            CPResultDataList.Add(new CPRResultData()
                            {
                                Kind = "속도",
                                Level = CPRSpeedLevel
                            });

                            CPResultDataList.Add(new CPRResultData()
                            {
                                Kind = "이완",
                                Level = CPRRelaxLevel
                            });

                            CPResultDataList.Add(new CPRResultData()
                            {
                                Kind = "자세",
                                Level = CPRPostureLevel
                            });

                            try
                            {
                                // The long date and long time follow the current culture. A
                                // missing or unparsable value leaves TimeStamp null.
                                DateTime curDateTime = DateTime.Parse(Data.Properties.Get("LastTimeestamp") as string);
                                curDateTime = curDateTime.ToLocalTime();
                                TimeStamp = curDateTime.ToLongDateString() + " - " + curDateTime.ToLongTimeString();
                            }
                            catch (Exception)
                            {

                            }

                        }
                        break;
                    // For any other Name, only Data is set.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }
        }
        /// <summary>
        /// CPREvalResultDataTemplateSelector reads this value, and it must be assigned from outside
        /// the constructor.
        /// </summary>
        public string Kind { get; set; }

        public string UserName { get; set; }
        public bool HasAREval { get; set; }
        /// <summary>
        /// Only the P400 branch fills this property; TimeStamp is the other branch's equivalent.
        /// </summary>
        public string TimestampString { get; set; }
        public string DurationString { get; set; }

        public string MaxCycleCount { get; set; }
        public string MAXARRunCount { get; set; }
        public string MAXCCRunCount { get; set; }

        public string TotalCPRLevel { get; set; }
        public string TotalCCLevel { get; set; }
        public string TotalARLevel { get; set; }
        public string TotalHOTLevel { get; set; }
        public string TotalCCFLevel { get; set; }

        public ObservableCollection<CPRResultData> CPResultDataList { get; set; }

        public string Guid { get; set; }

        public ICommand MDXItemCommand { get; set; }

        public CommandParamData CurrentCommandParamData { get; set; }

        public CommandParamData CurrentLongPressedCommandParamData { get; set; }

        /// <summary>
        /// This holds either the item passed in or, in the LocalCPREvalResult branch, the record
        /// loaded from its file.
        /// </summary>
        public DataItem Data { get; set; }

        public DataItem ListOnData { get; set; }

        public string DeviceID { get; set; }

        public string DeviceName { get; set; }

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

    }
    /// <summary>
    /// One bar of a result: its kind (깊이, 속도, 이완, 자세) and level.
    /// </summary>
    public class CPRResultData
    {
        public string Kind { get; set; }
        /// <summary>
        /// This is a double so chart bindings can take it directly; the constructor fills it from
        /// int levels.
        /// </summary>
        public double Level { get; set; }
    }
    public class CPREvalResultDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate P400MedelDataItem { get; set; }
        public DataTemplate L3XXMedelDataItem { get; set; }
        /// <summary>
        /// Kind must match "P400ModelDataItem" or "L3XXMedelDataItem" exactly as spelled. Any other
        /// value, including null, falls back to the P400 template. An item that is not a
        /// CPREvalResultDataItem throws InvalidCastException at the cast.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            DataTemplate dataTemplate = P400MedelDataItem;

            var dataitem = (CPREvalResultDataItem)item;

            switch (dataitem.Kind)
            {
                case "P400ModelDataItem":
                    dataTemplate = P400MedelDataItem;
                    break;
                case "L3XXMedelDataItem":
                    dataTemplate = L3XXMedelDataItem;
                    break;
            }

            return dataTemplate;
        }
    }
}
