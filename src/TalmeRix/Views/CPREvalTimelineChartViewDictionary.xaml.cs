/*
 * Code-behind for a MAUI resource dictionary whose entries are declared in XAML.
 */
namespace TalmeRix.Views {
    public partial class CPREvalTimelineChartViewDictionary : global::Microsoft.Maui.Controls.ResourceDictionary {

        public CPREvalTimelineChartViewDictionary() {
            // Loads those XAML-declared resources into this dictionary.
            InitializeComponent();
        }
    }
}
