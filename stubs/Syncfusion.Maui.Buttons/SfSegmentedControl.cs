// Stand-in for Syncfusion.Maui.Buttons.SfSegmentedControl and SfSegmentItem (Syncfusion.Maui.Buttons): a row of
// segments from ItemsSource; tapping one selects it, and a change of SelectedIndex raises SelectionChanged.
using System.Collections;

namespace Syncfusion.Maui.Buttons;

public class SfSegmentItem
{
    public string Text { get; set; }
    public ImageSource ImageSource { get; set; }
    public Brush SelectedSegmentBackground { get; set; }
    public Color SelectedSegmentTextColor { get; set; }
}

/// <summary>
/// This carries no data, whereas Syncfusion's args give the old and new index and value of the
/// selection.
/// </summary>
public class SelectionChangedEventArgs : EventArgs
{
}

public class SfSegmentedControl : ContentView
{
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfSegmentedControl),
        propertyChanged: (b, o, n) => ((SfSegmentedControl)b).Build());
    public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfSegmentedControl), -1, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((SfSegmentedControl)b).OnSelected());

    public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

    public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

    readonly HorizontalStackLayout row = new();

    public SfSegmentedControl() => Content = row;

    void Build()
    {
        row.Clear();
        int i = 0;
        foreach (var item in ItemsSource ?? Array.Empty<object>())
        {
            int index = i++;
            var segment = item as SfSegmentItem;
            var button = new Button { Text = segment?.Text ?? item?.ToString(), ImageSource = segment?.ImageSource };
            button.Clicked += (s, e) => SelectedIndex = index;
            row.Add(button);
        }
        Paint();
    }

    void OnSelected()
    {
        Paint();
        SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
    }

    void Paint()
    {
        int i = 0;
        foreach (var item in ItemsSource ?? Array.Empty<object>())
        {
            if (i >= row.Count) break;
            var button = (Button)row[i];
            var segment = item as SfSegmentItem;
            bool selected = i++ == SelectedIndex;
            button.Background = selected ? segment?.SelectedSegmentBackground : null;
            button.TextColor = selected ? segment?.SelectedSegmentTextColor : null;
        }
    }
}
