/*
 * Resource dictionary whose entries come from its paired XAML markup.
 */
namespace TalmeRix.Views;

public partial class ChatPELTAVIAViewDictionary : ResourceDictionary
{
    public ChatPELTAVIAViewDictionary()
    {
        // Loads the XAML entries; without this the dictionary stays empty.
        InitializeComponent();
    }
}
