/*
 * Shows a web address inside a WebView on one shared page, with string-keyed commands to open the
 * drawer, close the page, move back or forward and reload. Callers get the page through Instance
 * and call SetParam before it appears. OnAppearing then loads that address once. BindingContext is
 * the page itself, so the XAML binds to NavigateCommand. Back and forward enablement is rechecked
 * after every completed navigation.
 */
using System;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
namespace TalmeRix
{
    /// <summary>
    /// 웹뷰 표시 Page
    /// </summary>
    public partial class WebViewPage : ContentPage
    {
        private string _url;
        private bool _isDataLoaded;

        /// <summary>
        /// Lazy builds the page on first access to Instance, so every later access reuses the same
        /// page, its WebView and its history.
        /// </summary>
        private static readonly Lazy<WebViewPage> instanceHolder = new Lazy<WebViewPage>(() => new WebViewPage());

        /// <summary>
        /// web page를 출력하기 위한 시작 Page
        /// </summary>
        public static WebViewPage Instance => instanceHolder.Value;

        /// <summary>
        /// Clearing the flag makes the next OnAppearing load this url; without it, a reused
        /// Instance would keep showing the previous address.
        /// </summary>
        public void SetParam(string url)
        {
            _isDataLoaded = false;
            _url = url;
        }

        /// <summary>
        /// 생성자
        /// </summary>
        public WebViewPage()
        {
            InitializeComponent();

            InitPage();
        }

        /// <summary>
        /// Web UI 초기화
        /// </summary>
        public ICommand NavigateCommand { get; set; }
        private void InitPage()
        {
            NavigateCommand = new Command<string>(async (param) =>
            {
                // An unknown parameter runs no case and only writes the trace line.
                switch (param)
                {
                    case "GoMenu":
                        navigationDrawer.IsOpen = true;
                        break;
                    case "ExitPage":
                        await Navigation.PopModalAsync(); // Modal 페이지 닫기
                        break;
                    case "Gobackpage":
                        if(webview.CanGoBack)
                        {
                            webview.GoBack();
                        }
                        break;
                    case "Refreshpage":
                        {
                            webview?.Reload();
                        }
                        break;
                    case "Goforwardpage":
                        if (webview.CanGoForward)
                        {
                            webview.GoForward();
                        }
                        break;
                }
                System.Diagnostics.Trace.WriteLine($"NavigateCommand = {param}");
            },
            (arg) =>
            {
                // Back and forward follow the WebView history; every other parameter, including
                // ExitPage, is always enabled.
                switch (arg)
                {
                    case "Gobackpage":
                        return webview.CanGoBack;
                    case "Goforwardpage":
                        return webview.CanGoForward;
                    case "ExitPage":
                        return true;
                    default:
                        return true;
                }
            });

            // Data Binding Context 설정
            BindingContext = this;

            // Makes bound controls query canExecute once after setup, before any navigation has
            // happened.
            if (NavigateCommand is Command)
                ((Command)NavigateCommand).ChangeCanExecute();

            // 페이지 이동 시 뒤로/앞으로 버튼 상태 갱신
            webview.Navigated += (s, e) => (NavigateCommand as Command)?.ChangeCanExecute();
        }

        /// <summary>
        /// 페이지가 보일때 처리.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Setting the flag before loading means later appearances do not reload; only a new
            // SetParam call does.
            if (!_isDataLoaded)
            {
                _isDataLoaded = true;
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // SetParam must be called first, because a null url makes the Uri constructor
                    // throw.
                    webview.Source = new Uri(_url, UriKind.RelativeOrAbsolute);
                });
            }
        }

        /// <summary>
        /// 페이지 벗어남
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
