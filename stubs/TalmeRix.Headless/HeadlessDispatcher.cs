// Stand-in for the UI thread of the phone that hosts the app: one thread that runs the queued work in
// order, with the dispatcher timers MAUI asks the platform for.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace TalmeRix.Headless;

public sealed class HeadlessDispatcher : IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread;

    public HeadlessDispatcher()
    {
        _thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
        _thread.Start();
    }

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    /// <summary>
    /// Gives this one dispatcher on every thread, background ones too, while MAUI's platform
    /// provider gives null on a thread that has no dispatcher.
    /// </summary>
    public IDispatcher GetForCurrentThread() => this;

    public bool Dispatch(Action action)
    {
        _queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new Timer(this);

    private void Loop()
    {
        SynchronizationContext.SetSynchronizationContext(new UISynchronizationContext(this));
        foreach (Action action in _queue.GetConsumingEnumerable())
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // A failing action is printed and the loop goes on; on a phone, an exception left
                // unhandled on the UI thread ends the app.
                Console.WriteLine($"[host] unhandled on the UI thread: {ex}");
            }
        }
    }

    private sealed class UISynchronizationContext(HeadlessDispatcher dispatcher) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => dispatcher.Dispatch(() => d(state));

        public override void Send(SendOrPostCallback d, object? state)
        {
            if (!dispatcher.IsDispatchRequired)
            {
                d(state);
                return;
            }
            using ManualResetEventSlim done = new();
            dispatcher.Dispatch(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    private sealed class Timer(HeadlessDispatcher dispatcher) : IDispatcherTimer
    {
        private System.Threading.Timer? _timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            TimeSpan interval = Interval <= TimeSpan.Zero ? TimeSpan.FromMilliseconds(1) : Interval;
            _timer = new System.Threading.Timer(_ => dispatcher.Dispatch(OnTick), null, interval, IsRepeating ? interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void OnTick()
        {
            if (_timer == null)
            {
                return;
            }
            if (!IsRepeating)
            {
                Stop();
            }
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
