// Stand-in for Xamarin.Forms.Platform.Android (and Xamarin.Forms.Forms / FormsMaterial, which the
// real package ships in the Android platform assembly): Forms.Init wires Xamarin.Forms to this
// host (platform services on the main loop, device info, system resources, renderer / dependency
// / effect registration), FormsAppCompatActivity runs the Forms application's lifecycle, and
// renderers are created from the registrar for the views the phone host shows.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        static readonly List<Uri> s_openedUris = new List<Uri>();

        public static bool IsInitialized { get; private set; }
        public static Context Context { get; private set; }

        // Host hooks: addresses the app asked the system to open, and whether it asked to quit.
        public static IReadOnlyList<Uri> OpenedUris { get { lock (s_openedUris) return s_openedUris.ToList(); } }
        public static bool QuitRequested { get; internal set; }

        internal static void RecordOpenUri(Uri uri)
        {
            lock (s_openedUris)
                s_openedUris.Add(uri);
            Console.WriteLine("[device] open " + uri);
        }

        public static void Init(Context activity, Bundle bundle)
        {
            // The thread that starts Forms is the main thread.
            Looper.MainLooper.BindToCurrentThreadIfUnset();
            Context = activity;
            LoadReferencedAssemblies(activity.GetType().Assembly);
            if (IsInitialized)
                return;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo(activity.Resources.DisplayMetrics);
            // Every device is reported as a phone. Xamarin.Forms reports a tablet when the screen
            // is large enough.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new ResourcesProvider());
            // Scans the loaded assemblies for [assembly: ExportRenderer], ExportEffect (under its
            // ResolutionGroupName) and Dependency.
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }

        // So the scan sees the app's assemblies even before their code has run.
        static void LoadReferencedAssemblies(Assembly assembly)
        {
            foreach (var name in assembly.GetReferencedAssemblies())
            {
                try { Assembly.Load(name); }
                catch (Exception e) when (e is FileNotFoundException || e is FileLoadException || e is BadImageFormatException) { }
            }
        }
    }

    // The Material renderers are not part of this stand-in; Visual="Material" views use the
    // default ones.
    public static class FormsMaterial
    {
        public static void Init(Context context, Bundle bundle) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    sealed class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient s_http = new HttpClient();

        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;
        /// <summary>
        /// This is always Light, even when the system is in night mode, where Xamarin.Forms reports
        /// Dark.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => new Handler(Looper.MainLooper).Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback) =>
            new Handler(Looper.MainLooper).PostDelayed(() => { if (callback()) StartTimer(interval, callback); }, (long)interval.TotalMilliseconds);

        public Ticker CreateTicker() => new LooperTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        // Android's sizes in dp.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            size == NamedSize.Micro ? 10 : size == NamedSize.Small ? 14 : size == NamedSize.Medium ? 17 : size == NamedSize.Large ? 22
            : size == NamedSize.Body || size == NamedSize.Subtitle ? 16 : size == NamedSize.Caption ? 12 : size == NamedSize.Header ? 96
            : size == NamedSize.Title ? 24 : typeof(InputView).IsAssignableFrom(targetElementType) || typeof(SearchBar).IsAssignableFrom(targetElementType) ? 18 : 14;

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await s_http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage();

        /// <summary>
        /// The address is only recorded and logged, and nothing is opened. Xamarin.Forms starts an
        /// Android view intent for it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Forms.RecordOpenUri(uri);

        public void QuitApplication()
        {
            Forms.QuitRequested = true;
            Console.WriteLine("[device] app quit");
        }

        // No layout engine measures native views here: their requested size.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Max(0, view.WidthRequest), Math.Max(0, view.HeightRequest)));
    }

    sealed class AndroidDeviceInfo : DeviceInfo
    {
        public AndroidDeviceInfo(global::Android.Util.DisplayMetrics metrics)
        {
            PixelScreenSize = new Size(metrics.WidthPixels, metrics.HeightPixels);
            ScalingFactor = metrics.Density;
            ScaledScreenSize = new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);
            // The orientation stays at portrait and is never updated on rotation. Xamarin.Forms
            // follows the device configuration.
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize { get; }
        public override Size ScaledScreenSize { get; }
        public override double ScalingFactor { get; }
    }

    // Animation frames every 16 ms on the main loop while Forms has animations running.
    sealed class LooperTicker : Ticker
    {
        bool _enabled;
        int _generation;

        protected override void EnableTimer()
        {
            if (_enabled)
                return;
            _enabled = true;
            Schedule(++_generation);
        }

        protected override void DisableTimer() => _enabled = false;

        void Schedule(int generation)
        {
            new Handler(Looper.MainLooper).PostDelayed(() =>
            {
                if (!_enabled || generation != _generation)
                    return;
                SendSignals(-1);
                Schedule(generation);
            }, 16);
        }
    }

    sealed class ResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// The dictionary is empty, so the device styles that Xamarin.Forms fills in, such as
        /// BodyStyle and TitleStyle, are missing here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    sealed class IsolatedStorage : IIsolatedStorageFile
    {
        // Under the app's data folder.
        static string P(string path) =>
            Path.Combine(Directory.CreateDirectory(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "forms")).FullName, path.TrimStart('/'));

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(P(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(P(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(P(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
    }

    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        enum State { None, Create, Start, Restart, Resume, Pause, Stop, Destroy }

        State _previous, _current;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        // Host hook: the Forms application passed to LoadApplication.
        public Application FormsApplication { get; private set; }

        protected void LoadApplication(Application application)
        {
            // This only stores the application and makes it current, and no view is built for its
            // MainPage. The real activity sets its content view to the rendered page.
            FormsApplication = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
        }

        protected override void OnCreate(Bundle savedInstanceState) { base.OnCreate(savedInstanceState); SetState(State.Create); }
        protected override void OnStart() { base.OnStart(); SetState(State.Start); }
        protected override void OnRestart() { base.OnRestart(); SetState(State.Restart); }
        protected override void OnResume() { base.OnResume(); SetState(State.Resume); }
        protected override void OnPause() { base.OnPause(); SetState(State.Pause); }
        protected override void OnStop() { base.OnStop(); SetState(State.Stop); }
        protected override void OnDestroy() { base.OnDestroy(); SetState(State.Destroy); }

        // As the real activity: start after create, sleep on stop after pause, resume on restart.
        void SetState(State state)
        {
            _previous = _current;
            _current = state;
            if (FormsApplication == null)
                return;
            if (_previous == State.Create && _current == State.Start)
                FormsApplication.SendStart();
            else if (_previous == State.Stop && _current == State.Restart)
                FormsApplication.SendResume();
            else if (_previous == State.Pause && _current == State.Stop)
                FormsApplication.SendSleep();
        }

        // The top page (modal first) may handle the back button; else the default behaviour.
        public override void OnBackPressed()
        {
            var main = FormsApplication?.MainPage;
            var top = main?.Navigation.ModalStack.LastOrDefault() ?? main;
            if (top != null && top.SendBackButtonPressed())
                return;
            base.OnBackPressed();
        }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }
        global::Android.Views.View View { get; }
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) => (OldElement, NewElement) = (oldElement, newElement);

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.ViewGroup, IVisualElementRenderer, IEffectControlProvider
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;
        global::Android.Views.View IVisualElementRenderer.View => this;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TView)element);

        public void SetElement(TView element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null)
                element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, element));
            if (old != null)
                old.EffectControlProvider = null;
            if (element != null)
                element.EffectControlProvider = this;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            AddView(control);
        }

        void IEffectControlProvider.RegisterEffect(Effect effect) => Platform.RegisterEffect(effect, this, Control);
    }

    public class FormsEditText : global::Android.Widget.EditText
    {
        public FormsEditText(Context context) : base(context) { }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // Only the native edit box is created. The Entry's text, placeholder and other
            // properties are not copied to it, and typing does not update the Entry, unlike the
            // real EntryRenderer.
            if (e.NewElement != null && Control == null)
                SetNativeControl(new FormsEditText(Context));
        }
    }

    public class SearchBarRenderer : ViewRenderer<SearchBar, global::Android.Widget.SearchView>
    {
        public SearchBarRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);
            // Only the native search view is created, and the SearchBar's text and query events
            // are not connected to it, unlike the real SearchBarRenderer.
            if (e.NewElement != null && Control == null)
                SetNativeControl(new global::Android.Widget.SearchView(Context));
        }
    }

    // Shows the element's Source in the Android web view and carries out its Eval and GoBack
    // requests.
    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>, IWebViewDelegate
    {
        const string AssetBaseUrl = "file:///android_asset/";

        public WebViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                var webView = new global::Android.Webkit.WebView(Context);
                webView.SetWebViewClient(new global::Android.Webkit.WebViewClient());
                webView.SetWebChromeClient(new global::Android.Webkit.WebChromeClient());
                webView.Settings.JavaScriptEnabled = true;
                webView.Settings.DomStorageEnabled = true;
                SetNativeControl(webView);
            }
            if (e.OldElement is IWebViewController oldController)
            {
                oldController.EvalRequested -= OnEvalRequested;
                oldController.GoBackRequested -= OnGoBackRequested;
            }
            if (e.NewElement is IWebViewController newController)
            {
                newController.EvalRequested += OnEvalRequested;
                newController.GoBackRequested += OnGoBackRequested;
            }
            Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
                Load();
        }

        void Load()
        {
            Element?.Source?.Load(this);
            UpdateCanGoBack();
        }

        public void LoadHtml(string html, string baseUrl) =>
            Control.LoadDataWithBaseURL(baseUrl ?? AssetBaseUrl, html, "text/html", "UTF-8", null);

        public void LoadUrl(string url) => Control.LoadUrl(url);

        void OnEvalRequested(object sender, EvalRequested e) => Control.EvaluateJavascript(e.Script, null);

        void OnGoBackRequested(object sender, EventArgs e)
        {
            Control.GoBack();
            UpdateCanGoBack();
        }

        void UpdateCanGoBack()
        {
            if (Element is IWebViewController controller && Control != null)
                controller.CanGoBack = Control.CanGoBack();
        }
    }

    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View>
    {
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            new global::Android.Graphics.Color((int)(255 * self.R), (int)(255 * self.G), (int)(255 * self.B), (int)(255 * self.A));
    }

    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> s_renderers =
            new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        // The renderer registered for the element's type (null when none is), with the element set.
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            // When no renderer is registered, this gives null. Xamarin.Forms falls back to its
            // default renderer instead.
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context);
            if (renderer == null)
                return null;
            renderer.SetElement(element);
            s_renderers.AddOrUpdate(element, renderer);
            return renderer;
        }

        // Host hook: the renderer CreateRendererWithContext made for the element, or null.
        public static IVisualElementRenderer GetRenderer(VisualElement element) =>
            s_renderers.TryGetValue(element, out var renderer) ? renderer : null;

        // Host hook: attaches the element's effects (present and future) to a native view, for
        // elements shown without a registered renderer.
        public static void AttachEffects(VisualElement element, global::Android.Views.View nativeView) =>
            element.EffectControlProvider = new NativeViewEffectProvider(nativeView);

        internal static void RegisterEffect(Effect effect, global::Android.Views.ViewGroup container, global::Android.Views.View control)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(container);
                platformEffect.SetControl(control);
            }
        }

        sealed class NativeViewEffectProvider : IEffectControlProvider
        {
            readonly global::Android.Views.View _view;

            public NativeViewEffectProvider(global::Android.Views.View view)
            {
                _view = view;
            }

            public void RegisterEffect(Effect effect) => Platform.RegisterEffect(effect, _view as global::Android.Views.ViewGroup, _view);
        }
    }
}
