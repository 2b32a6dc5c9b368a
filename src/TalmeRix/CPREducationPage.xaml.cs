/*
 * Plays a CPR training video in a MediaElement and lets the user jump to chapters by tapping list
 * entries. The constructor builds the navigation command and a fixed list of MenuInfo chapters,
 * each with a start offset, then binds the page to itself. When the page appears, the player
 * source is set to a file in the cache directory, and tapping an item seeks the player to that
 * item's offset. A separate routine can fetch a YouTube video's highest-quality muxed stream,
 * write it to app data and play it, with a busy indicator shown around the work. Unloading the
 * page disconnects the player's handler.
 */
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.EventArgs;
using DravaRen.Helpers;
using Syncfusion.Maui.ListView;
using YoutubeExplode;
using YoutubeExplode.Videos.Streams;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.ComponentModel;
using System.Windows.Input;
using DravaRen;
namespace TalmeRix;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CPREducationPage : ContentPage
{
    public ICommand NavigateCommand { get; set; }
    public ICommand MDXContentItemCommand { get; set; }
    public CPREducationPage()
    {
        // A failure while building the page is not rethrown: it is traced, then shown to the user
        // as a long toast and an alert, both queued on the dispatcher.
        try
        {
            InitializeComponent();
            InitPage();
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
            Dispatcher.Dispatch(async () =>
            {
                SystemMessageHelper.ToastMessage(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace, CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                await DisplayAlert("", ex.Message + ex.InnerException?.Message + " " + ex.StackTrace, "OK");
            });
        }
    }
    private void InitPage()
    {
        // Only the "ExitPage" parameter does anything, closing this modal page; every parameter,
        // including that one, is traced, and the command can always execute.
        NavigateCommand = new Command<string>(async (param) =>
        {
            if (param == "ExitPage")
            {
                await Navigation.PopModalAsync();
            }
            Trace.WriteLine(String.Format("NavigateCommand = {0}", param));
        }, (arg) => true);

        // Entries appear in the order they are added, and each Offset is where its chapter starts
        // in the video, e.g. the third entry seeks to 280 seconds, which is 4:40.
        MenuInfos = new ObservableCollection<MenuInfo>();
        MenuInfos.Add(new MenuInfo() { ImageName = "cpr_heart.png", Name = "심페소생술목적", Description = "심페소생술 해야하나요?", Offset = TimeSpan.FromSeconds(10) });
        MenuInfos.Add(new MenuInfo() { ImageName = "cpr_heart.png", Name = "환자확인", Description = "반응확인과 도움요청하기", Offset = TimeSpan.FromSeconds(140) });
        MenuInfos.Add(new MenuInfo() { ImageName = "cpr_heart.png", Name = "심폐소생술", Description = "가슴압박하기", Offset = TimeSpan.FromSeconds(280) });
        MenuInfos.Add(new MenuInfo() { ImageName = "cpr_heart.png", Name = "심페소생술", Description = "인공호흡하기", Offset = TimeSpan.FromSeconds(420) });
        MenuInfos.Add(new MenuInfo() { ImageName = "cpr_heart.png", Name = "자동심장충격기사용법", Description = "자동심장충격기사용법의 설명", Offset = TimeSpan.FromSeconds(1220) });
        MenuInfos.Add(new MenuInfo() { ImageName = "cpr_heart.png", Name = "영아심페소생술", Description = "영아심페소생술의 설명", Offset = TimeSpan.FromSeconds(1300) });
        MenuInfos.Add(new MenuInfo() { ImageName = "cpr_heart.png", Name = "서인소아", Description = "이물질에 의한 기도폐쇠", Offset = TimeSpan.FromSeconds(1330) });
        // Set after MenuInfos is filled so that XAML bindings to NavigateCommand and MenuInfos
        // resolve against this page and see the complete list.
        this.BindingContext = this;
        (NavigateCommand as Command).ChangeCanExecute();
    }
    public ObservableCollection<MenuInfo> MenuInfos { get; set; }
    /// <summary>
    /// Name, Description and ImageName raise PropertyChanged when set, so bound list rows refresh;
    /// setting Offset raises nothing.
    /// </summary>
    public class MenuInfo : INotifyPropertyChanged
    {
        private string imageName;
        private string name;
        private string desc;
        public TimeSpan Offset { get; set; }
        public string Name { get => name; set { name = value; OnPropertyChanged("Name"); } }
        public string Description { get => desc; set { desc = value; OnPropertyChanged(nameof(Description)); } }
        public string ImageName { get => imageName; set { imageName = value; OnPropertyChanged(nameof(ImageName)); } }
        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The source is assigned through the dispatcher, and any exception from it is swallowed.
        Dispatcher.Dispatch(async () =>
        {
            try
            {
                mediaElement.Source = MediaSource.FromFile(Path.Combine(FileSystem.CacheDirectory, "a.mpg"));
            }
            catch (Exception ex)
            {
            }
        });
    }
    protected override async void OnDisappearing()
    {
        base.OnDisappearing();
    }
    private  void ContentPage_Unloaded(object sender, EventArgs e)
    {
        try
        {
            // Releases the platform player behind the MediaElement when the page unloads; errors
            // here are ignored.
            mediaElement?.Handler?.DisconnectHandler();
        }
        catch { }
    }
    private const string _videofile = "cpredivideofile.mp4";
    /// <summary>
    /// Resolves the video at url, picks a stream, then on the dispatcher writes it to _videofile in
    /// app data and plays it if the file exists.
    /// </summary>
    private async Task LoadVideo(string url)
    {
        try
        {
        Dispatcher.Dispatch(() =>
        {
            busyindicator.IsRunning = true;
        });
        var youtube = new YoutubeClient();

        var video = await youtube.Videos.GetAsync(url);
        string title = video.Title;
        string author = video.Author.Title;
        TimeSpan? duration = video.Duration;

        Trace.WriteLine("Title = " + title);


        var streamManifest = await youtube.Videos.Streams.GetManifestAsync(url);
        // A muxed stream carries audio and video together; when none is found, nothing is played.
        var streamInfo = streamManifest.GetMuxedStreams()
         .GetWithHighestVideoQuality();

        if (streamInfo is not null)
        {
            var stream = await youtube.Videos.Streams.GetAsync(streamInfo);

            Dispatcher.Dispatch(async () =>
            {
                try
                {
                string vf = Path.Combine(FileSystem.AppDataDirectory, _videofile);
                await LoadStreamAsync(stream, vf);
                Trace.WriteLine("streamInfo.Url = " + streamInfo.Url);
                if (File.Exists(vf))
                {
                    mediaElement.Source = MediaSource.FromFile(vf);
                    mediaElement.Play();
                }
                (NavigateCommand as Command).ChangeCanExecute();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("streamInfo.Url = " + ex.Message);
                }
            });
        }
        }
        catch (Exception ex)
        {
            Trace.WriteLine("streamInfo.Url = " + ex.Message);
        }
        // Outside the try block, so the busy indicator is cleared after both success and failure.
        Dispatcher.Dispatch(() =>
        {
            busyindicator.IsRunning = false;
        });
    }
    private async Task<string> LoadStreamAsync(Stream stream, string newFile)
    {

        using (FileStream newStream = File.OpenWrite(newFile))
        {
            // Rewinds to the start so the whole stream is copied; this requires a seekable stream.
            stream.Position = 0;
            await stream.CopyToAsync(newStream);
            await newStream.FlushAsync();
        }

        return newFile;
    }

    private void ItemsListView_SelectionChanged(object? sender, ItemSelectionChangedEventArgs e)
    {
    }

    /// <summary>
    /// Tapping a chapter seeks the player to its Offset on the main thread; items that are not
    /// MenuInfo are ignored, and seek errors are swallowed.
    /// </summary>
    private void ItemsListView_ItemTapped(object? sender, Syncfusion.Maui.ListView.ItemTappedEventArgs e)
    {
        if (e.DataItem is MenuInfo selected)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    mediaElement.SeekTo(selected.Offset);
                }
                catch { }
            });

        }
    }
}
