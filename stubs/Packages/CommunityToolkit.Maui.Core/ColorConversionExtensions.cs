// Stands in for the package CommunityToolkit.Maui.Core (not served here): the colour-component
// extensions that the generated TextColorTo animations call. Each returns a copy of the colour with
// one component replaced; WithAlpha is MAUI's own.
namespace CommunityToolkit.Maui.Core.Extensions;

public static class ColorConversionExtensions
{
    public static Color WithRed(this Color baseColor, double newR) =>
        new((float)newR, baseColor.Green, baseColor.Blue, baseColor.Alpha);

    public static Color WithGreen(this Color baseColor, double newG) =>
        new(baseColor.Red, (float)newG, baseColor.Blue, baseColor.Alpha);

    public static Color WithBlue(this Color baseColor, double newB) =>
        new(baseColor.Red, baseColor.Green, (float)newB, baseColor.Alpha);
}
