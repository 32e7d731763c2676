using System.Threading.Tasks;

namespace Fendenia.Utils
{
    /// <summary>
    /// Picks an image from the platform gallery (DependencyService).
    /// </summary>
    public interface IPhotoPickerService
    {
        Task<byte[]> GetImageStreamAsync();
    }
}
