// Stand-in for the axes of Syncfusion.Maui.Charts (ChartAxis, NumericalAxis, CategoryAxis, DateTimeAxis) and their
// title, tick and line styles: they hold what the chart pages set; nothing is drawn.
namespace Syncfusion.Maui.Charts;

/// <summary>
/// Only None and MultipleRows exist here, whereas Syncfusion's enum also has Hide and Wrap.
/// </summary>
public enum AxisLabelsIntersectAction { None, MultipleRows }

public class ChartAxisTitle : BindableObject
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ChartAxisTitle));
    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
}

public class ChartLineStyle : BindableObject
{
    public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(double), typeof(ChartLineStyle), 1d);
    public double StrokeWidth { get => (double)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
}

public class ChartAxisTickStyle : BindableObject
{
    public static readonly BindableProperty StrokeProperty = BindableProperty.Create(nameof(Stroke), typeof(Brush), typeof(ChartAxisTickStyle));
    public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(double), typeof(ChartAxisTickStyle), 1d);
    public static readonly BindableProperty TickSizeProperty = BindableProperty.Create(nameof(TickSize), typeof(double), typeof(ChartAxisTickStyle), 8d);

    public Brush Stroke { get => (Brush)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
    public double StrokeWidth { get => (double)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
    public double TickSize { get => (double)GetValue(TickSizeProperty); set => SetValue(TickSizeProperty, value); }
}

public class ChartAxis : BindableObject
{
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(ChartAxisTitle), typeof(ChartAxis));
    public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(ChartAxis), true);
    public static readonly BindableProperty ShowMajorGridLinesProperty = BindableProperty.Create(nameof(ShowMajorGridLines), typeof(bool), typeof(ChartAxis), true);
    public static readonly BindableProperty ShowMinorGridLinesProperty = BindableProperty.Create(nameof(ShowMinorGridLines), typeof(bool), typeof(ChartAxis), true);
    public static readonly BindableProperty MajorTickStyleProperty = BindableProperty.Create(nameof(MajorTickStyle), typeof(ChartAxisTickStyle), typeof(ChartAxis));
    public static readonly BindableProperty MinorTickStyleProperty = BindableProperty.Create(nameof(MinorTickStyle), typeof(ChartAxisTickStyle), typeof(ChartAxis));
    public static readonly BindableProperty AxisLineStyleProperty = BindableProperty.Create(nameof(AxisLineStyle), typeof(ChartLineStyle), typeof(ChartAxis));
    public static readonly BindableProperty PlotOffsetStartProperty = BindableProperty.Create(nameof(PlotOffsetStart), typeof(double), typeof(ChartAxis), 0d);
    public static readonly BindableProperty PlotOffsetEndProperty = BindableProperty.Create(nameof(PlotOffsetEnd), typeof(double), typeof(ChartAxis), 0d);
    public static readonly BindableProperty LabelsIntersectActionProperty = BindableProperty.Create(nameof(LabelsIntersectAction), typeof(AxisLabelsIntersectAction), typeof(ChartAxis), AxisLabelsIntersectAction.None);

    public ChartAxisTitle Title { get => (ChartAxisTitle)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
    public bool ShowMajorGridLines { get => (bool)GetValue(ShowMajorGridLinesProperty); set => SetValue(ShowMajorGridLinesProperty, value); }
    public bool ShowMinorGridLines { get => (bool)GetValue(ShowMinorGridLinesProperty); set => SetValue(ShowMinorGridLinesProperty, value); }
    public ChartAxisTickStyle MajorTickStyle { get => (ChartAxisTickStyle)GetValue(MajorTickStyleProperty); set => SetValue(MajorTickStyleProperty, value); }
    public ChartAxisTickStyle MinorTickStyle { get => (ChartAxisTickStyle)GetValue(MinorTickStyleProperty); set => SetValue(MinorTickStyleProperty, value); }
    public ChartLineStyle AxisLineStyle { get => (ChartLineStyle)GetValue(AxisLineStyleProperty); set => SetValue(AxisLineStyleProperty, value); }
    public double PlotOffsetStart { get => (double)GetValue(PlotOffsetStartProperty); set => SetValue(PlotOffsetStartProperty, value); }
    public double PlotOffsetEnd { get => (double)GetValue(PlotOffsetEndProperty); set => SetValue(PlotOffsetEndProperty, value); }
    public AxisLabelsIntersectAction LabelsIntersectAction { get => (AxisLabelsIntersectAction)GetValue(LabelsIntersectActionProperty); set => SetValue(LabelsIntersectActionProperty, value); }
}

public class CategoryAxis : ChartAxis
{
}

public class NumericalAxis : ChartAxis
{
    public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double?), typeof(NumericalAxis));
    public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double?), typeof(NumericalAxis));

    public double? Minimum { get => (double?)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
    public double? Maximum { get => (double?)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
}

public class DateTimeAxis : ChartAxis
{
    public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(DateTime?), typeof(DateTimeAxis));
    public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(DateTime?), typeof(DateTimeAxis));

    public DateTime? Minimum { get => (DateTime?)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
    public DateTime? Maximum { get => (DateTime?)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
}
