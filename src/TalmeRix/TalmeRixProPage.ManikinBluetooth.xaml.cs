using TalmeRix.Helpers;
using TalmeRix.Models;
using Camera.MAUI;
using Microsoft.Maui.Controls.Internals;
using Microsoft.UI.Xaml;
using Newtonsoft.Json;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using static TalmeRix.TalmeRixConstant;
using ScrollOrientation = Microsoft.Maui.ScrollOrientation;
using Microsoft.Maui.Layouts;
using Syncfusion.Maui.Buttons;
using System.Net.NetworkInformation;
using SkiaSharp;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace TalmeRix
{
    public partial class TalmeRixProPage : ContentPage
    {
        #region Method 화면 자동 전환

        private async void ShowVoiceGuideLongMessage(string msg)
        {
            try
            {
                var isSoftKeyboardShowing = editRegCode.IsSoftKeyboardShowing();

                if (isSoftKeyboardShowing)
                {
                    await editRegCode.HideKeyboardAsync(CancellationToken.None);
                }
            }
            catch (Exception ex)
            {
                LogServiceHelper.Instance.Log(MicroCode, "Error", GetType().FullName, $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }
        }

        private async void ShowMessage(string msg)
        {
            try
            {
                var isSoftKeyboardShowing = editRegCode.IsSoftKeyboardShowing();

                if (isSoftKeyboardShowing)
                {
                    await editRegCode.HideKeyboardAsync(CancellationToken.None);
                }
            }
            catch (Exception ex)
            {
                LogServiceHelper.Instance.Log(MicroCode, "Error", GetType().FullName, $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }
        }




        #endregion

        #region Bluetooth

        private void OnManikinConnected(Plugin.BLE.Abstractions.Contracts.IDevice? device)
        {
            try
            {
                if (CPREvalltems != null)
                {
                    var cPREvalPanels = CPREvalltems.Where(s => s.Device?.Id.ToString() == device?.Id.ToString());
                    if (cPREvalPanels != null && cPREvalPanels.Count() > 0)
                    {
                        var setdevice = cPREvalPanels.First();
                        setdevice.SetConnectStates("Connected");
                    }
                    else
                    {
                        for (int i = 0; i < CPREvalltems.Count; i++)
                        {
                            var cPREval = CPREvalltems[i];
                            if (cPREval != null && cPREval.Device == null)
                            {
                                cPREval.SetDevice(device, "Connected");
                                break;
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                LogServiceHelper.Instance.Log(MicroCode, "Error", GetType().FullName, $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }
        }

        private void OnBluetoothStateChanged(BluetoothState state)
        {
            if (state == BluetoothState.PoweredOff)
            {
                if (CPREvalltems != null)
                {
                    foreach (var evalItem in CPREvalltems)
                    {
                        if (evalItem.Device != null && evalItem.DeviceState == "Connected")
                            evalItem.DisconnecStates("ConnectionLost");
                    }
                }

            }
        }

        private void OnManikinDisconnected(IDevice? devoc)
        {
            Dispatcher.Dispatch(async () =>
            {
                try
                {
                    var cPREvalPanels = CPREvalltems.Where(s => s.Device?.Id.ToString() == devoc?.Id.ToString());
                    if (cPREvalPanels != null && cPREvalPanels.Count() > 0)
                    {
                        if (cPREvalPanels.First().Device != null)
                        {
                            cPREvalPanels.First().DisconnecStates("ConnectionLost");
                            await TextToSpeech.Default.SpeakAsync("마네킹과 통신이 끊어졌습니다. ", null, CancellationToken.None).ConfigureAwait(false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogServiceHelper.Instance.Log(MicroCode, "Error", GetType().FullName, $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                }
            });
        }

        public async void OnCPRCallback(DeviceService.Command ed,
            string e,
            DeviceService.ChestCompressionEvData? data,
            DeviceService.CRPEvalCompleteData? endData)
        {
            try
            {
                if (CPREvalltems != null)
                {
                    switch (ed)
                    {
                        case DeviceService.Command.CompresionEvDataEventHandlar:
                            {
                                if (data == null) return;
                                LogServiceHelper.Instance.Log(MicroCode, "Trace", GetType().FullName, $" CompresionEvDataEventHandlar = {JsonConvert.SerializeObject(data)}");
                                var cPREvalPanels = CPREvalltems.Where(s => s.Device?.Id.ToString() == data?.DeviceID);
                                if (cPREvalPanels != null && cPREvalPanels.Count() > 0)
                                {
                                    var eCPREvalPanel = cPREvalPanels.First();
                                    if (eCPREvalPanel != null)
                                    {
                                        eCPREvalPanel?.OnProfileList();
                                    }
                                }
                            };
                            break;
                        case DeviceService.Command.CPRUserPressTimeoutHandlar:
                            break;
                        case DeviceService.Command.CPRInitStartOff:
                            break;
                        case DeviceService.Command.BLEServiceConnectedChanged:
                            break;
                        case DeviceService.Command.BLEServiceConnected:
                            {
                                if(_currentEvalVideoRecordDate != null && _isplayed == true)
                                {
                                    LogServiceHelper.Instance.Log(MicroCode, "Trace", GetType().FullName, $" OnCPRCallback BLEServiceConnected VideoRaecord=====");
                                    VideoRecordStart();
                                }

                                OnManikinConnected(endData?.Device);
                            };
                            break;
                        case DeviceService.Command.BLEServiceDisconnected:
                            {
                                LogServiceHelper.Instance.Log(MicroCode, "Trace", GetType().FullName, $" OnCPRCallback BLEServiceDisconnected");

                                OnManikinDisconnected(endData?.Device);
                            };
                            break;
                        case DeviceService.Command.CPREvalComplete:
                            {
                                if (endData == null) return;
                                await TextToSpeech.Default.SpeakAsync("훈련이 완료되었습니다.", null, CancellationToken.None);
                                LogServiceHelper.Instance.Log(MicroCode, "Trace", GetType().FullName, $" CPREvalComplete");

                                var cPREvalPanels = CPREvalltems.Where(s => s.Device?.Id.ToString() == endData?.DeviceID);

                                if (cPREvalPanels != null && cPREvalPanels.Count() > 0)
                                {
                                    var evalItem = cPREvalPanels.First();
                                    evalItem.EvalProfileSave(0);

                                    evalItem.TabletBluetthStrength = "...";

                                    evalItem.VentilationVis = false;

                                    LogServiceHelper.Instance.Log(MicroCode, "Trace", GetType().FullName, $" OnCPRCallback CPREvalComplete");

                                    evalItem.RatePoint.PlaywiteSound = "sw";
                                    evalItem.DepthPoint.PlaywiteSound = "sd";
                                    evalItem.RatePoint.PlaywiteSound = null;
                                    evalItem.DepthPoint.PlaywiteSound = null;


                                    evalItem.EvalTelemetryReset();
                                    evalItem.VFtimeMs = endData.TimeStamp;
                                    evalItem.isEvalCompleted = true;
                                    evalItem.timerAccumulateTimeStop();
                                }
                            };
                            break;
                        case DeviceService.Command.CPREvalTerminate:
                            break;
                        case DeviceService.Command.CPRDeviceStatus:
                            {
                                if (endData == null) return;

                                var cPREvalPanels = CPREvalltems.Where(s => s.Device?.Id.ToString() == endData?.DeviceID);
                                if (cPREvalPanels != null && cPREvalPanels.Count() > 0)
                                {
                                    var evalItem = cPREvalPanels.First();

                                    if (evalItem != null)
                                    {  //Update Device Status
                                        if (endData.BatteryValue > 0)
                                        {
                                            evalItem.BatteryStrength = endData.BatteryValue;
                                            evalItem.BatteryState = endData.BatteryState;

                                        }
                                    }


                                }

                            };
                            break;
                        case DeviceService.Command.CPRRealTimeData:
                            {
                                if (data == null || endData == null) return;

                                var cPREvalPanels = CPREvalltems.Where(s => s.Device?.Id.ToString() == endData?.DeviceID);
                                if (cPREvalPanels != null && cPREvalPanels.Count() > 0)
                                {
                                    var evalItem = cPREvalPanels.First();
                                    if (evalItem != null)
                                        evalItem.SetCureentEvalTelemtry(data, endData);
                                }
                            };
                            break;
                        case DeviceService.Command.CPRLic:
                            break;
                        case DeviceService.Command.ChangeEvalScenario:
                            break;
                        case DeviceService.Command.ChangeDevice:
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogServiceHelper.Instance.Log(MicroCode, "Error", GetType().FullName, $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }

        }


        public async void CurrentCount()
        {
            try
            {
                if (CPREvalltems != null)
                {

                    if (CPREvalltems.Count == 1)
                    {
                        if (CurrentEvalDevice?.Device != null)
                        {
                            if (CurrentEvalDevice.Device is Plugin.BLE.Abstractions.Contracts.IDevice && CurrentEvalDevice.Device?.Id.ToString() != null)
                            {
                                await DeviceService.StartOnDemandSesstion(CurrentEvalDevice.Device);
                            }
                        }
                    }
                    else
                    {
                        List<IDevice?> devices = new List<IDevice?>();

                        foreach (var item in CPREvalltems)
                        {
                            if (item.Device is Plugin.BLE.Abstractions.Contracts.IDevice && item.Device?.Id.ToString() != null)
                                devices.Add(item.Device);
                            else break;
                        }

                        await DeviceService.StartIndepdentTestSesstion(devices);
                    }
                }
            }
            catch (Exception ex)
            {
                LogServiceHelper.Instance.Log(MicroCode, "Error", GetType().FullName, $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace} ");
            }
        }

        private class sddb
        {
            public string? Value { get; set; }
        }

        public async void AllCPREvalRemove(string DisconnecType)
        {
            try
            {
                if (CPREvalltems != null)
                {
                    for (int i = 0; i < CPREvalltems.Count; i++)
                    {
                        if (CPREvalltems[i] != null && CPREvalltems[i].Device != null)
                        {
                            CPREvalltems[i].DisconnecStates(DisconnecType);
                            CPREvalltems[i].Device = null;
                            CPREvalltems[i].ActiveStates = "None";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogServiceHelper.Instance.Log(MicroCode, "Error", GetType().FullName, $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Method
        /// </summary>
        /// <param name="e"> "ScanningCompleted" , "Scanning" , "NoneScan" </param>
        public void EventBluetoothScanning(string e)
        {
            try
            {
                if (ApplicationCommonData.GetApplicationTheme() == "Light")
                    imgScanningButton.Source = @"scan.png";
                else
                    imgScanningButton.Source = @"scan.png";

                switch (e)
                {
                    case "ScanningCompleted":
                        {
                            EventManikinScaninngComete();
                        }
                        break;
                    case "Scanning":
                        {
                            if (ApplicationCommonData.GetApplicationTheme() == "Light")
                                imgScanningButton.Source = @"scanning.png";
                            else
                                imgScanningButton.Source = @"scanning.png";
                        }
                        break;
                    case "NoneScan":
                        {
                            EventManikinScaninngComete();

                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LogServiceHelper.Instance.Log(MicroCode, "Error", GetType().FullName, $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }
        }
        private void EventManikinScaninngComete()
        {
            try
            {
                if (CPREvalltems != null)
                {
                    var assignedPanels = new HashSet<CPREvalPanel>();
                    foreach (var item in DeviceService.DeviceList)
                    {
                        if (CPREvalltems.Where(s => s.Device?.Id.ToString() == item.Device?.Id.ToString()).Count() <= 0)
                        {
                            for (int i = 0; i < CPREvalltems.Count; i++)
                            {
                                var cPREval = CPREvalltems[i];
                                if (cPREval != null && cPREval.Device == null && assignedPanels.Add(cPREval))
                                {
                                    var dispatcher = cPREval.Dispatcher;

                                    dispatcher.Dispatch(() =>
                                    {
                                        cPREval.SetDevice(item.Device, item.DeviceState);
                                    });
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogServiceHelper.Instance.Log(MicroCode, "Error", GetType().FullName, $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }
        }

        public async void EventLowBatteryVoltage(BleMessage message)
        {
            if (message.Message is DeviceService.CPRDeviceStatus)
            {
                DeviceService.CPRDeviceStatus? cPRDeviceStatus = message.Message as DeviceService.CPRDeviceStatus;
                if (cPRDeviceStatus != null)
                {
                    try
                    {
                        if (CPREvalltems != null)
                        {
                            var cPREvalPanels = CPREvalltems.Where(s => s.Device?.Id.ToString() == cPRDeviceStatus.DeviceID);

                            if (cPREvalPanels != null && cPREvalPanels.Count() > 0)
                            {
                                var evalPanel = cPREvalPanels.First();

                                if (evalPanel != null)
                                {   
                                    if (cPRDeviceStatus.BatteryValue > 0)
                                    {
                                        evalPanel.BatteryStrength = cPRDeviceStatus.BatteryValue;
                                        evalPanel.BatteryState = cPRDeviceStatus.BatteryState;
                                    }
                                }

                            }
                            if (_isplayed == false)
                                 await TextToSpeech.Default.SpeakAsync("배터리 잔량 부족", null, CancellationToken.None).ConfigureAwait(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogServiceHelper.Instance.Log(MicroCode, "Error", GetType().FullName, $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                    }
                }
            }
        }


        public async void EventCPRCallback(BleMessage message)
        {
            if (message.Message is DeviceService.CPREvalCompleteData)
            {
                DeviceService.CPREvalCompleteData? data = message.Message as DeviceService.CPREvalCompleteData;
                if (data != null)
                {
                    if (--_currentEvalCompetedCount == 0)
                    {
                        if (CPREvalltems != null)
                        {
                            if(_currentEvalVideoRecordDate != null && _isplayed == true) 
                            {

                                LogServiceHelper.Instance.Log(MicroCode, "Trace", GetType().FullName, $" EventCPRCallback__CPREvalComplete video record stop");
                            }

                            foreach (var evalPanels in CPREvalltems)
                            {
                                evalPanels.TabletBluetthStrength = "...";
                                evalPanels.VentilationVis = false;
                                evalPanels.EvalTelemetryReset();
                                evalPanels.VFtimeMs = data.TimeStamp;
                                evalPanels.isEvalCompleted = true;
                                evalPanels.timerAccumulateTimeStop();
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region PageEvent
        private async void ContentPage_Loaded(object? sender, EventArgs e)
        {
            try
            {
               await StorageService.StorageWrite("ShowRemoveVoiceServleID", false);

                await StorageService.CameraPermission();

                if(StorageService.NumberCameras() > 0)
                {
                    cameraView.RequestResolution = new List<Microsoft.Maui.Graphics.Size> { new Microsoft.Maui.Graphics.Size(640, 480) };
                    cameraView.StatusChanged += OnCameraView_StatusChanged;

                    SetCameraVisible();
                }

            }
            catch (Exception ex)
            {
                LogServiceHelper.Instance.Log(MicroCode, "Error", GetType().FullName, $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }
        }

        private async void VideoRecordStop()
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("StopRecordingAsync......");

                if (cameraView.NumCamerasDetected > 0)
                {

                    if (cameraView.Camera != null)
                    {
                        await Task.Delay(1500);
                        
                        var result = await cameraView.StopRecordingAsync();

                        System.Diagnostics.Trace.WriteLine("StopRecordingAsync =" + result.ToString() + "......");
                    }
                }

                _isplayed = true;
                _isvideorecorderenable = false;
                recordStatus.Source = @"stoprecord_64.png";

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }
        }

        private async void VideoRecordStart()
        {
            await Task.Delay(200);

            _currentEvalVideoFileName = $"{Guid.NewGuid().ToString().ToUpper()}.mp4";
            var androidVideoFile = Path.Combine(FileSystem.CacheDirectory,_currentEvalVideoFileName);

            if (cameraView.NumCamerasDetected > 0)
            {
                if (cameraView.Camera != null)
                {
                    if (cameraView.Camera.AvailableResolutions.Count > 0)
                    {
                        foreach (Microsoft. Maui. Graphics. Size size in cameraView.Camera.AvailableResolutions)
                        {
                            System.Diagnostics.Trace.WriteLine($"x=" + size. Width + ", y =" + size.Height);              
                        }

                        var fff = cameraView.Camera.AvailableResolutions.Where(s => {
                            return s.Width == s.Height && s.Width < 1200;
                        });
                        if (!fff.Any())
                            fff = cameraView.Camera.AvailableResolutions;

                        System.Diagnostics.Trace.WriteLine($"first x=" + fff.First().Width + ", y =" + fff.First().Height);
                        
                        var result = await cameraView.StartRecordingAsync(androidVideoFile, new Microsoft.Maui.Graphics.Size(fff.First().Width,fff.First().Height));

                        System.Diagnostics.Trace.WriteLine("StartCameraAsync = " + result.ToString() );
                    }
                    else
                    {
                        var result = await cameraView.StartRecordingAsync(androidVideoFile);

                        System.Diagnostics.Trace.WriteLine("StartCameraAsync = " + result.ToString());
                    }
                }
            }

            timerTimElpased.Stop();
            timerTimElpased.Interval = TimeSpan.FromSeconds(30);
            timerTimElpased.Start();

            _currentEvalVideoRecordDate = DateTime.UtcNow;
            _isplayed = true;
            _isvideorecorderenable = true;
            recordStatus.Source = @"startrecord_60.png";

            Dispatcher.Dispatch(async () =>
            {
                await Task.Delay(2000);
                await TextToSpeech.Default.SpeakAsync("평가를 시작합니다.", null, CancellationToken.None).ConfigureAwait(false);
            });
        }

        private async void SetCameraVisible()
        {
            await Task.Delay(200);

            var androidVideoFile = Path.Combine(FileSystem.CacheDirectory, "XXXX.mp4");

            try
            {
                LogServiceHelper.Instance.Log(MicroCode, "Trace", GetType().FullName, $"SetCameraVisible");

                System.Diagnostics.Trace.WriteLine("recordButton.Clicked");

                if (cameraView.NumCamerasDetected > 0)
                {
                    if (cameraView.Camera != null)
                    {
                        if (cameraView.Camera.AvailableResolutions.Count > 0)
                        {
                            foreach (Microsoft.Maui.Graphics.Size size in cameraView.Camera.AvailableResolutions)
                            {
                                System.Diagnostics.Trace.WriteLine($"x=" + size.Width + ", y =" + size.Height);
                            }

                            var fff = cameraView.Camera.AvailableResolutions.Where(s =>
                            {
                                return s.Width == s.Height && s.Width < 1200;
                            });
                            if (!fff.Any())
                                fff = cameraView.Camera.AvailableResolutions;

                            System.Diagnostics.Trace.WriteLine($"first x=" + fff.First().Width + ", y =" + fff.First().Height);

                            var result = await cameraView.StartRecordingAsync(androidVideoFile, new Microsoft.Maui.Graphics.Size(fff.First().Width, fff.First().Height));

                            await cameraView.StopRecordingAsync();
                            System.Diagnostics.Trace.WriteLine("StartCameraAsync = " + result.ToString());
                        }
                        else
                        {
                            var result = await cameraView.StartRecordingAsync(androidVideoFile);
                            await cameraView.StopRecordingAsync();
                            System.Diagnostics.Trace.WriteLine("StartCameraAsync = " + result.ToString());
                        }
                    }

                    
                }

                _isplayed = false;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }
        }

        private void OnCameraView_StatusChanged(object? sender, EventArgs e)
        {
            try
            {

                LogServiceHelper.Instance.Log(MicroCode, "Trace", GetType().FullName, $"OnCameraView_StatusChanged");

                System.Diagnostics.Trace.WriteLine($"OnCameraView_StatusChanged = " + mediaSource_MediaOpened);
                if (cameraView.NumCamerasDetected > 0)
                {
                    if (videoWebView != null)
                        videoWebView.IsVisible = false;

                    CurrentCameraState.Text = e.ToString();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");

            }
        }

        private void CarouselView_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            try
            {


#if _Windows
                if (pg.ItemsSource == null || pg.ItemsSource.Cast<object>().Count() < 2) return;


                if (pg.ItemsSource.Cast<object>().Count() - 1 == pg.Position)
                {
                    pg.Position = 0;
                }
                else
                    pg.Position++;
#endif
                ApplicationCommonData.Instance.ActiveCPREvalCount = ((CarouselView?)sender)?.Position ?? -1;

                CPREvalPanel? cPREvalPanel = CPREvalltems[ApplicationCommonData.Instance.ActiveCPREvalCount];

                if (cPREvalPanel != null)
                {
                    cPREvalPanel.ActiveStates = "Active";
                    CurrentEvalDevice = cPREvalPanel;
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }

        }


#endregion

    }

}
