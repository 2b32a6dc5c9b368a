/*
 * MAUI content view whose constructor only builds the layout declared in its XAML.
 */
using CommunityToolkit.Maui.Converters;
using DravaRen.Helpers;

namespace TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;

public partial class CPREvalResultItemView : ContentView
{
	public CPREvalResultItemView()
	{
		InitializeComponent();
	}
}
