/*
 * Constructs the simulator page and builds its XAML-declared layout when the page is created.
 */
using TalmeRix.Devices;
using RestSharp;
using System.Timers;

namespace TalmeRix;

public partial class CPREvalSimulatorPage : ContentPage
{
    public CPREvalSimulatorPage()
    {
        InitializeComponent();
    }
}
