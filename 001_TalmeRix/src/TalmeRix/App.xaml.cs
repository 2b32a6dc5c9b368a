using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace TalmeRix;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        return new Window(new EmptyPage());
    }
}
