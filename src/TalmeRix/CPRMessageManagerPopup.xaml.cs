/*
 * Runs the certificate flow of a kiosk popup. A print command speaks an announcement and counts
 * down. The camera then takes a snapshot, which becomes a one-page PDF with the participant's
 * name, course, date and photo, and an external printing tool is started on that PDF. If a phone
 * number was entered, the photo is uploaded and an SMS with a certificate link is sent before the
 * popup closes itself with a true result. The UI reads IsPrinting, CaptureReadyTime, CameraInfo
 * and the commands through a binding context set to the popup itself. A one-shot timer closes the
 * popup after 150 seconds whatever the state, and the camera preview starts only once the camera
 * view reports its devices.
 */
using System.Diagnostics;
using System.Windows.Input;
using TalmeRix.CloudServices;
using Camera.MAUI;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Dispatching;
using SkiaSharp;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using static TalmeRix.CloudServices.AICPRCloudServiceManagerV2;

namespace TalmeRix;

public partial class CPRCofCManagerPopup : Popup, IDisposable
    {

        /// <summary>
        /// Releases the camera and microphone selection, forces the camera view's handler to be
        /// disposed, and stops the idle timer so a pending tick can no longer close the popup.
        /// Nothing in this class calls it on close, so the owner has to call it.
        /// </summary>
        public void Dispose()
        {
            // 명시적으로 CameraView 리소스 정리 
            cameraView.Camera = null;
            cameraView.Microphone = null;

            cameraView.ForceDisposeHandler();

            _reservationTimer?.Stop();
            _reservationTimer = null;
            GC.Collect();
        }
        /// <summary>
        /// Idle-close timer. It is created once per instance in the constructor, and its single
        /// tick closes the popup with a false result even if printing is still in progress.
        /// </summary>
        IDispatcherTimer _reservationTimer;
    TalmeRixKioskPublicModePage.CPREvalPanel _panel;
        public CPRCofCManagerPopup(TalmeRixKioskPublicModePage.CPREvalPanel panel)
        {
           
            InitializeComponent();

            _panel = panel;
            this.InitPage();

            this.Closed += this.Popup_Closed;
            this.Opened += this.Popup_Opened;
            if (_reservationTimer == null)
            {
                _reservationTimer = this.Dispatcher.CreateTimer();
                // With IsRepeating false, the popup closes 150 seconds after construction unless
                // the timer is stopped first.
                _reservationTimer.Interval = TimeSpan.FromSeconds(150);
                _reservationTimer.IsRepeating = false;
                _reservationTimer.Tick += (s, e) =>
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        // The token only limits how long the close waits, to 5 seconds; it does
                        // not cancel anything else.
                        var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                        await this.CloseAsync(false, cancellationTokenSource.Token);
                    });
                };
            }
            // The timer starts here rather than in Popup_Opened, so the 150 seconds also count any
            // time spent before the popup is shown.
            _reservationTimer.Start();

            // Camera selection and preview start are deferred until the view has enumerated its
            // devices; see CameraView_CamerasLoaded.
            cameraView.CamerasLoaded += CameraView_CamerasLoaded;

        }



        public ICommand NavigateCommand { get; set; }

        public ICommand MDXContentItemCommand { get; set; }
        /// <summary>
        /// Builds both commands, points bindings at this instance and registers the message
        /// handler. The XAML must already be loaded, because the command bodies use named controls.
        /// </summary>
        void InitPage()
        {

            // The string parameter comes from the XAML bindings. Cancel and ExitPage close with
            // false, while Save and a finished print close with true, so the caller can tell the
            // outcomes apart.
            NavigateCommand = new Command<string>(async (param) =>
            {
                switch (param)
                {
                    case "Cancel":
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                            await this.CloseAsync(false, cancellationTokenSource.Token);
                        });
                        break;
                    case "PrintAndSendCPRCofC":

                        // Ignores repeated taps while the countdown runs (IsPrinting) or while
                        // printing or uploading shows the busy indicator.
                        if(this.IsPrinting || busyindicator.IsVisible)
                        {
                            break;
                        }
                        // The print button stays hidden until Async_AfterPrint shows it again.
                        printCofC.IsVisible = false;

                        this.Dispatcher.Dispatch(async () =>
                        {
                            IsPrinting = true;
                            OnPropertyChanged(nameof(IsPrinting));
                            // Three-second countdown. The spoken message is built after this
                            // assignment, so it announces 3 seconds.
                            CaptureReadyTime = 3;
                            OnPropertyChanged(nameof(CaptureReadyTime));

                            var _messageSausage = $"심폐소생술 체험 인증서 발급을 시작합니다. 체험인증서 인쇄전 전면 카메라를 통해 체험저님의 사진촬영을 먼저 진행합니다. " +
                                $"지금부터 {CaptureReadyTime}초 후 사진이 촬영됩니다.";
                            await DravaRen.Helpers.AXIAPIController.SynthesisToSpeakerFromCSAsync(_messageSausage);

                            await Task.Delay(100);
                            // CaptureReadyCount runs on a pool thread and lowers the value once
                            // per second, so this await lasts about 3 seconds before the snapshot
                            // is taken.
                            await Task.Run(CaptureReadyCount);

                            IsPrinting = false;
                            OnPropertyChanged(nameof(IsPrinting));
                            await Task.Delay(100);
                            await Print();
                            // Upload and SMS happen only when a phone number was typed. Otherwise
                            // the flow goes straight to closing.
                            if (!string.IsNullOrEmpty(editMobilePhoneNumber.Text))
                            {
                                busyindicator.IsVisible = true;

                                if (this._panel.CurrentAICPRDataItemEntity != null)
                                {

                                    // Print leaves its resized snapshot at this path. It is
                                    // uploaded under the entity's RowKey, for example
                                    // "abc123.png", and the progress callback ignores the byte
                                    // counts.
                                    string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "photo.png");
                                    if (File.Exists(filePath))
                                    {
                                        await 
                                            AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(filePath, $"{ this._panel.CurrentAICPRDataItemEntity?.RowKey}.png", "axicprpublicdatacontainer",new Progress<long>((finishedBytes) =>
                                        {

                                        }));
                                    }

                                    // The message carries the user name, the current time and the
                                    // total score with one decimal (86.96 prints as "87.0"). The
                                    // link carries the data Guid and the same RowKey used for the
                                    // uploaded photo.
                                    await DravaRen.Helpers.SMSToolKit
                                        .SendSMS("TX_1800", "심폐소생술(CPR)평가알림", $"{_panel.EvalUserName}님은 가온시민홀부스에서 {DateTime.Now.ToString()}에  심폐소생술훈련및 평가에 참여하여 최종 { _panel?.CurrentCPRDataParaser?.TotalCPRLevel.ToString("0.0")}점을 획득하였습니다.", editMobilePhoneNumber.Text, _panel.EvalUserName,
                                        $"https://www.cprcert.example/cprcertificate?guid={_panel?.Data?.Guid}&rowkey={_panel.CurrentAICPRDataItemEntity?.RowKey}");

                                }


                                busyindicator.IsVisible = false;

                            }
                            // Runs whether or not the upload and SMS happened, and ends by closing
                            // the popup with true.
                            MainThread.BeginInvokeOnMainThread(Async_AfterPrint);
                        });

                        break;
                    case "Save":

                        var _cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                        await this.CloseAsync(true, _cancellationTokenSource.Token);


                        break;
                    case "ExitPage":


                        var _pcancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                        await this.CloseAsync(false, _pcancellationTokenSource.Token);

                        break;

                }
                Trace.WriteLine($"NavigateCommand = {param}");
            }, (arg) =>
            {
                bool validation = true;
                return validation;
            });

            MDXContentItemCommand = new Command<object>(async (param) =>
            {
                switch (param)
                {
                    case "Selected":

                        break;
                }
                // Only traces the parameter type; the "Selected" case has no action.
                Trace.WriteLine($"MDXContentItemCommand = {param.GetType()}");
            }, (arg) =>
            {
                bool validation = true;
                if (arg is string)
                    switch (arg as string)
                    {
                        case "VoiceRecoginition":

                            break;
                    }
                return validation;
            });


            // Bindings such as IsPrinting, CaptureReadyTime, CameraInfo and the commands resolve
            // against the popup itself.
            this.BindingContext = this;
            // 개인 메시지 처리기 
            WeakReferenceMessenger.Default.Register<MessageData, string>(this, this.GetType().Name, (r, msg) =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    Trace.WriteLine($"{this.GetType().Name} = {msg.Command}");
                    switch (msg.Command)
                    {
                        case "ExperienceCPR":


                            break;



                    }
                    return;


                });
            });

            (NavigateCommand as Command).ChangeCanExecute();

        }
        /// <summary>
        /// Writes a "t_"-prefixed copy beside the source, fitted inside a longsise square with its
        /// aspect ratio kept (1920x1080 with 200 gives about 200x113). It returns the new path, or
        /// null when the stream cannot be decoded. The final Resize argument disposes the original
        /// image.
        /// </summary>
        public async Task<string> ResizeAsTumbnail(string file, float longsise)
        {
            var newfile = Path.Combine(Path.GetDirectoryName(file), $"t_{Path.GetFileName(file)}");
            using (var stream = File.OpenRead(file))
            {
                var img = Microsoft.Maui.Graphics.Platform.PlatformImage.FromStream(stream);
                if (img != null)
                {
                    Trace.WriteLine($"ResizeAsTumbnail {newfile} = {img.Width} {img.Height}");

                    var img2 = img.Resize(longsise, longsise, ResizeMode.Fit, true);

                    using (var outStream = File.Create(newfile))
                    {
                        await img2.SaveAsync(outStream);
                    }

                    return newfile;
                }
            }
            return null;
        }


        /// <summary>
        /// A plain property, so each change is announced by hand with OnPropertyChanged.
        /// </summary>
        public  bool IsPrinting { get; set; } = false;

        /// <summary>
        /// Seconds left before the snapshot; the UI is notified on the dispatcher each time it
        /// drops.
        /// </summary>
        public int CaptureReadyTime { get; set; } = 0;


        async Task Print()
        {
            try
            {
                // The busy indicator is shown on the UI thread before the heavy work moves to a
                // pool thread.
                Dispatcher.Dispatch(() =>
                {
                    busyindicator.IsVisible = true;
                    indicator.Title = "인증서 발급중입니다.";
                });

                // The background work is given at most 100 seconds. On a timeout, WaitAsync throws
                // into the outer catch and the task itself keeps running.
                await Task.Run(async () =>
                {
                    try
                    {
                        string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "photo.png");
                        // Deletes the previous snapshot so the file comes from this session, then
                        // pauses briefly before the camera writes a new one.
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                            await Task.Delay(200);
                        }
                        // The result is checked only after the resize, so the file at filePath is
                        // read whether or not the snapshot reported success.
                        bool result = await cameraView.SaveSnapShot(Camera.MAUI.ImageFormat.PNG, filePath);

                        // 사진을 인증서용 크기로 줄임
                        byte[] original = File.ReadAllBytes(filePath);
                        // The photo is forced to exactly 200x200 without keeping its aspect ratio,
                        // so a 640x480 frame is squeezed horizontally.
                        byte[] resized = ImageResizer.ResizeImage(original, 200, 200);
                        File.WriteAllBytes(filePath, resized);
                        GC.Collect();
                        await Task.Delay(1000);

                        if (result)
                        {
                            string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                            string filePathToSave = Path.Combine(documents, "CPRData.pdf");

                            var document = new PdfDocument();
                            PdfPage page = document.Sections.Add().Pages.Add();
                            PdfGraphics graphics = page.Graphics;
                            float pageWidth = page.GetClientSize().Width;

                            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                            string fontResourcePrefix = "TalmeRix.Resources.Fonts.";
                            // Both fonts are built from the same embedded resource stream: 9pt
                            // bold for the notice and 20pt for the body lines.
                            Stream fontStream = assembly.GetManifestResourceStream(fontResourcePrefix + "ridibatang.ttf");
                            var noticeFont = new PdfTrueTypeFont(fontStream, 9f, PdfFontStyle.Bold);
                            var bodyFont = new PdfTrueTypeFont(fontStream, 20f, PdfFontStyle.Regular);

                            float margin = 30f;
                            float lineSpacing = 30f;
                            // Each body line moves down by the font height plus 30. After the date
                            // an extra 220 is added, which puts the notice near the bottom,
                            // indented 80 instead of 40.
                            float top = 250f;
                            float left = margin + 40f;

                            string Name = "체험자";
                            // The generic account name "Public" is replaced by a neutral word for
                            // "participant"; any other name, including null, is printed as it is.
                            Name = string.Equals(_panel?.EvalUserName, "Public") ? Name : _panel?.EvalUserName;

                            graphics.DrawString("성 명 : " + Name, bodyFont, PdfBrushes.Black, new Syncfusion.Drawing.PointF(left, top));
                            top += bodyFont.Height + lineSpacing;
                            graphics.DrawString("과정명 : 심폐소생술 체험", bodyFont, PdfBrushes.Black, new Syncfusion.Drawing.PointF(left, top));
                            top += bodyFont.Height + lineSpacing;
                            graphics.DrawString("체험일 : " + DateTime.Now.Date.ToString("yyyy년 MM월 dd일"), bodyFont, PdfBrushes.Black, new Syncfusion.Drawing.PointF(left, top));
                            top += bodyFont.Height + lineSpacing + 220f;
                            left = margin + 80f;
                            graphics.DrawString("본 수료증은 개인소장용으로만 사용 가능하고, 기관 제출 등의 공식적인 효력은 없습니다.", noticeFont, PdfBrushes.Black, new Syncfusion.Drawing.PointF(left, top));

                            using var photoStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                            var photo = new PdfBitmap(photoStream);
                            // The photo sits at the right edge, 180 points in from the page width,
                            // and starts at the same y (250) as the name line.
                            graphics.DrawImage(photo, pageWidth - 180f, 250f);

                            // The document is saved to memory first and then copied to the file. A
                            // failed delete is ignored, because FileMode.Create truncates any
                            // existing file anyway.
                            var pdfStream = new MemoryStream();
                            document.Save(pdfStream);
                            document.Close(true);
                            Trace.WriteLine("PDF = " + filePathToSave);
                            pdfStream.Position = 0L;
                            try
                            {
                                if (File.Exists(filePathToSave))
                                {
                                    File.Delete(filePathToSave);
                                }
                            }
                            catch
                            {
                            }
                            var fileStream = new FileStream(filePathToSave, FileMode.Create, FileAccess.ReadWrite);
                            pdfStream.CopyTo(fileStream);
                            fileStream.Flush();
                            fileStream.Dispose();
                            pdfStream.Dispose();
                            document.Dispose();

                            try
                            {
                                // Waits 5 seconds, then starts the external tool hidden with the
                                // quoted PDF path, a printer name and "/s", without waiting for it
                                // to exit.
                                await Task.Delay(5000);
                                Process.Start(new ProcessStartInfo(@"c:\printer\PDFtoPrinter.exe", $" \"{filePathToSave}\" \"Canon G3010\" /s")
                                {
                                    WindowStyle = ProcessWindowStyle.Hidden
                                });
                            }
                            catch (Exception printEx)
                            {
                                // A launch failure is shown on the UI thread, but the toast and
                                // spoken notice below still run.
                                Dispatcher.Dispatch(async () =>
                                {
                                    await Application.Current.MainPage.DisplayAlert("Alert", $"{this.GetType().Name}= {printEx.Message}{printEx.InnerException?.Message} {printEx.StackTrace}", "OK");
                                });
                            }
                            DravaRen.Helpers.SystemMessageHelper.ToastMessage(Name + "님의 심폐소생술 체험인증서가 인쇄됩니다. 잠시 기다리세요", ToastDuration.Long, 18);
                            await DravaRen.Helpers.AXIAPIController.SynthesisToSpeakerFromCSAsync(Name + "님의 심폐소생술 체험인증서가 인쇄됩니다. 잠시 기다리세요");
                        }
                        GC.Collect();
                    }
                    catch (Exception innerEx)
                    {
                        // Errors in the background work are reported here and not rethrown, so the
                        // busy indicator is still hidden afterwards.
                        await Application.Current.MainPage.DisplayAlert("Alert", $"{this.GetType().Name}= {innerEx.Message}{innerEx.InnerException?.Message} {innerEx.StackTrace}", "OK");
                    }
                }).WaitAsync(TimeSpan.FromSeconds(100));

                Dispatcher.Dispatch(() =>
                {
                    busyindicator.IsVisible = false;
                });
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Alert", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");
            }
            GC.Collect();
        }
        /// <summary>
        /// Counts down from the current value, one step per second, with notifications sent on the
        /// dispatcher: 3 becomes 2, 1, 0 over about 3 seconds. A starting value of 0 or less
        /// returns at once.
        /// </summary>
        async Task CaptureReadyCount()
        {
            while(CaptureReadyTime > 0)
            {
                await Task.Delay(1000);
                CaptureReadyTime--;
                Dispatcher.Dispatch(() =>
                {
                    OnPropertyChanged(nameof(CaptureReadyTime));
                });
            }
        }
        /// <summary>
        /// Brings the print button back and closes the popup with a true result. It is async void,
        /// so the caller does not wait for the close.
        /// </summary>
        async void Async_AfterPrint()
        {
            printCofC.IsVisible = true;
            Trace.WriteLine("Printing complete......................");
            var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            await this.CloseAsync(true, cancellationTokenSource.Token);
        }

        public string CameraInfo { get; set; }

        public string CameraRecordInfo { get; set; }

        /// <summary>
        /// After a one-second wait it re-checks the count and selects the first camera and the
        /// first microphone, if any, before starting the preview on the main thread. Success sets
        /// CameraRecordInfo to "Preview"; failure replaces CameraInfo with an unavailable message.
        /// With no camera detected, neither property changes.
        /// </summary>
        async void CameraView_CamerasLoaded(object sender, EventArgs e)
        {
            Trace.WriteLine($"camera {cameraView.NumCamerasDetected} is found");
            try
            {
                if (cameraView.NumCamerasDetected > 0)
                {
                    await Task.Delay(1000); // 1초 동안 비동기적으로 대기

                    if (cameraView.NumCamerasDetected > 0)
                    {
                        cameraView.Camera = cameraView.Cameras.First();
                        CameraInfo = cameraView.Camera.Name;
                    }

                    if (cameraView.NumMicrophonesDetected > 0)
                    {
                        cameraView.Microphone = cameraView.Microphones.First();
                    }

                    // 작업이 끝난 후 UI 업데이트
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        var result = await cameraView.StartCameraAsync();

                        if (result == CameraResult.Success)
                        {
                            CameraRecordInfo = "Preview";
                        }
                        else
                        {
                            CameraInfo = $"카메라 기능을 사용할수 없습니다.";
                        }
                        OnPropertyChanged(nameof(this.CameraInfo));
                        OnPropertyChanged(nameof(this.CameraRecordInfo));
                    });
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Alert", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");
            }
        }


        void Popup_Opened(object sender, PopupOpenedEventArgs e)
        {
            Dispatcher.Dispatch(async () =>
            {

            });


        }

        void Popup_Closed(object sender, PopupClosedEventArgs e)
        {
        }

        private void editMobilePhoneNumber_Completed(object sender, EventArgs e)
        {
        }

        public class ImageResizer
        {
            /// <summary>
            /// Decodes the bytes, resamples to exactly width by height with a Mitchell cubic
            /// filter, and re-encodes as PNG. Unreadable data makes Decode return null, and the
            /// Resize call then throws.
            /// </summary>
            public static byte[] ResizeImage(byte[] imageData, int width, int height)
            {
                using (var input = new MemoryStream(imageData))
                using (var bitmap = SKBitmap.Decode(input))
                using (var resized = bitmap.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKCubicResampler.Mitchell)))
                using (var image = SKImage.FromBitmap(resized))
                using (var output = new MemoryStream())
                {
                    image.Encode(SKEncodedImageFormat.Png, 90).SaveTo(output);
                    return output.ToArray();
                }
            }
        }
    }
