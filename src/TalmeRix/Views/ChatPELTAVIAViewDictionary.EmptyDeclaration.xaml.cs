using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace TalmeRix.Views
{
    // Описание ресурса для визуального компонента чата
    public partial class ChatPELTAVIAViewDictionary : ResourceDictionary
    {
    }
}
