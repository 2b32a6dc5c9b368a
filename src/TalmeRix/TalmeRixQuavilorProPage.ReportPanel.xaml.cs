/*
 * Reconnects the page to previously used Bluetooth CPR devices and fills the CPR evaluation report
 * from a parsed DataItem. OnDeviceConnected reads saved device names from local storage, scans for
 * and connects to them, and switches HasReconnectView by whether the scan returned a device list.
 * UpdateCPREvalPanel parses the evaluation data and hands it to the report view. It then reads
 * string properties into counters, timestamps and levels, builds one timeline chart per cycle and
 * colours each level against the practice level. The page's bound properties are the shared state,
 * and the OnPropertyChanged calls at the end of UpdateCPREvalPanel are what refresh the UI.
 */
using DravaRen.Data;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.TabView;
using TalmeRix.Views;
using SkiaSharp;
using DravaRen.Helpers;
using TalmeRix.Models;
using Microsoft.Maui.Controls.Internals;
using CommunityToolkit.Maui.Core;

namespace TalmeRix;

public partial class TalmeRixQuavilorProPage : Microsoft.Maui.Controls.ContentPage
{
    /// <summary>
    /// Does nothing unless at least one entry in CPREvalltems has IsDeviceDisconnected set, so the
    /// busy indicator is only touched on that path.
    /// </summary>
    private async Task OnDeviceConnected()
    {
        if (CPREvalltems.Where(s => s.IsDeviceDisconnected == true).Any())
        {
            // Shown for the whole attempt; because the catch below swallows exceptions, the hide
            // at the end still runs after a failure.
            busyindicator.IsVisible = true;

            try
            {
                // Each child item contributes its LastConnectedDeviceName; null or empty names are
                // skipped, and if none remain no scan is attempted.
                DataItem deviceItem = LocalStorageController.Instance.GetAXICPRDataItem().GetDataItemByName("BluetoothDeviceList");

                List<string> listDeviceNames = new List<string>();
                foreach (var item in deviceItem.Items)         
                {
                    item.Properties.Get("LastConnectedDevice");
                    string deviceName = item.Properties.Get("LastConnectedDeviceName") as string;

                    if (!string.IsNullOrEmpty(deviceName))
                        listDeviceNames.Add(deviceName);
                }

                if (listDeviceNames.Count > 0)
                {
                    // Only the first saved name appears in the toast, although every collected
                    // name is passed to the scan.
                    SystemMessageHelper.ToastMessage("CPR 장치" + $"{listDeviceNames.FirstOrDefault()}" + "에  연결을 시도합니다.", ToastDuration.Long, 18);

                    // A null result counts as failure and shows the reconnect view; any non-null
                    // list, even an empty one, hides it.
                    var devicelist = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectWithScan(listDeviceNames);
                    if (devicelist != null)
                    {
                        foreach(var device in devicelist)
                        {
                            // A failed ConnectKnown only raises a toast; the loop continues and
                            // HasReconnectView is still cleared afterwards.
                            if (await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectKnown(device) == false)
                            {
                                SystemMessageHelper.ToastMessage("CPR 장치" + $"{device.Name}" + "에  연결할수 없습니다.", ToastDuration.Long, 18);
                            }
                        }

                        HasReconnectView = false; 
                        OnPropertyChanged("HasReconnectView");
                    }
                    else
                    {
                        HasReconnectView = true;
                        OnPropertyChanged("HasReconnectView"); 

                        SystemMessageHelper.ToastMessage("CPR 장치" + $"{listDeviceNames.FirstOrDefault()}" + "에  연결할수 없습니다.", ToastDuration.Long, 18);
                    }
                }
            }
            catch (Exception ex)
            {
                // Dispatched so the alert is raised on the UI thread; the alert is not awaited.
                Dispatcher.Dispatch(() => DisplayAlert("CPR 장치", ex.Message, "확인"));
            }

            busyindicator.IsVisible = false;
        }
    }

    /// <summary>
    /// Two nested try blocks: the outer one covers parsing and the report view update, the inner
    /// one covers reading properties. A throw inside the inner block leaves the report view updated
    /// but skips every OnPropertyChanged call at its end, so bindings keep their old values.
    /// </summary>
    private async Task UpdateCPREvalPanel(DataItem data)
    {
        try
        {
            // Queued to the UI thread, so this flag may be applied after the following lines have
            // already run.
            Dispatcher.Dispatch(() =>
            {
                IsCPREvalResultShow = true;
                OnPropertyChanged("IsCPREvalResultShow");
            });

            CPREvalDataItemParser parser = new CPREvalDataItemParser();

            parser.Parse(data);

            if (cprEvalReportViewPanel.IsVisible == false)
                cprEvalReportViewPanel.IsVisible = true;

            // The parser must be filled by Parse before it is passed here; the same parser also
            // supplies the per-cycle sequence data below.
            cprEvalReportViewPanel.Update(parser, true);

            try
            {
                // The stored name "Public" is replaced with a fixed display label; any other
                // value, including null, is used as is.
                UserName = (data.Properties.Get("EvalUserName")  as string) == "Public" ? "평가생" : (data.Properties.Get("EvalUserName") as string);

                // A missing timestamp falls back to the current UTC time. Start and end 155
                // seconds apart give DurationString "02:35"; the mm:ss format drops hours, so 1 h
                // 5 min 10 s also shows "05:10".
                DateTime lastTimestamp = data.Properties.Get("LastTimeestamp") != null ? DateTime.Parse(data.Properties.Get("LastTimeestamp") as string) : DateTime.UtcNow;
                DateTime timeStamp = data.Properties.Get("Timeestamp") != null ? DateTime.Parse(data.Properties.Get("Timeestamp") as string) : DateTime.UtcNow;

                TimestampString = timeStamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                DurationString = (lastTimestamp - timeStamp).ToString(@"mm\:ss");

                // Each count is int.Parse of the string property when present and 0 when absent;
                // with MaxCycleCount 0 no chart panels are built.
                MaxCycleCount = data.Properties.Get("MaxCycleCount") != null ? int.Parse(data.Properties.Get("MaxCycleCount") as string) : 0;
                MAXARRunCount = data.Properties.Get("MAXARRunCount") != null ? int.Parse(data.Properties.Get("MAXARRunCount") as string) : 0;
                MAXCCRunCount = data.Properties.Get("MAXCCRunCount") != null ? int.Parse(data.Properties.Get("MAXCCRunCount") as string) : 0;

                TimeChartPanelList?.Clear();
                // Panels are numbered from 1. Loop index 0 collects sequence entries whose
                // CycleCount is 1, and so on; entries with CycleCount outside 1..MaxCycleCount
                // appear in no panel.
                for (int cycle = 0; cycle < MaxCycleCount; cycle++)
                {
                    TimeChartPanel item = new TimeChartPanel()
                    {
                        Content = new CPREvalTimelineChartViewPanel(),
                        Cycle = cycle + 1
                    };

                    TimeChartPanelList?.Add(item);

                    List<CPRSequenceData> list = new List<CPRSequenceData>();
                    foreach(var seq in parser.CPRSequenceDataList)
                    {
                        if (seq.CycleCount == cycle + 1)
                            list.Add(seq);
                    }

                    item.Content.Update(list);

                    System.Diagnostics.Trace.WriteLine($"TimeChartPanelList ={cycle}");
                }

                // HasAREval is only ever set to true here, never back to false, so a value left
                // from an earlier call persists.
                if (MAXARRunCount > 0)
                {
                    HasAREval = true;
                }

                IsCCOnlyMode = (MAXARRunCount == 0);

                // Values are rounded up, e.g. "72.1" becomes 73. A missing property passes null to
                // Double.Parse, which throws and ends the inner block before any notification.
                TotalCPRLevel = (int)Math.Ceiling(Double.Parse(data.Properties.Get("TotalCPRLevel") as string));
                TotalCCLevel = (int)Math.Ceiling(Double.Parse(data.Properties.Get("TotalCCLevel") as string));
                TotalCCCLevel = (int)Math.Ceiling(Double.Parse(data.Properties.Get("TotalCCCLevel") as string));
                TotalCCRLevel = (int)Math.Ceiling(Double.Parse(data.Properties.Get("TotalCCRLevel") as string));
                TotalCCILevel = (int)Math.Ceiling(Double.Parse(data.Properties.Get("TotalCCILevel") as string));
                TotalCCPLevel = (int)Math.Ceiling(Double.Parse(data.Properties.Get("TotalCCPLevel") as string));
                TotalARLevel = (int)Math.Ceiling(Double.Parse(data.Properties.Get("TotalARLevel") as string));
                TotalHOTLevel = (int)Math.Ceiling(Double.Parse(data.Properties.Get("TotalHOTLevel") as string));
                TotalCCFLevel = (int)Math.Ceiling(Double.Parse(data.Properties.Get("TotalCCFLevel") as string));

                CPResultDataList.Clear();
                // CC-only mode lists the four compression sub-scores; otherwise the list shows
                // compression, ventilation, HOT and CCF totals.
                if (IsCCOnlyMode)
                {
                    CPResultDataList.Add(new CPRResultData() { Kind = "압박점수", Level = TotalCCCLevel });
                    CPResultDataList.Add(new CPRResultData() { Kind = "이완점수", Level = TotalCCRLevel });
                    CPResultDataList.Add(new CPRResultData() { Kind = "속도점수", Level = TotalCCILevel });
                    CPResultDataList.Add(new CPRResultData() { Kind = "자세점수", Level = TotalCCPLevel });
                }
                else
                {
                    CPResultDataList.Add(new CPRResultData() { Kind = "가슴압박", Level = TotalCCLevel });
                    CPResultDataList.Add(new CPRResultData() { Kind = "인공호흡", Level = TotalARLevel });
                    CPResultDataList.Add(new CPRResultData() { Kind = "HOT", Level = TotalHOTLevel });
                    CPResultDataList.Add(new CPRResultData() { Kind = "CCF", Level = TotalCCFLevel });
                }

                System.Diagnostics.Trace.WriteLine($"TotalCCCLevel = {TotalCCCLevel} TotalCCRLevel = {TotalCCRLevel} TotalCCILevel = {TotalCCILevel} TotalCCPLevel={TotalCCPLevel}");

                
                // The comparison is strict: with EvalPracticeLevel 80, a level of 80 is orange and
                // 81 is green. TotalCCFLevelColor is not assigned in this method.
                if (TotalCPRLevel > CurrentCPREnvData.EvalPracticeLevel)
                    TotalCPRLevelColor = Colors.Green;
                else
                    TotalCPRLevelColor = Colors.Orange;

                if (TotalCCLevel > CurrentCPREnvData.EvalPracticeLevel)
                    TotalCCLevelColor = Colors.Green;
                else
                    TotalCCLevelColor = Colors.Orange;

                if (TotalARLevel > CurrentCPREnvData.EvalPracticeLevel)
                    TotalARLevelColor = Colors.Green;
                else
                    TotalARLevelColor = Colors.Orange;

                if (TotalHOTLevel > CurrentCPREnvData.EvalPracticeLevel)
                    TotalHOTLevelColor = Colors.Green;
                else
                    TotalHOTLevelColor = Colors.Orange;

                if (TotalCCCLevel > CurrentCPREnvData.EvalPracticeLevel)
                    TotalCCCLevelColor = Colors.Green;
                else
                    TotalCCCLevelColor = Colors.Orange;

                if (TotalCCRLevel > CurrentCPREnvData.EvalPracticeLevel)
                    TotalCCRLevelColor = Colors.Green;
                else
                    TotalCCRLevelColor = Colors.Orange;

                if (TotalCCPLevel > CurrentCPREnvData.EvalPracticeLevel)
                    TotalCCPLevelColor = Colors.Green;
                else
                    TotalCCPLevelColor = Colors.Orange;

                if (TotalCCILevel > CurrentCPREnvData.EvalPracticeLevel)
                    TotalCCILevelColor = Colors.Green;
                else
                    TotalCCILevelColor = Colors.Orange;

                // Notifications are raised together after all values are set; any new bound
                // property assigned above must also be listed here or its binding will not
                // refresh.
                OnPropertyChanged("WebAppLinkUrl");
                OnPropertyChanged("MicroCodeLink");
                OnPropertyChanged("UserName");
                OnPropertyChanged("MAXCCRunCount");
                OnPropertyChanged("MAXARRunCount");
                OnPropertyChanged("MaxCycleCount");
                OnPropertyChanged("TimestampString");
                OnPropertyChanged("DurationString");
                OnPropertyChanged("HasAREval");
                OnPropertyChanged("TotalCPRLevel");
                OnPropertyChanged("TotalCCLevel");
                OnPropertyChanged("TotalARLevel");
                OnPropertyChanged("TotalHOTLevel");
                OnPropertyChanged("TotalCCFLevel");
                OnPropertyChanged("TotalCCCLevel");
                OnPropertyChanged("TotalCCRLevel");
                OnPropertyChanged("TotalCCPLevel");
                OnPropertyChanged("TotalCCILevel");
                OnPropertyChanged("TotalCPRLevelColor");
                OnPropertyChanged("TotalCCLevelColor");
                OnPropertyChanged("TotalCCCLevelColor");
                OnPropertyChanged("TotalCCRLevelColor");
                OnPropertyChanged("TotalCCILevelColor");
                OnPropertyChanged("TotalCCPLevelColor");
                OnPropertyChanged("TotalARLevelColor");
                OnPropertyChanged("TotalHOTLevelColor");
                OnPropertyChanged("TotalCCFLevelColor");
                OnPropertyChanged("IsCCOnlyMode");
            }
            catch (Exception ex)
            {
                // Logs message and stack traces; the outer report view update has already
                // happened.
                System.Diagnostics.Trace.WriteLine($"CPRComplete = {ex.Message}. {ex.StackTrace} {ex.InnerException?.StackTrace}");
            }

        }
        catch (Exception ex) 
        {
            // Catches failures in parsing or the report view update; nothing is shown to the user.
            System.Diagnostics.Trace.WriteLine($"CPRComplete = {ex.Message}. {ex.StackTrace} {ex.InnerException?.StackTrace}");
        }
   }

    /// <summary>
    /// Returns immediately when IsBusy is set; the surrounding catch discards any exception.
    /// </summary>
    private async void OnPageLoaded()
    {
        try
        {
            if (IsBusy)
                return;
        }
        catch
        {
        }
    }
}
