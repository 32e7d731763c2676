/*
 * Shows a product card for a barcode. The constructor binds a ProdottoVM with back and report
 * commands, then starts an ApiProductNewInput request whose answer arrives in OnApiCallComplete.
 * Depending on the HTTP status and response_type, the page leaves with an error, shows one of two
 * error views, or fills the view model with brand, description, photo, parts and extra infos.
 * Parts get callbacks that open an info sheet, whose HTML InfosDownload loads into a second
 * WebViewVM, or that push calendar and map pages. Page actions check currentBC.IsBusy and are
 * dropped while another one runs, and the scroll handler drives the header opacity and the image
 * parallax.
 */
using System;
using System.Threading.Tasks;
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Components;
using Fendenia.Frag;
using Fendenia.Resx;
using Fendenia.Services;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fendenia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CercaSchedaProdotto : BaseContentPage, IApiCallback
    {

        #region CostantI

        /// <summary>
        /// Tag passed to every Logger.Log call in this page.
        /// </summary>
        private const string TAG = "CercaSchedaProdotto";

        #endregion

        #region variabili

        /// <summary>
        /// Binding context of the page. Its IsBusy flag is the shared guard for back, map, calendar
        /// and report navigation.
        /// </summary>
        private ProdottoVM currentBC;

        /// <summary>
        /// Kept separately from product so the report form still gets the barcode when the lookup
        /// fails.
        /// </summary>
        private string barcode;

        /// <summary>
        /// Held so QueryProduct can skip a duplicate request and OnDisappearing can cancel a
        /// pending one.
        /// </summary>
        private ApiProductNewInput apiInput;

        /// <summary>
        /// Stays null after an HTTP error or a null output, and is set for every other response,
        /// including the not-found and not-handled ones.
        /// </summary>
        private ApiProductNewOutput product;

        #endregion

        #region costruttore e istanziazione

        public CercaSchedaProdotto(string barcode, BaseCV parentView) {
            InitializeComponent();
            this.barcode = barcode;
            this.currentBC = new ProdottoVM();
            // canExecute only disables the bound controls. GoBack and the report methods check
            // IsBusy again because OnBackPressed and the part callbacks call them directly.
            this.currentBC.BackCmd = new AsyncCommand(GoBack, canExecute: (_) => { return !(currentBC.IsBusy); });
            this.currentBC.SegnalaCmd = new AsyncCommand( ApriModuloSegnalaNoPhoto, canExecute: (_) => { return !(currentBC.IsBusy); });
            this.currentBC.PhotoCmd = new AsyncCommand(ApriModuloSegnalaPhoto, canExecute: (_) => { return !(currentBC.IsBusy); });
            BindingContext = currentBC;

            // The info sheet has its own view model, so its IsBusy flag is separate from the
            // page's flag.
            WebViewVM webViewVM = new WebViewVM();
            webViewVM.CloseCmd = new AsyncCommand(CloseInfoModalViewAsync, canExecute: (_) => { return !(webViewVM.IsBusy); });
            this.webview.BindingContext = webViewVM;
            

            // The spinner shown here is hidden again in OnApiCallCompleteProduct or in
            // OnDisappearing.
            QueryProduct(barcode);
            ProdottoLoadingSpinner.IsRunning = true;
            ProdottoLoadingSpinner.IsVisible = true;
        }

        #endregion

        #region Override
 
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Leaving the page cancels the pending product request and drops apiInput, so a later
            // QueryProduct builds a new input object.
            base.OnDisappearing();
            //annullo call
            if (apiInput!= null)
            {
                if (apiInput.IsExecuting())
                {
                    apiInput.Cancel();
                }
                apiInput = null;
            }
            //annullo spinner
            ProdottoLoadingSpinner.IsRunning = false;
            ProdottoLoadingSpinner.IsVisible = false;
        }

        protected override void OnBackPressed()
        {
            // With the info sheet open, back only closes the sheet and the page stays.
            if (this.modalwebview_cnt.IsVisible) {
                CloseInfoModalViewAsync().SafeFireAndForget();
                return;
            }
            GoBack().SafeFireAndForget();
        }

        #endregion


        // INIZIO ----------------------- LOGICA --------------------------

        private async Task GoBack() {

            // A second back press during PopAsync is ignored.
            if (currentBC.IsBusy) {
                return;
            }
            currentBC.IsBusy = true;

            try {
                await Shell.Current.Navigation.PopAsync(false);
            } catch (Exception exc) {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "GoBack", exc.ToString());
            }

            // Reached after the catch as well, so a failed PopAsync does not leave the page stuck
            // as busy.
            currentBC.IsBusy = false;
        }

        private void QueryProduct(string bcode)
        {
            if (this.apiInput == null)
            {
                apiInput = new ApiProductNewInput();
            }
            // The input object is reused, and a request made while one is still executing is
            // dropped.
            if (this.apiInput.IsExecuting())
            {
                return;
            }
            this.apiInput.barcode = bcode;            
            // This page is the callback, so the result comes back through OnApiCallComplete.
            this.apiInput.Execute<ApiProductNewOutput>(this);
        }

        // FINE ----------------------- LOGICA --------------------------

        #region api callbacks

        public void OnApiCallComplete(ApiInput input, System.Net.HttpStatusCode result, ApiOutput output)
        {
            // Dispatch compares exact runtime types, so any other input type is ignored.
            // ApiInfoPageInput results come from the InfosDownload.Download call in
            // OpenInfoModalView.
            if (input.GetType() == typeof(ApiProductNewInput)) {
                OnApiCallCompleteProduct((ApiProductNewInput)input, result, (ApiProductNewOutput)output);
                return;
            }
            if (input.GetType() == typeof(ApiInfoPageInput)) {
                OnApiCallCompleteInfoPage((ApiInfoPageInput)input, result, (ApiInfoPageOutput)output);
                return;
            }
        }


        /// <summary>
        /// Arrivata la risposta relativa al prodotto
        /// </summary>
        /// <param name="input"></param>
        /// <param name="result"></param>
        /// <param name="output"></param>
        public void OnApiCallCompleteProduct(ApiProductNewInput input, System.Net.HttpStatusCode result, ApiProductNewOutput output){

            // nascondo lo spinner
            ProdottoLoadingSpinner.IsRunning = false;
            ProdottoLoadingSpinner.IsVisible = false;

            #region gestione errori

            // se errore chiudo il popup con il messaggio di errore
            if (result != System.Net.HttpStatusCode.OK || output == null)
            {
                // A non-OK status and a null body are treated the same way: log, then show the
                // error.
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteProduct", "http error : "+ result);
                ShowProductLoadingError().SafeFireAndForget();
                return;
            }
            // Stored before the response_type checks, so ApriModuloSegnala can read the id even
            // for not-found results.
            product = output;

            // Response types 1, 2 and 6 show the not-found view, 7 shows the not-handled view, and
            // any other value binds the product.
            if (output.response_type == 1 || output.response_type == 2 || output.response_type == 6) {
                ShowProdottoNonTrovato();
                return;
            }

            if (output.response_type == 7) {
                ShowProdottoNonGestito();
                return;
            }

            #endregion

            SetupBindings();
        }

        private void OnApiCallCompleteInfoPage(ApiInfoPageInput input, System.Net.HttpStatusCode result, ApiInfoPageOutput output) {

            #region gestione errori

            // Only an HTTP error shows a modal. A null output or blank content is only logged, and
            // the sheet stays open with its title but no HTML.
            if (result != System.Net.HttpStatusCode.OK)
            {
                ErroreGenerico.DisplayErrorModal(AppResources.ErroreInfoPage);
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "http error : " + result);
                return;
            }
            if (output == null) {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "output is null");
                return;
            }
            if (string.IsNullOrWhiteSpace(output.content)) {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "content is null or empty");
                return;
            }
            #endregion

            // The WebViewVM set on the webview in the constructor receives the HTML.
            WebViewVM webviewVM = (WebViewVM) this.webview.BindingContext;
            if (webviewVM != null) {
                webviewVM.HtmlStr = output.content;
            }
        }

        #endregion


        private async Task ShowProductLoadingError() {
            
            // su android torno indietro
            if (Device.RuntimePlatform == "Android")
            {
                try
                {
                    await Shell.Current.Navigation.PopAsync(false);
                } catch (Exception e) {
                    Logger.Log(Logger.LogSeverity.ERROR, TAG, "ShowProductLoadingError", e.ToString());
                    FirebaseExceptionLogger.LogException(e);
                }
            }

            // mostro un errore
            await ErroreGenerico.DisplayErrorModal(AppResources.ErroreRicercaProdotto);
        }

        #region Scheda Prodotto

        /// <summary>
        /// Mostra un messaggio di prodotto non trovato nell'area del prdotto
        /// </summary>
        private void ShowProdottoNonTrovato()
        {
            // mostro la vista di errore e nascondo la vista con i pezzi
            this.ErrorCnt.IsVisible = true;
            // Same header state as when scrolled past the maximum: fully opaque and visible.
            this.ErrorCnt.IsEnabled = true;
            // modifico l'header
            currentBC!.OpacityHead = 1;
            currentBC!.IsHeaderVisible = true;
            // Carico il messaggio ricevuto nella scheda prodotto
            ProdottoNonTrovatoCV errorView = new ProdottoNonTrovatoCV();
            // Clearing first means repeated calls leave exactly one error view in the container.
            this.ErrorCnt.Children.Clear();
            this.ErrorCnt.Children.Add(errorView);
        }


        private void ShowProdottoNonGestito()
        {
            // mostro la vista di errore e nascondo la vista con i pezzi
            this.ErrorCnt.IsVisible = true;
            // Same steps as ShowProdottoNonTrovato, but it shows ProdottoNonGestitoCV instead.
            this.ErrorCnt.IsEnabled = true;
            // modifico l'header
            currentBC!.OpacityHead = 1;
            currentBC!.IsHeaderVisible = true;
            // Carico il messaggio ricevuto nella scheda prodotto
            ProdottoNonGestitoCV errorView = new ProdottoNonGestitoCV();
            this.ErrorCnt.Children.Clear();
            this.ErrorCnt.Children.Add(errorView);
        }

        private void SetupBindings()
        {
            // Starts from the top-of-scroll state: command buttons visible and reverse opacity at
            // 1.
            this.currentBC!.IsCommandVisible = true;
            this.currentBC!.ReverseOpacity = 1;

            this.currentBC.ProductId = this.product.id;
            // prendo le informazioni dal prodotto e le bindo
            this.currentBC!.Brand = product.brand;
            this.currentBC!.Desc = product.desc;
            this.currentBC!.PhotoUrl = product.image_url;
            this.currentBC!.IsPhotoVisible = true;

            // setup dei pezzi
            this.SetupBindingsParts();

            // setup delle info extra
            this.SetupBindingsExtraInfos();
        }

        private void SetupBindingsParts()
        {
            // converto il parts in un formato diverso e lo aggiungo al binding
            var partsConverted = BindingUtils.ConvertApiParts(product.parts, product.vBins, IsOpenInUI: false, OpenInfoModalView: this.OpenInfoModalView, OpenDetailsView: this.OpenDetailsView);
            this.currentBC!.Parts = partsConverted;
        }


        private void SetupBindingsExtraInfos()
        {
            // A null or empty list sets Infos to null, not to an empty list.
            if (product.infos == null ||product.infos.Count == 0)
            {
                this.currentBC!.Infos = null;
                return;
            }
            // Each API info is copied into its own ExtraInfoVM, keeping only id and content.
            var infos = new System.Collections.Generic.List<ExtraInfoVM>();
            foreach (var ei in product.infos) {
                var newEi = new ExtraInfoVM();
                newEi.InfoId = ei.id;
                newEi.Content = ei.content;
                infos.Add(newEi);
            }
            this.currentBC!.Infos = infos;
        }

        #endregion


        #region Frame delle informazioni

        /// <summary>
        /// Nasconde il modulo web per le info
        /// </summary>
        /// <returns></returns>
        private async Task CloseInfoModalViewAsync() {

            // The sheet's IsBusy flag stops a second close while the 500 ms animation runs.
            WebViewVM webviewVM = (WebViewVM) this.webview.BindingContext;
            if (webviewVM != null) {
                if (webviewVM.IsBusy) {
                    return;
                }
                webviewVM.IsBusy = true;
            }

            // Slide and fade start together. Only the fade is awaited before the container is
            // hidden.
            this.webview.TranslateTo(0, ScreenUtils.DeviceHeight, 500, Easing.CubicIn).SafeFireAndForget();
            await this.modaloverlay.FadeTo(0, 500, Easing.CubicIn);
            this.modalwebview_cnt.IsVisible = false;
            this.modalwebview_cnt.IsEnabled = false;

            //annullo
            if (webviewVM != null) {
                // Clearing the HTML keeps the previous content from showing when the sheet opens
                // for another bin.
                webviewVM.HtmlStr = "";
                webviewVM.IsBusy = false;
            }
        }

        /// <summary>
        /// Apre il modulo web per le informazioni
        /// </summary>
        /// <param name="bin"></param>
        private void OpenInfoModalView( BinVM bin){

            // This local hides the field of the same name and refers to the info sheet's view
            // model, not the page's.
            WebViewVM currentBC = (WebViewVM)this.webview.BindingContext;
            if (bin == null || this.webview == null)
            {
                return;
            }

            //effettuo la chiamata
            var parms = new System.Collections.Hashtable();
            // The page is requested by template type and bin id, and its HTML later arrives
            // through OnApiCallCompleteInfoPage.
            parms["PAGE_TEMPLATE_TYPE"] = ApiInfoPageType.SCHEDA_INFORMATIVA_VIRTUAL_BIN;
            parms["BIN_ID"] = bin.BinId;
            InfosDownload.Download(parms, this);

            // Title, color and icon come from the bin right away, while the HTML arrives
            // asynchronously.
            currentBC.Title = bin.Desc;
            currentBC.ColorUint = bin.ColorUint;
            currentBC.Icon = bin.Icon;

            //default
            this.webview.TranslationY = ScreenUtils.DeviceHeight;
            this.modaloverlay.Opacity = 0;

            this.modalwebview_cnt.IsEnabled = true;
            this.modalwebview_cnt.IsVisible = true;
            this.webview.TranslateTo(0, 0, 500, Easing.CubicOut);
            this.modaloverlay.FadeTo(0.6, 500, Easing.CubicOut);
        }

        private void OpenDetailsView(Prodotto_PartDetailsVM details) {
            // Details without a Bin are ignored, calendar ones included.
            if (details == null || details.Bin == null) {
                return;
            }
            // MAP_BIN and MAP_FILTER both go to ApriMappa, which picks the map tab. Other types do
            // nothing.
            switch (details.Type) {
                case PartDetailsType.CALENDAR:
                    this.ApriCalendario(details).SafeFireAndForget();
                    break;
                case PartDetailsType.MAP_BIN:
                    this.ApriMappa(details).SafeFireAndForget();
                    break;
                case PartDetailsType.MAP_FILTER:
                    this.ApriMappa(details).SafeFireAndForget();
                    break;
                default:
                break;
            }
        }

        #endregion

        #region Gestione segnalazioni

        private async Task ApriMappa(Prodotto_PartDetailsVM details) {

            // Same busy guard as GoBack, so a double tap pushes only one map page.
            if (currentBC.IsBusy) {
                return;
            }
            currentBC.IsBusy = true;

            // MAP_BIN details open collection points; every other type, including MAP_FILTER
            // from OpenDetailsView, opens circular economy points.
            if (details.Type == PartDetailsType.MAP_BIN) {

                MappaPoi newMap = new MappaPoi(MappeHome.TabMappeType.PUNTI_RACCOLTA, details.MapFilter);
                // The pushed page hides the tab bar. Both branches pass details.MapFilter to the
                // map.
                Shell.SetTabBarIsVisible(newMap, false);
                await Shell.Current.Navigation.PushAsync(newMap, true);

            } else {

                MappaPoi newMap = new MappaPoi(MappeHome.TabMappeType.PUNTI_ECONOMIA_CIRCOLARE, details.MapFilter);
                Shell.SetTabBarIsVisible(newMap, false);
                await Shell.Current.Navigation.PushAsync(newMap, true);
            }
            currentBC.IsBusy = false;
        }

        private async Task ApriCalendario(Prodotto_PartDetailsVM details)
        {
            // Same busy guard as ApriMappa, so a double tap pushes only one calendar page.
            if (currentBC.IsBusy)
            {
                return;
            }
            currentBC.IsBusy = true;
            // The calendar page is built without parameters and shown without the tab bar.
            Calendario modulo = new Calendario();
            Shell.SetTabBarIsVisible(modulo, false);
            await Shell.Current.Navigation.PushAsync(modulo, true);
            currentBC.IsBusy = false;
        }

        /// <summary>
        /// The camera and no-camera entry points share the busy guard and differ only in the
        /// startCamera flag.
        /// </summary>
        private async Task ApriModuloSegnalaPhoto() {
            if (currentBC.IsBusy) {
                return;
            }
            currentBC.IsBusy = true;
            await ApriModuloSegnala(startCamera: true);
            currentBC.IsBusy = false;
        }
        
        private async Task ApriModuloSegnalaNoPhoto() {
            if (currentBC.IsBusy) {
                return;
            }
            currentBC.IsBusy = true;
            await ApriModuloSegnala(startCamera: false);
            currentBC.IsBusy = false;
        }

        private async Task ApriModuloSegnala(bool startCamera ) {

            // dati per idonea gestione del modulo
            // se il prodotto non esiste passo solo il barcode
            bool manual = (this.product == null || this.product.id == 0);
            string barcodeToUse = this.barcode;
            string nameToUse = manual ? null : this.product.desc;
            // No photo is passed from here. With startCamera true, the form is asked to open the
            // camera itself.
            byte[] photoToUse = null;

            CercaSchedaProdottoSegnalazione modulo = new CercaSchedaProdottoSegnalazione(manual, barcodeToUse, nameToUse, photoToUse, startCamera: startCamera);
            Shell.SetTabBarIsVisible(modulo, false);
            await Shell.Current.Navigation.PushAsync(modulo, true);
        }




            #endregion

            // translation for header and image
        private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            // The header fades in over ScrollY 150 to 220, so totalLength is 70.
            const double minimum = 150;
            const double maximum = 220;
            const double totalLength = maximum - minimum;

            // The image moves at a third of the scroll speed. For example, ScrollY 90 gives -30.
            this.currentBC!.ImgTranslationY = (-1 * e.ScrollY / 3);

            // Command buttons show only at the top or while overscrolling (ScrollY at or below 0).
            if (e.ScrollY > 0)
            {
                this.currentBC!.IsCommandVisible = false;
            }
            else
            {
                this.currentBC!.IsCommandVisible = true;
            }

            if (e.ScrollY > minimum)
            {
                this.currentBC!.IsHeaderVisible = true;
                if (e.ScrollY < maximum)
                {
                    // For example, ScrollY 185 gives (185 − 150) / 70 = 0.5, so the header and the
                    // reverse elements are both half opaque.
                    double opacity = (e.ScrollY - minimum) / totalLength;
                    this.currentBC!.OpacityHead = opacity;
                    this.currentBC!.ReverseOpacity = 1 - opacity;
                }
                else
                {
                    this.currentBC!.OpacityHead = 1;
                    this.currentBC!.ReverseOpacity = 0;
                }
            }
            else
            {
                // At or below 150 the header is hidden and ReverseOpacity goes back to 1.
                // OpacityHead keeps its last value.
                this.currentBC!.ReverseOpacity = 1;
                this.currentBC!.IsHeaderVisible = false;

                //visto che metto una scala sulle immagini allora ho bisogno di gestire l'effetto elastic quando si fa lo scroll
                //Per far ciò prendo come valore "0" (la posizione in cui l'effetto scale è a 1) come spostamento a ritroso
                if (e.ScrollY < 0)
                {
                    // Overscroll above the top enlarges the image and its box together. For
                    // example, ScrollY −50 gives a scale of 1 + 0.006 × 50 = 1.3.
                    this.product_image.Scale = this.product_image_box.Scale = 1 + (0.006) * ((e.ScrollY * -1));
                }
            }
        }
    }
}
