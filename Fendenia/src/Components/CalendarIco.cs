/*
 * Draws a fixed SVG icon on a SkiaSharp canvas, with the fill of one shape taken from the bindable
 * FillColor. The constructor makes an SKCanvasView the view's only content and sends its
 * PaintSurface event to OnPaintSample. On every paint, OnPaintSample puts the colour into the SVG
 * text, parses it with SKSvg and draws the resulting picture scaled by the device density.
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
    public class CalendarIco : ContentView
    {
        /// <summary>
        /// Bindable, so the colour can be set from XAML or bound; OnPaintSample reads the current
        /// value each time the canvas paints.
        /// </summary>
        public static readonly BindableProperty FillColorProperty =
            BindableProperty.Create("FillColor", typeof(Xamarin.Forms.Color), typeof(CalendarIco));
        public Xamarin.Forms.Color FillColor
        {
            get => (Xamarin.Forms.Color)GetValue(FillColorProperty); 
            set => SetValue(FillColorProperty, value);
        }

        public CalendarIco()
        {
            SKCanvasView canvasView = new SKCanvasView();
            Content = canvasView;
            canvasView.PaintSurface += (sender, e) =>
            {
                OnPaintSample(sender, e);
            };
        }

        #region OnPaintSample
        /// <summary>
        /// The picture is rebuilt from the SVG text on every paint, so it always uses whatever
        /// FillColor holds at paint time.
        /// </summary>
        void OnPaintSample(object sender, SKPaintSurfaceEventArgs e)
        {
            // ToHex turns FillColor into a hex colour string that replaces every occurrence of the
            // placeholder; here the placeholder occurs once, as the fill of the element with id
            // Rectangle_141.
            string svgString = svgIcon.Replace("###COLOR1###", FillColor.ToHex());
            var bytes = Encoding.UTF8.GetBytes(svgString);
            var stream = new MemoryStream(bytes);
            var svg = new SKSvg();
            svg.Load(stream);
            var surface = e.Surface;
            var canvas = surface.Canvas;
            // The SVG is laid out in its own 46 by 50.6 units, and scaling by the density turns
            // those units into surface pixels; for example, density 2 draws the icon at about 92
            // by 101 pixels.
            float density = (float)ScreenUtils.DeviceDensity;
            using (var paint = new SKPaint())
            {
                canvas.Scale(density);
                // Clearing to transparent before drawing wipes what the surface held, so the
                // view's background shows around the rounded corners.
                canvas.Clear(Xamarin.Forms.Color.Transparent.ToSKColor());
                canvas.DrawPicture(svg.Picture, paint);
            }
        }
        #endregion OnPaintSample

        /// <summary>
        /// SVG markup in which ###COLOR1### is the only variable part; every other fill and stroke
        /// is fixed.
        /// </summary>
        const string svgIcon = @"<svg id='Calendario_big' xmlns='http://www.w3.org/2000/svg' width='46' height='50.6' viewBox='0 0 46 50.6'>
                                <g id='Rectangle_146' data-name='Rectangle 146' transform='translate(1 5.999)' fill='#fff' stroke='#ddd' stroke-width='1'>
                                        <rect width='45' height='44.601' rx='10' stroke='none'/>
                                        <rect x='0.5' y='0.5' width='44' height='43.601' rx='9.5' fill='none'/>
                                </g>
                                <g id='Rectangle_145' data-name='Rectangle 145' transform='translate(1 5.999)' fill='#fff' stroke='#ddd' stroke-width='1'>
                                        <rect width='43.001' height='42.602' rx='10' stroke='none'/>
                                        <rect x='0.5' y='0.5' width='42.001' height='41.602' rx='9.5' fill='none'/>
                                </g>
                                <rect id='Rectangle_141' data-name='Rectangle 141' width='42.001' height='41.602' rx='10' transform='translate(0 4.999)' fill='###COLOR1###'/>
                                <path id='Rectangle_142' data-name='Rectangle 142' d='M8,0H34a8,8,0,0,1,8,8V8a0,0,0,0,1,0,0H0A0,0,0,0,1,0,8V8A8,8,0,0,1,8,0Z' transform='translate(0 4.999)' fill='#363232'/>
                                <rect id='Rectangle_143' data-name='Rectangle 143' width='3.999' height='8.998' rx='1' transform='translate(9.131)' fill='#bfbfbf'/>
                                <rect id='Rectangle_144' data-name='Rectangle 144' width='3.999' height='8.998' rx='1' transform='translate(30.131)' fill='#bfbfbf'/>
                        </svg>";
    }
}
