/*
 * Hosts an interactive web view that shows the survey site and links the page's script hooks to
 * native actions: loader visibility, opening external links, going back, taking or picking a
 * photo, and picking a PDF. The constructor creates the view model and registers every hook.
 * InitWebView then hands the cookies to the platform before it assigns the source. Photo and PDF
 * bytes go back into the page as base64 data URIs through Eval calls to script callbacks. Back
 * navigation uses a command chosen by SetNativeNavigation, and NavBack uses the view model's
 * IsBusy flag to ignore overlapping page pops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Fendenia.Api.Input;
using Fendenia.Renderers;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.ViewModel.Servizi;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace Fendenia.Views
{
    public partial class SondaggioWebview : BaseContentPage
    {
        private const string TAG = "SondaggioWebview";

        /// <summary>
        /// View model shared by the page, the web view hooks and the back commands. IsLoading
        /// drives the loader, and IsBusy blocks a second navigation while one is running.
        /// </summary>
        private SondaggioWebviewVM currentBC;
        
        public SondaggioWebview()
        {
            InitializeComponent();

            currentBC = new SondaggioWebviewVM();
            // Starts true so the loader shows until the web view reports through the loader hook.
            currentBC.IsLoading = true;
            BindingContext = currentBC;
            
            // The hooks take synchronous delegates, so the async handlers below are started
            // without being awaited.
            webview.RegisterLoaderAction(show =>
            {
                currentBC.IsLoading = show;
            });
            webview.RegisterOpenExternalAction(url =>
            {
                OpenExternal(url).SafeFireAndForget();
            });
            webview.RegisterBackToAppAction(() =>
            {
                NavBack().SafeFireAndForget();
            });
            webview.RegisterTakePictureAction(() =>
            {
                // Source code 1 selects the gallery and 2 selects the camera, matching the
                // branches in TakePicture.
                TakePicture(1);
            });
            webview.RegisterTakePictureCameraAction(() =>
            {
                TakePicture(2);
            });
            webview.RegisterPickFileAction(() =>
            {
                PickFile();
            });


            // Runs after every hook is registered, so the handlers exist before the page starts
            // loading.
            InitWebView();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Resize lets the keyboard shrink the window instead of covering web form fields. The
            // setting is application-wide, so OnDisappearing switches it back to Pan.
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(
                WindowSoftInputModeAdjust.Resize);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(
                WindowSoftInputModeAdjust.Pan);
        }

        private async Task OpenExternal(string url)
        {
            // The page passes the link as base64-encoded UTF-8. Text that isn't valid base64
            // throws here, inside the fire-and-forget task.
            byte[] data = System.Convert.FromBase64String(url);
            await Launcher.OpenAsync(System.Text.Encoding.UTF8.GetString(data));
        }

        private void InitWebView()
        {
            currentBC.Titolo = "Censimento Raccolte";
            var url = SysConstants.SondaggioUrl;
            var uri = new Uri(url);

            // True shows the native bar and makes the back command step through web history first.
            SetNativeNavigation(true);
            webview.SetTokenCookieName("servizio_201_TOKEN");
            webview.SetTokenCookieValue(null);
            webview.SetTokenCookieDomain(uri.Host);

            // The cookie path is the URL path minus its last segment. For example,
            // "/app/survey/index.html" gives "/app/survey", while "/index.html" gives an empty
            // string, which the check below turns into "/".
            string cookiePath = uri.AbsolutePath;
            int sl = cookiePath.LastIndexOf('/');
            if (sl >= 0 && sl < cookiePath.Length)
                cookiePath = cookiePath.Substring(0, sl);
            else
                cookiePath = "/";
            if (String.IsNullOrWhiteSpace(cookiePath))
                cookiePath = "/";
            webview.SetTokenCookiePath(cookiePath);


            // Both extra cookies hold an object serialized to JSON and then base64, and they share
            // the token cookie's domain and path.
            List<SimpleCookie> cookies = new List<SimpleCookie>();
            string deviceInfo = StringUtils.ObjToJsonB64(new ApiDeviceInfo());
            cookies.Add(new SimpleCookie()
            {
                domain = webview.GetTokenCookieDomain(),
                path = webview.GetTokenCookiePath(),
                name = InteractiveWebView.DeviceInfoCookieName,
                value = deviceInfo
            });
            string fendeniaInfo = StringUtils.ObjToJsonB64(new ApiFendeniaInfo());
            cookies.Add(new SimpleCookie()
            {
                domain = webview.GetTokenCookieDomain(),
                path = webview.GetTokenCookiePath(),
                name = InteractiveWebView.FendeniaInfoCookieName,
                value = fendeniaInfo
            });

            // Cookies are set before Source is assigned, so they are in place when navigation
            // starts.
            DependencyService.Get<IPlatformUtils>().SetCookies(cookies);
            webview.Source = url;
        }

        private void SetNativeNavigation(bool native)
        {
            // The large back frame and the native bar are mutually exclusive.
            BigBackFrame.IsVisible = !native;
            NativeNavBG.IsVisible = native;
            NativeNavImg.IsVisible = native;
            NativeNavLabel.IsVisible = native;
            NativeNavLoader.IsVisible = native;
            if (!native)
            {
                // Without the native bar, back always leaves the page. CanExecute is false while a
                // navigation is running.
                currentBC.BackNavCmd = new AsyncCommand(NavBack, _ => !currentBC.IsBusy);
            }
            else
            {
                currentBC.BackNavCmd = new AsyncCommand(WebViewBack, _ => !currentBC.IsBusy);
            }
        }

        /// <summary>
        /// Steps back in web history when possible. When there is no web history, it pops the page.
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

        private async Task NavBack()
        {
            // The IsBusy check and set run on the main thread, so two quick back presses cannot
            // both pop. Errors are logged, and IsBusy is cleared afterwards either way, so a
            // failed pop does not block later ones.
            await Device.InvokeOnMainThreadAsync(async () =>
                {
                    if (currentBC.IsBusy) return;
                    currentBC.IsBusy = true;
                    try
                    {
                        await Shell.Current.Navigation.PopAsync(false);
                    }
                    catch (Exception e)
                    {
                        Logger.Log(Logger.LogSeverity.ERROR, TAG, "NavBack", e.ToString());
                    }

                    currentBC.IsBusy = false;
                }
            );
        }


        /// <summary>
        /// The hardware back button follows the same command as the on-screen control. It falls
        /// back to a plain page pop when no command has been set.
        /// </summary>
        protected override void OnBackPressed()
        {
            if (currentBC.BackNavCmd != null)
            {
                currentBC.BackNavCmd.Execute(null);
            }
            else
            {
                NavBack().SafeFireAndForget();
            }
        }

        private void TakePicture(int source)
        {
            // Runs on the main thread because the media pickers and Eval need the UI thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                byte[] data = null;
                if (source == 1)
                {
                    data = await TakePictureGallery();
                }
                else if (source == 2)
                {
                    data = await TakePictureCamera();
                }

                // Null or empty means the action was cancelled, unsupported or failed. In that
                // case the page callback is never called.
                if (data != null && data.Length > 0)
                {
                    string base64String = System.Convert.ToBase64String(data, Base64FormattingOptions.None);
                    // Any line breaks are stripped so the value stays a single script string
                    // literal. Base64 has no quote characters, so it needs no further escaping.
                    base64String = base64String.Replace("\r", "").Replace("\n", "");
                    // The data URI is always labelled JPEG, whichever picker supplied the bytes.
                    string eval = "PictureCallback('data:image/jpeg;base64," + base64String + "')";
                    webview?.Eval(eval);
                }
            });
        }

        private async Task<byte[]> TakePictureCamera()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                // Returns null on devices without a usable camera.
                if (!CrossMedia.Current.IsCameraAvailable ||
                    !CrossMedia.Current.IsTakePhotoSupported)
                {
                    return null;
                }

                // Scales the photo so its longer side is at most 640 pixels and saves it at JPEG
                // quality 80.
                var mediaOptions = new StoreCameraMediaOptions
                {
                    CompressionQuality = 80, // jpg Compression size
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 640,
                    DefaultCamera = CameraDevice.Rear,
                    SaveMetaData = true,
                };

                MediaFile file = await CrossMedia.Current.TakePhotoAsync(mediaOptions);
                if (file == null) return null;

                Stream stream = file.GetStream();
                long len = stream.Length;
                byte[] buff = new byte[len];
                // Uses a single read. If fewer bytes arrive than the stream length, the image is
                // treated as failed and null is returned instead of partial data.
                int read = await stream.ReadAsync(buff, 0, (int) len);

                if (read == 0 || read < len)
                {
                    stream.Dispose();
                    file.Dispose();
                    return null;
                }

                stream.Dispose();
                file.Dispose();
                return buff;
            }
            catch (Exception e)
            {
                // Errors are logged locally and to Firebase, then the method falls through to
                // return null.
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "TakePictureCamera", e.ToString());
                FirebaseExceptionLogger.LogException(e);
            }

            return null;
        }

        /// <summary>
        /// Same flow as TakePictureCamera, but it picks an existing photo, so no camera choice is
        /// needed.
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

                var mediaOptions = new PickMediaOptions
                {
                    CompressionQuality = 80, // jpg Compression size
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 640,
                    SaveMetaData = true,
                };

                MediaFile file = await CrossMedia.Current.PickPhotoAsync(mediaOptions);
                if (file == null) return null;

                Stream stream = file.GetStream();
                long len = stream.Length;
                byte[] buff = new byte[len];
                int read = await stream.ReadAsync(buff, 0, (int) len);

                if (read == 0 || read < len)
                {
                    stream.Dispose();
                    file.Dispose();
                    return null;
                }

                stream.Dispose();
                file.Dispose();
                return buff;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "TakePictureGallery", e.ToString());
                FirebaseExceptionLogger.LogException(e);
            }

            return null;
        }

        /// <summary>
        /// Holds the file bytes together with the name that the page callback receives.
        /// </summary>
        private class FilePickerResult
        {
            public byte[] data;
            public string fileName;
        }

        private void PickFile()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Limits the picker to PDF files, using a type identifier on iOS and a MIME
                    // type on Android.
                    var customFileType = new FilePickerFileType(
                        new Dictionary<DevicePlatform, IEnumerable<string>>
                        {
                            {DevicePlatform.iOS, new[] {"com.adobe.pdf"} },
                            {DevicePlatform.Android, new[] {"application/pdf"}}
                        });

                    var options = new PickOptions
                    {
                        FileTypes = customFileType
                    };
                    var result = await PickFile(options);
                    if (result != null)
                    {
                        var data = result.data;

                        if (data != null && data.Length > 0)
                        {
                            string base64String = System.Convert.ToBase64String(data, Base64FormattingOptions.None);
                            base64String = base64String.Replace("\r", "").Replace("\n", "");
                            // Backslashes are escaped before quotes so the added escapes are not
                            // doubled. For example, O'Brien.pdf becomes O\'Brien.pdf. A null name
                            // makes the concatenation below produce ''.
                            string safeFileName = result.fileName?.Replace("\\", "\\\\").Replace("'", "\\'")
                                .Replace("\r", "").Replace("\n", "");
                            // Calls the page with the file name and a PDF data URI.
                            string eval = "FilePickerCallback('" + safeFileName + "' , 'data:application/pdf;base64," + base64String + "')";
                            webview?.Eval(eval);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.ERROR, TAG, "PickFile", ex.ToString());
                }
            });
        }

        private async Task<FilePickerResult> PickFile(PickOptions options)
        {
            try
            {
                // Null means the user cancelled the picker.
                var fr = await FilePicker.PickAsync(options);
                if (fr == null) return null;
                
                Stream stream = await fr.OpenReadAsync();
                long len = stream.Length;
                byte[] buff = new byte[len];
                int read = 0, n;
                // Reads in a loop until the full length is read or a read returns 0. For example,
                // a 10000-byte file might arrive as 4096, 4096 and 1808 bytes.
                while (read < len && (n = await stream.ReadAsync(buff, read, (int) len - read)) > 0)
                    read += n;

                // A stream that ends early or is empty yields null rather than a partial file.
                if (read == 0 || read < len)
                {
                    stream.Dispose();
                    return null;
                }

                stream.Dispose();

                return new FilePickerResult()
                {
                    data = buff,
                    fileName = fr.FileName
                };
            }
            catch (Exception ex)
            {
                // Only logs locally; unlike the photo methods, errors are not sent to Firebase.
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "PickFile", ex.ToString());
            }

            return null;
        }

    }
}
