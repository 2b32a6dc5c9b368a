/*
 * Keeps a recorded CPR evaluation video in step with its stored data items and handles the page's
 * button commands. Each position handler reads the media element's position, asks
 * GetOffsetDataItem for the item matching it against the recording start date, and calls
 * UpdateCPRData on the UI thread when the matched item's Guid changes. The matched item is kept in
 * _currentOffsetDataItem between calls, so each call compares against the previous one.
 * none_progress_loop also refreshes EvalCurrent and the minute:second timestamp. CommandClick
 * switches on a command string to close the page, start or stop playback with its timer, or upload
 * the video and open the share sheet.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Plugin.BLE.Abstractions.Contracts;
using Syncfusion.Maui.Charts;
using Syncfusion.Maui.DataForm;
using Microsoft.Maui.Graphics;
using TalmeRix;
using TalmeRix.AXIUI.AXIUIComponents;
using TalmeRix.CloudServices;
using TalmeRix.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using DravaRen.Data;
using DravaRen.Helpers;
using Newtonsoft.Json;
using Syncfusion.Maui.Popup;
using RGPopup.Maui.Pages;

namespace TalmeRix;

public partial class CPREvalPersonalSimulatorPage : ContentPage
{
    /// <summary>
    /// Contains no await, so it runs synchronously. Exceptions are caught and traced so none escape
    /// the async void method. Times are parsed as stored; missing values fall back to
    /// DateTime.UtcNow rather than local time.
    /// </summary>
    async void progress_loop()
    {
        try
        {
            // Without "EvalVideoRecordDate", offsets are measured from the moment of this call.
            DateTime recorddata = _data.Properties.Get("EvalVideoRecordDate") != null ? DateTime.Parse(_data.Properties.Get("EvalVideoRecordDate") as string) : DateTime.UtcNow;

            if (_currentOffsetDataItem != null)
            {
                DateTime currentdata = _currentOffsetDataItem.Properties.Get("Timeestamp") != null ? DateTime.Parse(_currentOffsetDataItem.Properties.Get("Timeestamp") as string) : DateTime.UtcNow;
                // The current item's timestamp is passed as the third argument.
                DataItem newOffsetitem = GetOffsetDataItem(recorddata, this.mediaElement.Position, currentdata);
                if (newOffsetitem != null && _currentOffsetDataItem != null)
                {
                    if (newOffsetitem.Guid != _currentOffsetDataItem.Guid)
                    {
                        Trace.WriteLine($"Change CPRRunCount = {_currentOffsetDataItem.Properties.Get("CPRRunCount") as string} {newOffsetitem.Guid} {currentdata.ToLocalTime().ToLongTimeString()}");
                        // The queued lambda reads the _currentOffsetDataItem field when it runs,
                        // not when it is queued, and the field is reassigned just below.
                        this.Dispatcher.Dispatch(()=>
                        {
                            UpdateCPRData(_currentOffsetDataItem);
                        });
                        
                    }
                    _currentOffsetDataItem = newOffsetitem;
                }
                else
                {
                    // A null result clears the current item, so the next call takes the
                    // first-match branch again.
                    _currentOffsetDataItem = newOffsetitem;
                }
            }
            else
            {
                // With no current item, the recording date serves as both start and reference
                // time.
                DataItem newOffsetitem = GetOffsetDataItem(recorddata, this.mediaElement.Position, recorddata);
                _currentOffsetDataItem = newOffsetitem;
                DateTime datastarttime;
                if (_currentOffsetDataItem != null)
                {
                    datastarttime = _currentOffsetDataItem.Properties.Get("Timeestamp") != null ? DateTime.Parse(_currentOffsetDataItem.Properties.Get("Timeestamp") as string) : DateTime.UtcNow;
                    Trace.WriteLine($"Start CPRRunCount = {_currentOffsetDataItem.Properties.Get("CPRRunCount") as string} {newOffsetitem.Guid} {datastarttime.ToLocalTime().ToLongTimeString()}");
                    this.Dispatcher.Dispatch(()=>
                    {
                        UpdateCPRData(_currentOffsetDataItem);
                    });
                }
            }

        }
        catch(Exception ex)
        {
            Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
        }

    }
    /// <summary>
    /// Works like progress_loop but converts times to local and also updates EvalCurrent, TimeStamp
    /// and CurrentPos on every call.
    /// </summary>
    async void none_progress_loop()
    {
        try
        {
            DateTime recorddata = _data.Properties.Get("EvalVideoRecordDate") != null ? DateTime.Parse(_data.Properties.Get("EvalVideoRecordDate") as string).ToLocalTime() : DateTime.Now;
            if (_currentOffsetDataItem != null)
            {
                DateTime datastarttime = _currentOffsetDataItem.Properties.Get("Timeestamp") != null ? DateTime.Parse(_currentOffsetDataItem.Properties.Get("Timeestamp") as string).ToLocalTime() : DateTime.Now;
                DataItem newOffsetitem = GetOffsetDataItem(recorddata, this.mediaElement.Position, datastarttime);
                // A null result here leaves the current item unchanged.
                if (newOffsetitem != null && _currentOffsetDataItem != null)
                {
                    if(newOffsetitem.Guid != _currentOffsetDataItem.Guid)
                    {
                        Trace.WriteLine($"Change CPRRunCount = {_currentOffsetDataItem.Properties.Get("CPRRunCount") as string} {newOffsetitem.Guid} {datastarttime.ToLocalTime().ToLongTimeString()}");
                        // The new item is stored before dispatching, so the main-thread lambda
                        // works on it.
                        _currentOffsetDataItem = newOffsetitem;
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            DateTime itemtime = _currentOffsetDataItem.Properties.Get("Timeestamp") != null ? DateTime.Parse(_currentOffsetDataItem.Properties.Get("Timeestamp") as string).ToLocalTime() : DateTime.Now;
                            // Seconds from recording start to the item, e.g. item at 10:00:30 and
                            // recording at 10:00:00 gives 30.
                            EvalCurrent = (itemtime - recorddata).TotalSeconds;
                            this.OnPropertyChanged(nameof(EvalCurrent));
                            UpdateCPRData(_currentOffsetDataItem);
                        });
                    }
                    else
                        _currentOffsetDataItem = newOffsetitem;
                }
                
            }
            else
            {
                // The overload without a reference time is used for the first match.
                DataItem newOffsetitem = GetOffsetDataItem(recorddata, this.mediaElement.Position);
                _currentOffsetDataItem = newOffsetitem;
                DateTime datastarttime;
                if(_currentOffsetDataItem != null)
                {
                    datastarttime = _currentOffsetDataItem.Properties.Get("Timeestamp") != null ? DateTime.Parse(_currentOffsetDataItem.Properties.Get("Timeestamp") as string).ToLocalTime() : DateTime.Now;
                    Trace.WriteLine($"Start CPRRunCount = {_currentOffsetDataItem.Properties.Get("CPRRunCount") as string} {newOffsetitem.Guid} {datastarttime.ToLocalTime().ToLongTimeString()}");
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        DateTime itemtime = _currentOffsetDataItem.Properties.Get("Timeestamp") != null ? DateTime.Parse(_currentOffsetDataItem.Properties.Get("Timeestamp") as string).ToLocalTime() : DateTime.Now;
                        EvalCurrent = (itemtime - recorddata).TotalSeconds;
                        this.OnPropertyChanged(nameof(EvalCurrent));
                        UpdateCPRData(_currentOffsetDataItem);
                    });
                }
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
        }

        // Runs even after a caught exception. For example, a position of 125 s gives 125 / 60 = 2
        // and 125 % 60 = 5, shown as "02 : 05".
        timecounter++;
        int positionSeconds = (int)mediaElement.Position.TotalSeconds;
        TimeStamp = $"{positionSeconds / 60:D2} : {positionSeconds % 60:D2}";
        this.CurrentPos = positionSeconds;
        OnPropertyChanged(nameof(TimeStamp));
        OnPropertyChanged(nameof(CurrentPos));
    }

    /// <summary>
    /// Setting ErrorKind or ErrorCount raises no notification by itself; call Update afterwards so
    /// bindings refresh both.
    /// </summary>
    public class CPRErrorData: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
     
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the handler first keeps a subscriber that leaves between the null check and
            // the call from causing a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        public void Update()
        {
            OnPropertyChanged(nameof(ErrorKind));
            OnPropertyChanged(nameof(ErrorCount));
        }

        public string ErrorKind { get; set; }
        public double ErrorCount { get; set; }
    }

    /// <summary>
    /// Every command, recognised or not, is traced after it is handled.
    /// </summary>
    private async Task CommandClick(string param)
    {
        switch (param)
        {
            case "ExitPage":
                await this.Navigation.PopModalAsync();
                break;
            case "ExitShareContentMode":
                shareContentView.IsVisible = false;
                break;
            case "StartSimulator":
                // Order matters: the evaluation is initialised before the timer starts, and the
                // video is rewound before play so data matching starts at zero.
                this.InitCPREval();
                this.timerTimElpased.Start();
                mediaElement.SeekTo(TimeSpan.Zero);
                mediaElement.Play();
                RunCPRPlay.IsVisible = false;
                StopCPRPlay.IsVisible = true;
                break;
            case "StopSimulator":
                // The timer stops before the media so no further ticks read a stopped player.
                this.timerTimElpased.Stop();
                mediaElement.Stop();
                RunCPRPlay.IsVisible = true;
                StopCPRPlay.IsVisible = false;
                break;
            case "ShareData":
                // Only full Internet access is accepted; any other state shows the alert instead.
                if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                {
                    uploadprogGrid.IsVisible = true;
                    string filename = _data.Properties.Get("EvalVideoFile") as string;
                    // The video is looked up by name in the app cache directory. If the name is
                    // empty or the file is absent, nothing is uploaded or shared, and the progress
                    // grid is simply hidden again.
                    if (!string.IsNullOrEmpty(filename) && File.Exists(Path.Combine(FileSystem.CacheDirectory, filename)))
                    {
                        string fullpath = Path.Combine(FileSystem.CacheDirectory, filename);
                        FileInfo finfo = new FileInfo(fullpath);
                        var length = finfo.Length;
                        // Progress<T> runs this callback on the synchronization context captured
                        // when it is created, so the labels are updated there.
                        var progress = new Progress<long>((finishedBytes) =>
                        {
                            Trace.WriteLine($"finishedBytes = {finishedBytes}");
                            progMsg.Text = FileSizeFormat.ByteSize(finishedBytes) + " / " + FileSizeFormat.ByteSize(length) + " 전숭중...";
                            // Percentage done, multiplied in long arithmetic before integer
                            // division, e.g. 512000 of 2048000 bytes gives 25.
                            uploadProg.Progress = finishedBytes * 100L / length;
                        });
                        // The share link is built only after the upload finishes.
                        await CloudServices.AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(fullpath, filename, axicprdatacontainer, progress);
                        Trace.WriteLine($"length ={length}");
                        // A null _entity leaves the rowkey value empty.
                        ShareUrl = $"http://www.share-portal.example/ishare?guid={_data.Guid}&rowkey={_entity?.RowKey}";

                        // Opens the platform share sheet with the link.
                        await Share.Default.RequestAsync(new ShareTextRequest
                        {
                            Uri = ShareUrl,
                            Title = "CPR 평가 데이터 공유하기"
                        });
                    }
                    // Also reached when no file was found, hiding the progress grid shown above.
                    uploadprogGrid.IsVisible = false;
                }
                else
                {
                    await this.DisplayAlert("인터넷 연결확인", "이 기능은 인터넷이 연결된 상태에서 가능합니다. 인터넷연결을 확인하세요", "확인");
                }
                break;
            default:
                break;
        }
        Trace.WriteLine($"NavigateCommand = {param}");
    }

}
