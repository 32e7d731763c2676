/*
 * WebView subclass adding no members; only its type differs from WebView.
 */
using Xamarin.Forms;

namespace Fendenia.Renderers
{
    public class ExtraInfoWebView : WebView
    {
        public ExtraInfoWebView()
        {
        }
    }
}
