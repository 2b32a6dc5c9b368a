using System.Collections.ObjectModel;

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

    // The dialog so far: each line written, in order.
    public ObservableCollection<string> ChatItems { get; } = new();

    void InitChat()
    {
        lview.ItemsSource = ChatItems;
    }

    // A line written in the entry goes into the dialog and the entry is cleared for the next.
    void InitTranscription()
    {
        writeText.Completed += (s, e) =>
        {
            ChatItems.Add(writeText.Text);
            writeText.Text = string.Empty;
        };
    }
}
