// Stand-in for CommunityToolkit.Maui's layouts namespace (the package is not served here), which pages of
// the build name in their using lines; the one page that lays out with DockLayout stays out of the build.
namespace CommunityToolkit.Maui.Layouts
{
    public class DockLayout : Grid
    {
    }
}
