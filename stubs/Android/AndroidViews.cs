// Stand-in for Android.Views (+ .InputMethods), Android.Widget and Android.Webkit: a view tree
// with no drawing. The web view loads nothing: it keeps what it was asked to show, its history,
// clients, JavaScript interfaces and cookies, and the phone host plays the page's side.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;

namespace Android.Views
{
    public enum LayerType { None = 0, Software = 1, Hardware = 2 }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public Android.Content.Res.Resources Resources => Context.Resources;
        public int Id { get; set; }
        public Drawable Background { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public LayerType LayerType { get; private set; }
        public (int Left, int Top, int Right, int Bottom) Padding { get; private set; }
        /// <summary>
        /// Always a token, unlike Android, which gives null while the view is not attached to a
        /// window.
        /// </summary>
        public IBinder WindowToken { get; } = new Android.OS.Binder();
        public int Height { get; private set; }
        public int MeasuredHeight => Height;

        public void SetPadding(int left, int top, int right, int bottom) => Padding = (left, top, right, bottom);
        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void SetLayerType(LayerType layerType, Paint paint) => LayerType = layerType;

        // Host hook (Android's layout pass): gives the view its height.
        public void Layout(int l, int t, int r, int b) => Height = b - t;

        public virtual View FindViewById(int id) => Id == id ? this : null;
    }

    public class ViewGroup : View
    {
        public const int MatchParent = -1;
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public void RemoveView(View child) => _children.Remove(child);

        public void AddView(View child)
        {
            // Missing parameters become match-parent both ways, where Android's ViewGroup gives
            // wrap-content. A child that already has a parent is not rejected here, though Android
            // would reject it.
            child.LayoutParameters ??= new LayoutParams(MatchParent, MatchParent);
            _children.Add(child);
        }

        public override View FindViewById(int id) =>
            base.FindViewById(id) ?? _children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height) => (Width, Height) = (width, height);
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(LayoutParams source) : base(source?.Width ?? MatchParent, source?.Height ?? MatchParent)
            {
                if (source is MarginLayoutParams m)
                    Margins = m.Margins;
            }

            public (int Left, int Top, int Right, int Bottom) Margins { get; private set; }
            public void SetMargins(int left, int top, int right, int bottom) => Margins = (left, top, right, bottom);
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0 }

    public class InputMethodManager : Java.Lang.Object
    {
        // Host hook: whether the soft keyboard is up (the host sets it when an entry is typed in).
        public bool IsKeyboardShown { get; set; }

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            bool wasShown = IsKeyboardShown;
            IsKeyboardShown = false;
            Console.WriteLine("[device] the app hides the keyboard" + (wasShown ? "" : " (it was not shown)"));
            return wasShown;
        }
    }
}

namespace Android.Widget
{
    public class ImageView : Android.Views.View
    {
        public ImageView(Context context) : base(context) { }

        // Host hook: the filter last set (the tint the effect applied).
        public ColorFilter ColorFilter { get; private set; }
        public void SetColorFilter(ColorFilter cf) => ColorFilter = cf;
    }

    public class EditText : Android.Views.View
    {
        public EditText(Context context) : base(context) { }
    }

    // The platform search box, with the "search_plate" frame under its text.
    public class SearchView : Android.Views.ViewGroup
    {
        public SearchView(Context context) : base(context) =>
            AddView(new Android.Views.View(context) { Id = context.Resources.GetIdentifier("android:id/search_plate", null, null) });
    }
}

namespace Android.Webkit
{
    public enum CacheModes { Default = -1, NoCache = 2 }

    public enum MixedContentHandling { AlwaysAllow = 0, NeverAllow = 1 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute { }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool SafeBrowsingEnabled { get; set; } = true;
        public CacheModes CacheMode { get; set; } = CacheModes.Default;
        public MixedContentHandling MixedContentMode { get; set; } = MixedContentHandling.NeverAllow;
        public bool GeolocationEnabled { get; private set; }
        public bool AppCacheEnabled { get; private set; }

        public void SetGeolocationEnabled(bool flag) => GeolocationEnabled = flag;
        public void SetAppCacheEnabled(bool flag) => AppCacheEnabled = flag;
    }

    public interface IValueCallback : Android.Runtime.IJavaObject
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest : Android.Runtime.IJavaObject
    {
        Android.Net.Uri Url { get; }
    }

    public class WebResourceError : Java.Lang.Object
    {
        public WebResourceError(string description) { Description = description; }
        public string Description { get; }
        public override string ToString() => Description;
    }

    public class WebViewClient : Java.Lang.Object
    {
        /// <summary>
        /// Only this deprecated overload exists, and ClickLink calls it; Android first calls the
        /// overload taking an IWebResourceRequest, whose default calls this one.
        /// </summary>
        [Obsolete("deprecated")]
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
    }

    public class WebChromeClient : Java.Lang.Object { }

    public class WebView : Android.Views.ViewGroup
    {
        readonly List<string> _history = new List<string>();
        readonly List<string> _scripts = new List<string>();
        readonly Dictionary<string, Java.Lang.Object> _interfaces = new Dictionary<string, Java.Lang.Object>();
        int _current = -1;

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        /// <summary>
        /// Starts as a client that takes no link, so ClickLink navigates in the view; Android with
        /// no client set hands the link to the system to open.
        /// </summary>
        public WebViewClient WebViewClient { get; private set; } = new WebViewClient();
        public WebChromeClient WebChromeClient { get; private set; }

        // Host hooks: what the view was last asked to show, its history, the scripts it was
        // asked to run, its JavaScript interfaces by name.
        public string Url { get; private set; }
        public string Html { get; private set; }
        public string BaseUrl { get; private set; }
        public IReadOnlyList<string> History => _history.ToList();
        public IReadOnlyList<string> EvaluatedScripts => _scripts.ToList();
        public IReadOnlyDictionary<string, Java.Lang.Object> JavascriptInterfaces => new Dictionary<string, Java.Lang.Object>(_interfaces);

        // Host hook: height of the shown page in CSS px (the host sets it; 0 until then).
        public int ContentHeight { get; set; }

        public void SetWebViewClient(WebViewClient client) => WebViewClient = client;
        public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;
        /// <summary>
        /// Takes effect at once for InvokeJavascriptInterface; on Android an added or removed
        /// interface shows in the page only after its next load.
        /// </summary>
        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => _interfaces[name] = obj;
        public void RemoveJavascriptInterface(string name) => _interfaces.Remove(name);

        public void LoadUrl(string url)
        {
            if (url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
                _scripts.Add(url.Substring("javascript:".Length));
            else
                Navigate(url, null, null);
        }

        public virtual void LoadData(string data, string mimeType, string encoding) =>
            Navigate("data:" + mimeType + "," + data, data, null);

        public virtual void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) =>
            Navigate(historyUrl ?? "about:blank", data, baseUrl);

        void Navigate(string url, string html, string baseUrl)
        {
            _history.RemoveRange(_current + 1, _history.Count - _current - 1);
            _history.Add(url);
            _current = _history.Count - 1;
            (Url, Html, BaseUrl) = (url, html, baseUrl);
        }

        public bool CanGoBack() => _current > 0;

        public void GoBack()
        {
            // Only Url moves back: Html and BaseUrl keep the last loaded page's values, and no
            // client callback fires, whereas Android reloads the earlier page.
            if (CanGoBack())
                Url = _history[--_current];
        }

        public void ClearHistory()
        {
            // Entries after the current one remain; Android keeps only the current page.
            if (_current > 0)
            {
                _history.RemoveRange(0, _current);
                _current = 0;
            }
        }

        public void ClearCache(bool includeDiskFiles) { }

        // No script engine: the script is recorded and the callback gets null (undefined).
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            _scripts.Add(script);
            if (resultCallback != null)
                new Handler(Looper.MainLooper).Post(() => resultCallback.OnReceiveValue(null));
        }

        // Host hooks: the page's side. The page starts/finishes loading; the user taps a link (the
        // client may take it, else the view navigates; true when taken); the page calls a
        // [JavascriptInterface] method (Android calls it on a background thread: so should the host).
        public void FirePageStarted(string url) => WebViewClient?.OnPageStarted(this, url, null);
        public void FirePageFinished(string url) => WebViewClient?.OnPageFinished(this, url);

        public bool ClickLink(string url)
        {
#pragma warning disable CS0618 // the head overrides the deprecated overload
            if (WebViewClient != null && WebViewClient.ShouldOverrideUrlLoading(this, url))
                return true;
#pragma warning restore CS0618
            Navigate(url, null, null);
            return false;
        }

        public object InvokeJavascriptInterface(string name, string method, params object[] args)
        {
            if (!_interfaces.TryGetValue(name, out var target))
                throw new InvalidOperationException($"No JavaScript interface '{name}'");
            // The page sees a method under its [Export] name, else under its own.
            var m = target.GetType().GetMethods().FirstOrDefault(x => (x.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name ?? x.Name) == method &&
                x.GetParameters().Length == args.Length && x.GetCustomAttribute<JavascriptInterfaceAttribute>() != null)
                ?? throw new MissingMethodException(target.GetType().FullName, method);
            return m.Invoke(target, args);
        }
    }

    // Cookies per host, as set by the app; the phone host may set the ones a page would.
    public class CookieManager : Java.Lang.Object
    {
        readonly List<(string Domain, string Path, string Name, string Value)> _cookies = new List<(string, string, string, string)>();

        public static CookieManager Instance { get; } = new CookieManager();

        // value: "name=value[; Path=/][; Domain=host]..."; url: an address or a bare host.
        public void SetCookie(string url, string value)
        {
            var parts = value.Split(';');
            var nv = parts[0].Split(new[] { '=' }, 2);
            if (nv.Length < 2 || nv[0].Trim().Length == 0)
                return;
            // The path defaults to "/" and any Domain attribute is taken; Android derives the
            // default path from the address and rejects a domain that does not match its host.
            string host = HostAndPath(url).Host, path = "/";
            // Attributes other than Domain and Path, such as Expires, Max-Age and Secure, are
            // ignored, so a cookie set to expire stays.
            foreach (var attr in parts.Skip(1).Select(a => a.Split(new[] { '=' }, 2)).Where(a => a.Length == 2 && a[1].Trim().Length > 0))
            {
                string key = attr[0].Trim().ToLowerInvariant(), v = attr[1].Trim();
                if (key == "domain")
                    host = v.TrimStart('.').ToLowerInvariant();
                else if (key == "path")
                    path = v;
            }
            lock (_cookies)
            {
                _cookies.RemoveAll(c => c.Domain == host && c.Path == path && c.Name == nv[0].Trim());
                _cookies.Add((host, path, nv[0].Trim(), nv[1].Trim()));
            }
        }

        // "a=1; b=2" for the cookies that go to url, or null.
        public string GetCookie(string url)
        {
            var (host, path) = HostAndPath(url);
            lock (_cookies)
            {
                // Path matching is a plain prefix test, so path "/a" also matches "/ab", unlike
                // Android.
                var matching = _cookies.Where(c => (host == c.Domain || host.EndsWith("." + c.Domain)) && path.StartsWith(c.Path))
                    .Select(c => c.Name + "=" + c.Value).ToList();
                return matching.Count == 0 ? null : string.Join("; ", matching);
            }
        }

        public void Flush() { }

        static (string Host, string Path) HostAndPath(string url)
        {
            var uri = Android.Net.Uri.Parse(url.Contains("://") ? url : "http://" + url);
            return ((uri.Host ?? "").ToLowerInvariant(), string.IsNullOrEmpty(uri.Path) ? "/" : uri.Path);
        }
    }
}
