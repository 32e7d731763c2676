using System.Globalization;
using System.Threading;
using Fendenia.Utils.Localization;

[assembly: Xamarin.Forms.Dependency(typeof(Fendenia.Droid.Utils.Localize))]
namespace Fendenia.Droid.Utils
{
    /// <summary>
    /// Makes the chosen language the culture of this thread and of every thread started later.
    /// </summary>
    public class Localize : ILocalize
    {
        public void SetLocale(CultureInfo ci, string lang)
        {
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
