// Stand-in for Android.Graphics (+ .Drawables): bitmaps decoded, scaled, drawn and encoded for
// real by SkiaSharp; colours, paints and colour filters as plain values.
using System;
using System.IO;
using Android.Content.Res;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int _argb;

        public Color(int argb) { _argb = argb; }
        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { _argb = Argb(a, r, g, b); }

        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xFF000000));

        public byte A => (byte)(_argb >> 24);
        public byte R => (byte)(_argb >> 16);
        public byte G => (byte)(_argb >> 8);
        public byte B => (byte)_argb;

        public static int Argb(int alpha, int red, int green, int blue) =>
            (Clamp(alpha) << 24) | (Clamp(red) << 16) | (Clamp(green) << 8) | Clamp(blue);

        static int Clamp(int v) => Math.Max(0, Math.Min(255, v));

        internal SKColor ToSK() => new SKColor(unchecked((uint)_argb));

        public override string ToString() => "#" + unchecked((uint)_argb).ToString("X8");
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(SKBitmap bitmap) { SKBitmap = bitmap; }

        // Host hook: the pixels.
        public SKBitmap SKBitmap { get; private set; }

        public int Width => SKBitmap.Width;
        public int Height => SKBitmap.Height;

        /// <summary>
        /// The config is ignored: every bitmap is premultiplied RGBA 8888. Config offers only
        /// Argb8888, unlike Android, which also has formats such as RGB_565 and ALPHA_8.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            var bitmap = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul);
            bitmap.Erase(SKColors.Transparent);
            return new Bitmap(bitmap);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var scaled = src.SKBitmap.Resize(new SKImageInfo(dstWidth, dstHeight, SKColorType.Rgba8888, SKAlphaType.Premul),
                filter ? SKFilterQuality.Medium : SKFilterQuality.None);
            return new Bitmap(scaled);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var image = SKImage.FromBitmap(SKBitmap))
            using (var data = image.Encode(format.Format, quality))
            {
                if (data == null)
                    return false;
                data.SaveTo(stream);
                return true;
            }
        }

        public sealed class Config : Java.Lang.Object
        {
            public static readonly Config Argb8888 = new Config();
            Config() { }
        }

        /// <summary>
        /// Only JPEG and PNG exist here; Android also offers WEBP formats.
        /// </summary>
        public sealed class CompressFormat : Java.Lang.Object
        {
            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);
            public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);

            internal SKEncodedImageFormat Format { get; }
            CompressFormat(SKEncodedImageFormat format) { Format = format; }
        }
    }

    // Decoding returns null for data that isn't an image, as Android does.
    public static class BitmapFactory
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            using (var stream = new MemoryStream(data, offset, length, false))
                return DecodeStream(stream);
        }

        public static Bitmap DecodeStream(Stream stream)
        {
            var bitmap = SKBitmap.Decode(stream);
            return bitmap == null ? null : new Bitmap(bitmap);
        }

        // The resource's file under Resources.ResourceDirectory (null when it is missing).
        public static Bitmap DecodeResource(Resources res, int id)
        {
            // The file is decoded at its own size, whereas Android by default scales a drawable
            // resource to the screen density.
            string file = res.FindFile(id);
            if (file == null)
                return null;
            using (var stream = File.OpenRead(file))
                return DecodeStream(stream);
        }
    }

    [Flags]
    public enum PaintFlags { AntiAlias = 1 }

    public class Paint : Java.Lang.Object
    {
        public Paint() { }
        public Paint(PaintFlags flags) { AntiAlias = (flags & PaintFlags.AntiAlias) != 0; }

        public Color Color { get; set; } = Color.Black;
        public bool AntiAlias { get; set; }

        internal SKPaint ToSK() => new SKPaint { Color = Color.ToSK(), IsAntialias = AntiAlias };
    }

    public class Canvas : Java.Lang.Object
    {
        readonly SKCanvas _canvas;

        public Canvas(Bitmap bitmap)
        {
            _canvas = new SKCanvas(bitmap.SKBitmap);
        }

        public void DrawCircle(float cx, float cy, float radius, Paint paint)
        {
            using (var p = paint.ToSK())
                _canvas.DrawCircle(cx, cy, radius, p);
            _canvas.Flush();
        }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
            using (var p = paint?.ToSK())
                _canvas.DrawBitmap(bitmap.SKBitmap, left, top, p);
            _canvas.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _canvas.Dispose();
        }
    }

    public class ColorFilter : Java.Lang.Object { }

    /// <summary>
    /// Only stores the colour and mode, and nothing here applies the tint to any pixels; Android
    /// applies it when the view draws.
    /// </summary>
    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode) => (Color, Mode) = (color, mode);

        public Color Color { get; }
        public PorterDuff.Mode Mode { get; }
    }

    public static class PorterDuff
    {
        public sealed class Mode : Java.Lang.Object
        {
            public static readonly Mode SrcIn = new Mode("SRC_IN");

            readonly string _name;
            Mode(string name) { _name = name; }
            public override string ToString() => _name;
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; }
    }
}
