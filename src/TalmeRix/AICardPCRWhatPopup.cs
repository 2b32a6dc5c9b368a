namespace TalmeRix;

/// <summary>
/// The card page the replay page pushes for a voice request ("VoiceRecoginition"): the card's code
/// and title. Its Title is the class name, which the replay page checks before pushing it again.
/// </summary>
public class AICardPCRWhatPopup : ContentPage
{
    public AICardPCRWhatPopup(string code, string title)
    {
        Title = nameof(AICardPCRWhatPopup);
        Content = new VerticalStackLayout { Children = { new Label { Text = code }, new Label { Text = title, FontSize = 24 } } };
    }
}
