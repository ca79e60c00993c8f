/*
 * Shows an image downloaded from the URL in Source, drawn with SkiaSharp inside a MAUI content
 * view. Setting Source runs LoadImage, which fetches the bytes over HTTP, decodes them into
 * _bitmap, disposes the bitmap it replaced and asks the canvas to repaint. The paint handler then
 * scales that bitmap to fit. An empty Source clears the image, and load errors are only written to
 * the console, leaving the previous image in place.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using System.Net.Http;

namespace PelteLix
{
    public class SkiaWebpImage : ContentView
    {
        /// <summary>
        /// The view's only child; all drawing happens in its PaintSurface handler.
        /// </summary>
        private readonly SKCanvasView _canvasView;
        /// <summary>
        /// Written by LoadImage and read by the paint handler; null means nothing is drawn.
        /// </summary>
        private SKBitmap _bitmap;

        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(string), typeof(SkiaWebpImage), default(string), propertyChanged: OnSourceChanged);

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public SkiaWebpImage()
        {
            _canvasView = new SKCanvasView();
            _canvasView.PaintSurface += OnCanvasViewPaintSurface;
            Content = _canvasView;
        }

        /// <summary>
        /// Each change starts a new fire-and-forget load; a load whose source has changed meanwhile
        /// is dropped, so the latest source wins.
        /// </summary>
        private static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var skiaWebpImage = bindable as SkiaWebpImage;
            skiaWebpImage?.LoadImage();
        }

        private async void LoadImage()
        {
            if (string.IsNullOrEmpty(Source))
            {
                _bitmap = null;
                _canvasView.InvalidateSurface();
                return;
            }

            // Captured before the awaits so the check below can tell whether Source changed while
            // the download ran.
            var source = Source;
            try
            {
                using (var client = new HttpClient())
                {
                    using (var stream = await client.GetStreamAsync(Source))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            await stream.CopyToAsync(memoryStream);
                            // Rewinds to the start, because copying left the position at the end
                            // and Decode reads from the current position.
                            memoryStream.Seek(0, SeekOrigin.Begin);
                            if (source != Source) return;
                            var previous = _bitmap;
                            _bitmap = SKBitmap.Decode(memoryStream);
                            // The old bitmap is disposed only after the field points at the new
                            // one, so a repaint reads the new bitmap.
                            previous?.Dispose();
                            _canvasView.InvalidateSurface();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error loading image: " + ex.Message);
            }
        }

        private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            // Cleared to transparent on every paint, so with no bitmap the view shows whatever
            // lies behind it.
            canvas.Clear(SKColors.Transparent);

            if (_bitmap != null)
            {
                var info = e.Info;
                // A uniform scale that fits the whole bitmap: a 200 by 100 surface and a 400 by
                // 400 bitmap give min(0.5, 0.25) = 0.25, a 100 by 100 image.
                var scale = Math.Min((float)info.Width / _bitmap.Width, (float)info.Height / _bitmap.Height);
                // Anchored at the top-left corner rather than centred, with the aspect ratio kept.
                var rect = new SKRect(0, 0, _bitmap.Width * scale, _bitmap.Height * scale);
                canvas.DrawBitmap(_bitmap, rect);
            }
        }
    }
}
