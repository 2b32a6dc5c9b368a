// Stand-in for CommunityToolkit.Maui's keyboard extensions (the package is not served here). The
// headless host has no soft keyboard: it never shows, and hiding it has nothing to do.
namespace CommunityToolkit.Maui.Core.Platform
{
    public static class KeyboardExtensions
    {
        public static bool IsSoftKeyboardShowing(this ITextInput targetView) => false;

        public static Task HideKeyboardAsync(this ITextInput targetView, CancellationToken token = default) => Task.CompletedTask;
    }
}
