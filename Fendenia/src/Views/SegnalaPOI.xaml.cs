/*
 * Shows an introductory HTML info page and lets the user continue to the POI reporting screen once
 * location is enabled and permitted. The constructor binds a SegnalaPOIVM, wires the proceed
 * command and starts the info download. The reply arrives through OnApiCallComplete, which stores
 * the HTML in the view model's IntroHtml. Leaving the page cancels the download, and both the back
 * button and GoBack pop the Shell navigation stack.
 */
using System;
using System.Collections;
using System.Net;
using System.Threading.Tasks;
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Utils.Command;
using Fendenia.Utils.GeoLocation;
using Fendenia.Utils;
using Fendenia.ViewModel;
using Fendenia.Services;
using Fendenia.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Fendenia.Views
{
    public partial class SegnalaPOI : BaseContentPage, IApiCallback
    {
        private const string TAG = "SegnalaPOI";
        private SegnalaPOIVM bc;
        public SegnalaPOI()
        {
            InitializeComponent();
            bc = new SegnalaPOIVM();
            BindingContext = bc;
            // The command can execute only while the view model is not busy.
            bc.ProcediCmd = new AsyncCommand(Procedi, (_) => !bc.IsBusy);
            QueryInfo();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

        }
        protected override void OnDisappearing()
        {

            base.OnDisappearing();
            // Asks InfosDownload to cancel the request the constructor started.
            InfosDownload.Cancel();
        }
        protected override void OnBackPressed()
        {
            // Back is handled by popping the page without animation instead of relying on the base
            // behaviour.
            NavBack().SafeFireAndForget(false);
        }
        private void QueryInfo()
        {
            // The request names the page template, and the area, bin and POI ids are all passed as
            // 0.
            var pageType = ApiInfoPageType.SCHEDA_INFORMATIVA_SEGNALAZIONE_NUOVI_POI;
            var parmaters = new Hashtable();
            parmaters.Add("PAGE_TEMPLATE_TYPE", pageType);
            parmaters.Add("AREA_ID", 0);
            parmaters.Add("BIN_ID", 0);
            parmaters.Add("POI_ID", 0);
            InfosDownload.Download(parmaters, this);
        }
        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
        {
            // Dispatch compares exact types, so subclasses of ApiInfoPageInput and any other input
            // are ignored.
            if (input.GetType() == typeof(ApiInfoPageInput))
            {
                OnApiCallCompleteInfoPage((ApiInfoPageInput)input, result, (ApiInfoPageOutput)output);
            }
        }
        private void OnApiCallCompleteInfoPage(ApiInfoPageInput input, HttpStatusCode result, ApiInfoPageOutput output)
        {
            // On a non-OK status the error is logged, a generic error modal is shown, and
            // IntroHtml stays unchanged.
            if (result != HttpStatusCode.OK)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "http error : " + result.ToString());
                ErroreGenerico.DisplayErrorModal(AppResources.ErroreDati).SafeFireAndForget(false);
                return;
            }
            // An empty or whitespace-only body is only logged, with no modal shown.
            if (output == null || string.IsNullOrWhiteSpace(output.content))
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "content is null or empty");
                return;
            }
            bc.IntroHtml = output.content;
        }
        private async Task Procedi()
        {

            var glu = DependencyService.Get<IGeoLocationUtils>();
            if (!glu.IsGeoLocationEnabled())
            {
                // On iOS only an informational alert appears, while other platforms ask first and
                // open location settings only if the user confirms. Either way the method returns
                // without navigating.
                if (Device.RuntimePlatform == "iOS")
                {
                    await Alert.DisplayAlert(this, Alert.AlertType.ALERT, AppResources.ImpostazioniLocalizzazione);
                }
                else if (await Alert.DisplayAlertQuestion(this, Alert.AlertType.ALERT, AppResources.ImpostazioniLocalizzazione + "?"))
                {
                    glu.OpenGeoLocationSettings();
                }

                return;
            }
            // A permission request is made only when the permission is not already granted, and
            // its result decides what happens next.
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }

            if (status == PermissionStatus.Granted)
            {
                var schedaPOI = new SegnalaPOIInvio();
                // The pushed page is shown with the Shell tab bar hidden.
                Shell.SetTabBarIsVisible(schedaPOI, false);
                await Shell.Current.Navigation.PushAsync(schedaPOI);
            }
            else
            {
                await Alert.DisplayAlert(this, Alert.AlertType.ALERT, AppResources.ErrorePermessiPosizione);
            }
        }

        public void GoBack(object sender, EventArgs e)
        {
            NavBack().SafeFireAndForget(false);
        }
        async Task NavBack()
        {
            // Navigation errors are logged rather than rethrown, because callers fire and forget
            // this task.
            try
            {
                var nav = Shell.Current.Navigation;
                await nav.PopAsync(false);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "NavBack", ex.ToString());
            }
        }

    }
}
