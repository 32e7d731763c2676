namespace Fendenia.Utils
{
    /// <summary>
    /// Platform image scaling (DependencyService).
    /// </summary>
    public interface IImageResizer
    {
        byte[] ResizeImage(byte[] imageData, float width, float height);
        byte[] ResizeImage(byte[] imageData, double ratio);
    }
}
