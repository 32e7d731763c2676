/*
 * Lets hosting code plug behaviour into a WebView. Each Register method stores one callback in its
 * own field, replacing any earlier one. The matching Invoke method calls that callback, or does
 * nothing while the field is null, so callbacks must be registered before events arrive. Besides
 * callbacks, the class holds get/set state for a service key and for the token cookie's name,
 * value, domain and path. It answers CanGoBack through a supplied function.
 */
using System;
using Xamarin.Forms;

namespace Fendenia.Renderers
{
    public class InteractiveWebView : WebView
    {
        /// <summary>
        /// Hides the base WebView.CanGoBack, so code holding this view through a WebView reference
        /// reads the base property instead. Returns false until setCanGoBackFunc supplies a
        /// function, and afterwards returns that function's result on each read.
        /// </summary>
        public bool CanGoBack
        {
            get
            {
                return this.canGoBackFunc != null && this.canGoBackFunc();
            }
        }

        public static readonly string FendeniaInfoCookieName = "FendeniaInfo";
        public static readonly string DeviceInfoCookieName = "DeviceInfo";

        /// <summary>
        /// Each callback has one slot, and every slot is null until registered. An Invoke call made
        /// before registration is dropped without error.
        /// </summary>
        private Action<bool> loader_action = null;
        private Action qr_action = null;
        private Action<string> check_codice_action = null;
        private Action<string> open_external_action = null;
        private Action logout_action = null;
        private Action back_to_app_action = null;
        private Action take_picture_action = null;
        private Action take_picture_camera_action = null;
        private Action pick_file_action = null;
        private Action<string> update_token_value_action = null;

        private Func<bool> canGoBackFunc = null;

        /// <summary>
        /// These values are stored exactly as given, with no checks, and stay null until set;
        /// nothing in this class combines them into a cookie.
        /// </summary>
        private string service_key = null;
        private string token_cookie_name = null;
        private string token_cookie_value = null;
        private string token_cookie_path = null;
        private string token_cookie_domain = null;

        public InteractiveWebView() : base()
        {
        }

        /// <summary>
        /// Calling again replaces the earlier callback, and passing null unregisters it.
        /// </summary>
        public void RegisterLoaderAction(Action<bool> callback)
        {
            this.loader_action = callback;
        }

        public void InvokeLoaderAction(bool show_loader)
        {
            if (this.loader_action != null)
                this.loader_action(show_loader);
        }

        public void RegisterQRAction(Action action)
        {
            this.qr_action = action;
        }

        public void InvokeQRAction()
        {
            if (this.qr_action != null)
                this.qr_action();
        }

        public void RegisterCheckCodiceAction(Action<string> action)
        {
            this.check_codice_action = action;
        }

        public void InvokeCheckCodiceAction(string code)
        {
            if (this.check_codice_action != null)
                this.check_codice_action(code);
        }

        public void RegisterOpenExternalAction(Action<string> action)
        {
            this.open_external_action = action;
        }

        public void InvokeOpenExternalAction(string url)
        {
            if (this.open_external_action != null)
                this.open_external_action(url);
        }

        public void RegisterLogoutAction(Action action)
        {
            this.logout_action = action;
        }

        public void InvokeLogoutAction()
        {
            if (this.logout_action != null)
                this.logout_action();
        }

        public void RegisterBackToAppAction(Action action)
        {
            this.back_to_app_action = action;
        }

        public void InvokeBackToAppAction()
        {
            if (this.back_to_app_action != null)
                this.back_to_app_action();
        }

        public void RegisterTakePictureAction(Action action)
        {
            this.take_picture_action = action;
        }

        public void InvokeTakePictureAction()
        {
            if (this.take_picture_action != null)
                this.take_picture_action();
        }

        public void RegisterTakePictureCameraAction(Action action)
        {
            this.take_picture_camera_action = action;
        }

        public void InvokeTakePictureCameraAction()
        {
            if (this.take_picture_camera_action != null)
                this.take_picture_camera_action();
        }

        public void RegisterPickFileAction(Action action)
        {
            this.pick_file_action = action;
        }

        public void InvokePickFileAction()
        {
            if (this.pick_file_action != null)
                this.pick_file_action();
        }

        public void SetServiceKey(string key)
        {
            this.service_key = key;
        }

        public string GetServiceKey()
        {
            return this.service_key;
        }

        public void SetTokenCookieName(string name)
        {
            this.token_cookie_name = name;
        }

        public string GetTokenCookieName()
        {
            return this.token_cookie_name;
        }

        public void SetTokenCookieValue(string val)
        {
            this.token_cookie_value = val;
        }

        public string GetTokenCookieValue()
        {
            return this.token_cookie_value;
        }

        public void SetTokenCookieDomain(string domain)
        {
            this.token_cookie_domain = domain;
        }

        public string GetTokenCookieDomain()
        {
            return this.token_cookie_domain;
        }

        public void SetTokenCookiePath(string path)
        {
            this.token_cookie_path = path;
        }

        public string GetTokenCookiePath()
        {
            return this.token_cookie_path;
        }

        public void RegisterUpdateTokenValueAction(Action<string> action)
        {
            this.update_token_value_action = action;
        }

        /// <summary>
        /// Stores val as the token cookie value only when a callback is registered, then notifies
        /// that callback; with no callback, the stored value stays unchanged. Because the value is
        /// stored first, the callback already sees it through GetTokenCookieValue.
        /// </summary>
        public void InvokeUpdateTokenValueAction(string val)
        {
            if (this.update_token_value_action != null)
            {
                this.token_cookie_value = val;
                this.update_token_value_action(val);
            }
        }

        /// <summary>
        /// The function is called on every CanGoBack read rather than once; passing null brings
        /// back the false default.
        /// </summary>
        public void setCanGoBackFunc(Func<bool> fun)
        {
            this.canGoBackFunc = fun;
        }

        /// <summary>
        /// Clears only the loader and QR callbacks. Every other callback, the CanGoBack function
        /// and the key and cookie fields keep their values, so later Invoke calls can still reach
        /// them.
        /// </summary>
        public void Cleanup()
        {
            this.loader_action = null;
            this.qr_action = null;
        }
    }
}
