// Out of the build (README.md): the nested CPRData of TalmeRixKioskPublicModePage.DeviceEvents.xaml.cs, moved here
// unchanged. The class builds the other version, CPRData {Name, Height} of .8.xaml.cs.
namespace TalmeRix;

public partial class TalmeRixKioskPublicModePage
{
    public class CPRData
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
