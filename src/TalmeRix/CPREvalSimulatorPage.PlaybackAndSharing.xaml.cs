/*
 * Keeps the CPR data on screen in step with a recorded evaluation video, and shares that
 * recording. Two position handlers read the stored record start date and the current item's
 * timestamp, then call GetOffsetDataItem with mediaElement.Position. They replace
 * _currentOffsetDataItem and push UpdateCPRData onto the UI thread only when the returned item's
 * Guid differs from the current one. ExecuteNavigateCommand turns string commands into page
 * actions: closing, hiding the share view, starting or stopping playback with the tick timer, and
 * sharing, which finds the cloud entity, uploads the video if needed and builds the share link.
 */
using TalmeRix.CloudServices;
using TalmeRix.Helpers;
using TalmeRix.TableDataEntity.Specific;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

using DravaRen.Data;
using DravaRen.Helpers;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace TalmeRix;

public partial class CPREvalSimulatorPage : ContentPage
{
    /// <summary>
    /// Lazy defers building the page until Value is first read, and its default mode runs the
    /// factory only once even when several threads read it.
    /// </summary>
    private static readonly Lazy<CPREvalSimulatorPage> instanceHolder
        = new Lazy<CPREvalSimulatorPage>(() => new CPREvalSimulatorPage());

    /// <summary>
    /// Both counter handlers re-render whatever item is already selected, without looking it up
    /// again from the video position.
    /// </summary>
    private void OnCounterClicked()
    {
        UpdateCPRData(_currentOffsetDataItem);
    }
    private void OnCounterClicked2()
    {
        UpdateCPRData(_currentOffsetDataItem);
    }

    /// <summary>
    /// This handler works in UTC, while OncheckTime works in local time. It never awaits, so every
    /// failure is handled by its own catch block.
    /// </summary>
    private async void OnStartMediaElementPositionChangred(object sender, EventArgs e)
    {
        try
        {
            var recorddata = System.DateTime.UtcNow;
            // With no stored record date the base is the current moment, so the position offset is
            // measured from now.
            if (_data.Properties.Get("EvalVideoRecordDate") != null)
            {
                recorddata = DateTime.Parse((string)_data.Properties.Get("EvalVideoRecordDate"));
               
            }

            if (_currentOffsetDataItem != null)
            {
                var currentTimestamp = System.DateTime.UtcNow;
                // The property key is spelled "Timeestamp" and must match the key the items were
                // stored with, or the handler falls back to the current time.
                if (_currentOffsetDataItem.Properties.Get("Timeestamp") != null)
                {
                    currentTimestamp = DateTime.Parse((string)_currentOffsetDataItem.Properties.Get("Timeestamp"));
                }
                var tmps = GetOffsetDataItem(recorddata, this.mediaElement.Position, currentTimestamp);

                if (tmps != null && _currentOffsetDataItem != null)
                {
                    // For the same Guid only the reference is swapped, so repeated position events
                    // inside one item cause no redraw.
                    if (tmps.Guid == _currentOffsetDataItem.Guid)
                    {
                        _currentOffsetDataItem = tmps; //동일
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine($"Change CPRRunCount = {_currentOffsetDataItem.Properties.Get("CPRRunCount") as string} {tmps.Guid} " +
                            $"{currentTimestamp.ToLocalTime().ToLongTimeString()}");
                        _currentOffsetDataItem = tmps;  //다른 아이템
                        // The lambda reads the field when it runs, not when it is queued, so if a
                        // later event replaces the item first, the newer item is rendered.
                        Dispatcher.Dispatch(() =>
                        {
                            UpdateCPRData(_currentOffsetDataItem);
                        });
                    }
                }
                else
                {
                    // A null result clears the current item, so the next event takes the start
                    // branch below and searches again from the record date.
                    _currentOffsetDataItem = tmps;
                }
            }
            else
            {
                // With no current item, the record date stands in for the item timestamp as the
                // third argument.
                var tmp = GetOffsetDataItem(recorddata, this.mediaElement.Position, recorddata);
                _currentOffsetDataItem = tmp;   //테이터가 없을때
                if (_currentOffsetDataItem != null)
                {

                    var currentTimestamp = System.DateTime.UtcNow;
                    if (_currentOffsetDataItem.Properties.Get("Timeestamp") != null)
                    {
                        currentTimestamp = DateTime.Parse((string)_currentOffsetDataItem.Properties.Get("Timeestamp"));
                    }

                    System.Diagnostics.Trace.WriteLine($"Start CPRRunCount = {_currentOffsetDataItem.Properties.Get("CPRRunCount") as string} {tmp.Guid} " +
                        $"{currentTimestamp.ToLocalTime().ToLongTimeString()}");

                    Dispatcher.Dispatch(() =>
                    {
                        UpdateCPRData(_currentOffsetDataItem);
                    });
                }
            }
        }
        catch (Exception ex)
        {
            // A malformed date string makes DateTime.Parse throw. That error is logged here and
            // swallowed, and _currentOffsetDataItem keeps whatever value it had before the throw.
            System.Diagnostics.Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
        }

    }

    /// <summary>
    /// The setters raise nothing, so after changing ErrorKind or ErrorCount a caller must call
    /// Update before bound views refresh.
    /// </summary>
    public class CPRErrorData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {

            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string ErrorKind { get; set; }
        public double ErrorCount { get; set; }

        public void Update()
        {
            OnPropertyChanged("ErrorKind");
            OnPropertyChanged("ErrorCount");
        }
    }

    /// <summary>
    /// This is the timer tick started by StartSimulator. Besides choosing the item, it updates
    /// EvalCurrent, the mm : ss clock and CurrentPos.
    /// </summary>
    private async void OncheckTime(object sender, EventArgs e)
    {
        try
        {

            var recorddata = System.DateTime.Now;
            if (_data.Properties.Get("EvalVideoRecordDate") != null)
            {
                // Both the record date and the item timestamps are converted to local time, so the
                // subtraction for EvalCurrent compares like with like.
                recorddata = DateTime.Parse((string)_data.Properties.Get("EvalVideoRecordDate")).ToLocalTime();
            }

            if (_currentOffsetDataItem != null)
            {
                var currentTimestamp = System.DateTime.Now;
                if (_currentOffsetDataItem.Properties.Get("Timeestamp") != null)
                {
                    currentTimestamp = DateTime.Parse((string)_currentOffsetDataItem.Properties.Get("Timeestamp")).ToLocalTime();
                }
                var tmps = GetOffsetDataItem(recorddata, this.mediaElement.Position, currentTimestamp);

                // Unlike the UTC handler, a null result here keeps the current item instead of
                // clearing it.
                if (tmps != null && _currentOffsetDataItem != null)
                {
                    if (tmps.Guid == _currentOffsetDataItem.Guid)
                    {
                        _currentOffsetDataItem = tmps; //동일
                    }
                    else
                    {
                        
                        System.Diagnostics.Trace.WriteLine($"Change CPRRunCount = {_currentOffsetDataItem.Properties.Get("CPRRunCount") as string} {tmps.Guid} " +
                            $"{currentTimestamp.ToLocalTime().ToLongTimeString()}");
                        _currentOffsetDataItem = tmps;  //다른 아이템
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            DateTime lcldata = System.DateTime.Now;
                            if (_currentOffsetDataItem.Properties.Get("Timeestamp") != null)
                            {
                                lcldata = DateTime.Parse((string)_currentOffsetDataItem.Properties.Get("Timeestamp")).ToLocalTime();
                            }
                            // For example, a record date of 10:00:00 and an item timestamp of
                            // 10:00:42 give EvalCurrent = 42.
                            EvalCurrent = (lcldata - recorddata).TotalSeconds;
                            OnPropertyChanged(nameof(EvalCurrent));
                            UpdateCPRData(_currentOffsetDataItem);
                        });

                    }
                }
            }
            else
            {
                // This call uses the two-argument overload, because there is no current item
                // timestamp to pass.
                var tmp = GetOffsetDataItem(recorddata, this.mediaElement.Position);
                _currentOffsetDataItem = tmp; //테이터라 없을때
                if (_currentOffsetDataItem != null)
                {
                    var currentTimestamp = System.DateTime.Now;
                    if (_currentOffsetDataItem.Properties.Get("Timeestamp") != null)
                    {
                        currentTimestamp = DateTime.Parse((string)_currentOffsetDataItem.Properties.Get("Timeestamp")).ToLocalTime();
                    }

                    System.Diagnostics.Trace.WriteLine($"Start CPRRunCount = {_currentOffsetDataItem.Properties.Get("CPRRunCount") as string} {tmp.Guid} " +
                        $"{currentTimestamp.ToLocalTime().ToLongTimeString()}");

                    Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        DateTime lcldata = System.DateTime.Now;
                        if (_currentOffsetDataItem.Properties.Get("Timeestamp") != null)
                        {
                            lcldata = DateTime.Parse((string)_currentOffsetDataItem.Properties.Get("Timeestamp")).ToLocalTime();
                        }
                        EvalCurrent = (lcldata - recorddata).TotalSeconds;
                        OnPropertyChanged(nameof(EvalCurrent));
                        UpdateCPRData(_currentOffsetDataItem);
                       
                    });

                }
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
        }


        // These lines sit outside the try block, so the clock and counter still advance on ticks
        // where the lookup threw.
        this.timecounter += 1;
        // The integer minutes and seconds are taken from TotalSeconds. For a position of 125.7 s,
        // (int)125 gives 125 / 60 = 2 and 125 % 60 = 5, shown as "02 : 05".
        this.TimeStamp = $"{(int)this.mediaElement.Position.TotalSeconds / 60:D2} : {(int)this.mediaElement.Position.TotalSeconds % 60:D2}";
        // Seconds is only the seconds component (0 to 59), so 125.7 s gives 5, not 125.
        this.CurrentPos = this.mediaElement.Position.Seconds;

        OnPropertyChanged(nameof(TimeStamp));
        OnPropertyChanged(nameof(CurrentPos));
    }

    /// <summary>
    /// Any param that matches no branch does nothing except write the trace line at the end.
    /// </summary>
    async void ExecuteNavigateCommand(string param)
    {
        if (param == "ExitPage")
        {
            await Navigation.PopModalAsync();
        }
        else if (param == "ExitShareContentMode")
        {
            shareContentView.IsVisible = false;
        }
        else if (param == "StartSimulator")
        {
            // InitCPREval runs before the timer starts and the video rewinds, so the first tick
            // works on freshly set-up state.
            InitCPREval();
            this.timerTimElpased.Start();
            this.mediaElement.SeekTo(System.TimeSpan.Zero);
            this.mediaElement.Play();
            RunCPRPlay.IsVisible = false;
            StopCPRPlay.IsVisible = true;
        }
        else if (param == "StopSimulator")
        {
            this.timerTimElpased.Stop();
            this.mediaElement.Stop();
            RunCPRPlay.IsVisible = true;
            StopCPRPlay.IsVisible = false;
        }
        else if (param == "ShareData")
        {
            // Sharing needs Internet access. Without it, only the alert below is shown.
            if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                uploadprogGrid.IsVisible = true;
                // Once a lookup succeeds, _entity is cached, and later shares skip the cloud
                // query.
                if (_entity == null)
                {
                    _entity = await AICPRCloudServiceManagerV2.Instance.GetAICPRDataItemEntityByDataGuidAsync(this.Data.Guid);
                    if (_entity == null)
                    {
                        uploadprogGrid.IsVisible = false;
                        await DisplayAlert("확인", "AI CPR Platform 에 저장된 데이터가 존재하지 않습니다.", "확인");
                    }
                }

                if (_entity != null)
                {
                    string playvideopath = _data.Properties.Get("EvalVideoFile") as string;
                    // The video name is relative to the cache directory. An upload happens only
                    // when the file exists locally and the blob is not already in the container;
                    // otherwise the link is still built.
                    if (!string.IsNullOrEmpty(playvideopath) && System.IO.File.Exists(Path.Combine(FileSystem.CacheDirectory, playvideopath)))
                    {
                        
                        if (await AICPRCloudServiceManagerV2.Instance.IsBolbExistsAsync(playvideopath, axicprdatacontainer) == false)
                        {
                            string blobpath = Path.Combine(FileSystem.CacheDirectory, playvideopath);
                            long length = new System.IO.FileInfo(blobpath).Length;
                            await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(blobpath, btypePath: playvideopath, 
                                containername: axicprdatacontainer, new Progress<long>((finishedBytes) => 
                            {
                                Trace.WriteLine($"finishedBytes = {finishedBytes}");
                                progMsg.Text = FileSizeFormat.ByteSize(finishedBytes) + " / " + FileSizeFormat.ByteSize(length) + " 전숭중...";
                                // The percentage is computed in long arithmetic before the cast.
                                // For 512 of 2048 bytes, 51200 / 2048 gives 25.
                                uploadProg.Progress = (double)((finishedBytes * 100) / length);
                            }));

                            System.Diagnostics.Trace.WriteLine($"length ={length}");
                        }
                    }

                    // "CPRDataP400" selects one link form. Every other Name, including "CPRData",
                    // gets the default form.
                    switch (Data.Name)
                    {
                        case "CPRDataP400":
                        ShareUrl = $"http://www.cprshare.example/ishareadv?guid={_data.Guid}&rowkey={_entity?.RowKey}";
                        break;
                        case "CPRData":
                        default:
                        ShareUrl = $"http://www.cprshare.example/ishare?guid={_data.Guid}&rowkey={_entity?.RowKey}";
                        break;
                    }
                    MicroCodeLink = $"{_entity?.MicroCodeLink}";
                    OnPropertyChanged(nameof(ShareUrl));
                    OnPropertyChanged(nameof(MicroCodeLink));

                    AudioHelper.Instance.PlayAudio("snsqrlink.mp3");
                    shareContentView.IsVisible = true;
                }
                // The progress grid is hidden whether or not an entity was found.
                uploadprogGrid.IsVisible = false;
            }
            else
            {
                await DisplayAlert("인터넷 연결확인", "이 기능은 인터넷이 연결된 상태에서 가능합니다. 인터넷연결을 확인하세요", "확인");
            }
        }

        System.Diagnostics.Trace.WriteLine($"NavigateCommand = {param}");
    }
}
