using System.Collections.Generic;

namespace Fendenia.Utils
{
    /// <summary>
    /// Platform helpers for the web views (DependencyService).
    /// </summary>
    public interface IPlatformUtils
    {
        void SetCookies(List<SimpleCookie> cookies);
    }
}
