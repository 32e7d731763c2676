/*
 * WebViewClient for the info pages that passes link navigation to other activities, each started
 * from the application context with NewTask. Links in the app's own scheme go to a custom
 * navigation action, mailto opens a mail composer, tel opens the dialer and http(s) opens a
 * browser. Any other URL loads in the same view. The page lifecycle overrides only call the base
 * class.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Webkit;
using Fendenia.Utils;
using Xamarin.Forms;
using Environment = System.Environment;

namespace Fendenia.Droid.Renderers
{
    public class InfoPagesWebViewClient : WebViewClient
    {
        private const string TAG = "InfoPagesWebViewClient";
        private Xamarin.Forms.WebView webView;

        public InfoPagesWebViewClient(Xamarin.Forms.WebView webView)
        {
            this.webView = webView;
        }

        [Obsolete]
        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
        {
            // A custom-scheme link becomes an intent carrying the app's navigation action, with
            // the full URL as data, so whichever activity filters on that action decides where to
            // go.
            if (url.StartsWith("fendenia:", System.StringComparison.OrdinalIgnoreCase))
            {
                Intent intent_oggetto = new Intent("it.qualetor.fendenia.nav", Android.Net.Uri.Parse(url));
                intent_oggetto.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent_oggetto);
                return true;
            }
            else if (url.StartsWith("mailto:", System.StringComparison.OrdinalIgnoreCase))
            {
                // MailTo.Parse extracts To, Subject, Body and Cc, which NewEmailIntent places into
                // a send intent.
                MailTo mailTo = MailTo.Parse(url);

                Intent emailIntent = NewEmailIntent(mailTo.To, mailTo.Subject, mailTo.Body, mailTo.Cc);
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

            // Only schemes matched by none of the branches above are loaded in place.
            view.LoadUrl(url);
            return false;
        }

        public override void OnPageStarted(Android.Webkit.WebView view, string url, Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
        }

        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);
        }

        public override void OnReceivedError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
        {
            base.OnReceivedError(view, request, error);
        }

        /// <summary>
        /// EXTRA_EMAIL expects an array, so the single To address is wrapped; the "message/rfc822"
        /// type marks the intent as an email message.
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
