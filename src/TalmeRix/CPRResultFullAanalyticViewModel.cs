using DravaRen.Data;

namespace TalmeRix;

/// <summary>
/// The full result analytics of CPRResultFullAanalyticPage shown inside another page (the result
/// boards' overlay): the page's layout, bound to the page, which keeps the data.
/// </summary>
public class CPRResultFullAanalyticViewModel : ContentView
{
    readonly CPRResultFullAanalyticPage page = new();

    public CPRResultFullAanalyticViewModel()
    {
        View content = page.Content;
        page.Content = null;
        content.BindingContext = page;
        Content = content;
    }

    public void InitView() => page.InitView();

    public void UpdateCPRData(DataItem data) => page.UpdateCPRData(data);
}
