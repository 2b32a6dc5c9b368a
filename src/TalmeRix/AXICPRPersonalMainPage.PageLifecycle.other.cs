// Out of the build (README.md, TalmeRix.csproj): the member of AXICPRPersonalMainPage.PageLifecycle.xaml.cs that calls
// NavigateMicroCPRReSourceCenterPage and NavigateAXICPRPersonalMainPage, which exist nowhere; moved here unchanged.
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Syncfusion.Maui.Buttons;
using Newtonsoft.Json;
using DravaRen;
using DravaRen.AXIUI;
using DravaRen.Data;
using DravaRen.Interfaces;
using DravaRen.Handler;
using DravaRen.Services;
using DravaRen.Helpers;
using DravaRen.AXIUI.AXIUIComponents;
using DravaRen.AXIUI.AXIUILogics;
using DravaRen.AXIUI.AXIUIDocuments;
using VelleRio.CloudService.Azure.TableDataEntity;
using VelleRio.Models.Common.Components;
using DeviceService;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Media;

namespace TalmeRix;

public partial class AXICPRPersonalMainPage : ContentPage
{
    /// <summary>
    /// Picks the action from the checked button's Content text, so a sender that is not an
    /// SfRadioButton, a Content that is not a string, or text matching neither case falls through
    /// the switch and does nothing.
    /// </summary>
    private async void deviceGroup_CheckedChanged(object sender, Syncfusion.Maui.Buttons.CheckedChangedEventArgs e)
    {
        if (sender != null)
        {
            switch ((sender as SfRadioButton)?.Content as string)
            {
                case "COMMON CURATOR":
                    // The delete is awaited before the save, and both finish before the common
                    // item is read, so the renamed item is the one the controller returns after
                    // the store has been emptied and written back.
                    await LocalStorageController.Instance.LocalStorageData.DeleteItemsAsync();
                    await LocalStorageController.Instance.LocalStorageData.SaveItemsAsync();
                    DataItem coomonrootdata = LocalStorageController.Instance.GetCommonDataItem();
                    // The new name is set only on the returned item in memory, since no save
                    // follows here; the trace line then logs that item's guid and its new name.
                    coomonrootdata.Name = "CysaLix.Net";
                    System.Diagnostics.Trace.WriteLine(string.Format("{0}, {1}", coomonrootdata.Guid, coomonrootdata.Name));
                    NavigateMicroCPRReSourceCenterPage(null, null);
                    break;
                // The professional choice only navigates and leaves local storage as it is.
                case "PROFESSIONAL CURATOR":
                    NavigateAXICPRPersonalMainPage(null, null);
                    break;
            }
        }
    }
}

#pragma warning restore CS1591
