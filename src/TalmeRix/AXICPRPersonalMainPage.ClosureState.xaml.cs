using TalmeRix.AXIUI.AXIUIComponents;
using Microsoft.Maui.Layouts;
#if WINDOWS
using ImageView = Microsoft.UI.Xaml.Controls.Image;
using Button = Microsoft.UI.Xaml.Controls.Button;
using TabView = Syncfusion.Maui.TabView.SfTabView;
#else
using TabView = Syncfusion.Maui.TabView.SfTabView;
#endif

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
