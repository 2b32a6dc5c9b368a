// Stand-in for Syncfusion.Maui.NavigationDrawer.SfNavigationDrawer and DrawerSettings
// (Syncfusion.Maui.NavigationDrawer): the main view with a side panel (header and content views) that shows
// while IsOpen; a tap beside the open panel closes it.
namespace Syncfusion.Maui.NavigationDrawer;

public enum Position { Left, Right }

public class DrawerSettings : BindableObject
{
    public static readonly BindableProperty DrawerContentViewProperty = BindableProperty.Create(nameof(DrawerContentView), typeof(View), typeof(DrawerSettings));
    public static readonly BindableProperty DrawerWidthProperty = BindableProperty.Create(nameof(DrawerWidth), typeof(double), typeof(DrawerSettings), 200d);
    public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(DrawerSettings), Position.Left);

    public View DrawerContentView { get => (View)GetValue(DrawerContentViewProperty); set => SetValue(DrawerContentViewProperty, value); }
    public double DrawerWidth { get => (double)GetValue(DrawerWidthProperty); set => SetValue(DrawerWidthProperty, value); }
    public Position Position { get => (Position)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
}

public class SfNavigationDrawer : ContentView
{
    static BindableProperty Make<T>(string name, T value = default) =>
        BindableProperty.Create(name, typeof(T), typeof(SfNavigationDrawer), value, propertyChanged: (b, o, n) => ((SfNavigationDrawer)b).Build());

    public static readonly BindableProperty ContentViewProperty = Make<View>(nameof(ContentView));
    public static readonly BindableProperty DrawerSettingsProperty = BindableProperty.Create(nameof(DrawerSettings), typeof(DrawerSettings), typeof(SfNavigationDrawer),
        propertyChanged: (b, o, n) => ((SfNavigationDrawer)b).OnSettings((DrawerSettings)o, (DrawerSettings)n));
    public static readonly BindableProperty DrawerHeaderViewProperty = Make<View>(nameof(DrawerHeaderView));
    public static readonly BindableProperty DrawerContentViewProperty = Make<View>(nameof(DrawerContentView));
    public static readonly BindableProperty DrawerWidthProperty = Make(nameof(DrawerWidth), 200d);
    public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfNavigationDrawer), false, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((SfNavigationDrawer)b).Show());
    /// <summary>
    /// AllowDrag is stored but never read: no swipe opens or closes the drawer in this stub, unlike
    /// Syncfusion, where a drag can when it is allowed.
    /// </summary>
    public static readonly BindableProperty AllowDragProperty = BindableProperty.Create(nameof(AllowDrag), typeof(bool), typeof(SfNavigationDrawer), true);

    public View ContentView { get => (View)GetValue(ContentViewProperty); set => SetValue(ContentViewProperty, value); }
    public DrawerSettings DrawerSettings { get => (DrawerSettings)GetValue(DrawerSettingsProperty); set => SetValue(DrawerSettingsProperty, value); }
    public View DrawerHeaderView { get => (View)GetValue(DrawerHeaderViewProperty); set => SetValue(DrawerHeaderViewProperty, value); }
    public View DrawerContentView { get => (View)GetValue(DrawerContentViewProperty); set => SetValue(DrawerContentViewProperty, value); }
    public double DrawerWidth { get => (double)GetValue(DrawerWidthProperty); set => SetValue(DrawerWidthProperty, value); }
    public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
    public bool AllowDrag { get => (bool)GetValue(AllowDragProperty); set => SetValue(AllowDragProperty, value); }

    readonly Grid root = new();
    readonly BoxView scrim = new() { Color = Colors.Black, Opacity = 0.3 };
    readonly VerticalStackLayout panel = new() { BackgroundColor = Colors.White };

    public SfNavigationDrawer()
    {
        var tap = new TapGestureRecognizer();
        tap.Tapped += (s, e) => IsOpen = false;
        scrim.GestureRecognizers.Add(tap);
        Content = root;
        Build();
    }

    void OnSettings(DrawerSettings old, DrawerSettings now)
    {
        if (old != null) old.PropertyChanged -= OnSettingsChanged;
        if (now != null) now.PropertyChanged += OnSettingsChanged;
        Build();
    }

    void OnSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) => Build();

    void Build()
    {
        root.Clear();
        panel.Clear();
        if (ContentView != null) root.Add(ContentView);
        root.Add(scrim);
        if (DrawerHeaderView != null) panel.Add(DrawerHeaderView);
        var content = DrawerSettings?.DrawerContentView ?? DrawerContentView;
        if (content != null) panel.Add(content);
        panel.WidthRequest = DrawerSettings?.DrawerWidth ?? DrawerWidth;
        panel.HorizontalOptions = DrawerSettings?.Position == Position.Right ? LayoutOptions.End : LayoutOptions.Start;
        root.Add(panel);
        Show();
    }

    /// <summary>
    /// Visibility flips at once, with no slide, whereas Syncfusion animates the drawer in and out.
    /// </summary>
    void Show() => scrim.IsVisible = panel.IsVisible = IsOpen;
}
