namespace TalmeRix;

/// <summary>
/// Reduces the launch arguments of an app action to the action's id.
/// </summary>
public static class AppActionsHelper
{
    // The prefix a platform puts before the id of the app action that launched the app.
    private const string AppActionPrefix = "XE_APP_ACTIONS-";

    public static string GetAppActionId(string? arguments)
    {
        if (string.IsNullOrWhiteSpace(arguments))
        {
            return string.Empty;
        }

        string id = arguments.Trim();
        return id.StartsWith(AppActionPrefix, StringComparison.Ordinal) ? id.Substring(AppActionPrefix.Length) : id;
    }
}
