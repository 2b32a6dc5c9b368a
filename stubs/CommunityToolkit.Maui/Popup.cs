// Stand-in for CommunityToolkit.Maui's Popup (the package is not served here).
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Converters")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Layouts")]

namespace CommunityToolkit.Maui.Views
{
    /// <summary>
    /// A view shown over a page until it is closed with a result.
    /// </summary>
    public class Popup : ContentView
    {
        public Size Size { get; set; }

        public Task CloseAsync(object? result = null, CancellationToken token = default)
        {
            return Task.CompletedTask;
        }
    }
}
