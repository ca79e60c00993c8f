/*
 * Draws two SVG pictures on one Skia canvas: the one loaded from Source2 as a backdrop and the one
 * from Source1 on top, with their centers aligned. Setting either bindable property reloads both
 * pictures into the two SKSvg fields and asks the canvas to repaint. The paint handler then fits
 * the backdrop's bounds (or Source1's when there is no backdrop) into the canvas, keeping the
 * aspect ratio. It draws Source1 at that same scale, shifted so its center sits on the backdrop's
 * center; nothing is drawn unless Source1 produced a picture.
 */
using System;
using System.Net.Http;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using BitmapToVector;
using BitmapToVector.SkiaSharp;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace PelteLix
{
    /// <summary>
    /// SVGを2枚表示する例。
    /// 1) バインドされた Source2 の SVG を描画し、
    /// 2) その上に Source1 の SVG を「中心を合わせて」重ねて描画する。
    /// </summary>
    public class SvgImageView2 : ContentView
    {
        /// <summary>
        /// Both properties share OnSourceChanged, so a change to either one reloads both pictures,
        /// not just the one that changed.
        /// </summary>
        public static readonly BindableProperty Source1Property =
            BindableProperty.Create(
                nameof(Source1),
                typeof(string),
                typeof(SvgImageView2),
                propertyChanged: OnSourceChanged);

        public static readonly BindableProperty Source2Property =
            BindableProperty.Create(
                nameof(Source2),
                typeof(string),
                typeof(SvgImageView2),
                propertyChanged: OnSourceChanged);

        private SKCanvasView _canvasView;
        private SKSvg _svg1;
        private SKSvg _svg2;

        public string Source1
        {
            get => (string)GetValue(Source1Property);
            set => SetValue(Source1Property, value);
        }

        public string Source2
        {
            get => (string)GetValue(Source2Property);
            set => SetValue(Source2Property, value);
        }

        public SvgImageView2()
        {
            _canvasView = new SKCanvasView();
            _canvasView.PaintSurface += OnPaintSurface;
            Content = _canvasView;
        }

        private static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (SvgImageView2)bindable;
            view.LoadSvg();
        }

        /// <summary>
        /// SVGファイルを読み込んで、_svg1 / _svg2 にそれぞれロードする。
        /// </summary>
        private void LoadSvg()
        {
            // Resetting first means a cleared or empty path leaves the field null. When Load
            // throws, the new SKSvg stays in the field, so the paint handler tests Picture rather
            // than only the field.
            _svg1 = null;
            if (!string.IsNullOrEmpty(Source1))
            {
                try
                {
                    _svg1 = new SKSvg();
                    _svg1.Load(Source1);
                }
                catch (Exception)
                {
                }
            }

            _svg2 = null;
            if (!string.IsNullOrEmpty(Source2))
            {
                try
                {
                    _svg2 = new SKSvg();
                    _svg2.Load(Source2);
                }
                catch (Exception)
                {
                }
            }

            // Only requests a redraw; the drawing itself happens later in OnPaintSurface.
            _canvasView.InvalidateSurface();
        }

        /// <summary>
        /// Skia による描画処理。2枚のSVGを「中心を合わせて」拡大縮小して表示する。
        /// </summary>
        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            // Clearing comes before the early returns, so an unloaded Source1 leaves a blank
            // canvas rather than the previous frame.
            canvas.Clear();

            // まずは Source1 が読み込めていなかったら描画しない
            if (_svg1?.Picture == null)
                return;

            // 描画先のキャンバスサイズ
            var info = e.Info;
            float canvasWidth = info.Size.Width;
            float canvasHeight = info.Size.Height;

            // ★簡易実装:単純に Source2 があれば Source2 のサイズで fit、
            // なければ Source1 のサイズで fit する例
            SKRect svgBounds;
            if (_svg2?.Picture != null)
            {
                svgBounds = _svg2.Picture.CullRect;
            }
            else
            {
                svgBounds = _svg1.Picture.CullRect;
            }

            float svgWidth = svgBounds.Width;
            float svgHeight = svgBounds.Height;

            // Guards the divisions below against zero or negative picture sizes.
            if (svgWidth <= 0 || svgHeight <= 0)
                return;

            // 縦横比を保ちつつ全体が入る最大スケールを求める
            float scaleX = canvasWidth / svgWidth;
            float scaleY = canvasHeight / svgHeight;
            // The smaller ratio makes the whole picture fit. For example, a 400x300 canvas and
            // 200x100 bounds give scaleX 2 and scaleY 3, so scale is 2, the display is 400x200,
            // and the margins are 0 and 50.
            float scale = Math.Min(scaleX, scaleY);

            // 表示するサイズ
            float displayWidth = svgWidth * scale;
            float displayHeight = svgHeight * scale;

            // 単純にキャンバス中央へ配置するにはマージンを計算
            float marginX = (canvasWidth - displayWidth) / 2;
            float marginY = (canvasHeight - displayHeight) / 2;

            SKMatrix matrix = SKMatrix.CreateScale(scale, scale);
            // PostConcat applies the scale first, then the translation, so a picture point p maps
            // to p*scale + margin.
            matrix = matrix.PostConcat(SKMatrix.CreateTranslation(marginX, marginY));

            // 1) Source2 (背面)
            if (_svg2?.Picture != null)
            {
                canvas.SetMatrix(matrix);
                canvas.DrawPicture(_svg2.Picture);
            }

            // 2) Source1
            if (_svg1?.Picture != null)
            {
                // Source1のサイズ
                var s1Bounds = _svg1.Picture.CullRect;

                // Source2の中心座標をキャンバス座標系で求め、
                // Source1の中心座標との差分ぶん平行移動する

                float scaleValue = scale; // s1とs2は同じscaleで処理したいため
                // Without a backdrop, svgBounds holds Source1's own bounds, so both centers match
                // and the offset below is zero.
                float s2CenterX = svgBounds.MidX * scaleValue + marginX;
                float s2CenterY = svgBounds.MidY * scaleValue + marginY;
                // Source2がnull の場合、Source1自体を基準にする

                // Source1の中心:
                float s1CenterX = (s1Bounds.MidX) * scaleValue + marginX;
                float s1CenterY = (s1Bounds.MidY) * scaleValue + marginY;

                // ズレを補正する平行移動量
                float offsetX = s2CenterX - s1CenterX;
                float offsetY = s2CenterY - s1CenterY;

                SKMatrix matrix1 = SKMatrix.CreateScale(scaleValue, scaleValue);
                matrix1 = matrix1.PostConcat(SKMatrix.CreateTranslation(marginX + offsetX, marginY + offsetY));

                // SetMatrix replaces the earlier matrix instead of combining with it, so Source1's
                // placement does not depend on the backdrop draw.
                canvas.SetMatrix(matrix1);
                canvas.DrawPicture(_svg1.Picture);
            }
        }
    }
}
