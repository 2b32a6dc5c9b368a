// Stand-in for the phone's launch of the app: the README's start command runs it; it starts the app on this
// machine and runs until stopped. The person's touches come as lines typed: each is the command parameter of a
// button on the popup or page shown on top (its NavigateCommand), e.g. SelectPublicMode on the mode selector.
using System.Windows.Input;
using CommunityToolkit.Maui.Views;
using TalmeRix.Headless;

HeadlessHost.Start();
Console.WriteLine("[host] TalmeRix is running; type a button's command to press it, Ctrl+C to stop.");
using ManualResetEventSlim stop = new();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
_ = Task.Run(() =>
{
    while (Console.ReadLine() is string line)
    {
        HeadlessHost.Run(() =>
        {
            Element top = (Element)Popup.OpenPopups.LastOrDefault() ?? HeadlessHost.Window.Navigation.ModalStack.LastOrDefault()
                ?? (HeadlessHost.Window.Page as Shell)?.CurrentPage ?? HeadlessHost.Window.Page;
            var command = top.GetType().GetProperty("NavigateCommand")?.GetValue(top) as ICommand;
            Console.WriteLine(command == null ? $"[host] {top.GetType().Name} has no NavigateCommand" : $"[host] pressed {line.Trim()} on {top.GetType().Name}");
            command?.Execute(line.Trim());
        });
    }
});
stop.Wait();
