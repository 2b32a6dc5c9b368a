// Stand-in for Syncfusion.Maui.TabView.SfTabView, SfTabItem and TabSelectionChangedEventArgs
// (Syncfusion.Maui.TabView): a row of headers over the items; only the selected item's content shows, and a
// change of SelectedIndex raises SelectionChanged.
using System.Collections.ObjectModel;

namespace Syncfusion.Maui.TabView;

public class SfTabItem : ContentView
{
    public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(string), typeof(SfTabItem));
    public string Header { get => (string)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
}

/// <summary>
/// Carries no data in this stub, while Syncfusion's event arguments report the old and new index of
/// the selection.
/// </summary>
public class TabSelectionChangedEventArgs : EventArgs
{
}

public class SfTabView : ContentView
{
    public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfTabView), 0, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((SfTabView)b).OnSelected());

    public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
    public ObservableCollection<SfTabItem> Items { get; } = new();

    public event EventHandler<TabSelectionChangedEventArgs> SelectionChanged;

    readonly HorizontalStackLayout headers = new();
    readonly Grid pages = new();

    public SfTabView()
    {
        var root = new Grid { RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) } };
        root.Add(headers, 0, 0);
        root.Add(pages, 0, 1);
        Content = root;
        Items.CollectionChanged += (s, e) => Build();
    }

    void Build()
    {
        headers.Clear();
        pages.Clear();
        for (int i = 0; i < Items.Count; i++)
        {
            int index = i;
            var header = new Button { Text = Items[i].Header };
            header.Clicked += (s, e) => SelectedIndex = index;
            headers.Add(header);
            pages.Add(Items[i]);
        }
        Show();
    }

    void OnSelected()
    {
        Show();
        SelectionChanged?.Invoke(this, new TabSelectionChangedEventArgs());
    }

    void Show()
    {
        for (int i = 0; i < Items.Count; i++) Items[i].IsVisible = i == SelectedIndex;
    }
}
