/*
 * Defines an empty resource dictionary type and a chat-row item that a chat list can bind to. Each
 * item carries a data payload, a command, display text and command parameters. Its constructor
 * chooses alignment, bubble color, corner shape and sender identity from a kind string and a peer
 * flag. The properties are plain auto-properties, so bound controls see a later assignment only if
 * PropertyChanged is raised for that property.
 */
using Azure;
using System.Runtime;
using System.Reflection.Emit;
using System.Net.Sockets;
using System.Net.Security;
using System.Buffers.Text;
using System.Text.Json;
using System.Security.Cryptography;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Net.WebSockets;
using System.Windows.Input;

using Camera.MAUI;
using CommunityToolkit.Maui.Alerts;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Graphics.Platform;

using DravaRen;
using DravaRen.Data;
using CommunityToolkit;
using CommunityToolkit.Maui.Core;
using Azure.Data;

namespace TalmeRix.Views;

public partial class ChatPELTAVIAViewDictionary : ResourceDictionary
{
}

public class ChatPELTAVIAViewItem : System.ComponentModel.INotifyPropertyChanged
{
    // 1. INotifyPropertyChanged 이벤트 선언
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    // 2. 속성 변경 시 알림을 보내는 헬퍼 메서드
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
    {
        // The null-conditional call does nothing when no binding has subscribed. CallerMemberName
        // fills propertyName with the calling member's name, so a property setter can call
        // OnPropertyChanged() with no argument.
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    public DataItem Data { get; set; }

    /// <summary>
    /// These initializers are the look an item keeps when the constructor's switch does not
    /// override them: zero margin, Start alignment, white bubble, 4-unit corners and black text.
    /// </summary>
    public Microsoft.Maui.Thickness CurrentMargin { get; set; } = new Microsoft.Maui.Thickness(0);

    public LayoutOptions HorMode { get; set; } = LayoutOptions.Start;
    public bool MakeVisible { get; set; } = true;
    public Microsoft.Maui.Graphics.Color TalkBackgroundColor { get; set; } = Microsoft.Maui.Graphics.Colors.White;
    public Microsoft.Maui.Graphics.Color TalkTextBackgroundColor { get; set; } = Microsoft.Maui.Graphics.Colors.White;
    public Microsoft.Maui.Graphics.Color ChatTalkBackgroundColor { get; set; } = Microsoft.Maui.Graphics.Colors.Black;
    public Microsoft.Maui.CornerRadius CurrentCornerRadius { get; set; } = new Microsoft.Maui.CornerRadius(4f);
    public Microsoft.Maui.Controls.LayoutOptions PeerMode { get; set; } = Microsoft.Maui.Controls.LayoutOptions.Start;
    public Microsoft.Maui.Graphics.Color CurrentTextColor { get; set; } = Microsoft.Maui.Graphics.Colors.Black;


    /// <summary>
    /// Stores the command, payload, peer flag and kind strings before the switch, so every item
    /// keeps them whatever its kind.
    /// </summary>
    public ChatPELTAVIAViewItem(string kind, string subkind, DataItem data, ICommand command, bool ispeer)
    {
        this.MDXItemCommand = command;
        this.Data = data;
        this.IsPeer = ispeer;
        this.DataKind = kind;
        this.SubDataKind = subkind;
        // Matching is exact and case-sensitive. A kind that matches no case, such as
        // "addevaldata", keeps all the defaults.
        switch (kind)
        {
            // Starts of an evaluation are centered rather than tied to either side.
            case "AddStartEval":
                this.HorMode = LayoutOptions.Center;
                this.PeerMode = LayoutOptions.Center;
                break;
            case "AddEvalData":
                if (ispeer)
                {
                    this.TalkBackgroundColor = Microsoft.Maui.Graphics.Colors.White;
                    this.PeerMode = LayoutOptions.Start;
                    // CornerRadius takes topLeft, topRight, bottomLeft, bottomRight. (0, 6, 6, 6)
                    // squares the top-left corner of a bubble aligned to the start.
                    this.CurrentCornerRadius = new Microsoft.Maui.CornerRadius(0, 6, 6, 6);
                    this.HorMode = LayoutOptions.Start;
                    // Only the peer branch sets an avatar and a sender name. A non-peer item
                    // leaves UserTImage and UserName null.
                    this.UserTImage = "cprcoach_o_64.png";
                    this.UserName = "AI CPR 코치";
                    this.LeftSideViewEnable = true;
                }
                else
                {
                    this.CurrentTextColor = Microsoft.Maui.Graphics.Colors.Black;
                    this.TalkBackgroundColor = Microsoft.Maui.Graphics.Colors.WhiteSmoke;
                    this.PeerMode = LayoutOptions.End;
                    // (6, 6, 6, 0) squares the bottom-right corner, mirroring the peer shape for a
                    // bubble aligned to the end.
                    this.CurrentCornerRadius = new Microsoft.Maui.CornerRadius(6, 6, 6, 0);
                    // EndAndExpand, unlike End, also asks the layout to give this view any spare
                    // space.
                    this.HorMode = LayoutOptions.EndAndExpand;
                    this.LeftSideViewEnable = true;
                }
                break;
            // Status items keep every default, including Start alignment.
            case "AddEvalStatus":
                break;
            case "AddEvalObjData":
                this.HorMode = LayoutOptions.Center;
                this.PeerMode = LayoutOptions.Center;
                break;
        }
    }

    public string DataKind { get; set; }
    public string SubDataKind { get; set; }
    public Microsoft.Maui.Controls.ImageSource UserTImage { get; set; }
    public string UserName { get; set; }
    public string TimeStamp { get; set; }
    public bool IsPeer { get; set; }

    public bool HasLeftShareButton { get; set; } = false;
    public bool HasRightShareButton { get; set; } = false;

    public string CurrentFontFamily { get; set; }

    public string EventTimeStamp { get; set; }
    public string ChatMessageText { get; set; }
    public string CPRRunCountText { get; set; }
    public string CPRRunPointText { get; set; }
    public string CycleCountText { get; set; }
    public string RunPointText { get; set; }

    public string Icon { get; set; }

    public bool LeftSideViewEnable { get; set; } = false;
    public bool RightSideViewEnable { get; set; } = false;

    /// <summary>
    /// This is the command passed to the constructor. The three CommandParamData properties below
    /// are left null here and must be assigned by the caller.
    /// </summary>
    public ICommand MDXItemCommand { get; set; }

    public CommandParamData MenuCommandParamData { get; set; }
    public CommandParamData LongPressMenuCommandParamData { get; set; }
    public CommandParamData ShareCommandParamData { get; set; }

    public string Content { get; set; }

}
