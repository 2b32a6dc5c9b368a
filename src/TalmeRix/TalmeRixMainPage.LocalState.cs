/*
 * Declares a private nested LocalState class inside the page, which only code within the page can
 * create or use.
 */
namespace TalmeRix;

#region Class TalmeRixMainPage

[Microsoft.Maui.Controls.Xaml.XamlFilePath("TalmeRixMainPage.xaml")]
[WinRT.WinRTExposedType(typeof(WinRT.TalmeRixVtableClasses.TalmeRix_AXIUI_AXIUIComponents_TextBlockComponentViewWinRTTypeDetails))]
public partial class TalmeRixMainPage : Microsoft.Maui.Controls.ContentPage
{
    #region PrivateClasses

    private sealed partial class LocalState
    {
        /// <summary>
        /// The constructor body is empty, so it takes no arguments and sets nothing itself.
        /// </summary>
        public LocalState()
        {

        }
    }

    #endregion
}

#endregion
