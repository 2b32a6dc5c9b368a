/*
 * MAUI page code-behind; construction just loads the markup-defined layout, adding no logic.
 */
using Microsoft.Maui.Controls;

namespace TalmeRix;

public partial class LanguageSelectPage : ContentPage
{
    public LanguageSelectPage()
    {
        InitializeComponent();
    }
}
