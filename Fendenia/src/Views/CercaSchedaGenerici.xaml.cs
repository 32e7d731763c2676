/*
 * Shows the details of one item chosen by genId, plus a slide-up web view modal for info pages.
 * The constructor binds the view models, sends an analytics read event and starts the details
 * request. Responses come back through OnApiCallComplete, which picks a handler by the input's
 * type: either it fills the parts and extra infos, or it puts HTML into the modal. Each part gets
 * callbacks that open the info modal or navigate to the map or the calendar. The page view model's
 * IsBusy flag keeps back, map and calendar navigation from overlapping, and the web view model has
 * its own IsBusy flag for closing the modal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Renderers;
using Fendenia.Services;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Xamarin.Forms.Xaml;
using Fendenia.ViewModel;
using Plugin.Media;
using Xamarin.Forms;
using ZXing;
using Calendario = Fendenia.Views.Calendario;

using static Fendenia.Utils.Logger;

namespace Fendenia.Views {
    public partial class CercaSchedaGenerici : BaseContentPage, IApiCallback {
        private const string TAG = "CercaSchedaGenerici";
        /// <summary>
        /// Page view model. GoBack, ApriMappa and ApriCalendario all check and set its IsBusy flag,
        /// so only one of these navigation tasks runs at a time.
        /// </summary>
        CercaSchedaGenericiVM currentBC;
        int genId;
        /// <summary>
        /// Kept in a field across calls so that IsExecuting can spot a request still in flight; it
        /// is created lazily in GetGenericData.
        /// </summary>
        ApiGenericDetailsInput apiInput;
        public CercaSchedaGenerici (int genId, string genDesc) {
            InitializeComponent (); 

            // genDesc is shown as Desc straight away, until SetupBindings replaces it with the
            // description from the response.
            this.genId = genId;
            this.currentBC = new CercaSchedaGenericiVM {
                Desc = genDesc
            };
            BindingContext = currentBC;
            // The command is disabled while busy, but GoBack checks IsBusy again because
            // OnBackPressed calls it directly, bypassing canExecute.
            currentBC.BackCmd = new AsyncCommand (
                execute: GoBack,
                canExecute: (_) => !currentBC.IsBusy
            );


            // The modal has its own view model and its own IsBusy flag, so a page navigation in
            // progress does not block closing the modal.
            WebViewVM webViewVM = new WebViewVM();
            webViewVM.CloseCmd = new AsyncCommand (
                execute: CloseInfoModalViewAsync,
                canExecute: (_) => !webViewVM.IsBusy
            );
            webview.BindingContext = webViewVM;


            string classname = this.GetType().Name;
            Fendenia.Utils.FirebaseAnalyticsUtils.Tracker.SendGenericReadEvent(classname, genId);            

            // The request starts in the constructor, and its result arrives later in
            // OnApiCallComplete.
            GetGenericData();
        }

        private void SetupBindings(ApiGenericDetailsOutput api_output){
            currentBC.Desc = api_output.genericDetails.desc;
            // The single genericDetails is wrapped in a one-element list to fit ConvertApiParts.
            // The two handlers passed in let each resulting part open the info modal or the
            // details view.
            List<Prodotto_PartVM> parts = BindingUtils.ConvertApiParts( 
                    new List<ApiProductPartNew>{ api_output.genericDetails }, 
                    api_output.vBins,
                    true,
                    OpenInfoModalView,
                    OpenDetailsView
            );
            currentBC.Parts = parts;
        }
        protected override void OnAppearing ()
        {
            base.OnAppearing ();

        }
        protected override void OnDisappearing ()
        {
            base.OnDisappearing ();

        }
        protected override void OnBackPressed(){            
            // While the modal is visible, back closes it instead of leaving the page.
            if ( modalwebview_cnt.IsVisible ) { //Controllo che la modale sia aperta
                CloseInfoModalViewAsync().SafeFireAndForget();
                return;
            }
            GoBack().SafeFireAndForget();
        }
        private async Task GoBack(){
            if ( currentBC.IsBusy ) { //Controllo che non ci sia un altro task in esecuzione
                return;
            }
            currentBC.IsBusy = true;
            try
            {
                await Shell.Current.Navigation.PopAsync(animated: false);
            }
            catch (Exception ex)
            {
                Fendenia.Utils.Logger.Log(type: LogSeverity.ERROR, TAG, nameof(GoBack), ex.ToString());
                FirebaseExceptionLogger.LogException(ex: ex);
            }
            
            // This runs after the catch, so a failed pop still unlocks the page.
            currentBC.IsBusy = false;
        }   

        private void GetGenericData(){
            if ( apiInput == null ) {
                apiInput = new ApiGenericDetailsInput();
            }

            //Controllo che non ci sia un'altra chiamata in corso
            if ( apiInput.IsExecuting() ) {
                return;
            }

            apiInput.genericId = genId;
            apiInput.Execute<ApiGenericDetailsOutput>(cb: this);
        }

        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output){
            // Dispatch compares exact runtime types; any other input type is ignored. The casts on
            // output assume it matches the input's kind.
            if ( input.GetType() == typeof(ApiGenericDetailsInput) ) {
                OnApiCallCompleteGenericDetails(input: (ApiGenericDetailsInput) input, result: result, output: (ApiGenericDetailsOutput) output);
            } else if ( input.GetType() == typeof(ApiInfoPageInput) ) {
                OnApiCallCompleteInfoPage(input: (ApiInfoPageInput) input, result: result, output: (ApiInfoPageOutput) output);
            }
        }

        public void OnApiCallCompleteGenericDetails(ApiGenericDetailsInput input, HttpStatusCode result, ApiGenericDetailsOutput output){
            // On a non-OK status nothing is bound; the error path runs instead.
            if ( result != HttpStatusCode.OK ) {
                Logger.Log(LogSeverity.ERROR, TAG, "OnApiCallComplete", "http error : " + result);
                ShowError().SafeFireAndForget();
                return;
            }

            SetupBindings(api_output: output);
            // Extra infos are filled only after the parts bindings are set.
            PopolaExtraInfo(output.infos);
        }

        private async Task ShowError(){
            // On Android the page is popped before the error modal appears; on other platforms the
            // page stays open under the modal. If the pop fails, it is logged and the modal is
            // still shown.
            if ( Device.RuntimePlatform == Device.Android ) {
                try {
                    await Shell.Current.Navigation.PopAsync(animated: false);
                } catch (Exception exc) {
                    Log (type: LogSeverity.ERROR, TAG, nameof(ShowError), exc.ToString ());
                }
            }
            await ErroreGenerico.DisplayErrorModal(msg: Resx.AppResources.ErroreDati);
        }   

        private void OnApiCallCompleteInfoPage(ApiInfoPageInput input, HttpStatusCode result, ApiInfoPageOutput output){
            if ( result != HttpStatusCode.OK ) {
                // The error modal is not awaited, so logging and the return happen right away.
                ErroreGenerico.DisplayErrorModal(msg: Resx.AppResources.ErroreInfoPage);
                Logger.Log(LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "http error : " + result);
                return;
            }
            // Null output or blank content is only logged, and HtmlStr is left as it was (empty
            // after a previous close).
            if ( output == null ) {
                Logger.Log(LogSeverity.ERROR, TAG, nameof(OnApiCallCompleteInfoPage), "output is null");
                return;
            }
            if ( String.IsNullOrWhiteSpace( output.content ) ) {
                Logger.Log(LogSeverity.ERROR, TAG, nameof(OnApiCallCompleteInfoPage), "content is null or empty");
                return;
            }
            WebViewVM webviewVM = (WebViewVM)webview.BindingContext;
            if ( webviewVM != null ) {
                webviewVM.HtmlStr = output.content;
            }
        }

        private void PopolaExtraInfo(List<ApiExtraInfo> extraInfos){
            // Both null and an empty list set Infos to null rather than to an empty collection.
            if ( extraInfos == null || extraInfos.Count == 0 ) {
                currentBC.Infos = null;
                return;
            }
            List<ExtraInfoVM> listVM = new List<ExtraInfoVM>();
            // One ExtraInfoVM is made per entry, in the same order as the API list.
            foreach ( ApiExtraInfo apiInfo in extraInfos ) {
                ExtraInfoVM infoVM = new ExtraInfoVM();
                infoVM.InfoId = apiInfo.id;
                infoVM.Content = apiInfo.content;
                listVM.Add(infoVM);
            }
            currentBC.Infos = listVM;
        }

        private async Task CloseInfoModalViewAsync(){
            WebViewVM webviewVM = (WebViewVM)webview.BindingContext;
            // With no view model there is no busy guard, so repeated closes can overlap.
            if ( webviewVM != null ) {
                if ( webviewVM.IsBusy ) { //Controllo che non ci sia un altro task in esecuzione
                    return;
                }
                webviewVM.IsBusy = true;
            }
            
            //Animazione di chiusura
            (webview.TranslateTo (x: 0, y: ScreenUtils.DeviceHeight, length: 500, easing: Easing.CubicIn)).SafeFireAndForget();
            await modaloverlay.FadeTo(opacity: 0, length: 500, easing: Easing.CubicIn);
            modalwebview_cnt.IsVisible = false;
            modalwebview_cnt.IsEnabled = false;

            if ( webviewVM != null ) {
                // HtmlStr is cleared so that the next open does not show the previous bin's page
                // while the new download is pending.
                webviewVM.HtmlStr = "";
                webviewVM.IsBusy = false;
            }            
        }

        private void OpenInfoModalView(BinVM bin){
            WebViewVM webviewVM = (WebViewVM)webview.BindingContext;
            if ( bin == null || webviewVM == null ) {
                return;
            }
            
            // The info page request is keyed by template type and bin id. Its response reaches
            // OnApiCallComplete as an ApiInfoPageInput and fills HtmlStr.
            Hashtable input = new Hashtable ();
            input["PAGE_TEMPLATE_TYPE"] = ApiInfoPageType.SCHEDA_INFORMATIVA_VIRTUAL_BIN;
            input["BIN_ID"] = bin.BinId;
            
            InfosDownload.Download(input, apiCallback: this);
            
            webviewVM.Title = bin.Desc;
            webviewVM.ColorUint = bin.ColorUint;
            webviewVM.Icon = bin.Icon;

            // The modal starts off-screen below and the overlay transparent, before it is made
            // visible, so the animation slides up from the bottom instead of flashing in place.
            webview.TranslationY = ScreenUtils.DeviceHeight;
            modaloverlay.Opacity = 0;

            modalwebview_cnt.IsEnabled = true;
            modalwebview_cnt.IsVisible = true;

            webview.TranslateTo (x: 0, y: 0, length: 500, easing: Easing.CubicOut);
            // The overlay fades only to 0.6, leaving the page dimmed but visible behind the modal.
            modaloverlay.FadeTo (opacity: 0.6, length: 500, easing: Easing.CubicOut);
        }

        private void OpenDetailsView(Prodotto_PartDetailsVM details){
            if ( details == null ) {
                return;
            }
            // Details without a Bin are ignored, as are types other than CALENDAR, POI and
            // PLAST_ECONOMY.
            if ( details.Bin == null ) {
                return;
            }

            switch (details.Type) {
                case PartDetailsType.CALENDAR: {
                    (ApriCalendario(details: details)).SafeFireAndForget();
                    return;
                }
                case PartDetailsType.POI:
                case PartDetailsType.PLAST_ECONOMY: {
                    (ApriMappa(details: details)).SafeFireAndForget();
                    return;
                }
                default:
                    break;
            }
        } 

        private async Task ApriMappa(Prodotto_PartDetailsVM details){
            if ( currentBC.IsBusy ) { //Evito che il task venga lanciato più volte durante la transizione
                return;
            }
            currentBC.IsBusy = true;

            // POI opens the collection-points map; PLAST_ECONOMY, the only other type routed here,
            // opens the circular-economy map. In both cases MapFilter preselects the bin filter.
            if ( details.Type == PartDetailsType.POI ) {
                MappaPoi page = new MappaPoi(poisType: MappeHome.TabMappeType.PUNTI_RACCOLTA, preSelFilterBins: details.MapFilter);
                Shell.SetTabBarIsVisible(page, false );
                await Shell.Current.Navigation.PushAsync(page: page, animated: true);
            } else {
                MappaPoi page = new MappaPoi(poisType: MappeHome.TabMappeType.PUNTI_ECONOMIA_CIRCOLARE, preSelFilterBins: details.MapFilter);
                Shell.SetTabBarIsVisible(page, false );
                await Shell.Current.Navigation.PushAsync(page: page, animated: true);
            }

            currentBC.IsBusy = false;
        }

        private async Task ApriCalendario(Prodotto_PartDetailsVM details){
            if ( currentBC.IsBusy ) { //Evito che il task venga lanciato più volte durante la transizione
                return;
            }
            currentBC.IsBusy = true;

            // The calendar opens without any data from the details, and its tab bar is hidden like
            // the map's.
            Calendario page = new Calendario();
            Shell.SetTabBarIsVisible(page, false );
            await Shell.Current.Navigation.PushAsync(page: page, animated: true);

            currentBC.IsBusy = false;
        }
    }
}
