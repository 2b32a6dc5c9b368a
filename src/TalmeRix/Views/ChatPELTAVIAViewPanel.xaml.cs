using System.Collections.ObjectModel;
using System.Windows.Input;
using DeviceService;
using DravaRen.Data;

namespace TalmeRix.Views;

/// <summary>
/// The chat-style coaching transcript: each Add appends one ChatPELTAVIAViewItem, drawn by the
/// CjatPELTAVIADataItemTemplateSelector with the ChatPELTAVIAViewDictionary templates.
/// </summary>
public partial class ChatPELTAVIAViewPanel : ContentView
{
    public ObservableCollection<ChatPELTAVIAViewItem> TalkDataItemViewList { get; set; } = new();

    public ChatPELTAVIAViewPanel()
    {
        InitializeComponent();
        Content.BindingContext = this;
    }

    /// <summary>
    /// Shows another list (a page switching between trainees hands over that trainee's transcript).
    /// </summary>
    public void Update()
    {
        OnPropertyChanged(nameof(TalkDataItemViewList));
        if (TalkDataItemViewList.Count > 0)
            chatListView.ScrollTo(TalkDataItemViewList.Count - 1);
    }

    public void Clear() => TalkDataItemViewList.Clear();

    /// <summary>
    /// A plain line of text in the given colour.
    /// </summary>
    public void Add(string text, Color color, bool isPeer = false)
    {
        Append(new ChatPELTAVIAViewItem(null, null, null, null, isPeer) { ChatMessageText = text, CurrentTextColor = color });
    }

    /// <summary>
    /// "AddStartEval" opens a session with its date and time; other kinds show text.
    /// </summary>
    public void Add(string kind, string subKind = null, string content = null, DataItem data = null, ICommand command = null, bool isPeer = false)
    {
        var item = new ChatPELTAVIAViewItem(kind, subKind, data, command, isPeer) { ChatMessageText = content };
        if (kind == "AddStartEval")
            item.EventTimeStamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        Append(item);
    }

    /// <summary>
    /// An instruction image (pi1.svg ...) sent by the coach: an object item, drawn by the content
    /// template that shows Content as an image.
    /// </summary>
    public void Add(string kind, string image, bool isPeer)
    {
        Append(new ChatPELTAVIAViewItem("AddEvalObjData", kind, null, null, isPeer) { Content = image });
    }

    /// <summary>
    /// An evaluation result: a compression event shows its count and points, a completed evaluation
    /// its level.
    /// </summary>
    public void Add(string kind, string subKind, object data, DataItem item, ICommand command, bool isPeer = false)
    {
        var talk = new ChatPELTAVIAViewItem(kind, subKind, item, command, isPeer);
        switch (data)
        {
            case ChestCompressionEvData cc:
                talk.SubDataKind = "CPRRun";
                talk.CPRRunCountText = $"{cc.CPRRunCount}";
                talk.CPRRunPointText = $"{cc.CPREvResult}";
                break;
            case CRPEvalCompleteData complete:
                talk.ChatMessageText = $"CPR 평가 {complete.CPREvalLevel}점";
                break;
            default:
                talk.ChatMessageText = subKind;
                break;
        }
        Append(talk);
    }

    /// <summary>
    /// A compression (CCEvent...) or ventilation (AREvent...) of a cycle: the cycle and the run count.
    /// </summary>
    public void Add(string kind, string subKind, int cycle, int count, object data, DataItem item, ICommand command, bool isPeer = false)
    {
        var talk = new ChatPELTAVIAViewItem(kind, subKind, item, command, isPeer) { CycleCountText = $"{cycle}", RunPointText = $"{count}" };
        if (subKind?.StartsWith("CCEvent") == true)
            talk.SubDataKind = "CCRun";
        else if (subKind?.StartsWith("AREvent") == true)
            talk.SubDataKind = "ARRun";
        Append(talk);
    }

    public void AddCCData(int cycle, int count, object data, bool isPeer = false) => Add("AddEvalData", "CCEventCompression", cycle, count, data, null, null, isPeer);

    void Append(ChatPELTAVIAViewItem item)
    {
        item.TimeStamp = DateTime.Now.ToString("HH:mm:ss");
        TalkDataItemViewList.Add(item);
        chatListView.ScrollTo(item);
    }
}
