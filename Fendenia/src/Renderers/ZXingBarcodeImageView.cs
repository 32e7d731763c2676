/*
 * Turns a text value into a barcode image entirely in shared code. ZXing.Net encodes the value
 * into raw BGRA pixels, SkiaSharp wraps them in a bitmap and encodes it as PNG, and the PNG bytes
 * become the Image's Source. A change to any of the three bindable properties calls Regenerate, so
 * setting format, options and value one after another can encode several times. An empty value
 * only clears the image, and encoding errors are logged and leave it empty.
 */
using System;
using System.IO;
using SkiaSharp;
using Xamarin.Forms;
using ZXing;
using ZXing.Common;

namespace Fendenia.Renderers
{
    /// <summary>
    /// Image of a barcode: BarcodeValue encoded as BarcodeFormat with ZXing.Net, drawn as a PNG.
    /// The image is rebuilt whenever one of the three properties changes.
    /// </summary>
    public class ZXingBarcodeImageView : Image
    {
        private const string TAG = "ZXingBarcodeImageView";

        /// <summary>
        /// Defaults to QR_CODE when no format is set.
        /// </summary>
        public static readonly BindableProperty BarcodeFormatProperty = BindableProperty.Create(
            nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(ZXingBarcodeImageView), BarcodeFormat.QR_CODE,
            propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Regenerate());

        public static readonly BindableProperty BarcodeValueProperty = BindableProperty.Create(
            nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView), null,
            propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Regenerate());

        /// <summary>
        /// Null by default. Regenerate then uses a 300 by 150 canvas.
        /// </summary>
        public static readonly BindableProperty BarcodeOptionsProperty = BindableProperty.Create(
            nameof(BarcodeOptions), typeof(EncodingOptions), typeof(ZXingBarcodeImageView), null,
            propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Regenerate());

        public BarcodeFormat BarcodeFormat
        {
            get { return (BarcodeFormat)GetValue(BarcodeFormatProperty); }
            set { SetValue(BarcodeFormatProperty, value); }
        }

        public string BarcodeValue
        {
            get { return (string)GetValue(BarcodeValueProperty); }
            set { SetValue(BarcodeValueProperty, value); }
        }

        public EncodingOptions BarcodeOptions
        {
            get { return (EncodingOptions)GetValue(BarcodeOptionsProperty); }
            set { SetValue(BarcodeOptionsProperty, value); }
        }

        /// <summary>
        /// The last encoded image as PNG bytes; null when there is nothing to draw.
        /// </summary>
        public byte[] BarcodePng { get; private set; }

        /// <summary>
        /// Clears BarcodePng and Source first, so an empty value or a failure never leaves the
        /// previous barcode on screen.
        /// </summary>
        private void Regenerate()
        {
            BarcodePng = null;
            Source = null;
            if (string.IsNullOrEmpty(BarcodeValue))
                return;
            try
            {
                var writer = new BarcodeWriterPixelData
                {
                    Format = BarcodeFormat,
                    Options = BarcodeOptions ?? new EncodingOptions { Width = 300, Height = 150 }
                };
                var pixels = writer.Write(BarcodeValue);
                // Bgra8888 matches ZXing's four bytes per pixel. RowBytes is therefore width times
                // 4, for example 1200 bytes for the default 300-pixel width.
                var info = new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
                using (var bitmap = new SKBitmap())
                {
                    // The managed array is pinned so the garbage collector cannot move it while
                    // Skia reads from its address. InstallPixels uses the buffer in place and does
                    // not copy it.
                    var handle = System.Runtime.InteropServices.GCHandle.Alloc(pixels.Pixels, System.Runtime.InteropServices.GCHandleType.Pinned);
                    try
                    {
                        bitmap.InstallPixels(info, handle.AddrOfPinnedObject(), info.RowBytes);
                        // Encoding happens inside the try block, because the bitmap points into
                        // the pinned array and that memory may move once the handle is freed.
                        using (var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100))
                        {
                            BarcodePng = data.ToArray();
                        }
                    }
                    finally
                    {
                        // Freed in finally, so the array is unpinned even when installing or
                        // encoding throws.
                        handle.Free();
                    }
                }
                // The bytes are copied to a local so the stream factory keeps them even if a later
                // Regenerate sets BarcodePng to null. Each call of the factory returns a fresh
                // MemoryStream over the same array.
                byte[] png = BarcodePng;
                Source = ImageSource.FromStream(() => new MemoryStream(png));
            }
            catch (Exception ex)
            {
                Utils.Logger.Log(Utils.Logger.LogSeverity.ERROR, TAG, "Regenerate", ex.ToString());
            }
        }
    }
}
