/*
 * Holds one drawn element (a freehand stroke, line, circle, rectangle, text, eraser stroke, image
 * or filled cutter path) and renders it onto a SkiaSharp canvas. Callers set Type and only the
 * properties that kind reads, then call Draw. Each call builds and disposes its own paint, so
 * shapes share no drawing state. GetTextBounds measures text with the same size, typeface and
 * anchor that Draw uses and returns the box in canvas coordinates.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;

namespace PelteLix
{
    public class CookieShapes
    {
        public ShapeType Type { get; set; }
        public SKPoint StartPoint { get; set; }
        public SKPoint EndPoint { get; set; }
        public float LineWidth { get; set; }
        public SKBitmap Bitmap { get; set; }
        /// <summary>
        /// Starts empty rather than null. HandDraw draws nothing with fewer than two points, while
        /// Eraser reads Points[0] with no count check and so needs at least one point.
        /// </summary>
        public List<SKPoint> Points { get; set; } = new List<SKPoint>();
        public string Text { get; set; }
        public float FontSize { get; set; }
        public SKTypeface CurrentFont { get; set; }
        /// <summary>
        /// Read only by the InnerCutter branch, which fills it; every other type ignores it.
        /// </summary>
        public SKPath Path { get; set; }

        /// <summary>
        /// Each branch sets its own style and color on one antialiased paint whose stroke width is
        /// LineWidth. A Type with no case here draws nothing.
        /// </summary>
        public void Draw(SKCanvas canvas)
        {
            using var paint = new SKPaint
            {
                IsAntialias = true,
                StrokeWidth = LineWidth,
            };

            switch (Type)
            {
                case ShapeType.HandDraw:
                    paint.Style = SKPaintStyle.Stroke;
                    paint.Color = SKColors.Black;

                    // One point or none draws nothing. With exactly two points the loop below is
                    // skipped and the stroke is a straight line between them.
                    if (Points.Count > 1)
                    {
                        using var path = new SKPath();

                        // 첫 번째 점을 둥글게 채우기
                        var firstPoint = Points[0];
                        paint.Style = SKPaintStyle.Fill;
                        // The radius is half of LineWidth, so the disc is exactly as wide as the
                        // stroke it caps.
                        canvas.DrawCircle(firstPoint.X, firstPoint.Y, paint.StrokeWidth / 2, paint);

                        path.MoveTo(Points[0]);
                        // Set back to Stroke before the path is drawn; left at Fill, the open path
                        // would be filled as if it were closed.
                        paint.Style = SKPaintStyle.Stroke;

                        // Each interior point becomes a control point and the curve ends at the
                        // midpoint to the next one, which keeps the joins smooth. With points
                        // (0,0),(10,0),(10,10) it curves through (10,0) to (10,5), and a line then
                        // runs on from the last midpoint to the last point.
                        for (int i = 1; i < Points.Count - 1; i++)
                        {
                            var midPoint = new SKPoint(
                                (Points[i].X + Points[i + 1].X) / 2,
                                (Points[i].Y + Points[i + 1].Y) / 2);
                            path.QuadTo(Points[i], midPoint);
                        }
                        // Draws the last half-segment, from the final midpoint (or from the first
                        // point when there are only two) to the last point.
                        path.LineTo(Points[Points.Count - 1]);

                        canvas.DrawPath(path, paint);

                        // 마지막 점을 둥글게 채우기
                        var lastPoint = Points[Points.Count - 1];
                        paint.Style = SKPaintStyle.Fill;
                        canvas.DrawCircle(lastPoint.X, lastPoint.Y, paint.StrokeWidth / 2, paint);
                    }
                    break;
                case ShapeType.Line:
                    paint.Style = SKPaintStyle.Stroke;
                    paint.Color = SKColors.Black;
                    canvas.DrawLine(StartPoint, EndPoint, paint);
                    break;
                case ShapeType.Circle:
                    paint.Style = SKPaintStyle.Stroke;
                    paint.Color = SKColors.Black;
                    // StartPoint is the centre and EndPoint any point on the rim: (0,0) and (3,4)
                    // give a radius of 5.
                    float radius = Distance(StartPoint, EndPoint);
                    canvas.DrawCircle(StartPoint, radius, paint);
                    break;
                case ShapeType.Rectangle:
                    paint.Style = SKPaintStyle.Stroke;
                    paint.Color = SKColors.Black;
                    // Min and Max put the corners in order so a drag in any direction works: start
                    // (10,20) and end (0,5) give left 0, top 5, right 10, bottom 20.
                    var rect = new SKRect(
                        Math.Min(StartPoint.X, EndPoint.X),
                        Math.Min(StartPoint.Y, EndPoint.Y),
                        Math.Max(StartPoint.X, EndPoint.X),
                        Math.Max(StartPoint.Y, EndPoint.Y));
                    canvas.DrawRect(rect, paint);
                    break;
                case ShapeType.Text:
                    if (!string.IsNullOrEmpty(Text))
                    {
                        paint.Style = SKPaintStyle.Fill;
                        paint.Color = SKColors.Black;
                        paint.TextSize = FontSize;
                        paint.Typeface = CurrentFont;
                        // StartPoint is the left end of the text baseline, not the top-left
                        // corner, so glyphs rise above its Y.
                        canvas.DrawText(Text, StartPoint.X, StartPoint.Y, paint);
                    }
                    break;
                case ShapeType.Eraser:
                    // Uses a separate paint, white with round caps and joins, so the stroke covers
                    // earlier drawing with white instead of clearing it to transparent.
                    var eraserPaint = new SKPaint
                    {
                        Color = SKColors.White,
                        Style = SKPaintStyle.Stroke,
                        StrokeWidth = LineWidth,
                        StrokeCap = SKStrokeCap.Round,
                        StrokeJoin = SKStrokeJoin.Round,
                    };
                    using (eraserPaint)
                    using (var path = new SKPath())
                    {
                        // Each later point is joined by a straight segment, with none of the
                        // smoothing HandDraw applies.
                        path.MoveTo(Points[0]);
                        for (int i = 1; i < Points.Count; i++)
                        {
                            path.LineTo(Points[i]);
                        }
                        canvas.DrawPath(path, eraserPaint);
                    }
                    break;
                case ShapeType.Image:
                    if (Bitmap != null)
                    {
                        // Corners are taken as given, unlike Rectangle, and the bitmap is
                        // stretched to fill them without keeping its aspect ratio.
                        var destRect = new SKRect(StartPoint.X, StartPoint.Y, EndPoint.X, EndPoint.Y);
                        canvas.DrawBitmap(Bitmap, destRect);
                    }
                    break;
                case ShapeType.InnerCutter:
                    if (Path != null)
                    {
                        // Path is filled solid black, not stroked, so LineWidth has no effect
                        // here.
                        paint.Style = SKPaintStyle.Fill;
                        paint.Color = SKColors.Black;
                        canvas.DrawPath(Path, paint);
                    }
                    break;
            }
        }

        /// <summary>
        /// Euclidean distance between the two points, used as the circle radius.
        /// </summary>
        private static float Distance(SKPoint p1, SKPoint p2)
        {
            return (float)Math.Sqrt(Math.Pow(p2.X - p1.X, 2) + Math.Pow(p2.Y - p1.Y, 2));
        }

        /// <summary>
        /// Uses the same TextSize and Typeface as the Text branch of Draw, so the box matches what
        /// is rendered.
        /// </summary>
        public SKRect GetTextBounds()
        {
            using var paint = new SKPaint
            {
                TextSize = FontSize,
                Typeface = CurrentFont,
            };

            SKRect textBounds = new SKRect();
            // MeasureText gives bounds relative to the baseline origin, so Top is usually negative
            // for glyphs that rise above the baseline.
            paint.MeasureText(Text, ref textBounds);
            // Moves the box into canvas coordinates: a top of -12 with StartPoint (50,100) becomes
            // 88.
            textBounds.Offset(StartPoint.X, StartPoint.Y);
            return textBounds;
        }
    }
}
