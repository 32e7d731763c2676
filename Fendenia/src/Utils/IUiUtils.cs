namespace Fendenia.Utils
{
    /// <summary>
    /// Platform UI helpers (DependencyService).
    /// </summary>
    public interface IUiUtils
    {
        void HideKeyboard();
        void SendAppToBackground();
    }
}
