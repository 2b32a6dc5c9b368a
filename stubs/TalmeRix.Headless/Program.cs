using TalmeRix.Headless;

// The start command of the README: starts the app on this machine and runs until stopped.
HeadlessHost.Start();
Console.WriteLine("[host] TalmeRix is running; press Ctrl+C to stop.");
using ManualResetEventSlim stop = new();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
stop.Wait();
