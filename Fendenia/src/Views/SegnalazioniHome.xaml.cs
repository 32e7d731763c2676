/*
 * Runs a Xamarin.Forms page that, on construction, starts two downloads: the info page HTML
 * through InfosDownload and the list of degradation report types. Both results come back through
 * OnApiCallComplete, which routes them by the runtime type of the input. The info result fills the
 * view model's IntroHtml, and the types result fills reportTypes and sets reportTypesDownloaded.
 * The proceed command does nothing until that flag is set, then checks location services and
 * permission before pushing the category page or the send page. The view model's IsBusy flag is
 * shared by the types request, the command's can-execute check and back navigation.
 */
using System;
using Fendenia.Views;
using Fendenia.ViewModel;
using Xamarin.Forms;
using Fendenia.Utils;
using Fendenia.Utils.Localization;
using Fendenia.Api.Output;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Threading.Tasks;
using System.Collections.Generic;
using Fendenia.Utils.Command;
using Fendenia.Api.Input;
using Fendenia.Utils.GeoLocation;
using Fendenia.Services;
using System.Collections;
using Fendenia.Api;
using Fendenia.Resx;
using System.Net;

namespace Fendenia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SegnalazioniHome : BaseContentPage, IApiCallback
    {
        private const string TAG = "SegnalazioniHome";

        /// <summary>
        /// View model and BindingContext; its IsBusy flag also works as a re-entry guard for this
        /// page.
        /// </summary>
        private SegnalazioniHomeVM bc;

        private List<ApiDegradoType> reportTypes;

        /// <summary>
        /// Set only after a types response with status OK, even when the output is null, so Procedi
        /// can go on with an empty list.
        /// </summary>
        private bool reportTypesDownloaded;

        public SegnalazioniHome()
        {
            InitializeComponent();

            this.bc = new SegnalazioniHomeVM();
            BindingContext = bc;

            // The can-execute predicate reads bc.IsBusy, so the command counts as unavailable
            // while the types request or a back navigation holds the flag.
            bc.ProcediCmd = new AsyncCommand(Procedi, _ => !bc.IsBusy, null, false);

            // Must run after bc is assigned, because QueryDegradoTypes reads and sets bc.IsBusy.
            QueryDegradoTypes();
            QueryInfo();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            InfosDownload.Cancel();
        }

        protected override void OnBackPressed()
        {
            NavBack().SafeFireAndForget();
        }

        // pagina informativa
        private void QueryInfo()
        {
            ApiInfoPageType pageType = ApiInfoPageType.SCHEDA_INFORMATIVA_DEGRADO;

            InfosDownload.Download(new Hashtable()
            {
                { "PAGE_TEMPLATE_TYPE", pageType },
                { "AREA_ID", 0 },
                { "BIN_ID", 0 },
                { "POI_ID", 0 }
            }, this);
        }

        // tipi di degrado
        private void QueryDegradoTypes()
        {
            ApiDegradoTypesInput request = new ApiDegradoTypesInput();

            if (request.IsExecuting()) return;

            if (bc.IsBusy) return;
            // Cleared at the start of OnApiCallCompleteDegradoTypes, before the status is checked,
            // so both success and HTTP errors release it.
            bc.IsBusy = true;

            request.Execute<ApiDegradoTypesOutput>(this);
        }

        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
        {
            // Exact type comparison, not a type test, so subclasses of these inputs and any other
            // input types are ignored.
            if (input.GetType() == typeof(ApiInfoPageInput))
            {
                OnApiCallCompleteInfoPage((ApiInfoPageInput)input, result, (ApiInfoPageOutput)output);
                return;
            }

            if (input.GetType() == typeof(ApiDegradoTypesInput))
            {
                OnApiCallCompleteDegradoTypes((ApiDegradoTypesInput)input, result, (ApiDegradoTypesOutput)output);
                return;
            }
        }

        private void OnApiCallCompleteInfoPage(ApiInfoPageInput input, HttpStatusCode result, ApiInfoPageOutput output)
        {
            // Any status other than OK, for example 404, logs the error and shows the generic
            // data-error modal, leaving IntroHtml unchanged.
            if (result != HttpStatusCode.OK)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "http error : " + result.ToString());
                ErroreGenerico.DisplayErrorModal(AppResources.ErroreDati).SafeFireAndForget();
                return;
            }

            // Whitespace-only content counts as empty.
            if (output == null || string.IsNullOrWhiteSpace(output.content))
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "content is null or empty");
                ErroreGenerico.DisplayErrorModal(AppResources.ErroreDati).SafeFireAndForget();
                return;
            }

            bc.IntroHtml = output.content;
        }

        private void OnApiCallCompleteDegradoTypes(ApiDegradoTypesInput input, HttpStatusCode result, ApiDegradoTypesOutput output)
        {
            bc.IsBusy = false;

            if (result != HttpStatusCode.OK)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteDegradoTypes", "http error : " + result.ToString());
                ErroreGenerico.DisplayErrorModal(AppResources.ErroreDati).SafeFireAndForget();
                return;
            }

            // With status OK and null output, reportTypes keeps its earlier value, null the first
            // time, which Procedi treats as having no categories.
            if (output != null)
            {
                reportTypes = output.report_types;
            }

            reportTypesDownloaded = true;
        }

        private async Task Procedi()
        {
            // Returns without feedback until a successful types response arrives; after an HTTP
            // error the flag stays false.
            if (!reportTypesDownloaded) return;

            IGeoLocationUtils glu = DependencyService.Get<IGeoLocationUtils>();

            if (!glu.IsGeoLocationEnabled())
            {
                // On iOS only a notice is shown. On other platforms the user is asked and may be
                // sent to location settings. In both cases this tap ends here and must be
                // repeated.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await Alert.DisplayAlert(this, Alert.AlertType.ALERT, AppResources.ImpostazioniLocalizzazione);
                    return;
                }

                bool goIn = await Alert.DisplayAlertQuestion(this, Alert.AlertType.ALERT, AppResources.ImpostazioniLocalizzazione + "?");

                if (goIn) glu.OpenGeoLocationSettings();
                return;
            }

            PermissionStatus permissionStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            // The permission is requested only when it is not already granted; any other result
            // then leads to the permission-error alert.
            if (permissionStatus != PermissionStatus.Granted) permissionStatus = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

            if (permissionStatus == PermissionStatus.Granted)
            {
                // A missing or empty list skips the category choice and opens the send page with 0
                // as its argument.
                if (reportTypes == null || reportTypes.Count == 0)
                {
                    SegnalazioniInvio segnalazioniInvio = new SegnalazioniInvio(0);
                    Shell.SetTabBarIsVisible(segnalazioniInvio, false);
                    await Shell.Current.Navigation.PushAsync(segnalazioniInvio);
                }
                else
                {
                    SegnalazioniCategoria segnalazioniCategoria = new SegnalazioniCategoria(reportTypes);
                    Shell.SetTabBarIsVisible(segnalazioniCategoria, false);
                    await Shell.Current.Navigation.PushAsync(segnalazioniCategoria);
                }
            }
            else await Alert.DisplayAlert(this, Alert.AlertType.ALERT, AppResources.ErrorePermessiPosizione);
        }

        public void GoBack(object sender, System.EventArgs e)
        {
            NavBack().SafeFireAndForget();
        }

        private async Task NavBack()
        {
            // Ignores repeated taps from GoBack or the back button, and also waits while the types
            // request holds the flag.
            if (bc.IsBusy) return;
            bc.IsBusy = true;

            try
            {
                // The pop is not animated; failures are only logged, and the flag is released
                // afterward in either case.
                await Shell.Current.Navigation.PopAsync(false);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "NavBack", ex.ToString());
            }

            bc.IsBusy = false;
        }
    }
}
