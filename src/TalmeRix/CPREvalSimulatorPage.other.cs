using System.ComponentModel;

// OUT OF THE BUILD (TalmeRix.csproj): the first commit's plain CPRErrorData of CPREvalSimulatorPage.xaml.cs,
// kept unchanged. It is another version of the nested class CPREvalSimulatorPage.PlaybackAndSharing.xaml.cs holds; the page
// builds that fuller one (it raises change notices; nothing reads ArgbColor).
namespace TalmeRix;

public partial class CPREvalSimulatorPage : ContentPage, INotifyPropertyChanged
{
    /// <summary>
    /// One bar of the fault chart: a label and its count. The count is a double so it can be bound
    /// directly as a chart value.
    /// </summary>
    public class CPRErrorData
    {
        public string ErrorKind { get; set; }
        public double ErrorCount { get; set; }
        public int ArgbColor { get; set; }
    }
}
