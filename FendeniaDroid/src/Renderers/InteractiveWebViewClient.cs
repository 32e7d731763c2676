/*
 * WebViewClient used by InteractiveWebViewRenderer. It tells the Forms InteractiveWebView when to
 * show its loader (on page start) and hide it (on page finish). After every finished page, it
 * reads the cookies for that URL, finds the one named as the token cookie, and pushes its value to
 * the element, or null when the cookie is absent. It also sends the app's custom scheme, mailto
 * and tel links to other activities, while every other URL loads in the view. It works through the
 * renderer's public fields token_cookie_name and interactive_webview, which it null-checks.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Webkit;
using Fendenia.Models.Pref;
using Fendenia.Renderers;
using Fendenia.Utils;
using Xamarin.Forms;
using static Fendenia.Utils.Logger;

namespace Fendenia.Droid.Renderers
{
    public class InteractiveWebViewClient : WebViewClient
    {
        private const string TAG = "InteractiveWebViewClient";
        /// <summary>
        /// Splits the CookieManager string into its individual name/value pairs.
        /// </summary>
        private static char[] colon_sep = new char[] { ';' };
        /// <summary>
        /// Splits one pair into a name and a value.
        /// </summary>
        private static char[] equal_sep = new char[] { '=' };

        private InteractiveWebViewRenderer webview;

        public InteractiveWebViewClient(InteractiveWebViewRenderer webView)
        {
            webview = webView;
        }

        public override void OnPageStarted(Android.Webkit.WebView view, string url, Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            // Shows the loader; the matching hide call in OnPageFinished runs after the cookie
            // check, even when that check throws.
            InvokeLoaderAction(true);
        }

        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);

            try
            {
                var cookie_manager = CookieManager.Instance;

                if (cookie_manager != null)
                {
                    // Flush writes the in-memory cookie store to persistent storage before the
                    // cookies are read back.
                    cookie_manager.Flush();
                    var found = false;

                    // The page may have been given its token cookie name after the renderer was created.
                    webview.token_cookie_name = webview.interactive_webview?.GetTokenCookieName();
                    // GetCookie returns every cookie for the URL as a single "a=1; b=2" string, or
                    // nothing when there are none.
                    string cookies = cookie_manager.GetCookie(url);

                    if (!string.IsNullOrWhiteSpace(cookies))
                    {
                        foreach (var cookie in cookies.Split(colon_sep, StringSplitOptions.RemoveEmptyEntries))
                        {
                            // A limit of 2 splits only at the first '=', so values that contain
                            // '=' stay whole: "tok=ab==" gives name "tok" and value "ab==", while
                            // a bare "tok" gives a name with a null value.
                            string[] temp = cookie.Split(equal_sep, 2, StringSplitOptions.RemoveEmptyEntries);

                            if (temp.Length == 0)
                                continue;

                            var name = temp[0].Trim();
                            string value = null;

                            if (temp.Length > 1)
                                value = temp[1].Trim();

                            // The match is exact and case-sensitive after trimming, and a null
                            // token name never matches; if several pairs share the name, each is
                            // pushed and the last one wins.
                            if (webview.token_cookie_name != null && webview.token_cookie_name == name)
                            {
                                found = true;
                                if (webview.interactive_webview != null)
                                {
                                    webview.interactive_webview.SetTokenCookieValue(value);
                                    webview.interactive_webview.InvokeUpdateTokenValueAction(value);
                                }
                            }
                        }
                    }

                    // When no pair matched, or there were no cookies at all, the element is told
                    // the token is gone by passing null to both calls.
                    if (!found && webview.interactive_webview != null)
                    {
                        webview.interactive_webview.SetTokenCookieValue(null);
                        webview.interactive_webview.InvokeUpdateTokenValueAction(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogSeverity.ERROR, TAG, "OnPageFinished", ex.ToString());
            }


            // Placed after the try, so the loader is hidden even when cookie handling fails.
            InvokeLoaderAction(false);
        }

        /// <summary>
        /// Unlike the other clients here, http(s) links are not intercepted; they fall through to
        /// the final return.
        /// </summary>
        [Obsolete]
        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
        {
            if (url.StartsWith("fendenia:", System.StringComparison.OrdinalIgnoreCase))
            {
                Intent intent_oggetto = new Intent("it.qualetor.fendenia.nav", Android.Net.Uri.Parse(url));
                intent_oggetto.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent_oggetto);
                return true;
            }
            else if (url.StartsWith("mailto:", System.StringComparison.OrdinalIgnoreCase))
            {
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

            // False lets the WebView load the URL itself.
            return false;
        }

        /// <summary>
        /// Any failure, such as a null or non-InteractiveWebView Element, is swallowed so a loader
        /// update can never break a page callback.
        /// </summary>
        private void InvokeLoaderAction(bool show)
        {
            try
            {
                if (webview != null)
                {
                    ((InteractiveWebView)webview.Element).InvokeLoaderAction(show);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Wraps the single address in an array for EXTRA_EMAIL and types the intent
        /// "message/rfc822".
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
