/*
 * Holds the values for one item of a timeline chart as a property bag: colours, spacings,
 * indicator and arrow flags, texts, counts, an untyped payload and an event time. It can raise
 * PropertyChanged for data binding.
 */
using System.ComponentModel;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Text;
using SkiaSharp;
using static Microsoft.Maui.Controls.Grid;

using Syncfusion.Maui.DataForm;

namespace TalmeRix.Views;

public class CPREvalTimelineChartViewItem : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// When called from a member with no argument, the compiler supplies that member's name. The
    /// null-conditional call does nothing when no handler is attached.
    /// </summary>
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public string DataKind { get; set; }
    /// <summary>
    /// Each item starts with its own empty collection, so rows can be added without a null check.
    /// </summary>
    public RowDefinitionCollection Offsets { get; set; } = new RowDefinitionCollection();
    public double IntervalSpace { get; set; }
    public double BandSpace { get; set; } = 12;
    /// <summary>
    /// The three colours start as light grey until set.
    /// </summary>
    public Color CCColor { get; set; } = Colors.LightGray;
    public Color ARColor { get; set; } = Colors.LightGray;
    public Color IntervalColor { get; set; } = Colors.LightGray;
    public bool HasRelaxInsufficentIndicator { get; set; }
    public bool HasCompressInsufficentIndicator { get; set; }
    public bool HasCompressPveflowIndicator { get; set; }
    public string BCText { get; set; }
    public string IndicatorText { get; set; }
    public bool HasMoreRelaxArrow { get; set; }
    public bool HasOveflowArrow { get; set; }
    public bool HasInsufficentArrow { get; set; }
    public bool HasPostureError { get; set; }
    public bool HasBCOveflowArrow { get; set; }
    public bool HasBCInsufficentArrow { get; set; }
    /// <summary>
    /// Untyped payload, so readers must cast it to whatever type was stored.
    /// </summary>
    public object Data { get; set; }
    public int EventTime { get; set; }
    public string CCRunCount { get; set; }
    public string ARRunCount { get; set; }
}
