// Stand-in for RGPopup.Maui (the package is not served here): popup pages shown over the app and the
// navigation that shows and closes them. The headless host has no screen: the shown popup pages are kept
// in a stack (and their showing written to the console).
using RGPopup.Maui.Events;
using RGPopup.Maui.Pages;
using RGPopup.Maui.Services;

namespace RGPopup.Maui
{
    public static class AppBuilderExtensions
    {
        // RGPopup registers its platform handlers here; the headless host has no platform handlers.
        public static MauiAppBuilder UseMauiRGPopup(this MauiAppBuilder builder) => builder;
    }
}

namespace RGPopup.Maui.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace RGPopup.Maui.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
    }
}

namespace RGPopup.Maui.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new();

        readonly List<PopupPage> _stack = new();

        public event EventHandler<PopupNavigationEventArgs>? Popped;

        public Task PushAsync(PopupPage page)
        {
            _stack.Add(page);
            Console.WriteLine($"[popup] shown: {page.GetType().Name}");
            page.SendAppearing();
            return Task.CompletedTask;
        }

        /// <summary>Closes the popup page shown last.</summary>
        public Task PopAsync()
        {
            if (_stack.Count > 0)
            {
                PopupPage page = _stack[^1];
                _stack.RemoveAt(_stack.Count - 1);
                Console.WriteLine($"[popup] closed: {page.GetType().Name}");
                page.SendDisappearing();
                Popped?.Invoke(this, new PopupNavigationEventArgs());
            }
            return Task.CompletedTask;
        }
    }
}

namespace RGPopup.Maui.Extensions
{
    public static class NavigationExtensions
    {
        public static Task PopPopupAsync(this INavigation navigation) => PopupNavigation.Instance.PopAsync();
    }
}
