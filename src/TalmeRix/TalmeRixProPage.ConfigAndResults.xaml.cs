using Azure.Data.Tables;
using DeviceService;
using TalmeRix.Helpers;
using TalmeRix.Views;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;
using RGPopup.Maui.Extensions;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text;
using banditoth.MAUI.DeviceId;
using DravaRen.Helpers;
using DravaRen.Data;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.ListView;

#if ANDROID
using AndroidX.DocumentFile.Provider;
using Java.Net;
using Javax.Crypto;
using Javax.Crypto.Spec;
using CommunityToolkit.Maui.Media;
#elif IOS
using CommunityToolkit.Maui.Media;
#endif

namespace TalmeRix;
#pragma warning disable XAOBS001
public partial class TalmeRixProPage : ContentPage
{
    private async Task LoadContentAndConfig()
    {
        var dk = DravaRen.Helpers.LocalStorageController.Instance.GetCommonDataItem();

        if (string.IsNullOrEmpty(dk?.Properties.Get("MachineID") as string))
        {
            dk.Properties.Set("MachineID", Guid.NewGuid().ToString().ToUpper());
            dk.Properties.Set("Date", DateTime.Now.ToString("o"));
            dk.Properties.Set("Name", "evvaZo AI CPR Curator");
            dk.Properties.Set("Description", "evvaZo AI CPR Curator System for CPR Educations");
            dk.Properties.Set("CuratorMode", "ProfessionalCurator");
            DravaRen.Helpers.LocalStorageController.Instance.SaveCommonDataItem();
            Trace.WriteLine($"{dk.Guid}, {dk.Name}");
        }

        DeviceName = dk.Properties.Get("Name") as string;
        DeviceDescription = dk.Properties.Get("Description") as string;
        MicroCode = dk.Properties.Get("Ukey") as string;
        AdminID = dk.Properties.Get("KioskAdminID") as string;

        MicroCode = dk.Properties.Get("Ukey") != null ? dk.Properties.Get("Ukey") as string : "00000000";
        if (string.Equals(MicroCode, "00000000"))
        {
            MicroQRCode = $"https://www.qrcode-portal.example/default";
        }
        else
        {
            MicroQRCode = $"https://www.qrcode-portal.example/?mpath=q&qncode=" + MicroCode;
        }
        OnPropertyChanged("MicroQRCode");

        OnPropertyChanged("DeviceName");
        OnPropertyChanged("DeviceDescription");
        await LoadContents();
    }
    public string AdminID { get; set; }
    public string DeviceName { get; set; }
    public string DeviceDescription { get; set; }
    public string MicroCode { get; set; }
    public string LicIocon { get; set; }

    public string StatusText { get; set; }


    public string gen_Digits(int length)
    {
        var sb = new System.Text.StringBuilder().Insert(0, "0123456789", length);
        char[] chars = sb.ToString().ToCharArray();


        return string.Join("", chars.OrderBy(o => Guid.NewGuid()).Take(length));
    }
    private async Task LoadContents()
    {
        try
        {
            var currentDataItems = DravaRen.Helpers.LocalStorageController.Instance.GetCommonDataItem();
            string machineid = currentDataItems.Properties.Get("MachineID") as String;
            Trace.WriteLine($"machineid = {machineid}");
            if (currentDataItems != null)
            {
                if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                {
                    InternetConnectionIocon = "internet_connection.png";
                }
                else
                {
                    InternetConnectionIocon = "internet_connection_x.png";
                }

                if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                {
                    var provider = new DeviceIdProvider();
                    string _device_uid = provider.GetDeviceId();
                    PELTAVIACuratorDataEntity entity;
                    if (string.IsNullOrEmpty(machineid))
                    {
                        entity = null;
                    }
                    else
                    {
                        entity = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityBuCuratorGuidAsync(machineid);
                    }
                    if (entity == null)
                    {
                        entity = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByCuratorUIDAsync("Android", _device_uid);
                        var checkentity = entity;
                        if (checkentity == null)
                        {
                            Trace.WriteLine($"_currentDataItems.Guid = {currentDataItems.Properties.Get("Name") as string}, SignInUserID = {currentDataItems.Properties.Get("Description") as string}");
                            var newentity = new PELTAVIACuratorDataEntity(machineid, "AndroidSMARTKiosk")
                            {
                                RegisterationDate = DateTime.UtcNow,
                                CuratorName = currentDataItems.Properties.Get("Name") as string,
                                CuratorDescription = currentDataItems.Properties.Get("Description") as string,
                                Version = "1.0",
                                CuratorPlatform = "Android",
                                CuratorDeviceUID = _device_uid
                            };
                            string uqide = gen_Digits(8);
                            entity = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByMicroCodeAsync(uqide);

                            var checkliveconnectionentity = entity;

                            while (checkliveconnectionentity != null)
                            {
                                uqide = gen_Digits(8);
                                entity = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByMicroCodeAsync(uqide);

                                checkliveconnectionentity = entity;
                                if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
                                {
                                    break;
                                }
                                await Task.Delay(100);
                            }

                            if (checkliveconnectionentity == null)
                            {
                                newentity.MicroCode = uqide;
                            }
                            currentDataItems.Properties.Set("Ukey", newentity.MicroCode);

                            MicroCode = newentity.MicroCode;
                            OnPropertyChanged("MicroCode");
                            if (string.Equals(MicroCode, "00000000"))
                            {
                                MicroQRCode = $"https://www.qrcode-portal.example/default";
                            }
                            else
                            {
                                MicroQRCode = $"https://www.qrcode-portal.example/?mpath=q&qncode=" + MicroCode;
                            }
                            OnPropertyChanged("MicroQRCode");

                            await PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorDataEntityAsync(newentity);
                        }
                        else
                        {
                            // The registry's key and status are kept only when the key has a licence row (as below).
                            var licentity = string.IsNullOrEmpty(checkentity.CuratorLicenseKey) ? null : await ElleRelCloudServiceManagerV2.Instance.GetMicroPlatformLicenseKeyDataEntity(checkentity.CuratorLicenseKey);

                            if (licentity != null)
                            {
                                if (licentity.PartitionKey == checkentity.CuratorLicenseKey)
                                {
                                    LicIocon = "license.png";
                                }
                            }
                            else
                            {
                                LicIocon = "license_x.png";
                            }

                            currentDataItems.Properties.Set("MachineID", checkentity.RowKey);
                            currentDataItems.Properties.Set("Name", checkentity.CuratorName);
                            currentDataItems.Properties.Set("Description", checkentity.CuratorDescription);

                            currentDataItems.Properties.Set("KioskAdminID", checkentity.CuratorAdminID);
                            currentDataItems.Properties.Set("KioskMode", checkentity.CuratorOperationMode);
                            currentDataItems.Properties.Set("Ukey", checkentity.MicroCode);
                            currentDataItems.Properties.Set("LicenseKey", licentity != null ? checkentity.CuratorLicenseKey : string.Empty);
                            currentDataItems.Properties.Set("LicenseKeyStatus", licentity != null ? checkentity.CuratorLicenseStatus : string.Empty);
                            DravaRen.Helpers.LocalStorageController.Instance.SaveCommonDataItem();
                            DeviceName = currentDataItems.Properties.Get("Name") as string;
                            DeviceDescription = currentDataItems.Properties.Get("Description") as string;
                            MicroCode = currentDataItems.Properties.Get("Ukey") as string;
                            AdminID = currentDataItems.Properties.Get("KioskAdminID") as string;
                            MicroCode = currentDataItems.Properties.Get("Ukey") as string;
                            OnPropertyChanged("MicroCode");
                            OnPropertyChanged("AdminID");
                            OnPropertyChanged("DeviceName");
                            OnPropertyChanged("DeviceDescription");
                            if (string.Equals(MicroCode, "00000000"))
                            {
                                MicroQRCode = $"https://www.qrcode-portal.example/default";
                            }
                            else
                            {
                                MicroQRCode = $"https://www.qrcode-portal.example/?mpath=q&qncode=" + MicroCode;
                            }
                            OnPropertyChanged("MicroQRCode");
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(entity.CuratorLicenseKey))
                        {
                            var licentity = await ElleRelCloudServiceManagerV2.Instance.GetMicroPlatformLicenseKeyDataEntity(entity.CuratorLicenseKey);

                            if (licentity != null)
                            {
                                if (licentity.PartitionKey == entity.CuratorLicenseKey)
                                {
                                    LicIocon = "license.png";
                                }
                                currentDataItems.Properties.Set("LicenseKey", entity.CuratorLicenseKey);
                                currentDataItems.Properties.Set("LicenseKeyStatus", entity.CuratorLicenseStatus);
                                DravaRen.Helpers.LocalStorageController.Instance.SaveCommonDataItem();
                            }
                            else
                            {
                                LicIocon = "license_x.png";
                                currentDataItems.Properties.Set("LicenseKey", string.Empty);
                                currentDataItems.Properties.Set("LicenseKeyStatus", string.Empty);
                                DravaRen.Helpers.LocalStorageController.Instance.SaveCommonDataItem();
                            }
                        }
                        else
                        {
                            LicIocon = "license_x.png";
                            currentDataItems.Properties.Set("LicenseKey", string.Empty);
                            currentDataItems.Properties.Set("LicenseKeyStatus", string.Empty);
                            DravaRen.Helpers.LocalStorageController.Instance.SaveCommonDataItem();
                        }
                        currentDataItems.Properties.Set("Name", entity.CuratorName);
                        currentDataItems.Properties.Set("Description", entity.CuratorDescription);
                        DeviceName = entity.CuratorName;
                        DeviceDescription = entity.CuratorDescription;
                        MicroCode = entity.MicroCode;
                        OnPropertyChanged("MicroCode");
                        OnPropertyChanged("AdminID");
                        OnPropertyChanged("DeviceName");
                        OnPropertyChanged("DeviceDescription");
                        if (string.Equals(MicroCode, "00000000"))
                        {
                            MicroQRCode = $"https://www.qrcode-portal.example/default";
                        }
                        else
                        {
                            MicroQRCode = $"https://www.qrcode-portal.example/?mpath=q&qncode=" + MicroCode;
                        }
                        OnPropertyChanged("MicroQRCode");
                        currentDataItems.Properties.Set("Ukey", entity.MicroCode);
                        if (string.IsNullOrEmpty(entity.CuratorDeviceUID))
                        {
                            entity.CuratorDeviceUID = _device_uid;
                            entity.CuratorPlatform = "Android";
                            await PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorDataEntityAsync(entity);
                        }
                    }
                    // The header shows the licence icon.
                    OnPropertyChanged(nameof(LicIocon));
                    BluetoothDeviceServiceManager.Instance.CurrentMicroCode = MicroCode;
                    SaveConfigData();
                    DravaRen.Helpers.LocalStorageController.Instance.SaveCommonDataItem();
                    StatusText = "연결됨....";
                }
                else
                {
                    StatusText = "연결 안됨....";
                }
            }

        }
        catch (Exception ex)
        {
            LogServiceHelper.Instance.Log(MicroCode, "Error", GetType().FullName, $"{ex.Message + ex.InnerException?.Message} {ex.StackTrace}");
        }
    }


    public ObservableCollection<PELTAVIABookViewModel> Contentltems { get; set; }

    public ObservableCollection<CRPEvalCompleteDataViewModel> CPREvaltems { get; set; }
    public PELTAVIABookViewModel CurrentSelectedPELTAVIABookViewModel { get; set; }
    private PELTAVIABookViewModel GetMicroDocumentViewModel(string guid)
    {
        foreach (PELTAVIABookViewModel model in Contentltems)
        {
            if (model.Guid == guid)
            {
                return model;
            }
        }
        return null;
    }

    private async Task<bool> CheckBluetoothStatus()
    {
        try
        {
            var status = await new BluetoothPermissions().CheckStatusAsync();
            Trace.WriteLine($"CheckBluetoothStatus = {status}");
            return status == PermissionStatus.Granted;
        }
        catch (Exception e)
        {
            return false;
        }
    }

    public async Task<bool> RequestBluetoothAccess()
    {
        try
        {
            var status = await new BluetoothPermissions().RequestAsync();
            Trace.WriteLine($"RequestBluetoothAccess = {status}");
            return status == PermissionStatus.Granted;
        }
        catch (Exception e)
        {
            return false;
        }
    }

    private void cprEvalKindSelection_SelectionChanged(object sender, Syncfusion.Maui.Buttons.SelectionChangedEventArgs e)
    {
        return;
    }

    private void cprEvalModeKindSelection_SelectionChanged(object sender, Syncfusion.Maui.Buttons.SelectionChangedEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            return;
        });
    }

    private async void deviceGroup_CheckedChanged(object sender, Syncfusion.Maui.Buttons.CheckedChangedEventArgs e)
    {

    }

    private void evalUserItemsListView_ItemTapped(object sender, Syncfusion.Maui.ListView.ItemTappedEventArgs e)
    {
        var userdata = e.DataItem as EvalUserViewModel;

        if (userdata != null)
        {
            foreach (var cprevalpanel in CPREvalltems)
            {
                Trace.WriteLine($"{cprevalpanel.IsSelected} {userdata.EvalUserNameValue}");
                if (cprevalpanel.IsSelected)
                {
                    cprevalpanel.EvalUserGuid = userdata.Guid;
                    cprevalpanel.EvalUserName = userdata.EvalUserNameValue;
                    cprevalpanel.EvalUserKey = userdata.EvalUserCodeValue;
                    cprevalpanel.EvalUserContact = userdata.MPValue;
                    cprevalpanel.EvalUserAge = userdata.Age.ToString();
                    cprevalpanel.EvalUserGender = userdata.Gender.ToString();
                    cprevalpanel.Update();
                    DravaRen.Helpers.SystemMessageHelper.ToastMessage($"{userdata.EvalUserNameValue}가 평가자로 선택되었습니다.", ToastDuration.Long, 18);
                }
            }
        }
    }




    private void scrollView_SizeChanged(object sender, EventArgs e)
    {
    }

    public bool IsVideo1Enable { get; set; }
    public bool IsVideo2Enable { get; set; }
    public bool IsVideo3Enable { get; set; }
    public void SetVideoIndex()
    {
        switch (_videoplayIndex)
        {
            case 0:
                IsVideo1Enable = true;
                IsVideo2Enable = false;
                IsVideo3Enable = false;
                break;
            case 1:
                IsVideo1Enable = false;
                IsVideo2Enable = true;
                IsVideo3Enable = false;
                break;
            case 2:
                IsVideo1Enable = false;
                IsVideo2Enable = false;
                IsVideo3Enable = true;
                break;
            default:
                break;
        }

        OnPropertyChanged("IsVideo1Enable");
        OnPropertyChanged("IsVideo2Enable");
        OnPropertyChanged("IsVideo3Enable");
    }

    private async void mediaElement_StateChanged(object sender, MediaStateChangedEventArgs e)
    {
        Trace.WriteLine($"e.NewState = {e.NewState}");
        switch (e.NewState)
        {

            case MediaElementState.Stopped:
                if (e.PreviousState == MediaElementState.Playing)
                {
                    _videoplayIndex++;
                    Trace.WriteLine($"e.NewState = {e.NewState} {_videoplayIndex} {_videolist.Count}");
                    if (_videoplayIndex == _videolist.Count)
                    {
                        SetVideoIndex();
                        if (CurrentPELTAVIACuratorReservationDataEntity != null)
                        {
                            _videoEducationModeComplete = true;
                            IsVideoEducationMode = false;
                            OnPropertyChanged("IsVideoEducationMode");
                            await SetCheckCPROperationMode(CPROperationState.SelfTranining, true);
                            SetSeflTrainingMode();
                            await TextToSpeech.Default.SpeakAsync("영상 시청을 완료햬습니다. 평가전에 훈련을 진행해주세요.").ConfigureAwait(false);
                            break;
                        }

                    }
                    else
                    {
                        SetVideoIndex();
                        string file = _videolist[_videoplayIndex];
                        if (System.IO.File.Exists(System.IO.Path.Combine(FileSystem.AppDataDirectory, file)))
                        {
                            mediaElement.Source = MediaSource.FromFile(System.IO.Path.Combine(FileSystem.AppDataDirectory, file));
                            mediaElement.Play();
                        }
                    }
                }

                break;
            case MediaElementState.Failed:
                break;
            default:
                break;
        }

    }

    private void editRegCode_Completed(object sender, EventArgs e)
    {
        Dispatcher.Dispatch(() =>
        {
        });
    }





    public bool HasAREval { get; set; }
    public string TimestampString { get; set; }
    public string DurationString { get; set; }
    public int MaxCycleCount { get; set; }
    public int MAXARRunCount { get; set; }
    public int MAXCCRunCount { get; set; }
    public int TotalCPRLevel { get; set; }
    public int TotalCCLevel { get; set; }
    public int TotalCCCLevel { get; set; }
    public int TotalCCRLevel { get; set; }
    public int TotalCCILevel { get; set; }
    public int TotalCCPLevel { get; set; }
    public int TotalARLevel { get; set; }

    public int TotalHOTLevel { get; set; }
    public int TotalCCFLevel { get; set; }
    private void InitEvalResult()
    {
        TimestampString = null;
        DurationString = null;
        TotalCPRLevel = 0;
        TotalCCLevel = 0;
        TotalCCCLevel = 0;
        TotalCCRLevel = 0;
        TotalCCILevel = 0;
        TotalCCPLevel = 0;
        TotalARLevel = 0;
        TotalHOTLevel = 0;
        TotalCCFLevel = 0;

        TotalCPRLevelColor = Colors.Green;
        TotalCCLevelColor = Colors.Green;
        TotalCCCLevelColor = Colors.Green;
        TotalCCRLevelColor = Colors.Green;
        TotalCCILevelColor = Colors.Green;
        TotalCCPLevelColor = Colors.Green;
        TotalARLevelColor = Colors.Green;
        TotalHOTLevelColor = Colors.Green;
        TotalCCFLevelColor = Colors.Green;

        OnPropertyChanged("TotalCPRLevelColor");
        OnPropertyChanged("TotalCCLevelColor");
        OnPropertyChanged("TotalCCCLevelColor");
        OnPropertyChanged("TotalCCRLevelColor");
        OnPropertyChanged("TotalCCILevelColor");
        OnPropertyChanged("TotalCCPLevelColor");
        OnPropertyChanged("TotalARLevelColor");
        OnPropertyChanged("TotalHOTLevelColor");
        OnPropertyChanged("TotalCCFLevelColor");

        OnPropertyChanged("TimestampString");
        OnPropertyChanged("DurationString");
        OnPropertyChanged("TotalCPRLevel");
        OnPropertyChanged("TotalCCLevel");
        OnPropertyChanged("TotalCCCLevel");
        OnPropertyChanged("TotalCCRLevel");
        OnPropertyChanged("TotalCCILevel");
        OnPropertyChanged("TotalCCPLevel");
        OnPropertyChanged("TotalARLevel");
        OnPropertyChanged("TotalHOTLevel");
        OnPropertyChanged("TotalCCFLevel");
        TimeChartPanelList?.Clear();

        cprEvalReportViewPanel.Init();
        cprEvalReportViewPanel.IsVisible = false;

        CPResultDataList.Clear();

        CPResultDataList.Add(new CPRResultData() { Kind = "압박점수", Level = 0.0 });
        CPResultDataList.Add(new CPRResultData() { Kind = "이완점수", Level = 0.0 });
        CPResultDataList.Add(new CPRResultData() { Kind = "속도점수", Level = 0.0 });
        CPResultDataList.Add(new CPRResultData() { Kind = "자세점수", Level = 0.0 });
        Dispatcher.Dispatch(() =>
        {



            try
            {
                cprevalMediaElement.Stop();
                IsCPREvalVideoPlayer = false;
                OnPropertyChanged("IsCPREvalVideoPlayer");
                IsCPREvalResultShow = false;
                OnPropertyChanged("IsCPREvalResultShow");
            }
            catch { }
        });
    }
    public ObservableCollection<TimeChartPanel> TimeChartPanelList { get; set; }
    public ObservableCollection<CPRResultData> CPResultDataList { get; set; }
    public bool IsCPREvalResultShow { get; set; }
    public bool IsCPREvalVideoPlayer { get; set; }
    private async Task UpdateCPREvalResult(DravaRen.Data.DataItem data)
    {
        string uid = data.Properties.Get("RowKey") as string;
        CPREvalHistoryDataEntity cprEvalHistoryDataEntity = null;
        Trace.WriteLine(uid);
        cprEvalHistoryDataEntity = await CloudStorageServiceHelper.Instance.LoadCPREvalHistoryCloud(uid);

        // The scores as the panel's SaveStreamingData writes them (compression, relaxation, rate, posture).
        TotalScoreLabel.Text = data.Properties.Get("TotalCPRLevel") as string;
        DepthTotalLabel.Text = data.Properties.Get("TotalCCCLevel") as string;
        RelaxTotalLabel.Text = data.Properties.Get("TotalCCRLevel") as string;
        SpeedTotalLabel.Text = data.Properties.Get("TotalCCILevel") as string;
        PostureTotalLabel.Text = data.Properties.Get("TotalCCPLevel") as string;
        cprevalMediaElement.Stop();

        if (cprEvalHistoryDataEntity is not null)
        {
            if (!string.IsNullOrEmpty(cprEvalHistoryDataEntity.EvalVideoFile))
            {
                data.Properties.Set("EvalVideoFile", cprEvalHistoryDataEntity.EvalVideoFile);
            }

            ((DravaRen.Data.TextDataItem)data).BodyTextData = cprEvalHistoryDataEntity.EvalResult2025;
            if (!string.IsNullOrEmpty(((DravaRen.Data.TextDataItem)data).BodyTextData))
            {
                MisaRenEvalDataResult show = Helpers.AXICPREvalAlgorithem.ProcessCPREvalResult2025(((DravaRen.Data.TextDataItem)data).BodyTextData);
                flagButton.IsVisible = false;

                var panels = show.Messages;
                ResultCommentsFrame.BindingContext = this;
                if (panels != null && panels.Count > 0)
                {
                    string flag = "0";
                    ResultComments.Clear();
                    foreach (var panel in panels)
                    {
                        switch (panel.Name)
                        {
                            case "F":
                                flag = panel.Value;
                                if (flag.Equals("100"))
                                {
                                    flagButton.IsVisible = false;
                                    speedButton.IsVisible = false;
                                    ResultCommentsFrame.IsVisible = true;
                                }
                                else
                                {
                                    flagButton.IsVisible = true;
                                    ResultCommentsFrame.IsVisible = false;
                                }
                                break;
                            case "Depth":
                                ResultCommentsFrame.IsVisible = true;
                                if (double.TryParse(panel.Value, out double Depth))
                                {
                                    if (Depth < 55)
                                    {
                                        depthButton.IsVisible = true;
                                    }
                                    else
                                    {
                                        depthButton.IsVisible = false;
                                    }
                                }
                                break;
                            case "Relax":
                                ResultCommentsFrame.IsVisible = true;
                                if (double.TryParse(panel.Value, out double Relax))
                                {
                                    if (Relax < 55)
                                    {
                                        relaxButton.IsVisible = true;
                                    }
                                    else
                                    {
                                        relaxButton.IsVisible = false;
                                    }
                                }
                                break;
                            case "Speed":
                                ResultCommentsFrame.IsVisible = true;
                                if (double.TryParse(panel.Value, out double Speed))
                                {
                                    if (Speed < 55)
                                    {
                                        speedButton.IsVisible = true;
                                    }
                                    else
                                    {
                                        speedButton.IsVisible = false;
                                    }
                                }
                                break;
                            case "Hold":
                                ResultCommentsFrame.IsVisible = true;
                                if (double.TryParse(panel.Value, out double Hold))
                                {
                                    if (Hold < 55)
                                    {
                                        posturekButton.IsVisible = true;
                                    }
                                    else
                                    {
                                        posturekButton.IsVisible = false;
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(((DravaRen.Data.TextDataItem)data).RemarkText))
            {
                ResultRemarkLabel.Text = ((DravaRen.Data.TextDataItem)data).RemarkText;
            }

            String CPR_EVAL_PATH = Path.Combine(FileSystem.Current.CacheDirectory, "eval");
            if (!System.IO.Directory.Exists(CPR_EVAL_PATH))
            {
                Directory.CreateDirectory(CPR_EVAL_PATH);
            }

            string cpr_eval_results = Path.Combine(CPR_EVAL_PATH, $"{uid}.json");
            if (!string.IsNullOrEmpty(((DravaRen.Data.TextDataItem)data).BodyTextData))
                File.WriteAllText(cpr_eval_results, ((DravaRen.Data.TextDataItem)data).BodyTextData);
            IsCPREvalVideoPlayer = false;
        }
    }

    private void ClosePlayCPREvalVideo()
    {
        if (IsCPREvalVideoPlayer)
        {
            timerTimElpased.Stop();
            RunCPRPlay.IsVisible = true;
            StopCPRPlay.IsVisible = false;
            if (IsCPREvalVideoPlayer)
            {
                IsCPREvalVideoPlayer = false;
                OnPropertyChanged("IsCPREvalVideoPlayer");
            }
            IsCPREvalVideoPlayer = false;
            OnPropertyChanged("IsCPREvalVideoPlayer");
        }
    }
    private async void LoadAndPlayCPREvalVideo(DravaRen.Data.DataItem data)
    {
        // 영상이 탑으로 올라오는게 제대로 보이도록 빈 딜레이 추가
        await Task.Delay(100);

        string file = data.Properties.Get("EvalVideoFile") as string;
        Trace.WriteLine($"file = {file}");
        if (!string.IsNullOrEmpty(file) && System.IO.File.Exists(System.IO.Path.Combine(FileSystem.CacheDirectory, file)))
        {
            cprevalMediaElement.Source = MediaSource.FromFile(System.IO.Path.Combine(FileSystem.CacheDirectory, file));
            cprevalMediaElement.Play();
            RunCPRPlay.IsVisible = false;
            StopCPRPlay.IsVisible = true;
            Trace.WriteLine($"file length ={file} => {new FileInfo(System.IO.Path.Combine(FileSystem.CacheDirectory, file)).Length}");
        }
        IsCPREvalVideoPlayer = true;
        OnPropertyChanged("IsCPREvalVideoPlayer");
    }




    private void mediaElement_MediaEnded(object sender, EventArgs e)
    {
        Dispatcher.Dispatch(async () =>
        {
            timerTimElpased.Stop();
            RunCPRPlay.IsVisible = true;
            StopCPRPlay.IsVisible = false;
        });
    }

    private void mediaElement_MediaOpened(object sender, EventArgs e)
    {

        Dispatcher.Dispatch(() =>
        {
        });
    }

    private void mediaElement_MediaFailed(object sender, CommunityToolkit.Maui.Core.Primitives.MediaFailedEventArgs e)
    {

    }
    private void testmodeCheckBox_StateChanged(object sender, Syncfusion.Maui.Buttons.StateChangedEventArgs e)
    {
    }


}
#pragma warning restore XAOBS001
