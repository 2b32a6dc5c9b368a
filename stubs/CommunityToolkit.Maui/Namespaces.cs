// Stand-in for CommunityToolkit.Maui (not served here): the builder registrations MauiProgram calls.
namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        // The toolkit registers its platform handlers here; the headless host has no platform
        // handlers, so there is nothing to add.
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;

        public static MauiAppBuilder UseMauiCommunityToolkitMediaElement(this MauiAppBuilder builder) => builder;
    }
}
