using System.Diagnostics;
using System.Globalization;
using DravaRen.Data;
using VelleRio.CloudService.Azure.CloudServices;
using System.Net.Mail;
using System.Runtime.InteropServices;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Compatibility;
using Microsoft.Maui.Controls.Xaml;
using Syncfusion.Maui.Popup;
using System.Reflection.Emit;
using System.Runtime;
using Microsoft.Maui.Graphics.Text;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;
using Syncfusion.Maui.ProgressBar;
using DravaRen.Helpers;
using VelleRio.CloudService;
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
using VerticalAlignment = Microsoft.Maui.Graphics.VerticalAlignment;
using Syncfusion.Maui.ListView;
using static TalmeRix.TalmeRixMultiUserPage;
using Syncfusion.Pdf;
using SkiaSharp;
#if __MACOS__
using UIKit;
#endif


namespace TalmeRix
{
    public partial class TalmeRixMultiUserPage : ContentPage
    {
        async void OnMessageReceived(object sender, DeviceEventArgs e)
        {
            try
            {
                switch (e.Command)
                {
                    case "CPRDevicePortClosed":
                    case "CRPAckData":
                        break;
                    case "CPRRealTimeData":
                        {
                            ParserResult? parseResult = e.Param as ParserResult;
                            var data = parseResult.Data as CPRRealTimeData;
                            try
                            {
                                var selitem = CPREvalltems.Where(s => s.BTSDevice?.DeviceName == data?.DeviceName);
                                if (selitem != null && selitem.Count() > 0)
                                    selitem.First().UpdateRealtimeData(data, _currentEvalVideoRecordDate, _currentEvalVideoFileName);

                                if (IsDebugMode)
                                {
                                    CPREvalPanel? selitem1 = GetSelectedCPREvalPanel();
                                    if (selitem1 != null)
                                    {
                                        if (selitem1.BTSDevice.DeviceID == data?.DeviceID)
                                        {
                                            int timestamp = CPRDataList.LastOrDefault() != null ? CPRDataList.LastOrDefault().Timestamp : 0;
                                            int timetag = CPRDataList.LastOrDefault() != null ? CPRDataList.LastOrDefault().TimeTag : 0;
                                            if (data.TimerElasped < timetag)
                                                timestamp = timestamp + (255 - (timetag - data.TimerElasped));
                                            else
                                                timestamp += data.TimerElasped - timetag;

                                            var cprheightdata = new CPRData() { TimeTag = data.TimerElasped, Timestamp = timestamp, Time = $"{((double)timestamp / 100)}", Height = data.Depth };
                                            CPRDataList.Add(cprheightdata);
                                            if (CPRDataList.Count > 100)
                                                CPRDataList.RemoveAt(0);

                                            var cprbcdata = new CPRData() { Time = $"{((double)timestamp / 100)}", Height = data.BreathingCapacity };
                                            CPRBCDataList.Add(cprbcdata);
                                            if (CPRBCDataList.Count > 100)
                                                CPRBCDataList.RemoveAt(0);

                                            ccDepth.Text = $"{((double)data.Depth / 10)} mm";
                                            arBC.Text = $"{data.BreathingCapacity}ml";

                                            postureData.Text = data.IsNormalPressurePosture ? "정상" : "오류";
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                        break;
                    case "ChestCompressionEvData":
                        {
                            ParserResult? parseResult = e.Param as ParserResult;
                            var data = parseResult.Data as ChestCompressionEvData;


                            Trace.WriteLine($"PointerValueCoount = {PointerValueCoount} {data?.DeviceID}");
                            var selitem = CPREvalltems.Where(s => s.BTSDevice?.DeviceName == data?.DeviceName);
                            if (selitem != null && selitem.Count() > 0)
                            {
                                if (startEvalMessage.IsVisible)
                                    startEvalMessage.IsVisible = false;

                                selitem.First().UpdateRealtimeData(data);

                                timerTimElpased.Stop();
                                timerTimElpased.Start();
                            }

                            Task.Run(() =>
                            {
                                MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(e.Param));
                            });
                        }
                        break;
                    case "CRPEvalCompleteData":
                        {
                            ParserResult? parseResult = e.Param as ParserResult;
                            var data = parseResult.Data as CRPEvalCompleteData;

                            var selitem = CPREvalltems.Where(s => s.BTSDevice?.DeviceName == data?.DeviceName);
                            if (selitem != null && selitem.Count() > 0)
                            {
                                if (startEvalMessage.IsVisible)
                                    startEvalMessage.IsVisible = false;

                                selitem.First().UpdateCompleteData(data, _currentEvalVideoRecordDate, _currentEvalVideoFileName);
                            }

                            Task.Run(() =>
                            {
                                MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(e.Param));
                            });

                            this.Dispatcher.Dispatch(async () =>
                            {
                                try
                                {
                                    Trace.WriteLine("StopRecordingAsync......");

                                    timerTimElpased.Stop();
                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                                }
                            });

                        }
                        break;
                    case "CPRDeviceStatus":
                        {
                            ParserResult? parseResult = e.Param as ParserResult;
                            var data = parseResult.Data as CPRDeviceStatus;

                            Trace.WriteLine("CPRDeviceStatus = " + data?.DeviceName);

                            var selitem = CPREvalltems.Where(s => s.BTSDevice?.DeviceName == data?.DeviceName);
                            if (selitem != null && selitem.Count() > 0)
                            {
                                selitem.First().UdapteStatus(data);

                                foreach (var item in CPREvalltems)
                                {
                                    item.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                                    item.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                                    item.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
                                    item.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;
                                }

                                Trace.WriteLine($"CycleCount = {CurrentCPREnvData.CycleCount}, CCCount = {CurrentCPREnvData.CCCount} ARCount = {CurrentCPREnvData.ARCount} ");
                                envStatusText.Text = $"훈련반복횟수: {CurrentCPREnvData.CycleCount}회, 흉뷰압박횟수: {CurrentCPREnvData.CCCount}회, 인공호흡횟수: {CurrentCPREnvData.ARCount}회";

                                Task.Run(() =>
                                {
                                    MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(e.Param));
                                });
                            }

                            Trace.WriteLine($"CPRDeviceStatus: Mode={data?.Mode} Version = {data?.Version} = {data?.CPRCount} IsRealtimeMode = {data?.IsRealtimeMode} IsCPREvalMode =  {data?.IsCPREvalMode} IsCPREvalCompleteMode =  {data?.IsCPREvalCompleteMode}");
                        }
                        break;
                }
            }
            catch
            {

            }
        }

        private async void btnOnEvalClick(object? sender, EventArgs e)
        {
            var selecteditem = (sender as Button)?.BindingContext as CPREvalPanel;
            if (selecteditem != null)
            {
                busyindicator.IsVisible = true;
                busyindicator.IsRunning = true;

                selecteditem.InitView();
                if (BluetoothDeviceServiceManager.Instance.IsConnected)
                {
                    await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, selecteditem!.Device.Id.ToString());
                    await Task.Delay(500);
                    await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval", selecteditem!.Device.Id.ToString());
                    await Task.Delay(500);
                    await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", null, selecteditem!.Device.Id.ToString());
                    await Task.Delay(500);
                    await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", selecteditem!.Device.Id.ToString());
                }

                await Task.Delay(1000);
                busyindicator.IsVisible = false;
         
                busyindicator.IsRunning = false;
            }
        }

        private int _currentPatientSortOrderType = 1;

         protected override bool OnBackButtonPressed()
        {
            if (busyindicator.IsVisible)
                return true;
            else
                return base.OnBackButtonPressed();
        }
    }
}
