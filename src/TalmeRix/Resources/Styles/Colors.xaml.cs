/*
 * Code-behind for a MAUI resource dictionary whose XAML is compiled at build time.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace TalmeRix.Resources.Styles;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class Colors : ResourceDictionary
{
    public Colors()
    {
        // Loads the entries declared in the paired XAML; skipping it leaves the dictionary empty.
        InitializeComponent();
    }
}
