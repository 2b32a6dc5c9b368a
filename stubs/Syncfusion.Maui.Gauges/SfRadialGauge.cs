// Stand-in for Syncfusion.Maui.Gauges.SfRadialGauge and its parts (RadialAxis, RadialPointer, RangePointer,
// NeedlePointer, RadialRange, GaugeAnnotation, RadialLineStyle) (Syncfusion.Maui.Gauges): the gauge holds its
// axes with their pointers, ranges and annotations; it shows the annotations' views, the dial is not drawn.
using System.Collections.ObjectModel;

namespace Syncfusion.Maui.Gauges;

/// <summary>
/// Only the annotations' Content views are shown, laid over each other in one Grid cell, and
/// DirectionValue and PositionFactor are ignored. The axis line, labels, ticks, ranges and pointers
/// are not drawn, and no pointer animates. Syncfusion, by contrast, draws the dial and places each
/// annotation at its angle and at its distance from the centre.
/// </summary>
public enum GaugeLabelsPosition { Inside, Outside }
public enum CornerStyle { BothFlat, BothCurve }
public enum AnnotationDirection { Angle }

public class RadialLineStyle : BindableObject
{
    public static readonly BindableProperty ThicknessProperty = BindableProperty.Create(nameof(Thickness), typeof(double), typeof(RadialLineStyle), 10d);
    public double Thickness { get => (double)GetValue(ThicknessProperty); set => SetValue(ThicknessProperty, value); }
}

public class RadialPointer : BindableObject
{
    public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(RadialPointer), 0d);
    public static readonly BindableProperty EnableAnimationProperty = BindableProperty.Create(nameof(EnableAnimation), typeof(bool), typeof(RadialPointer), false);

    public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public bool EnableAnimation { get => (bool)GetValue(EnableAnimationProperty); set => SetValue(EnableAnimationProperty, value); }
}

public class RangePointer : RadialPointer
{
    public static readonly BindableProperty CornerStyleProperty = BindableProperty.Create(nameof(CornerStyle), typeof(CornerStyle), typeof(RangePointer), CornerStyle.BothFlat);
    public static readonly BindableProperty PointerWidthProperty = BindableProperty.Create(nameof(PointerWidth), typeof(double), typeof(RangePointer), 10d);
    public static readonly BindableProperty FillProperty = BindableProperty.Create(nameof(Fill), typeof(Brush), typeof(RangePointer));

    public CornerStyle CornerStyle { get => (CornerStyle)GetValue(CornerStyleProperty); set => SetValue(CornerStyleProperty, value); }
    public double PointerWidth { get => (double)GetValue(PointerWidthProperty); set => SetValue(PointerWidthProperty, value); }
    public Brush Fill { get => (Brush)GetValue(FillProperty); set => SetValue(FillProperty, value); }
}

public class NeedlePointer : RadialPointer
{
    static BindableProperty Make<T>(string name, T value = default) => BindableProperty.Create(name, typeof(T), typeof(NeedlePointer), value);

    public static readonly BindableProperty NeedleStartWidthProperty = Make(nameof(NeedleStartWidth), 0d);
    public static readonly BindableProperty NeedleEndWidthProperty = Make(nameof(NeedleEndWidth), 5d);
    public static readonly BindableProperty NeedleFillProperty = Make<Brush>(nameof(NeedleFill));
    public static readonly BindableProperty KnobFillProperty = Make<Brush>(nameof(KnobFill));
    public static readonly BindableProperty KnobStrokeProperty = Make<Brush>(nameof(KnobStroke));
    public static readonly BindableProperty KnobRadiusProperty = Make(nameof(KnobRadius), 0.08);
    public static readonly BindableProperty KnobStrokeThicknessProperty = Make(nameof(KnobStrokeThickness), 0d);
    public static readonly BindableProperty TailFillProperty = Make<Brush>(nameof(TailFill));
    public static readonly BindableProperty TailLengthProperty = Make(nameof(TailLength), 0d);
    public static readonly BindableProperty TailWidthProperty = Make(nameof(TailWidth), 0d);

    public double NeedleStartWidth { get => (double)GetValue(NeedleStartWidthProperty); set => SetValue(NeedleStartWidthProperty, value); }
    public double NeedleEndWidth { get => (double)GetValue(NeedleEndWidthProperty); set => SetValue(NeedleEndWidthProperty, value); }
    public Brush NeedleFill { get => (Brush)GetValue(NeedleFillProperty); set => SetValue(NeedleFillProperty, value); }
    public Brush KnobFill { get => (Brush)GetValue(KnobFillProperty); set => SetValue(KnobFillProperty, value); }
    public Brush KnobStroke { get => (Brush)GetValue(KnobStrokeProperty); set => SetValue(KnobStrokeProperty, value); }
    public double KnobRadius { get => (double)GetValue(KnobRadiusProperty); set => SetValue(KnobRadiusProperty, value); }
    public double KnobStrokeThickness { get => (double)GetValue(KnobStrokeThicknessProperty); set => SetValue(KnobStrokeThicknessProperty, value); }
    public Brush TailFill { get => (Brush)GetValue(TailFillProperty); set => SetValue(TailFillProperty, value); }
    public double TailLength { get => (double)GetValue(TailLengthProperty); set => SetValue(TailLengthProperty, value); }
    public double TailWidth { get => (double)GetValue(TailWidthProperty); set => SetValue(TailWidthProperty, value); }
}

public class RadialRange : BindableObject
{
    public static readonly BindableProperty StartValueProperty = BindableProperty.Create(nameof(StartValue), typeof(double), typeof(RadialRange), 0d);
    public static readonly BindableProperty EndValueProperty = BindableProperty.Create(nameof(EndValue), typeof(double), typeof(RadialRange), 0d);
    public static readonly BindableProperty FillProperty = BindableProperty.Create(nameof(Fill), typeof(Brush), typeof(RadialRange));

    public double StartValue { get => (double)GetValue(StartValueProperty); set => SetValue(StartValueProperty, value); }
    public double EndValue { get => (double)GetValue(EndValueProperty); set => SetValue(EndValueProperty, value); }
    public Brush Fill { get => (Brush)GetValue(FillProperty); set => SetValue(FillProperty, value); }
}

public class GaugeAnnotation : BindableObject
{
    public static readonly BindableProperty DirectionUnitProperty = BindableProperty.Create(nameof(DirectionUnit), typeof(AnnotationDirection), typeof(GaugeAnnotation), AnnotationDirection.Angle);
    public static readonly BindableProperty DirectionValueProperty = BindableProperty.Create(nameof(DirectionValue), typeof(double), typeof(GaugeAnnotation), 0d);
    public static readonly BindableProperty PositionFactorProperty = BindableProperty.Create(nameof(PositionFactor), typeof(double), typeof(GaugeAnnotation), 0d);
    public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(GaugeAnnotation));

    public AnnotationDirection DirectionUnit { get => (AnnotationDirection)GetValue(DirectionUnitProperty); set => SetValue(DirectionUnitProperty, value); }
    public double DirectionValue { get => (double)GetValue(DirectionValueProperty); set => SetValue(DirectionValueProperty, value); }
    public double PositionFactor { get => (double)GetValue(PositionFactorProperty); set => SetValue(PositionFactorProperty, value); }
    public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
}

public class RadialAxis : BindableObject
{
    static BindableProperty Make<T>(string name, T value = default) => BindableProperty.Create(name, typeof(T), typeof(RadialAxis), value);

    public static readonly BindableProperty MaximumProperty = Make(nameof(Maximum), 100d);
    public static readonly BindableProperty IntervalProperty = Make(nameof(Interval), double.NaN);
    public static readonly BindableProperty StartAngleProperty = Make(nameof(StartAngle), 130d);
    public static readonly BindableProperty EndAngleProperty = Make(nameof(EndAngle), 50d);
    public static readonly BindableProperty ShowLabelsProperty = Make(nameof(ShowLabels), true);
    public static readonly BindableProperty LabelPositionProperty = Make(nameof(LabelPosition), GaugeLabelsPosition.Inside);
    public static readonly BindableProperty LabelOffsetProperty = Make(nameof(LabelOffset), double.NaN);
    public static readonly BindableProperty CanRotateLabelsProperty = Make(nameof(CanRotateLabels), false);
    public static readonly BindableProperty AxisLineStyleProperty = Make<RadialLineStyle>(nameof(AxisLineStyle));
    public static readonly BindableProperty BackgroundProperty = Make<Brush>(nameof(Background));

    public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
    public double Interval { get => (double)GetValue(IntervalProperty); set => SetValue(IntervalProperty, value); }
    public double StartAngle { get => (double)GetValue(StartAngleProperty); set => SetValue(StartAngleProperty, value); }
    public double EndAngle { get => (double)GetValue(EndAngleProperty); set => SetValue(EndAngleProperty, value); }
    public bool ShowLabels { get => (bool)GetValue(ShowLabelsProperty); set => SetValue(ShowLabelsProperty, value); }
    public GaugeLabelsPosition LabelPosition { get => (GaugeLabelsPosition)GetValue(LabelPositionProperty); set => SetValue(LabelPositionProperty, value); }
    public double LabelOffset { get => (double)GetValue(LabelOffsetProperty); set => SetValue(LabelOffsetProperty, value); }
    public bool CanRotateLabels { get => (bool)GetValue(CanRotateLabelsProperty); set => SetValue(CanRotateLabelsProperty, value); }
    public RadialLineStyle AxisLineStyle { get => (RadialLineStyle)GetValue(AxisLineStyleProperty); set => SetValue(AxisLineStyleProperty, value); }
    public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
    public ObservableCollection<RadialPointer> Pointers { get; }
    public ObservableCollection<RadialRange> Ranges { get; }
    public ObservableCollection<GaugeAnnotation> Annotations { get; }

    internal event Action AnnotationsChanged;

    public RadialAxis()
    {
        Pointers = Inherit.Collection<RadialPointer>(this);
        Ranges = Inherit.Collection<RadialRange>(this);
        Annotations = Inherit.Collection<GaugeAnnotation>(this, () => AnnotationsChanged?.Invoke(), nameof(GaugeAnnotation.Content));
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        Inherit.Push(this, Pointers, Ranges, Annotations);
    }
}

[ContentProperty(nameof(Axes))]
public class SfRadialGauge : ContentView
{
    public ObservableCollection<RadialAxis> Axes { get; }

    readonly Grid annotations = new();

    public SfRadialGauge()
    {
        Axes = Inherit.Collection<RadialAxis>(this, Show);
        Content = annotations;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        Inherit.Push(this, Axes);
    }

    // The annotations' views (the score texts) are laid over each other in the gauge's place.
    void Show()
    {
        annotations.Clear();
        foreach (var axis in Axes)
        {
            axis.AnnotationsChanged -= Show;
            axis.AnnotationsChanged += Show;
            foreach (var annotation in axis.Annotations)
                if (annotation.Content != null) annotations.Add(annotation.Content);
        }
    }
}
