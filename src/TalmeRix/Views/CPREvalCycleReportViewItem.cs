/*
 * Holds one evaluation cycle's results as strings for a view, in groups for location, motion and
 * AR-based measures, plus a flag for whether AR evaluation applies. It implements
 * INotifyPropertyChanged through a helper that raises PropertyChanged, by default under the
 * calling member's name.
 */
using SkiaSharp;
using System.ComponentModel;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Linq.Expressions;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;

namespace TalmeRix.Views;

public class CPREvalCycleReportViewItem : INotifyPropertyChanged
{
    // events
    public event PropertyChangedEventHandler? PropertyChanged;

    // methods
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
	{
		// Copying the delegate to a local first means a handler removed on another thread between
		// the null check and the call cannot cause a null invocation.
		PropertyChangedEventHandler? handler = PropertyChanged;
		if (handler != null)
		{
			handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}

    // props

    // captured location fields
    public string CycleCount { get; set; }

    public string LocationLevel { get; set; }
    public string IntervalLevel { get; set; }
    public string DepthLevel { get; set; }

    // capture motion fields
    public string RelaxLevel { get; set; }
    public string CompressionLevel { get; set; }

    /// <summary>
    /// Defaults to false, so a new item reports no AR evaluation until this is set.
    /// </summary>
    public bool HasAREval { get; set; } = false;

    // AR based measures
    public string RespirationTimeLevel { get; set; }
    public string RespirationIhHTimeLevel { get; set; }
    public string RespirationExHTimeLevel { get; set; }
    public string BreatheCapacityLevel { get; set; }
    public string PS1Level { get; set; }
    public string PS2Level { get; set; }
    public string HOTLevel { get; set; }
}
