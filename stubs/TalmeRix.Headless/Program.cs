// Stand-in for the phone's launch of the app: the README's start command runs it; it starts the app on this
// machine and runs until stopped.
using TalmeRix.Headless;

HeadlessHost.Start();
Console.WriteLine("[host] TalmeRix is running; press Ctrl+C to stop.");
using ManualResetEventSlim stop = new();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
stop.Wait();
