// Stand-in for Syncfusion.Maui.Barcode.SfBarcodeGenerator and QRCode (Syncfusion.Maui.Barcode): holds Value and
// Symbology; it draws no code, it shows the value as text.
namespace Syncfusion.Maui.Barcode;

public class QRCode : BindableObject
{
}

public class SfBarcodeGenerator : ContentView
{
    public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(string), typeof(SfBarcodeGenerator));
    public static readonly BindableProperty SymbologyProperty = BindableProperty.Create(nameof(Symbology), typeof(QRCode), typeof(SfBarcodeGenerator));
    public static readonly BindableProperty ForegroundColorProperty = BindableProperty.Create(nameof(ForegroundColor), typeof(Color), typeof(SfBarcodeGenerator), Colors.Black);

    public string Value { get => (string)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public QRCode Symbology { get => (QRCode)GetValue(SymbologyProperty); set => SetValue(SymbologyProperty, value); }
    public Color ForegroundColor { get => (Color)GetValue(ForegroundColorProperty); set => SetValue(ForegroundColorProperty, value); }

    public SfBarcodeGenerator()
    {
        // Value shows here as plain wrapped text, whereas Syncfusion's SfBarcodeGenerator draws
        // the barcode of Value in the chosen Symbology, with ForegroundColor as the bar colour.
        var text = new Label { FontSize = 8, LineBreakMode = LineBreakMode.CharacterWrap };
        text.SetBinding(Label.TextProperty, new Binding(nameof(Value), source: this));
        text.SetBinding(Label.TextColorProperty, new Binding(nameof(ForegroundColor), source: this));
        Content = text;
    }
}
