using System;
using Android.Webkit;
using Fendenia.Renderers;
using Java.Interop;

namespace Fendenia.Droid.Renderers
{
    /// <summary>
    /// The JavaScript object "AndroidBridge" of the interactive web view. Each method the page
    /// calls runs the InteractiveWebView action of the same name. Results go back to the page
    /// through its own functions: QrCallback(code) after qrScan, PictureCallback(dataUri) after
    /// takePicture / takePictureCamera, FilePickerCallback(name, dataUri) after pickFile.
    /// Android calls these methods on a background thread.
    /// </summary>
    public class InteractiveWebViewBridge : Java.Lang.Object
    {
        private readonly WeakReference<InteractiveWebViewRenderer> renderer;

        public InteractiveWebViewBridge(InteractiveWebViewRenderer renderer)
        {
            this.renderer = new WeakReference<InteractiveWebViewRenderer>(renderer);
        }

        private InteractiveWebView WebView
        {
            get
            {
                return renderer.TryGetTarget(out var r) ? r.Element as InteractiveWebView : null;
            }
        }

        [JavascriptInterface]
        [Export("loader")]
        public void Loader(bool show)
        {
            WebView?.InvokeLoaderAction(show);
        }

        [JavascriptInterface]
        [Export("qrScan")]
        public void QrScan()
        {
            WebView?.InvokeQRAction();
        }

        [JavascriptInterface]
        [Export("checkCode")]
        public void CheckCode(string code)
        {
            WebView?.InvokeCheckCodiceAction(code);
        }

        /// <summary>
        /// url: the address, UTF-8 and base64 encoded.
        /// </summary>
        [JavascriptInterface]
        [Export("openExternal")]
        public void OpenExternal(string url)
        {
            WebView?.InvokeOpenExternalAction(url);
        }

        [JavascriptInterface]
        [Export("logout")]
        public void Logout()
        {
            WebView?.InvokeLogoutAction();
        }

        [JavascriptInterface]
        [Export("backToApp")]
        public void BackToApp()
        {
            WebView?.InvokeBackToAppAction();
        }

        [JavascriptInterface]
        [Export("takePicture")]
        public void TakePicture()
        {
            WebView?.InvokeTakePictureAction();
        }

        [JavascriptInterface]
        [Export("takePictureCamera")]
        public void TakePictureCamera()
        {
            WebView?.InvokeTakePictureCameraAction();
        }

        [JavascriptInterface]
        [Export("pickFile")]
        public void PickFile()
        {
            WebView?.InvokePickFileAction();
        }

        [JavascriptInterface]
        [Export("updateToken")]
        public void UpdateToken(string token)
        {
            WebView?.InvokeUpdateTokenValueAction(token);
        }
    }
}
