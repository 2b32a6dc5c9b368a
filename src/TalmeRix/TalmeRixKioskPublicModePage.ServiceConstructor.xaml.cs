/*
 * Builds the kiosk public-mode page, a MAUI ContentPage, by loading the layout declared in its
 * XAML.
 */
using TalmeRix.Ctu.Core.Voice;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace TalmeRix;

public partial class TalmeRixKioskPublicModePage : ContentPage
{
	public TalmeRixKioskPublicModePage(ShellNavigationService navService, ChatOpsCommand chatOpsCommand, 
	                           VoiceControllerService voiceControllerService, AzureSpeechService speechService, 
						       CuratorOpsService curatorOpsService, RpcMessenger rpcMessenger, MouthParticleService mouthPartService, 
						       CTensor ctens,
						       IServiceProvider serviceProvider)
	{
        // InitializeComponent creates the XAML-declared elements, so it must run before any code
        // reads a named element on this page.
        InitializeComponent();
    }
}
