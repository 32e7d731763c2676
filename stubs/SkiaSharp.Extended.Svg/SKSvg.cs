// Stand-in for SkiaSharp.Extended.Svg (namespace SkiaSharp.Extended.Svg): loads an SVG document into
// an SKPicture, handing the parsing and drawing on to the Svg.Skia package.
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace SkiaSharp.Extended.Svg
{
    public class SKSvg
    {
        // Colours of eight hex digits, which this library reads as #AARRGGBB (SKColor's order);
        // Svg.Skia does not read them, so they are handed on as rgba().
        static readonly Regex ArgbColor = new Regex(
            @"\b(fill|stroke|stop-color|flood-color|lighting-color|color)(\s*=\s*['""]\s*|\s*:\s*)#([0-9A-Fa-f]{8})(?![0-9A-Fa-f])");

        // Kept so the picture it owns stays alive with this object.
        global::Svg.Skia.SKSvg _svg;

        public SKPicture Picture { get; private set; }

        public SKPicture Load(Stream stream)
        {
            string text;
            using (var reader = new StreamReader(stream, Encoding.UTF8))
                text = reader.ReadToEnd();
            text = ArgbColor.Replace(text, m =>
            {
                uint argb = uint.Parse(m.Groups[3].Value, NumberStyles.HexNumber);
                string alpha = ((argb >> 24) / 255.0).ToString("0.###", CultureInfo.InvariantCulture);
                return $"{m.Groups[1].Value}{m.Groups[2].Value}rgba({(argb >> 16) & 0xFF},{(argb >> 8) & 0xFF},{argb & 0xFF},{alpha})";
            });
            _svg = new global::Svg.Skia.SKSvg();
            Picture = _svg.Load(new MemoryStream(Encoding.UTF8.GetBytes(text)));
            return Picture;
        }
    }
}
