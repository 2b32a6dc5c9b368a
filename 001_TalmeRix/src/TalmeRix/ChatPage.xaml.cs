namespace TalmeRix;

public partial class ChatPage : ContentPage
{
	public ChatPage()
	{
		// Runs first because lview and writeText stay null until it completes.
		InitializeComponent();
        InitChat();
        InitTranscription();
    }
}
