// Stand-in for CommunityToolkit.Maui's Popup and ShowPopupAsync (the package is not served here). The
// headless host has no screen: a shown popup is kept in Popup.OpenPopups (and its showing written to the
// console) until it closes, so a test can find it and act on it.
using CommunityToolkit.Maui.Core;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Converters")]

namespace CommunityToolkit.Maui.Core
{
    public class PopupOpenedEventArgs : EventArgs
    {
    }

    public class PopupClosedEventArgs : EventArgs
    {
    }
}

namespace CommunityToolkit.Maui.Views
{
    /// <summary>
    /// A view shown over a page until it is closed with a result.
    /// </summary>
    public class Popup : ContentView
    {
        private TaskCompletionSource<object?>? _closing;

        /// <summary>The popups shown and not yet closed, oldest first.</summary>
        public static List<Popup> OpenPopups { get; } = new();

        public Size Size { get; set; }
        public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;

        public event EventHandler<PopupOpenedEventArgs>? Opened;
        public event EventHandler<PopupClosedEventArgs>? Closed;

        internal Task<object?> Show(Page page)
        {
            _closing = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);
            Parent = page;
            OpenPopups.Add(this);
            Console.WriteLine($"[popup] shown: {GetType().Name}");
            Opened?.Invoke(this, new PopupOpenedEventArgs());
            return _closing.Task;
        }

        /// <summary>Closes the popup; the ShowPopupAsync that showed it completes with the result.</summary>
        public Task CloseAsync(object? result = null, CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            if (OpenPopups.Remove(this))
            {
                Console.WriteLine($"[popup] closed: {GetType().Name}");
                Parent = null;
                Closed?.Invoke(this, new PopupClosedEventArgs());
                _closing?.TrySetResult(result);
            }
            return Task.CompletedTask;
        }
    }

    public static class PopupExtensions
    {
        /// <summary>Shows the popup over the page and returns the result it closes with.</summary>
        public static Task<object?> ShowPopupAsync<TPopup>(this Page page, TPopup popup, CancellationToken token = default) where TPopup : Popup
        {
            return popup.Show(page).WaitAsync(token);
        }

        /// <summary>As above, placed next to the anchor view (no placement without a screen).</summary>
        public static Task<object?> ShowPopupAsync<TPopup>(this Page page, TPopup popup, View? anchor) where TPopup : Popup
        {
            return popup.Show(page);
        }
    }
}
