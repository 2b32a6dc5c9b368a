/*
 * Two jobs for the CPR training page: restoring the Bluetooth link to the CPR device, and turning
 * a finished evaluation record into the on-screen report. ReconnectCPR runs only when an
 * evaluation item reports a lost device. It gathers the stored device names, scans for them and
 * connects each device it finds, then shows or hides the reconnect view depending on the result.
 * UpdateCPREvalPanel parses the evaluation DataItem, fills the report panel and the per-cycle
 * timeline charts, and reads counts and score totals from the item's string properties. It then
 * chooses CC-only or AR-inclusive scoring, colors each score against the practice goal and raises
 * change notifications by property name. Each method catches its own exceptions: reconnection
 * shows an alert, and report building only writes a trace.
 */
using CommunityToolkit.Maui.Core;
using DeviceService;
using DravaRen.Data;
using DravaRen.Helpers;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace TalmeRix;

public partial class TalmeRixProPage : ContentPage
{
    private async Task ReconnectCPR()
    {
        try
        {
            // Returns at once unless at least one entry in CPREvalltems has IsDeviceDisconnected
            // set, so an early exit never touches the busy indicator.
            if(!CPREvalltems.Where(s=>s.IsDeviceDisconnected==true).Any())
            {
                return;
            }

            // The indicator is hidden again only after the try/catch, so a thrown exception still
            // clears it once the alert has been dispatched.
            this.busyindicator.IsVisible = true;
            //  Get the last connected CPR device
            //  and try to connect again
            var bluetoothitem = LocalStorageController.Instance.GetDORTALIODataItem().GetDataItemByName("BluetoothDeviceList");

            // Builds the name list from every stored Bluetooth entry. Entries with a null or empty
            // LastConnectedDeviceName are skipped, and duplicate names are kept.
            var deviceName = new List<string>();
            foreach(var data in bluetoothitem.Items)
            {
                var device = data.Properties.Get("LastConnectedDevice") as Plugin.BLE.Abstractions.Contracts.IDevice;
                string? devicename = data.Properties.Get("LastConnectedDeviceName") as string;
                if (!string.IsNullOrEmpty(devicename))
                {
                    deviceName.Add(devicename);
                }
            }

            // If no stored name is found, nothing is scanned or shown and the method just hides
            // the indicator.
            if (deviceName.Count > 0)
            {
                SystemMessageHelper.ToastMessage($"CPR 장치{deviceName.FirstOrDefault()}에  연결을 시도합니다.", ToastDuration.Long);
                // All stored names go to one scan. A null result counts as total failure, but a
                // non-null list, even an empty one, takes the success branch.
                var deviceList = await BluetoothDeviceServiceManager.Instance.ConnectWithScan(deviceName);
                if (deviceList != null)
                {
                    foreach (var d in deviceList)
                    {
                        // Each found device is connected in turn. A failed connect only raises a
                        // toast naming that device, and the loop carries on with the rest.
                        var ConnectResult = await BluetoothDeviceServiceManager.Instance.ConnectKnown(d);
                        if (!ConnectResult)
                        {
                            SystemMessageHelper.ToastMessage($"CPR 장치{d.Name}에  연결할수 없습니다.", ToastDuration.Long);
                        }
                    }
                    // The reconnect view is hidden whenever the scan returned a list, whatever the
                    // individual connect results were.
                    HasReconnectView = false;
                    OnPropertyChanged("HasReconnectView");
                }
                else
                {
                    // On a null scan result the reconnect view stays visible, and the toast names
                    // only the first stored device.
                    HasReconnectView = true;
                    OnPropertyChanged("HasReconnectView");
                    SystemMessageHelper.ToastMessage($"CPR 장치{deviceName.FirstOrDefault()}에  연결할수 없습니다.", ToastDuration.Long);
                }
               
            }                
          
        }
        catch (Exception ex)
        {
            // The alert is dispatched to the UI thread because the exception may surface after an
            // await on another thread.
            Dispatcher.Dispatch(async () => await DisplayAlert("Error", ex.Message, "OK"));
        }
        this.busyindicator.IsVisible = false;
    }
	//  Update CPR Eval Panel
public async Task UpdateCPREvalPanel(DataItem data)
{
    try
    {
        // Only this flag change is dispatched. Everything after it runs on the calling thread
        // without waiting for the dispatch.
        Dispatcher.Dispatch(() =>
        {
            IsCPREvalResultShow = true;
            OnPropertyChanged("IsCPREvalResultShow");
        });

        // The parser supplies both the report panel contents and the per-cycle sequence data used
        // for the timeline charts below.
        CPREvalDataItemParser parser = new CPREvalDataItemParser();
        parser.Parse(data);

        if(cprEvalReportViewPanel.IsVisible==false) 
        {
            cprEvalReportViewPanel.IsVisible = true;
        }
        cprEvalReportViewPanel.Update(parser,true);
        try
        {
            
            // Any value other than the string "Public" is used as the name. A missing property
            // therefore gives a null UserName, and "Public" gives the fixed student label.
            UserName = data.Properties.Get("EvalUserName") is not "Public" ? data.Properties.Get("EvalUserName") as string : "평가생";
            // A missing timestamp property falls back to the current UTC time. A present but
            // unparsable one throws and aborts the rest of the update.
            var lastTimestamp = data.Properties.Get("LastTimeestamp") is not null  ?  DateTime.Parse(data.Properties.Get("LastTimeestamp") as string) : DateTime.UtcNow;
            var timestamp = data.Properties.Get("Timeestamp")  is not null ? DateTime.Parse(data.Properties.Get("Timeestamp") as string ) : DateTime.UtcNow;
            TimestampString = timestamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");

            // Only the minutes and seconds parts are formatted. For example, 10:00:00 to 10:02:35
            // gives "02:35", and a span of 1:05:10 also gives "05:10".
            DurationString = (lastTimestamp - timestamp).ToString(@"mm\:ss");
            // A missing count becomes 0. A non-numeric string throws, and the inner catch then
            // returns before any notification below is raised.
            MaxCycleCount = data.Properties.Get("MaxCycleCount") is not null? int.Parse(data.Properties.Get("MaxCycleCount") as string) : 0;
            MAXARRunCount = data.Properties.Get("MAXARRunCount") is not null ? int.Parse(data.Properties.Get("MAXARRunCount") as string) :0;
            MAXCCRunCount = data.Properties.Get("MAXCCRunCount") is not null ? int.Parse(data.Properties.Get("MAXCCRunCount") as string) : 0;

            TimeChartPanelList?.Clear();
            // Builds one chart per cycle, numbered from 1. With MaxCycleCount 3, cycles 1 to 3 get
            // panels, and sequence records tagged with any other cycle number appear in none. If
            // TimeChartPanelList is null, the panels are still built but not kept.
            for (int i = 0; i < MaxCycleCount;i++)
            {
                var panel = new TimeChartPanel { Content = new Views.CPREvalTimelineChartViewPanel(), Cycle = i + 1 };
                
                TimeChartPanelList?.Add(panel);
                var dataList = new List<CPRSequenceData>();
                foreach (var s in parser.CPRSequenceDataList)
                {
                    if (s.CycleCount == i + 1)
                    {
                        dataList.Add(s);
                    }
                }
                panel.Content.Update(dataList);

                Trace.WriteLine($"TimeChartPanelList ={i}");
            }

            // HasAREval is only ever set to true here. In CC-only mode it keeps whatever value an
            // earlier call left.
            if (MAXARRunCount > 0)
            {
                // If it has AR Eval, CPR is includes AR
                HasAREval = true;
                IsCCOnlyMode = false;
            }
            else
            {
                // Otherwise it's CCOnly Mode
                IsCCOnlyMode = true;
            }

            // Each total is parsed as a double and rounded up, so "72.1" becomes 73. A missing
            // property makes Double.Parse throw, which ends the update in the inner catch.
            TotalCPRLevel = (int)Math.Ceiling(Double.Parse(data.Properties.Get("TotalCPRLevel") as string));
            TotalCCLevel =(int) Math.Ceiling(Double.Parse(data.Properties.Get("TotalCCLevel") as string)); 
            TotalCCCLevel = (int)Math.Ceiling(Double.Parse(data.Properties.Get("TotalCCCLevel") as string));
            TotalCCRLevel = (int)Math.Ceiling(Double.Parse(data.Properties.Get("TotalCCRLevel") as string));
            TotalCCILevel = (int)Math.Ceiling(Double.Parse(data.Properties.Get("TotalCCILevel") as string));
            TotalCCPLevel = (int)Math.Ceiling(Double.Parse(data.Properties.Get("TotalCCPLevel") as string));
            TotalARLevel = (int)Math.Ceiling(Double.Parse(data.Properties.Get("TotalARLevel") as string));
            TotalHOTLevel = (int)Math.Ceiling(Double.Parse(data.Properties.Get("TotalHOTLevel") as string));
            TotalCCFLevel = (int)Math.Ceiling(Double.Parse(data.Properties.Get("TotalCCFLevel") as string));
            // CC & HOT & CCF & AR
            CPResultDataList.Clear();
            // The result list is rebuilt from scratch. CC-only mode shows the four compression
            // sub-scores, and the other mode shows the CC, AR, HOT and CCF totals.
            if (IsCCOnlyMode==true)
            {
                //  깊이/ 이완/속도/ 위치
                CPResultDataList.Add(new CPRResultData
                {
                    Kind = $"압박점수",
                    Level = TotalCCCLevel
                });
                CPResultDataList.Add(new CPRResultData
                {
                    Kind = $"이완점수",
                    Level = TotalCCRLevel
                });
                CPResultDataList.Add(new CPRResultData
                {
                    Kind = $"속도점수",
                    Level = TotalCCILevel
                });
                CPResultDataList.Add(new CPRResultData
                {
                    Kind = $"자세점수",
                    Level = TotalCCPLevel
                });
            }
            else
            {
                CPResultDataList.Add(new CPRResultData
                {
                    Kind = $"가슴압박",
                    Level = TotalCCLevel
                });
                CPResultDataList.Add(new CPRResultData
                {
                    Kind = $"인공호흡",
                    Level = TotalARLevel
                });

                CPResultDataList.Add(new CPRResultData
                {
                    Kind = $"HOT",
                    Level = TotalHOTLevel
                });

                CPResultDataList.Add(new CPRResultData
                {
                    Kind = $"CCF",
                    Level = TotalCCFLevel
                });
            }
            
            
            Trace.WriteLine($"TotalCCCLevel = {TotalCCCLevel} TotalCCRLevel = {TotalCCRLevel} TotalCCILevel = {TotalCCILevel} TotalCCPLevel={TotalCCPLevel}");
            // Apply Color according to the goal
            if (TotalCPRLevel > CurrentCPREnvData.EvalPracticeLevel)
            { TotalCPRLevelColor = Colors.Green; }
            else
            { TotalCPRLevelColor = Colors.Orange; }
         
            // A score turns green only when it is strictly above EvalPracticeLevel. With a goal of
            // 80, a score of 80 is orange and 81 is green.
            if (TotalCCLevel > CurrentCPREnvData.EvalPracticeLevel)
            { TotalCCLevelColor = Colors.Green; }
            else
            { TotalCCLevelColor = Colors.Orange; }
            
            if (TotalARLevel > CurrentCPREnvData.EvalPracticeLevel)
            { TotalARLevelColor = Colors.Green; }
            else
            { TotalARLevelColor = Colors.Orange; }
            
            if (TotalHOTLevel > CurrentCPREnvData.EvalPracticeLevel)
            { TotalHOTLevelColor = Colors.Green; }
            else
            { TotalHOTLevelColor = Colors.Orange; }
            
            if (TotalCCCLevel > CurrentCPREnvData.EvalPracticeLevel)
            { TotalCCCLevelColor = Colors.Green; }
            else
            { TotalCCCLevelColor = Colors.Orange; }
            
            if (TotalCCRLevel > CurrentCPREnvData.EvalPracticeLevel)
            { TotalCCRLevelColor = Colors.Green; }
            else
            { TotalCCRLevelColor = Colors.Orange; }
            
            if (TotalCCPLevel > CurrentCPREnvData.EvalPracticeLevel)
            { TotalCCPLevelColor = Colors.Green; }
            else
            { TotalCCPLevelColor = Colors.Orange; }
            
            
            if (TotalCCILevel > CurrentCPREnvData.EvalPracticeLevel)
            { TotalCCILevelColor = Colors.Green; }
            else
            { TotalCCILevelColor = Colors.Orange; }

            // Bindings receive the new values through these name strings, which must match the
            // property names exactly. WebAppLinkUrl and MicroCodeLink are not assigned here; they
            // are notified so their bindings read them again after the update.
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
        catch (Exception e)
        {
            // Parse failures in the values above end up here. The method returns with the report
            // panel already updated but with none of the notifications above raised.
            Trace.WriteLine($"CPRComplete = {e.Message}. {e.StackTrace} {e.InnerException?.StackTrace}");
            return;
        }
        
    }
    catch (Exception ex)
    {
        // Catches failures from parsing the DataItem or updating the report panel, before any
        // scores are read.
        Trace.WriteLine($"CPRComplete = {ex.Message}. {ex.StackTrace} {ex.InnerException?.StackTrace}");
    }
}
        private async void HandleAppThemeChanged()
        {
            try
            {
                if (IsBusy)
                { return; }
            }
            catch
            {
            }
        }

public UserUseMode CurrentSettingMode { get; set; }
// The settings mode the page keeps; nothing in the program names its values yet.
public enum UserUseMode { }
}
