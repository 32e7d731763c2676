/*
 * Android renderer for InteractiveWebView. Each time a new element attaches, it registers a
 * back-navigation check and configures the native WebView: JavaScript, geolocation, app cache, no
 * HTTP cache, layer type, no mixed content and Safe Browsing. It then installs the page and chrome
 * clients and exposes a bridge object to page JavaScript. Finally it records the element and its
 * token cookie name in public fields that InteractiveWebViewClient reads. When an element is
 * replaced, the bridge is removed and the old element's Cleanup runs before the new one is wired.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Fendenia.Models.Pref;
using Fendenia.Renderers;
using Xamarin.Forms.Platform.Android;
using Environment = System.Environment;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Fendenia.Renderers.InteractiveWebView), typeof(Fendenia.Droid.Renderers.InteractiveWebViewRenderer))]
namespace Fendenia.Droid.Renderers
{
    public class InteractiveWebViewRenderer : WebViewRenderer
    {
        private Context ctx;

        private const string js_bridge_name = "AndroidBridge";

        /// <summary>
        /// Public so the web view client can reach the Forms element; null until the first element
        /// attaches.
        /// </summary>
        public InteractiveWebView interactive_webview;

        /// <summary>
        /// Overwritten from the element on attach and again by the client after each page finishes.
        /// </summary>
        public string token_cookie_name = "";

        public InteractiveWebViewRenderer(Context context) : base(context)
        {
            ctx = context;
        }

        public Context GetContext()
        {
            return ctx;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            // Detaches the previous element: its bridge name is unregistered and its Cleanup is
            // called.
            if (e.OldElement != null)
            {
                //WebView IJavascriptInterface removal
                Control.RemoveJavascriptInterface(js_bridge_name);
                ((InteractiveWebView)e.OldElement).Cleanup();
            }

            if (e.NewElement != null)
            {
                try
                {
                    ((InteractiveWebView)Element).setCanGoBackFunc(() =>
                    {
                        return Control.CanGoBack();
                    });
                }
                catch
                {

                }

                var webSettings = Control.Settings;

                webSettings.JavaScriptEnabled = true;
                webSettings.JavaScriptCanOpenWindowsAutomatically = true;
                webSettings.SetGeolocationEnabled(true);
                webSettings.SetAppCacheEnabled(true);
                webSettings.CacheMode = CacheModes.NoCache;

                // Below API 19 the view uses a software layer; newer versions use a hardware
                // layer.
                if ((int)Build.VERSION.SdkInt < 19)
                {
                    Control.SetLayerType(LayerType.Software, null);
                }
                else
                {
                    Control.SetLayerType(LayerType.Hardware, null);
                }


                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    // NeverAllow blocks insecure subresources on secure pages; the setting exists
                    // from API 21.
                    webSettings.MixedContentMode = MixedContentHandling.NeverAllow;
                }

                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    webSettings.SafeBrowsingEnabled = true;
                }


                Control.SetWebViewClient(new InteractiveWebViewClient(this));

                //To handle JS events
                Control.SetWebChromeClient(new InteractiveWebChromeClient());

                // The object becomes visible to page JavaScript under the global name
                // "AndroidBridge".
                Control.AddJavascriptInterface(new InteractiveWebViewBridge(this), js_bridge_name);

                // Assigned after the client is installed; the client null-checks this field for
                // pages that finish before then.
                interactive_webview = (InteractiveWebView)e.NewElement;
                token_cookie_name = interactive_webview.GetTokenCookieName();
            }
        }
    }
}
