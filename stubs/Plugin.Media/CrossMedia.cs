// Stand-in for Xam.Plugin.Media (CrossMedia): camera and gallery return the photo file the
// phone host was given (CrossMedia.HostNextPhoto), scaled down as the options ask.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using SkiaSharp;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        private static string hostNextPhoto;

        // Host hook: path of the photo the camera takes / the user picks next; used once.
        // null = the user cancels.
        public static string HostNextPhoto
        {
            get => Volatile.Read(ref hostNextPhoto);
            set => Volatile.Write(ref hostNextPhoto, value);
        }

        public static IMedia Current { get; } = new MediaImplementation();

        internal static string TakeHostPhoto() => Interlocked.Exchange(ref hostNextPhoto, null);
    }

    internal class MediaImplementation : IMedia
    {
        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            return Task.FromResult(Deliver(options.PhotoSize, options.MaxWidthHeight, options.CompressionQuality));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default)
        {
            options = options ?? new PickMediaOptions();
            return Task.FromResult(Deliver(options.PhotoSize, options.MaxWidthHeight, options.CompressionQuality));
        }

        // Copies the host's photo into a new file (as the camera/gallery would), resized when asked.
        private static MediaFile Deliver(PhotoSize size, int? maxWidthHeight, int quality)
        {
            string source = CrossMedia.TakeHostPhoto();
            if (source == null) return null;

            byte[] bytes = File.ReadAllBytes(source);
            string ext = Path.GetExtension(source);
            if (size == PhotoSize.MaxWidthHeight && maxWidthHeight.HasValue)
            {
                byte[] scaled = ScaleDown(bytes, maxWidthHeight.Value, quality);
                if (scaled != null)
                {
                    bytes = scaled;
                    ext = ".jpg";
                }
            }

            string dir = Path.Combine(Path.GetTempPath(), "fendenia-media");
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ext);
            File.WriteAllBytes(path, bytes);
            return new MediaFile(path, () => File.OpenRead(path));
        }

        // JPEG of the image with its longer side cut to max; null when it is already small enough
        // or is not an image Skia can read (the bytes then go out unchanged).
        private static byte[] ScaleDown(byte[] bytes, int max, int quality)
        {
            using (var encoded = SKData.CreateCopy(bytes))
            using (var codec = SKCodec.Create(encoded))
            {
                if (codec == null) return null;
                int longer = Math.Max(codec.Info.Width, codec.Info.Height);
                if (longer <= max) return null;

                double scale = (double)max / longer;
                var info = new SKImageInfo(
                    Math.Max(1, (int)Math.Round(codec.Info.Width * scale)),
                    Math.Max(1, (int)Math.Round(codec.Info.Height * scale)));
                using (var bitmap = SKBitmap.Decode(codec))
                using (var resized = bitmap.Resize(info, SKFilterQuality.High))
                using (var image = SKImage.FromBitmap(resized))
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, Math.Max(0, Math.Min(100, quality))))
                {
                    return data.ToArray();
                }
            }
        }
    }
}
