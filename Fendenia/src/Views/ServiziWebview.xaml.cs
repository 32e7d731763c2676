/*
 * Hosts a web-based service page and connects its script callbacks to native features: a
 * barcode/QR scanner panel, photo capture, activation-code checks, logout and persistence of a
 * login token cookie. The constructor configures the scanner, binds a ServizioVM, registers one
 * handler per web view callback and calls InitWebView. InitWebView loads either the activation
 * page or the start URL of the service named by service_key, setting cookies first. CheckCodice
 * can change show_start_page and service_key and then rerun InitWebView. Results go back to the
 * page through webview.Eval calls to script functions such as QrCallback and PictureCallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Fendenia.Renderers;
using Fendenia.ScanditUtils;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.Utils.Localization;
using Fendenia.ViewModel.Servizi;
using Fendenia.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using static Fendenia.Utils.Alert;
using Realms;
using Fendenia.Models.Db;
using Xamarin.Essentials;
using Fendenia.Models.Pref;
using Fendenia.Api.Input;
using Newtonsoft.Json;
using System.Text;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Fendenia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiziWebview : BaseContentPage, IScannerDelegate
    {
        /// <summary>
        /// Log tag passed to Logger in every catch block of this page.
        /// </summary>
        private const string TAG = nameof(ServiziWebview);

        /// <summary>
        /// When true, InitWebView loads the activation page instead of a service; CheckCodice
        /// clears it after a valid code.
        /// </summary>
        private bool show_start_page;
        /// <summary>
        /// Primary key used with Find&lt;RlmWebviewService&gt;; CheckCodice replaces it with the
        /// uniqueKey of the service it activates.
        /// </summary>
        private string service_key;

        /// <summary>
        /// Kept so callbacks can update IsLoading, Titolo and BackNavCmd after construction.
        /// </summary>
        private ServizioVM currentBC;

        public ServiziWebview(bool show_start_page, string service_key)
        {
            this.show_start_page = show_start_page;
            this.service_key = service_key;

            InitializeComponent();

            // The scanner stays stopped until CheckCameraPermission starts it after the panel is
            // shown.
            picker.StopScanning();
            picker.Delegate = this;

            PickerSettings set = new PickerSettings();
            set.Ean13Upc12 = true;
            set.Ean8 = true;
            set.Upce = true;

            set.Code39 = true;
            set.Code128 = true;

            set.Qr = true;
            set.QrInverted = true;

            // Scanning is limited to a band centred halfway down the preview, 75% of its width and
            // 25% of its height.
            set.RestrictScanningArea = true;
            set.HotSpotY = .5f;
            set.HotSpotWidth = .75f;
            set.HotSpotHeight = .25f;

            picker.Settings = set;

            var bc = new ServizioVM();

            bc.IsLoading = true;
            // CanExecute is false while IsBusy is set, which NavBack does for the duration of a
            // page pop.
            bc.CloseCmd = new AsyncCommand(HideScanditModal, (obj) => !bc.IsBusy);

            this.currentBC = bc;
            this.BindingContext = bc;

            // Each action runs when the page script asks for it; async handlers are fired and
            // forgotten so the web view's call returns at once. TakePicture receives 1 for the
            // gallery and 2 for the camera.
            webview.RegisterLoaderAction((show) => bc.IsLoading = show);
            webview.RegisterQRAction(() => ShowScanditModal());
            webview.RegisterCheckCodiceAction((code) => CheckCodice(code).SafeFireAndForget());
            webview.RegisterOpenExternalAction((url) => OpenExternal(url).SafeFireAndForget());
            webview.RegisterLogoutAction(() => Logout());
            webview.RegisterTakePictureAction(() => TakePicture(1));
            webview.RegisterTakePictureCameraAction(() => TakePicture(2));
            webview.RegisterBackToAppAction(() => NavBack().SafeFireAndForget());
            webview.RegisterUpdateTokenValueAction((val) => UpdateTokenValue(val));

            // Runs after the binding context is set, because InitWebView writes Titolo and
            // BackNavCmd on currentBC.
            InitWebView();

            // The subscriber is the fixed string "Messaging", so unsubscribing first drops any
            // handler left by an earlier instance of this page and only the latest one receives
            // the message.
            MessagingCenter.Unsubscribe<string, int>("Messaging", "AppConnectionRegistered");
            MessagingCenter.Subscribe<string, int>("Messaging", "AppConnectionRegistered", (sender, arg) =>
            {
                // Only the service keyed "green_apes" reacts to connection results; every other
                // service ignores them.
                if(this.service_key != "green_apes")
                    return;

                // 0 calls ok(), 1 and 2 call ko() with a message, 3 calls loading(); any other
                // value does nothing.
                switch (arg)
                {
                    case 0:
                        webview.Eval("ok()");
                        break;

                    case 1:
                        webview.Eval($"ko('{"Errore di rete. Riprovare più tardi."}')");
                        break;

                    case 2:
                        webview.Eval($"ko('{"Collegamento annullato."}')");
                        break;

                    case 3:
                        webview.Eval($"loading()");
                        break;
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Resize while this page is shown, so the soft keyboard shrinks the layout instead of
            // covering web inputs; OnDisappearing switches back to Pan.
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Pan);
        }

        /// <summary>
        /// Stores the token value reported by the page. If the service has a parent record, the
        /// value goes on the parent instead. A write transaction is opened only when the stored
        /// value is blank or differs from val.
        /// </summary>
        private void UpdateTokenValue(string val)
        {
            var db = RlmDb.getInstance();
            var current = db.Find<RlmWebviewService>(service_key);

            if (current != null && current.parent != null)
                current = current.parent;

            if (current != null)
            {
                if (string.IsNullOrWhiteSpace(current.tokenCookieValue) || current.tokenCookieValue != val)
                {
                    using (var tr = db.BeginWrite())
                    {
                        current.tokenCookieValue = val;
                        tr.Commit();
                    }
                }
            }
        }

        private void TakePicture(int source)
        {
            // Runs on the main thread because picking and capturing show platform UI. A source
            // other than 1 or 2 leaves imageBytes null, so nothing is sent.
            Device.BeginInvokeOnMainThread(async () =>
            {
                byte[] imageBytes = null;

                if (source == 1)
                    imageBytes = await TakePictureGallery();

                else if (source == 2)
                    imageBytes = await TakePictureCamera();

                if (imageBytes != null && imageBytes.Length > 0)
                {
                    // The image becomes a data URI inside a single-quoted script string; the
                    // Base64 alphabet has no quotes, so the literal cannot be broken. The MIME
                    // type is always given as JPEG.
                    var imageb64 = Convert.ToBase64String(imageBytes, Base64FormattingOptions.None).Replace("\r", "").Replace("\n", "");
                    var js = $"PictureCallback('data:image/jpeg;base64,{imageb64}')";
                    if (webview != null)
                        webview.Eval(js);
                }
            });
        }

        /// <summary>
        /// Returns the captured photo's bytes, or null when no camera is available, capture is
        /// unsupported or cancelled, the read comes up short, or any exception occurs (which is
        /// logged). The rear camera is used and the photo is scaled so its longest side is at most
        /// 1024 px, at quality 90.
        /// </summary>
        private async Task<byte[]> TakePictureCamera()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    return null;
                }

                StoreCameraMediaOptions opt = new Plugin.Media.Abstractions.StoreCameraMediaOptions();
                opt.CompressionQuality = 90;
                opt.PhotoSize = PhotoSize.MaxWidthHeight;
                opt.MaxWidthHeight = 1024;
                opt.DefaultCamera = CameraDevice.Rear;
                opt.SaveMetaData = true;

                var file = await CrossMedia.Current.TakePhotoAsync(opt);
                if (file == null)
                {
                    return null;
                }

                var stream = file.GetStream();
                long len = stream.Length;
                byte[] buff = new byte[len];
                // One ReadAsync is expected to fill the whole buffer; fewer bytes than the stream
                // length counts as failure and the data is discarded.
                int r = await stream.ReadAsync(buff, 0, (int)len);

                if (r == 0 || r < len)
                {
                    stream.Dispose();
                    file.Dispose();
                    return null;
                }

                stream.Dispose();
                file.Dispose();

                return buff;
            }
            catch (Exception e1)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(TakePictureCamera), e1.ToString());
                FirebaseExceptionLogger.LogException(e1);

                return null;
            }
        }

        /// <summary>
        /// Gallery counterpart of TakePictureCamera, with the same size and quality limits and the
        /// same null results on cancel, short read or exception.
        /// </summary>
        private async Task<byte[]> TakePictureGallery()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    return null;
                }

                PickMediaOptions opt = new Plugin.Media.Abstractions.PickMediaOptions();
                opt.CompressionQuality = 90;
                opt.PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight;
                opt.MaxWidthHeight = 1024;
                opt.SaveMetaData = true;

                var file = await CrossMedia.Current.PickPhotoAsync(opt);
                if (file == null)
                {
                    return null;
                }

                var stream = file.GetStream();
                long len = stream.Length;
                byte[] buff = new byte[len];
                int r = await stream.ReadAsync(buff, 0, (int)len);

                if (r == 0 || r < len)
                {
                    stream.Dispose();
                    file.Dispose();
                    return null;
                }

                stream.Dispose();
                file.Dispose();

                return buff;
            }
            catch (Exception e1)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(TakePictureGallery), e1.ToString());
                FirebaseExceptionLogger.LogException(e1);

                return null;
            }
        }

        /// <summary>
        /// Clears the stored token on the record found by service_key, then leaves the page.
        /// </summary>
        private void Logout()
        {
            var db = RlmDb.getInstance();
            var current = db.Find<RlmWebviewService>(service_key);

            if (current != null)
            {
                using (var tr = db.BeginWrite())
                {
                    current.tokenCookieValue = null;
                    tr.Commit();
                }
            }

            NavBack().SafeFireAndForget();
        }

        /// <summary>
        /// The page sends the URL as Base64-encoded UTF-8; malformed Base64 throws inside the
        /// fire-and-forget task.
        /// </summary>
        private async Task OpenExternal(string url)
        {
            var urlb = Convert.FromBase64String(url);

            await Launcher.OpenAsync(Encoding.UTF8.GetString(urlb));
        }

        /// <summary>
        /// Trims the code and compares it, ignoring case, with the activationCode of each stored
        /// service, filtering in memory after ToList. On a match the service is marked activated
        /// and the page switches to it. With no match an alert is shown and the activation page is
        /// reloaded. Either way InitWebView runs on the main thread.
        /// </summary>
        private async Task CheckCodice(string code)
        {
            if (code != null)
                code = code.Trim();

            var db = RlmDb.getInstance();
            var current = db.All<RlmWebviewService>().ToList().Where(s => code.Equals(s.activationCode, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            if (current == null)
            {
                await Alert.DisplayAlert(this, AlertType.ALERT, AppResources.ServiziCodiceNonValido);
            }
            else
            {
                using (var tr = db.BeginWrite())
                {
                    current.activated = true;
                    tr.Commit();
                }

                show_start_page = false;
                service_key = current.uniqueKey;
            }

            Device.BeginInvokeOnMainThread(() => InitWebView());
        }

        private void InitWebView()
        {
            // The activation page uses a fixed title, a URL from preferences and native
            // navigation, so the back command walks the web history first.
            if (show_start_page)
            {
                currentBC.Titolo = AppResources.ServiziDedicati;

                webview.Source = PrefsHelper.GetWebviewServicesActivationPage();

                SetNativeNavigation(true);
                
                return;
            }

            var current_service = RlmDb.getInstance().Find<RlmWebviewService>(service_key);

            currentBC.Titolo = current_service.name;

            // startUrl must be an absolute URI, otherwise the Uri constructor throws.
            Uri url=new Uri(current_service.startUrl);
            
            SetNativeNavigation(current_service.nativeNavigation);

            webview.SetServiceKey(service_key);
            webview.SetTokenCookieName(current_service.tokenCookieName);
            webview.SetTokenCookieValue(current_service.tokenCookieValue);
            webview.SetTokenCookieDomain(url.Host);

            // The cookie path is the start URL's directory: "/app/start.html" gives "/app";
            // "/index.html" has its slash at 0, gives "" and is then set to "/".
            var path = url.AbsolutePath;
            var idx = path.LastIndexOf('/');
            if (idx >= 0 && idx < path.Length)
            {
                path = path.Substring(0, idx);
            }
            else
            {
                path = "/";
            }
            if (string.IsNullOrWhiteSpace(path))
                path = "/";
            webview.SetTokenCookiePath(path);

            // Device and app info are sent as Base64 JSON cookies on the same domain and path as
            // the token cookie. They are set before Source is assigned, so the first request can
            // include them.
            var cookies    = new List<SimpleCookie>();
            var devInfoB64 = StringUtils.ObjToJsonB64(new ApiDeviceInfo());

            cookies.Add(new SimpleCookie { domain = webview.GetTokenCookieDomain(), path = webview.GetTokenCookiePath(), name = InteractiveWebView.DeviceInfoCookieName, value = devInfoB64 });

            var fendeniaInfoB64 = StringUtils.ObjToJsonB64(new ApiFendeniaInfo());

            cookies.Add(new SimpleCookie { domain = webview.GetTokenCookieDomain(), path = webview.GetTokenCookiePath(), name = InteractiveWebView.FendeniaInfoCookieName, value = fendeniaInfoB64 });

            DependencyService.Get<IPlatformUtils>().SetCookies(cookies);

            webview.Source = current_service.startUrl;
        }
        
        /// <summary>
        /// Native mode shows this page's own header and makes back step through web history;
        /// otherwise a large back frame is shown and back leaves the page. The command is replaced
        /// on every call.
        /// </summary>
        private void SetNativeNavigation(bool native)
        {
            BigBackFrame.IsVisible = !native;

            NativeNavBG.IsVisible = NativeNavImg.IsVisible = NativeNavLabel.IsVisible = NativeNavLoader.IsVisible = native;

            if (!native)
                currentBC.BackNavCmd = new AsyncCommand(NavBack, (obj) => !currentBC.IsBusy);
            else
                currentBC.BackNavCmd = new AsyncCommand(WebViewBack, (obj) => !currentBC.IsBusy);
        }

        /// <summary>
        /// Steps back inside the web view while it has history, and leaves the page once it has
        /// none.
        /// </summary>
        private async Task WebViewBack()
        {
            if (webview.CanGoBack)
            {
                webview.GoBack();
            }
            else
            {
                await NavBack();
            }
        }

        /// <summary>
        /// Shows the scanner panel by sliding it up from below the screen and fading the overlay to
        /// 0.6 over 500 ms, then checks permission, which starts the scanner.
        /// </summary>
        private void ShowScanditModal()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                modal_scandit_cnt.IsVisible = true;

                modal_scandit.TranslationY = ScreenUtils.DeviceHeight;
                modal_scandit_overlay.Opacity = 0;

                modal_scandit.TranslateTo(0, 0, 500, Easing.CubicOut);
                modal_scandit_overlay.FadeTo(0.6, 500, Easing.CubicOut);

                CheckCameraPermission().SafeFireAndForget();
            });
        }

        /// <summary>
        /// Set only by CheckCameraPermission; alreadyAskedCameraPermission lasts for this page's
        /// lifetime.
        /// </summary>
        private bool alreadyAskedCameraPermission = false;
        private bool checkingCameraPermission = false;
        private bool haveCameraPermission = false;

        private async Task CheckCameraPermission()
        {
            checkingCameraPermission = true;
            try
            {
                var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

                // The system prompt is requested at most once per page; later openings only read
                // the current status.
                if (status != PermissionStatus.Granted && !alreadyAskedCameraPermission)
                {
                    status = await Permissions.RequestAsync<Permissions.Camera>();

                    alreadyAskedCameraPermission = true;
                }

                haveCameraPermission = status == PermissionStatus.Granted;

                checkingCameraPermission = false;

                // On Android the scanner starts one second after the permission step completes.
                if (Device.RuntimePlatform == "Android")
                {
                    await Task.Delay(1000);
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (picker != null)
                        picker.StartScanning();
                });
            }
            catch(Exception e1)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(CheckCameraPermission), e1.ToString());
                FirebaseExceptionLogger.LogException(e1);

                checkingCameraPermission = false;
            }
        }

        /// <summary>
        /// Stops the scanner first; the slide-down runs alongside the fade, and the container is
        /// hidden only after the 500 ms fade finishes, so the animation stays visible.
        /// </summary>
        private async Task HideScanditModal()
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                picker.StopScanning();

                modal_scandit.TranslateTo(0, ScreenUtils.DeviceHeight, 500, Easing.CubicIn).SafeFireAndForget();
                await modal_scandit_overlay.FadeTo(0, 500, Easing.CubicIn);
                modal_scandit_cnt.IsVisible = false;
            });
        }
        
        /// <summary>
        /// Pops this page without animation. The IsBusy check turns repeated back presses into a
        /// single pop and also disables commands whose CanExecute reads IsBusy. A failed pop is
        /// logged and IsBusy is reset afterwards.
        /// </summary>
        private async Task NavBack()
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                if (currentBC.IsBusy)
                    return;

                currentBC.IsBusy = true;
                try
                {
                    await Shell.Current.Navigation.PopAsync(false);
                }
                catch (Exception e1)
                {
                    Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(NavBack), e1.ToString());
                }
                currentBC.IsBusy = false;
            });
        }

        /// <summary>
        /// Scanner callback: closes the panel, then passes the code to the page. Both quote kinds
        /// are removed because the code is placed in a single-quoted script string, so ab'c"d
        /// becomes abcd. A code that is null or blank after any step sends nothing.
        /// </summary>
        public async Task DidScan(string symbology, string code)
        {
            await HideScanditModal();

            if (string.IsNullOrWhiteSpace(code))
                return;

            code = code.Replace("\"", "");

            if (string.IsNullOrWhiteSpace(code))
                return;

            code = code.Replace("\'", "");

            if (string.IsNullOrWhiteSpace(code))
                return;

            var js = $"QrCallback('{code}')";
            webview.Eval(js);
        }

        /// <summary>
        /// Hardware back closes the scanner panel if it is open, otherwise runs BackNavCmd; NavBack
        /// is only the fallback when no command has been set.
        /// </summary>
        protected override void OnBackPressed()
        {
            if (currentBC.BackNavCmd != null)
            {
                if (modal_scandit_cnt.IsVisible)
                {
                    HideScanditModal().SafeFireAndForget();
                }
                else
                {
                    currentBC.BackNavCmd.Execute(null);
                }
            }
            else
            {
                NavBack().SafeFireAndForget();
            }
        }

    }
}
