using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using TalmeRix.PELTAVIAInterfacesHandlers;
using TalmeRix.DatabaseModels;
using Microsoft.Maui;
using Microsoft.Maui.Essentials;
using TalmeRix.AXIUI;
using TalmeRix.AXUIAssets;
using TalmeRix.AXIUI.AXIUIComponents;
using TalmeRix.BackEndModules;
using static System.Collections.Specialized.BitVector32;
using System.Security.Authentication.ExtendedProtection;
using Azure;
using Camera.MAUI;
using Microsoft.UI.Xaml;
#if !IOS 
using Microsoft.CognitiveServices.Speech;
#endif


#pragma warning disable CA1416

namespace TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;

public partial class CPRTrainingDetailsResultPanelComponentView : ContentView
{
}
