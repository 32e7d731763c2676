using Android.Webkit;

namespace Fendenia.Droid.Renderers
{
    /// <summary>
    /// Chrome client of the interactive web view: with one set, the page's JavaScript dialogs
    /// (alert, confirm) are shown by the web view.
    /// </summary>
    public class InteractiveWebChromeClient : WebChromeClient
    {
    }
}
