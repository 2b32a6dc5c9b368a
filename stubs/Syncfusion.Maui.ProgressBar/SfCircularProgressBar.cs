// Stand-in for Syncfusion.Maui.ProgressBar.SfCircularProgressBar (Syncfusion.Maui.ProgressBar): holds Progress
// (0-100) and shows it as a bar behind its centre Content.
namespace Syncfusion.Maui.ProgressBar;

public class SfCircularProgressBar : Grid
{
    public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(SfCircularProgressBar), 0d,
        propertyChanged: (b, o, n) => ((SfCircularProgressBar)b).bar.Progress = Math.Clamp((double)n / 100, 0, 1));
    public static readonly BindableProperty AnimationDurationProperty = BindableProperty.Create(nameof(AnimationDuration), typeof(double), typeof(SfCircularProgressBar), 1500d);
    public static readonly BindableProperty ProgressFillProperty = BindableProperty.Create(nameof(ProgressFill), typeof(Brush), typeof(SfCircularProgressBar),
        propertyChanged: (b, o, n) => ((SfCircularProgressBar)b).bar.ProgressColor = (n as SolidColorBrush)?.Color);
    public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(SfCircularProgressBar),
        propertyChanged: (b, o, n) => { var g = (SfCircularProgressBar)b; if (o is View v) g.Remove(v); if (n is View w) g.Add(w); });

    public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
    public double AnimationDuration { get => (double)GetValue(AnimationDurationProperty); set => SetValue(AnimationDurationProperty, value); }
    public Brush ProgressFill { get => (Brush)GetValue(ProgressFillProperty); set => SetValue(ProgressFillProperty, value); }
    public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

    /// <summary>
    /// Progress shows as a flat bar along the bottom rather than a ring, and AnimationDuration is
    /// unused, so changes jump without animation.
    /// </summary>
    readonly Microsoft.Maui.Controls.ProgressBar bar = new() { VerticalOptions = LayoutOptions.End };

    public SfCircularProgressBar() => Add(bar);
}
