/*
 * Nests a private DetailContainer holding an empty DetailItem class within the page.
 */
namespace TalmeRix;

public partial class CPRResultFullAanalyticPage : ContentPage
{
    private sealed class DetailContainer
    {
        internal sealed class DetailItem
        {
        }
    }
}
