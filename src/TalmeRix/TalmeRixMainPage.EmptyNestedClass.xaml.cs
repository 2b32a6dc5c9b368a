/*
 * Declares a private sealed class nested in the main page; it holds no fields and no logic.
 */
using Newtonsoft.Json;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace TalmeRix;

public partial class TalmeRixMainPage : ContentPage
{
    private sealed partial class aqj
    {
        /// <summary>
        /// The constructor takes no arguments and does no work.
        /// </summary>
        public aqj()
        {
        }
    }
}
