/*
 * Shows an SVG inside a MAUI view by drawing it on a SkiaSharp canvas. Setting the bindable Source
 * property loads the SVG into an SKSvg and requests a repaint. Each paint clears the canvas,
 * scales the picture uniformly to fit, and centers it.
 */
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace PelteLix
{
    public class SvgImageView : ContentView
    {
        /// <summary>
        /// The change callback runs only when the value actually changes, so setting the same
        /// Source again does not reload.
        /// </summary>
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(string), typeof(SvgImageView),
                propertyChanged: OnSourceChanged);

        private SKCanvasView _canvasView;
        private SKSvg _svg;

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public SvgImageView()
        {
            _canvasView = new SKCanvasView();
            _canvasView.PaintSurface += OnPaintSurface;
            Content = _canvasView;
        }

        private static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (SvgImageView)bindable;
            control.LoadSvg();
        }
        private void LoadSvg()
        {
            // A null or empty Source leaves the previous SKSvg in place and does not repaint.
            if (!string.IsNullOrEmpty(Source))
            {
                try
                {
                    _svg = new SKSvg();
                    // Source is passed to SKSvg.Load; a load failure is reported on the console and
                    // leaves the view blank.
                    _svg.Load(Source);
                    _canvasView.InvalidateSurface();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error loading svg: " + ex.Message);
                }
            }
        }
        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKCanvas canvas = e.Surface.Canvas;
            // Clearing first means a missing picture or a zero-sized box leaves the canvas empty
            // rather than showing the last frame.
            canvas.Clear();

            if (_svg?.Picture != null)
            {
                // Вирахуємо розміри і масштабування
                var info = e.Info;
                float canvasWidth = info.Size.Width;
                float canvasHeight = info.Size.Height;

                // Отримуємо розміри SVG через CullRect (це працює)
                var bounds = _svg.Picture.CullRect;
                float svgWidth = bounds.Width;
                float svgHeight = bounds.Height;

                // Перевіруємо корректність розмірів
                if (svgWidth <= 0 || svgHeight <= 0)
                {
                    return;
                }

                // Вираховуємо коефіцієнт масштабування
                float scaleX = canvasWidth / svgWidth;
                float scaleY = canvasHeight / svgHeight;
                // Taking the smaller scale keeps the aspect ratio. A 400 by 300 canvas and a 2000
                // by 2000 picture give 0.2 and 0.15, so 0.15 is used.
                float scale = Math.Min(scaleX, scaleY);

                // Вираховуємо зміщення для центрування
                float x = (canvasWidth - svgWidth * scale) / 2;
                float y = (canvasHeight - svgHeight * scale) / 2;

                // Застосовуємо матрицю трансформації
                SKMatrix matrix = SKMatrix.CreateScale(scale, scale);
                // PostConcat applies the translation after the scale, so each point maps to point
                // times scale plus (x, y).
                matrix = matrix.PostConcat(SKMatrix.CreateTranslation(x, y));

                // SetMatrix replaces the canvas transform instead of combining with it.
                canvas.SetMatrix(matrix);
                canvas.DrawPicture(_svg.Picture);
            }
        }
    }
}
