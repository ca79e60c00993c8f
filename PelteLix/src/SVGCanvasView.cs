/*
 * Provides a drawing surface, built on a SkiaSharp canvas view, that records touches as lines,
 * circles, rectangles, freehand strokes, eraser strokes and text, and can select, move, scale,
 * rotate and delete them. Finished shapes live in Shapes. The shape being dragged out lives in
 * CurrentShape until release. OnPaintSurface draws both under a grey mask that leaves only the
 * central circle clear. Size changes flow through DoSizeChange into SizeUpdate, which rescales
 * stored geometry, and GenerateBmpStream or SaveSvg export the result. Selection state is a single
 * index plus an index set, so any change to Shapes must also keep those indices valid.
 */
using Microsoft.Maui.Controls;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PelteLix;

/// <summary>
/// Touch input, painting and export all read and mutate the same Shapes list and selection fields,
/// so the methods below rely on that shared state rather than on parameters.
/// </summary>
public class SVGCanvasView : SKCanvasView
{
    /// <summary>
    /// Display density from the constructor, multiplied by the view's Width and Height in
    /// DoSizeChange to give canvasWidth and canvasHeight.
    /// </summary>
    public double CurrentDensity { get; set; }
    /// <summary>
    /// Shape being built by the current gesture; drawn as a preview after Shapes and set back to
    /// null once it has been added to Shapes.
    /// </summary>
    public DrawableShape CurrentShape;
    public bool DrawOutline = false;
    /// <summary>
    /// Committed shapes in drawing order; later entries paint on top and are hit-tested first.
    /// Selection indices point into this list.
    /// </summary>
    public readonly List<DrawableShape> Shapes = new();
    /// <summary>
    /// Receives shapes removed by DeleteSelectedShape, pushed in removal order.
    /// </summary>
    public readonly Stack<DrawableShape> RedoStack = new();
    public ShapeType CurrentShapeType = ShapeType.HandDraw;
    /// <summary>
    /// When true while the shape type is Text and CurrentShape is set, touches drag CurrentShape
    /// instead of drawing.
    /// </summary>
    public bool TextInputMode = false;
    public SKPoint TextPosition;
    private bool IsDraggingText;
    /// <summary>
    /// Stays null until LoadFont has finished reading the packaged font, and stays null if that
    /// fails.
    /// </summary>
    public SKTypeface font_sansmono;
    /// <summary>
    /// Read by SaveSvg to decide, together with file size, whether the second export pass runs;
    /// ClearShapes resets it.
    /// </summary>
    public bool NeedSvgPostProcess;
    public float Rotation { get; set; } = 0;
    /// <summary>
    /// Stroke width given to new shapes and to the outline circle; always recomputed as
    /// standardLineWidth times linewidthScale.
    /// </summary>
    private float LineWidth = 2;
    public float FontSize = 20; // 文字大きさ初期値
    /// <summary>
    /// Base sizes before scaling; DoSizeChange replaces them with values derived from the canvas
    /// height.
    /// </summary>
    private float standardFontSize = 20;
    private double fontsizeScale = 5;
    private double linewidthScale = 2;
    private double standardLineWidth = 2;
    /// <summary>
    /// Held while Shapes is painted, added to, cleared or removed from.
    /// </summary>
    private readonly object _shapesLock = new object();

    /// <summary>
    /// Multiplier on standardFontSize; setting it recomputes FontSize at once, so with a base of 20
    /// a value of 1.5 gives 30.
    /// </summary>
    public double FontSizeScale
    {
        get { return fontsizeScale; }
        set
        {
            fontsizeScale = value;
            // The product is cast to float because the scale is a double while font sizes are
            // floats.
            FontSize = (float)(standardFontSize * fontsizeScale);

            // 現在選択中のテキストオブジェクトがあれば新しいサイズを適用
            if (CurrentShapeType == ShapeType.Text && CurrentShape != null)
            {
                CurrentShape.FontSize = FontSize;
            }

            InvalidateSurface();
        }
    }

    /// <summary>
    /// Multiplier on standardLineWidth; only shapes created afterwards and the outline circle pick
    /// up the new width, as existing shapes keep their own LineWidth.
    /// </summary>
    public double LineWidthScale
    {
        get { return linewidthScale; }
        set
        {
            linewidthScale = value;
            LineWidth = (float)(standardLineWidth * linewidthScale);

            InvalidateSurface();
        }
    }

    /// <summary>
    /// Selection model: _selectedShapeIndex is the last single hit, or -1 for none, and
    /// _selectedShapeIndices holds every selected index when multi-select is on. Both are positions
    /// in Shapes and are range-checked before use.
    /// </summary>
    private bool _isSelectMode;
    private int _selectedShapeIndex = -1;
    private HashSet<int> _selectedShapeIndices = new();
    /// <summary>
    /// Last touch location during a drag; updated on every move so each step applies only the delta
    /// since the previous event.
    /// </summary>
    private SKPoint _dragStartPoint;
    private bool _isDraggingShape;

    private bool _isMultiSelect;
    /// <summary>
    /// Turning multi-select on adds the current single selection to the set so it stays selected.
    /// Turning it off here leaves the set as it is; SetSelectMode and DeleteSelectedShape clear it.
    /// </summary>
    public bool IsMultiSelect
    {
        get => _isMultiSelect;
        set
        {
            _isMultiSelect = value;
            if (value && _selectedShapeIndex >= 0)
            {
                _selectedShapeIndices.Add(_selectedShapeIndex);
            }
        }
    }

    /// <summary>
    /// Bindable, one-way flag so page controls can enable or disable selection commands; it is
    /// written only through UpdateSelectedState.
    /// </summary>
    public static readonly BindableProperty HasSelectedShapeProperty =
            BindableProperty.Create(nameof(HasSelectedShape), typeof(bool), typeof(SVGCanvasView), false, BindingMode.OneWay, propertyChanged: OnHasSelectedShapeChanged);

    public bool HasSelectedShape
    {
        get => (bool)GetValue(HasSelectedShapeProperty);
        private set => SetValue(HasSelectedShapeProperty, value);
    }

    private static void OnHasSelectedShapeChanged(BindableObject bindable, object oldValue, object newValue)
    {

    }

    /// <summary>
    /// True when either a single index is set or the index set is non-empty; called after each
    /// change to the selection fields.
    /// </summary>
    private void UpdateSelectedState()
    {
        HasSelectedShape = _selectedShapeIndex != -1 || _selectedShapeIndices.Count > 0;
    }

    /// <summary>
    /// Wires paint, touch and size events, computes initial sizes from the default bases (20 times
    /// 5 gives a font size of 100, and 2 times 2 gives a line width of 4), and starts the font
    /// load.
    /// </summary>
    public SVGCanvasView()
    {
        TextInputMode = false;
        CurrentShapeType = ShapeType.HandDraw;
        FontSize = (float)(standardFontSize * fontsizeScale);
        LineWidth = (float)(standardLineWidth * linewidthScale);

        PaintSurface += OnPaintSurface;
        Touch += OnCanvasTouched;
        SizeChanged += OnCanvasViewSizeChanged;

        // フォント初期化
        LoadFont();
        CurrentDensity = Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfo.Density;
    }

    /// <summary>
    /// Called from the constructor without being awaited, so drawing can begin before the typeface
    /// is ready; any exception is swallowed and leaves font_sansmono null.
    /// </summary>
    private async Task LoadFont()
    {
        try
        {
            using var fontStream = await Microsoft.Maui.Storage.FileSystem.OpenAppPackageFileAsync("NotoSansMonoCJKsc-Bold.ttf");
            font_sansmono = SKTypeface.FromStream(fontStream);
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Canvas size in device pixels, set by DoSizeChange and used for export sizes and rescaling.
    /// </summary>
    public double canvasWidth, canvasHeight;
    /// <summary>
    /// Size at the last rescale; both zero means no size has been recorded yet.
    /// </summary>
    private double lastWidth = 0, lastHeight = 0;

    /// <summary>
    /// Ignores layout passes with zero or negative size so the derived sizes and scale factors
    /// never divide by or start from zero.
    /// </summary>
    private void OnCanvasViewSizeChanged(object sender, EventArgs e)
    {
        if (this.Height <= 0 || this.Width <= 0)
        {
            return;
        }
        DoSizeChange();
    }

    /// <summary>
    /// Empties the drawing and every selection under the lock, then repaints. RedoStack is left
    /// untouched.
    /// </summary>
    public void ClearShapes()
    {
        lock (_shapesLock)
        {
            Shapes.Clear();
            CurrentShape = null;
            _selectedShapeIndex = -1;
            _selectedShapeIndices.Clear();
            NeedSvgPostProcess = false;
            UpdateSelectedState();
            InvalidateSurface();
        }
    }
    /// <summary>
    /// Derives base sizes from the canvas height in pixels, then lets SizeUpdate rescale existing
    /// shapes.
    /// </summary>
    public void DoSizeChange()
    {
        canvasHeight = this.Height * CurrentDensity;
        canvasWidth = this.Width * CurrentDensity;

        // Example: a height of 400 at density 2 gives canvasHeight 800, so standardFontSize is 80
        // and FontSize is 400 at scale 5; standardLineWidth is about 26.7 and LineWidth about 53.3
        // at scale 2.
        standardFontSize = (float)(canvasHeight / 10.0);
        standardLineWidth = (float)(canvasHeight / 30.0);
        FontSize = (float)(standardFontSize * fontsizeScale);

        LineWidth = (float)(standardLineWidth * linewidthScale);
        SizeUpdate();
    }


    /// <summary>
    /// Leaving select mode drops every selection and any drag in progress. Entering it keeps
    /// whatever was selected.
    /// </summary>
    public void SetSelectMode(bool isSelectMode)
    {
        _isSelectMode = isSelectMode;
        if (!isSelectMode)
        {
            _selectedShapeIndex = -1;
            _selectedShapeIndices.Clear();
            _isDraggingShape = false;
            _isMultiSelect = false;
            UpdateSelectedState();
        }
        InvalidateSurface();
    }

    /// <summary>
    /// Paints a white background, the committed shapes with optional selection borders, the preview
    /// shape, a grey mask outside the central circle and, if enabled, a black circle outline.
    /// </summary>
    private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
    {
        SKCanvas canvas = e.Surface.Canvas;
        SKImageInfo info = e.Info;

        canvas.Clear(SKColors.White);

        lock (_shapesLock)
        {
            // 確定図形描画
            for (int i = 0; i < Shapes.Count; i++)
            {
                DrawableShape shape = Shapes[i];
                shape.Draw(canvas);

                // In select mode every shape gets a border: red when it is selected, orange
                // otherwise.
                if (_isSelectMode)
                {
                    using var borderPaint = new SKPaint
                    {
                        Style = SKPaintStyle.Stroke,
                        Color = (i == _selectedShapeIndex || _selectedShapeIndices.Contains(i))
                                ? SKColors.Red
                                : SKColors.Orange,
                        StrokeWidth = 5
                    };
                    DrawShapeOutline(canvas, shape, borderPaint);
                }
            }
        }

        // プレビュー描画（現在作成中の図形）
        CurrentShape?.Draw(canvas);

        // Even-odd filling of a full rectangle plus the inscribed circle fills only the area
        // outside the circle, so the corners are greyed and the circle stays clear.
        using (var maskPaint = new SKPaint
        {
            Color = SKColors.Gray.WithAlpha(128),
            Style = SKPaintStyle.Fill
        })
        {
            using var clearPath = new SKPath();
            clearPath.AddRect(new SKRect(0, 0, info.Width, info.Height));
            // Example: on an 800 by 600 surface the clear circle is centred at (400, 300) with
            // radius 300.
            clearPath.AddCircle(info.Width / 2, info.Height / 2, Math.Min(info.Width, info.Height) / 2);
            clearPath.FillType = SKPathFillType.EvenOdd;
            canvas.DrawPath(clearPath, maskPaint);
        }

        if (DrawOutline)
        {
            using (var circlePaint = new SKPaint
            {
                Color = SKColors.Black,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = LineWidth
            })
            {
                // Pulling the radius in by half the stroke keeps the whole stroke inside the
                // surface; with radius 300 and LineWidth 20 the circle is drawn at 290.
                float radius = Math.Min(info.Width, info.Height) / 2 - LineWidth / 2;
                canvas.DrawCircle(info.Width / 2, info.Height / 2, radius, circlePaint);
            }
        }
    }

    /// <summary>
    /// Draws a selection border around one shape, kept away from it by 10 plus half the shape's
    /// stroke so the border does not cover the stroke.
    /// </summary>
    private void DrawShapeOutline(SKCanvas canvas, DrawableShape shape, SKPaint paint)
    {
        float outlineOffset = 10; // 元の図形から外側に離す距離
        float totalOffset = outlineOffset + shape.LineWidth / 2;

        switch (shape.Type)
        {
            case ShapeType.Line:
                // ベクトルを計算
                using (var path = new SKPath())
                {
                    // 線分の始点と終点から方向ベクトルを求める
                    SKPoint direction = new SKPoint(
                        shape.EndPoint.X - shape.StartPoint.X,
                        shape.EndPoint.Y - shape.StartPoint.Y
                    );

                    // ベクトルを正規化して長さ1のベクトルにする
                    float length = (float)Math.Sqrt(direction.X * direction.X + direction.Y * direction.Y);
                    // A line whose start and end coincide has no direction, so no border is drawn
                    // for it.
                    if (length > 0)
                    {
                        direction.X /= length;
                        direction.Y /= length;

                        // 線に垂直なベクトルを求める（90度回転）
                        SKPoint normal = new SKPoint(-direction.Y, direction.X);

                        // 矩形の4つの頂点を計算
                        float offset = totalOffset;
                        // The four corners extend past each end along the line and to both sides
                        // along the normal. Example: a line from (0,0) to (100,0) with width 4
                        // gives an offset of 12 and corners (-12,-12), (112,-12), (112,12) and
                        // (-12,12).
                        var p1 = new SKPoint(
                            shape.StartPoint.X - direction.X * offset - normal.X * offset,
                            shape.StartPoint.Y - direction.Y * offset - normal.Y * offset
                        );
                        var p2 = new SKPoint(
                            shape.EndPoint.X + direction.X * offset - normal.X * offset,
                            shape.EndPoint.Y + direction.Y * offset - normal.Y * offset
                        );
                        var p3 = new SKPoint(
                            shape.EndPoint.X + direction.X * offset + normal.X * offset,
                            shape.EndPoint.Y + direction.Y * offset + normal.Y * offset
                        );
                        var p4 = new SKPoint(
                            shape.StartPoint.X - direction.X * offset + normal.X * offset,
                            shape.StartPoint.Y - direction.Y * offset + normal.Y * offset
                        );

                        // 矩形を描画
                        path.MoveTo(p1);
                        path.LineTo(p2);
                        path.LineTo(p3);
                        path.LineTo(p4);
                        path.Close();

                        canvas.DrawPath(path, paint);
                    }
                }
                break;

            case ShapeType.Circle:
                // A circle is stored as centre StartPoint and a point on its edge EndPoint, so the
                // radius is their distance.
                float radius = (float)Math.Sqrt(Math.Pow(shape.EndPoint.X - shape.StartPoint.X, 2) +
                                                Math.Pow(shape.EndPoint.Y - shape.StartPoint.Y, 2));
                canvas.DrawCircle(shape.StartPoint, radius + totalOffset, paint);
                break;

            case ShapeType.Rectangle:
                var rect = new SKRect(
                    Math.Min(shape.StartPoint.X, shape.EndPoint.X) - totalOffset,
                    Math.Min(shape.StartPoint.Y, shape.EndPoint.Y) - totalOffset,
                    Math.Max(shape.StartPoint.X, shape.EndPoint.X) + totalOffset,
                    Math.Max(shape.StartPoint.Y, shape.EndPoint.Y) + totalOffset
                );
                canvas.DrawRect(rect, paint);
                break;

            case ShapeType.Text:
                var textBounds = shape.GetTextBounds();
                // Text bounds are grown by the fixed 10 only, without half a line width.
                textBounds.Inflate(outlineOffset, outlineOffset); // 外側にオフセット
                canvas.DrawRect(textBounds, paint);
                break;

            case ShapeType.HandDraw:
            case ShapeType.Eraser:
                // 手書きの場合、外接矩形を計算
                if (shape.Points.Count > 0)
                {
                    var bounds = GetShapeBounds(shape);
                    bounds.Inflate(totalOffset, totalOffset);
                    canvas.DrawRect(bounds, paint);
                }
                break;

            // Images use StartPoint as the left and top edge and EndPoint as the right and bottom
            // edge, without sorting the two.
            case ShapeType.Image:
                var imageBounds = new SKRect(
                    shape.StartPoint.X - totalOffset,
                    shape.StartPoint.Y - totalOffset,
                    shape.EndPoint.X + totalOffset,
                    shape.EndPoint.Y + totalOffset
                );
                canvas.DrawRect(imageBounds, paint);
                break;
        }
    }


    /// <summary>
    /// Axis-aligned box used for hit testing and as the pivot for single-shape scaling and rotation
    /// and for the multi-selection centre.
    /// </summary>
    private SKRect GetShapeBounds(DrawableShape shape)
    {
        switch (shape.Type)
        {
            case ShapeType.Line:
                return new SKRect(
                    Math.Min(shape.StartPoint.X, shape.EndPoint.X),
                    Math.Min(shape.StartPoint.Y, shape.EndPoint.Y),
                    Math.Max(shape.StartPoint.X, shape.EndPoint.X),
                    Math.Max(shape.StartPoint.Y, shape.EndPoint.Y)
                );

            case ShapeType.Circle:
                float radius = (float)Math.Sqrt(Math.Pow(shape.EndPoint.X - shape.StartPoint.X, 2) +
                                              Math.Pow(shape.EndPoint.Y - shape.StartPoint.Y, 2));
                return new SKRect(
                    shape.StartPoint.X - radius,
                    shape.StartPoint.Y - radius,
                    shape.StartPoint.X + radius,
                    shape.StartPoint.Y + radius
                );

            case ShapeType.Rectangle:
                return new SKRect(
                    Math.Min(shape.StartPoint.X, shape.EndPoint.X),
                    Math.Min(shape.StartPoint.Y, shape.EndPoint.Y),
                    Math.Max(shape.StartPoint.X, shape.EndPoint.X),
                    Math.Max(shape.StartPoint.Y, shape.EndPoint.Y)
                );

            case ShapeType.Text:
                return shape.GetTextBounds();

            case ShapeType.HandDraw:
            case ShapeType.Eraser:
                // A freehand or eraser stroke with no points has empty bounds, so it can never be
                // hit.
                if (shape.Points.Count == 0) return SKRect.Empty;

                // Starting from the first point rather than from extreme values means the box
                // always has a real point as each corner coordinate.
                float minX = shape.Points[0].X;
                float minY = shape.Points[0].Y;
                float maxX = shape.Points[0].X;
                float maxY = shape.Points[0].Y;

                foreach (var point in shape.Points)
                {
                    minX = Math.Min(minX, point.X);
                    minY = Math.Min(minY, point.Y);
                    maxX = Math.Max(maxX, point.X);
                    maxY = Math.Max(maxY, point.Y);
                }

                return new SKRect(minX, minY, maxX, maxY);
            // As in DrawShapeOutline, images take their corners directly from StartPoint and
            // EndPoint.
            case ShapeType.Image:
                return new SKRect(
                    shape.StartPoint.X,
                    shape.StartPoint.Y,
                    shape.EndPoint.X,
                    shape.EndPoint.Y
                );

            // Any other shape type has empty bounds and cannot be selected by touch.
            default:
                return SKRect.Empty;
        }
    }
    
    /// <summary>
    /// Renders the committed shapes and any preview shape into a canvas-sized bitmap clipped to the
    /// central circle, then returns it as a PNG stream positioned at the start, or null if encoding
    /// fails. The caller must dispose the stream.
    /// </summary>
    public System.IO.Stream GenerateBmpStream()
    {
        int w = (int)canvasWidth;
        int h = (int)canvasHeight;

        using (var bitmap = new SKBitmap(w, h))
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.White);

            // Example: for 800 by 600 the clip circle is centred at (400, 300) with radius 300;
            // everything outside stays white.
            int radius = Math.Min(w, h) / 2;
            SKPoint center = new SKPoint(w / 2, h / 2);

            // 円形クリッピング
            var clipPath = new SKPath();
            clipPath.AddCircle(center.X, center.Y, radius);
            // Anti-aliased clipping keeps the circle edge smooth in the exported image.
            canvas.ClipPath(clipPath, SKClipOperation.Intersect, true);

            // 全図形描画
            foreach (var shape in Shapes)
                shape.Draw(canvas);

            CurrentShape?.Draw(canvas);

            // 外枠描画
            if (DrawOutline)
            {
                using (var outlinePaint = new SKPaint
                {
                    Color = SKColors.Black,
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = LineWidth
                })
                {
                    float r = radius - LineWidth / 2;
                    canvas.DrawCircle(center.X, center.Y, r, outlinePaint);
                }
            }

            // SKBitmap → SKImage → SKData → MemoryStream(PNG)
            try { 
                using var image = SKImage.FromBitmap(bitmap);
                // Either encoding step returning null ends the export with null instead of a
                // stream.
                if (image == null) return null;

                using var skData = image.Encode(SKEncodedImageFormat.Png, 100);
                if (skData == null) return null;

                var memoryStream = new MemoryStream();
                skData.SaveTo(memoryStream);
                // Rewinding lets the caller read the PNG from its first byte.
                memoryStream.Seek(0, SeekOrigin.Begin);
                return memoryStream;
            }
            catch (Exception ) { }
            return null;
        }
    }

    /// <summary>
    /// Measures text with the loaded typeface and moves the measured box so that its centre sits on
    /// position; the text hit area is therefore centred on the shape's StartPoint.
    /// </summary>
    private SKRect GetTextBounds(string text, float fontSize, SKPoint position)
    {
        using (var paint = new SKPaint())
        {
            paint.TextSize = fontSize;
            paint.Typeface = font_sansmono;

            SKRect bounds = new SKRect();
            paint.MeasureText(text, ref bounds);

            // Example: a box of width 100 and height 40 centred at (50, -15) and offset to the
            // point (200, 200) ends up spanning 150 to 250 across and 180 to 220 down.
            bounds.Offset(position.X - bounds.MidX, position.Y - bounds.MidY);
            return bounds;
        }
    }

    /// <summary>
    /// Created on the first save with the canvas size at that moment and reused for later saves.
    /// </summary>
    SVGExporter svgExporter = null;
    /// <summary>
    /// Writes the SVG to filePath and, only when NeedSvgPostProcess is set and the written file is
    /// over 200 KiB, runs a second pass using tmpPath. Returns false if the first write fails,
    /// otherwise the result of the last step run.
    /// </summary>
    public bool SaveSvg(Stream stream, string filePath, string tmpPath)
    {
        if (svgExporter == null)
        {
            svgExporter = new SVGExporter((int)canvasWidth, (int)canvasHeight);
        }
        bool res = svgExporter.SaveSvg(stream, filePath, SKColors.DarkRed);
        if (res)
        {
            FileInfo info = new FileInfo(filePath);
            // 200 * 1024 is 204800 bytes, so a file of exactly that size is not post-processed.
            bool larger = info.Length > 200 * 1024;
            bool doPostProcess = NeedSvgPostProcess && larger;
            if (doPostProcess)
            {
                SVGExporter2 exporter = new SVGExporter2();
                res = exporter.Start(filePath, tmpPath, true);
            }
            return res;
        }
        else { return false; }
    }

    /// <summary>
    /// Scales every stored shape by the ratio of the new canvas size to the last one, so drawings
    /// keep their relative place and size when the view is resized.
    /// </summary>
    public void SizeUpdate()
    {
        // The first call only records the size; there is nothing to rescale from yet.
        if (lastWidth == 0 && lastHeight == 0)
        {
            lastWidth = canvasWidth;
            lastHeight = canvasHeight;
            return;
        }

        if (lastWidth != canvasWidth || lastHeight != canvasHeight)
        {
            // Example: going from 800 by 800 to 600 by 600 gives 0.75 on both axes, so a point at
            // (400, 200) moves to (300, 150) and a stroke of width 20 becomes 15. With unequal
            // ratios, widths follow the smaller one.
            double scaleX = canvasWidth / lastWidth;
            double scaleY = canvasHeight / lastHeight;

            foreach (var shape in Shapes)
            {
                shape.StartPoint = new SKPoint(shape.StartPoint.X * (float)scaleX, shape.StartPoint.Y * (float)scaleY);
                shape.EndPoint = new SKPoint(shape.EndPoint.X * (float)scaleX, shape.EndPoint.Y * (float)scaleY);

                if (shape.Points != null)
                {
                    for (int i = 0; i < shape.Points.Count; i++)
                    {
                        shape.Points[i] = new SKPoint(shape.Points[i].X * (float)scaleX, shape.Points[i].Y * (float)scaleY);
                    }
                }

                //線の太さも調整
                shape.LineWidth *= (float)Math.Min(scaleX, scaleY);
                // Text is sized by FontSize rather than only by line width, so it is scaled by the
                // same smaller ratio.
                if (shape.Type == ShapeType.Text)
                {
                    //文字サイズも調整
                    float scale_f = (float)Math.Min(scaleX, scaleY);
                    shape.FontSize *= scale_f;
                }
            }
            lastWidth = canvasWidth;
            lastHeight = canvasHeight;
            InvalidateSurface();
        }
    }

    /// <summary>
    /// Angle is in degrees. With multi-select on and a non-empty set, every selected shape turns
    /// around the centre of their combined bounds; otherwise the single selection turns around its
    /// own bounds centre.
    /// </summary>
    public void RotateSelectedShape(float angle)
    {
        if (_isMultiSelect && _selectedShapeIndices.Count > 0)
        {
            // 複数選択されている場合の回転
            var center = CalculateMultiSelectionCenter();

            foreach (int index in _selectedShapeIndices)
            {
                if (index < Shapes.Count)
                {
                    // The group path converts to radians here, while RotateShape takes degrees and
                    // converts internally.
                    RotateShapeAroundPoint(Shapes[index], center.X, center.Y, angle * (float)Math.PI / 180);
                }
            }
            InvalidateSurface();
            return;
        }

        if (_selectedShapeIndex >= 0 && _selectedShapeIndex < Shapes.Count)
        {
            var shape = Shapes[_selectedShapeIndex];
            RotateShape(shape, angle);
            InvalidateSurface();
        }
    }

    /// <summary>
    /// Rotates one shape about the centre of its own bounding box, computed before any point moves
    /// so that all points share one pivot.
    /// </summary>
    private void RotateShape(DrawableShape shape, float angleDegrees)
    {
        var bounds = GetShapeBounds(shape);
        float centerX = (bounds.Left + bounds.Right) / 2;
        float centerY = (bounds.Top + bounds.Bottom) / 2;
        float angleRadians = angleDegrees * (float)Math.PI / 180;

        switch (shape.Type)
        {
            case ShapeType.Line:
                shape.StartPoint = RotatePoint(shape.StartPoint, centerX, centerY, angleRadians);
                shape.EndPoint = RotatePoint(shape.EndPoint, centerX, centerY, angleRadians);
                break;

            case ShapeType.Rectangle:
                shape.StartPoint = RotatePoint(shape.StartPoint, centerX, centerY, angleRadians);
                shape.EndPoint = RotatePoint(shape.EndPoint, centerX, centerY, angleRadians);
                break;

            // Turning only the edge point about the centre changes where the radius point sits but
            // keeps the radius.
            case ShapeType.Circle:
                // 円の場合は終点のみ回転（中心は変わらない）
                shape.EndPoint = RotatePoint(shape.EndPoint, shape.StartPoint.X, shape.StartPoint.Y, angleRadians);
                break;

            case ShapeType.HandDraw:
            case ShapeType.Eraser:
                for (int i = 0; i < shape.Points.Count; i++)
                {
                    shape.Points[i] = RotatePoint(shape.Points[i], centerX, centerY, angleRadians);
                }
                break;

            case ShapeType.Image:
                shape.StartPoint = RotatePoint(shape.StartPoint, centerX, centerY, angleRadians);
                shape.EndPoint = RotatePoint(shape.EndPoint, centerX, centerY, angleRadians);
                break;

            // Text has no points to turn in single-shape rotation, so it is left as it is.
            case ShapeType.Text:
                break;
        }
    }

    /// <summary>
    /// Standard 2D rotation about a pivot. In screen coordinates with y pointing down, a positive
    /// angle turns clockwise on screen; for example (10, 0) about the origin by 90 degrees becomes
    /// about (0, 10).
    /// </summary>
    private SKPoint RotatePoint(SKPoint point, float centerX, float centerY, float angleRadians)
    {
        float translatedX = point.X - centerX;
        float translatedY = point.Y - centerY;

        float rotatedX = (float)(translatedX * Math.Cos(angleRadians) - translatedY * Math.Sin(angleRadians));
        float rotatedY = (float)(translatedX * Math.Sin(angleRadians) + translatedY * Math.Cos(angleRadians));

        return new SKPoint(centerX + rotatedX, centerY + rotatedY);
    }

    /// <summary>
    /// Puts every index into the set and turns on multi-select so later move, scale, rotate and
    /// delete calls act on the whole drawing. Does nothing when there are no shapes.
    /// </summary>
    public void SelectAllShapes()
    {
        if (Shapes.Count == 0) return;

        _selectedShapeIndices.Clear();
        for (int i = 0; i < Shapes.Count; i++)
        {
            _selectedShapeIndices.Add(i);
        }
        // 最初の図形を選択状態にするが、複数選択モードにする
        _selectedShapeIndex = 0;
        // Index 0 is already in the set, so the add in the IsMultiSelect setter changes nothing.
        IsMultiSelect = true; // これにより _selectedShapeIndices は既に含まれている状態になる

        UpdateSelectedState();
        InvalidateSurface();
    }

    /// <summary>
    /// Handles touches in priority order: select mode, then dragging the current text, then the
    /// eraser, then drawing of the current shape type. Each branch marks the event handled and
    /// returns, so only one applies per event.
    /// </summary>
    private void OnCanvasTouched(object sender, SKTouchEventArgs e)
    {
        if (_isSelectMode)
        {
            if (e.ActionType == SKTouchAction.Pressed)
            {
                // Recorded before hit testing so the first move measures from the press point.
                _dragStartPoint = e.Location;

                // クリック位置に図形があるかチェック
                bool found = false;

                // 現在選択中の図形をクリックしたかチェック（複数選択対応）
                if (_isMultiSelect)
                {
                    // With multi-select on, a press inside any selected shape's bounds starts
                    // dragging the whole group without changing the selection.
                    foreach (int selectedIndex in _selectedShapeIndices)
                    {
                        if (selectedIndex < Shapes.Count)
                        {
                            var bounds = GetShapeBounds(Shapes[selectedIndex]);
                            if (bounds.Contains(e.Location))
                            {
                                found = true;
                                _isDraggingShape = true;
                                break;
                            }
                        }
                    }
                }

                // 新しい図形をクリックした場合
                if (!found)
                {
                    // 新しい図形を選択
                    _selectedShapeIndex = -1;
                    // Searches from the end so the topmost shape wins when bounds overlap. Without
                    // multi-select a hit replaces the set; with it, the hit is added.
                    for (int i = Shapes.Count - 1; i >= 0; i--)
                    {
                        var shape = Shapes[i];
                        var bounds = GetShapeBounds(shape);
                        if (bounds.Contains(e.Location))
                        {
                            _selectedShapeIndex = i;
                            _isDraggingShape = true;

                            if (!_isMultiSelect)
                            {
                                _selectedShapeIndices.Clear();
                            }
                            _selectedShapeIndices.Add(i);
                            break;
                        }
                    }

                    // A press on empty space clears the set only when multi-select is off; with it
                    // on, the existing group stays selected while the single index becomes -1.
                    if (_selectedShapeIndex == -1 && !_isMultiSelect)
                    {
                        _selectedShapeIndices.Clear();
                    }
                }

                UpdateSelectedState();
                InvalidateSurface();
            }
            else if (e.ActionType == SKTouchAction.Moved && _isDraggingShape)
            {
                // 移動量を計算
                float dx = e.Location.X - _dragStartPoint.X;
                float dy = e.Location.Y - _dragStartPoint.Y;

                if (_isMultiSelect && _selectedShapeIndices.Count > 0)
                {
                    // 複数選択中の全図形を移動
                    foreach (int selectedIndex in _selectedShapeIndices)
                    {
                        if (selectedIndex < Shapes.Count)
                        {
                            MoveShape(Shapes[selectedIndex], dx, dy);
                        }
                    }
                }
                else if (_selectedShapeIndex >= 0 && _selectedShapeIndex < Shapes.Count)
                {
                    // 単一図形を移動
                    MoveShape(Shapes[_selectedShapeIndex], dx, dy);
                }

                // Moving the reference point to the current location makes each move incremental.
                // Example: pressed at (100, 100) and moved to (105, 102) gives a step of (5, 2);
                // the next step is measured from (105, 102).
                _dragStartPoint = e.Location;
                InvalidateSurface();
            }
            else if (e.ActionType == SKTouchAction.Released)
            {
                _isDraggingShape = false;
            }

            e.Handled = true;
            return;
        }

        // A press inside the centred text box starts a drag, and each move places the text's
        // StartPoint at the finger position.
        if (CurrentShapeType == ShapeType.Text && TextInputMode && CurrentShape != null)
        {
            // テキストの領域を計算
            SKRect textBounds = GetTextBounds(CurrentShape.Text, CurrentShape.FontSize, CurrentShape.StartPoint);

            if (e.ActionType == SKTouchAction.Pressed && textBounds.Contains(e.Location))
            {
                IsDraggingText = true;
            }
            else if (e.ActionType == SKTouchAction.Moved && IsDraggingText)
            {
                TextPosition = e.Location;
                CurrentShape.StartPoint = TextPosition; // 移動先更新
                InvalidateSurface(); // 再描画
            }
            else if (e.ActionType == SKTouchAction.Released)
            {
                IsDraggingText = false;
            }

            e.Handled = true;
            return;
        }

        // 既存の図形操作コード
        if (CurrentShapeType == ShapeType.Eraser)
        {
            // An eraser stroke is added to Shapes on press and grows in place while the finger
            // moves, so it paints over earlier shapes during the gesture. Release only drops the
            // reference.
            if (e.ActionType == SKTouchAction.Pressed)
            {
                CurrentShape = new DrawableShape
                {
                    Type = ShapeType.Eraser,
                    StartPoint = e.Location,
                    LineWidth = LineWidth,
                    Points = new List<SKPoint> { e.Location }
                };

                lock (_shapesLock)
                {
                    Shapes.Add(CurrentShape);
                }
                InvalidateSurface();
            }
            else if (e.ActionType == SKTouchAction.Moved && CurrentShape != null)
            {
                CurrentShape.Points.Add(e.Location);
                InvalidateSurface();
            }
            else if (e.ActionType == SKTouchAction.Released)
            {
                CurrentShape = null;
            }

            e.Handled = true;
            return;
        }

        // Other tools start a shape at the press point with the current line width. Freehand
        // strokes collect points; the other shapes only move their EndPoint.
        if (e.ActionType == SKTouchAction.Pressed)
        {
            CurrentShape = new DrawableShape
            {
                Type = CurrentShapeType,
                StartPoint = e.Location,
                EndPoint = e.Location,
                LineWidth = LineWidth
            };

            if (CurrentShapeType == ShapeType.HandDraw)
            {
                CurrentShape.Points.Add(e.Location);
            }
            else if (CurrentShapeType == ShapeType.Text)
            {
                CurrentShape.FontSize = FontSize; // ← サイズ反映
                CurrentShape.CurrentFont = font_sansmono; // ← フォント反映

                // Text is committed on the press itself with the current font size and typeface,
                // so CurrentShape is null again and the following moves and release do nothing for
                // it.
                lock (_shapesLock)
                {
                    Shapes.Add(CurrentShape);
                }
                CurrentShape = null;
            }

            InvalidateSurface(); // 再描画
        }
        else if (e.ActionType == SKTouchAction.Moved && CurrentShape != null)
        {
            // Freehand strokes append every move location, while lines, rectangles and circles
            // only track the latest one as EndPoint.
            if (CurrentShapeType == ShapeType.HandDraw)
            {
                CurrentShape.Points.Add(e.Location);
            }
            else
            {
                CurrentShape.EndPoint = e.Location;
            }

            InvalidateSurface();
        }
        else if (e.ActionType == SKTouchAction.Released && CurrentShape != null)
        {
            // A drawn shape enters Shapes only on release; until then it is painted as the
            // preview.
            lock (_shapesLock)
            {
                Shapes.Add(CurrentShape);
            }
            CurrentShape = null;
            InvalidateSurface();
        }

        e.Handled = true;
    }

    /// <summary>
    /// Translates a shape by the given step. Point-based shapes move StartPoint and EndPoint, and
    /// strokes move every point.
    /// </summary>
    private void MoveShape(DrawableShape shape, float dx, float dy)
    {
        switch (shape.Type)
        {
            case ShapeType.Line:
            case ShapeType.Circle:
            case ShapeType.Rectangle:
            case ShapeType.Text:
            case ShapeType.Image:
                shape.StartPoint = new SKPoint(shape.StartPoint.X + dx, shape.StartPoint.Y + dy);
                shape.EndPoint = new SKPoint(shape.EndPoint.X + dx, shape.EndPoint.Y + dy);
                break;

            case ShapeType.HandDraw:
            case ShapeType.Eraser:
                for (int i = 0; i < shape.Points.Count; i++)
                {
                    shape.Points[i] = new SKPoint(shape.Points[i].X + dx, shape.Points[i].Y + dy);
                }
                break;
        }
    }

    /// <summary>
    /// Scale is a factor such as 1.1 or 0.9. A multi-selection scales around the centre of the
    /// group's bounds, moving shapes as well as resizing them; a single shape scales around its own
    /// centre.
    /// </summary>
    public void ScaleSelectedShape(float scale)
    {
        if (_isMultiSelect && _selectedShapeIndices.Count > 0)
        {
            // 複数選択されている場合は、中心点を基準にスケーリング
            var center = CalculateMultiSelectionCenter();

            foreach (int index in _selectedShapeIndices)
            {
                if (index < Shapes.Count)
                {
                    ScaleShapeFromCenter(Shapes[index], center.X, center.Y, scale);
                }
            }
            InvalidateSurface();
            return;
        }

        if (_selectedShapeIndex >= 0 && _selectedShapeIndex < Shapes.Count)
        {
            DrawableShape shape = Shapes[_selectedShapeIndex];
            ScaleShape(shape, scale);
            InvalidateSurface();
        }
    }

    /// <summary>
    /// Scales one shape in place about its bounds centre and scales its stroke width by the same
    /// factor; images change only their corners.
    /// </summary>
    private void ScaleShape(DrawableShape shape, float scale)
    {
        var bounds = GetShapeBounds(shape);
        float centerX = (bounds.Left + bounds.Right) / 2;
        float centerY = (bounds.Top + bounds.Bottom) / 2;

        switch (shape.Type)
        {
            case ShapeType.Line:
                shape.StartPoint = ScalePoint(shape.StartPoint, centerX, centerY, scale);
                shape.EndPoint = ScalePoint(shape.EndPoint, centerX, centerY, scale);
                shape.LineWidth *= scale;
                break;

            case ShapeType.Rectangle:
                shape.StartPoint = ScalePoint(shape.StartPoint, centerX, centerY, scale);
                shape.EndPoint = ScalePoint(shape.EndPoint, centerX, centerY, scale);
                shape.LineWidth *= scale;
                break;

            case ShapeType.Circle:
                // The circle keeps its centre and the direction of its edge point. Example: centre
                // (0,0), edge point (30,40) and scale 2 give radius 100 along the same direction,
                // so the edge point becomes (60,80).
                float newRadius = (float)Math.Sqrt(Math.Pow((shape.EndPoint.X - shape.StartPoint.X), 2) +
                                                 Math.Pow((shape.EndPoint.Y - shape.StartPoint.Y), 2)) * scale;
                float angle = (float)Math.Atan2(shape.EndPoint.Y - shape.StartPoint.Y, shape.EndPoint.X - shape.StartPoint.X);

                shape.EndPoint = new SKPoint(
                    shape.StartPoint.X + newRadius * (float)Math.Cos(angle),
                    shape.StartPoint.Y + newRadius * (float)Math.Sin(angle)
                );
                shape.LineWidth *= scale;
                break;

            case ShapeType.Image:
                shape.StartPoint = ScalePoint(shape.StartPoint, centerX, centerY, scale);
                shape.EndPoint = ScalePoint(shape.EndPoint, centerX, centerY, scale);
                break;

            // Text changes size only; its StartPoint stays where it is.
            case ShapeType.Text:
                shape.FontSize *= scale;
                break;

            case ShapeType.HandDraw:
            case ShapeType.Eraser:
                for (int i = 0; i < shape.Points.Count; i++)
                {
                    shape.Points[i] = ScalePoint(shape.Points[i], centerX, centerY, scale);
                }
                shape.LineWidth *= scale;
                break;
        }
    }

    /// <summary>
    /// Moves a point away from or towards the pivot by the factor; example: pivot (50,50), point
    /// (60,50) and scale 2 give (70,50).
    /// </summary>
    private SKPoint ScalePoint(SKPoint point, float centerX, float centerY, float scale)
    {
        return new SKPoint(
            centerX + (point.X - centerX) * scale,
            centerY + (point.Y - centerY) * scale
        );
    }

    /// <summary>
    /// Removes the selected shapes and pushes each onto RedoStack, then clears the selection; with
    /// nothing selected it only refreshes the selection flag and repaints.
    /// </summary>
    public void DeleteSelectedShape()
    {
        if (_isMultiSelect && _selectedShapeIndices.Count > 0)
        {
            lock (_shapesLock)
            {
                // 削除する図形を逆順（インデックスの大きい順）でソート
                var indicesToRemove = _selectedShapeIndices.ToList();
                // Removing in descending index order keeps the remaining indices valid; for the
                // set {1, 3}, index 3 is removed before 1.
                indicesToRemove.Sort((a, b) => b.CompareTo(a));

                // 逆順で削除する（そうしないとインデックスがずれる）
                foreach (int index in indicesToRemove)
                {
                    if (index >= 0 && index < Shapes.Count)
                    {
                        RedoStack.Push(Shapes[index]);
                        Shapes.RemoveAt(index);
                    }
                }
            }

            _selectedShapeIndex = -1;
            _selectedShapeIndices.Clear();
            // Multi-select ends after a group delete, since the set no longer refers to anything.
            _isMultiSelect = false;
        }
        else if (_selectedShapeIndex >= 0 && _selectedShapeIndex < Shapes.Count)
        {
            lock (_shapesLock)
            {
                RedoStack.Push(Shapes[_selectedShapeIndex]);
                Shapes.RemoveAt(_selectedShapeIndex);
            }
            _selectedShapeIndex = -1;
            _selectedShapeIndices.Clear();
        }

        UpdateSelectedState();
        InvalidateSurface();
    }

    /// <summary>
    /// Scales one member of a group about the shared pivot, so positions move relative to the group
    /// as well as sizes changing.
    /// </summary>
    private void ScaleShapeFromCenter(DrawableShape shape, float centerX, float centerY, float scale)
    {
        switch (shape.Type)
        {
            case ShapeType.Line:
            case ShapeType.Rectangle:
            case ShapeType.Image:
                shape.StartPoint = ScalePoint(shape.StartPoint, centerX, centerY, scale);
                shape.EndPoint = ScalePoint(shape.EndPoint, centerX, centerY, scale);
                shape.LineWidth *= scale;
                break;

            case ShapeType.Circle:
                float newRadius = (float)Math.Sqrt(
                    Math.Pow((shape.EndPoint.X - shape.StartPoint.X), 2) +
                    Math.Pow((shape.EndPoint.Y - shape.StartPoint.Y), 2)) * scale;

                float angle = (float)Math.Atan2(
                    shape.EndPoint.Y - shape.StartPoint.Y,
                    shape.EndPoint.X - shape.StartPoint.X);
                // The circle's centre moves with the group, and its edge point is then rebuilt
                // from the new centre with the scaled radius and the original direction.
                shape.StartPoint = ScalePoint(shape.StartPoint, centerX, centerY, scale);

                shape.EndPoint = new SKPoint(
                    shape.StartPoint.X + newRadius * (float)Math.Cos(angle),
                    shape.StartPoint.Y + newRadius * (float)Math.Sin(angle));

                shape.LineWidth *= scale;
                break;

            // Group scaling moves the text's anchor and changes its font size, unlike single-shape
            // scaling, which only changes the size.
            case ShapeType.Text:
                shape.StartPoint = ScalePoint(shape.StartPoint, centerX, centerY, scale);
                shape.FontSize *= scale;
                break;

            case ShapeType.HandDraw:
            case ShapeType.Eraser:
                for (int i = 0; i < shape.Points.Count; i++)
                {
                    shape.Points[i] = ScalePoint(shape.Points[i], centerX, centerY, scale);
                }
                shape.LineWidth *= scale;
                break;
        }
    }
    /// <summary>
    /// Rotates one member of a group about the shared pivot; text moves its anchor but keeps its
    /// orientation.
    /// </summary>
    private void RotateShapeAroundPoint(DrawableShape shape, float centerX, float centerY, float angleRadians)
    {
        switch (shape.Type)
        {
            case ShapeType.Line:
            case ShapeType.Rectangle:
            case ShapeType.Image:
                shape.StartPoint = RotatePoint(shape.StartPoint, centerX, centerY, angleRadians);
                shape.EndPoint = RotatePoint(shape.EndPoint, centerX, centerY, angleRadians);
                break;

            case ShapeType.Circle:
                // The radius handle is measured before the centre is turned around the group
                // centre, and then turned by the same angle around the new centre.
                float radius = (float)Math.Sqrt(
                    Math.Pow((shape.EndPoint.X - shape.StartPoint.X), 2) +
                    Math.Pow((shape.EndPoint.Y - shape.StartPoint.Y), 2));

                // Example: centre (10,0) with edge point (20,0), turned 90 degrees about the
                // origin, gives a centre near (0,10) and an edge point near (0,20).
                float angle = (float)Math.Atan2(
                    shape.EndPoint.Y - shape.StartPoint.Y,
                    shape.EndPoint.X - shape.StartPoint.X);
                shape.StartPoint = RotatePoint(shape.StartPoint, centerX, centerY, angleRadians);
                angle += angleRadians;

                shape.EndPoint = new SKPoint(
                    shape.StartPoint.X + radius * (float)Math.Cos(angle),
                    shape.StartPoint.Y + radius * (float)Math.Sin(angle));
                break;

            case ShapeType.Text:
                shape.StartPoint = RotatePoint(shape.StartPoint, centerX, centerY, angleRadians);
                break;

            case ShapeType.HandDraw:
            case ShapeType.Eraser:
                for (int i = 0; i < shape.Points.Count; i++)
                {
                    shape.Points[i] = RotatePoint(shape.Points[i], centerX, centerY, angleRadians);
                }
                break;
        }
    }

    /// <summary>
    /// Centre of the union of the selected shapes' bounds. Indices past the end of Shapes are
    /// skipped; when every index is skipped the extremes cancel out and the result is (0,0), the
    /// same as for an empty set.
    /// </summary>
    private SKPoint CalculateMultiSelectionCenter()
    {
        if (_selectedShapeIndices.Count == 0)
            return new SKPoint(0, 0);

        float minX = float.MaxValue, minY = float.MaxValue;
        float maxX = float.MinValue, maxY = float.MinValue;

        foreach (int index in _selectedShapeIndices)
        {
            if (index < Shapes.Count)
            {
                var bounds = GetShapeBounds(Shapes[index]);
                minX = Math.Min(minX, bounds.Left);
                minY = Math.Min(minY, bounds.Top);
                maxX = Math.Max(maxX, bounds.Right);
                maxY = Math.Max(maxY, bounds.Bottom);
            }
        }

        // Example: bounds spanning 0 to 100 and 200 to 300 across give a centre x of 150.
        return new SKPoint((minX + maxX) / 2, (minY + maxY) / 2);
    }
}
