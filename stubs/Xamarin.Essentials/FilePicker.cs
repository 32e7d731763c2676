// Stand-in for Xamarin.Essentials FilePicker: the "picked" file is the one the phone host
// was given (FilePicker.HostNextFile).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FilePicker
    {
        private static string hostNextFile;

        // Host hook: path of the file the user picks next; used once. null = the user cancels.
        public static string HostNextFile
        {
            get => Volatile.Read(ref hostNextFile);
            set => Volatile.Write(ref hostNextFile, value);
        }

        public static Task<FileResult> PickAsync(PickOptions options = null)
        {
            string path = Interlocked.Exchange(ref hostNextFile, null);
            if (path == null) return Task.FromResult<FileResult>(null);

            // Android's picker only offers files of the asked MIME types.
            var types = options?.FileTypes?.Value;
            if (types != null && types.Any())
            {
                string mime = MimeOf(path);
                bool ok = types.Any(t => t == "*/*" || t == mime
                    || (t.EndsWith("/*") && mime.StartsWith(t.Substring(0, t.Length - 1))));
                if (!ok)
                {
                    Console.WriteLine("[filepicker] " + path + " is " + mime + ", not one of: " + string.Join(", ", types));
                    return Task.FromResult<FileResult>(null);
                }
            }
            return Task.FromResult(new FileResult(Path.GetFullPath(path)));
        }

        private static string MimeOf(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".pdf": return "application/pdf";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".txt": return "text/plain";
                default: return "application/octet-stream";
            }
        }
    }

    public class PickOptions
    {
        public FilePickerFileType FileTypes { get; set; }
    }

    /// <summary>
    /// When the dictionary has no Android entry, Value here gives null and PickAsync then filters
    /// nothing, whereas the library's FilePickerFileType throws PlatformNotSupportedException for a
    /// platform it has no entry for.
    /// </summary>
    public class FilePickerFileType
    {
        private readonly IDictionary<DevicePlatform, IEnumerable<string>> fileTypes;

        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes)
        {
            this.fileTypes = fileTypes;
        }

        // The entry for this device (Android).
        public IEnumerable<string> Value =>
            fileTypes != null && fileTypes.TryGetValue(DevicePlatform.Android, out var types) ? types : null;
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; set; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string name;

        private DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => name == other.name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name == null ? 0 : name.GetHashCode();

        public override string ToString() => name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }
}
