// Out of the build (README.md, TalmeRix.csproj): the members of TalmeRixMultiUserPage.SerialMessageHandling.xaml.cs that name
// what exists nowhere (another app's patient list, history, recording, language, stream and settings code),
// moved here unchanged with the first commit's usings.
using System.Diagnostics;
using System.Globalization;
using MicroPlatform.Controls;
using MicroPlatform.Data;
using MicroPlatform.Resources;
using DravaRen.Data;
using DravaRen.ViewModels;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Data;
using VelleRio.CloudService.Functions;
using System.Net.Mail;
using System.Runtime.InteropServices;
using TalmeRix.Models;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Compatibility;
using Microsoft.Maui.Controls.Xaml;
using Syncfusion.Maui.Popup;
using System.Reflection.Emit;
using System.Runtime;
using Microsoft.Maui.Graphics.Text;
using Windows.Devices.Bluetooth.Advertisement;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using MicroPlatform.Services;
using Timer = System.Timers.Timer;
using Syncfusion.Maui.ProgressBar;
using DravaRen.Helpers;
using VelleRio.CloudService;
using Windows.Gaming.UI;
using Microsoft.Maui.Dispatching;
using Azure.Core;
using String = System.String;
using Path = Microsoft.Maui.Controls.Shapes.Path;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using DeviceService;
using RGPopup.Maui.Extensions;
using RGPopup.Maui.Pages;
using Point = Microsoft.Maui.Graphics.Point;
using Camera.MAUI;
using Microsoft.Maui.Layouts;
using Syncfusion.Maui.Charts;
using TextAlignment = Microsoft.Maui.Graphics.TextAlignment;
using VerticalAlignment = Microsoft.Maui.Graphics.VerticalAlignment;
using VelleRio.CloudService.Azure.CloudServices.Functions;
using Syncfusion.Maui.ListView;
using Mode = DeviceService.Mode;
using static TalmeRix.TalmeRixMultiUserPage;
using UPath = MicroPlatform.Data.UPath;
using static DravaRen.Helpers.ParamExtension;
using Syncfusion.Pdf;
using Microsoft.UI.Xaml.Shapes;
using Windows.UI.Input.Inking;
using Windows.UI.Xaml.Input;
using SkiaSharp;
#if __MACOS__
using UIKit;
#endif


namespace TalmeRix
{
    public partial class TalmeRixMultiUserPage : ContentPage
    {
        async void CancelPatientBtn_Clicked(object sender, EventArgs e)
        {
            await PopupPatientsInfoForm.DismissAsync();
        }

        async void CancelPatientInfoBtn_Clicked(object sender, EventArgs e)
        {
            await PopupPatientsInfoPad.DismissAsync();

        }

        void ShowPatientHandler(object sender, TappedEventArgs args)
        {
            var path = System.IO.Path.Combine(MicroPlatformSettings.LocalDataPath, _currentPatientInfoForm.PhotoPath);

            if (!File.Exists(path))
                _currentPatientInfoForm.IsShowPhoto = false;

            _currentPatientInfoForm.PatientImage = path;

        }

        void HidePatientHandler(object sender, EventArgs args)
        {
            _currentPatientInfoForm.IsShowPhoto = false;
        }

        private List<PatientInfoForm> _currentPatientList;

        private async void btnPatientHeaderClicked(object? sender, EventArgs e)
        {
            if ((AXInteractiveButtonLite)sender == btnPatientSortOrderByGender)
            {
                _currentPatientSortOrderType = _currentPatientSortOrderType == 2 ? 6 : 2;
                _currentPatientList = _currentPatientSortOrderType == 2 ? _currentPatientList.OrderBy(t => t.Gender).ToList() : _currentPatientList.OrderByDescending(t => t.Gender).ToList();
            }
            else if ((AXInteractiveButtonLite)sender == btnPatientSortOrderByBirthday)
            {
                _currentPatientSortOrderType = _currentPatientSortOrderType == 3 ? 7 : 3;
                _currentPatientList = _currentPatientSortOrderType == 3 ? _currentPatientList.OrderBy(t => t.Birthday).ToList() : _currentPatientList.OrderByDescending(t => t.Birthday).ToList();
            }
            else if ((AXInteractiveButtonLite)sender == btnPatientSortOrderByName)
            {
                _currentPatientSortOrderType = _currentPatientSortOrderType == 4 ? 8 : 4;
                _currentPatientList = _currentPatientSortOrderType == 4 ? _currentPatientList.OrderBy(t => t.Name).ToList() : _currentPatientList.OrderByDescending(t => t.Name).ToList();
            }
            else if ((AXInteractiveButtonLite)sender == btnPatientSortOrderByLogDate)
            {
                _currentPatientSortOrderType = _currentPatientSortOrderType == 1 ? 5 : 1;
                _currentPatientList = _currentPatientSortOrderType == 1 ? _currentPatientList.OrderBy(t => t.ReservationDate).ThenBy(t => t.ReservationTime).ToList() : _currentPatientList.OrderByDescending(t => t.ReservationDate).ThenByDescending(t => t.ReservationTime).ToList();

            }

            _currentPatientFilter = string.IsNullOrEmpty(SearchPatientString?.Text) ? "*" : SearchPatientString?.Text;
            var filterlist = _currentPatientList.Where(t => (_currentPatientFilter == "*" || t.Name.Contains(_currentPatientFilter, StringComparison.OrdinalIgnoreCase) || t.Gender.Contains(_currentPatientFilter, StringComparison.OrdinalIgnoreCase) || t.ReservationDate.Contains(_currentPatientFilter))).ToList();;

            CurrentConfiguration!.SetValue("PatientSortOrderType", _currentPatientSortOrderType.ToString());
            listPatients.ItemsSource = filterlist;
        }

        async Task SyncPatientsData()
        {
            try
            {
                if (_directPathForCPRDBFile is null) return;

                var dbfliename = System.IO.Path.Combine(_directPathForCPRDBFile, "cprdata.db");
                TransactionFunction function = new TransactionFunction();
                var reply = await function.GetCPRDBDataFromCloudND(dbfliename);
                if (reply != null)
                {
                    var errorinfo = JSONDataController.GetDataAny<ErrorInfo>(reply);

                    if (errorinfo?.Error_Code == null)
                    {
                        this.Dispatcher.Dispatch(async () =>
                        {
                            BoundCPRDBRepository.Instance.LoadDataFromLocal();

                            _currentPatientList = new List<PatientInfoForm>(await BoundCPRDBRepository.Instance.GetList<PatientInfoForm>($"{nameof(PatientInfoForm)}", 0, 0));
                            await DisplayPatientInfoPatientList(1, 0, Guid.Empty);
                        });
                    }
                }
            }
            catch { }
        }


        async void BtnChangeLanguage_Clicked(System.Object sender, System.EventArgs e)
        {
            if (LanguageResources.Instance.CurrentCulture.TwoLetterISOLanguageName == "ko")
                LanguageResources.Instance.CurrentCulture = CultureInfo.GetCultureInfo("en");
            else
                LanguageResources.Instance.CurrentCulture = CultureInfo.GetCultureInfo("ko");

            Configuration currentConfiguration = CurrentConfiguration;
            currentConfiguration!.SetValue("Language", $"{LanguageResources.Instance.CurrentCulture.LCID}");

            BoundCPRDBRepository.Instance.LoadDataFromLocal();

            RefreshLanguage();
        }

        async void OnStartEvalTappedHandler(object sender, TappedEventArgs args)
        {

            var selitem = args.Parameter as CPREvalPanel;
            if (selitem == null)
                return;

            if(selitem.BTSDevice == null)
            {
                selitem.SetInitialBTSDevice();
            }

            if (_currentPatientInfoForm is null)
                return;

            if (!await selitem.InternalCheckSelectedEquipments())
            {
                await Task.Delay(1000);
                await DisplayAlert(LanguageResourceHelper.Get("STR_NUMBO1"), LanguageResourceHelper.Get("STR_EQUIPMENT_CHECK_FIRST"), LanguageResourceHelper.Get("STR_OK"));
                selitem.IsBusy = false;
                return;
            }

            if (_currentPatientInfoForm is null)
                return;

            // 이전 환자 대상 평가가 잠시 보류된 상태임
            if (_currentPatientInfoForm.EvaluationPostponed)
            {
                var res_status_code = await UpdatePatientEvalJsonDataWithCurrentData(_currentPatientInfoForm.Guid, false);
                if (res_status_code == 0)
                {
                    PatientEvalMonitor wp;
                    wp = new PatientEvalMonitor(_currentPatientInfoForm.Guid, CPRDeviceType.BLS_Training_With_Directional_Sensor
                        , (CPRDeviceType)selitem.GetTag());
                    wp.PatientEvalCompleted += (c, n) =>
                    {
                        selitem.SetEvaluationFinished();
                    };

                    Window postponedWindow = new Window(wp);
                    postponedWindow.Destroying+= (sender, e) => { Application.Current!.OnAppThemeChanged(); wp.LowerCPREvalVisualProcess(); };

                    Application.Current!.OpenWindow(postponedWindow);
                }
                return;
            }


            selitem.ResetPointerValues();
             _currentPatientInfoForm.EvaluationPostponed = false;
            var wp1 = new PatientEvalMonitor(_currentPatientInfoForm.Guid, CPRDeviceType.BLS_Training_With_Directional_Sensor, (CPRDeviceType)selitem.GetTag());

            wp1.PatientEvalCompleted += (c, n) =>
            {
                selitem.SetEvaluationFinished();
            };

            Window window = new Window(wp1);
            window.Destroying+= (sender, e) => { Application.Current!.OnAppThemeChanged(); wp1.LowerCPREvalVisualProcess(); };

            Application.Current!.OpenWindow(window);

        }

        async void OnShowHistoryHandler(object sender, TappedEventArgs args)
        {
            busyindicator.IsVisible = true;
            busyindicator.IsRunning = true;

            string fileName = System.IO.Path.Combine(_directPathForCPRDBFile, "cprdata.db");

            if (_currentPatientInfoForm is null)
            {
                await Task.Delay(1000);
                busyindicator.IsVisible = false;
                busyindicator.IsRunning = false;
                await DisplayAlert(LanguageResourceHelper.Get("STR_NUMBO1"), LanguageResourceHelper.Get("STR_SELECT_PATIENTS_FIRST"), LanguageResourceHelper.Get("STR_OK"));
                return;
            }
            busyindicator.IsVisible = true;
            busyindicator.IsRunning = true;

            TransactionFunction function = new TransactionFunction();
            var reply1 = await function.GetCPREvalDataFromCloudND(fileName, _currentPatientInfoForm.Guid.ToString());
            if (reply1 != null)
            {
                var errorinfo = JSONDataController.GetDataAny<ErrorInfo>(reply1);

                if (errorinfo?.Error_Code == null)
                {
                    this.Dispatcher.Dispatch(async () =>
                    {
                        BoundCPRDBRepository.Instance.LoadDataFromLocal();

                        var testdata = await BoundCPRDBRepository.Instance.GetList<CPREvalEntity>($"{nameof(CPREvalEntity)}", 0, 0);
                        if (testdata == null)
                        {
                            busyindicator.IsVisible = false;
                            busyindicator.IsRunning = false;

                            footerAlertText.Text = LanguageResourceHelper.Get("STR_DATA_NOT_EXIST");
                        }
                        else
                        {
                            await Task.Delay(1000);

                            DisplaySelectedPatientsEvalHistory(sender, args);
                        }
                    });
                    return;
                }
            }
            busyindicator.IsVisible = false;
            busyindicator.IsRunning = false;
        }

        async void DisplaySelectedPatientsEvalHistory(object sender, TappedEventArgs args)
        {
            if (_currentPatientInfoForm is null) return;

            var records = await BoundCPRDBRepository.Instance.GetList<CPREvalEntity>($"{nameof(CPREvalEntity)}", 0, 0, $"PatientGuid = '{_currentPatientInfoForm.Guid.ToString()}'");

            var cprdatas = new List<CPREvalDescriptionEntity>();
            foreach (var item in records.OrderByDescending(t => t.RecordedDate).ThenByDescending(t => t.RecordedTime))
            {
                cprdatas.Add(new CPREvalDescriptionEntity { Guid = Guid.Parse(item.Guid), Log = $"{item.RecordedDate} {item.RecordedTime} {item.CompleteCPRGrade} = {item.AdultCompylateCount}" });
            }
            listPatientEvalHistory.ItemsSource = cprdatas;

            PopupHistoryForm.IsOpen = true;

            busyindicator.IsVisible = false;
            busyindicator.IsRunning = false;
        }

        async void btnHistoryListCheckedHandler(object sender, CheckedEventArgs args)
        {
            if (!args.Value)
                return;

            busyindicator.IsVisible = true;
            busyindicator.IsRunning = true;

            var selected = sender as RadioButton;
            var selectedcprdata = selected.BindingContext as CPREvalDescriptionEntity;

            await Task.Delay(300);

            HistoryCPRDataPanes.Children.Clear();

            string fileName = System.IO.Path.Combine(_directPathForCPRDBFile, "cprdata.db");
            TransactionFunction function = new TransactionFunction();
            var reply2 = await function.GetCPREvalDataFromCloudND(fileName, selectedcprdata.Guid.ToString());
            if (reply2 != null)
            {
                var errorinfo = JSONDataController.GetDataAny<ErrorInfo>(reply2);

                if (errorinfo?.Error_Code == null)
                {
                    this.Dispatcher.Dispatch(async () =>
                    {
                        busyindicator.IsVisible = false;
                        busyindicator.IsRunning = false;
                        BoundCPRDBRepository.Instance.LoadDataFromLocal();

                        var data = await BoundCPRDBRepository.Instance.GetListWithoutBoundedData<CPREvalEntity>($"{nameof(CPREvalEntity)}", $"Guid='{selectedcprdata.Guid.ToString()}'");
                        var eachevalitem = data.FirstOrDefault();

                        var evalItem = new CPREvalPanel();
                        evalItem.LoadHistoryData(eachevalitem);
                        HistoryCPRDataPanes.Children.Add(evalItem);

                        busyindicator.IsVisible = false;
                        busyindicator.IsRunning = false;
                    });
                    return;
                }
            }
            busyindicator.IsVisible = false;
            busyindicator.IsRunning = false;
        }

        async void OnRecorderTappedHandler(object sender, TappedEventArgs args)
        {
            var position = 0;
            TappedEventArgs args1 = null;
            if (args is not null)
            {
                var sel = sender as CollectionView;
                if (sel != null)
                    position = sel.SelectedItem == null ? 0 : sel.SelectedItem.GetHashCode();

                if (position == 0) 
                    args1 = new TappedEventArgs($"{position}");
                else 
                    args1 = args;
            }

            if (_currentPatientInfoForm is null)
            {
                await Task.Delay(1000);
                await DisplayAlert(LanguageResourceHelper.Get("STR_NUMBO1"), LanguageResourceHelper.Get("STR_SELECT_PATIENTS_FIRST"), LanguageResourceHelper.Get("STR_OK"));
                return;
            }

            if (!CameraDeviceEquimentIsActivated(LocationUploadChecked.IsChecked))
            {
                return;
            }

            busyindicator.IsVisible = true;
            busyindicator.IsRunning = true;

            string filename = $"{nameof(VideoRecord)}{position}";


            string sourceFile = string.Empty;
            if (args1 is null)
            {
                sourceFile = await TakePhotoAsync(false, filename, false, $"{LanguageResources.Instance.STR_80_VIDEO}.mp4", LanguageResources.Instance.STR_80_VIDEOPOPUP4, RequestVideoRecordFileCB);
                
                await Task.Delay(1000);

                busyindicator.IsVisible = false;
                busyindicator.IsRunning = false;
            }
            else
            {
                if (string.IsNullOrEmpty(_currentStudyVideo))
                {
                    await Task.Delay(1000);

                    busyindicator.IsVisible = false;
                    busyindicator.IsRunning = false;

                    await DisplayAlert(LanguageResourceHelper.Get("STR_NUMBO1"), LanguageResourceHelper.Get("STR_NO_VIDEO_DESC"), LanguageResourceHelper.Get("STR_OK"));
                    return;
                }
                sourceFile = _currentStudyVideo;
            }

            if (string.IsNullOrEmpty(sourceFile))
            {
                await Task.Delay(1000);

                busyindicator.IsVisible = false;
                busyindicator.IsRunning = false;
                return;
            }

            var destfilepath = System.IO.Path.Combine(_directPathForStudyVideoFile, $"{_currentPatientInfoForm.Guid}-{position}.mp4");;
            System.IO.File.Copy(sourceFile, destfilepath, true);

            if (args1 is null)
            {
                _currentVideoPositionIndex = position;

                var pathmsg = System.IO.Path.Combine(MicroPlatformSettings.LocalDataPath, "videos");
                var path = System.IO.Path.Combine(pathmsg, $"study-{_currentPatientInfoForm.Guid.ToString()}-{_currentVideoPositionIndex}.mp4");

                var ffmpegcommand =
                                   $"-y -i \"{destfilepath}\" -vcodec libx264 -b:v 1000k  -b:a  16k -ac 1 -s 320x240 \"{path}\""; //video codec: h264, 

                busyindicator.IsVisible = false;
                busyindicator.IsRunning = false;

                this.Dispatcher.Dispatch(async () => {

                    busyindicator.IsVisible = true;
                    busyindicator.IsRunning = true;

                    List<AVData> susses = await AVController.Instance.ExecuteFFmpegCommand(ffmpegcommand);
                    if (susses.Count != 0 || !File.Exists(path))
                    {
                        if (System.IO.File.Exists(destfilepath))
                            System.IO.File.Delete(destfilepath);

                        busyindicator.IsVisible = false;
                        busyindicator.IsRunning = false;
                        return;
                    }
                    if (File.Exists(path))
                    {
                        uploadProg.IsVisible = false;
                        MicroPlatformPubSub.Instance.UploadStartResponse = new Func<UploadStartResponse?, Task<UploadRequestResponse?>>(async (uploadStartResponse) => {
                        return await Task.Run(() =>
                            {
                                return uploadStartResponse;
                            });
                        });

                        busyindicator.IsVisible = false;
                        busyindicator.IsRunning = false;
                        if (System.IO.File.Exists(destfilepath))
                            System.IO.File.Delete(destfilepath);
                    }
                });
            }
            else
            {
                await Task.Delay(1000);

                busyindicator.IsVisible = false;
                busyindicator.IsRunning = false;
            }
        }

        public async Task LockOutSelectedEvalPatient()
        {
            var selpanel = GetSelectedCPREvalPanel();
            if (selpanel is not null)
            {
                foreach (var streamuser in selpanel.ListStreamUsers!)
                {
                    streamuser.IsHandup = true;
                    streamuser.ProcessState = (int)StreamStatus.LockedOut;

                    MessagingCenter.Send<StreamUserViewModel, Action>(streamuser, "userstatusUpdate", () =>
                    {
                        streamuser.BorderStrokeThickness = 0;
                    });

                    await Task.Delay(200);
                }
            }
        }

        protected async void OnStreamHandupedHandler(object sender, TappedEventArgs args)
        {
            string position = args.Parameter as string;
            var selpanel = GetSelectedCPREvalPanel();
            if (selpanel is not null)
            {
                foreach (var streamuser in selpanel.ListStreamUsers!)
                {
                    if (streamuser.UserName == position)
                    {
                        streamuser.IsHandup = true;
                        streamuser.ProcessState = (int)StreamStatus.LockedOut;

                        MessagingCenter.Send<StreamUserViewModel, Action>(streamuser, "userstatusUpdate", () =>
                        {
                            streamuser.BorderStrokeThickness = 0;
                        });

                        break;
                    }
                }
            }
        }

        protected async void OnStreamAdmitedHandler(object sender, TappedEventArgs args)
        {
            string position = args.Parameter as string;
            var selpanel = GetSelectedCPREvalPanel();
            if (selpanel is not null)
            {
                foreach (var streamuser in selpanel.ListStreamUsers!)
                {
                    if (streamuser.UserName == position)
                    {
                        streamuser.IsHandup = false;
                        streamuser.ProcessState = (int)StreamStatus.Preview;

                        MessagingCenter.Send<StreamUserViewModel, Action>(streamuser, "userstatusUpdate", () =>
                        {
                            streamuser.BorderStrokeThickness = 0;
                        });

                        break;
                    }
                }
            }
        }

        private async void OnNotiAlarmCheckBoxStateChangedHandler(object? sender, CheckedEventArgs e)
        {
            _currentNotiMode = _currentNotiMode == NotiMode.Vibration ? NotiMode.Vibration | NotiMode.Sound :
                _currentNotiMode == NotiMode.Vibration | NotiMode.Sound ? NotiMode.Vibration : NotiMode.Vibration | NotiMode.Sound;
            Preferences.Default.Set("NotiMode", (int)_currentNotiMode);
        }


        private async void OnNotiDNDCheckBoxStateChangedHandler(object? sender, CheckedEventArgs e)
        {
            IsSetDoNotDisturbMode = (bool)chkIsSetDoNotDisturbMode.IsChecked;
            Preferences.Default.Set("IsSetDoNotDisturbMode", (bool)chkIsSetDoNotDisturbMode.IsChecked);
        }


        private async void OnAutoRecordCheckBoxStateChangedHandler(object? sender, CheckedEventArgs e)
        {
            IsSetAutoRecording = (bool)chkIsAutoRecord.IsChecked;
            Preferences.Default.Set("IsSetAutoRecording", (bool)chkIsAutoRecord.IsChecked);
        }

        private async void OnFlasheOnCheckBoxStateChangedHandler(object? sender, CheckedEventArgs e)
        {
            IsCameraFlashEnable = (bool)chkIsCameraFlashEnable.IsChecked;
            Preferences.Default.Set("IsCameraFlashEnable", (bool)chkIsCameraFlashEnable.IsChecked);
        }

        private async void OnFilterChanged(object? sender, TextChangedEventArgs e)
        {
            if (this._currentPatientList is not null && this._currentPatientList.Count > 0)
            {
                _currentPatientFilter = e.NewTextValue != "" && e.NewTextValue != null && e.NewTextValue != String.Empty ? e.NewTextValue : "*";

                var filterlist = _currentPatientList.Where(t => (_currentPatientFilter == "*" || t.Name.Contains(_currentPatientFilter, StringComparison.OrdinalIgnoreCase) || t.Gender.Contains(_currentPatientFilter, StringComparison.OrdinalIgnoreCase) || t.ReservationDate.Contains(_currentPatientFilter))).ToList();
                CurrentConfiguration!.SetValue("PatientFilter", _currentPatientFilter);

                listPatients.ItemsSource = filterlist;
            }
        }

        void ToggleButton_Clicked(object sender, EventArgs e)
        {
            showAutoRecording = !showAutoRecording;

            OnPropertyChanged("showAutoRecording");
        }

        async void btnPicking360Image_Clicked(System.Object sender, System.EventArgs e)
        {
            var customFileType = new FilePickerFileType(
                    new Dictionary<DevicePlatform, IEnumerable<string>>
                    {
                        { DevicePlatform.Android, new[] { "image/jpeg" } }, // image
                        { DevicePlatform.iOS, new[] { "public.image" } },
                        { DevicePlatform.WinUI, new[] { ".jpg", ".png" } },
                        { DevicePlatform.Tizen, new[] { "*/*" } },
                    });

            PickOptions options = new() { PickerTitle = "Big Circle Image", FileTypes = customFileType };
            var result = await FilePicker.Default.PickAsync(options);
            if (result != null)
            {
                using var sourceImage = SKBitmap.Decode(result.FullPath);
                var image360size = sourceImage.Width > sourceImage.Height ? sourceImage.Height / 2 : sourceImage.Width / 2;
                BitmapExtensions extensions = new BitmapExtensions();
                var bitmap = extensions.ScaleToSquare(sourceImage, 256, image360size, 1, 1, false);
                var image360path = System.IO.Path.Combine(_directPathForImageFile, _currentPatientInfoForm.Guid.ToString() + ".png");

                SKData? encodedData = bitmap?.Encode(SKEncodedImageFormat.Png, 100);
                if (encodedData is not null)
                {
                    using (var fileStream = File.Create(image360path))
                    {
                        byte[] bMap = encodedData.ToArray();
                        fileStream.Write(bMap, 0, bMap.Length);
                        sourceImage.Dispose();
                        bitmap.Dispose();
                        encodedData.Dispose();
                    }
                }


                btnBigCirleImage.Source = ImageSource.FromFile(image360path);
            }
        }

        void ToggleButton_Toggled(object sender, EventArgs e)
        {
            showCameraFlash = !showCameraFlash;

            OnPropertyChanged("showCameraFlash");
        }

        async void OnRequestUserInfoHandler(object sender, TappedEventArgs args)
        {
            EvalUserViewModel data;
            if(sender as Image != null)
                data = (sender as Image).BindingContext as EvalUserViewModel;
            else if (sender as AXInteractiveButtonLite != null)
                data = (sender as AXInteractiveButtonLite).BindingContext as EvalUserViewModel;
            else
                data = GetSelectedCPREvalPanel()!.ListStreamUsers.First() as EvalUserViewModel;

            if (CIRDeviceInfos is null)
            {
                if (data is null)
                    return;

                CIRDeviceInfos = new ClusterInformationFormEntity()
                {
                    DeviceID = BluetoothDeviceServiceManager.Instance.CurrentMicroCode,
                    TID = data.Guid.ToString(),
                    UUID = Guid.NewGuid().ToString("D").ToUpper()
                };
            }

            if (_currentPatientInfoForm is null)
            {
                await Task.Delay(200);
                return;
            }

            busyindicator.IsVisible = true;
            busyindicator.IsRunning = true;

            CIRDeviceInfos.TID = _currentPatientInfoForm.Guid.ToString();

            // wrong selection.. force to select correct patient 
            if(data?.Guid != _currentPatientInfoForm.Guid)
            {
                await DisplayAlert(LanguageResourceHelper.Get("STR_NUMBO1"), "평가 참석자가 현재 환자와 일치하지 않습니다.", LanguageResourceHelper.Get("STR_OK"));
                busyindicator.IsVisible = false;
                busyindicator.IsRunning = false;
                return;
            }

            _currentPatientInfoForm.IsAlreadyExist = true;
            _currentPatientInfoForm.IsVisualAlreadyExist = true;

            BoundCPRDBRepository.Instance.LoadDataFromLocal();
            var data1 = _currentPatientInfoForm;
            try
            {
                var path = System.IO.Path.Combine(_directPathForPatientInfoJSON, $"{data1.Guid}.json");
                if (File.Exists(path))
                {
                    var jsondata = File.ReadAllText(path);
                    
                    var formdata2 = ParamExtension.ConvertToJsonObject<PatientInfoForm>(jsondata);

                    formdata2.IsAlreadyExist = _currentPatientInfoForm.IsAlreadyExist;
                    formdata2.IsVisualAlreadyExist = _currentPatientInfoForm.IsVisualAlreadyExist;
                    _currentPatientInfoForm.Bind( formdata2 );

                    SelectPatientPage.IsVisible = false;
                    await Task.Delay(200);
                }
            }
            catch { }

            busyindicator.IsVisible = false;
            busyindicator.IsRunning = false;
        }

        private async void OnSelectPatientHandler(object sender, TappedEventArgs args)
        {
            SelectPatientPage.IsVisible = true; //환자를 선택해 주세요로 취급
            if (_currentPatientInfoForm is not null && _currentPatientInfoForm.IsAlreadyExist)
                return
                    ;
            busyindicator.IsVisible = true;
            busyindicator.IsRunning = true;
            await Task.Delay(200);
            var data = args.Parameter as PatientInfoForm;

            if(data is not null && _currentPatientInfoForm is not null)
            {
                _currentPatientInfoForm.IsAlreadyExist = true;
                _currentPatientInfoForm.IsVisualAlreadyExist = true;
                CIRDeviceInfos!.TID = _currentPatientInfoForm.Guid.ToString();
            }

            BoundCPRDBRepository.Instance.LoadDataFromLocal();

            try
            {
                var path = System.IO.Path.Combine(_directPathForPatientInfoJSON, $"{data.Guid}.json");
                if (File.Exists(path))
                {
                    var jsondata = File.ReadAllText(path);

                    var formdata2 = ParamExtension.ConvertToJsonObject<PatientInfoForm>(jsondata);

                    formdata2.IsAlreadyExist = _currentPatientInfoForm.IsAlreadyExist;
                    formdata2.IsVisualAlreadyExist = _currentPatientInfoForm.IsVisualAlreadyExist;
                    
                    _currentPatientInfoForm.PatientImage = data.PatientImage;
                    _currentPatientInfoForm.Bind(formdata2);
                    
                    SelectPatientPage.IsVisible = false;
                    await Task.Delay(200);
                }
                else
                {
                    busyindicator.IsVisible = false;
                    busyindicator.IsRunning = false;

                    return;
                }
            }
            catch { }
            busyindicator.IsVisible = false;
            busyindicator.IsRunning = false;
        }
    }
}
