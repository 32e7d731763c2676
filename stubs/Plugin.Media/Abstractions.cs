// Stand-in for Xam.Plugin.Media's abstractions (namespace Plugin.Media.Abstractions): the media
// interface, options, enums and MediaFile the app uses.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();

        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        // null when the user cancels.
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default);

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default);
    }

    public enum PhotoSize
    {
        Full = 3,
        MaxWidthHeight = 5
    }

    public enum CameraDevice
    {
        Rear = 0
    }

    public class StoreCameraMediaOptions
    {
        public CameraDevice DefaultCamera { get; set; } = CameraDevice.Rear;

        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

        // 0-100, for the JPEG written when the photo is resized.
        public int CompressionQuality { get; set; } = 100;

        // Longest side in pixels, used with PhotoSize.MaxWidthHeight.
        public int? MaxWidthHeight { get; set; }

        public bool SaveMetaData { get; set; } = true;
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

        public int CompressionQuality { get; set; } = 100;

        public int? MaxWidthHeight { get; set; }

        public bool SaveMetaData { get; set; } = true;
    }

    public sealed class MediaFile : IDisposable
    {
        private readonly Func<Stream> streamGetter;
        private bool isDisposed;

        public MediaFile(string path, Func<Stream> streamGetter)
        {
            Path = path;
            this.streamGetter = streamGetter;
        }

        public string Path { get; }

        // A new stream on the file each call.
        public Stream GetStream()
        {
            if (isDisposed) throw new ObjectDisposedException(nameof(MediaFile));
            return streamGetter();
        }

        public void Dispose()
        {
            isDisposed = true;
        }
    }
}
