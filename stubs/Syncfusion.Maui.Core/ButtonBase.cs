// Stand-in for Syncfusion.Maui.Core.ButtonBase (Syncfusion.Maui.Core): the base of SfButton that holds the
// command, the icon and the ripple flag as bindable properties (callers set them through ButtonBase.XxxProperty).
using System.Windows.Input;

namespace Syncfusion.Maui.Core;

/// <summary>
/// Only holds these values as bindable properties: nothing here draws the icon, shows a ripple or
/// runs Command on a tap, which the Syncfusion button does.
/// </summary>
public enum Alignment { Default, Start, Center, End, Left, Right, Top = 6, VerticalCenter, CenterLeft }

public class ButtonBase : ContentView
{
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ButtonBase));
    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ButtonBase));
    public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(ButtonBase));
    public static readonly BindableProperty ImageSizeProperty = BindableProperty.Create(nameof(ImageSize), typeof(double), typeof(ButtonBase), 18d);
    public static readonly BindableProperty ImageAlignmentProperty = BindableProperty.Create(nameof(ImageAlignment), typeof(Alignment), typeof(ButtonBase), Alignment.Default);
    public static readonly BindableProperty ShowIconProperty = BindableProperty.Create(nameof(ShowIcon), typeof(bool), typeof(ButtonBase), false);
    public static readonly BindableProperty EnableRippleEffectProperty = BindableProperty.Create(nameof(EnableRippleEffect), typeof(bool), typeof(ButtonBase), true);

    public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
    public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
    public double ImageSize { get => (double)GetValue(ImageSizeProperty); set => SetValue(ImageSizeProperty, value); }
    public Alignment ImageAlignment { get => (Alignment)GetValue(ImageAlignmentProperty); set => SetValue(ImageAlignmentProperty, value); }
    public bool ShowIcon { get => (bool)GetValue(ShowIconProperty); set => SetValue(ShowIconProperty, value); }
    public bool EnableRippleEffect { get => (bool)GetValue(EnableRippleEffectProperty); set => SetValue(EnableRippleEffectProperty, value); }
}
