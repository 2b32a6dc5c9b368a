using Azure;
using Azure.Data.Tables;
using Azure.Storage.Blobs;
using Microsoft.Maui.ApplicationModel;
using System.IO;
using System.IO.Ports;
using System.Net.Http.Headers;
using System.Text.Json;
using RestSharp;
using FileMode = System.IO.FileMode;
using static Microsoft.Maui.ApplicationModel.Permissions;
using SerialPort = System.IO.Ports.SerialPort;

namespace TalmeRix;

public partial class TalmeRixProPage : ContentPage
{
    private sealed partial class CaptureScope
    {
    }
}
