/*
 * Holds a SkiaSharp drawing canvas for a MAUI page. The user draws lines, circles, rectangles,
 * text, freehand and eraser strokes over an outline path loaded from an SVG file. Touches go one
 * of three ways. In select mode they hit-test shape bounds and move the selection. In text-drag
 * mode they move the current text. Otherwise they build CurrentShape, which is added to Shapes
 * when the finger lifts. Shapes, the selection index and set, and _svgMatrix are shared by
 * painting, editing, resizing and export. AddInnerCutterFromSvg reuses the matrix set by
 * LoadSvgPictureToCanvas, so cutters line up with the outline only when the outline was loaded
 * first.
 */
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using System.Xml.Linq;
using Clipper2Lib;
using BitmapToVector;
using BitmapToVector.SkiaSharp;

namespace PelteLix;

public class CookieCanvasView : SKCanvasView
{
    /// <summary>
    /// The shape being drawn by the current touch. Painting draws it last, on top of Shapes. Text
    /// and eraser presses add their shape to Shapes at press time rather than at release.
    /// </summary>
    public CookieShapes CurrentShape;
    public ShapeType CurrentShapeType;
	/// <summary>
	/// When true, with Text as the shape type and CurrentShape set, touches drag that text instead
	/// of drawing.
	/// </summary>
	public bool TextInputMode;
	public SKPoint TextPosition;
	private bool IsDraggingText;
	/// <summary>
	/// Canvas size in pixels: the view size in device-independent units times CurrentDensity, set
	/// by DoSizeChange. Export bitmaps and the SVG fit use these values.
	/// </summary>
	public double canvasWidth;
	public double canvasHeight;
	/// <summary>
	/// Pixel size seen by the previous SizeUpdate. Both zero means no size has been recorded yet,
	/// so the first sizing only stores the size and scales nothing.
	/// </summary>
	private double lastWidth;
	private double lastHeight;
	/// <summary>
	/// Committed shapes in drawing order. A shape's list index is its selection identity. Later
	/// entries are painted on top, and hit-testing scans from the end so the topmost shape wins.
	/// </summary>
	public readonly List<CookieShapes> Shapes = new();
	/// <summary>
	/// DeleteSelectedShape pushes each removed shape here, in removal order.
	/// </summary>
	public readonly Stack<CookieShapes> RedoStack = new();
	private SVGExporter svgExporter;
	/// <summary>
	/// Width given to each new shape on press: standardLineWidth times linewidthScale. Shapes
	/// already drawn keep the width they were created with.
	/// </summary>
	private float LineWidth=1.0f;
	public float FontSize=20.0f;
    /// <summary>
    /// Base font size before the user scale. DoSizeChange resets it to a tenth of the canvas pixel
    /// height.
    /// </summary>
    private float standardFontSize = 20.0f;
    private double standardLineWidth = 1.0;
    private double fontsizeScale = 5.0;
    private double linewidthScale =2.0;
    public SKTypeface font_sansmono;
    public double CurrentDensity { get; set; }

    /// <summary>
    /// Guards Shapes while painting and while shapes are added or removed from touch handlers and
    /// deletion.
    /// </summary>
    private readonly object _shapesLock = new();
    /// <summary>
    /// Index in Shapes of the shape picked by the last press, or -1 when none is picked.
    /// </summary>
    private int _selectedShapeIndex = -1;
    /// <summary>
    /// Indices of selected shapes. Outside multi-select it holds at most the one shape picked by
    /// the last press.
    /// </summary>
    private HashSet<int> _selectedShapeIndices = new();
    private bool _isMultiSelect = false; // 多选状态
    public float Rotation { get; set; } = 0;
    /// <summary>
    /// Outline path in canvas coordinates once fitted. Painting strokes it in red, and
    /// GenerateOuterBmpStream fills it in black.
    /// </summary>
    private SKPath outPath;
    /// <summary>
    /// Maps SVG path coordinates to canvas pixels. It moves the outline's bounds centre to the
    /// origin, scales, then moves it to the canvas centre. SizeUpdate adds each resize on top.
    /// </summary>
    private SKMatrix _svgMatrix;
    private bool _isSelectMode = false;
    /// <summary>
    /// Touch location of the previous press or move. Each move uses it to get an incremental delta,
    /// not a delta from the first press.
    /// </summary>
    private SKPoint _dragStartPoint;
    private bool _isDraggingShape = false;
    /// <summary>
    /// When true, SaveSvg runs a second export pass on files over 200 KB. ClearShapes resets it.
    /// </summary>
    public bool NeedSvgPostProcess;
    /// <summary>
    /// User multiplier on standardFontSize. Before any sizing the default gives 20 × 5 = 100
    /// pixels.
    /// </summary>
    public double FontSizeScale
    {
        get { return fontsizeScale; }
        set
        {
            fontsizeScale = value;
            // Only text created after this change picks up the new size; committed text shapes
            // keep their own FontSize.
            FontSize = (float)(standardFontSize * fontsizeScale);
            // 如果正在编辑文本，更新当前文本对象的字体大小
            if (CurrentShapeType == ShapeType.Text && CurrentShape != null)
            {
                CurrentShape.FontSize = FontSize;
            }
            InvalidateSurface();
        }
    }

    /// <summary>
    /// User multiplier on standardLineWidth. It affects only shapes pressed after the change,
    /// because each shape copies LineWidth when created.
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
    /// Turning multi-select on seeds the set with the single selection. Turning it off through this
    /// property leaves the set as it is.
    /// </summary>
    public bool IsMultiSelect
    {
        get { return _isMultiSelect; }
        set
        {
            _isMultiSelect = value;
            if (value && _selectedShapeIndex >= 0)
            {
                // 启用多选时，将当前选中的图形添加到多选集合中
                _selectedShapeIndices.Add(_selectedShapeIndex);
            }
        }
    }


    /// <summary>
    /// Starts the font load without awaiting it, so font_sansmono stays null until that load
    /// completes. Density is read once here and used by every later DoSizeChange.
    /// </summary>
    public CookieCanvasView()
    {

        TextInputMode = false;
        CurrentShapeType = ShapeType.HandDraw;
        FontSize = (float)(standardFontSize * fontsizeScale);
        LineWidth = (float)(standardLineWidth * linewidthScale);
        PaintSurface += OnPaintSurface;
        Touch += OnCanvasTouched;
        this.SizeChanged += OnCanvasViewSizeChanged;
        LoadFont();
        // 获取设备密度
        CurrentDensity = DeviceDisplay.Current.MainDisplayInfo.Density;

    }



    /// <summary>
    /// Reads the font bundled with the app package. Any failure is swallowed and leaves
    /// font_sansmono null, so text is measured and drawn with that null typeface.
    /// </summary>
    private async Task LoadFont()
    {
        try
        {
            using var stream = await FileSystem.OpenAppPackageFileAsync("NotoSansMonoCJKsc-Bold.ttf");
            font_sansmono = SKTypeface.FromStream(stream);
        }
        catch (Exception)
        {
            // 处理字体加载错误
        }
    }
    private void OnCanvasViewSizeChanged(object sender, EventArgs e)
    {
        // The view reports zero or negative sizes before layout. Skipping them keeps DoSizeChange
        // from recording a zero size that SizeUpdate would later divide by.
        if (this.Height <= 0 || this.Width <= 0)
            return; // 如果尺寸无效，不处理

        DoSizeChange();



    }

    /// <summary>
    /// Empties the shapes and the selection but leaves outPath, RedoStack and the select-mode flag
    /// unchanged.
    /// </summary>
    public void ClearShapes()
    {
        lock (_shapesLock)
        {
            Shapes.Clear();
            CurrentShape = null;
            _selectedShapeIndex = -1;
            _selectedShapeIndices.Clear();
            NeedSvgPostProcess = false; // 重置SVG后处理标志
            UpdateSelectedState();
            InvalidateSurface();
        }
    }
    /// <summary>
    /// Recomputes pixel size and base sizes from height only. For example, a height of 800 at
    /// density 2 gives canvasHeight 1600, standardFontSize 160 (so FontSize 800 at scale 5) and
    /// standardLineWidth about 53.3 (so LineWidth about 106.7 at scale 2). SizeUpdate then rescales
    /// the existing shapes.
    /// </summary>
    public void DoSizeChange()
    {
        canvasHeight = Height * CurrentDensity;
        canvasWidth = Width * CurrentDensity;
        standardFontSize = (float)(canvasHeight / 10);
        standardLineWidth = (float)(canvasHeight / 30);
        FontSize = (float)(standardFontSize * fontsizeScale);
        LineWidth = (float)(standardLineWidth * linewidthScale);
        SizeUpdate();
    }

    /// <summary>
    /// Bindable flag for the UI, updated only through UpdateSelectedState. The setter is private,
    /// so bindings can read it but not change it from outside.
    /// </summary>
    public static readonly BindableProperty HasSelectedShapeProperty =
    BindableProperty.Create(
        nameof(HasSelectedShape),
        typeof(bool),
        typeof(CookieCanvasView),
        false,
        BindingMode.TwoWay,
        propertyChanged: OnHasSelectedShapeChanged);
    public bool HasSelectedShape
    {
        get => (bool)GetValue(HasSelectedShapeProperty);
        private set => SetValue(HasSelectedShapeProperty, value);
    }

    /// <summary>
    /// True only when an outline has been loaded and it has geometry.
    /// </summary>
    public bool HasOuterPath => outPath != null && !outPath.IsEmpty;

    private static void OnHasSelectedShapeChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }


    // 在图形变换操作时更新状态
    private void UpdateSelectedState()
    {
        // 更新属性值，这会自动触发MAUI的属性通知机制
        HasSelectedShape = _selectedShapeIndex != -1 || _selectedShapeIndices.Count > 0;
    }

    // 设置选择模式的方法
    public void SetSelectMode(bool isSelectMode)
    {
        // Entering select mode keeps any earlier selection. Only leaving it clears the indices and
        // the drag and multi-select flags.
        _isSelectMode = isSelectMode;
        // 如果退出选择模式，重置选中的图形索引
        if (!isSelectMode)
        {
            _selectedShapeIndex = -1;
            _selectedShapeIndices.Clear();
            _isDraggingShape = false;
            _isMultiSelect = false; // 重置多选状态
            UpdateSelectedState();
        }
        InvalidateSurface();
    }



    /// <summary>
    /// Paints in a fixed order: white background, the outline, each committed shape in list order
    /// (with a highlight box in select mode), then the in-progress CurrentShape on top.
    /// </summary>
    private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
    {
        var canvas = e.Surface.Canvas;
        var info = e.Info;

        canvas.Clear(SKColors.White);

        if (outPath != null && !outPath.IsEmpty)
        {
            using var outPaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColors.IndianRed,
                StrokeWidth = 8f,
                IsAntialias = true
            };
            canvas.DrawPath(outPath, outPaint);
        }
        lock (_shapesLock)
        {
            for (int i = 0; i < Shapes.Count; i++)
            {
                var shape = Shapes[i];
                shape.Draw(canvas);

                // 高亮选中的图形
                if (_isSelectMode)
                {
                    // Selected shapes get a red box and every other shape an orange one, so in
                    // select mode all shapes show a box.
                    using var highlightPaint = new SKPaint
                    {
                        Style = SKPaintStyle.Stroke,
                        Color = i == _selectedShapeIndex || _selectedShapeIndices.Contains(i) ? SKColors.Red : SKColors.Orange,
                        StrokeWidth = 5
                    };
                    DrawShapeOutline(canvas, shape, highlightPaint);
                }
            }
        }

        CurrentShape?.Draw(canvas);

    }

    /// <summary>
    /// Draws a selection box around a shape, padded by a margin plus half its stroke width so the
    /// box clears the stroke. For a line width of 20, the gap is 10 + 10 = 20 pixels.
    /// </summary>
    private void DrawShapeOutline(SKCanvas canvas, CookieShapes shape, SKPaint paint)
    {
        // 增加外边距以避免与选中框重叠
        float margin = 10f; // 增加外边距
        float outlineMargin = margin + shape.LineWidth / 2;

        switch (shape.Type)
        {
            case ShapeType.Line:
                // 计算线段的垂直方向，用于创建包围盒
                using (var path = new SKPath())
                {
                    // Builds a rectangle aligned with the segment, extended by halfWidth past each
                    // end and by halfWidth on each side. A zero-length line draws no box.
                    SKPoint direction = new SKPoint(
                        shape.EndPoint.X - shape.StartPoint.X,
                        shape.EndPoint.Y - shape.StartPoint.Y
                    );
                    float length = (float)Math.Sqrt(direction.X * direction.X + direction.Y * direction.Y);

                    if (length > 0)
                    {
                        // 标准化方向向量
                        direction.X /= length;
                        direction.Y /= length;

                        // 垂直方向
                        SKPoint perpendicular = new SKPoint(-direction.Y, direction.X);

                        // 创建包围线段的矩形
                        float halfWidth = outlineMargin; // 增加外边距

                        path.MoveTo(
                            shape.StartPoint.X - direction.X * halfWidth - perpendicular.X * halfWidth,
                            shape.StartPoint.Y - direction.Y * halfWidth - perpendicular.Y * halfWidth
                        );
                        path.LineTo(
                            shape.EndPoint.X + direction.X * halfWidth - perpendicular.X * halfWidth,
                            shape.EndPoint.Y + direction.Y * halfWidth - perpendicular.Y * halfWidth
                        );
                        path.LineTo(
                            shape.EndPoint.X + direction.X * halfWidth + perpendicular.X * halfWidth,
                            shape.EndPoint.Y + direction.Y * halfWidth + perpendicular.Y * halfWidth
                        );
                        path.LineTo(
                            shape.StartPoint.X - direction.X * halfWidth + perpendicular.X * halfWidth,
                            shape.StartPoint.Y - direction.Y * halfWidth + perpendicular.Y * halfWidth
                        );
                        path.Close();

                        canvas.DrawPath(path, paint);
                    }
                }
                break;

            case ShapeType.Circle:
                // Circles store the centre in StartPoint and a rim point in EndPoint, so the
                // radius is their distance.
                var radius = (float)Math.Sqrt(
                    Math.Pow(shape.EndPoint.X - shape.StartPoint.X, 2) +
                    Math.Pow(shape.EndPoint.Y - shape.StartPoint.Y, 2)
                );
                canvas.DrawCircle(shape.StartPoint, radius + outlineMargin, paint);
                break;

            case ShapeType.Rectangle:
                var rect = new SKRect(
                    Math.Min(shape.StartPoint.X, shape.EndPoint.X) - outlineMargin,
                    Math.Min(shape.StartPoint.Y, shape.EndPoint.Y) - outlineMargin,
                    Math.Max(shape.StartPoint.X, shape.EndPoint.X) + outlineMargin,
                    Math.Max(shape.StartPoint.Y, shape.EndPoint.Y) + outlineMargin
                );
                canvas.DrawRect(rect, paint);
                break;

            case ShapeType.Text:
                var textBounds = shape.GetTextBounds();
                // Text boxes use only the fixed margin, since text has no stroke width here.
                textBounds.Inflate(margin, margin); // 保持文字的外边距
                canvas.DrawRect(textBounds, paint);
                break;

            case ShapeType.HandDraw:
            case ShapeType.Eraser:
                // 对于自由绘制，绘制整体包围盒
                if (shape.Points.Count > 0)
                {
                    var bounds = GetShapeBounds(shape);
                    bounds.Inflate(outlineMargin, outlineMargin); // 增加外边距
                    canvas.DrawRect(bounds, paint);
                }
                break;

            case ShapeType.Image:
                // Image corners are used as stored, not ordered by Min and Max as for rectangles.
                var imageRect = new SKRect(
                    shape.StartPoint.X - outlineMargin,
                    shape.StartPoint.Y - outlineMargin,
                    shape.EndPoint.X + outlineMargin,
                    shape.EndPoint.Y + outlineMargin
                );
                canvas.DrawRect(imageRect, paint);
                break;
        }
    }

    // 辅助方法：获取形状的包围盒
    private SKRect GetShapeBounds(CookieShapes shape)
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
                var radius = (float)Math.Sqrt(
                    Math.Pow(shape.EndPoint.X - shape.StartPoint.X, 2) +
                    Math.Pow(shape.EndPoint.Y - shape.StartPoint.Y, 2)
                );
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
                // An empty stroke returns an empty rectangle, which contains no point and so is
                // never hit.
                if (shape.Points.Count == 0) return SKRect.Empty;

                var minX = shape.Points[0].X;
                var minY = shape.Points[0].Y;
                var maxX = shape.Points[0].X;
                var maxY = shape.Points[0].Y;

                foreach (var point in shape.Points)
                {
                    minX = Math.Min(minX, point.X);
                    minY = Math.Min(minY, point.Y);
                    maxX = Math.Max(maxX, point.X);
                    maxY = Math.Max(maxY, point.Y);
                }

                return new SKRect(minX, minY, maxX, maxY);

            case ShapeType.Image:
                return new SKRect(
                    shape.StartPoint.X,
                    shape.StartPoint.Y,
                    shape.EndPoint.X,
                    shape.EndPoint.Y
                );

            default:
                return SKRect.Empty;
        }
    }

    /// <summary>
    /// Handles one touch event. Select mode moves shapes. Text-drag mode moves the current text.
    /// Otherwise the event builds an eraser stroke or a new shape.
    /// </summary>
    private void OnCanvasTouched(object sender, SKTouchEventArgs e)
    {
        // 选择模式处理
        if (_isSelectMode)
        {
            if (e.ActionType == SKTouchAction.Pressed)
            {
                _dragStartPoint = e.Location;

                // 检查是否已经有选中的图形，并且点击位置在选中的图形内
                bool isInExistingSelection = false;

                // 检查是否有已选中的图形（单选或多选）
                if (_isMultiSelect)
                {
                    foreach (int index in _selectedShapeIndices)
                    {
                        if (index < Shapes.Count)
                        {
                            var bounds = GetShapeBounds(Shapes[index]);
                            if (bounds.Contains(e.Location))
                            {
                                isInExistingSelection = true;
                                _isDraggingShape = true;
                                break;
                            }
                        }
                    }
                }

                // 如果点击位置不在已选中的图形内，查找新的选中图形
                if (!isInExistingSelection)
                {
                    _selectedShapeIndex = -1;
                    // 查找点击位置的图形（从上到下）
                    for (int i = Shapes.Count - 1; i >= 0; i--)
                    {
                        var shape = Shapes[i];
                        var bounds = GetShapeBounds(shape);

                        if (bounds.Contains(e.Location))
                        {
                            // In multi-select a hit adds to the set. Otherwise the set is reduced
                            // to this one index.
                            _selectedShapeIndex = i;
                            _isDraggingShape = true;
                            if (!_isMultiSelect)
                                _selectedShapeIndices.Clear();
                            _selectedShapeIndices.Add(i);
                            break;
                        }
                    }
                    // 如果没有点击到图形，清除选中状态
                    if (_selectedShapeIndex == -1)
                    {
                        // 不再清除所有选中状态，除非不是多选模式
                        if (!_isMultiSelect)
                        {
                            _selectedShapeIndices.Clear();

                        }
                    }
                }

                UpdateSelectedState();
                InvalidateSurface();
            }
            else if (e.ActionType == SKTouchAction.Moved && _isDraggingShape)
            {
                // 移动选中的图形（单选或多选）
                var dx = e.Location.X - _dragStartPoint.X;
                var dy = e.Location.Y - _dragStartPoint.Y;

                if (_isMultiSelect && _selectedShapeIndices.Count > 0)
                {
                    // 移动多选的所有图形
                    foreach (int index in _selectedShapeIndices)
                    {
                        if (index < Shapes.Count)
                        {
                            MoveShape(Shapes[index], dx, dy);
                        }
                    }
                }
                else if (_selectedShapeIndex >= 0 && _selectedShapeIndex < Shapes.Count)
                {
                    // 移动单个图形
                    MoveShape(Shapes[_selectedShapeIndex], dx, dy);
                }

                _dragStartPoint = e.Location;
                InvalidateSurface();
            }
            else if (e.ActionType == SKTouchAction.Released)
            {
                _isDraggingShape = false;
            }

            // In SkiaSharp, a touch must be marked handled to keep receiving the Moved and
            // Released events that follow a press.
            e.Handled = true;
            return;
        }

        // 原有的绘制模式处理
        if (CurrentShapeType == ShapeType.Text && TextInputMode && CurrentShape != null)
        {
            // The hit box is centred on StartPoint, matching how GetTextBounds places text.
            var bounds = GetTextBounds(CurrentShape.Text, CurrentShape.FontSize, CurrentShape.StartPoint);
            if (e.ActionType == SKTouchAction.Pressed && bounds.Contains(e.Location))
            {
                IsDraggingText = true;
            }
            else if (e.ActionType == SKTouchAction.Moved && IsDraggingText)
            {
                TextPosition = e.Location;
                CurrentShape.StartPoint = TextPosition;
                InvalidateSurface();
            }
            else if (e.ActionType == SKTouchAction.Released)
            {
                IsDraggingText = false;
            }
            e.Handled = true;
            return;
        }
        if (CurrentShapeType == ShapeType.Eraser)
        {
            if (e.ActionType == SKTouchAction.Pressed)
            {
                // The eraser stroke enters Shapes at press time, so its later points extend a
                // shape that is already in the list and are painted in order with the other
                // shapes.
                CurrentShape = new CookieShapes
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
        }
        else
        {
            if (e.ActionType == SKTouchAction.Pressed)
            {
                // Starts with StartPoint and EndPoint both at the press point. A press and release
                // with no move still commits a zero-size shape.
                CurrentShape = new CookieShapes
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
                    // Text is committed at once at the press point with the current FontSize and
                    // font. It has no drag-to-size step.
                    CurrentShape.FontSize = FontSize;
                    CurrentShape.CurrentFont = font_sansmono;
                    lock (_shapesLock)
                    {
                        Shapes.Add(CurrentShape);
                    }
                    CurrentShape = null;
                }
                InvalidateSurface();
            }
            else if (e.ActionType == SKTouchAction.Moved && CurrentShape != null)
            {
                // Freehand collects every point. Other types move only EndPoint: the line end, the
                // rectangle's opposite corner or the circle's rim.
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
                lock (_shapesLock)
                {
                    Shapes.Add(CurrentShape);
                }
                CurrentShape = null;
                InvalidateSurface();
            }
        }
        e.Handled = true;
    }


    // 辅助方法：移动形状
    private void MoveShape(CookieShapes shape, float dx, float dy)
    {
        // Types not listed, such as InnerCutter, are left where they are.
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

    // 自由绘制图形 矩形 圆形 线的缩放操作，这里会缩放边框
    public void ScaleSelectedShape(float scale)
    {
        if (_isMultiSelect && _selectedShapeIndices.Count > 0)
        {
            // 获取多选图形的共同中心点
            var center = CalculateMultiSelectionCenter();

            // 缩放所有选中的图形
            foreach (int index in _selectedShapeIndices)
            {
                if (index < Shapes.Count)
                {
                    ScaleShapeFromCenter(Shapes[index], center.X, center.Y, scale);
                }
            }
            InvalidateSurface();
        }
        else if (_selectedShapeIndex >= 0 && _selectedShapeIndex < Shapes.Count)
        {
            // 缩放单个图形
            var shape = Shapes[_selectedShapeIndex];
            ScaleShape(shape, scale);
            InvalidateSurface();
        }
    }

    //自由绘制图形 矩形 圆形 线的缩放操作，这里会缩放边框
    private void ScaleShape(CookieShapes shape, float scale)
    {
        // 获取图形的中心点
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
                var radius = (float)Math.Sqrt(
                    Math.Pow(shape.EndPoint.X - shape.StartPoint.X, 2) +
                    Math.Pow(shape.EndPoint.Y - shape.StartPoint.Y, 2)
                );
                // The centre stays put and the rim point moves along the same angle. For example,
                // radius 50 at scale 2 puts the rim 100 from the centre in the same direction.
                var newRadius = radius * scale;
                var angle = (float)Math.Atan2(
                    shape.EndPoint.Y - shape.StartPoint.Y,
                    shape.EndPoint.X - shape.StartPoint.X
                );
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

            case ShapeType.Text:
                // 文本只调整字体大小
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

    // 辅助方法：围绕指定点缩放一个点
    private SKPoint ScalePoint(SKPoint point, float centerX, float centerY, float scale)
    {
        return new SKPoint(
            centerX + (point.X - centerX) * scale,
            centerY + (point.Y - centerY) * scale
        );
    }

    #region 功能扩展

    /// <summary>
    /// Deletes the selection and pushes the removed shapes onto RedoStack. Afterwards the selection
    /// is cleared, so no shape is highlighted.
    /// </summary>
    public void DeleteSelectedShape()
    {
        if (_isMultiSelect && _selectedShapeIndices.Count > 0)
        {
            lock (_shapesLock)
            {
                // 按逆序删除以避免索引错位
                var sortedIndices = _selectedShapeIndices.ToList();
                // Descending order keeps each remaining index valid. For {1,3}, removing 1 first
                // would shift the shape at 3 down to 2.
                sortedIndices.Sort((a, b) => b.CompareTo(a)); // 降序排列

                foreach (int index in sortedIndices)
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
            _isMultiSelect = false; // 删除后重置多选状态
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
	/// Renders the committed shapes and the in-progress shape to a PNG in memory, without the
	/// outline or highlights. The bitmap size is the truncated canvas pixel size. The caller
	/// receives a MemoryStream rewound to its start, or null if encoding fails.
	/// </summary>
	public Stream GenerateBmpStream()
	{
		int width = (int)canvasWidth;
		int height = (int)canvasHeight;
        using var bitmap = new SKBitmap(width, height, false);
        using (var canvas = new SKCanvas(bitmap))
		{

			canvas.Clear(SKColors.White);

			// 绘制所有图形
			foreach (var shape in Shapes)
			{
				shape.Draw(canvas);
			}

			// 绘制当前正在绘制的图形
			CurrentShape?.Draw(canvas);
            // 从位图创建SKImage对象并返回图像
            try
            {
                using var image = SKImage.FromBitmap(bitmap);
                if (image == null) return null;

                using var data = image.Encode(SKEncodedImageFormat.Png, 100);
                if (data == null) return null;

                var stream = new MemoryStream();
                data.SaveTo(stream);
                stream.Seek(0, SeekOrigin.Begin);
                return stream;
            }
            catch (Exception)
            {
                // 处理图像创建和保存过程中的异常
            }
			return null;
		}
	}

	/// <summary>
	/// Renders only the outline, filled black on white, at the canvas pixel size. It returns null
	/// when no outline is loaded, and shapes are not drawn.
	/// </summary>
	public Stream GenerateOuterBmpStream()
	{
		int width = (int)canvasWidth;
		int height = (int)canvasHeight;
		using var bitmap = new SKBitmap(width, height, false);
		using (var canvas = new SKCanvas(bitmap))
		{


			canvas.Clear(SKColors.White);
			if (outPath != null && !outPath.IsEmpty)
			{
				using var outPaint = new SKPaint
				{
					Style = SKPaintStyle.Fill,
					Color = SKColors.Black,
				};
				canvas.DrawPath(outPath, outPaint);
			}
			else
			{
				return null;
			}

			// 从位图创建SKImage对象并返回图像
			try
            {
                using var image = SKImage.FromBitmap(bitmap);
                if (image == null) return null;

                using var data = image.Encode(SKEncodedImageFormat.Png, 100);
                if (data == null) return null;

                var stream = new MemoryStream();
                data.SaveTo(stream);
                stream.Seek(0, SeekOrigin.Begin);
                return stream;
            }
            catch (Exception)
            {
                // 处理图像创建和保存过程中的异常
            }
			return null;
		}
	}

	/// <summary>
	/// Measures the text with the loaded font, then moves the box so its centre sits on position.
	/// For example, a box 100 wide around position (300,200) spans 250 to 350 horizontally.
	/// </summary>
	private SKRect GetTextBounds(string text, float fontSize, SKPoint position)
	{
		using var paint = new SKPaint
		{
			TextSize = fontSize,
            Typeface = font_sansmono,
        };
		var bounds = new SKRect();
		paint.MeasureText(text, ref bounds);
		bounds.Offset(position.X - bounds.MidX, position.Y - bounds.MidY);
		return bounds;
	}


    /// <summary>
    /// Creates the exporter on the first call with that call's canvas size and reuses it
    /// afterwards. The second pass writes through tmpPath and runs only when NeedSvgPostProcess is
    /// set and the first file exceeds 204,800 bytes. Its result replaces the first result.
    /// </summary>
    public bool SaveSvg(Stream stream,string filePath,string tmpPath, SKColor fillColor)
    {
        if (svgExporter == null)
            svgExporter = new SVGExporter((int)canvasWidth, (int)canvasHeight);
        var res = svgExporter.SaveSvg(stream, filePath, fillColor);
        if (res)
        {
            var fileInfo = new FileInfo(filePath);
            // 判断文件大小是否大于200KB（200 * 1024字节）
            bool larger = fileInfo.Length > 200 * 1024;
            if (NeedSvgPostProcess &&  larger)
            {
                SVGExporter2 exp = new SVGExporter2();
                res = exp.Start(filePath, tmpPath,true);
            }
            return res;
        }
        else
        {

            return false;
        }

    }





    /// <summary>
    /// Rescales every shape by how far the pixel size changed since the previous call. For example,
    /// going from 1000×1600 to 500×800 gives 0.5 on both axes. Stroke widths and text sizes use the
    /// smaller axis factor, so 1200×1600 from 1000×1600 leaves widths unchanged.
    /// </summary>
    public void SizeUpdate()
        {
            if (lastWidth == 0 && lastHeight == 0)
            {
                lastWidth = canvasWidth;
                lastHeight = canvasHeight;
                return;
            }
            if ((lastWidth != canvasWidth) || (lastHeight != canvasHeight))
            {
                double widthScale = canvasWidth / lastWidth;
                double heightScale = canvasHeight / lastHeight;
                var resize = SKMatrix.CreateScale((float)widthScale, (float)heightScale);
                // The outline, the inner cutters and the fit matrix for later cutters scale too.
                outPath?.Transform(resize);
                // Concat(resize, m) applies the old fit and then the resize, so cutters added
                // later land where the rescaled outline now is.
                _svgMatrix = SKMatrix.Concat(resize, _svgMatrix);
                foreach (var shape in Shapes)
                {
                    shape.StartPoint = new SKPoint(shape.StartPoint.X * (float)widthScale, shape.StartPoint.Y * (float)heightScale);
                    shape.EndPoint = new SKPoint(shape.EndPoint.X * (float)widthScale, shape.EndPoint.Y * (float)heightScale);
                    if (shape.Points != null)
                    {
                        for (int i = 0; i < shape.Points.Count; i++)
                        {
                            shape.Points[i] = new SKPoint(shape.Points[i].X * (float)widthScale, shape.Points[i].Y * (float)heightScale);
                        }
                    }
                    shape.Path?.Transform(resize);
                    // Each shape's point-based fields and its Path are scaled, so a shape keeps
                    // its place whichever fields it uses.
                    shape.LineWidth *= (float)Math.Min(widthScale, heightScale);
                    if (shape.Type == ShapeType.Text)
                    {
                        float textScale = (float)Math.Min(widthScale, heightScale);
                        shape.FontSize *= textScale;
                    }
                }
                lastWidth = canvasWidth;
                lastHeight = canvasHeight;
                InvalidateSurface();
            }
        }
    // 旋转选中图形的方法
    public void RotateSelectedShape(float angle)
    {
        if (_isMultiSelect && _selectedShapeIndices.Count > 0)
        {
            // 获取多选图形的共同中心点
            var center = CalculateMultiSelectionCenter();

            // 以中心点为基准旋转所有选中的图形
            foreach (int index in _selectedShapeIndices)
            {
                if (index < Shapes.Count)
                {
                    RotateShapeAroundPoint(Shapes[index], center.X, center.Y, angle * (float)Math.PI / 180);
                }
            }
            InvalidateSurface();

        }
        else if (_selectedShapeIndex >= 0 && _selectedShapeIndex < Shapes.Count)
        {
            // 旋转单个图形
            var shape = Shapes[_selectedShapeIndex];
            RotateShape(shape, angle);
            InvalidateSurface();
        }

    }

    // 旋转图形的辅助方法
    private void RotateShape(CookieShapes shape, float angleDegrees)
    {
        // 获取图形的中心点
        var bounds = GetShapeBounds(shape);
        float centerX = (bounds.Left + bounds.Right) / 2;
        float centerY = (bounds.Top + bounds.Bottom) / 2;
        float angleRadians = angleDegrees * (float)Math.PI / 180;

        switch (shape.Type)
        {
            case ShapeType.Line:
            case ShapeType.Rectangle:
            case ShapeType.Image:
                shape.StartPoint = RotatePoint(shape.StartPoint, centerX, centerY, angleRadians);
                shape.EndPoint = RotatePoint(shape.EndPoint, centerX, centerY, angleRadians);
                break;

            case ShapeType.Circle:
                shape.EndPoint = RotatePoint(shape.EndPoint, shape.StartPoint.X, shape.StartPoint.Y, angleRadians);
                break;

            case ShapeType.HandDraw:
            case ShapeType.Eraser:
                for (int i = 0; i < shape.Points.Count; i++)
                {
                    shape.Points[i] = RotatePoint(shape.Points[i], centerX, centerY, angleRadians);
                }
                break;

            case ShapeType.Text:
                break;
        }
    }

    // 围绕指定点旋转一个点
    private SKPoint RotatePoint(SKPoint point, float centerX, float centerY, float angleRadians)
    {
        float translatedX = point.X - centerX;
        float translatedY = point.Y - centerY;

        float rotatedX = (float)(translatedX * Math.Cos(angleRadians) - translatedY * Math.Sin(angleRadians));
        float rotatedY = (float)(translatedX * Math.Sin(angleRadians) + translatedY * Math.Cos(angleRadians));

        return new SKPoint(centerX + rotatedX, centerY + rotatedY);
    }



    /// <summary>
    /// Selects every shape and switches to multi-select. Index 0 becomes the single selection, so
    /// the IsMultiSelect setter adds an index that is already in the set.
    /// </summary>
    public void SelectAllShapes()
    {
        if (Shapes.Count == 0)
            return;

        _selectedShapeIndices.Clear();

        for (int i = 0; i < Shapes.Count; i++)
        {
            _selectedShapeIndices.Add(i);
        }

        _selectedShapeIndex = 0;
        IsMultiSelect = true;

        UpdateSelectedState();
        InvalidateSurface();
    }

    // 从中心点缩放图形的辅助方法（用于多选）
    private void ScaleShapeFromCenter(CookieShapes shape, float centerX, float centerY, float scale)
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
                // Radius and angle are taken before the centre moves; the new rim keeps that angle
                // at the scaled radius.
                var radius = (float)Math.Sqrt(
                    Math.Pow(shape.EndPoint.X - shape.StartPoint.X, 2) +
                    Math.Pow(shape.EndPoint.Y - shape.StartPoint.Y, 2));
                var angle = (float)Math.Atan2(
                    shape.EndPoint.Y - shape.StartPoint.Y,
                    shape.EndPoint.X - shape.StartPoint.X);
                shape.StartPoint = ScalePoint(shape.StartPoint, centerX, centerY, scale);
                shape.EndPoint = new SKPoint(
                    shape.StartPoint.X + radius * scale * (float)Math.Cos(angle),
                    shape.StartPoint.Y + radius * scale * (float)Math.Sin(angle));
                shape.LineWidth *= scale;
                break;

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

    // 围绕指定点旋转图形（用于多选）
    private void RotateShapeAroundPoint(CookieShapes shape, float centerX, float centerY, float angleRadians)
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
                // The radius and angle below are taken before the centre is rotated, so the rim
                // turns with the centre at the same radius.
                var radius = (float)Math.Sqrt(
                    Math.Pow(shape.EndPoint.X - shape.StartPoint.X, 2) +
                    Math.Pow(shape.EndPoint.Y - shape.StartPoint.Y, 2));
                var angle = (float)Math.Atan2(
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

    // 计算多选图形的共同中心点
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
                // Shapes without bounds, such as inner cutters, do not pull the centre to 0,0.
                if (bounds.IsEmpty) continue;
                minX = Math.Min(minX, bounds.Left);
                minY = Math.Min(minY, bounds.Top);
                maxX = Math.Max(maxX, bounds.Right);
                maxY = Math.Max(maxY, bounds.Bottom);
            }
        }

        return new SKPoint((minX + maxX) / 2, (minY + maxY) / 2);
    }

    #endregion

    /// <summary>
    /// Collects the d attribute of every element named path at any depth, whatever its namespace,
    /// and parses each into an SKPath. Transform attributes and other SVG elements are not read.
    /// </summary>
    private async Task<List<SKPath>> ParseSVGPath(Stream stream)
    {
        using var reader = new StreamReader(stream);
        var doc = XDocument.Parse(await reader.ReadToEndAsync());

        return doc.Descendants()
                 .Where(e => e.Name.LocalName == "path" && e.Attribute("d") != null)
                 .Select(e => e.Attribute("d").Value)
                 .Select(d => SKPath.ParseSvgPathData(d))
                 .ToList();
    }




    /// <summary>
    /// Loads an SVG from the app package as the outline, merging several paths into one. It fits
    /// the outline at 90% of the canvas and centres it. For example, 200×100 bounds on a 1000×1600
    /// canvas give scale 0.9 × min(5, 16) = 4.5, so the outline is 900×450 centred at (500,800).
    /// </summary>
    public async Task LoadSvgPictureToCanvas(string svgFilePath)
    {
        try
        {
            using var stream = await FileSystem.OpenAppPackageFileAsync(svgFilePath);
            var paths = await ParseSVGPath(stream);
            if (paths.Count == 1)
            {
                outPath = paths[0];
            }
            else if (paths.Count > 1)
            {
                SKPath combined = new SKPath();
                foreach (var p in paths)
                    combined.AddPath(p);
                outPath = combined;
            }
            else
            {
                outPath = null;
            }
            if (outPath != null && !outPath.IsEmpty)
            {
                SKRect bounds = outPath.Bounds;
                float width = bounds.Width;
                float height = bounds.Height;
                // If the canvas has no size yet, the outline keeps its SVG coordinates and
                // _svgMatrix is not set.
                if (width > 0 && height > 0 && canvasWidth > 0 && canvasHeight > 0)
                {
                    float scale = (float)(0.9 * Math.Min(canvasWidth / width, canvasHeight / height));
                    float targetCenterX = (float)canvasWidth / 2;
                    float targetCenterY = (float)canvasHeight / 2;
                    float offsetX = bounds.MidX;
                    float offsetY = bounds.MidY;

                    // Built right to left: centre the bounds on the origin, scale evenly, then
                    // move to the canvas centre.
                    _svgMatrix = SKMatrix.CreateTranslation(-offsetX, -offsetY);
                    _svgMatrix = SKMatrix.Concat(SKMatrix.CreateScale(scale, scale), _svgMatrix);
                    _svgMatrix = SKMatrix.Concat(SKMatrix.CreateTranslation(targetCenterX, targetCenterY), _svgMatrix);

                    outPath.Transform(_svgMatrix);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Adds each path of an SVG as its own InnerCutter shape, placed with the outline's matrix. A
    /// file with no paths adds nothing.
    /// </summary>
    public async Task AddInnerCutterFromSvg(string svgFilePath)
    {
        try
        {
            using var stream = await FileSystem.OpenAppPackageFileAsync(svgFilePath);
            var paths = await ParseSVGPath(stream);
            if (paths.Count == 0)
                return;

            // 在遍历paths时立即进行转换
            foreach (var path in paths)
            {
                var transformedPath = new SKPath();
                // Writes into a new path and leaves the parsed path as it was, so the shape holds
                // canvas coordinates only.
                path.Transform(_svgMatrix, transformedPath); // 使用与outPath相同的转换矩阵
                var shape = new CookieShapes
                {
                    Type = ShapeType.InnerCutter,
                    Path = transformedPath // 使用转换后的路径
                };
                Shapes.Add(shape);
            }
        }
        catch (Exception)
        {
        }
    }
}
