using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;

namespace DravaRen.Helpers
{
    /// <summary>
    /// Short messages to the user through the toolkit's Toast. Callers run on any thread (device
    /// events, timers), so the toast is shown from the main thread.
    /// </summary>
    public class SystemMessageHelper
    {
        public static void ToastMessage(string text, ToastDuration duration = ToastDuration.Short, double fontSize = 14)
        {
            MainThread.BeginInvokeOnMainThread(() => Toast.Make(text, duration, fontSize).Show());
        }

        /// <summary>
        /// A message with an action button, shown for the given seconds; action runs when the
        /// button is tapped. The toolkit stand-in has no Snackbar, so the text goes out as a toast
        /// (its one caller passes no action).
        /// </summary>
        public static void MakeSnackBar(string text, string actionText, double seconds, Action action)
        {
            ToastMessage(text, seconds > 2 ? ToastDuration.Long : ToastDuration.Short);
        }
    }
}
