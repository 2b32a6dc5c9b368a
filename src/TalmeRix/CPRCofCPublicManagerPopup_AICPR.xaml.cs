/*
 * Runs a kiosk popup that photographs a visitor, prints a CPR participation certificate as a PDF
 * and, when a phone number is given, uploads the photo and sends a notification text. The
 * "PrintAndSendCPRCofC" command drives the flow: a spoken notice, a countdown in
 * CaptureWorkerAsync, then Print, which snapshots the camera into photo.png in Documents, shrinks
 * it, lays out the PDF and launches an external print process. The upload step later reads that
 * same photo.png, so the uploaded image is the 200×200 copy Print wrote. A one-shot timer closes
 * the popup if it is still open 150 seconds after construction, and Dispose releases the camera
 * and stops that timer.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Core;
using DravaRen.Helpers;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using System.IO;
using TalmeRix.CloudServices;
using Microsoft.Maui.Graphics.Platform;
using CommunityToolkit.Maui.Views;
using System.Threading.Tasks;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Syncfusion.Pdf;
using static TalmeRix.CPRCofCPublicManagerPopup.ImageResizer;
using Microsoft.Maui;

namespace TalmeRix;

public partial class CPRCofCPublicManagerPopup : Popup, IDisposable
{
    private IDispatcherTimer _reservationTimer;
    /// <summary>
    /// Detaches the camera and microphone, disposes the camera view's handler and stops the
    /// auto-close timer so it cannot fire against a dismissed popup.
    /// </summary>
    public void Dispose()
    {
        // stop camera
        cameraView.Camera = null;
        cameraView.Microphone = null;
        cameraView.ForceDisposeHandler();

        _reservationTimer?.Stop();
        _reservationTimer = null;

        GC.Collect();

    }
    private TalmeRixKioskPublicModePage.CPREvalPanel _panel = null;

    /// <summary>
    /// The panel supplies the user name, score parser, data entity and Guid used later for the
    /// certificate text, the upload name and the texted link.
    /// </summary>
    public CPRCofCPublicManagerPopup(TalmeRixKioskPublicModePage.CPREvalPanel panel)
    {
        InitializeComponent();
        _panel = panel;
        InitPage();

        this.Closed += Popup_Closed;
        this.Opened += Popup_Opened;

        // The timer is non-repeating with a 150 second interval, so it fires once, for example 2
        // minutes 30 seconds after the popup is built, and closes it with a false result unless
        // Dispose has stopped it first.
        if(_reservationTimer == null)
        {
            _reservationTimer = this.Dispatcher.CreateTimer();
            _reservationTimer.Interval = TimeSpan.FromSeconds(150);
            _reservationTimer.IsRepeating = false;
            _reservationTimer.Tick += async (s, e) =>
            {
                // Closing is marshalled to the main thread, and the token gives CloseAsync at most
                // 5 seconds.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                    await CloseAsync(false, cts.Token);
                });
            };
           
        }
        _reservationTimer.Start();
        // Camera selection and start-up happen only once the view reports its devices, in
        // CameraView_CamerasLoaded.
        cameraView.CamerasLoaded += CameraView_CamerasLoaded;
    }

    public ICommand NavigateCommand { get; set; }

    public ICommand MDXContentItemCommand { get; set; }

    private void InitPage()
    {
        // A single command switches on its string parameter; parameters other than the four listed
        // cases only reach the trace line.
        NavigateCommand = new Command<string>(
           async (string param) =>
           {
               switch (param)
               {
                   case "Cancel":
                       {
                           MainThread.BeginInvokeOnMainThread(async () =>
                           {
                               var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                               await CloseAsync(false, cts.Token);
                           });
                        break;
                   }

                   case "PrintAndSendCPRCofC":
                       {
                           // Ignores a second press while a capture is counting down or while the
                           // busy overlay from Print or the upload is showing.
                           if (IsPrinting || busyindicator.IsVisible)
                           {
                               break;
                           }
                           // The print button stays hidden until the final close step makes it
                           // visible again.
                           printCofC.IsVisible = false;
                           Dispatcher.Dispatch(async () =>
                           {
                               IsPrinting = true;
                               OnPropertyChanged(nameof(IsPrinting));

                               // A countdown of 3 makes CaptureWorkerAsync tick 3 times, about 3
                               // seconds, and the spoken notice quotes the same number.
                               CaptureReadyTime = 3;
                               OnPropertyChanged(nameof(CaptureReadyTime));
                               await AXIAPIController.SynthesisToSpeakerFromCSAsync($"심폐소생술 체험 인증서 발급을 시작합니다. 체험인증서 인쇄전 전면 카메라를 통해 체험저님의 사진촬영을 먼저 진행합니다. 지금부터 {CaptureReadyTime}초 후 사진이 촬영됩니다.");
                               await Task.Delay(100);
                               // The countdown runs on the thread pool, which is why
                               // CaptureWorkerAsync raises its change notifications through the
                               // dispatcher.
                               await Task.Run(CaptureWorkerAsync);
                               IsPrinting = false;
                               OnPropertyChanged(nameof(IsPrinting));


                               await Task.Delay(100);

                               // Print takes the snapshot and writes photo.png, so it has to
                               // finish before the upload below reads that file.
                               await Print();
                               // The text and upload steps run only when a phone number was typed
                               // and the panel has a current data entity; otherwise the flow goes
                               // straight to closing.
                               if (!string.IsNullOrEmpty(editMobilePhoneNumber.Text))
                               {
                                   busyindicator.IsVisible = true;
                                   if (_panel.CurrentAICPRDataItemEntity != null)
                                   {

                                       string CofC_photofile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "photo.png");
                                       if (File.Exists(CofC_photofile))
                                       {
                                           FileInfo fileInfo = new FileInfo(CofC_photofile);
                                           
                                           long uploadSize = fileInfo.Length;

                                           // The photo is stored under the entity's RowKey plus
                                           // ".png", and the progress callback ignores the byte
                                           // counts.
                                           await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(CofC_photofile,
                                           _panel.CurrentAICPRDataItemEntity?.RowKey + ".png", "axicprpublicdatacontainer",
                                           new Progress<long>((long finishedBytes)=>
                                           {
                                           }
                                           ));
                                       }
                                       // The score is formatted with one decimal, so 87.25 appears
                                       // as "87.3", and the timestamp uses the current culture's
                                       // default format.
                                       string message = $"{_panel.EvalUserName}님은 가람시민체험관부스에서 {DateTime.Now.ToString()}에  심폐소생술훈련및 평가에 참여하여 최종 {_panel?.CurrentCPRDataParaser?.TotalCPRLevel.ToString("0.0")}점을 획득하였습니다.";
                                       // The link in the message carries the panel data's Guid and
                                       // the entity's RowKey as query values, which ties it to the
                                       // uploaded photo name.
                                       await SMSToolKit.SendSMS("TX_1800", "심폐소생술(CPR)평가알림", message, editMobilePhoneNumber.Text, _panel.EvalUserName, $"https://www.certificates.example/cprcertificate?guid={_panel?.Data?.Guid}"+$"&rowkey={_panel.CurrentAICPRDataItemEntity?.RowKey}");
                                   }
                                   busyindicator.IsVisible = false;
                               }
                                    // Closing with true happens after printing whether or not a
                                    // text was sent.
                                    MainThread.BeginInvokeOnMainThread(async () =>
                                    {
                                        printCofC.IsVisible = true;
                                        System.Diagnostics.Trace.WriteLine("Printing complete......................");
                                        var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                                        await CloseAsync(true, cts.Token);

                                    });

                           });

                          
                           break;

                       }

                   case "Save":
                       {
                           var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                           await CloseAsync(true, cts.Token);

                           break;
                       }

                   case "ExitPage":
                       {
                           var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                           await CloseAsync(false, cts.Token);
                           break;
                       }



               }


               System.Diagnostics.Trace.WriteLine($"NavigateCommand = {param}");

              
           },
           (arg) => true);

        // The handler calls GetType on the parameter, so it expects a non-null parameter.
        MDXContentItemCommand = new Command<object>(
            async (param) =>
            {
                System.Diagnostics.Trace.WriteLine($"MDXContentItemCommand = {param.GetType()}");
              
            },
            (arg) => true);

        // The popup is its own binding source, so the XAML binds to the commands and to the
        // properties raised through OnPropertyChanged.
        this.BindingContext = this;


        // Messages are matched by the class name as token, and the handler only traces the
        // received command.
        WeakReferenceMessenger.Default.Register<MessageData, string>(this, GetType().Name, (r, m) =>
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                System.Diagnostics.Trace.WriteLine(GetType().Name + " = " + m.Command);
            });
        });

        ((Command)this.NavigateCommand).ChangeCanExecute();
    }


    /// <summary>
    /// Writes a copy prefixed with "t_" beside the source file and returns its path, or null when
    /// the image cannot be decoded. Fit mode keeps the aspect ratio inside a longsise square, so
    /// 1600×1200 with longsise 400 becomes 400×300, and the last argument disposes the decoded
    /// original.
    /// </summary>
    public async Task<string> ResizeAsTumbnail(string file, float longsise)
    {
        string newfile = Path.Combine(Path.GetDirectoryName(file), "t_" + Path.GetFileName(file));



        using (var stream = File.OpenRead(file))
        {

            var image = PlatformImage.FromStream(stream);
            if (image != null)
            {
                System.Diagnostics.Trace.WriteLine($"ResizeAsTumbnail {newfile} = {image.Width} {image.Height}");
                var newImage = image.Resize(longsise, longsise, Microsoft.Maui.Graphics.ResizeMode.Fit, true);
                using (var outStream = File.OpenWrite(newfile))
                {
                    await newImage.SaveAsync(outStream);
                }

                return newfile;

            }

        }


        return null;
    }

    /// <summary>
    /// Both are plain auto-properties, so every change is followed by a manual OnPropertyChanged
    /// call for the bindings to update.
    /// </summary>
    public bool IsPrinting { get; set; } = false;
    public int CaptureReadyTime { get; set; } = 0;

    /// <summary>
    /// Shows the busy overlay, does all file, PDF and print work on a background task capped at 100
    /// seconds, then hides the overlay; errors from either level are shown as an alert instead of
    /// being rethrown.
    /// </summary>
    private async Task Print()
    {
        try
        {

            this.Dispatcher.Dispatch(() =>
            {
                busyindicator.IsVisible = true;
                indicator.Title = "인증서 발급중입니다.";
            });

            await Task.Run(async () =>
            {
                try
                {
                    // An older photo is deleted first so the snapshot writes a fresh file,
                    // followed by a short pause before saving.
                    string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "photo.png");

                    // 파일이 존재하는지 확인
                    if (File.Exists(filePath))
                    {
                        // 파일 삭제
                        File.Delete(filePath);
                        await Task.Delay(200);
                    }
                    // The file is read and resized even when the snapshot result is false; if no
                    // file exists, ReadAllBytes throws and the inner catch shows the alert. The
                    // PDF is only built when the result is true.
                    var result = await cameraView.SaveSnapShot(Camera.MAUI.ImageFormat.PNG, filePath);

                    // 원본 이미지 파일을 읽어옵니다
                    byte[] imageBytes = File.ReadAllBytes(filePath);

                    // 목표 크기: 200x200
                    int targetWidth = 200;
                    // ResizeImage forces exactly these dimensions, so a 640×480 frame is stretched
                    // to 200×200 rather than fitted.
                    int targetHeight = 200;

                    // 이미지를 리사이즈합니다
                    byte[] resizedImageBytes = ResizeImage(imageBytes, targetWidth, targetHeight);

                    // 리사이즈된 이미지를 파일로 저장합니다
                    File.WriteAllBytes(filePath, resizedImageBytes);

                    GC.Collect();

                    await Task.Delay(1000);

                    if (result)
                    {

                        string documentFolderpath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);


                        // The PDF always goes to the same Documents path, so each run replaces the
                        // previous certificate.
                        string filePathToSave = Path.Combine(documentFolderpath, $"CPRData.pdf");


                        PdfDocument document = new PdfDocument();
                        var page = document.Sections.Add().Pages.Add();

                        var graphics = page.Graphics;
                        var pageWidth = page.GetClientSize().Width;


                        var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                        string fontResource = "TalmeRix.Resources.Fonts.";

                        var stream = assembly.GetManifestResourceStream($"{fontResource}ridibatang.ttf");

                        var regularFont = new Syncfusion.Pdf.Graphics.PdfTrueTypeFont(stream, 64, Syncfusion.Pdf.Graphics.PdfFontStyle.Regular);

                        var largeRegularFont = new Syncfusion.Pdf.Graphics.PdfTrueTypeFont(stream, 184, Syncfusion.Pdf.Graphics.PdfFontStyle.Regular);


                        var regularBoldPdfFont = new Syncfusion.Pdf.Graphics.PdfTrueTypeFont(stream, 9, Syncfusion.Pdf.Graphics.PdfFontStyle.Bold);


                        float currentPosY = 0;
                        float currentPosX = 0;

                        float step1marginLeft = 30;

                        float verticalGap = 30;

                        // This size 20 font replaces the size 184 one before any text is drawn, so
                        // the three body lines all use size 20.
                        largeRegularFont = new Syncfusion.Pdf.Graphics.PdfTrueTypeFont(stream, 20, Syncfusion.Pdf.Graphics.PdfFontStyle.Regular);

                        currentPosY = 250;
                        currentPosX = step1marginLeft + 40;

                        string Name = "체험자";

                        // The generic "Public" account is printed with a generic visitor label
                        // instead of the account name.
                        Name = string.Equals(_panel?.EvalUserName, "Public")? Name: _panel?.EvalUserName;

                        graphics.DrawString($"성 명 : {Name}", largeRegularFont, Syncfusion.Pdf.Graphics.PdfBrushes.Black, new Syncfusion.Drawing.PointF(currentPosX, currentPosY));


                        // Each body line moves down by the font height plus the 30 point gap,
                        // starting from y = 250.
                        currentPosY = currentPosY + largeRegularFont.Height + verticalGap;

                        graphics.DrawString($"과정명 : 심폐소생술 체험", largeRegularFont, Syncfusion.Pdf.Graphics.PdfBrushes.Black, new Syncfusion.Drawing.PointF(currentPosX, currentPosY));

                        currentPosY = currentPosY + largeRegularFont.Height + verticalGap;

                        graphics.DrawString($"체험일 : " + DateTime.Now.Date.ToString("yyyy년 MM월 dd일"), largeRegularFont, Syncfusion.Pdf.Graphics.PdfBrushes.Black, new Syncfusion.Drawing.PointF(currentPosX, currentPosY));


                        // An extra 220 points push the size 9 disclaimer well below the three body
                        // lines.
                        currentPosY = currentPosY + largeRegularFont.Height + verticalGap + 220;
                        currentPosX = step1marginLeft + 80;


                        graphics.DrawString($"본 수료증은 개인소장용으로만 사용 가능하고, 기관 제출 등의 공식적인 효력은 없습니다.", regularBoldPdfFont, Syncfusion.Pdf.Graphics.PdfBrushes.Black, new Syncfusion.Drawing.PointF(currentPosX, currentPosY));




                        using var photoStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                        var imagetoload = new Syncfusion.Pdf.Graphics.PdfBitmap(photoStream);
                        // The 200×200 photo is placed 180 points from the right edge at y = 250,
                        // level with the name line.
                        graphics.DrawImage(imagetoload, pageWidth - 180, 250);





                        // The document is rendered to memory first and then copied to disk after
                        // any existing file is removed; a failed delete is ignored because
                        // FileMode.Create truncates an existing file anyway.
                        var stream1 = new MemoryStream();
                        document.Save(stream1);
                        document.Close(true);

                        System.Diagnostics.Trace.WriteLine("PDF = " + filePathToSave);
                        stream1.Position = 0;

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
                        FileStream filestream = new FileStream(filePathToSave, FileMode.Create, FileAccess.ReadWrite);
                        stream1.CopyTo(filestream);
                        filestream.Flush();

                        filestream.Dispose();
                        stream1.Dispose();

                        document.Dispose();

                        try
                        {
                            document = null;
                            stream1 = null;
                            filestream = null;
                        }
                        catch
                        {

                        }


                        try
                        {
                            // Waits 5 seconds before handing the file path and a fixed printer
                            // name to an external program in a hidden window. A launch failure is
                            // shown as an alert and the toast and speech still follow.
                            await Task.Delay(5000);

                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(@"c:\printer\PDFtoPrinter.exe", $@" ""{filePathToSave}"" ""Canon G3010"" /s")
                            {
                                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
                            });
                        }
                        catch (Exception ex)
                        {

                            Dispatcher.Dispatch(async () =>
                            {
                                await Application.Current.MainPage.DisplayAlert("Alert", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");
                            });
                        }

                        SystemMessageHelper.ToastMessage(Name +"님의 심폐소생술 체험인증서가 인쇄됩니다. 잠시 기다리세요", ToastDuration.Long, 18);

                        await AXIAPIController.SynthesisToSpeakerFromCSAsync(Name + "님의 심폐소생술 체험인증서가 인쇄됩니다. 잠시 기다리세요");
                    }

                    GC.Collect();
                }

                catch (Exception ex)
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");
                }

            }).WaitAsync(TimeSpan.FromSeconds(100));

            this.Dispatcher.Dispatch(() =>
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

    public string CameraInfo { get; set; } = null;
    public string CameraRecordInfo { get; set; } = null;

    /// <summary>
    /// Waits a second and checks the count again before taking the first camera, and takes the
    /// first microphone only if one exists.
    /// </summary>
    private async void CameraView_CamerasLoaded(object sender, EventArgs e)
    {

        System.Diagnostics.Trace.WriteLine($"camera {cameraView.NumCamerasDetected} is found");


        try
        {

            if (cameraView.NumCamerasDetected > 0)
            {

                await Task.Delay(1000);
                if (cameraView.NumCamerasDetected > 0)
                {
                    cameraView.Camera = cameraView.Cameras.First();
                    CameraInfo = cameraView.Camera.Name;
                }

                if (cameraView.NumMicrophonesDetected > 0)
                    cameraView.Microphone = cameraView.Microphones.First();


                MainThread.BeginInvokeOnMainThread(async () =>
                {


                    // Starting the camera runs on the main thread; on failure CameraInfo is
                    // replaced with a not-available message, and both texts are raised so the
                    // bindings refresh.
                    var cameraStatus = await cameraView.StartCameraAsync();
                    if (cameraStatus == Camera.MAUI.CameraResult.Success)
                    {
                        CameraRecordInfo = "Preview";
                    }
                    else
                    {
                        CameraInfo = "카메라 기능을 사용할수 없습니다.";
                    }

                    this.OnPropertyChanged(nameof(CameraInfo));
                    this.OnPropertyChanged(nameof(CameraRecordInfo));

                });

            }


        }
        catch (Exception ex)
        {
            await Application.Current.MainPage.DisplayAlert("Alert", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");
        }
    }

    /// <summary>
    /// Decrements once per second until zero and raises the change on the UI thread each time; a
    /// value of 0 or less returns at once.
    /// </summary>
    private async Task CaptureWorkerAsync()
    {
        while (CaptureReadyTime > 0)
        {
            await Task.Delay(1000);

            CaptureReadyTime--;
            this.Dispatcher.Dispatch(() =>
            {
                OnPropertyChanged(nameof(CaptureReadyTime));

            });



        }
    }

    public class ImageResizer
    {
        /// <summary>
        /// Decodes any format SkiaSharp reads, resamples with the Mitchell cubic filter to the
        /// exact size given and re-encodes as PNG, where the quality value of 90 has no effect on
        /// the lossless output.
        /// </summary>
        public static byte[] ResizeImage(byte[] imageData, int width, int height)
        {
            // 메모리 스트림에서 이미지 디코딩
            using (MemoryStream ms = new MemoryStream(imageData))
            {
                // SKBitmap을 사용하여 이미지 읽기
                using (var skBitmap = SkiaSharp.SKBitmap.Decode(ms))
                {
                    // 새로운 크기로 비트맵 조정
                    using (var resizedBitmap = skBitmap.Resize(new SkiaSharp.SKImageInfo(width, height), new SkiaSharp.SKSamplingOptions(SkiaSharp.SKCubicResampler.Mitchell)))
                    {
                        // 조정된 비트맵을 SKImage로 변환
                        using (var image = SkiaSharp.SKImage.FromBitmap(resizedBitmap))
                        {
                            // PNG 형식으로 이미지 데이터 인코딩
                            using (var outMs = new MemoryStream())
                            {
                                image.Encode(SkiaSharp.SKEncodedImageFormat.Png, 90).SaveTo(outMs);
                                return outMs.ToArray(); // 바이트 배열로 변환
                            }
                        }

                    }

                }
            }
        }
    }

    private void Popup_Opened(object sender, PopupOpenedEventArgs e)
    {
    }

    private void Popup_Closed(object sender, PopupClosedEventArgs e)
    {
    }



    /// <summary>
    /// Nothing happens on completion; the printing flow reads the entry's Text directly when it
    /// reaches the texting step.
    /// </summary>
    private void editMobilePhoneNumber_Completed(object sender, EventArgs e)
    {

    }
}
