// Stand-in for CommunityToolkit.Maui's Toast (the package is not served here). The headless host has no
// screen: a shown toast is written to the console, where the host shows its output.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration
    {
        Short,
        Long,
    }

    public interface IToast
    {
        Task Show(CancellationToken token = default);
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Toast : IToast
    {
        string text = string.Empty;

        public static IToast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14)
        {
            return new Toast { text = message };
        }

        public Task Show(CancellationToken token = default)
        {
            Console.WriteLine($"[toast] {text}");
            return Task.CompletedTask;
        }
    }
}
