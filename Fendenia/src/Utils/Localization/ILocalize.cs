using System.Globalization;

namespace Fendenia.Utils.Localization
{
    /// <summary>
    /// Sets the platform locale for locale-aware formatting (DependencyService).
    /// </summary>
    public interface ILocalize
    {
        void SetLocale(CultureInfo ci, string lang);
    }
}
