using Azure.Core;
using SkiaSharp;
using System.Dynamic;
using Azure.Storage;
using Azure.Storage.Blobs;
using TalmeRix.CrossCutting;
using System.Xml.Serialization;
using Azure.Communication.Email;
using RGPopup.Maui.Animations;
using TalmeRix.PELTAVIAApp.Logic;
using TalmeRix.Integration;


using TalmeRix.PELTAVIAApp.Model;
using TalmeRix.PELTAVIAApp.Utility;


using TalmeRix.AXIUI.AXIUIComponents.AXIUIComponentObjects.Helper;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;


namespace TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;

public partial class CPRTrainingDetailsResultPanelComponentView : ContentView
{
    /// <summary>
    /// Private and sealed, so only this view can create it and nothing can derive from it; it
    /// currently declares no state.
    /// </summary>
    private sealed class ResultPanelContext
    {
        /// <summary>
        /// The constructor takes no arguments and does nothing, so creating an instance has no side
        /// effects.
        /// </summary>
        public ResultPanelContext()
        {
        }
    }
}
