// Stand-in for Camera.MAUI (the package is not served here). The camera is a device: this stand-in has
// one simulated camera and one microphone, found (CamerasLoaded) just after the view is made. A recording
// creates the file it is given (empty: nothing is filmed) and a snapshot writes a small grey PNG.
namespace Camera.MAUI
{
    public enum CameraResult
    {
        Success,
        NoCameraSelected,
        NotRecording,
    }

    public enum ImageFormat
    {
        PNG,
    }

    public class CameraInfo
    {
        public string Name { get; init; } = string.Empty;
        public List<Size> AvailableResolutions { get; init; } = new();
    }

    public class MicrophoneInfo
    {
    }

    public class CameraView : View
    {
        // A 4x3 grey PNG: what the simulated camera sees.
        private const string SnapshotPng = "iVBORw0KGgoAAAANSUhEUgAAAAQAAAADCAIAAAA7ljmRAAAADklEQVR42mNoQAIMODkAXzYSAZMbUt0AAAAASUVORK5CYII=";

        private bool _recording;

        public CameraView()
        {
            Cameras.Add(new CameraInfo { Name = "Front Camera", AvailableResolutions = { new Size(640, 480), new Size(480, 480) } });
            Microphones.Add(new MicrophoneInfo());
            Dispatcher?.Dispatch(() => CamerasLoaded?.Invoke(this, EventArgs.Empty));
        }

        public List<CameraInfo> Cameras { get; } = new();
        public List<MicrophoneInfo> Microphones { get; } = new();
        public int NumCamerasDetected => Cameras.Count;
        public int NumMicrophonesDetected => Microphones.Count;
        public CameraInfo? Camera { get; set; }
        public MicrophoneInfo? Microphone { get; set; }

        public event EventHandler? CamerasLoaded;

        public Task<CameraResult> StartCameraAsync(Size resolution = default)
        {
            return Task.FromResult(Camera == null ? CameraResult.NoCameraSelected : CameraResult.Success);
        }

        public Task<CameraResult> StopCameraAsync()
        {
            _recording = false;
            return Task.FromResult(CameraResult.Success);
        }

        public Task<CameraResult> StartRecordingAsync(string file, Size resolution = default)
        {
            if (Camera == null)
            {
                return Task.FromResult(CameraResult.NoCameraSelected);
            }
            File.Create(file).Dispose();
            _recording = true;
            return Task.FromResult(CameraResult.Success);
        }

        public Task<CameraResult> StopRecordingAsync()
        {
            CameraResult result = _recording ? CameraResult.Success : CameraResult.NotRecording;
            _recording = false;
            return Task.FromResult(result);
        }

        public Task<bool> SaveSnapShot(ImageFormat format, string path)
        {
            if (Camera == null)
            {
                return Task.FromResult(false);
            }
            File.WriteAllBytes(path, Convert.FromBase64String(SnapshotPng));
            return Task.FromResult(true);
        }

        /// <summary>Lets the camera go before the view is dropped.</summary>
        public void ForceDisposeHandler()
        {
            _recording = false;
            Handler?.DisconnectHandler();
        }
    }

    public static class AppBuilderExtensions
    {
        // Camera.MAUI registers its platform handler here; the headless host has no platform handlers.
        public static MauiAppBuilder UseMauiCameraView(this MauiAppBuilder builder) => builder;
    }
}
