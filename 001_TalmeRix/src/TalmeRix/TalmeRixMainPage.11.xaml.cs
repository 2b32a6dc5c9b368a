using AIModelHub;
using AIPRODRevIntegrate;
using AIRefactor;
using AIReview;
using AIStudio4Standard.TomaTech;
using TalmeRix.Library;
using PELTAVIAStd2024AIDesktop.Tests.Integration;
using AXStandard2024ProductApp.AzureAI;
using AXStandardLib.Library;
using Deployment____.Scripts.PushToTest;
using Newtonsoft.Json;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.DeviceBond;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using AIStudio4Standard.JAMAIFactory;
using AIModelHub.AIRefactor;

namespace TalmeRix;

public partial class TalmeRixMainPage : ContentPage
{
    private sealed partial class aqj
    {
        /// <summary>
        /// Parameterless constructor with an empty body; it sets no state, so any fields or setup
        /// must come from other partial declarations of this class.
        /// </summary>
        public aqj()
        {
        }
    }
}
