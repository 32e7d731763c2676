/*
 * An Android WebView whose LoadDataWithBaseURL uses plain LoadData for null, empty or whitespace
 * markup and keeps the base and history URLs only when there is content to show. LoadData is a
 * straight pass-through.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Webkit;

namespace Fendenia.Droid.Renderers
{
    public class InfoPagesWebViewAndroid : Android.Webkit.WebView
    {
        private Context _ctx;
        public InfoPagesWebViewAndroid(Context ctx) : base(ctx)
        {
            _ctx = ctx;
        }

        public override void LoadData(string data, string mimeType, string encoding)
        {
            base.LoadData(data, mimeType, encoding);
        }

        public override void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                base.LoadData(data, mimeType, encoding);
                return;
            }

            base.LoadDataWithBaseURL(baseUrl, data, mimeType, encoding, historyUrl);
        }
    }
}
