using TalmeRix.AXICPRControllers.AXICPRPageViewControllers;
using TalmeRix.AXICPRCoreInstance.AXICPRFramework;
using TalmeRix.AXICPRPageControllers.Bias;
using TalmeRix.AXIUI.AXIUIComponents;
using PELTAVIAPageTypeArguments = TalmeRix.AXIUI.AXIUIComponents.PELTAVIAPageTypeArguments;
using TalmeRix.AXIUI.AXIUIContainers;
using Microsoft.Maui.Layouts;
using TalmeRix.PELTAVIAInternalsControllers.PELTAVIAInternalsViewControllers;
#if WINDOWS
using ImageView = Microsoft.UI.Xaml.Controls.Image;
using Button = Microsoft.UI.Xaml.Controls.Button;
using TabView = Syncfusion.Maui.TabView.SfTabView;
#else
using TabView = Syncfusion.Maui.TabView.SfTabView;
#endif
using TalmeRix.AXIUI.AXIUIControllers;

#if WINDOWS
using Page = Microsoft.Maui.Controls.ContentPage;
using TalmeRix.AXICPRPageControllers.Work;
#endif

namespace TalmeRix;

public partial class AXICPRPersonalMainPage : ContentPage
{
	private sealed partial class PageClosureState
	{
		public PageClosureState()
		{
			
		}
	}
}
