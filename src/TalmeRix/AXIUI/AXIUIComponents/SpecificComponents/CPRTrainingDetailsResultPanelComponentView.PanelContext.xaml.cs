/*
 * Declares, in the result panel view's partial class, a private nested context type that holds no
 * fields and does nothing beyond construction.
 */
using Azure.Core;
using SkiaSharp;
using System.Dynamic;
using Azure.Storage;
using Azure.Storage.Blobs;
using System.Xml.Serialization;




using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;


namespace TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;

public partial class CPRTrainingDetailsResultPanelComponentView : ContentView
{
    /// <summary>
    /// Being private, it can be reached only from code inside this view's partial class.
    /// </summary>
    private sealed class ResultPanelContext
    {
        public ResultPanelContext()
        {
        }
    }
}
