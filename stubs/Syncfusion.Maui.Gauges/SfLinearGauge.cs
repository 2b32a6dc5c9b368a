// Stand-in for Syncfusion.Maui.Gauges.SfLinearGauge and its parts (BarPointer, LinearShapePointer, LinearRange,
// LinearLineStyle) (Syncfusion.Maui.Gauges): the gauge holds its scale, pointers and ranges and shows the bar
// pointers' Child views; the scale is not drawn.
using System.Collections.ObjectModel;

namespace Syncfusion.Maui.Gauges;

/// <summary>
/// Only the bar pointers' Child views are shown, all stacked in one Grid cell. The scale, ticks,
/// labels, ranges, marker pointers and bar fills are not drawn, and Minimum, Maximum, Orientation
/// and the other scale values are stored but never read. Syncfusion, by contrast, draws the scale
/// and places each pointer and range at its value.
/// </summary>
public enum GaugeOrientation { Horizontal, Vertical }
public enum GaugeElementPosition { Cross, Inside, Outside }

public class LinearLineStyle : BindableObject
{
    public static readonly BindableProperty ThicknessProperty = BindableProperty.Create(nameof(Thickness), typeof(double), typeof(LinearLineStyle), 5d);
    public static readonly BindableProperty CornerStyleProperty = BindableProperty.Create(nameof(CornerStyle), typeof(CornerStyle), typeof(LinearLineStyle), CornerStyle.BothFlat);

    public double Thickness { get => (double)GetValue(ThicknessProperty); set => SetValue(ThicknessProperty, value); }
    public CornerStyle CornerStyle { get => (CornerStyle)GetValue(CornerStyleProperty); set => SetValue(CornerStyleProperty, value); }
}

public class LinearShapePointer : BindableObject
{
    public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(LinearShapePointer), 0d);
    public static readonly BindableProperty FillProperty = BindableProperty.Create(nameof(Fill), typeof(Brush), typeof(LinearShapePointer));

    public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public Brush Fill { get => (Brush)GetValue(FillProperty); set => SetValue(FillProperty, value); }
}

public class BarPointer : BindableObject
{
    static BindableProperty Make<T>(string name, T value = default) => BindableProperty.Create(name, typeof(T), typeof(BarPointer), value);

    public static readonly BindableProperty ValueProperty = Make(nameof(Value), 0d);
    public static readonly BindableProperty PointerSizeProperty = Make(nameof(PointerSize), 5d);
    public static readonly BindableProperty FillProperty = Make<Brush>(nameof(Fill));
    public static readonly BindableProperty PositionProperty = Make(nameof(Position), GaugeElementPosition.Cross);
    public static readonly BindableProperty OffsetProperty = Make(nameof(Offset), 0d);
    public static readonly BindableProperty CornerStyleProperty = Make(nameof(CornerStyle), CornerStyle.BothFlat);
    public static readonly BindableProperty ChildProperty = Make<View>(nameof(Child));

    public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public double PointerSize { get => (double)GetValue(PointerSizeProperty); set => SetValue(PointerSizeProperty, value); }
    public Brush Fill { get => (Brush)GetValue(FillProperty); set => SetValue(FillProperty, value); }
    public GaugeElementPosition Position { get => (GaugeElementPosition)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
    public double Offset { get => (double)GetValue(OffsetProperty); set => SetValue(OffsetProperty, value); }
    public CornerStyle CornerStyle { get => (CornerStyle)GetValue(CornerStyleProperty); set => SetValue(CornerStyleProperty, value); }
    public View Child { get => (View)GetValue(ChildProperty); set => SetValue(ChildProperty, value); }
}

public class LinearRange : BindableObject
{
    static BindableProperty Make<T>(string name, T value = default) => BindableProperty.Create(name, typeof(T), typeof(LinearRange), value);

    public static readonly BindableProperty StartValueProperty = Make(nameof(StartValue), 0d);
    public static readonly BindableProperty EndValueProperty = Make(nameof(EndValue), 0d);
    public static readonly BindableProperty FillProperty = Make<Brush>(nameof(Fill));
    public static readonly BindableProperty PositionProperty = Make(nameof(Position), GaugeElementPosition.Cross);
    public static readonly BindableProperty StartWidthProperty = Make(nameof(StartWidth), 5d);
    public static readonly BindableProperty EndWidthProperty = Make(nameof(EndWidth), 5d);

    public double StartValue { get => (double)GetValue(StartValueProperty); set => SetValue(StartValueProperty, value); }
    public double EndValue { get => (double)GetValue(EndValueProperty); set => SetValue(EndValueProperty, value); }
    public Brush Fill { get => (Brush)GetValue(FillProperty); set => SetValue(FillProperty, value); }
    public GaugeElementPosition Position { get => (GaugeElementPosition)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
    public double StartWidth { get => (double)GetValue(StartWidthProperty); set => SetValue(StartWidthProperty, value); }
    public double EndWidth { get => (double)GetValue(EndWidthProperty); set => SetValue(EndWidthProperty, value); }
}

public class SfLinearGauge : ContentView
{
    static BindableProperty Make<T>(string name, T value = default) => BindableProperty.Create(name, typeof(T), typeof(SfLinearGauge), value);

    public static readonly BindableProperty MinimumProperty = Make(nameof(Minimum), 0d);
    public static readonly BindableProperty MaximumProperty = Make(nameof(Maximum), 100d);
    public static readonly BindableProperty OrientationProperty = Make(nameof(Orientation), GaugeOrientation.Horizontal);
    public static readonly BindableProperty IsInversedProperty = Make(nameof(IsInversed), false);
    public static readonly BindableProperty IsMirroredProperty = Make(nameof(IsMirrored), false);
    public static readonly BindableProperty ShowLabelsProperty = Make(nameof(ShowLabels), true);
    public static readonly BindableProperty ShowTicksProperty = Make(nameof(ShowTicks), true);
    public static readonly BindableProperty LineStyleProperty = Make<LinearLineStyle>(nameof(LineStyle));

    public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
    public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
    public GaugeOrientation Orientation { get => (GaugeOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
    public bool IsInversed { get => (bool)GetValue(IsInversedProperty); set => SetValue(IsInversedProperty, value); }
    public bool IsMirrored { get => (bool)GetValue(IsMirroredProperty); set => SetValue(IsMirroredProperty, value); }
    public bool ShowLabels { get => (bool)GetValue(ShowLabelsProperty); set => SetValue(ShowLabelsProperty, value); }
    public bool ShowTicks { get => (bool)GetValue(ShowTicksProperty); set => SetValue(ShowTicksProperty, value); }
    public LinearLineStyle LineStyle { get => (LinearLineStyle)GetValue(LineStyleProperty); set => SetValue(LineStyleProperty, value); }
    public ObservableCollection<BarPointer> BarPointers { get; }
    public ObservableCollection<LinearShapePointer> MarkerPointers { get; }
    public ObservableCollection<LinearRange> Ranges { get; }

    readonly Grid children = new();

    public SfLinearGauge()
    {
        BarPointers = Inherit.Collection<BarPointer>(this, Show, nameof(BarPointer.Child));
        MarkerPointers = Inherit.Collection<LinearShapePointer>(this);
        Ranges = Inherit.Collection<LinearRange>(this);
        Content = children;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        Inherit.Push(this, BarPointers, MarkerPointers, Ranges);
    }

    void Show()
    {
        children.Clear();
        foreach (var pointer in BarPointers)
            if (pointer.Child != null) children.Add(pointer.Child);
    }
}
