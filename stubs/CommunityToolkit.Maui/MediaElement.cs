// Stand-in for CommunityToolkit.Maui's MediaElement (the package is not served here). The headless host
// decodes no media: a source opens when its file exists (else it fails), Play/Pause/Stop move the state
// and raise StateChanged, the position runs with the clock while playing, and the duration is unknown
// (zero), so a video never ends by itself (no MediaEnded): Stop() moves it from Playing to Stopped.
using CommunityToolkit.Maui.Core.Primitives;

namespace CommunityToolkit.Maui.Core.Primitives
{
    public enum MediaElementState
    {
        None,
        Buffering,
        Playing,
        Paused,
        Stopped,
        Failed,
    }

    public class MediaStateChangedEventArgs(MediaElementState previousState, MediaElementState newState) : EventArgs
    {
        public MediaElementState PreviousState { get; } = previousState;
        public MediaElementState NewState { get; } = newState;
    }

    public class MediaFailedEventArgs : EventArgs
    {
    }
}

namespace CommunityToolkit.Maui.Views
{
    public class MediaSource
    {
        private MediaSource(string? path)
        {
            Path = path;
        }

        public string? Path { get; }

        public static MediaSource FromFile(string? path) => new(path);
    }

    public class MediaElement : View, IDisposable
    {
        private MediaSource? _source;
        private TimeSpan _position;
        private DateTime? _playingSince;

        public bool ShouldAutoPlay { get; set; }
        public bool ShouldShowPlaybackControls { get; set; }
        public MediaElementState CurrentState { get; private set; }
        public TimeSpan Duration => TimeSpan.Zero;
        /// <summary>
        /// The position is the stored offset plus the wall-clock time since the last Play or seek,
        /// with no upper bound. Ten seconds of playing from zero reads 00:00:10 whatever the file
        /// holds, whereas the toolkit reports the player's own position.
        /// </summary>
        public TimeSpan Position => _playingSince is DateTime since ? _position + (DateTime.UtcNow - since) : _position;

        public event EventHandler<MediaStateChangedEventArgs>? StateChanged;
        public event EventHandler? MediaOpened;
        public event EventHandler? MediaEnded;
        public event EventHandler<MediaFailedEventArgs>? MediaFailed;

        public MediaSource? Source
        {
            get => _source;
            set
            {
                _source = value;
                _position = TimeSpan.Zero;
                _playingSince = null;
                SetState(MediaElementState.None);
                if (value == null)
                {
                    return;
                }
                if (!File.Exists(value.Path))
                {
                    SetState(MediaElementState.Failed);
                    MediaFailed?.Invoke(this, new MediaFailedEventArgs());
                    return;
                }
                MediaOpened?.Invoke(this, EventArgs.Empty);
                if (ShouldAutoPlay)
                {
                    Play();
                }
            }
        }

        public void Play()
        {
            if (_source == null || CurrentState is MediaElementState.Failed or MediaElementState.Playing)
            {
                return;
            }
            _playingSince = DateTime.UtcNow;
            SetState(MediaElementState.Playing);
        }

        public void Pause()
        {
            if (CurrentState == MediaElementState.Playing)
            {
                _position = Position;
                _playingSince = null;
                SetState(MediaElementState.Paused);
            }
        }

        public void Stop()
        {
            if (CurrentState is MediaElementState.Playing or MediaElementState.Paused)
            {
                _position = TimeSpan.Zero;
                _playingSince = null;
                SetState(MediaElementState.Stopped);
            }
        }

        /// <summary>
        /// Any position is stored, negative or past the end, and the task completes at once with no
        /// SeekCompleted event, which the toolkit's MediaElement raises once its player has moved.
        /// </summary>
        public Task SeekTo(TimeSpan position, CancellationToken token = default)
        {
            _position = position;
            if (_playingSince != null)
            {
                _playingSince = DateTime.UtcNow;
            }
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            Stop();
            _source = null;
        }

        private void SetState(MediaElementState state)
        {
            MediaElementState previous = CurrentState;
            if (previous != state)
            {
                CurrentState = state;
                StateChanged?.Invoke(this, new MediaStateChangedEventArgs(previous, state));
            }
        }
    }
}
