/*
 * Shows a page for the municipality passed in, binding a view model that holds its name and a
 * command that replaces the app's main page with a new AppShell. On construction it requests an
 * info page whose kind depends on a stored preference. The result comes back through
 * OnApiCallComplete, which routes info-page responses to a handler that puts the returned HTML
 * into the view model. A failed or empty response is only logged and leaves the HTML unchanged.
 */
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Models.Pref;
using Fendenia.Resx;
using Fendenia.Services;
using Fendenia.Utils;
using Fendenia.Utils.Localization;
using Fendenia.ViewModel;
using System.Collections;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fendenia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComuneNoniscritto : BaseContentPage, IApiCallback
    {
        private const string TAG = "ComuneNoniscritto";
        /// <summary>
        /// Shared by the constructor and the download callback, which writes the received HTML into
        /// it.
        /// </summary>
        private ComuneNoniscrittoVM currentBC;

        public ComuneNoniscritto(ApiMunicipality municipality)
        {
            InitializeComponent();

            currentBC = new ComuneNoniscrittoVM
            {
                Nome = municipality.name,
                Procedi = new Command<string>((val) => {
                    Application.Current.MainPage = new AppShell();
                })
            };

            BindingContext = currentBC;

            QueryInfoPage();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void QueryInfoPage(){
            ApiInfoPageType pageType = ApiInfoPageType.SCHEDA_INFORMATIVA_COMUNE_NON_COPERTO;
            // When the preference is set, the variant page is requested and the proceed button is
            // relabelled before the download starts.
            if(PrefsHelper.GetShowAdv()){
                pageType = ApiInfoPageType.SCHEDA_INFORMATIVA_COMUNE_NON_COPERTO_ADV;
                BtnProcedi.Text = AppResources.AccettoProseguo;
            }
            Hashtable ht = new Hashtable{
                {"PAGE_TEMPLATE_TYPE", pageType },
                {"AREA_ID", 0 },
                {"BIN_ID", 0 },
                {"POI_ID", 0 }
            };
            // This page is passed as the callback, so the reply arrives in OnApiCallComplete.
            InfosDownload.Download(ht, this);
        }

        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
        {
            // An exact type match, so subclasses of ApiInfoPageInput and any other input type are
            // ignored.
            if (input.GetType() == typeof(ApiInfoPageInput))
            {
                OnApiCallCompleteInfoPage((ApiInfoPageInput)input, result, (ApiInfoPageOutput)output);
            }
        }

        private void OnApiCallCompleteInfoPage(ApiInfoPageInput input, HttpStatusCode result, ApiInfoPageOutput output)
        {
            if (result != HttpStatusCode.OK)
            {
                Utils.Logger.Log(Utils.Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "http error : " + result.ToString());
                return;
            }
            // A null output or whitespace-only content keeps whatever Html was set before.
            if (output == null || string.IsNullOrWhiteSpace(output.content))
            {
                Utils.Logger.Log(Utils.Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "content is null or empty");
                return;
            }
            currentBC.Html = output.content;
        }
    }
}
