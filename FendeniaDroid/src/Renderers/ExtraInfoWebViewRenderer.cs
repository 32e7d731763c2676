/*
 * Android renderer for ExtraInfoWebView, together with the WebViewClient it installs. On the first
 * attach, the renderer enables JavaScript, turns caching off, clears history and cache, disables
 * Safe Browsing on API 26 and later, and hands the Forms element to a new client. The client sends
 * mailto, tel and http(s) links to external apps through activity intents rather than loading them
 * inline. It logs view heights when a page starts, when it finishes and when an error occurs. One
 * second after each page finishes, it sets the Forms element's HeightRequest to the page height so
 * the view grows to fit its content.
 */
using Android.Net;
using Android.OS;
using Android.Webkit;
using Fendenia.Renderers;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using System;
using System.Threading.Tasks;
using Fendenia.Utils;
using Environment = System.Environment;
using static Fendenia.Utils.Logger;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Fendenia.Renderers.ExtraInfoWebView), typeof(Fendenia.Droid.Renderers.ExtraInfoWebViewRenderer))]
namespace Fendenia.Droid.Renderers
{
    public class ExtraInfoWebViewRenderer : WebViewRenderer
    {
        private ExtraInfoWebView webViewExtended;
        private Android.Webkit.WebView webView;

        public ExtraInfoWebViewRenderer(Android.Content.Context context) : base(context)
        { }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            // The cast yields null for any element that is not an ExtraInfoWebView; the client
            // checks for null and then skips its height update.
            webViewExtended = e.NewElement as ExtraInfoWebView;
            webView = Control;

            // Settings and the client are applied only on the first attach, when there is no
            // previous element; the client keeps the element it receives here.
            if (e.OldElement == null)
            {
                // SafeBrowsingEnabled exists only from API 26 (Oreo), hence the version check.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    webView.Settings.SafeBrowsingEnabled = false;
                }

                webView.Settings.JavaScriptEnabled = true;
                webView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
                webView.Settings.AllowUniversalAccessFromFileURLs = true;
                // No caching, plus clearing the cache and history, makes every load fetch fresh
                // content and leaves no back stack from earlier use of this view.
                webView.Settings.CacheMode = CacheModes.NoCache;
                webView.ClearHistory();
                webView.ClearCache(true);
                webView.SetWebViewClient(new WebViewFendeniaClientEmbedded(webViewExtended));                
            }

        }
    }

    public class WebViewFendeniaClientEmbedded : WebViewClient
    {
        private const string TAG = "WebViewFendeniaClientEmbedded";
        private Xamarin.Forms.WebView webView;

        public WebViewFendeniaClientEmbedded(Xamarin.Forms.WebView webView)
        {
            this.webView = webView;
        }

        [Obsolete]
        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
        {
            // Returning true tells the WebView the URL was handled elsewhere; only schemes matched
            // by none of the branches below reach LoadUrl in this view.
            if (url.StartsWith("mailto:", System.StringComparison.OrdinalIgnoreCase))
            {
                // MailTo.Parse splits the mailto URL into To, Subject, Body and Cc, which
                // NewEmailIntent turns into extras on a send intent.
                MailTo mailTo = MailTo.Parse(url);

                Intent emailIntent = NewEmailIntent(mailTo.To, mailTo.Subject, mailTo.Body, mailTo.Cc);
                // NewTask is required because the activity is started from the application context
                // rather than from an activity.
                emailIntent.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(emailIntent);
                return true;
            }
            else if (url.StartsWith("tel:", System.StringComparison.OrdinalIgnoreCase))
            {
                Intent intent = new Intent(Intent.ActionDial, Android.Net.Uri.Parse(url));
                intent.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
                return true;
            }
            else if (url.StartsWith("http", System.StringComparison.OrdinalIgnoreCase))
            {
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                intent.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
                return true;
            }

            view.LoadUrl(url);
            return false;
        }

        public override void OnPageStarted(Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            // The ERROR severity is used for this informational log; it records the view, measured
            // and content heights at the start of a load.
            Logger.Log(LogSeverity.ERROR, TAG, "OnPageStarted", "view height - " + Environment.NewLine + " height          : " + view.Height.ToString() + Environment.NewLine + " measured height : " + view.MeasuredHeight.ToString() + Environment.NewLine + " content height  : " + view.ContentHeight.ToString());
        }

        /// <summary>
        /// Because this method is async void, nothing it raises after the await reaches the caller,
        /// so the try/catch below is the only place such failures are handled.
        /// </summary>
        public override async void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);
            Logger.Log(LogSeverity.ERROR, TAG, "OnPageFinished", "view height - " + Environment.NewLine + " height          : " + view.Height.ToString() + Environment.NewLine + " measured height : " + view.MeasuredHeight.ToString() + Environment.NewLine + " content height  : " + view.ContentHeight.ToString());

            try
            {
                // The delay gives the page time to lay out before heights are read. For example, a
                // ContentHeight of 850 sets HeightRequest to 850, while a ContentHeight of 0 falls
                // back to the view's MeasuredHeight.
                await Task.Delay(1000);

                if (webView != null)
                {
                    if (view.ContentHeight != 0)
                        webView.HeightRequest = view.ContentHeight;
                    else
                        webView.HeightRequest = view.MeasuredHeight;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogSeverity.ERROR, TAG, "OnPageFinished", ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
            }
        }

        public override void OnReceivedError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
        {
            base.OnReceivedError(view, request, error);
            Logger.Log(LogSeverity.ERROR, TAG, "OnReceivedError", "data - " + Environment.NewLine + " request : " + request.ToString() + " error   : " + error.ToString());
        }

        /// <summary>
        /// Builds an ACTION_SEND intent typed "message/rfc822"; the single address is wrapped in an
        /// array because EXTRA_EMAIL takes a string array, while Cc is stored as a plain string.
        /// </summary>
        private Intent NewEmailIntent(string address, string subject, string body, string cc)
        {
            Intent intent = new Intent(Intent.ActionSend);
            intent.PutExtra(Intent.ExtraEmail, new string[] { address });
            intent.PutExtra(Intent.ExtraText, body);
            intent.PutExtra(Intent.ExtraSubject, subject);
            intent.PutExtra(Intent.ExtraCc, cc);
            intent.SetType("message/rfc822");
            return intent;
        }
    }
}
