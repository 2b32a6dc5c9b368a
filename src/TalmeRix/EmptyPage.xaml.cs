/*
 * MAUI page code-behind whose constructor only builds the XAML-declared content.
 */
using Microsoft.Maui.Controls;

namespace TalmeRix;

public partial class EmptyPage : ContentPage
{
    public EmptyPage()
    {
        InitializeComponent();
    }
}
