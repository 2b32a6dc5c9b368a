/*
 * Constructs this content page by giving it the binding context held in
 * MainAppAddress.middlewareBindingContext and then loading its XAML-defined layout.
 */
using Azure.Data.Tables;
using Azure.Storage.Blobs;
using Camera.MAUI;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.MediaElement;
using CommunityToolkit.Maui.Views;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Win32;
using Newtonsoft.Json;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using RestSharp;
using RGPopup.Maui.Pages;
using SkiaSharp;
using Syncfusion.Maui.Charts;
using Syncfusion.Maui.DataForm;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.Popup;
using Syncfusion.Maui.ProgressBar;
using Syncfusion.Maui.TabView;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.IO.Ports;
using System.Net.Sockets;
using System.Runtime.InteropServices.JavaScript;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Timers;
using System.Xml.Serialization;
using Windows.Media.Protection.PlayReady;
using Windows.Media.Speech.Synthesis;
using YoutubeExplode;
using YoutubeExplode.Videos.Streams;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace TalmeRix;

public partial class TalmeRixKioskPublicModePage : ContentPage
{
    /// <summary>
    /// Takes no arguments, so the page's data comes only through the binding context rather than
    /// through constructor parameters.
    /// </summary>
    public TalmeRixKioskPublicModePage()
	{
        // Each instance of this page reads the same member, and assigning it before the XAML loads
        // means elements inherit this context as they are added to the page.
        this.BindingContext = MainAppAddress.middlewareBindingContext;
        // Builds the element tree from the page's XAML; named elements stay null until this runs,
        // so any code that touches them must come after it.
        InitializeComponent();
    }
}
