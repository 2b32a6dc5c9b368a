/*
 * Code-behind half of a XAML resource dictionary, whose constructor loads the entries declared in
 * the matching markup.
 */
using System.Runtime.CompilerServices;
using TalmeRix.Models;
using Camera.MAUI.ZXingHelper;
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Compatibility;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.DataForm;
using Syncfusion.Maui.Popup;
using MDXrange = System.Collections.Generic.List<TalmeRix.Models.MDXRange>;
using TupleList = System.Collections.Generic.List<(string Header, TalmeRix.Models.Call Detail)>;
using WordBookItem = (string GREEK, string ENGLISH);
using ColCaption = (string Column, TalmeRix.Models.Lexicons Caption);

namespace TalmeRix.Views;

public partial class ChatPELTAVIAViewDictionary : ResourceDictionary
{
    /// <summary>
    /// Parameterless, so XAML markup can create the dictionary, for example when merging it.
    /// </summary>
    public ChatPELTAVIAViewDictionary()
    {
        // Generated from the XAML; without this call the dictionary stays empty.
        InitializeComponent();
    }
}
