// Stands in for SkiaSharp.Extended.Svg's SKSvg (package not served): loads an SVG from a file
// path or a stream into a picture, handing the work on to the served Svg.Skia.
namespace SkiaSharp.Extended.Svg;

public class SKSvg
{
    private readonly global::Svg.Skia.SKSvg svg = new();

    /// <summary>
    /// The last loaded picture; its CullRect is the SVG's viewBox or size.
    /// </summary>
    public SKPicture Picture { get; private set; }

    public SKPicture Load(string path) => Picture = svg.Load(path);

    public SKPicture Load(Stream stream) => Picture = svg.Load(stream);
}
