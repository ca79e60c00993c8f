// Boots the phone-platform stand-in, opens a CookieCanvasView of 400 by 400 on the window's page,
// draws a stroke and a rectangle through touches and writes the canvas PNG and its traced SVG into
// the folder given as the first argument (default: pelte-example).
using MauiHost;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using PelteLix;
using SkiaSharp;
using SkiaSharp.Views.Maui;

var folder = Directory.CreateDirectory(args.Length > 0 ? args[0] : "pelte-example").FullName;
PlatformHost.Boot();

var canvas = new CookieCanvasView();
((ContentPage)PlatformHost.Window.Page).Content = canvas;
canvas.Layout(new Rect(0, 0, 400, 400));
Console.WriteLine($"Canvas {canvas.Width} x {canvas.Height}, {canvas.canvasWidth} x {canvas.canvasHeight} px");

// Touch locations are in canvas pixels, so the view size times the display density.
void Drag(ShapeType tool, params SKPoint[] points)
{
    canvas.CurrentShapeType = tool;
    canvas.SendTouch(SKTouchAction.Pressed, points[0]);
    foreach (var point in points.Skip(1))
        canvas.SendTouch(SKTouchAction.Moved, point);
    canvas.SendTouch(SKTouchAction.Released, points[^1]);
}
Drag(ShapeType.HandDraw, new(150, 250), new(300, 150), new(450, 250), new(600, 150), new(750, 250));
Drag(ShapeType.Rectangle, new(250, 450), new(850, 900));

var png = Path.Combine(folder, "canvas.png");
using (var stream = canvas.GenerateBmpStream())
using (var file = File.Create(png))
    stream.CopyTo(file);
Console.WriteLine($"Wrote {png} ({new FileInfo(png).Length} bytes)");

var svg = Path.Combine(folder, "canvas.svg");
using (var stream = canvas.GenerateBmpStream())
{
    if (!canvas.SaveSvg(stream, svg, FileSystem.CacheDirectory, SKColors.Black))
        throw new InvalidOperationException("SaveSvg failed");
}
Console.WriteLine($"Wrote {svg} ({new FileInfo(svg).Length} bytes)");
