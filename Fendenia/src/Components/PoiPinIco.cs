/*
 * Draws a fixed pin-shaped SVG on a SkiaSharp canvas, coloured by the bindable FillColor. The
 * constructor makes an SKCanvasView the view's content and sends its PaintSurface event to
 * OnPaintSample. On every paint, OnPaintSample puts the colour into the SVG text, parses it with
 * SKSvg and draws the picture scaled by the device density.
 */
using System;
using System.IO;
using System.Text;
using SkiaSharp;
using SkiaSharp.Extended.Svg; 
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

using Fendenia.Utils;

namespace Fendenia.Components
{
    public class PoiPinIco : ContentView
    {
        /// <summary>
        /// Bindable, so the colour can come from XAML or a binding; it is read afresh on every
        /// paint.
        /// </summary>
        public static readonly BindableProperty FillColorProperty =
            BindableProperty.Create("FillColor", typeof(Xamarin.Forms.Color), typeof(PoiPinIco));
        public Xamarin.Forms.Color FillColor 
        {
            get => (Xamarin.Forms.Color)GetValue(FillColorProperty);
            set => SetValue(FillColorProperty, value);
        }

        public PoiPinIco()
        {
            SKCanvasView canvasView = new SKCanvasView();
            Content = canvasView;
            canvasView.PaintSurface += (sender, e) =>
            {
                OnPaintSample(sender, e);
            };
        }

        #region OnPaintSample
        void OnPaintSample(object sender, SKPaintSurfaceEventArgs e)
        {
            // The placeholder occurs twice, in the triangle path and in the larger ellipse, and
            // Replace substitutes both, so they share FillColor; the inner ellipse keeps its fixed
            // fill.
            string svgString = svgIcon.Replace("###COLOR1###", FillColor.ToHex());
            var bytes = Encoding.UTF8.GetBytes(svgString);
            var stream = new MemoryStream(bytes);
            var svg = new SKSvg();
            svg.Load(stream);
            var surface = e.Surface;
            var canvas = surface.Canvas;
            // Scaling by the density maps the SVG's 43.182 by 58.201 units to pixels; for example,
            // density 2 gives about 86 by 116 pixels.
            float density = (float)ScreenUtils.DeviceDensity;
            using (var paint = new SKPaint())
            {
                canvas.Scale(density);
                // Clearing to transparent first removes what the surface held before, so only the
                // pin shape covers the background.
                canvas.Clear(Xamarin.Forms.Color.Transparent.ToSKColor());
                canvas.DrawPicture(svg.Picture, paint); 
            }
        }
        #endregion OnPaintSample

        /// <summary>
        /// SVG markup whose only variable part is ###COLOR1###.
        /// </summary>
        const string svgIcon = @"<svg xmlns='http://www.w3.org/2000/svg' width='43.182' height='58.201' viewBox='0 0 43.182 58.201'>
                                <g id='sgnamappa' transform='translate(0 0)'>
                                        <path id='Polygon_3' data-name='Polygon 3' d='M17.756,0,35.511,24.928H0Z' transform='translate(39.347 58.201) rotate(180)' fill='###COLOR1###'/>
                                        <ellipse id='Ellipse_20' data-name='Ellipse 20' cx='21.591' cy='21.43' rx='21.591' ry='21.43' fill='###COLOR1###'/>
                                        <ellipse id='Ellipse_19' data-name='Ellipse 19' cx='17.612' cy='18.073' rx='17.612' ry='18.073' transform='translate(3.979 3.979)' fill='#33000000'/>
                                </g>
                        </svg>";
    }
}
