using Fendenia.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(Fendenia.Droid.Utils.BaseUrl))]
namespace Fendenia.Droid.Utils
{
    /// <summary>
    /// The app's Android assets, where style_fendenia.css is.
    /// </summary>
    public class BaseUrl : IBaseUrl
    {
        public string Get()
        {
            return "file:///android_asset/";
        }
    }
}
