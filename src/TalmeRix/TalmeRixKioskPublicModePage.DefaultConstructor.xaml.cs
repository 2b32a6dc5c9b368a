/*
 * Builds the page's XAML-defined interface whenever the page is created without arguments.
 */
using TalmeRix.PELTAVIAGlobal.PELTAVIAGlobalVersion4.Version4;
using TalmeRix.PELTAVIAGlobal.PELTAVIAGlobalVersion3;
using TalmeRix.AXIUI;
using TalmeRix.PELTAVIAGlobal.PELTAVIAGlobalKiosk;
using TalmeRix.AXIUXKioskPublicMode;
using TalmeRix.AXIUI.AXIUIObjectClass;
using TalmeRix.PELTAVIAGlobal.PELTAVIAGlobalKioskPlan;
using TalmeRix.PELTAVIAGlobal;

namespace TalmeRix;

#region CONSTRUCTOR
public partial class TalmeRixKioskPublicModePage : ContentPage
{
	public TalmeRixKioskPublicModePage()
	{
		// Loads the page's XAML and creates its named elements, so named controls are only usable
		// after this call.
		InitializeComponent();
	}



}
#endregion
