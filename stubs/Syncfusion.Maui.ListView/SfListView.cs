// Stand-in for Syncfusion.Maui.ListView.SfListView and its event args and GridLayout (Syncfusion.Maui.ListView):
// shows ItemsSource through ItemTemplate in a scrolling row, column or grid; a tap raises ItemTapped, runs
// TapCommand and, unless SelectionMode is None, selects the item and raises SelectionChanged.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;

namespace Syncfusion.Maui.ListView;

public enum ItemSelectionMode { None, Single, Multiple }
public enum TouchGesture { Tap }
public enum AutoFitMode { None, Height, DynamicHeight }
public enum CachingStrategy { RecycleTemplate, CreateNewTemplate }
public enum ItemsSourceChangeCachingStrategy { RecycleItems }
public enum LoadMoreOption { None }

public class ItemTappedEventArgs : EventArgs
{
    public object DataItem { get; init; }
}

/// <summary>
/// Empty in this stub, and nothing raises it, while Syncfusion's long-press args carry the pressed
/// DataItem.
/// </summary>
public class ItemLongPressEventArgs : EventArgs
{
}

/// <summary>
/// Empty in this stub, while Syncfusion's selection-change args list the AddedItems and
/// RemovedItems.
/// </summary>
public class ItemSelectionChangedEventArgs : EventArgs
{
}

public class GridLayout : BindableObject
{
    public static readonly BindableProperty SpanCountProperty = BindableProperty.Create(nameof(SpanCount), typeof(int), typeof(GridLayout), 1);
    public int SpanCount { get => (int)GetValue(SpanCountProperty); set => SetValue(SpanCountProperty, value); }
}

public class SfListView : ContentView
{
    static BindableProperty Make<T>(string name, T value = default) =>
        BindableProperty.Create(name, typeof(T), typeof(SfListView), value, propertyChanged: (b, o, n) => ((SfListView)b).Build());

    public static readonly BindableProperty ItemsSourceProperty = Make<IEnumerable>(nameof(ItemsSource));
    public static readonly BindableProperty ItemTemplateProperty = Make<DataTemplate>(nameof(ItemTemplate));
    public static readonly BindableProperty ItemsLayoutProperty = Make<GridLayout>(nameof(ItemsLayout));
    public static readonly BindableProperty OrientationProperty = Make(nameof(Orientation), ItemsLayoutOrientation.Vertical);
    public static readonly BindableProperty ItemSpacingProperty = Make<Thickness>(nameof(ItemSpacing));
    public static readonly BindableProperty ItemSizeProperty = Make(nameof(ItemSize), -1d);
    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay);
    public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ItemSelectionMode), typeof(SfListView), ItemSelectionMode.Single);
    public static readonly BindableProperty SelectionGestureProperty = BindableProperty.Create(nameof(SelectionGesture), typeof(TouchGesture), typeof(SfListView), TouchGesture.Tap);
    public static readonly BindableProperty SelectionBackgroundProperty = BindableProperty.Create(nameof(SelectionBackground), typeof(Brush), typeof(SfListView));
    public static readonly BindableProperty AutoFitModeProperty = BindableProperty.Create(nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.None);
    public static readonly BindableProperty CachingStrategyProperty = BindableProperty.Create(nameof(CachingStrategy), typeof(CachingStrategy), typeof(SfListView), CachingStrategy.RecycleTemplate);
    public static readonly BindableProperty ItemsSourceChangeCachingStrategyProperty = BindableProperty.Create(nameof(ItemsSourceChangeCachingStrategy), typeof(ItemsSourceChangeCachingStrategy), typeof(SfListView), ItemsSourceChangeCachingStrategy.RecycleItems);
    public static readonly BindableProperty CanMaintainScrollPositionProperty = BindableProperty.Create(nameof(CanMaintainScrollPosition), typeof(bool), typeof(SfListView), false);
    /// <summary>
    /// IsScrollingEnabled and ScrollBarVisibility are never applied to the scroller here, so
    /// scrolling always stays on with the default bar; Syncfusion honours both.
    /// </summary>
    public static readonly BindableProperty IsScrollingEnabledProperty = BindableProperty.Create(nameof(IsScrollingEnabled), typeof(bool), typeof(SfListView), true);
    public static readonly BindableProperty ScrollBarVisibilityProperty = BindableProperty.Create(nameof(ScrollBarVisibility), typeof(ScrollBarVisibility), typeof(SfListView), ScrollBarVisibility.Default);
    public static readonly BindableProperty LoadMoreOptionProperty = BindableProperty.Create(nameof(LoadMoreOption), typeof(LoadMoreOption), typeof(SfListView), LoadMoreOption.None);
    public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(SfListView));
    public static readonly BindableProperty TapCommandParameterProperty = BindableProperty.Create(nameof(TapCommandParameter), typeof(object), typeof(SfListView));

    public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
    public GridLayout ItemsLayout { get => (GridLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
    public ItemsLayoutOrientation Orientation { get => (ItemsLayoutOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
    public Thickness ItemSpacing { get => (Thickness)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }
    public double ItemSize { get => (double)GetValue(ItemSizeProperty); set => SetValue(ItemSizeProperty, value); }
    public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    public ItemSelectionMode SelectionMode { get => (ItemSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
    public TouchGesture SelectionGesture { get => (TouchGesture)GetValue(SelectionGestureProperty); set => SetValue(SelectionGestureProperty, value); }
    public Brush SelectionBackground { get => (Brush)GetValue(SelectionBackgroundProperty); set => SetValue(SelectionBackgroundProperty, value); }
    public AutoFitMode AutoFitMode { get => (AutoFitMode)GetValue(AutoFitModeProperty); set => SetValue(AutoFitModeProperty, value); }
    public CachingStrategy CachingStrategy { get => (CachingStrategy)GetValue(CachingStrategyProperty); set => SetValue(CachingStrategyProperty, value); }
    public ItemsSourceChangeCachingStrategy ItemsSourceChangeCachingStrategy { get => (ItemsSourceChangeCachingStrategy)GetValue(ItemsSourceChangeCachingStrategyProperty); set => SetValue(ItemsSourceChangeCachingStrategyProperty, value); }
    public bool CanMaintainScrollPosition { get => (bool)GetValue(CanMaintainScrollPositionProperty); set => SetValue(CanMaintainScrollPositionProperty, value); }
    public bool IsScrollingEnabled { get => (bool)GetValue(IsScrollingEnabledProperty); set => SetValue(IsScrollingEnabledProperty, value); }
    public ScrollBarVisibility ScrollBarVisibility { get => (ScrollBarVisibility)GetValue(ScrollBarVisibilityProperty); set => SetValue(ScrollBarVisibilityProperty, value); }
    public LoadMoreOption LoadMoreOption { get => (LoadMoreOption)GetValue(LoadMoreOptionProperty); set => SetValue(LoadMoreOptionProperty, value); }
    public ICommand TapCommand { get => (ICommand)GetValue(TapCommandProperty); set => SetValue(TapCommandProperty, value); }
    public object TapCommandParameter { get => GetValue(TapCommandParameterProperty); set => SetValue(TapCommandParameterProperty, value); }

    public event EventHandler<ItemTappedEventArgs> ItemTapped;
    public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;

    readonly ScrollView scroller = new();
    readonly Dictionary<View, object> items = new();
    INotifyCollectionChanged observed;

    public SfListView() => Content = scroller;

    /// <summary>
    /// Rebuilds one view per item each time a bound property or the collection changes, so
    /// CachingStrategy, ItemsSourceChangeCachingStrategy and CanMaintainScrollPosition have no
    /// effect in this stub, unlike Syncfusion, which virtualizes and reuses item views.
    /// </summary>
    void Build()
    {
        if (observed != null) observed.CollectionChanged -= OnItemsChanged;
        observed = ItemsSource as INotifyCollectionChanged;
        if (observed != null) observed.CollectionChanged += OnItemsChanged;

        bool horizontal = Orientation == ItemsLayoutOrientation.Horizontal;
        scroller.Orientation = horizontal ? ScrollOrientation.Horizontal : ScrollOrientation.Vertical;
        int span = Math.Max(1, ItemsLayout?.SpanCount ?? 1);
        Layout layout = horizontal ? new HorizontalStackLayout() : span == 1 ? new VerticalStackLayout() : new Grid();
        var grid = layout as Grid;
        for (int c = 0; grid != null && c < span; c++) grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        items.Clear();
        int i = 0;
        foreach (var item in ItemsSource ?? Array.Empty<object>())
        {
            var view = Create(item);
            if (grid != null) grid.Add(view, i % span, i / span); else layout.Add(view);
            i++;
        }
        scroller.Content = layout;
        Paint();
    }

    void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Dispatcher.Dispatch(Build);

    View Create(object item)
    {
        var content = (ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate)?.CreateContent();
        var view = content as View ?? new Label { Text = item?.ToString() };
        view = new ContentView { Content = view, Margin = ItemSpacing, BindingContext = item };
        if (ItemSize > 0 && AutoFitMode == AutoFitMode.None)
        {
            if (Orientation == ItemsLayoutOrientation.Horizontal) view.WidthRequest = ItemSize; else view.HeightRequest = ItemSize;
        }
        var tap = new TapGestureRecognizer();
        tap.Tapped += (s, e) => OnTapped(item);
        view.GestureRecognizers.Add(tap);
        items[view] = item;
        return view;
    }

    void OnTapped(object item)
    {
        ItemTapped?.Invoke(this, new ItemTappedEventArgs { DataItem = item });
        if (TapCommand?.CanExecute(TapCommandParameter ?? item) == true) TapCommand.Execute(TapCommandParameter ?? item);
        // Multiple acts like Single in this stub: a tap replaces SelectedItem, where Syncfusion
        // adds the item to its SelectedItems.
        if (SelectionMode == ItemSelectionMode.None || Equals(SelectedItem, item)) return;
        SelectedItem = item;
        Paint();
        SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs());
    }

    void Paint()
    {
        foreach (var (view, item) in items) view.Background = Equals(item, SelectedItem) ? SelectionBackground : null;
    }
}
