/*
 * MAUI platform permission type adding no members; all behavior comes from its base class.
 */
using Microsoft.Maui.ApplicationModel;

namespace TalmeRix
{
 
    public class BluetoothPermissions : Microsoft.Maui.ApplicationModel.Permissions.BasePlatformPermission
    {
    
    }
}
