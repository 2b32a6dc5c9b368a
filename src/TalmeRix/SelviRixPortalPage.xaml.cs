/*
 * Code-behind for a MAUI page hosting a WebView: a navigation whose URL starts with a marker
 * prefix is intercepted, and the rest of the URL is shown in an alert instead.
 */
namespace TalmeRix;

public partial class SelviRixPortalPage : ContentPage
{
    public SelviRixPortalPage()
    {
        InitializeComponent();
    }

    private void webview_Navigating(object sender, WebNavigatingEventArgs e)
    {
        const string action = "invokeCSharpAction:";

        if (e.Url.StartsWith(action))
        {
            // For example, "invokeCSharpAction:hello" yields "hello".
            string data = e.Url.Substring(action.Length);

            DisplayAlert("Data from JavaScript", data, "OK");
            // Cancelling stops the WebView from trying to load the marker URL as a real page.
            e.Cancel = true;
        }
    }

    private void webview_Navigated(object sender, WebNavigatedEventArgs e)
    {
    }

    private async void CallJavaScriptFunction()
    {
        await webview.EvaluateJavaScriptAsync("alert('Hello from C#');");
    }
}
