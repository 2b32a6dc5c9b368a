// Stand-in for Syncfusion.Maui.Buttons.SfRadioButton, SfRadioGroup, CheckedChangedEventArgs and
// StateChangedEventArgs (the args of SfCheckBox.StateChanged) (Syncfusion.Maui.Buttons): radio buttons in a group, one checked at a time; the group
// raises CheckedChanged with the newly checked button as sender.
namespace Syncfusion.Maui.Buttons;

public class CheckedChangedEventArgs : EventArgs
{
}

public class StateChangedEventArgs : EventArgs
{
}

public class SfRadioButton : RadioButton
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfRadioButton),
        propertyChanged: (b, o, n) => ((SfRadioButton)b).Content = n);

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
}

public class SfRadioGroup : StackLayout
{
    readonly string group = Guid.NewGuid().ToString();

    public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

    protected override void OnChildAdded(Element child)
    {
        base.OnChildAdded(child);
        if (child is not SfRadioButton button) return;
        button.GroupName = group;
        button.CheckedChanged += (s, e) =>
        {
            if (e.Value) CheckedChanged?.Invoke(button, new CheckedChangedEventArgs());
        };
    }
}
