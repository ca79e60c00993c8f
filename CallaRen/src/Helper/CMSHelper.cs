using CallaRen.Settings;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace CallaRen.Helper;

/// <summary>
/// Decides whether a CMS news item is meant for this app on this device. An item names its apps and
/// devices as a comma-separated list, matched ignoring case; an empty list names them all.
/// </summary>
public static class CMSHelper
{
    public static bool AppNameMatched(string appName)
    {
        return NameListed(appName, AppSettings.AppName);
    }

    public static bool PlatformMatched(string device)
    {
        return NameListed(device, DeviceInfo.Platform.ToString());
    }

    /// <summary>
    /// Compares part by part as numbers, missing parts counting as 0, so "1.0" equals "1.0.0" and
    /// "1.10" is above "1.9". A version that cannot be read does not match.
    /// </summary>
    public static bool VersionMatched(string miniVersion)
    {
        var installed = ParseVersion(AppInfo.VersionString);
        var minimum = ParseVersion(miniVersion);
        return installed != null && minimum != null && installed >= minimum;
    }

    static bool NameListed(string list, string name)
    {
        if (string.IsNullOrWhiteSpace(list))
            return true;
        return list.Split(',').Any(s => s.Trim().Equals(name, StringComparison.OrdinalIgnoreCase));
    }

    static Version ParseVersion(string text)
    {
        text = text?.Trim();
        if (!string.IsNullOrEmpty(text) && !text.Contains('.'))
            text += ".0";
        if (!Version.TryParse(text, out var v))
            return null;
        return new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
    }
}
