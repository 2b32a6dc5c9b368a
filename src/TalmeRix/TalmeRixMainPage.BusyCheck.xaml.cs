using Azure;
using Azure.Storage.Blobs;
using Camera.MAUI;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Maui.Core;
using Syncfusion.Maui.Popup;
using Syncfusion.Maui.DataForm;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using SkiaSharp;

using Azure.Data.Tables;
using System.Linq.Expressions;
using System.Net.Sockets;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.ComponentModel.DataAnnotations;


namespace TalmeRix
{
    /// <summary>
    /// This class is for the user interface logic definition only.  It is partial because the class definition is extended into page layout
    /// definitions in the XAML file.  The implementation can be located in the partial class or data and methods can be extended within the rest of the library.
    /// </summary>
    public partial class TalmeRixMainPage : ContentPage
    {
        /// <summary>
        /// Reads the page's IsBusy flag inherited from ContentPage. Being async void, callers
        /// cannot await it, and exceptions thrown inside it do not reach them.
        /// </summary>
        private async void ReturnIfBusy()
        {
            // Any exception here is caught and discarded.
            try
            {
                if (IsBusy)
                {
                    // This return leaves only this method; whatever invoked it continues normally,
                    // so the busy state does not halt the caller.
                    return;
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
