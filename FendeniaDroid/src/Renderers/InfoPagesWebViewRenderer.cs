/*
 * Android renderer for InfoPagesWebView. On the first attach it enables JavaScript, disables
 * caching, clears history and cache, and turns Safe Browsing off on API 26 and later. It then
 * installs an InfoPagesWebViewClient, so link taps leave the view for other apps.
 */
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Webkit;
using Fendenia.Renderers;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Fendenia.Renderers.InfoPagesWebView), typeof(Fendenia.Droid.Renderers.InfoPagesWebViewRenderer))]
namespace Fendenia.Droid.Renderers
{
    public class InfoPagesWebViewRenderer : WebViewRenderer
    {
        private InfoPagesWebView webViewExtended;
        private Android.Webkit.WebView webView;

        public InfoPagesWebViewRenderer(Android.Content.Context context) : base(context)
        { }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            webViewExtended = e.NewElement as InfoPagesWebView;
            webView = Control;

            // Configuration runs only when there was no previous element, and the client is built
            // around the element present at that moment.
            if (e.OldElement == null)
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    // SafeBrowsingEnabled is only available from API 26.
                    webView.Settings.SafeBrowsingEnabled = false;
                }

                webView.Settings.JavaScriptEnabled = true;
                webView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
                webView.Settings.AllowUniversalAccessFromFileURLs = true;
                webView.Settings.CacheMode = CacheModes.NoCache;
                webView.ClearHistory();
                webView.ClearCache(true);
                webView.SetWebViewClient(new InfoPagesWebViewClient(webViewExtended));
            }
        }
    }
}
