using System;
using System.IO;
using Android.Graphics;
using Fendenia.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(Fendenia.Droid.Utils.ImageResizer))]
namespace Fendenia.Droid.Utils
{
    /// <summary>
    /// Image scaling through Android bitmaps. ResizeImage keeps PNG (marker icons keep their
    /// transparency); ResizeImageToJpg is for photos.
    /// </summary>
    public class ImageResizer : IImageResizer
    {
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            var original = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            var resized = Bitmap.CreateScaledBitmap(original, (int)width, (int)height, true);

            return Encode(resized, Bitmap.CompressFormat.Png, 100);
        }

        public byte[] ResizeImage(byte[] imageData, double ratio)
        {
            var original = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

            return Encode(Scale(original, ratio), Bitmap.CompressFormat.Png, 100);
        }

        /// <summary>
        /// Scales the image down to fit maxWidth x maxHeight (keeping its proportions, never
        /// enlarging it) and encodes it as JPEG at the given quality. Null when the stream holds
        /// no image.
        /// </summary>
        public byte[] ResizeImageToJpg(Stream input, int maxWidth, int maxHeight, int quality)
        {
            var original = BitmapFactory.DecodeStream(input);
            if (original == null)
                return null;

            double ratio = Math.Min(1.0, Math.Min((double)maxWidth / original.Width, (double)maxHeight / original.Height));
            var resized = ratio < 1.0 ? Scale(original, ratio) : original;

            return Encode(resized, Bitmap.CompressFormat.Jpeg, quality);
        }

        private static Bitmap Scale(Bitmap original, double ratio)
        {
            int width = Math.Max(1, (int)Math.Round(original.Width * ratio));
            int height = Math.Max(1, (int)Math.Round(original.Height * ratio));
            return Bitmap.CreateScaledBitmap(original, width, height, true);
        }

        private static byte[] Encode(Bitmap bitmap, Bitmap.CompressFormat format, int quality)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Compress(format, quality, stream);
                return stream.ToArray();
            }
        }
    }
}
