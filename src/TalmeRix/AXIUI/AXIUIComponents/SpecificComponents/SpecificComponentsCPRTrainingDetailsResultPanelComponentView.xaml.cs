using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using Microsoft.Maui;
using Microsoft.Maui.Essentials;
using TalmeRix.AXIUI;
using TalmeRix.AXIUI.AXIUIComponents;
using static System.Collections.Specialized.BitVector32;
using System.Security.Authentication.ExtendedProtection;
using Azure;
using Camera.MAUI;
#if !IOS 
#endif


#pragma warning disable CA1416

namespace TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;

public partial class CPRTrainingDetailsResultPanelComponentView : ContentView
{
}
