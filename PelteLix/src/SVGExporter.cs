/*
 * Turns an encoded raster image into a filled SVG file. SaveSvg decodes the stream and assigns it
 * to Bitmap, whose setter records the pixel size and traces the bitmap into SKPaths with Potrace.
 * SaveSvg then stretches those paths onto a fixed 2000 by 2000 SVG canvas, draws them in one fill
 * color into a memory stream, adds or rewrites the viewBox on the root tag and writes the text to
 * the target path. The instance owns the bitmap and the traced paths, and it disposes the old ones
 * each time they are replaced.
 */
using BitmapToVector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BitmapToVector.SkiaSharp;
using SkiaSharp;

namespace PelteLix
{
    public class SVGExporter
    {
        /// <summary>
        /// Pixel size of the last decoded bitmap. A non-null Bitmap assignment replaces the
        /// constructor's values, and SaveSvg divides by them to get the scale.
        /// </summary>
        private int CanvasWidthPixels;
        private int CanvasHeightPixels;

        private List<SKPath> _paths = new List<SKPath>();
        /// <summary>
        /// Replacing the list disposes every path in the old list first, so callers must not keep
        /// references to earlier traced paths.
        /// </summary>
        private List<SKPath> Paths
        {
            get => _paths;
            set
            {
                foreach (var p in this._paths)
                {
                    p.Dispose();
                }
                 _paths = value;
            }
        }
        public SVGExporter(int width, int height)
        {
            CanvasWidthPixels = width;
            CanvasHeightPixels = height;
        }

        private SKBitmap _bitmap;
        SKBitmap Bitmap
        {
            get => _bitmap;
            set 
            {
                _bitmap?.Dispose();
                _bitmap = value;
                // A null value from a failed decode clears the bitmap but leaves the size and the
                // previously traced paths as they were.
                if (value != null)
                {
                    this.CanvasWidthPixels = value.Width;
                    this.CanvasHeightPixels = value.Height;
                    // Tracing uses default Potrace parameters. Bitmap here reads back the value
                    // just stored.
                    this.Paths = PotraceSkiaSharp.Trace(new PotraceParam(), Bitmap).ToList();
                }
            } 
        }

        /// <summary>
        /// Returns false when decoding yields no image or when any step throws. Every exception,
        /// including a failed file write, is swallowed here.
        /// </summary>
        public bool SaveSvg(Stream stream, string filePath, SKColor fillColor)
        {
            try
            {
                // Decoding goes through the Bitmap setter, so this one assignment also traces the
                // image before the scale is computed below.
                Bitmap = SKBitmap.Decode(stream);
                if (Bitmap == null)
                    return false;
                // Define SVG output dimensions
                int svgWidth = 2000;
                int svgHeight = 2000;
                // Each axis gets its own scale, so the image is stretched to fill the canvas
                // rather than letterboxed: a 500 by 250 bitmap gives scaleX 4 and scaleY 8.
                float scaleX = (float)svgWidth / CanvasWidthPixels;
                float scaleY = (float)svgHeight / CanvasHeightPixels;

                using (var memStream = new MemoryStream())
                {
                    // Create SKSvgCanvas that writes into memStream.
                    var skCanvas = SKSvgCanvas.Create(new SKRect(0, 0, svgWidth, svgHeight), memStream);
                    // do the drawing on the SvgCanvas.

                    using SKPaint paint = new SKPaint
                    {
                        Style = SKPaintStyle.Fill,
                        IsAntialias = true,
                        Color = fillColor
                    };

                    var scaleMatrix = SKMatrix.CreateScale(scaleX, scaleY);

                    foreach (var originalPath in Paths)
                    {
                        // Each traced path is copied before scaling so the stored paths stay in
                        // pixel coordinates. The copy is disposed right after drawing.
                        SKPath path = new SKPath(originalPath);
                        path.Transform(scaleMatrix);
                        skCanvas.DrawPath(path, paint);
                        path.Dispose();
                    }

                    // *** SKSvgCanvas.Dispose() needs to be called ***
                    // *** to flush everything into the stream ***
                    skCanvas.Dispose();
                    // Zurücksetzen der Position des MemoryStreams auf den Anfang
                    memStream.Position = 0;
                    // Text aus dem MemoryStream lesen
                    string svg = Encoding.UTF8.GetString(memStream.ToArray());
                    // The viewBox is set to the same 2000 by 2000 rectangle the canvas was created
                    // with.
                    svg = InsertOrUpdateViewBox(svg, 0, 0, svgWidth, svgHeight);
                    // Text in die Datei schreiben
                    File.WriteAllText(filePath, svg);
                    return true;
                }
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// Works on plain text, looking only at the first "&lt;svg" and the first "&gt;" after it.
        /// If "viewBox=" appears nowhere in the string, the tag text before "&gt;" gets the
        /// attribute appended, so "&lt;svg width=\"2000\"" becomes "&lt;svg width=\"2000\"
        /// viewBox=\"0 0 2000 2000\"". If a viewBox exists but lies outside that tag, the string
        /// comes back unchanged.
        /// </summary>
        private string InsertOrUpdateViewBox(string svgData, int x, int y, int width, int height)
        {
            // Finden Sie die Position des svg-Tags 
            int svgTagStart = svgData.IndexOf("<svg");
            if (svgTagStart < 0)
                return svgData; // nicht gefunden 

            // Finden Sie die Position des Endes des svg-Tags
            int svgTagEnd = svgData.IndexOf(">", svgTagStart);
            if (svgTagEnd < 0)
                return svgData; // nicht gefunden 

            // Der neue viewBox-Wert 
            string newViewBox = $"viewBox=\"{x} {y} {width} {height}\"";

            // Wenn viewBox noch nicht existiert, fügen Sie es hinzu 
            if (!svgData.Contains("viewBox="))
            {
                string svgTag = svgData.Substring(svgTagStart, svgTagEnd - svgTagStart);
                string newSvgTag = svgTag + " " + newViewBox;
                // Replace swaps every occurrence of the tag text, not only the first.
                return svgData.Replace(svgTag, newSvgTag);
            }
            else // viewBox existiert, aktualisiert es 
            {
                int viewBoxStart = svgData.IndexOf("viewBox=", svgTagStart);
                if (viewBoxStart > 0 && viewBoxStart < svgTagEnd)
                {
                    // The old value runs from the first quote after "viewBox=" to the next quote.
                    // oldViewBox includes the attribute name and both quotes, so the whole
                    // attribute is swapped.
                    int viewBoxValueStart = svgData.IndexOf("\"", viewBoxStart)+1;
                    int viewBoxValueEnd = svgData.IndexOf("\"", viewBoxValueStart);
                    string oldViewBox = svgData.Substring(viewBoxStart, viewBoxValueEnd - viewBoxStart + 1);
                    return svgData.Replace(oldViewBox, newViewBox);
                }
            }
            return svgData;
        }
    }
}
