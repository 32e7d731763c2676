using System.Collections.Generic;
using Android.Webkit;
using Fendenia.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(Fendenia.Droid.Utils.PlatformUtils))]
namespace Fendenia.Droid.Utils
{
    /// <summary>
    /// Hands the cookies to the web views' cookie store, for their domain and path.
    /// </summary>
    public class PlatformUtils : IPlatformUtils
    {
        public void SetCookies(List<SimpleCookie> cookies)
        {
            var cookieManager = CookieManager.Instance;

            foreach (var cookie in cookies)
            {
                var value = cookie.name + "=" + cookie.value + "; Path=" + cookie.path + "; Domain=" + cookie.domain;
                cookieManager.SetCookie(cookie.domain, value);
            }

            cookieManager.Flush();
        }
    }
}
