/*
 * A partial MAUI content page that ties patient evaluation records to recording loggers, uploads,
 * and HTML result reports. Initialization depends on the form value passed to the constructor:
 * OnHandlerChanged loads the XML settings and runs view and logic setup only for MainForm2303.
 * UploadSopfAsync filters RecordDataPool by the selected record's PatID. It fills DataViewItems
 * and resets the playback and selection flags on the matching loggers in
 * SelectedUserDataLoggerPool. Plug-in events decode a CommandParamData payload, build a report for
 * the record it names, and then either open or copy a storage URL derived from TeamCode.
 * SelectedDataItem and TeamCode are shared state, so report building depends on the selection
 * already being set.
 */
namespace TalmeRix;

using Azure.Communication.Email;

using Microsoft.Maui.Storage;

using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Windows.Input;

using CommunityToolkit.Maui.Views;

using TalmeRix;
using DeviceService.Bluetooth;
using DravaRen;
using DravaRen.Data;
using TalmeRix.Components.PropertyEditDrawer;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using System.Net.Http.Headers;
public partial class TalmeRixQuavilorProPage : ContentPage
    {
    /// <summary>
    /// The record whose PatID drives the upload filtering and report building.
    /// UpdateSelectedDataSetItem can replace it with null when no RsvCode matches.
    /// </summary>
    DravaRen.Data.DataItem SelectedDataItem
        {
        get; set;
        }

    public ObservableCollection<EvalUserViewModel> DataViewItems { get; set; } = new ObservableCollection<EvalUserViewModel>();
    public EvalUserViewModel SelectedDataViewItem
        {
        get; set;
        }

    /// <summary>
    /// 검색되는 리스트 전체 아이템
    /// </summary>
    public ObservableCollection<CPREvalPanel> SearchItems
        {
        get; set;
        }

    /// <summary>
    /// The string is converted implicitly to a file-based ImageSource, so the play icon is shown
    /// until the property is reassigned.
    /// </summary>
    public ImageSource imgsrc { get; set; } = "play_64.png";
    public Camera.MAUI.CameraInfo SelectedCamera
        {
        get; set;
        }

    SolidColorBrush strokebrush = new SolidColorBrush(Colors.Black);
    /// <summary>
    /// The setter raises PropertyChanged under this property's own name, so bindings update when
    /// the brush object is replaced.
    /// </summary>
    public SolidColorBrush StrokeBrush
        {
        get => strokebrush;
        set
            {
            strokebrush = value;
            this.OnPropertyChanged();
            }
        }
    /// <summary>
    /// 검색되는 리스트 아이템의 템플릿, 만약 null일경우 디폴트 아이템 템플릿을 사용합니다.
    /// </summary>
    public DataTemplate Resultpanel
        {
        get; set;
        } = new DataTemplate();

    public DravaRen.Blobs.BlobHandle EditDataSource
        {
        get; set;
        }

    public Action<DravaRen.Blobs.BlobHandle>? OnEditSaved
        {
        get; set;
        }
    /// <summary>
    /// 편집 화면에서 출력기를 검색했을 경우 처리되는 콜백
    /// 디폴트 edit 모드와 output 모드가 다른 동작을 가지며 이를 오버라이딩합니다.
    /// </summary>
    public Action<DravaRen.Data.DataItem>? OnPrintObjSelected
        {
        get; set;
        }
    /// <summary>
    /// 편집 화면에서 편집할 데이터를 선택했을 경우 처리되는 콜백
    /// 디폴트 edit 모드와 output 모드가 다른 동작을 가지며 이를 오버라이딩합니다.
    /// </summary>
    public Action<DravaRen.Data.DataItem>? OnEditDataObjSelected
        {
        get; set;
        }
    /// <summary>
    /// 아이템을 선택했을 경우 처리되는 콜백, 해당 콜백을 설정해지경우 디폴트 콜백을 사용합니다.
    /// 디폴트 edit 모드와 output 모드가 다른 동작을 가지며 이를 오버라이딩합니다.
    /// </summary>
    public Action<DravaRen.Data.DataItem>? OnSearchjItemSelected
        {
        get; set;
        }
    public string Twohunter
        {
        get;
        set;
        }

    /// <summary>
    /// 다른 목적으로 사용되기때문에 지워서는 안됨, 반드시 CollectorReference만 사용해서 삭제
    /// </summary>
    public DravaRen.Data.CollectorReference CollectorRef
        {
        // Starts as an empty reference, and OnHandlerChanged calls InitActivityItems only while
        // its inner CollectorRef is still null.
        get; set;
        } = new DravaRen.Data.CollectorReference();
    public ulong LastUpdatedSize
        {
        get;
        set;
        }

    public string CardNumber
        {
        get; set;
        }

    public string RsvCode
        {
        get; set;
        }

    public Template.SingleEntryForm currentform
        {
        get; set;
        }
    public string MicroCode = "Undefined";

    public TalmeRixQuavilorProPage()
        {

        }
    /// <summary>
    /// currentform must be assigned before InitializeComponent, because OnHandlerChanged reads it
    /// to decide which setup runs.
    /// </summary>
    public TalmeRixQuavilorProPage(Template.SingleEntryForm form)
        {
        currentform = form;
        InitializeComponent();
        }

    /// <summary>
    /// Unlike the form constructor, this one runs InitLogic immediately and leaves currentform at
    /// its default enum value.
    /// </summary>
    public TalmeRixQuavilorProPage(string twohunter)
        {
        this.Twohunter = twohunter;
        InitializeComponent();
        this.InitLogic();
        }

    /// <summary>
    /// Holds the file from the most recent upload call, and is overwritten even when that file is
    /// null.
    /// </summary>
    private FileResult customFileResult;
    /// <summary>
    /// The storage keys are fetched before the file is checked, so a null file still costs a
    /// key-service round trip. The busy indicator is hidden in finally on every path, including the
    /// alert-only path and the exception path.
    /// </summary>
    private async System.Threading.Tasks.Task<AzureFileUploadManager> UploadSopfAsync(FileResult fileResult)
        {
        TalmeRixQuavilorProPage page = this;
        try
            {
            KeyService keyService = new KeyService();
            Dictionary<string, string> keySet = await keyService.GetKeyServiceInfo("Test", "blob");
            string serviceroot = keySet["ServiceRoot"];
            // The endpoint is the service root and the postfix joined by a slash; for example,
            // "root" and "blob" become "root/blob".
            string endpoint = serviceroot + "/" + keySet["PostFix"];
            customFileResult = fileResult;
            if (fileResult == null)
                {
                await page.DisplayAlert("확인", "파일을 선택해주세요", "확인");
                }
            else
                {
                // The stream is disposed asynchronously when this else block ends.
                await using System.IO.Stream fileStream = await customFileResult.OpenReadAsync();


                if (fileResult.FileName.Length == 0)
                    {
                    await page.DisplayAlert("확인", "업로드에 실패했습니다. 다시 시도해주세요.", "확인");
                    }

                long length = fileStream.Length;
                await fileStream.ReadAsync(new byte[1024]);

                AzureFileUploadManager manager = new AzureFileUploadManager(endpoint, new HttpClient());
                page.busyindicator.IsVisible = true;

                if (page.DataViewItems != null)
                    page.DataViewItems.Clear();
                    // Each record is matched on its PatID string. Because of `as string`, two
                    // records whose PatID is missing or is not a string both give null and
                    // therefore count as a match.
                    foreach (DravaRen.Data.DataItem item in page.RecordDataPool)
                    {
                    if (item.Properties.Get("PatID") as string == page.SelectedDataItem.Properties.Get("PatID") as string)
                    {
                            EvalUserViewModel evalUser = new EvalUserViewModel();
                            evalUser.Guid = item.Guid;
                            evalUser.Properties = item.Properties;
                            page.DataViewItems.Add(evalUser);

                            // Resets loggers for this patient that are still marked as playing
                            // back but have no content loaded.
                            var currentlist = page.SelectedUserDataLoggerPool.Where(s => s.PatID == item.Properties.Get("PatID") as string && s.DataItemRef.IsPlayingBack == true && s.DataItemRef.Content == null);
                            if (currentlist != null)
                                {
                                foreach (DravaRen.Data.DataLoggerInstance logger in currentlist)
                                    {
                                    logger.DataItemRef.IsPlayingBack = false;
                                    logger.DataItemRef.IsSelected = false;
                                    }
                                }

                        // Clears the playing-back and selected flags on every logger for this
                        // patient that points at a different record, so only the current record
                        // keeps its state.
                        var currentlist2 = page.SelectedUserDataLoggerPool.Where(s => s.PatID == item.Properties.Get("PatID") as string && s.DataItemRef != null);
                        if (currentlist2 != null)
                                {
                                foreach (DravaRen.Data.DataLoggerInstance logger in currentlist2)
                                    {
                                    if (logger.DataItemRef.Guid != item.Guid)
                                        {
                                        logger.DataItemRef.IsPlayingBack = false;
                                        logger.DataItemRef.IsSelected = false;
                                        }
                                    }
                                }
                        }
                    }
                // Broadcasts "CallForAction" with a null device, so subscribers must accept a
                // missing BTDevice.
                Microsoft.Maui.Controls.MessagingCenter.Send<TalmeRixQuavilorProPage, BTDevice>(page, "CallForAction", null);
                await page.DisplayAlert("확인", "녹음파일 전송이 완료되었습니다.", "확인");
                }
            }
        catch (System.Exception ex)
            {
            // The alert shows the exception message, the inner message if there is one, and the
            // stack trace.
            await page.DisplayAlert("확인", ex.Message + ex.InnerException?.Message + " " + ex.StackTrace, "확인");
            }
        finally
            {
            page.busyindicator.IsVisible = false;
            }
        return null;

        }
    protected override void OnHandlerChanged()
        {
        string xmlpath = null;
        // Equals needs an exact match, while the HasFlag check below also accepts combined values.
        // A combined value can therefore send the connection message without running this setup.
        if (currentform.Equals(Template.SingleEntryForm.MainForm2303))
            {
            xmlpath = "Resources/Data/TalmeRixQuavilorPro_DataTypeList.xml";
            }

        if(xmlpath != null)
            {
            this.InitLocalSettings(xmlpath);
            // Concatenating with an empty string turns a null Twohunter into "", so
            // TeamCode.Equals later in the page does not throw for that reason.
            TeamCode = ""+ this.Twohunter;
            if(this.CollectorRef.CollectorRef == null)
                this.InitActivityItems();

            this.InitView();
            this.InitLogic(); 
            }
        if (currentform.HasFlag(Template.SingleEntryForm.MainForm2303))
            {
            // Tells subscribers whether a device is currently connected, based on currentdevice
            // being non-null.
            Microsoft.Maui.Controls.MessagingCenter.Send<TalmeRixQuavilorProPage, bool>(this, "ChangedDeviceConnected", this.currentdevice != null);
            }
        base.OnHandlerChanged();
        }

    public void OnEditFileMenuInfoClkDown()
        {
        }

    public DravaRen.Data.DataPool? RecordDataPool
        {
        get; set;
        }

    public DravaRen.Data.DataPool? InputReferenceTable
        {
        get; set;
        }

    public DravaRen.Data.DataPool? LastResultPool
        {
        get; set;
        }

    public CommunityToolkit.Maui.Views.MediaElement MediaElemMax
        {
        get; set;
        }

    public DravaRen.Data.DataPool SelectedUserDataLoggerPool
        {
        get; set;
        }

    public DravaRen.Data.GenericProperty MenuPanelProperties
        {
        get; set;
        }

    public Action<DravaRen.AUGeneral.AUPlugInInputArgs> AUPluginFileMenuPanelCallBack
        {
        get; set;
        }

    public Action<DravaRen.AUGeneral.AUPlugInInputArgs> AUPluginMainMenuPanelCallBack
        {
        get; set;
        }

    public Action<DravaRen.AUGeneral.AUPlugInInputArgs> AUPluginImportCallBack
        {
        get; set;
        }

    public Action<DravaRen.AUGeneral.AUPlugInInputArgs> AUPluginExportCallBack
        {
        get; set;
        }

    public DravaRen.Blobs.BlobHandle MenuPanelCustomDataSource
        {
        get; set;
        }


    public ICommand RecorderCommandPlay
        {
        get;

        set;
        }

    public ICommand RecorderCommandRecord
        {
        get;
        set;
        }

    public ICommand RecorderCommandStop
        {
        get;
        set;
        }

    public ICommand RecorderCommandReset
        {
        get;
        set;
        }

    public ICommand RecorderCommandCollapse
        {
        get;
        set;
        }

    public ICommand RecorderCommandExpand
        {
        get;
        set;
        }

    public ICommand RecorderCommandClose
        {
        get;
        set;
        }

    public DravaRen.Data.CollectorReference CollectorReference
        {
        get; set;
        } = new DravaRen.Data.CollectorReference();

    public string SelectedStartTimeString
        {
        get; set;
        }


    /// <summary>
    /// JSON payload for plug-in commands. Fields that are absent from the JSON keep their
    /// initializer values: 0, 0 and "Undefined".
    /// </summary>
    public class CommandParamData
        {
        public System.Int32 ChannelID { get; set; } = 0;
        public System.UInt64 UserKey { get; set; } = 0;
        public System.String UserData { get; set; } = "Undefined";

        public static CommandParamData Deserialize(System.String AsJsonString)
            {
            // Newtonsoft matches property names case-insensitively and returns null for the JSON
            // literal null.
            CommandParamData obj = JsonConvert.DeserializeObject<CommandParamData>(AsJsonString);
            return obj;
            }

        public string SerializeString() => JsonConvert.SerializeObject(this);
        }

    /// <summary>
    /// Resolves the record from DataSetInfo, takes the last result in LastResultPool with the same
    /// PatID, and needs its certification sub-pool. It then fetches the API result and builds two
    /// chart images and an HTML report. The HTML string is returned boxed as object, and null is
    /// returned when any prerequisite is missing.
    /// </summary>
    private async System.Threading.Tasks.Task<object> StringContentForScreeningInfoAsync(System.String TitleInfo, System.String DataSetInfo, bool isDetailed = false)
        {
        await UpdateSelectedDataSetItem(DataSetInfo);
        String RspCode = SelectedDataItem.Properties.Get("PatID") as String;
        // LastOrDefault picks the entry for this PatID that comes latest in pool order.
        DravaRen.Data.DataItem ResultDataItem = LastResultPool.Where(d => d.Properties.Where(p => p.Key == "PatID").Where(p => p.Value as string == RspCode).Count() > 0).LastOrDefault();
        // This expects the result item to have a sub-item whose ListItem is "MEDForCertification".
        // Without that sub-item, or without a result for the PatID, no report is built.
        DravaRen.Data.DataPool MedDetailPool = ResultDataItem?.SubDataItems.Where(ditem => ditem.Properties.Where(prop => "ListItem".Equals(prop.Key) && "MEDForCertification".Equals(prop.Value as System.String)).Count() > 0).FirstOrDefault()?.SubDataItems;
        if (MedDetailPool == null)
            {
            return null;
            }
        // A TeamCode of "BOTH" is passed as null; any other value is passed through unchanged.
        TalmeRix.ApiResultItem resultItem = await GetApiResultItem(true, TeamCode.Equals("BOTH") ? null : TeamCode, isDetailed);
        if (resultItem == null)
                {
            return null;
                }
        Tuple<int, string, List<PlotData>> resultBarImgPath = resultItem.ToImageStream(SelectedDataItem.Properties.Get(DravaRen.Data.DataPropertyItemKey.PatFullName) as string, false);
        Tuple<int, string, List<PlotData>> resultLineImgPath = resultItem.ToImageStream(null, 1000, 300);

        // The media folder is keyed by team and by the selected record's Guid, and the report
        // links a fixed video file name inside it.
        string mediaendpoint = "https://storage.example/files/"+ TeamCode + "/IMG/mediafiles/"+ SelectedDataItem.Guid.ToString() + "/";

        DravaRen.Blobs.BlobHandle uploadable1 = new DravaRen.Blobs.BlobHandle
            {
            FileResult = new FileData
                        {
                        FilePath = resultBarImgPath.Item2,
                        FileName = resultBarImgPath.Item2.Split('/', '\\').LastOrDefault()
                        }
            };
        DravaRen.Blobs.BlobHandle uploadable2 = new DravaRen.Blobs.BlobHandle
            {
            FileResult = new FileData
                        {
                        FilePath = resultLineImgPath.Item2,
                        FileName = resultLineImgPath.Item2.Split('/', '\\').LastOrDefault()
                        }
            };

        AttachmentContent content = new AttachmentContent()
            {
            ImageStreamHandle1 = uploadable1,
            ImageStreamHandle2 = uploadable2,
            ImageStreamHandle3 = null,
            ApiResultItem = resultItem,
            TitleInfo = TitleInfo ?? "상세 기능 분석 결과보고서",
            MedDetailItemPool = MedDetailPool,
            MediaUri = mediaendpoint + "PELTAVIAVideo.mp4",
            PatID = SelectedDataItem.Properties.Get(DravaRen.Data.DataPropertyItemKey.PatID) as string,
            PatFullName = SelectedDataItem.Properties.Get(DravaRen.Data.DataPropertyItemKey.PatFullName) as string

            };
        return content.ToHtml();
        }

    /// <summary>
    /// The record is replaced only when DataSetInfo parses as a Guid. The lookup still compares
    /// that text with each record's RsvCode property, not with its Guid. If nothing matches,
    /// SelectedDataItem becomes null; if the text is not a Guid, the previous selection is kept.
    /// The method contains no await, so it completes synchronously.
    /// </summary>
    private async System.Threading.Tasks.Task UpdateSelectedDataSetItem(System.String DataSetInfo)
        {
        if (Guid.TryParse(DataSetInfo, out Guid guid))
            {
            var D = from d in RecordDataPool
                    where d.Properties.Get("RsvCode") as string == DataSetInfo
                    select d;
            SelectedDataItem = D.FirstOrDefault(); 
            }
        }

    /// <summary>
    /// The payload arrives either as a CommandParamData or as raw bytes. If decoding fails, data1
    /// stays null and the method returns without doing anything.
    /// </summary>
    public async System.Threading.Tasks.Task AUFlowSingleClick_AUPlugin_EventChannel_01(DravaRen.AUGeneral.AUPlugInInputArgs args, bool isDetailed = false)
        {
        System.Object paramData = args.AUPlugInData;

        CommandParamData data1 = null;

        if (paramData is CommandParamData)
            {
            data1 = paramData as CommandParamData;
            }
        else
            {
            try
                {
                // Writes the raw bytes to data.txt in the cache directory before parsing them.
                FileServiceHelper.SaveFileBytes(paramData as byte[], FileServiceHelper.CacheDirectory + "/data.txt");

                // Encoding.Default is UTF-8 on .NET Core and later.
                var value = System.Text.Encoding.Default.GetString((byte[])paramData);

                // System.Text.Json matches property names case-sensitively by default, unlike the
                // Newtonsoft path in CommandParamData.Deserialize. A payload using "userData"
                // would therefore leave UserData at "Undefined".
                data1 = System.Text.Json.JsonSerializer.Deserialize<CommandParamData>(value);
                }
            catch (Exception ex)
                {
                System.Diagnostics.Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                }
            }
        if (data1?.UserData != null)
            {
            // UserData is treated as the data-set identifier, which UpdateSelectedDataSetItem
            // expects in Guid form.
            object apiresult = await CreateAttachmentContentAsync(null, data1.UserData, isDetailed);
            if (apiresult == null)
                {
                return;
                }

            // This overwrites the page's TeamCode for good. Later report builds then pass
            // "PELTAVIA" instead of the null that "BOTH" would have produced.
            if(TeamCode.Equals("BOTH"))
                {
                TeamCode = "PELTAVIA";
                }

            // The result's fields are read through casts to ApiResultItem, so the value returned
            // above must be of that type.
            string endpoint = "https://storage.example/files/" + TeamCode + "/IMG/" + ((TalmeRix.ApiResultItem)apiresult).ApiResult.PatFullName + "/";

            string filename = "Result_" + ((TalmeRix.ApiResultItem)apiresult).ApiResult.RsvCode + ".json";

            // The result file "Result_<RsvCode>.json" is searched for in the cache directory and
            // in the team's subfolder of it.
            FileData filePath = FileServiceHelper.FindFileData(filename, FileServiceHelper.CacheDirectory, FileServiceHelper.CacheDirectory + "/" + TeamCode);

            if (filePath == null)
                {
                // When no cached result exists, the team folder URL is opened in the browser
                // instead.
                await Browser.OpenAsync(endpoint);
                return;
                }

            ((TalmeRix.ApiResultItem)apiresult).UploadResult = null;
                await Clipboard.Default.SetTextAsync(endpoint);


            // The alert is marshalled to the UI thread and is not awaited inside the lambda, so
            // the dispatch completes before the user dismisses it.
            await Dispatcher.DispatchAsync(() =>
                {
                DisplayAlert("성공", "소요한 서명정보를 마이크로 스샷 바/핸들러에 읽혀줍니다. PELTAVIA 마이크로 스샷 핸들러 로고 혹은 바를 클릭하여 반드시 핸들러로 접속해야 합니다.", "확인");
                });
            }
        }

    /// <summary>
    /// 30000 ms, which is 30 seconds.
    /// </summary>
    public static readonly TimeSpan SpeakTimeOut = TimeSpan.FromMilliseconds(30000);



    DeviceService.BluetoothDeviceServiceManager BluetoothDeviceServiceManager
        {
        get; set;
        } = DeviceService.BluetoothDeviceServiceManager.Instance;

    public string CurrentDeviceIdentifier
        {
        get; set;
        }

    /// <summary>
    /// Builds the list from the shared CPR_UserPanel logger pool rather than from this page's pool.
    /// Only loggers that are playing back and have no interrupt message are included.
    /// </summary>
    public async void OnRefreshPopup(object param)
        {
        SelectedDataViewItem = null;

        DataViewItems = new ObservableCollection<EvalUserViewModel>(from u in CPR_UserPanel.Instance.SelectedUserDataLoggerPool
                                                                    where u.DataItemRef.IsPlayingBack == true
                                                                        && string.IsNullOrEmpty(u.LastInterruptMessage)
                                                                     select new EvalUserViewModel
                                                                        {
                                                                        Guid = u.DataItemRef.Guid,
                                                                        Properties = u.DataItemRef.Properties,
                                                                        Status = "L" + u.LastEvalCode
                                                                        });
        // The collection instance is replaced and the auto-property setter raises no change
        // notification, so the event must be raised here for bindings to pick up the new list.
        this.OnPropertyChanged(nameof(DataViewItems));
        }

    }
