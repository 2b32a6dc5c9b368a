// Stand-in for the series of Syncfusion.Maui.Charts (ChartSeries, ColumnSeries, LineSeries, FastLineSeries,
// PolarLineSeries): each holds its ItemsSource and the paths of its x and y values; nothing is drawn.
using System.Collections;

namespace Syncfusion.Maui.Charts;

public class ChartSeries : BindableObject
{
    /// <summary>
    /// ItemsSource and the two paths are only stored and no item is read through them, whereas
    /// Syncfusion's series reads each item's x and y values by these paths to plot its points.
    /// </summary>
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(ChartSeries));
    public static readonly BindableProperty XBindingPathProperty = BindableProperty.Create(nameof(XBindingPath), typeof(string), typeof(ChartSeries));
    public static readonly BindableProperty YBindingPathProperty = BindableProperty.Create(nameof(YBindingPath), typeof(string), typeof(ChartSeries));
    public static readonly BindableProperty PaletteBrushesProperty = BindableProperty.Create(nameof(PaletteBrushes), typeof(IList<Brush>), typeof(ChartSeries));
    public static readonly BindableProperty ShowDataLabelsProperty = BindableProperty.Create(nameof(ShowDataLabels), typeof(bool), typeof(ChartSeries), false);
    public static readonly BindableProperty EnableTooltipProperty = BindableProperty.Create(nameof(EnableTooltip), typeof(bool), typeof(ChartSeries), false);

    public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public string XBindingPath { get => (string)GetValue(XBindingPathProperty); set => SetValue(XBindingPathProperty, value); }
    public string YBindingPath { get => (string)GetValue(YBindingPathProperty); set => SetValue(YBindingPathProperty, value); }
    public IList<Brush> PaletteBrushes { get => (IList<Brush>)GetValue(PaletteBrushesProperty); set => SetValue(PaletteBrushesProperty, value); }
    public bool ShowDataLabels { get => (bool)GetValue(ShowDataLabelsProperty); set => SetValue(ShowDataLabelsProperty, value); }
    public bool EnableTooltip { get => (bool)GetValue(EnableTooltipProperty); set => SetValue(EnableTooltipProperty, value); }
}

public class ColumnSeries : ChartSeries
{
}

public class LineSeries : ChartSeries
{
}

public class PolarLineSeries : ChartSeries
{
}

public class FastLineSeries : ChartSeries
{
    public static readonly BindableProperty StrokeProperty = BindableProperty.Create(nameof(Stroke), typeof(Brush), typeof(FastLineSeries));
    public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(double), typeof(FastLineSeries), 1d);

    public Brush Stroke { get => (Brush)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
    public double StrokeWidth { get => (double)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
}
