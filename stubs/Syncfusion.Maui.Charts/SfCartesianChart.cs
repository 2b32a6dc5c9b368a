// Stand-in for Syncfusion.Maui.Charts.SfCartesianChart, SfPolarChart and the zoom and tooltip behaviours
// (Syncfusion.Maui.Charts): the charts hold their axes, series and behaviours (the cartesian one shows its Title); the plot
// itself is not drawn.
using System.Collections.ObjectModel;

namespace Syncfusion.Maui.Charts;

/// <summary>
/// Y is missing here, whereas Syncfusion's ZoomMode also has it for zooming along the y axis only.
/// </summary>
public enum ZoomMode { X, XY }

public class ChartZoomPanBehavior : BindableObject
{
    public static readonly BindableProperty EnablePinchZoomingProperty = BindableProperty.Create(nameof(EnablePinchZooming), typeof(bool), typeof(ChartZoomPanBehavior), true);
    public static readonly BindableProperty EnableDirectionalZoomingProperty = BindableProperty.Create(nameof(EnableDirectionalZooming), typeof(bool), typeof(ChartZoomPanBehavior), false);
    public static readonly BindableProperty EnablePanningProperty = BindableProperty.Create(nameof(EnablePanning), typeof(bool), typeof(ChartZoomPanBehavior), true);
    public static readonly BindableProperty ZoomModeProperty = BindableProperty.Create(nameof(ZoomMode), typeof(ZoomMode), typeof(ChartZoomPanBehavior), ZoomMode.XY);
    public static readonly BindableProperty MaximumZoomLevelProperty = BindableProperty.Create(nameof(MaximumZoomLevel), typeof(double), typeof(ChartZoomPanBehavior), double.NaN);

    public bool EnablePinchZooming { get => (bool)GetValue(EnablePinchZoomingProperty); set => SetValue(EnablePinchZoomingProperty, value); }
    public bool EnableDirectionalZooming { get => (bool)GetValue(EnableDirectionalZoomingProperty); set => SetValue(EnableDirectionalZoomingProperty, value); }
    public bool EnablePanning { get => (bool)GetValue(EnablePanningProperty); set => SetValue(EnablePanningProperty, value); }
    public ZoomMode ZoomMode { get => (ZoomMode)GetValue(ZoomModeProperty); set => SetValue(ZoomModeProperty, value); }
    public double MaximumZoomLevel { get => (double)GetValue(MaximumZoomLevelProperty); set => SetValue(MaximumZoomLevelProperty, value); }
}

public class ChartTooltipBehavior : BindableObject
{
}

[ContentProperty(nameof(Series))]
public class SfCartesianChart : ContentView
{
    /// <summary>
    /// Setting Title replaces the whole Content, using a View as it is and anything else as a
    /// Label's text, so the chart shows only its title, whereas Syncfusion's chart draws the title
    /// above the plot area.
    /// </summary>
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(object), typeof(SfCartesianChart),
        propertyChanged: (b, o, n) => ((SfCartesianChart)b).Content = n as View ?? new Label { Text = n?.ToString() });
    public static readonly BindableProperty IsTransposedProperty = BindableProperty.Create(nameof(IsTransposed), typeof(bool), typeof(SfCartesianChart), false);
    /// <summary>
    /// ZoomPanBehavior is only stored and no pinch, pan or zoom gesture is handled, whereas
    /// Syncfusion's chart zooms and pans according to this behavior.
    /// </summary>
    public static readonly BindableProperty ZoomPanBehaviorProperty = BindableProperty.Create(nameof(ZoomPanBehavior), typeof(ChartZoomPanBehavior), typeof(SfCartesianChart));
    public static readonly BindableProperty TooltipBehaviorProperty = BindableProperty.Create(nameof(TooltipBehavior), typeof(ChartTooltipBehavior), typeof(SfCartesianChart));

    public object Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public bool IsTransposed { get => (bool)GetValue(IsTransposedProperty); set => SetValue(IsTransposedProperty, value); }
    public ChartZoomPanBehavior ZoomPanBehavior { get => (ChartZoomPanBehavior)GetValue(ZoomPanBehaviorProperty); set => SetValue(ZoomPanBehaviorProperty, value); }
    public ChartTooltipBehavior TooltipBehavior { get => (ChartTooltipBehavior)GetValue(TooltipBehaviorProperty); set => SetValue(TooltipBehaviorProperty, value); }
    public ObservableCollection<ChartAxis> XAxes { get; }
    public ObservableCollection<ChartAxis> YAxes { get; }
    public ObservableCollection<ChartSeries> Series { get; }

    public SfCartesianChart()
    {
        XAxes = Inherit.Collection<ChartAxis>(this);
        YAxes = Inherit.Collection<ChartAxis>(this);
        Series = Inherit.Collection<ChartSeries>(this);
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        Inherit.Push(this, XAxes, YAxes, Series);
    }
}

[ContentProperty(nameof(Series))]
public class SfPolarChart : ContentView
{
    public static readonly BindableProperty PrimaryAxisProperty = BindableProperty.Create(nameof(PrimaryAxis), typeof(ChartAxis), typeof(SfPolarChart),
        propertyChanged: (b, o, n) => Inherit.Push(b, new[] { n }));
    public static readonly BindableProperty SecondaryAxisProperty = BindableProperty.Create(nameof(SecondaryAxis), typeof(ChartAxis), typeof(SfPolarChart),
        propertyChanged: (b, o, n) => Inherit.Push(b, new[] { n }));

    public ChartAxis PrimaryAxis { get => (ChartAxis)GetValue(PrimaryAxisProperty); set => SetValue(PrimaryAxisProperty, value); }
    public ChartAxis SecondaryAxis { get => (ChartAxis)GetValue(SecondaryAxisProperty); set => SetValue(SecondaryAxisProperty, value); }
    public ObservableCollection<ChartSeries> Series { get; }

    public SfPolarChart() => Series = Inherit.Collection<ChartSeries>(this);

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        Inherit.Push(this, Series, new[] { PrimaryAxis, SecondaryAxis });
    }
}
