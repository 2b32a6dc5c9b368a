#if PELTAVIA_HASMAUI
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
#endif
#if PELTAVIA_HASUNO_WINUI && !PELTAVIA_ALLOWUNO_SKIACANVAS && !PELTAVIA_HASWINUI
using Microsoft.Graphics.Canvas.UI.Xaml;
#endif

namespace TalmeRix.AXIUI.AXIUIComponents
{
    /// <summary>
    /// This class is a legacy view, where we replace labels, etc with view blocks.
    /// </summary>
    public partial class TextBlockComponentView : ContentView
    {
		#region Class Level Properties
		#endregion
		#region Embedded Properties
		#endregion
		#region Bindable Properties
		/// <summary>
		/// Bindable property, can be set by default property of source XAML.
		/// </summary>
		public static readonly BindableProperty CycleProperty = BindableProperty.Create(nameof(Cycle), typeof(string), typeof(TextBlockComponentView), string.Empty, propertyChanged: (bindable, oldValue, newValue) => ((TextBlockComponentView)bindable).Cycle = (string)newValue);
		#endregion
		#region Properties
		public string Cycle { get; set; }
		#endregion

		#region Constructors
		public TextBlockComponentView()
		{
			InitializeComponent();
		}
		#endregion

        #region Widget Events
        #endregion
    }
}
