#nullable enable
using Microsoft.Maui.Controls;

namespace TalmeRix;

public partial class CPRResultFullAanalyticPage : ContentPage {
}
