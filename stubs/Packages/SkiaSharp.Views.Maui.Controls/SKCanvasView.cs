// Stands in for SkiaSharp.Views.Maui.Controls' SKCanvasView together with its platform renderer
// (the package is not served): InvalidateSurface draws into an offscreen surface of the view's
// size times the display density and raises PaintSurface; the host delivers touches through
// SendTouch, which raises Touch with the location in those pixels.
using Microsoft.Maui.Devices;
using SkiaSharp.Views.Maui;

namespace SkiaSharp.Views.Maui.Controls;

public class SKCanvasView : View
{
    public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

    public event EventHandler<SKTouchEventArgs> Touch;

    /// <summary>
    /// Paints once, at once, on the calling thread; a view without a size yet has no surface and
    /// paints nothing.
    /// </summary>
    public void InvalidateSurface()
    {
        var density = DeviceDisplay.Current.MainDisplayInfo.Density;
        var width = (int)Math.Round(Width * density);
        var height = (int)Math.Round(Height * density);
        if (width <= 0 || height <= 0)
            return;
        var info = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
        using var surface = SKSurface.Create(info);
        PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
    }

    /// <summary>
    /// The host's touch entry; returns whether a handler took the touch.
    /// </summary>
    public bool SendTouch(SKTouchAction actionType, SKPoint location)
    {
        var e = new SKTouchEventArgs(actionType, location);
        Touch?.Invoke(this, e);
        return e.Handled;
    }

    // The platform view repaints when it is given a new size.
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        InvalidateSurface();
    }
}
