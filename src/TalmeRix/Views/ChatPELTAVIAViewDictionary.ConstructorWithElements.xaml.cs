/*
 * Builds the resource dictionary, filling it from its markup.
 */
using TalmeRix.PELTAVIAElements;

namespace TalmeRix.Views;

public partial class ChatPELTAVIAViewDictionary : ResourceDictionary
{
    public ChatPELTAVIAViewDictionary()
	{
		// Without this call, the dictionary holds none of its markup resources.
		InitializeComponent();
	}
}
