/*
 * Describes a single drawable element and paints it with SkiaSharp, matching CookieShapes except
 * that it has no Path property and no InnerCutter branch, so an InnerCutter value draws nothing
 * here. Type selects which other properties Draw reads. StartPoint and EndPoint serve lines,
 * circles, rectangles, text and images, while Points carries freehand and eraser strokes.
 * GetTextBounds uses the text drawing settings to report where text lands on the canvas.
 */
using SkiaSharp;

namespace PelteLix
{
    public class DrawableShape
    {
        public ShapeType Type { get; set; }
        public SKPoint StartPoint { get; set; }
        public SKPoint EndPoint { get; set; }
        public float LineWidth { get; set; }
        public SKBitmap Bitmap { get; set; }
        /// <summary>
        /// Never null by default. An Eraser shape still needs at least one entry, because Points[0]
        /// is read directly.
        /// </summary>
        public List<SKPoint> Points { get; set; } = new List<SKPoint>();
        public string Text { get; set; }
        public float FontSize { get; set; }
        public SKTypeface CurrentFont { get; set; }

        /// <summary>
        /// A fresh antialiased paint per call carries LineWidth. Each case then picks its fill or
        /// stroke style and its black color.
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

                    // Fewer than two points skips the whole stroke, including both end discs.
                    if (Points.Count > 1)
                    {
                        using var path = new SKPath();

                        // 첫 번째 점을 둥글게 채우기
                        var firstPoint = Points[0];
                        paint.Style = SKPaintStyle.Fill;
                        // The disc's diameter equals the stroke width, which makes the start of
                        // the line look round.
                        canvas.DrawCircle(firstPoint.X, firstPoint.Y, paint.StrokeWidth / 2, paint);

                        path.MoveTo(Points[0]);
                        // Restored to Stroke so the path below is outlined rather than filled as a
                        // closed area.
                        paint.Style = SKPaintStyle.Stroke;

                        // Smooths by using each interior point as a control point and ending at
                        // the midpoint to the next. Points (0,0),(4,0),(4,4) give a curve ending
                        // at (4,2), and a line then runs on to the last point.
                        for (int i = 1; i < Points.Count - 1; i++)
                        {
                            var midPoint = new SKPoint(
                                (Points[i].X + Points[i + 1].X) / 2,
                                (Points[i].Y + Points[i + 1].Y) / 2);
                            path.QuadTo(Points[i], midPoint);
                        }
                        // Finishes at the true last point, since the loop stops at a midpoint
                        // short of it; two points give just this straight segment.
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
                    // The radius is the distance from centre StartPoint to EndPoint, for example 5
                    // for (1,1) and (4,5).
                    float radius = Distance(StartPoint, EndPoint);
                    canvas.DrawCircle(StartPoint, radius, paint);
                    break;
                case ShapeType.Rectangle:
                    paint.Style = SKPaintStyle.Stroke;
                    paint.Color = SKColors.Black;
                    // Sorting each axis with Min and Max lets the drag start at any corner: (8,2)
                    // to (2,6) gives left 2, top 2, right 8, bottom 6.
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
                        // Drawn with StartPoint on the baseline, so the text sits above and to the
                        // right of that point.
                        canvas.DrawText(Text, StartPoint.X, StartPoint.Y, paint);
                    }
                    break;
                case ShapeType.Eraser:
                    // White, round-jointed and separate from the shared paint; it paints over
                    // earlier strokes rather than removing them.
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
                        // Straight segments join the points in order; a single point gives a path
                        // with no length.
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
                        // Uses the two points directly as left, top, right and bottom; the bitmap
                        // is scaled to fill that box.
                        var destRect = new SKRect(StartPoint.X, StartPoint.Y, EndPoint.X, EndPoint.Y);
                        canvas.DrawBitmap(Bitmap, destRect);
                    }
                    break;
            }
        }

        /// <summary>
        /// Straight-line distance, computed in double and narrowed to float.
        /// </summary>
        private static float Distance(SKPoint p1, SKPoint p2)
        {
            return (float)Math.Sqrt(Math.Pow(p2.X - p1.X, 2) + Math.Pow(p2.Y - p1.Y, 2));
        }

        /// <summary>
        /// Returns the text's ink bounds placed at StartPoint, using the same size and typeface
        /// that Draw uses.
        /// </summary>
        public SKRect GetTextBounds()
        {
            using var paint = new SKPaint
            {
                TextSize = FontSize,
                Typeface = CurrentFont,
            };

            SKRect textBounds = new SKRect();
            paint.MeasureText(Text, ref textBounds);
            // MeasureText reports bounds around a baseline at the origin; offsetting by StartPoint
            // places them where Draw puts the text.
            textBounds.Offset(StartPoint.X, StartPoint.Y);
            return textBounds;
        }
    }
}
