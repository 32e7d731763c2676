// Stand-in for SkiaSharp.Views.Forms (namespace SkiaSharp.Views.Forms): a Forms view whose content
// is painted with SkiaSharp by a PaintSurface handler. There is no platform surface here: the phone
// host calls PaintToImage with a size, which paints onto a real SKSurface and returns the picture.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        // Size in pixels of the last painted surface.
        public SKSize CanvasSize { get; private set; }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        // Host hook: paints the view onto a new surface of the given pixel size, as the platform
        // view does when it draws, and returns what was painted.
        public SKImage PaintToImage(int width, int height)
        {
            var info = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            using (var surface = SKSurface.Create(info))
            {
                CanvasSize = new SKSize(width, height);
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
                return surface.Snapshot();
            }
        }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color)
        {
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}
