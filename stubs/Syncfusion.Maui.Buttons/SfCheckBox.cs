// Stand-in for Syncfusion.Maui.Buttons.SfCheckBox (Syncfusion.Maui.Buttons): a check box whose IsChecked the pages
// read; a change raises StateChanged (the pages' testmodeCheckBox_StateChanged handlers).
namespace Syncfusion.Maui.Buttons;

public class SfCheckBox : CheckBox
{
    public event EventHandler<StateChangedEventArgs> StateChanged;

    public SfCheckBox() => CheckedChanged += (s, e) => StateChanged?.Invoke(this, new StateChangedEventArgs());
}
