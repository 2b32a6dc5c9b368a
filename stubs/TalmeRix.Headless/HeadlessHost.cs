// Stand-in for the phone that hosts the app (the host's part, no more): it installs a UI-thread loop with
// timers and the MAUI Essentials platform parts, starts the outside servers' stand-ins, builds the app with
// MauiProgram.CreateMauiApp(), creates the App's window as a platform would, and prints each page it shows.
using Microsoft.Maui.Dispatching;

namespace TalmeRix.Headless;

public static class HeadlessHost
{
    private static readonly object Gate = new();

    public static HeadlessDispatcher Dispatcher { get; private set; } = null!;
    public static MauiApp MauiApp { get; private set; } = null!;
    public static Application App { get; private set; } = null!;
    public static Window Window { get; private set; } = null!;

    /// <summary>Every page the window has shown, in order (the page shown, then each modal pushed on it).</summary>
    public static List<Page> ShownPages { get; } = new();

    public static event Action<Page>? PageShown;

    /// <summary>How the person at the booth answers an alert with two buttons: true presses accept.</summary>
    public static bool AlertAnswer { get; set; }

    /// <summary>What the person types into a prompt; null cancels it.</summary>
    public static string? PromptAnswer { get; set; }

    /// <summary>Starts the app once per process; later calls return at once.</summary>
    public static void Start(string? dataDirectory = null)
    {
        lock (Gate)
        {
            if (Window != null)
            {
                return;
            }

            dataDirectory ??= Environment.GetEnvironmentVariable("TALMERIX_DATA") ?? Path.Combine(Path.GetTempPath(), "talmerix-headless");
            Dispatcher = new HeadlessDispatcher();
            DispatcherProvider.SetCurrent(Dispatcher);
            HeadlessEssentials.Install(Dispatcher, dataDirectory);
            HeadlessDevices.Register();
            HeadlessServers.Start();

            Run(() =>
            {
                MauiApp = MauiProgram.CreateMauiApp();
                IApplication application = MauiApp.Services.GetRequiredService<IApplication>();
                App = (Application)application;
                Window = (Window)application.CreateWindow(new ActivationState(new MauiContext(MauiApp.Services)));
                Window.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(Window.Page) && Window.Page != null)
                    {
                        Shown(Window.Page);
                    }
                };
                Window.ModalPushed += (_, e) => Shown(e.Modal);
                if (Window.Page != null)
                {
                    Shown(Window.Page);
                }
                ((IWindow)Window).Created();
                ((IWindow)Window).Activated();
            });
        }
    }

    private static void Shown(Page page)
    {
        // A page shown inside a Shell is named by the Shell's current page.
        page = (page as Shell)?.CurrentPage ?? page;
        lock (ShownPages)
        {
            ShownPages.Add(page);
        }
        Console.WriteLine($"[host] page shown: {page.GetType().Name}");
        PageShown?.Invoke(page);
    }

    /// <summary>Runs work on the UI thread and waits for it.</summary>
    public static T Run<T>(Func<T> work)
    {
        if (!Dispatcher.IsDispatchRequired)
        {
            return work();
        }
        TaskCompletionSource<T> done = new(TaskCreationOptions.RunContinuationsAsynchronously);
        Dispatcher.Dispatch(() =>
        {
            try { done.SetResult(work()); }
            catch (Exception ex) { done.SetException(ex); }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    public static void Run(Action work) => Run(() => { work(); return true; });

    /// <summary>Runs asynchronous work on the UI thread (its awaits come back there) and waits for it.</summary>
    public static T Await<T>(Func<Task<T>> work) => Run<Task<T>>(work).GetAwaiter().GetResult();

    public static void Await(Func<Task> work) => Run<Task>(work).GetAwaiter().GetResult();
}
