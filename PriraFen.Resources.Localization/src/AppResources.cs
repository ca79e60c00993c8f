using System.Globalization;
using System.Resources;

namespace PriraFen.Resources.Localization;

/// <summary>
/// Typed access to the strings in AppResources.resx and its culture files, as the resource
/// designer would write it.
/// </summary>
public class AppResources
{
    private static ResourceManager resourceMan;

    public static ResourceManager ResourceManager =>
        resourceMan ??= new ResourceManager("PriraFen.Resources.Localization.AppResources", typeof(AppResources).Assembly);

    public static CultureInfo Culture { get; set; }
}
