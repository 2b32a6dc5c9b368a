// Stand-in for CommunityToolkit.Maui (not served here): the namespaces that code imports.
namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
    }
}
