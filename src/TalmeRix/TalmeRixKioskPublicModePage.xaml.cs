/*
 * Runs a public CPR training kiosk page: it switches the kiosk between standby, reservation
 * registration, video education, self-training, evaluation and complete states, and it prints a
 * participation certificate. SetCheckCPROperationMode first prepares the UI on the main thread,
 * then applies the new state's flags, opacities and spoken prompts, and finally hides the busy
 * indicator and the name editor's keyboard on the main thread. Print takes a camera snapshot,
 * resizes it, builds a one-page PDF with the participant's name, course and date, saves it to the
 * documents folder and starts an external print process. Both flows show exceptions in an alert
 * with the type name, messages and stack trace.
 */
using TalmeRix;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using CommunityToolkit.Maui.Core.Platform;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Media;
using DravaRen.Helpers;
using Syncfusion.Drawing;
using Syncfusion.Maui.ProgressBar;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Color = Syncfusion.Drawing.Color;
using PointF = Syncfusion.Drawing.PointF;
using RectangleF = Syncfusion.Drawing.RectangleF;
namespace TalmeRix
{
    public partial class TalmeRixKioskPublicModePage : ContentPage
    {
        IDispatcherTimer timerToScan;
        int elpasedcoount;
        int _maxreservationtimercount;
        int _reservationtimercount;
        DateTime? _startDate, _endDate;
        IDispatcherTimer _reservationTimer;
        /// <summary>
        /// Stopping and then starting the dispatcher timer restarts its interval from now. Every
        /// mode change in SetCheckCPROperationMode calls this, so the timer only fires after a full
        /// interval with no mode change. sysTimerElpased must already be assigned when this runs.
        /// </summary>
        void ResetSysTimer() 
        {
            sysTimerElpased.Stop();
            sysTimerElpased.Start();
        }
        IDispatcherTimer timer, updatetimer, timerTimElpased, sysTimerElpased;
        /// <summary>
        /// Stops the timer only while it is running, so calling this on a stopped timer does
        /// nothing.
        /// </summary>
        void StopEvalTimer()
        {
            if (timerTimElpased.IsRunning)
            { 
                timerTimElpased.Stop();
            }
        }

        const string axicprdatacontainer = "axicprdatacontainer";
        const string microdocumentblobcontainer = "microdocumentcontainer";
        /// <summary>
        /// Static access to the page through instanceHolder.Value, for callers that hold no
        /// reference to the page.
        /// </summary>
        public static TalmeRixKioskPublicModePage Instance
        {
            get
            {
                return instanceHolder.Value;
            }
        }

        bool _videoEducationModeComplete;
        bool _IsSizeLoaded;
        string _currentEvalVideoFileName;
        int _videoplayIndex;
        bool _IsLoaded;
        public void SetParam() 
        {
        }
        int _position ;
        /// <summary>
        /// Wraps the offset back by one length at most. With length 5, offset 7 gives 2 and offset
        /// 3 gives 3. Offset 12 gives 7, because the subtraction happens only once. A negative
        /// offset is returned unchanged.
        /// </summary>
        private int GetNextCount(int length, int offset)
        {
            if (offset >= length)
                return offset - length;
            return offset;
        }
        public bool IsPrinting { get; set; }
        public int CaptureReadyTime { get; set; } = 2;
        bool _isplayed, _isvideorecordstarted;
        private async Task Print()
        {
            try
            {
                // Shown through the dispatcher because the work below runs on a worker thread, not
                // the UI thread.
                Dispatcher.Dispatch(() =>
                {
                    busyindicator.IsVisible = true;
                });
                // WaitAsync limits the wait to 100 seconds. If that time passes, a
                // TimeoutException goes to the outer catch, which hides the indicator and shows an
                // alert. The background work itself is not cancelled.
                await Task.Run(async () =>
                {
                    // 1. image capture 

                    string folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    // Uses a fixed file name, so each print overwrites the previous snapshot.
                    string fileName = "photo.png";
                    string filePath = System.IO.Path.Combine(folderPath, fileName);

                    bool istrue = await cameraView.SaveSnapShot(Camera.MAUI.ImageFormat.PNG, filePath);
                    var imageArray = System.IO.File.ReadAllBytes(filePath);
                    int targetWidth = 200;
                    int targetHeight = 200;
                    // Resizes toward a 200 by 200 target. The resized bytes replace the file's
                    // contents, and the PDF later embeds that file.
                    var resizebytes = ImageResizer.ResizeImage(imageArray, targetWidth, targetHeight);
                    System.IO.File.WriteAllBytes(filePath, resizebytes);

                    await Task.Delay(1000);
                    if (istrue)
                    {
                        // 2. PDF Generate and Save
                        string folder = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                        RectangleF bounds = RectangleF.Empty;
                        RectangleF printableArea = RectangleF.Empty;

                        string filePathToSave = System.IO.Path.Combine(folder, "CPRData.pdf");

                        // The document has one section with one page, and all drawing goes through
                        // that page's graphics.
                        PdfDocument document = new PdfDocument();
                        PdfPage page = document.Sections.Add().Pages.Add();
                        PdfGraphics graphics = page.Graphics;


                        // The client width is used to place the photo 160 points in from the
                        // page's left edge measure, at x = width - 160.
                        float width = page.GetClientSize().Width;
                        float height = page.GetClientSize().Height;
                        PdfSolidBrush mainSolidBrush = new PdfSolidBrush(Color.FromArgb(255, 65, 104, 209));


                        var assembly = Assembly.GetExecutingAssembly();
                        const string resources = "TalmeRix.Resources.Fonts.";

                        // All fonts below are built from this one embedded font stream. The
                        // resource name is the namespace prefix plus the file name.
                        var fontstream = assembly.GetManifestResourceStream($"{resources}Pretendard-Regular.ttf");

                        PdfTrueTypeFont titleFont = new PdfTrueTypeFont(fontstream, 64, PdfFontStyle.Regular);
                        PdfTrueTypeFont h1Font = new PdfTrueTypeFont(fontstream, 164, PdfFontStyle.Regular);
                        PdfTrueTypeFont titleBoldFont = new PdfTrueTypeFont(fontstream, 9, PdfFontStyle.Bold);
                        PdfStringFormat format = new PdfStringFormat();
                        format.Alignment = PdfTextAlignment.Center;
                        format.LineAlignment = PdfVerticalAlignment.Middle;

                        // Text starts at x = p = 30 and y = 250. Each line then moves down by the
                        // font height plus gap 10. With a font height of 26, the lines sit at y
                        // 250, 286 and 322.
                        float cy = 0;
                        float cx = 0;
                        float p = 30;
                        float gap = 10;
                        PdfColor bluecolor = Color.FromArgb(255, 142, 170, 219);
                        h1Font = new PdfTrueTypeFont(fontstream, 20, PdfFontStyle.Regular);
                        cy = 250;
                        cx = p;
                        // Placeholder name, which the first item of CPREvalltems replaces if the
                        // collection has any. The loop breaks after that first item, so any later
                        // items are ignored.
                        string name = "체험자";

                        foreach (var evaluser in CPREvalltems)
                        {
                            name = evaluser.EvalUserName;
                            break;
                        }

                        graphics.DrawString($"성 명: {name}", h1Font, Syncfusion.Pdf.Graphics.PdfBrushes.Black,
                                new PointF(cx, cy));

                        cy += h1Font.Height + gap;
                        graphics.DrawString($"과정명: 심폐소생술 체험", h1Font, Syncfusion.Pdf.Graphics.PdfBrushes.Black,
                                 new PointF(cx, cy));
                        cy += h1Font.Height + gap;

                        // Formats today's date as year, month and day with the Korean unit
                        // suffixes.
                        graphics.DrawString($"체험일 : { (DateTime.Now.Date).ToString("yyyy년 MM월 dd일")}", h1Font, Syncfusion.Pdf.Graphics.PdfBrushes.Black,
                                 new PointF(cx, cy));
                        cy += h1Font.Height + gap;

                        // The photo is drawn at y = 250, level with the first text line. The
                        // stream is a using declaration, so it stays open until the end of the
                        // lambda, after the PDF has been saved.
                        using var photoStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                        var imageFile = new PdfBitmap(photoStream);
                        graphics.DrawImage(imageFile, width - 160, 250);

                        // The document is saved to memory first. Closing it with true releases its
                        // resources, and the bytes stay in the MemoryStream for the copy below.
                        using (MemoryStream ms = new MemoryStream())
                        {
                            document.Save(ms);
                            document.Close(true);

                            System.Diagnostics.Trace.WriteLine("PDF = " + filePathToSave);

                            // Rewinds the stream so CopyTo starts from the first byte rather than
                            // from the end left by Save.
                            ms.Position = 0;
                            // Errors while deleting the old PDF are swallowed. FileMode.Create
                            // below truncates an existing file anyway.
                            try
                            {
                                if (System.IO.File.Exists(filePathToSave))
                                    System.IO.File.Delete(filePathToSave);
                            }
                            catch { }

                            using (FileStream fileStream =
                                new FileStream(filePathToSave, FileMode.Create, FileAccess.ReadWrite))
                            {
                                ms.CopyTo(fileStream);
                                fileStream.Flush();
                                // Disposing here closes the file, so the PDF is complete on disk
                                // before the external process opens it. The using block's own
                                // disposal afterwards has no further effect.
                                fileStream.Dispose();
                                // 3. PDF Print
                                try
                                {
                                    // Waits five seconds, then starts the external printing
                                    // program with the PDF path, a printer name and the /s
                                    // argument, in a hidden window. Process.Start does not wait
                                    // for printing to finish.
                                    await Task.Delay(5000);
                                    System.Diagnostics.Process.Start(
                                         new System.Diagnostics.ProcessStartInfo("c:\\printer\\PDFtoPrinter.exe", $" \"{filePathToSave}\" " + "\"" + "Canon G3010" + "\"" + " /s")
                                        {
                                            WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
                                        }
                                        );




                                }
                                catch (Exception ex)
                                {
                                    // A launch failure is shown as an alert and not rethrown, so
                                    // the toast and spoken notice below still run.
                                    Dispatcher.Dispatch(async () =>
                                    {
                                        await Application.Current.MainPage.DisplayAlert("Alert", $"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");
                                    });

                                }
                            }
                        }
                    }
                }).WaitAsync(TimeSpan.FromSeconds(100));
                // Runs only after the background work finishes or the 100-second wait ends by
                // throwing.
                DravaRen.Helpers.SystemMessageHelper.ToastMessage("심폐소생술 체험인증서가 인쇄됩니다. 잠시 기다리세요", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                // The notice is spoken only if an installed voice matches that exact name;
                // otherwise speech is skipped. After ConfigureAwait(false) the code may continue
                // off the UI thread, which is why the indicator is hidden through the dispatcher.
                var locales = await TextToSpeech.Default.GetLocalesAsync();
                var selectedLocale = locales.Where(s => s.Name == "Microsoft Heami");
                if (selectedLocale.Any())
                {
                    await TextToSpeech.Default.SpeakAsync("심폐소생술 체험인증서가 인쇄됩니다. 잠시 기다리세요", new SpeechOptions
                    {
                        Locale = selectedLocale.First()
                    }).ConfigureAwait(false);
                }

                Dispatcher.Dispatch(() =>
                {
                    busyindicator.IsVisible = false;
                });
            }
            catch (Exception ex)
            {
                Dispatcher.Dispatch(() =>
                {
                    busyindicator.IsVisible = false;
                });
                await Application.Current.MainPage.DisplayAlert("Alert", $"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");
            }
        }
        /// <summary>
        /// Set by SetCheckCPROperationMode. The previous state is read only by the Complete case.
        /// </summary>
        public CPROperationState CurrentCPROperationState { get; set; }
        public CPROperationState PreviousCPROperationState { get; set; }
        /// <summary>
        /// These flags are plain auto-properties that raise no notification. Whoever sets them must
        /// call OnPropertyChanged with the property name, as ClearIcons and
        /// SetCheckCPROperationMode do.
        /// </summary>
        public bool ShowStandByViewPanel { get; set; }
        public bool IsReservationCheckMode { get; set; }
        public bool IsVideoEducationMode { get; set; }
        public bool IsEvalMode { get; set; }
        public bool IsSelfTrainingMode { get; set; }
        public bool IsStandByMode { get; set; }
        /// <summary>
        /// Resets the four mode icon flags and notifies bindings. IsStandByMode is left alone, so
        /// each state case sets it separately.
        /// </summary>
        void ClearIcons() 
        {
            IsReservationCheckMode = false;
            IsVideoEducationMode = false;
            IsSelfTrainingMode = false;
            IsEvalMode = false;

            OnPropertyChanged("IsReservationCheckMode");
            OnPropertyChanged("IsVideoEducationMode");
            OnPropertyChanged("IsSelfTrainingMode");
            OnPropertyChanged("IsEvalMode");
        }
        const string smartkioskcontentsresources = "smartkioskcontentsresources";
        /// <summary>
        /// The first main-thread block prepares the UI before the state changes. The switch then
        /// applies the new state, and the last main-thread block always runs, because both earlier
        /// blocks catch their own exceptions.
        /// </summary>
        private async Task SetCheckCPROperationMode(CPROperationState mode, bool playtts = true)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    // The available speech locales are only written to the trace output; nothing
                    // here uses them.
                    var locs = await TextToSpeech.Default.GetLocalesAsync();
                    foreach (var s in locs)
                    {
                        System.Diagnostics.Trace.WriteLine(s.Name??"");
                    }
                    busyindicator.IsVisible = true;
                    ResetSysTimer();
                    // The media element is paused for every target state except VideoEducation, so
                    // the education video keeps playing when that mode is selected again.
                    ClosePlayCPREvalVideo();
                    if (mode != CPROperationState.VideoEducation)
                        mediaElement.Pause();
                }
                catch (Exception ex)
                {
                    // An error here is shown as an alert but does not stop the state switch below.
                    Dispatcher.Dispatch(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert 1", $"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");
                    });
                }
            });
            try
            {
                // The current state is saved before it is overwritten, so the Complete case can
                // check which state came before it.
                PreviousCPROperationState = CurrentCPROperationState;
                CurrentCPROperationState = mode;
                switch (CurrentCPROperationState)
                {
                    case CPROperationState.StandBy:
                        {
                            // The standby prompt plays whether or not playtts is set. Standby also
                            // turns on the reservation icon and resets the evaluation results and
                            // the method tab.
                            await CYVIRIOController.SynthesisToSpeakerAsync("F06721E6-DA52-47A4-9A91-C227A054F0FC", "대기모드로 전환합니다.");
                            ClearIcons();
                            IsReservationCheckMode = true;
                            OnPropertyChanged("IsReservationCheckMode");

                            IsStandByMode = true;
                            OnPropertyChanged("IsStandByMode");

                            InitEvalResult();
                            kindMethodTab.SelectedIndex = 0;

                            break;
                        }
                    case CPROperationState.ReservationRegisteration:
                        {
                            ClearIcons();
                            IsReservationCheckMode = true;
                            OnPropertyChanged("IsReservationCheckMode");

                            IsStandByMode = false;
                            OnPropertyChanged("IsStandByMode");
                            if (playtts)
                            {
                                await CYVIRIOController.SynthesisToSpeakerAsync("85ACBA3A-94AB-4DC7-A5EE-4F211403A5CB", "하늘숲교육센터 심폐소생술 체험관입니다. 체험을 위해 화면에 보이는 입력창에  체험자의 이름을 입력하세요.");
                            }

                            break;
                        }
                    case CPROperationState.VideoEducation:
                        {
                            ClearIcons();
                            IsVideoEducationMode = true;
                            OnPropertyChanged("IsVideoEducationMode");

                            IsStandByMode = false;
                            OnPropertyChanged("IsStandByMode");
                            if (playtts)
                            {
                                await CYVIRIOController.SynthesisToSpeakerAsync("639C224E-674F-4652-BA36-7A78BE76B487", "교육용 동영상을 시청해주세요");
                            }
                            break;
                        }
                    case CPROperationState.SelfTranining:
                        {
                            ClearIcons();
                            IsSelfTrainingMode = true;
                            OnPropertyChanged("IsSelfTrainingMode");
                            IsStandByMode = false;
                            OnPropertyChanged("IsStandByMode");
                            // Opacities of 1 and 0.4 mark which of self-training and evaluation is
                            // active. The Evaulation case sets the reverse values.
                            SelfTrainingModeOpacity = 1;
                            OnPropertyChanged("SelfTrainingModeOpacity");
                            EvalModeOpacity = ((double)0.4);
                            OnPropertyChanged("EvalModeOpacity");
                            InitEvalResult();

                            if (playtts)
                            {
                                // One prompt is spoken per item in CPREvalltems. An item named
                                // "Public" is addressed with the generic participant word instead
                                // of its name.
                                foreach (var evalui in CPREvalltems)
                                    await CYVIRIOController.SynthesisToSpeakerFromCSAsync($"{((string.Equals(evalui.EvalUserName, "Public")) ? ("체험자") : (evalui.EvalUserName))}님의 심페소생술 연습을 진행합니다. 자세를 바로잡은 후 마네킹에 가슴압박을 시작해보세요");
                            }
                            break;
                        }
                    case CPROperationState.Evaulation:
                        {
                            ClearIcons();
                            IsEvalMode = true;
                            OnPropertyChanged("IsEvalMode");

                            IsStandByMode = false;
                            OnPropertyChanged("IsStandByMode");

                            SelfTrainingModeOpacity = ((double)0.4);
                            OnPropertyChanged("SelfTrainingModeOpacity");
                            EvalModeOpacity = (1);
                            OnPropertyChanged("EvalModeOpacity");

                            if (playtts)
                            {
                                // The prompt takes its counts from CurrentCPREnvData. With CCCount
                                // 30 and CycleCount 5, it announces 30 compressions repeated 5
                                // times.
                                await CYVIRIOController.SynthesisToSpeakerFromCSAsync($"심페소생술 체험은 가슴압박 {CurrentCPREnvData.CCCount}회를  {CurrentCPREnvData.CycleCount}회를 연속 반복해서 진행합니다.");
                            }

                            break;
                        }
                    case CPROperationState.Complete:
                        {
                            // Complete does not call ClearIcons. It sets IsStandByMode only when
                            // the previous state was StandBy or Evaulation; after any other state,
                            // every flag stays as it was.
                            switch (PreviousCPROperationState)
                            {
                                case CPROperationState.StandBy:
                                    IsStandByMode = true;
                                    OnPropertyChanged("IsStandByMode");
                                    break;
                                case CPROperationState.Evaulation:
                                    IsStandByMode = true;
                                    OnPropertyChanged("IsStandByMode");
                                    break;
                            }

                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                Dispatcher.Dispatch(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert("Alert 2", $"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");
                });
            }
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                OnPropertyChanged("IsReservationEvalMode");
                try
                {
                    busyindicator.IsVisible = false;
                    // The keyboard is hidden only while it is showing. The name editor then loses
                    // focus, so the kiosk does not keep the input active after a mode change.
                    if (editUserName.IsSoftKeyboardShowing())
                        await editUserName.HideKeyboardAsync(System.Threading.CancellationToken.None);
                    editUserName.Unfocus();
                }
                catch (Exception ex)
                {
                    Dispatcher.Dispatch(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert 3", $"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");
                    });
                }
            });
        }
    }
}
