// Stand-in for CommunityToolkit.Maui's DockLayout (the package is not served here): a layout whose
// children say by DockLayout.DockPosition which edge they keep to. The headless host draws nothing, so it
// lays its children out as a grid does.
namespace CommunityToolkit.Maui.Layouts
{
    public enum DockPosition
    {
        None,
        Top,
        Bottom,
        Left,
        Right,
    }

    public class DockLayout : Grid
    {
        public static readonly BindableProperty DockPositionProperty =
            BindableProperty.CreateAttached("DockPosition", typeof(DockPosition), typeof(DockLayout), DockPosition.None);

        public static DockPosition GetDockPosition(BindableObject view) => (DockPosition)view.GetValue(DockPositionProperty);

        public static void SetDockPosition(BindableObject view, DockPosition value) => view.SetValue(DockPositionProperty, value);
    }
}
