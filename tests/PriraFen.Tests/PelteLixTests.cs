/*
 * Tests drive the cookie and SVG drawing canvases with touch sequences, then read back the shapes,
 * exported PNGs and SVG files, checking pixels at positions worked out from the inputs. Show puts
 * each view on the shared page and lays it out by hand. Touch and Draw turn point lists into
 * press, move and release events. Png, Screen and Render turn streams, repaints and SVG files into
 * bitmaps to probe. Dispose puts the page's content back and deletes the per-test folder with
 * everything written there.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Maui.Graphics;
using PelteLix;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace PriraFen.Tests;

/// <summary>
/// PelteLix's controls and exporters as a page uses them, on the started app's window. A 400 by 400
/// view at the host's density 2.75 is a canvas of 1100 by 1100 pixels; touches are in those pixels.
/// </summary>
public class PelteLixTests : IDisposable
{
    private readonly ContentPage page;
    private readonly View pageContent;
    /// <summary>
    /// A fresh folder per test, so exporters that write fixed names such as svg_fixed3.svg never
    /// see another test's files.
    /// </summary>
    private readonly string folder;

    public PelteLixTests()
    {
        PlatformHost.Boot();
        page = (ContentPage)PlatformHost.Window.Page;
        pageContent = page.Content;
        folder = Directory.CreateDirectory(Path.Combine(PlatformHost.DataDirectory, "pelte-" + Guid.NewGuid().ToString("N"))).FullName;
    }

    public void Dispose()
    {
        page.Content = pageContent;
        Directory.Delete(folder, true);
    }

    // Puts the view on the page and gives it the size the platform's layout pass would.
    private T Show<T>(T view, double width = 400, double height = 400) where T : View
    {
        // Layout sets the view's bounds; a cross-platform layout also needs measure and arrange so
        // its children get sizes.
        page.Content = view;
        var bounds = new Rect(0, 0, width, height);
        view.Layout(bounds);
        if (view is ICrossPlatformLayout layout)
        {
            layout.CrossPlatformMeasure(width, height);
            layout.CrossPlatformArrange(bounds);
        }
        return view;
    }

    private static void Touch(SKCanvasView canvas, params (float X, float Y)[] points)
    {
        // The first point is the press and every later one a move; the release repeats the last
        // point, so a single point is a tap.
        canvas.SendTouch(SKTouchAction.Pressed, new SKPoint(points[0].X, points[0].Y));
        foreach (var (x, y) in points.Skip(1))
            canvas.SendTouch(SKTouchAction.Moved, new SKPoint(x, y));
        canvas.SendTouch(SKTouchAction.Released, new SKPoint(points[^1].X, points[^1].Y));
    }

    private static void Draw(CookieCanvasView canvas, ShapeType tool, params (float X, float Y)[] points)
    {
        // The tool is set before the touches, so the gesture creates a shape of that type.
        canvas.CurrentShapeType = tool;
        Touch(canvas, points);
    }

    private static void Draw(SVGCanvasView canvas, ShapeType tool, params (float X, float Y)[] points)
    {
        canvas.CurrentShapeType = tool;
        Touch(canvas, points);
    }

    private static SKBitmap Png(Stream stream)
    {
        // The stream is disposed after decoding; SKBitmap.Decode returns null for data it cannot
        // read.
        using (stream)
            return SKBitmap.Decode(stream);
    }

    // What the canvas shows: a repaint, read after the control's own handler has drawn.
    private static SKBitmap Screen(SKCanvasView canvas)
    {
        // The repaint must finish inside InvalidateSurface for shot to be set before the handler
        // is removed; otherwise null is returned.
        SKBitmap shot = null;
        void Read(object sender, SKPaintSurfaceEventArgs e)
        {
            using var image = e.Surface.Snapshot();
            shot = SKBitmap.FromImage(image);
        }
        canvas.PaintSurface += Read;
        canvas.InvalidateSurface();
        canvas.PaintSurface -= Read;
        return shot;
    }

    // An SVG file drawn on a 2000 by 2000 surface.
    private static SKBitmap Render(string file)
    {
        var svg = new SkiaSharp.Extended.Svg.SKSvg();
        svg.Load(file);
        // Exported files use a 2000 by 2000 viewBox, so the picture is drawn unscaled and pixel
        // positions equal SVG units.
        using var surface = SKSurface.Create(new SKImageInfo(2000, 2000));
        surface.Canvas.DrawPicture(svg.Picture);
        return SKBitmap.FromImage(surface.Snapshot());
    }

    /// <summary>
    /// Alpha above 128 and every channel below 128, so transparent and light pixels both count as
    /// not dark.
    /// </summary>
    private static bool Dark(SKColor c) => c.Alpha > 128 && c.Red < 128 && c.Green < 128 && c.Blue < 128;

    private static float Radius(SKPoint centre, SKPoint rim) => SKPoint.Distance(centre, rim);

    private string WriteSvg(string directory, string name, string body)
    {
        var file = Path.Combine(directory, name);
        // body must start with the svg element's attributes and close its opening tag itself.
        File.WriteAllText(file, $"<svg xmlns=\"http://www.w3.org/2000/svg\" {body}</svg>");
        return file;
    }

    [Fact]
    public void CookieCanvas_DrawsEveryToolThroughTouches()
    {
        var canvas = Show(new CookieCanvasView());
        // canvasWidth is in pixels, not view units.
        Assert.Equal(1100, canvas.canvasWidth, 3);

        Draw(canvas, ShapeType.HandDraw, (100, 100), (200, 150), (300, 100));
        Draw(canvas, ShapeType.Line, (100, 500), (400, 500));
        // A circle is given by its centre and a rim point: radius 100 round (700, 300), so the rim
        // at (800, 300) is inked and the centre is not.
        Draw(canvas, ShapeType.Circle, (700, 300), (800, 300));
        // Rectangle from its corners; the eraser runs along y 600 from 550 to 950, so it wipes the
        // top edge at (750, 600) while the left edge at (600, 750) stays.
        Draw(canvas, ShapeType.Rectangle, (600, 600), (900, 900));
        canvas.FontSizeScale = 1;
        // A single touch places a text shape; its Text is set afterwards, and FontSizeScale is
        // fixed at 1.
        Draw(canvas, ShapeType.Text, (150, 1050));
        canvas.Shapes[^1].Text = "A";
        Draw(canvas, ShapeType.Eraser, (550, 600), (950, 600));

        Assert.Equal(new[] { ShapeType.HandDraw, ShapeType.Line, ShapeType.Circle, ShapeType.Rectangle, ShapeType.Text, ShapeType.Eraser },
            canvas.Shapes.Select(s => s.Type));
        using var png = Png(canvas.GenerateBmpStream());
        Assert.Equal(1100, png.Width);
        // (300, 100) is the last hand-drawn point; (250, 500) lies on the line from x 100 to 400.
        Assert.True(Dark(png.GetPixel(300, 100)));
        Assert.True(Dark(png.GetPixel(250, 500)));
        Assert.True(Dark(png.GetPixel(800, 300)));
        Assert.False(Dark(png.GetPixel(700, 300)));
        Assert.True(Dark(png.GetPixel(600, 750)));
        Assert.False(Dark(png.GetPixel(750, 600)));
        // The text shape's bounds are scanned across at mid-height for any inked pixel.
        var text = canvas.Shapes[4].GetTextBounds();
        Assert.Contains(Enumerable.Range((int)text.Left, (int)text.Width), x => Dark(png.GetPixel(x, (int)text.MidY)));

        // A stroke of two points is drawn all the way between them.
        Draw(canvas, ShapeType.HandDraw, (100, 800), (500, 800));
        using var stroke = Png(canvas.GenerateBmpStream());
        Assert.True(Dark(stroke.GetPixel(300, 800)));
    }

    [Fact]
    public void CookieCanvas_SelectsMovesScalesRotatesAndDeletes()
    {
        var canvas = Show(new CookieCanvasView());
        Draw(canvas, ShapeType.Rectangle, (100, 100), (300, 300));
        Draw(canvas, ShapeType.Circle, (700, 700), (750, 700));
        canvas.SetSelectMode(true);

        // In select mode a press inside the rectangle selects it, and the 50-pixel move drags it,
        // so its start goes from (100, 100) to (150, 100).
        Touch(canvas, (200, 200), (250, 200));
        Assert.True(canvas.HasSelectedShape);
        Assert.Equal(new SKPoint(150, 100), canvas.Shapes[0].StartPoint);
        // Scaling by 2 about the centre (250, 200) doubles each corner's offset of 100 in x and y
        // to 200, giving (50, 0) and (450, 400).
        canvas.ScaleSelectedShape(2);
        Assert.Equal(new SKPoint(50, 0), canvas.Shapes[0].StartPoint);
        Assert.Equal(new SKPoint(450, 400), canvas.Shapes[0].EndPoint);
        // Rotating 90 degrees about the same centre takes the offset (-200, -200) to (200, -200),
        // so the start becomes (450, 0).
        canvas.RotateSelectedShape(90);
        Assert.Equal(450, canvas.Shapes[0].StartPoint.X, 2);
        Assert.Equal(0, canvas.Shapes[0].StartPoint.Y, 2);
        canvas.DeleteSelectedShape();
        Assert.False(canvas.HasSelectedShape);

        // In multi-select a tap on the circle's centre selects it; after the second delete the
        // list is empty and the redo stack count is 2.
        canvas.IsMultiSelect = true;
        Touch(canvas, (700, 700));
        canvas.DeleteSelectedShape();
        Assert.Empty(canvas.Shapes);
        Assert.Equal(2, canvas.RedoStack.Count);
        Assert.False(canvas.HasSelectedShape);
    }

    [Fact]
    public void CookieCanvas_ResizeRescalesShapes()
    {
        var canvas = Show(new CookieCanvasView());
        Draw(canvas, ShapeType.Rectangle, (100, 100), (200, 200));
        var lineWidth = canvas.Shapes[0].LineWidth;

        // Doubling the width gives 2200 pixels and scales only x: (100, 100) to (200, 200) becomes
        // (200, 100) to (400, 200), and the line width is unchanged.
        Show(canvas, 800, 400);

        Assert.Equal(2200, canvas.canvasWidth, 3);
        Assert.Equal(new SKPoint(200, 100), canvas.Shapes[0].StartPoint);
        Assert.Equal(new SKPoint(400, 200), canvas.Shapes[0].EndPoint);
        Assert.Equal(lineWidth, canvas.Shapes[0].LineWidth);
    }

    [Fact]
    public async Task CookieCanvas_FitsPackagedOutlineAndInnerCutters()
    {
        // The load calls below take only a file name, so the files are placed in
        // AppContext.BaseDirectory and deleted in finally.
        var outline = WriteSvg(AppContext.BaseDirectory, "pelte-test-outline.svg", "viewBox=\"0 0 200 100\"><path d=\"M0 0 L200 0 L200 100 L0 100 Z\"/>");
        var cutter = WriteSvg(AppContext.BaseDirectory, "pelte-test-cutter.svg", "viewBox=\"0 0 200 100\"><path d=\"M50 25 L150 25 L150 75 L50 75 Z\"/>");
        try
        {
            var canvas = Show(new CookieCanvasView());
            // Before an outline is loaded there is no outer image, so the stream is null.
            Assert.Null(canvas.GenerateOuterBmpStream());

            // 200 by 100 fitted to 90% of 1100 px: scale 4.95, centred.
            await canvas.LoadSvgPictureToCanvas("pelte-test-outline.svg");
            await canvas.AddInnerCutterFromSvg("pelte-test-cutter.svg");

            Assert.True(canvas.HasOuterPath);
            var inner = Assert.Single(canvas.Shapes);
            Assert.Equal(ShapeType.InnerCutter, inner.Type);
            // The cutter's 100 by 50 rectangle at scale 4.95 is 495 by 247.5, centred on 550: left
            // 550 - 247.5 = 302.5, top 550 - 123.75 = 426.25.
            var bounds = inner.Path.Bounds;
            Assert.Equal(new[] { 302.5f, 426.25f, 797.5f, 673.75f }, new[] { bounds.Left, bounds.Top, bounds.Right, bounds.Bottom },
                (a, b) => Math.Abs(a - b) < 0.01f);
            using var outer = Png(canvas.GenerateOuterBmpStream());
            // The fitted outline covers x 55 to 1045 and y 302.5 to 797.5: (100, 550) is inside,
            // (30, 550) is left of it and (550, 250) is above it.
            Assert.True(Dark(outer.GetPixel(100, 550)));
            Assert.False(Dark(outer.GetPixel(30, 550)));
            Assert.False(Dark(outer.GetPixel(550, 250)));
            using var shapes = Png(canvas.GenerateBmpStream());
            // The shape image holds the cutter, dark at the centre, but not the outline.
            Assert.True(Dark(shapes.GetPixel(550, 550)));
            Assert.False(Dark(shapes.GetPixel(100, 550)));

            // Select all scales a drawn shape about its own centre: the cutter has no bounds.
            Draw(canvas, ShapeType.Rectangle, (600, 600), (800, 800));
            canvas.SelectAllShapes();
            canvas.ScaleSelectedShape(2);
            // The rectangle from (600, 600) to (800, 800), doubled about (700, 700), starts at
            // (500, 500).
            Assert.Equal(new SKPoint(500, 500), canvas.Shapes[1].StartPoint);

            // A view twice as wide scales the outline and the cutter with the shapes.
            Show(canvas, 800, 400);
            // 302.5 doubled in x is 605.
            Assert.Equal(605f, inner.Path.Bounds.Left, 2);
            using var wider = Png(canvas.GenerateOuterBmpStream());
            // In the 2200-pixel image the outline's right edge moves from 1045 to 2090, so x 2050
            // is inside.
            Assert.True(Dark(wider.GetPixel(2050, 550)));
        }
        finally
        {
            File.Delete(outline);
            File.Delete(cutter);
        }
    }

    [Fact]
    public void CookieCanvas_SaveSvgTracesAndPostProcessesWhenLargeAndAsked()
    {
        var canvas = Show(new CookieCanvasView());
        // Thick diagonals trace into long staircases, well over 200 KB.
        for (int k = -4; k <= 4; k++)
            Draw(canvas, ShapeType.Line, (50 + 180 * Math.Max(k, 0), 50 + 180 * Math.Max(-k, 0)), (1050 - 180 * Math.Max(-k, 0), 1050 - 180 * Math.Max(k, 0)));
        // The loop above draws nine parallel lines, each 180 pixels from the next, with k 0 the
        // main diagonal from (50, 50) to (1050, 1050).
        var file = Path.Combine(folder, "cookie.svg");

        // Without post-processing the export is a plain trace in the 2000-unit viewBox, with no
        // darkred fill.
        Assert.True(canvas.SaveSvg(canvas.GenerateBmpStream(), file, folder, SKColors.Black));
        var traced = File.ReadAllText(file);
        Assert.True(traced.Length > 200 * 1024);
        Assert.Contains("viewBox=\"0 0 2000 2000\"", traced);
        Assert.DoesNotContain("darkred", traced);

        // With NeedSvgPostProcess set, the same export becomes merged outlines filled darkred, far
        // smaller than the trace.
        canvas.NeedSvgPostProcess = true;
        Assert.True(canvas.SaveSvg(canvas.GenerateBmpStream(), file, folder, SKColors.Black));
        var cleaned = File.ReadAllText(file);
        Assert.Contains("fill=\"darkred\"", cleaned);
        Assert.True(cleaned.Length < 200 * 1024);
        using var shot = Render(file);
        // The outline follows the drawing: filled on the middle diagonal, white in the gap beside it.
        Assert.Equal(SKColors.DarkRed, shot.GetPixel(1000, 1000));
        // Pixel 550 scales by 2000/1100 to 1000 on the main diagonal; the next line is 180 pixels,
        // about 327 units, away, so x 1164 falls in the gap.
        Assert.Equal(SKColors.White, shot.GetPixel(1164, 1000));
        // Post-processing here replaces the file and leaves no svg_fixed3.svg in the folder.
        Assert.False(File.Exists(Path.Combine(folder, "svg_fixed3.svg")));
    }

    [Fact]
    public void SvgCanvas_DrawsSelectsAndExportsCircularPngAndSvg()
    {
        var canvas = Show(new SVGCanvasView());
        // DrawOutline is set, so the export carries the ring checked at (550, 15).
        canvas.DrawOutline = true;
        Draw(canvas, ShapeType.Line, (0, 0), (1100, 1100));
        Draw(canvas, ShapeType.Rectangle, (400, 700), (600, 900));
        canvas.SetSelectMode(true);
        // A press inside the rectangle and a move up by 50 drag its start from (400, 700) to (400,
        // 650).
        Touch(canvas, (500, 800), (500, 750));
        Assert.True(canvas.HasSelectedShape);
        Assert.Equal(new SKPoint(400, 650), canvas.Shapes[1].StartPoint);
        // Half scale about the centre (500, 750) turns the start offset (-100, -100) into (-50,
        // -50), giving (450, 700).
        canvas.ScaleSelectedShape(0.5f);
        Assert.Equal(new SKPoint(450, 700), canvas.Shapes[1].StartPoint);
        canvas.DeleteSelectedShape();
        Assert.Equal(ShapeType.Line, Assert.Single(canvas.Shapes).Type);
        Assert.False(canvas.HasSelectedShape);
        canvas.SetSelectMode(false);
        Draw(canvas, ShapeType.HandDraw, (200, 900), (500, 900));

        using var png = Png(canvas.GenerateBmpStream());
        Assert.True(Dark(png.GetPixel(350, 900)));
        Assert.True(Dark(png.GetPixel(550, 550)));
        // The diagonal passes (60, 60), but that point is about 693 pixels from the centre,
        // outside the 550 radius, so the export leaves it blank.
        Assert.False(Dark(png.GetPixel(60, 60)));
        Assert.True(Dark(png.GetPixel(550, 15)));
        var file = Path.Combine(folder, "round.svg");
        Assert.True(canvas.SaveSvg(canvas.GenerateBmpStream(), file, folder));
        Assert.Contains("fill=\"#8B0000\"", File.ReadAllText(file));
    }

    [Theory]
    [InlineData(false, 60f)]
    [InlineData(true, 30f)]
    public void GroupScaleAndRotate_KeepCircleRadius(bool rotate, float radius)
    {
        // The circle has radius 30. Scaling the group by 2 doubles it to 60, while a 90-degree
        // rotation must keep 30 as both points turn about the group's centre.
        var cookie = Show(new CookieCanvasView());
        Draw(cookie, ShapeType.Circle, (300, 300), (330, 300));
        Draw(cookie, ShapeType.Rectangle, (600, 600), (800, 800));
        cookie.SelectAllShapes();
        if (rotate) cookie.RotateSelectedShape(90); else cookie.ScaleSelectedShape(2);
        Assert.Equal(radius, Radius(cookie.Shapes[0].StartPoint, cookie.Shapes[0].EndPoint), 2);

        var round = Show(new SVGCanvasView());
        Draw(round, ShapeType.Circle, (300, 300), (330, 300));
        Draw(round, ShapeType.Rectangle, (600, 600), (800, 800));
        round.SelectAllShapes();
        if (rotate) round.RotateSelectedShape(90); else round.ScaleSelectedShape(2);
        Assert.Equal(radius, Radius(round.Shapes[0].StartPoint, round.Shapes[0].EndPoint), 2);
    }

    [Fact]
    public void SvgImageViews_DrawFittedAndCentred()
    {
        var wide = WriteSvg(folder, "wide.svg", "viewBox=\"0 0 100 50\"><rect width=\"100\" height=\"50\" fill=\"#FF0000\"/>");
        var small = WriteSvg(folder, "small.svg", "viewBox=\"0 0 20 20\"><rect width=\"20\" height=\"20\" fill=\"#0000FF\"/>");

        // 100 by 50 into 550 px: scale 5.5, 275 px high, centred from y 137.5.
        var one = Show(new SvgImageView(), 200, 200);
        one.Source = wide;
        using var shown = Screen((SKCanvasView)one.Content);
        // Red at the centre (275, 275); y 100 is above 137.5, so it is transparent.
        Assert.Equal(SKColors.Red, shown.GetPixel(275, 275));
        Assert.Equal(0, shown.GetPixel(275, 100).Alpha);

        // Source1 at the same scale over the middle of Source2: 110 px square round (275, 275).
        var two = Show(new SvgImageView2(), 200, 200);
        two.Source2 = wide;
        two.Source1 = small;
        using var both = Screen((SKCanvasView)two.Content);
        // The blue square spans 220 to 330, so x 200 shows the red image beneath.
        Assert.Equal(SKColors.Blue, both.GetPixel(275, 275));
        Assert.Equal(SKColors.Red, both.GetPixel(200, 275));
        Assert.Equal(0, both.GetPixel(275, 100).Alpha);
    }

    [Fact]
    public async Task SkiaWebpImage_DrawsDownloadedImage()
    {
        // A lime 100 by 50 image encoded as WebP and published for the view to download.
        using var image = new SKBitmap(100, 50);
        image.Erase(SKColors.Lime);
        using var webp = SKImage.FromBitmap(image).Encode(SKEncodedImageFormat.Webp, 100);
        var view = Show(new SkiaWebpImage(), 200, 200);

        view.Source = PlatformHost.Files.Publish("pelte-test.webp", webp.ToArray());

        static bool Lime(SKColor c) => c.Green > 200 && c.Red < 60 && c.Blue < 60;
        var shown = Screen((SKCanvasView)view.Content);
        // The download is asynchronous, so the canvas is repainted up to 100 times at 50 ms until
        // lime appears, disposing each discarded shot.
        for (int i = 0; i < 100 && !Lime(shown.GetPixel(275, 100)); i++)
        {
            await Task.Delay(50);
            shown.Dispose();
            shown = Screen((SKCanvasView)view.Content);
        }
        using (shown)
        {
            Assert.True(Lime(shown.GetPixel(275, 100)));
            // Lime at y 100 and clear at y 400 show that the 2:1 image does not fill the view's
            // height.
            Assert.Equal(0, shown.GetPixel(275, 400).Alpha);
        }
    }

    [Fact]
    public void QRCodeExporter_WritesQrCodeSvg()
    {
        var file = Path.Combine(folder, "qr.svg");

        Assert.True(new QRCodeExporter(2000, 2000).SaveSvg("https://prirafen.example/cookie/42", file));

        var svg = new SkiaSharp.Extended.Svg.SKSvg();
        svg.Load(file);
        var size = svg.Picture.CullRect;
        using var surface = SKSurface.Create(new SKImageInfo((int)size.Width, (int)size.Height));
        surface.Canvas.DrawPicture(svg.Picture);
        using var shot = SKBitmap.FromImage(surface.Snapshot());
        // 41 modules over 2000 px: four modules of quiet zone with no background, then the finder
        // pattern's dark corner.
        Assert.Equal(0, shot.GetPixel(190, 190).Alpha);
        Assert.True(Dark(shot.GetPixel(200, 200)));
        // The top-right finder mirrors it, 200 pixels from the right edge.
        Assert.True(Dark(shot.GetPixel((int)size.Width - 200, 200)));
    }

    [Fact]
    public void QRCodeExporter_RefusesEmptyContent()
    {
        // Empty content returns false and writes no file, so the folder stays empty.
        Assert.False(new QRCodeExporter(2000, 2000).SaveSvg("", Path.Combine(folder, "qr.svg")));
        Assert.Empty(Directory.GetFiles(folder));
    }

    [Fact]
    public void SvgExporter_TracesPictureWithFillAndViewBox()
    {
        // A 200 by 100 picture with a dark frame round a hole, stretched to 2000 by 2000.
        using var bitmap = new SKBitmap(200, 100);
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.White);
            canvas.DrawRect(new SKRect(20, 20, 120, 80), new SKPaint { Color = SKColors.Black });
            canvas.DrawRect(new SKRect(50, 40, 90, 60), new SKPaint { Color = SKColors.White });
        }
        var png = new MemoryStream();
        bitmap.Encode(png, SKEncodedImageFormat.Png, 100);
        // The stream is rewound so the exporter reads the PNG from its start.
        png.Position = 0;
        var file = Path.Combine(folder, "traced.svg");

        var exporter = new SVGExporter(200, 100);
        Assert.True(exporter.SaveSvg(png, file, SKColors.DarkRed));
        // Bytes that are not an image make SaveSvg return false.
        Assert.False(exporter.SaveSvg(new MemoryStream(new byte[] { 1, 2, 3 }), Path.Combine(folder, "none.svg"), SKColors.DarkRed));

        var text = File.ReadAllText(file);
        Assert.Contains("viewBox=\"0 0 2000 2000\"", text);
        Assert.Contains("fill=\"#8B0000\"", text);
        using var shot = Render(file);
        // Stretching gives 10 units per pixel in x and 20 in y: at y 1000 (pixel 50), x 300 is
        // frame (pixel 30), x 700 is the hole (pixel 70) and x 1500 is outside (pixel 150).
        Assert.Equal(SKColors.DarkRed, shot.GetPixel(300, 1000));
        Assert.Equal(0, shot.GetPixel(700, 1000).Alpha);
        Assert.Equal(0, shot.GetPixel(1500, 1000).Alpha);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void SvgExporter2_MergesShapesAndReplacesWhenAsked(bool replace)
    {
        // Two overlapping rectangles, wide and low, merge into one outline grown by 7.
        var file = WriteSvg(folder, "drawing.svg", "viewBox=\"0 0 2000 2000\">"
            + "<path d=\"M 100 1200 L 700 1200 L 700 1400 L 100 1400 Z\"/><path d=\"M 500 1000 L 700 1000 L 700 1300 L 500 1300 Z\"/>");
        var original = File.ReadAllText(file);
        var fixedFile = Path.Combine(folder, "svg_fixed3.svg");

        // With replace the drawing is rewritten in place; without it the result goes to
        // svg_fixed3.svg and the drawing stays unchanged.
        Assert.True(new SVGExporter2().Start(file, folder, replace));

        Assert.Equal(!replace, File.Exists(fixedFile));
        Assert.Equal(replace, File.ReadAllText(file) != original);
        // The single path's numbers are read as x, y pairs to find its bounds.
        var d = Assert.Single(Regex.Matches(File.ReadAllText(replace ? file : fixedFile), "<path d=\"([^\"]*)\"")).Groups[1].Value;
        var numbers = Regex.Matches(d, @"-?\d+").Select(m => long.Parse(m.Value)).ToArray();
        var xs = numbers.Where((_, i) => i % 2 == 0).ToArray();
        var ys = numbers.Where((_, i) => i % 2 == 1).ToArray();
        // The union spans x 100 to 700 and y 1000 to 1400; grown by 7 it becomes 93 to 707 and 993
        // to 1407.
        Assert.Equal((93L, 707L), (xs.Min(), xs.Max()));
        Assert.Equal((993L, 1407L), (ys.Min(), ys.Max()));
    }

    [Fact]
    public void SvgExporter2_KeepsTheOriginalWhenTheResultCannotBeWritten()
    {
        var file = WriteSvg(folder, "drawing.svg", "viewBox=\"0 0 2000 2000\"><path d=\"M 100 100 L 700 100 L 700 700 L 100 700 Z\"/>");
        // The output folder does not exist, so the write fails, Start returns false and the
        // drawing is left in place.
        Assert.False(new SVGExporter2().Start(file, Path.Combine(folder, "missing"), true));
        Assert.True(File.Exists(file));
    }

    [Fact]
    public void SvgExporter2_ReadsSubpathsCurvesAndDecimalsInAnyCulture()
    {
        // Two squares in one path, the first with a curve before relative lines; a third in
        // decimals, read where the decimal separator is a comma.
        var file = WriteSvg(folder, "drawing.svg", "viewBox=\"0 0 2000 2000\">"
            + "<path d=\"M 100 100 C 150 50 250 50 300 100 l 200 0 l 0 400 L 100 500 Z M 1000 100 L 1500 100 L 1500 500 L 1000 500 Z\"/>"
            + "<path d=\"M 100.5 1000.5 L 500.5 1000.5 L 500.5 1500.5 L 100.5 1500.5 Z\"/>");
        var culture = CultureInfo.CurrentCulture;
        // de-DE uses a comma as its decimal separator, yet the numbers with points must still
        // parse.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { Assert.True(new SVGExporter2().Start(file, folder)); }
        finally { CultureInfo.CurrentCulture = culture; }

        using var shot = Render(Path.Combine(folder, "svg_fixed3.svg"));
        // The relative l steps take the first square from (300, 100) to (500, 100) and (500, 500),
        // so (450, 300) is inside; (750, 200) lies in the gap before the second square at x 1000.
        Assert.Equal(SKColors.DarkRed, shot.GetPixel(450, 300));
        Assert.Equal(SKColors.White, shot.GetPixel(750, 200));
        Assert.Equal(SKColors.DarkRed, shot.GetPixel(1250, 300));
        Assert.Equal(SKColors.DarkRed, shot.GetPixel(300, 1250));
    }

    [Theory]
    [InlineData("outline.svg", "pattern.svg", "outline.svg", "pattern.svg")]
    [InlineData("", null, "preview.png", "preview.png")]
    public void CookieGroup_FallsBackToPreview(string outline, string pattern, string expectedOutline, string expectedPattern)
    {
        // An empty or null outline or pattern falls back to Preview.
        var group = new CookieGroup { Name = "Star", Preview = "preview.png", Outline = outline, Pattern = pattern };
        Assert.Equal(expectedOutline, group.OutlineOrPreview);
        Assert.Equal(expectedPattern, group.PatternOrPreview);
    }
}
