/*
 * Holds the main page's startup sequence, its evaluation result properties, a reservation
 * countdown, the download of training videos, permission prompts and the loading of local device
 * settings. OnAppearing runs a full start only once, guarded by _IsLoaded. It waits for the
 * network, downloads the videos and builds the AXIUI layout. It then queues a task that loads
 * settings and content, joins the pub/sub channel, asks for permissions, sets the status icons and
 * enters StandBy. Later appearances only refresh the icons and reload content. OnSizeAllocated
 * resizes the same grid with the frame manager's block count.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text;

using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Maui.Core;

using RGPopup.Maui.Extensions;

using Syncfusion.Maui.Buttons;

using TalmeRix.Views;

using DravaRen.Data;
using DravaRen.Helpers;

using TalmeRix.AXIUI;
using TalmeRix.AXIUI.AXIUIComponents;


using VelleRio.CloudService.Azure;
using VelleRio.CloudService.Azure.TableDataEntity;
using VelleRio.CloudService.Azure.CloudServices;

namespace TalmeRix
{
    public partial class TalmeRixMainPage : ContentPage
    {
        #region 프로퍼티 정의
        public string EvalUserInfo { get; set; }
        public string UserName { get; set; }
        public bool HasAREval { get; set; }
        public string TimestampString { get; set; }
        public string DurationString { get; set; }
        /// <summary>
        /// Maximum run counts start at zero; nothing in this part of the page changes them.
        /// </summary>
        public int MaxCycleCount { get; set; } = 0;
        public int MAXARRunCount { get; set; } = 0;
        public int MAXCCRunCount { get; set; } = 0;

        /// <summary>
        /// Per-category totals for the evaluation report; InitEvalResult sets all of them back to
        /// zero.
        /// </summary>
        public int TotalCPRLevel { get; set; } = 0;
        public int TotalCCLevel { get; set; } = 0;
        public int TotalCCCLevel { get; set; } = 0;
        public int TotalCCRLevel { get; set; } = 0;
        public int TotalCCILevel { get; set; } = 0;
        public int TotalCCPLevel { get; set; } = 0;
        public int TotalARLevel { get; set; } = 0;
        public int TotalHOTLevel { get; set; } = 0;
        public int TotalCCFLevel { get; set; } = 0;

        /// <summary>
        /// Resets the report before a new evaluation. It clears the timestamp and duration, zeroes
        /// the totals and sets each level color to green. It hides and reinitialises the report
        /// panel and rebuilds the score rows. The property names are raised by hand because these
        /// auto-properties raise no change notifications of their own.
        /// </summary>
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

            TotalCPRLevelColor = Microsoft.Maui.Graphics.Colors.Green;
            TotalCCLevelColor = Microsoft.Maui.Graphics.Colors.Green;
            TotalCCCLevelColor = Microsoft.Maui.Graphics.Colors.Green;
            TotalCCRLevelColor = Microsoft.Maui.Graphics.Colors.Green;
            TotalCCILevelColor = Microsoft.Maui.Graphics.Colors.Green;
            TotalCCPLevelColor = Microsoft.Maui.Graphics.Colors.Green;
            TotalARLevelColor = Microsoft.Maui.Graphics.Colors.Green;
            TotalHOTLevelColor = Microsoft.Maui.Graphics.Colors.Green;
            TotalCCFLevelColor = Microsoft.Maui.Graphics.Colors.Green;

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
            OnPropertyChanged("TotalCCCLevel");
            OnPropertyChanged("TotalCCRLevel");
            OnPropertyChanged("TotalCCILevel");
            OnPropertyChanged("TotalCCPLevel");
            OnPropertyChanged("TotalARLevel");
            OnPropertyChanged("TotalHOTLevel");
            OnPropertyChanged("TotalCCFLevel");
            // The null-conditional lets the reset run before the chart panel list has been
            // created.
            TimeChartPanelList?.Clear();

            cprEvalReportViewPanel.IsVisible = false;
            cprEvalReportViewPanel.Init();
            // The list is emptied and refilled so the report always starts with these four rows,
            // in this order and at level 0: compression, release, rate and posture scores.
            CPResultDataList.Clear();
            CPResultDataList.Add(new CPRResultData() { Kind = "압박점수", Level = 0 });
            CPResultDataList.Add(new CPRResultData() { Kind = "이완점수", Level = 0 });
            CPResultDataList.Add(new CPRResultData() { Kind = "속도점수", Level = 0 });
            CPResultDataList.Add(new CPRResultData() { Kind = "자세점수", Level = 0 });

        }

        public string MicroCodeLink { get; set; }


        #endregion

        #region json_파일_데이터_관리
        private void SaveConfigData()
        {
        }

        private void SaveLastPlayedContent(string guid)
        {
        }
        #endregion

        /// <summary>
        /// Resizing is queued on the dispatcher so it runs after the base layout pass. Any
        /// exception is swallowed, so a failed resize never breaks layout.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            Dispatcher.Dispatch(() =>
            {
                try
                {
                    // Nothing is resized until the frame manager reports a positive block count,
                    // which also keeps the division from dividing by zero. The page height divided
                    // by the block count gives the block size, and it is passed for both
                    // dimensions. For example, 1080 px and 12 blocks give 90 for each.
                    if (AXIUIFrameManager.Instance.HeightBlockCount > 0 && AXIUIFrameManager.Instance.HeightBlockCount > 0)
                    {
                        AXIUIFrameManager.Instance.UpdateAXUI(mainViewGrid,
                            (int)this.Height / AXIUIFrameManager.Instance.HeightBlockCount,
                            (int)this.Height / AXIUIFrameManager.Instance.HeightBlockCount);
                    }
                }
                catch
                {

                }
            });

        }
        /// <summary>
        /// Bound flag that is true while the reservation countdown is running.
        /// </summary>
        public bool HasReservationTimer { get; set; } = false;
        private void StopReservationTimer()
        {
            _reservationTimer?.Stop();
        }
        /// <summary>
        /// Starts a countdown toward endDate. The remaining seconds from now are capped at 1800 (30
        /// minutes). For example, an end 45 minutes away gives 2700 s, which is capped to 1800,
        /// while 10 minutes away gives 600. If endDate has already passed, the count is zero or
        /// negative, so the first tick takes the stop branch.
        /// </summary>
        private void InitReservationTimer(DateTime startDate, DateTime endDate)
        {
            _startDate = startDate;
            _endDate = endDate;

            var nowdate = DateTime.Now;
            TimeSpan duration = (TimeSpan)(_endDate - nowdate);

            _maxreservationtimercount = (int)duration.TotalSeconds;
            _reservationtimercount = (_maxreservationtimercount > 1800) ? 1800 : _maxreservationtimercount;


            HasReservationTimer = true;
            OnPropertyChanged("HasReservationTimer");
            // The timer is created and subscribed only once. Later calls only reset the count and
            // restart it, so repeated calls never attach extra Tick handlers.
            if (_reservationTimer == null)
            {
                _reservationTimer = Dispatcher.CreateTimer();
                _reservationTimer.Interval = TimeSpan.FromSeconds(1);
                _reservationTimer.IsRepeating = true;
                _reservationTimer.Tick += async (s, e) =>
                {
                    // The work is moved to the main thread because it updates bound properties.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        if (_reservationtimercount > 0)
                        {
                            // The count is decremented first and then split into minutes and
                            // seconds. For example, 1800 becomes 1799, which shows "29" and "59".
                            // Seconds are not zero-padded, so 65 shows "1" and "5".
                            _reservationtimercount -= 1;
                            ReservationMininute = $"{_reservationtimercount / 60}";
                            ReservationSecond = $"{_reservationtimercount % 60}";
                        }
                        else
                        {
                            // At zero the video-education flag is cleared, the timer stops and the
                            // countdown indicator is hidden.
                            _videoeducationcomplete = false;
                            _reservationTimer.Stop();
                            HasReservationTimer = false;
                            OnPropertyChanged("HasReservationTimer");
                        }
                        // Both parts are raised on every tick, including the final one that stops
                        // the timer.
                        OnPropertyChanged("ReservationMininute");
                        OnPropertyChanged("ReservationSecond");
                    });
                };
            }
            _reservationTimer.Start();
        }

        /// <summary>
        /// Fetches each file named in _videolist from the "cprcontents" blob container into the app
        /// data directory. The files are fetched one after another with a 100 ms pause between
        /// them. With forcedownload every file is fetched again; otherwise only missing files are
        /// fetched. With no internet the loop is skipped, but the closing toast is still shown.
        /// </summary>
        private async Task DownloadCPRContent(bool forcedownload = false)
        {
            busyindicator.IsVisible = true;
            string blobcontainer = "cprcontents";

            SystemMessageHelper.ToastMessage("교육용 동영상을 정검중입니다.", ToastDuration.Long);

            if (Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                foreach (var mediafile in _videolist)
                {
                    // The same name serves as both the blob name and the local file name.
                    string contenturl = System.IO.Path.Combine(FileSystem.AppDataDirectory, mediafile);

                    if (forcedownload)
                    {
                        await VelleRio.CloudService.Azure.CloudServices.ElleRelCloudServiceManagerV2.Instance.DownloadFileFromContainerAsync(contenturl, mediafile, blobcontainer);
                        await Task.Delay(100);
                    }
                    else
                    {
                        if (File.Exists(contenturl) == false)
                        {
                            await VelleRio.CloudService.Azure.CloudServices.ElleRelCloudServiceManagerV2.Instance.DownloadFileFromContainerAsync(contenturl, mediafile, blobcontainer);
                            await Task.Delay(100);
                        }
                    }
                }
            }

            busyindicator.IsVisible = false;
            SystemMessageHelper.ToastMessage("교육용 동영상이 모두 저장되었습니다.", ToastDuration.Long);
        }

        public string Version { get; set; }
        /// <summary>
        /// The whole body is queued on the dispatcher, and IsBusy marks it as running. The
        /// first-run branch ends with its own return, so the refresh steps below run only on later
        /// appearances.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            Dispatcher.Dispatch(async () =>
            {
                IsBusy = true;

                try
                {
                    if (!_IsLoaded)
                    {
                        _IsLoaded = true;

                        Version = AppInfo.Current.VersionString;
                        OnPropertyChanged("Version");
                        // After a 2 s delay, the network is polled about once a second. With the
                        // counter starting at 15, that allows 16 checks and at most 15 one-second
                        // waits. The loop exits early once internet is available. The download
                        // runs either way and fetches nothing when offline.
                        await Task.Delay(2000);
                        int networkcheckstarttimecount = 15;
                        busyindicator.IsVisible = true;
                        while (true)
                        {
                            if (Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
                            {
                                break;
                            }

                            if (networkcheckstarttimecount == 0)
                                break;
                            networkcheckstarttimecount--;
                            await Task.Delay(1000);
                        }
                        busyindicator.IsVisible = false;
                        await DownloadCPRContent();
                        try
                        {
                            // Builds the root AXIUI view at the grid's current size, with
                            // MDXContentItemCommand as its item command, and adds it to the grid.
                            // It then applies the same block sizing as OnSizeAllocated. A failure
                            // here is only traced, and startup goes on.
                            var ret = AXIUIFrameManager.Instance.StartAXIUI(null, MDXContentItemCommand, (int)mainViewGrid.Width, (int)mainViewGrid.Height);
                            mainViewGrid.Children.Add((IView)ret);
                            if (AXIUIFrameManager.Instance.HeightBlockCount > 0 && AXIUIFrameManager.Instance.HeightBlockCount > 0)
                            {
                                AXIUIFrameManager.Instance.UpdateAXUI(mainViewGrid,
                                    (int)this.Height / AXIUIFrameManager.Instance.HeightBlockCount,
                                    (int)this.Height / AXIUIFrameManager.Instance.HeightBlockCount);
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
                        }

                        // This second dispatch is queued, so IsBusy is cleared and the method
                        // returns before this work finishes.
                        Dispatcher.Dispatch(async () =>
                        {
                            #region 테스크 시작

                            try
                            {
                                var coomonrootdata = LocalStorageController.Instance.GetCommonDataItem();
                                string curatormode = coomonrootdata.Properties.Get("CuratorMode") as string;
                                // The stored curator mode checks the matching option. Any other
                                // value, including none, leaves both options as they are.
                                switch (curatormode)
                                {
                                    case "PublicCurator":
                                        aicprpublicmode.IsChecked = true;
                                        break;
                                    case "ProfessionalCurator":
                                        aicprpromode.IsChecked = true;
                                        break;
                                }

                                await LoadContentAndConfig();
                                // The pub/sub channel is first joined with the device's current
                                // microcode. It is joined again below with a stored share code, if
                                // there is one.
                                var mq = VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance;
                                mq.Connect(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode);

                                var shareocde = coomonrootdata.Properties.Get("CuratorShareMicroCode") as string;

                                // When a share code is stored, it is put in the editor and kept in
                                // CuratorShareMicroCode after a 500 ms wait. The channel is joined
                                // with it and the add-user URL is built with it as a query value.
                                // HasWSLink becomes true only if a peer curator entity is found
                                // for that code.
                                if (!string.IsNullOrWhiteSpace(shareocde))
                                {
                                    editMessage.Text = shareocde;
                                    await Task.Delay(500);
                                    CuratorShareMicroCode = shareocde;
                                    mq.Connect(shareocde);
                                    AddUSerUrl = "http://www.talkservice.example/iam?microcode=" + shareocde;
                                    Trace.WriteLine("AddUSerUrl = " + AddUSerUrl);

                                    CurrentPeerPELTAVIACuratorDataEntity = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByMicroCodeAsync(CuratorShareMicroCode);
                                    if (CurrentPeerPELTAVIACuratorDataEntity != null)
                                    {
                                        HasWSLink = true;
                                        OnPropertyChanged("HasWSLink");
                                    }
                                    else
                                    {
                                        HasWSLink = false;
                                        OnPropertyChanged("HasWSLink");
                                    }
                                    OnPropertyChanged("AddUSerUrl");
                                }
                                else
                                {
                                    HasWSLink = false;
                                    OnPropertyChanged("HasWSLink");
                                }
                                // After a 2 s pause, the data store gets a "BluetoothDeviceList"
                                // item if it has none.
                                await Task.Delay(2000);

                                var aiaxiritemdataset = LocalStorageController.Instance.GetAXICPRDataItem();
                                var aiaxiritemdatasettbl = aiaxiritemdataset.GetDataItemByName("BluetoothDeviceList");
                                if (aiaxiritemdatasettbl == null)
                                {
                                    // The new item gets an uppercase GUID and empty properties and
                                    // items. It is saved at once so later reads of the store find
                                    // it.
                                    aiaxiritemdatasettbl = new DataItem { Name = "BluetoothDeviceList", Guid = Guid.NewGuid().ToString().ToUpper(), Properties = new Properties(), Items = new List<DataItem>() };
                                    aiaxiritemdataset.Items.Add(aiaxiritemdatasettbl);
                                    LocalStorageController.Instance.SaveAXICPRDataItem();
                                }

                                // Permissions are requested one at a time, so each system prompt
                                // finishes before the next appears; their results are not checked
                                // here. Bluetooth access is requested only when the status check
                                // returns false.
                                await CheckAndRequestLocationPermission();
                                await CheckAndRequestStorageReadPermission();
                                await CheckAndRequestStorageWritePermission();
                                await CheckAndRequestMediaPermission();
                                var blestatus = await CheckBluetoothStatus();
                                if (!blestatus)
                                {
                                    await RequestBluetoothAccess();
                                }

                                // Status icons reflect the connectivity and Bluetooth state at
                                // this moment.
                                if (Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
                                {
                                    InternetConnectionIocon = "internet_connection.png";
                                }
                                else
                                {
                                    InternetConnectionIocon = "internet_connection_x.png";
                                }

                                if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                                {
                                    BluetoothConnectionIocon = "bluetooth_96.png";
                                }
                                else
                                {
                                    BluetoothConnectionIocon = "disconnect_b_50.png";
                                }
                                OnPropertyChanged("InternetConnectionIocon");
                                OnPropertyChanged("BluetoothConnectionIocon");
                                ReplyAck();

                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
                            }

                            #endregion
                            // StandBy is set outside the try block, so it still runs when an
                            // earlier step has thrown.
                            await SetCheckCPROperationMode(CPROperationState.StandBy, true);
                        });

                        IsBusy = false;
                        return;
                    }

                    #region 비프로세스 수행
                    // On later appearances, only the status icons are refreshed and the content is
                    // reloaded.
                    await Task.Delay(10);

                    if (Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
                    {
                        InternetConnectionIocon = "internet_connection.png";
                    }
                    else
                    {
                        InternetConnectionIocon = "internet_connection_x.png";
                    }

                    if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                    {
                        BluetoothConnectionIocon = "bluetooth_96.png";
                    }
                    else
                    {
                        BluetoothConnectionIocon = "disconnect_b_50.png";
                    }
                    OnPropertyChanged("InternetConnectionIocon");
                    OnPropertyChanged("BluetoothConnectionIocon");

                    await LoadContents();

                    #endregion
                }
                catch (Exception ex)
                {
                    // Errors on either path are traced, and IsBusy is always cleared afterward.
                    Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
                }

                IsBusy = false;


            });

        }

        /// <summary>
        /// Returns Granted without prompting. On iOS it returns a Denied status without asking
        /// again. Otherwise it calls ShouldShowRationale, whose result is discarded, then prompts
        /// and returns whatever status the prompt gives.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestStorageReadPermission()
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
            if (status == PermissionStatus.Granted)
                return status;
            if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // On iOS once a permission has been denied it may not be requested again from the application
                return status;
            }
            Permissions.ShouldShowRationale<Permissions.StorageRead>();
            status = await Permissions.RequestAsync<Permissions.StorageRead>();
            return status;
        }

        /// <summary>
        /// Same check-then-request steps as the read permission, applied to storage write access.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestStorageWritePermission()
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
            if (status == PermissionStatus.Granted)
                return status;
            if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // On iOS once a permission has been denied it may not be requested again from the application
                return status;
            }
            Permissions.ShouldShowRationale<Permissions.StorageWrite>();
            status = await Permissions.RequestAsync<Permissions.StorageWrite>();
            return status;
        }

        /// <summary>
        /// Same check-then-request steps, applied to media access.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestMediaPermission()
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Media>();
            if (status == PermissionStatus.Granted)
                return status;
            if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // On iOS once a permission has been denied it may not be requested again from the application
                return status;
            }
            Permissions.ShouldShowRationale<Permissions.Media>();
            status = await Permissions.RequestAsync<Permissions.Media>();
            return status;
        }

        /// <summary>
        /// Same check-then-request steps, applied to location while the app is in use.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestLocationPermission()
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (status == PermissionStatus.Granted)
                return status;
            if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // On iOS once a permission has been denied it may not be requested again from the application
                return status;
            }
            Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>();
            status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            return status;
        }
        /// <summary>
        /// On a first run, when no MachineID is stored, it seeds the common settings. These are an
        /// uppercase GUID machine ID, an ISO 8601 round-trip timestamp, a name, a description and
        /// the PublicCurator mode. It saves them before reading anything back.
        /// </summary>
        private async Task LoadContentAndConfig()
        {
            var common = LocalStorageController.Instance.GetCommonDataItem();
            if (string.IsNullOrEmpty(common?.Properties.Get("MachineID") as string))
            {
                common.Properties.Set<string>("MachineID", Guid.NewGuid().ToString().ToUpper());
                common.Properties.Set<string>("Date", DateTime.Now.ToString("o"));
                common.Properties.Set<string>("Name", "evvaZo AI CPR Curator");
                common.Properties.Set<string>("Description", "evvaZo AI CPR Curator System for CPR Educations");
                common.Properties.Set<string>("CuratorMode", "PublicCurator");
                LocalStorageController.Instance.SaveCommonDataItem();
                System.Diagnostics.Trace.WriteLine($"{common.Guid}, {common.Name}");
            }
            // Name, description and admin ID are copied into bound properties. The name and
            // description are raised here for the UI.
            DeviceName = common.Properties.Get("Name") as string;
            DeviceDescription = common.Properties.Get("Description") as string;
            MicroCode = common.Properties.Get("Ukey") as string;
            AdminID = common.Properties.Get("KioskAdminID") as string;
            var device = common.Properties.Get("KioskMode") as string;
            // A missing "Ukey" falls back to the all-zero code "00000000". That code selects the
            // default QR link. Any other code is put into the link as its query value.
            MicroCode = common.Properties.Get("Ukey") != null ? common.Properties.Get("Ukey") as string : "00000000"; ;
            if (string.Equals(MicroCode, "00000000"))
            {
                MicroQRCode = "https://www.qrlink.example/default";
            }
            else
            {
                MicroQRCode = $"https://www.qrlink.example/?mpath=q&qncode={MicroCode}";
            }
            OnPropertyChanged("MicroQRCode");
            OnPropertyChanged("DeviceName");
            OnPropertyChanged("DeviceDescription");
            // Content loads only after the settings and QR link are in place.
            await LoadContents();
        }
        public string AdminID { get; set; }
        public string DeviceName { get; set; }
        public string DeviceDescription { get; set; }
        public string MicroCode { get; set; }
        public string CuratorShareMicroCode { get; set; }
        public string LicIocon { get; set; } = "Frozen Symbol";

        public string StatusText { get; set; }

        public List<SfSegmentItem> ControlItemButtons { get; set; }


        public bool IsEnablePELTAVIABook { get; set; } = false;
        public bool IsEnableCPREval { get; set; } = false;
        /// <summary>
        /// Repeats the ten digits length times, sorts the characters by fresh random GUIDs and
        /// keeps the first length characters. For example, length 4 gives a 40-character pool with
        /// each digit four times, so results such as "7307" can repeat digits. Length 0 returns an
        /// empty string, and a negative length makes the StringBuilder insert throw.
        /// </summary>
        public string gen_Digits(int length)
        {
            char[] baseArr = new StringBuilder().Insert(0, "0123456789", length).ToString().ToCharArray();

            return string.Join("", baseArr.OrderBy(o => Guid.NewGuid()).Take(length));
        }
    }
}
