// Stand-in for Syncfusion.Maui.Popup.SfPopup and PopupStyle (Syncfusion.Maui.Popup): a box over its place in the
// page that shows while IsOpen, with ContentTemplate's view and a footer (FooterTemplate's view, or accept and
// decline buttons). Accept runs AcceptCommand, decline runs DeclineCommand; both close the popup.
using System.Windows.Input;

namespace Syncfusion.Maui.Popup;

public enum PopupAnimationMode { None, Fade }
public enum PopupBlurIntensity { None, Custom }

public class PopupStyle : BindableObject
{
    /// <summary>
    /// BlurIntensity is never read in this stub, so no blur is applied behind the popup.
    /// </summary>
    public static readonly BindableProperty BlurIntensityProperty = BindableProperty.Create(nameof(BlurIntensity), typeof(PopupBlurIntensity), typeof(PopupStyle), PopupBlurIntensity.None);
    public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(PopupStyle), default(CornerRadius));

    public PopupBlurIntensity BlurIntensity { get => (PopupBlurIntensity)GetValue(BlurIntensityProperty); set => SetValue(BlurIntensityProperty, value); }
    public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
}

public class SfPopup : ContentView
{
    static BindableProperty Make<T>(string name, T value = default) =>
        BindableProperty.Create(name, typeof(T), typeof(SfPopup), value, propertyChanged: (b, o, n) => ((SfPopup)b).Build());

    public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPopup), false, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((SfPopup)b).IsVisible = (bool)n);
    /// <summary>
    /// IsModal is ignored: a tap outside the box never closes this stub, while Syncfusion closes a
    /// non-modal popup on such a tap.
    /// </summary>
    public static readonly BindableProperty IsModalProperty = BindableProperty.Create(nameof(IsModal), typeof(bool), typeof(SfPopup), false);
    /// <summary>
    /// AnimationMode and AnimationDuration are stored but unused, so the popup appears and
    /// disappears at once instead of fading.
    /// </summary>
    public static readonly BindableProperty AnimationModeProperty = BindableProperty.Create(nameof(AnimationMode), typeof(PopupAnimationMode), typeof(SfPopup), PopupAnimationMode.Fade);
    public static readonly BindableProperty AnimationDurationProperty = BindableProperty.Create(nameof(AnimationDuration), typeof(double), typeof(SfPopup), 300d);
    public static readonly BindableProperty ShowCloseButtonProperty = Make(nameof(ShowCloseButton), false);
    /// <summary>
    /// ShowHeader is never read and no header is drawn, unlike Syncfusion, whose popup shows a
    /// header by default.
    /// </summary>
    public static readonly BindableProperty ShowHeaderProperty = BindableProperty.Create(nameof(ShowHeader), typeof(bool), typeof(SfPopup), true);
    public static readonly BindableProperty ShowFooterProperty = Make(nameof(ShowFooter), false);
    public static readonly BindableProperty AcceptButtonTextProperty = BindableProperty.Create(nameof(AcceptButtonText), typeof(string), typeof(SfPopup), "ACCEPT");
    public static readonly BindableProperty DeclineButtonTextProperty = BindableProperty.Create(nameof(DeclineButtonText), typeof(string), typeof(SfPopup), "DECLINE");
    public static readonly BindableProperty AcceptCommandProperty = BindableProperty.Create(nameof(AcceptCommand), typeof(ICommand), typeof(SfPopup));
    public static readonly BindableProperty DeclineCommandProperty = BindableProperty.Create(nameof(DeclineCommand), typeof(ICommand), typeof(SfPopup));
    public static readonly BindableProperty PopupStyleProperty = Make<PopupStyle>(nameof(PopupStyle));
    public static readonly BindableProperty FooterTemplateProperty = Make<DataTemplate>(nameof(FooterTemplate));
    public static readonly BindableProperty ContentTemplateProperty = Make<DataTemplate>(nameof(ContentTemplate));

    public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
    public bool IsModal { get => (bool)GetValue(IsModalProperty); set => SetValue(IsModalProperty, value); }
    public PopupAnimationMode AnimationMode { get => (PopupAnimationMode)GetValue(AnimationModeProperty); set => SetValue(AnimationModeProperty, value); }
    public double AnimationDuration { get => (double)GetValue(AnimationDurationProperty); set => SetValue(AnimationDurationProperty, value); }
    public bool ShowCloseButton { get => (bool)GetValue(ShowCloseButtonProperty); set => SetValue(ShowCloseButtonProperty, value); }
    public bool ShowHeader { get => (bool)GetValue(ShowHeaderProperty); set => SetValue(ShowHeaderProperty, value); }
    public bool ShowFooter { get => (bool)GetValue(ShowFooterProperty); set => SetValue(ShowFooterProperty, value); }
    public string AcceptButtonText { get => (string)GetValue(AcceptButtonTextProperty); set => SetValue(AcceptButtonTextProperty, value); }
    public string DeclineButtonText { get => (string)GetValue(DeclineButtonTextProperty); set => SetValue(DeclineButtonTextProperty, value); }
    public ICommand AcceptCommand { get => (ICommand)GetValue(AcceptCommandProperty); set => SetValue(AcceptCommandProperty, value); }
    public ICommand DeclineCommand { get => (ICommand)GetValue(DeclineCommandProperty); set => SetValue(DeclineCommandProperty, value); }
    public PopupStyle PopupStyle { get => (PopupStyle)GetValue(PopupStyleProperty); set => SetValue(PopupStyleProperty, value); }
    public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
    public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }

    public SfPopup()
    {
        IsVisible = false;
        Build();
    }

    // The views are built inside a ControlTemplate, so the templates' {RelativeSource TemplatedParent}
    // bindings (AcceptCommand, AcceptButtonText...) find this popup.
    void Build() => ControlTemplate = new ControlTemplate(() =>
    {
        var box = new VerticalStackLayout { BackgroundColor = Colors.White, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
        if (ShowCloseButton) box.Add(new Button { Text = "X", HorizontalOptions = LayoutOptions.End, Command = new Command(() => IsOpen = false) });
        if (ContentTemplate?.CreateContent() is View content) box.Add(content);
        if (ShowFooter) box.Add(FooterTemplate?.CreateContent() as View ?? DefaultFooter());
        var border = new Border { Content = box, StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = PopupStyle?.CornerRadius ?? default } };
        // The dimmed overlay covers only the stub's own place in the page, not the whole window as
        // Syncfusion's popup does.
        return new Grid { BackgroundColor = Color.FromRgba(0, 0, 0, 0.4), Children = { border } };
    });

    View DefaultFooter()
    {
        var accept = new Button { Command = new Command(() => Close(AcceptCommand)) };
        accept.SetBinding(Button.TextProperty, new Binding(nameof(AcceptButtonText), source: this));
        var decline = new Button { Command = new Command(() => Close(DeclineCommand)) };
        decline.SetBinding(Button.TextProperty, new Binding(nameof(DeclineButtonText), source: this));
        return new HorizontalStackLayout { HorizontalOptions = LayoutOptions.End, Children = { decline, accept } };
    }

    void Close(ICommand command)
    {
        if (command?.CanExecute(null) == true) command.Execute(null);
        IsOpen = false;
    }
}
