using CommunityToolkit.Maui.Converters;

namespace TalmeRix.Views
{
    public partial class ChatPELTAVIAViewDictionary : ResourceDictionary
    {
        public ChatPELTAVIAViewDictionary()
        {
            // Without this call the XAML converters and templates are never added.
            InitializeComponent();
        }
    }
}
