/*
 * Builds a .NET MAUI content page whose whole layout comes from its XAML markup, with no setup in
 * code beyond loading that markup.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using System.Net.Mail;
using WpfGraphics = Syncfusion.Maui.Graphics;


using Microsoft.Maui;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Syncfusion.Pdf;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.Graphics;
using Newtonsoft.Json;
using System.Runtime.ExceptionServices;
using Syncfusion.Maui.DataForm;
using RGPopup.Maui.Pages;
using RGPopup.Maui.Extensions;
using Syncfusion.Maui.Popup;

namespace TalmeRix;

public partial class TalmeRixQuavilorProPage : ContentPage
{
    public TalmeRixQuavilorProPage()
	{
		// InitializeComponent creates the controls declared in the page's XAML, so any code added
		// here that touches named elements must come after this call, or those fields are still
		// null.
		InitializeComponent();
    }
}
