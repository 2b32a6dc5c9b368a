/*
 * Starts MainActivity once the device finishes booting, when Android delivers the boot-completed
 * broadcast to this exported, direct-boot-aware receiver.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using TalmeRix;
using Microsoft.Maui.Devices;

namespace TalmeRix.Platforms.Android;

[BroadcastReceiver(Enabled = true, Exported = true, DirectBootAware = true, Name = "com.evvazo.talmerix.BootReceiver")]
[IntentFilter(new[] { Intent.ActionBootCompleted })]
public class 
    BootReceiver : BroadcastReceiver
{
    public async override void OnReceive(Context context, Intent intent)
    {
        if (intent.Action != null && intent.Action.Equals(Intent.ActionBootCompleted))
        {
            try
            {
                Log.Debug("BootReceiver", "Device booted, starting MainActivity with ActionBootCompleted.");
                Intent startIntent = new Intent(context, typeof(MainActivity));
                // NewTask is required because a receiver's context is not an activity; any
                // exception from the start is caught and ignored.
                startIntent.AddFlags(ActivityFlags.NewTask);
                context.StartActivity(startIntent);
            }
            catch (Exception) { }
        }
    }
}
