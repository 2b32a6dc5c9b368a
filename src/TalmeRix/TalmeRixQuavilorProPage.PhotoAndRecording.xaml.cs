using AXAI.View.ViewModel;
using AXAI.View.Views;
using TalmeRix.Helpers;
using TalmeRix.Models;
using Azure.Data.Tables;
using Microsoft.Extensions.Options;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using Plugin.BLE.Abstractions.Contracts;
using VelleRio.Extensions;
using SkiaSharp;
using Syncfusion.Maui.ListView;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Tables;
using System;
using System.Buffers.Text;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Timers;
using static DeviceService.CommandEnum;
using static DravaRen.Data.MACodeIndex;
using static SkiaSharp.HarfBuzz.SKShaper;
using static System.Net.Mime.MediaTypeNames;
using System.Runtime.CompilerServices;
using VelleRio.AI.AzureSpeechService;
using System.Net.NetworkInformation;
using VelleRio;
using static TalmeRix.Helpers.PELTAVIAConstants;
using Camera.MAUI;
using Microsoft.Maui.Storage;
using System.Net.Mail;
using SkiaSharp.Views.Maui;
using Microsoft.Maui.ApplicationModel.Communication;
using ApplicationModel = Microsoft.Maui.ApplicationModel;


#if WINDOWS
using WinRT;
#endif

namespace TalmeRix;

public partial class TalmeRixQuavilorProPage : ContentPage
{

    private async void TimerTimElpased_Elapsed(object? sender, ElapsedEventArgs e)
    {
        await Task.CompletedTask;
    }

    private async void CKSpeechReady(object? sender, EventArgs e)
    {
        await Task.CompletedTask;
    }

    private async void CKEmailReady(object? sender, EventArgs e)
    {
        await Task.CompletedTask;
    }

    private async void CKPdfReady(object? sender, EventArgs e)
    {
        await Task.CompletedTask;
    }



    private void CPREvalPanel_PlayEnvPosMsgEvent(object? sender, DeviceService.DeviceEventArgs e)
    {
        Dispatcher.Dispatch(async () =>
        {
            await Task.Delay(200);
            _currentEvalVideoFileName = $"{Guid.NewGuid().ToString().ToUpper()}.mp4";
            var filePath = Path.Combine(FileSystem.CacheDirectory, _currentEvalVideoFileName);

            await Task.Delay(3000);
            Helpers.AudioHelper.Instance.PlayAudio("starteval.mp3");

            if (cameraView.NumCamerasDetected > 0)
            {
                var _camera = cameraView.Camera;
                if (_camera is not null)
                {
                    foreach (var size in cameraView.Camera.AvailableResolutions)
                        System.Diagnostics.Trace.WriteLine($"x={size.Width}, y ={size.Height}");

                    var square = cameraView.Camera.AvailableResolutions.Where(s => s.Width == s.Height && s.Width < 1200).FirstOrDefault();
                    System.Diagnostics.Trace.WriteLine($"first x={square.Width}, y ={square.Height}");
                    
                    await cameraView.StartRecordingAsync(filePath, new Size(square.Width, square.Height));
                }
            }
            timerTimElpased.Stop();
            timerTimElpased.Interval = TimeSpan.FromSeconds(60);
            timerTimElpased.Start();

            _currentEvalVideoRecordDate = DateTime.UtcNow;
            _isplayed = true;
            _isvideorecorderenable = true;
            recordStatus.Source = "startrecord_60.png";
        });
    }

    private async Task StartCKAgent()
    {
        await Task.CompletedTask;
    }

    private async void MediaPicked_Pressed(object? sender, EventArgs e)
    {
        try
        {
            var photo = await MediaPicker.Default.CapturePhotoAsync(new MediaPickerOptions
            {
                Title = "Please take a photo"
            });

            if (photo is not null)
            {
                using var sourceStream = await photo.OpenReadAsync();
                var filePath = Path.Combine(FileSystem.CacheDirectory, photo.FileName);

                using var localFileStream = File.OpenWrite(filePath);

                await sourceStream.CopyToAsync(localFileStream);
                photoView.Source = ImageSource.FromFile(filePath);

                System.Diagnostics.Trace.WriteLine($"MediaPicker OK");
            }
        }
        catch(Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"MediaPicker Error ={ex.Message}");
        }
    }


    private async Task _stopRecordingAsync()
    {
        try
        {
            System.Diagnostics.Trace.WriteLine("StopRecordingAsync......");
            _isplayed = true;
            _isvideorecorderenable = false;

            recordStatus.Source = "stoprecord_64.png";

        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
        }
    }
}
