/*
 * Creates the report view panel and loads its XAML-declared layout during construction, before any
 * other use.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;

namespace TalmeRix.Views;

public partial class CPREvalReportViewPanel : ContentView
{
    public CPREvalReportViewPanel()
    {
        InitializeComponent();

    }
}
