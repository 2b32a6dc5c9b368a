/*
 * Registers six chat DataTemplates in this resource dictionary under string keys, each wrapping a
 * factory that builds a new view whenever the template is used.
 */
using CommunityToolkit.Maui.Converters;

namespace TalmeRix.Views
{
    public partial class ChatPELTAVIAViewDictionary : ResourceDictionary
    {
        public ChatPELTAVIAViewDictionary()
        {
            // This must run first: each indexer assignment below then overwrites any XAML entry
            // with the same key.
            InitializeComponent();
            // The XAML declares the six templates empty; their views are built by the code pieces.
            this["timeStampTemplate"] = new DataTemplate(() => new ChatItemTemplate(this).LoadDataTemplate());
            // A method group serves as the view factory here, as on the last line.
            this["genericTextTemplate"] = new DataTemplate(CreateChatMessageView);
            this["genericContentTemplate"] = new DataTemplate(() => new bqy(this).LoadDataTemplate());
            this["cprRunTextTemplate"] = new DataTemplate(() => new bqz(this).LoadDataTemplate());
            this["ccRunTextTemplate"] = new DataTemplate(() => new ChatItemTemplateLoader().LoadDataTemplate());
            this["arRunTextTemplate"] = new DataTemplate(CreateCprCountItemView);
        }
    }
}
