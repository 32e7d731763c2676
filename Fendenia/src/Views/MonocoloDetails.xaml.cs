/*
 * Shows the parts of a recognised item, built from the product result or else the generic result,
 * and sends a validation call marking the photo as correct as soon as the page is built. Each part
 * gets two callbacks: one slides up a web view modal and downloads an info page for a bin, the
 * other pushes a calendar or map page. API responses arrive through OnApiCallComplete, where only
 * info page responses are acted on, filling the modal's HTML. The page view model's IsBusy flag
 * keeps back navigation and page pushes from overlapping, while the web view model has its own
 * IsBusy for closing the modal.
 */
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.ViewModel;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fendenia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MonocoloDetails : BaseContentPage, IApiCallback
    {
        /// <summary>
        /// Tag passed to every Logger call on this page.
        /// </summary>
        private const string TAG = "MonocoloDetails";

        /// <summary>
        /// Page view model whose IsBusy is shared by GoBack, ApriMappa and ApriCalendario, so only
        /// one of them runs at a time; the local variables named bc in the modal methods are the
        /// web view model instead.
        /// </summary>
        private MonocoloDetailsVM bc;

        public MonocoloDetails(ApiMonocoloGetStatusOutput found_item, int photo_id)
        {
            InitializeComponent();

            this.bc = new MonocoloDetailsVM();
            BindingContext = bc;

            // The back command reports itself disabled while any of the guarded navigations is
            // running.
            bc.BackCmd = new AsyncCommand(GoBack, (object _) => !bc.IsBusy);

            List<Prodotto_PartVM> parts = null;
            // Product data wins over generic data; when both are null, Parts is set to null.
            if (found_item.product != null)
            {
                ApiProductNewOutput parts_out = found_item.product;
                parts = BindingUtils.ConvertApiParts(
                    parts_out.parts, parts_out.vBins, false,
                    OpenInfoModalView,
                    OpenDetailsView);
            }
            else if (found_item.generic != null)
            {
                ApiGenericDetailsOutput parts_out = found_item.generic;
                // The single generic detail is wrapped in a one-element list so the same converter
                // used for products applies.
                parts = BindingUtils.ConvertApiParts(
                    new List<ApiProductPartNew> { parts_out.genericDetails }, parts_out.vBins, false,
                    OpenInfoModalView,
                    OpenDetailsView);
            }

            bc.Parts = parts;

            // The modal gets its own view model, so its busy flag does not block page navigation.
            WebViewVM webviewVM = new WebViewVM();
            webviewVM.CloseCmd = new AsyncCommand(CloseInfoModalViewAsync, (object _) => !webviewVM.IsBusy);
            webview.BindingContext = webviewVM;


            // The request is fired without awaiting it.
            ApiMonocoloValidationInput validationIn = new ApiMonocoloValidationInput();
            validationIn.correct = true;
            validationIn.photoId = photo_id;
            validationIn.Execute<ApiMonocoloValidationOutput>(this);
        }



        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
        {
            // The exact-type comparison routes only ApiInfoPageInput itself; any other input
            // reaching this callback is ignored.
            if (input.GetType() == typeof(ApiInfoPageInput))
                OnApiCallCompleteInfoPage((ApiInfoPageInput)input, result, (ApiInfoPageOutput)output);
        }
        private void OnApiCallCompleteInfoPage(ApiInfoPageInput input, HttpStatusCode result, ApiInfoPageOutput output)
        {
            // On an HTTP failure the user sees an error modal, and the already opened modal keeps
            // its previous HTML.
            if (result != HttpStatusCode.OK)
            {
                ErroreGenerico.DisplayErrorModal(Resx.AppResources.ErroreInfoPage);
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(OnApiCallCompleteInfoPage), $"http error : {result.ToString()}");
                return;
            }
            // A missing or blank body is only logged, with no message shown to the user.
            if (output == null)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(OnApiCallCompleteInfoPage), "output is null");
                return;
            }
            else if (string.IsNullOrWhiteSpace(output.content))
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(OnApiCallCompleteInfoPage), "content is null or empty");
                return;
            }

            WebViewVM webviewVM = (WebViewVM)webview.BindingContext;
            if (webviewVM != null)
            {
                webviewVM.HtmlStr = output.content;
            }
        }



        private void OpenInfoModalView(BinVM bin)
        {
            WebViewVM bc = (WebViewVM)webview.BindingContext;
            if (bin == null || webview == null)
                return;

            // The download completes later through OnApiCallComplete, so the header fields below
            // appear at once while the HTML fills in afterwards.
            Hashtable query = new Hashtable
            {
                { "PAGE_TEMPLATE_TYPE", ApiInfoPageType.SCHEDA_INFORMATIVA_VIRTUAL_BIN },
                { "BIN_ID", bin.BinId },
            };
            Services.InfosDownload.Download(query, this);

            bc.Title = bin.Desc;
            bc.ColorUint = bin.ColorUint;
            bc.Icon = bin.Icon;

            // The modal starts one screen height below view with a transparent overlay, then
            // slides up and fades the overlay to 0.6 over 500 ms; neither animation is awaited.
            webview.TranslationY = ScreenUtils.DeviceHeight;
            modaloverlay.Opacity = 0;
            modalwebview_cnt.IsEnabled = true;
            modalwebview_cnt.IsVisible = true;

            webview.TranslateTo(0, 0, 500, Easing.CubicOut);
            modaloverlay.FadeTo(.6, 500, Easing.CubicOut);
        }
        private void OpenDetailsView(Prodotto_PartDetailsVM details)
        {
            if (details == null || details.Bin == null)
                return;

            // Detail types other than calendar and the two map types do nothing.
            switch (details.Type)
            {
                case PartDetailsType.CALENDAR:
                    ApriCalendario(details).SafeFireAndForget();
                    break;
                case PartDetailsType.POI:
                case PartDetailsType.POI_OWNED:
                    ApriMappa(details).SafeFireAndForget();
                    break;
            }
        }


        #region MODAL
        private async Task CloseInfoModalViewAsync()
        {
            WebViewVM bc = (WebViewVM)webview.BindingContext;
            if (bc != null)
            {
                // A second close request during the closing animation is dropped.
                if (bc.IsBusy)
                    return;
                bc.IsBusy = true;
            }

            // The slide-down runs alongside the fade; both take 500 ms, so the container is hidden
            // once the awaited fade ends.
            webview.TranslateTo(0, ScreenUtils.DeviceHeight, 500, Easing.CubicIn).SafeFireAndForget();
            await modaloverlay.FadeTo(0, 500, Easing.CubicIn);
            modalwebview_cnt.IsVisible = false;
            modalwebview_cnt.IsEnabled = false;
            if (bc != null)
            {
                // Clearing the HTML keeps the next bin from briefly showing this page's content
                // before its own download arrives.
                bc.HtmlStr = "";
                bc.IsBusy = false;
            }
        }
        #endregion


        #region NAVIGATION
        private async Task ApriMappa(Prodotto_PartDetailsVM details)
        {
            if (bc.IsBusy)
                return;

            bc.IsBusy = true;

            // POI opens the collection points tab, and POI_OWNED opens the circular economy tab,
            // both using the detail's map filter.
            if (details.Type == PartDetailsType.POI)
            {
                MappaPoi mappaPoi = new MappaPoi(MappeHome.TabMappeType.PUNTI_RACCOLTA, details.MapFilter);
                Shell.SetTabBarIsVisible(mappaPoi, false);
                await Shell.Current.Navigation.PushAsync(mappaPoi, true);
            }
            else
            {
                MappaPoi mappaPoi = new MappaPoi(MappeHome.TabMappeType.PUNTI_ECONOMIA_CIRCOLARE, details.MapFilter);
                Shell.SetTabBarIsVisible(mappaPoi, false);
                await Shell.Current.Navigation.PushAsync(mappaPoi, true);
            }

            // Cleared only after the push completes.
            bc.IsBusy = false;
        }
        private async Task ApriCalendario(Prodotto_PartDetailsVM details)
        {
            if (bc.IsBusy)
                return;

            bc.IsBusy = true;

            Calendario calendario = new Calendario();
            Shell.SetTabBarIsVisible(calendario, false);
            await Shell.Current.Navigation.PushAsync(calendario, true);

            bc.IsBusy = false;
        }
        protected override void OnBackPressed()
        {
            // Hardware back first closes an open info modal and only leaves the page when no modal
            // is showing.
            if (modalwebview_cnt.IsVisible)
                CloseInfoModalViewAsync().SafeFireAndForget();
            else
                GoBack().SafeFireAndForget();
        }
        private async Task GoBack()
        {
            if (bc.IsBusy)
                return;

            bc.IsBusy = true;
            // A failed pop is logged locally and sent to Firebase, and IsBusy is still cleared so
            // the page stays usable.
            try
            {
                await Shell.Current.Navigation.PopAsync(false);
            }
            catch (System.Exception e)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(GoBack), e.ToString());
                FirebaseExceptionLogger.LogException(e);
            }
            bc.IsBusy = false;
        }
        #endregion


        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }


    }
}
