/*
 * Checks a MAUI permission of type T and asks for it only when needed, returning whether it ends
 * up granted.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace CallaRen.Helper;

public static class PermissionHelper
{
    public static async Task<bool> CheckAndRequest<T>(string info) where T : Microsoft.Maui.ApplicationModel.Permissions.BasePermission, new()
    {
        T permission = new();
        var status = await permission.CheckStatusAsync();
        if (status == PermissionStatus.Granted)
            return true;

        // iOS shows its system prompt for a permission only once, so after a denial asking again
        // would not prompt; this returns false instead.
        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            return false;

        status = await permission.RequestAsync();
        return status == PermissionStatus.Granted;
    }
}
