/*
 * Code-behind for a page that shows the stored customer and municipality, lists info pages fetched
 * from an API, and navigates to related pages. The constructor wires the view-model commands and
 * runs SetupComune. It runs SetupComune again whenever a "CustomerUpdated" message arrives.
 * SetupComune sets the names and registration state and, for registered users, starts the
 * info-pages request through one reused ApiAreaInfoPagesInput. The page pauses that request in
 * OnDisappearing and resends it in OnAppearing. Replies return through OnApiCallComplete, which
 * routes each by input type. Tapping a listed item opens a link, starts a download with this page
 * as callback, or shows inline HTML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Models.Db;
using Fendenia.Resx;
using Fendenia.Services;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.Utils.Localization;
using Fendenia.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fendenia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComuneHome : BaseContentPage, IApiCallback
    {
        private const string TAG = nameof(ComuneHome);
        private ComuneHomeVM currentBC;
        /// <summary>
        /// Set on every list tap and read by ShowInfoPage for the page title, so content shown
        /// later is titled after the most recently tapped item.
        /// </summary>
        private ApiAreaInfoPage selectedInfo;
        /// <summary>
        /// Created lazily by QueryAreaInfoPages and set back to null in OnDisappearing, so each
        /// visit to the page starts with a fresh request object.
        /// </summary>
        private ApiAreaInfoPagesInput apiInput;
        /// <summary>
        /// True only when OnDisappearing cancelled a running request; OnAppearing clears it before
        /// querying again.
        /// </summary>
        private bool infoPagesCancelled;

        public ComuneHome()
        {
            this.InitializeComponent();
            this.currentBC = new ComuneHomeVM();
            this.BindingContext = this.currentBC;
            // Each command's can-execute check reads IsBusy, and each handler also returns early
            // when IsBusy is set, so only one navigation runs at a time.
            this.currentBC.CambiaCmd = new AsyncCommand(this.CambiaComune, _ => !this.currentBC.IsBusy);
            this.currentBC.SondaggioCmd = new AsyncCommand(this.VaiSondaggio, _ => !this.currentBC.IsBusy);
            this.currentBC.WriteToSupportCmd = new AsyncCommand(this.ScriviSupporto, _ => !this.currentBC.IsBusy);
            this.SetupComune();
            // Removing the handler registered under the same subscriber and message before
            // subscribing means a newly built page replaces the earlier handler instead of adding
            // a second one.
            MessagingCenter.Unsubscribe<string, int>("Messaging", "CustomerUpdated");
            MessagingCenter.Subscribe<string, int>("Messaging", "CustomerUpdated", (sender, arg) =>
            {
                this.SetupComune();
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A request cancelled by OnDisappearing is sent again when the page comes back.
            if (this.infoPagesCancelled)
            {
                this.infoPagesCancelled = false;
                this.QueryAreaInfoPages();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // A request that has already finished is just dropped; only one still executing marks
            // the page for a retry.
            if (this.apiInput != null)
            {
                if (this.apiInput.IsExecuting())
                {
                    this.apiInput.Cancel();
                    this.infoPagesCancelled = true;
                }

                this.apiInput = null;
            }
        }

        protected override void OnBackPressed()
        {
            ((App)App.Current)
                .NavHome()
                .SafeFireAndForget();
        }

        private void SetupComune()
        {
            RlmCustomer c = RlmCustomer.GetCustomer();
            // A customer counts as registered only when one is stored and its customerId is
            // non-zero.
            bool registrato = !(c is null) && c.customerId != 0;
            if (registrato)
            {
                this.currentBC.IsRegistered = true;
                this.currentBC.LogoUrl = c.logo_url;
                this.currentBC.Customer = c.name;
                this.NomeCustomer.IsVisible = false;
            }
            else
            {
                this.currentBC.IsRegistered = false;
                this.NomeCustomer.IsVisible = true;
            }
            RlmMunicipality m = RlmMunicipality.GetMunicipality();
            if (!(m is null))
            {
                // A municipality with customerId 0 forces the unregistered state even when a
                // registered customer is stored.
                if (m.customerId == 0)
                {
                    this.currentBC.IsRegistered = false;
                }
                // With a parent name, the parent is shown as the main name and this municipality
                // as the zone; without one, the zone is cleared.
                if (string.IsNullOrWhiteSpace(m.parentName))
                {
                    this.currentBC.Nome = m.name;
                    this.currentBC.Zona = null;
                }
                else
                {
                    this.currentBC.Nome = m.parentName;
                    this.currentBC.Zona = m.name;
                }
            }
            // Unregistered users never trigger the info-pages request, so InfoPages keeps whatever
            // value it had.
            if (this.currentBC.IsRegistered)
            {
                this.QueryAreaInfoPages();
            }
        }

        private async Task CambiaComune()
        {
            if (this.currentBC.IsBusy) return;
            this.currentBC.IsBusy = true;
            SelezioneComune vw = new SelezioneComune(isCambia: true);
            Xamarin.Forms.Shell.SetTabBarIsVisible(vw, false);
            await Shell.Current.Navigation.PushAsync(vw);
            this.currentBC.IsBusy = false;
        }

        private void VaiImpostazioni(object sender, EventArgs e)
        {
            this.VaiImpostazioniAsync()
                .SafeFireAndForget();
        }

        private async Task VaiImpostazioniAsync()
        {
            if (this.currentBC.IsBusy) return;
            this.currentBC.IsBusy = true;
            ImpostazioniHome vw = new ImpostazioniHome();
            Xamarin.Forms.Shell.SetTabBarIsVisible(vw, false);
            await Shell.Current.Navigation.PushAsync(vw);
            this.currentBC.IsBusy = false;
        }

        private async Task VaiSondaggio()
        {
            if (this.currentBC.IsBusy) return;
            this.currentBC.IsBusy = true;
            SondaggioWebview vw = new SondaggioWebview();
            Xamarin.Forms.Shell.SetTabBarIsVisible(vw, false);
            await this.Navigation.PushAsync(vw);
            this.currentBC.IsBusy = false;
        }

        private async Task ScriviSupporto()
        {
            if (this.currentBC.IsBusy) return;
            this.currentBC.IsBusy = true;
            await Launcher.OpenAsync($"mailto:supporto@helpdesk.example");
            this.currentBC.IsBusy = false;
        }

        private void QueryAreaInfoPages()
        {
            // The same input object is reused while it exists; a call made while it is still
            // executing returns without sending a duplicate.
            if (this.apiInput is null)
            {
                this.apiInput = new ApiAreaInfoPagesInput();
            }
            if (this.apiInput.IsExecuting())
            {
                return;
            }
            // Passing this page as callback makes the reply arrive in OnApiCallComplete.
            this.apiInput.Execute<ApiAreaInfoPagesOutput>(this);
        }

        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
        {
            // Routing compares exact runtime types, so subclasses and any other input types are
            // ignored.
            if (input.GetType() == typeof(ApiAreaInfoPagesInput))
            {
                this.OnApiCallCompleteAreaInfoPages((ApiAreaInfoPagesInput)input, result, (ApiAreaInfoPagesOutput)output);
            }
            else if (input.GetType() == typeof(ApiInfoPageInput))
            {
                this.OnApiCallCompleteInfoPage((ApiInfoPageInput)input, result, (ApiInfoPageOutput)output);
            }
        }

        public void OnApiCallCompleteAreaInfoPages(ApiAreaInfoPagesInput input, HttpStatusCode result, ApiAreaInfoPagesOutput output)
        {
            if (result != HttpStatusCode.OK)
            {
                // On an HTTP error the user sees an error modal and the existing list stays
                // unchanged.
                ErroreGenerico.DisplayErrorModal(AppResources.ErrorePagineInformative);
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(OnApiCallCompleteAreaInfoPages), $"http error : {result}");
                return;
            }
            if (output is null)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(OnApiCallCompleteAreaInfoPages), $"output is null");
                return;
            }
            // Parent pages come first, then child pages, and a null list counts as empty. For
            // example, 2 parents and 3 children give 5 items, with the two parents at the top. If
            // both lists are null, the result is an empty list. If only children is null, the
            // parent list object itself is assigned.
            List<ApiAreaInfoPage> parent = output.parentPages;
            List<ApiAreaInfoPage> child = output.childPages;
            List<ApiAreaInfoPage> pages = parent is null ? new List<ApiAreaInfoPage>() : parent;
            if (!(child is null))
            {
                pages = pages.Concat(child).ToList();
            }
            this.currentBC.InfoPages = pages;
        }

        private void OnApiCallCompleteInfoPage(ApiInfoPageInput input, HttpStatusCode result, ApiInfoPageOutput output)
        {
            if (result != HttpStatusCode.OK)
            {
                ErroreGenerico.DisplayErrorModal(AppResources.ErroreInfoPage);
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(OnApiCallCompleteInfoPage), $"http error : {result}");
                return;
            }
            if (output is null)
            {
                // A null output is dropped without a log entry, unlike the other failure paths
                // here.
                return;
            }
            if (string.IsNullOrWhiteSpace(output.content))
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(OnApiCallCompleteInfoPage), $"content is null or empty");
                return;
            }
            // Non-empty content opens in a detail web view without blocking the callback.
            this.ShowInfoPage(output.content)
                .SafeFireAndForget();
        }

        private async Task ShowInfoPage(string content)
        {
            // The title comes from selectedInfo, not from the API output.
            WebViewDetailPage detail = new WebViewDetailPage(this.selectedInfo.pageName, content);
            Shell.SetTabBarIsVisible(detail, false);
            await Shell.Current.Navigation.PushAsync(detail);
        }

        private void OnListItemSelection(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises this event again with a null item; this guard
            // ends that second call.
            if (e.SelectedItem is null)
            {
                return;
            }
            // Resetting SelectedItem lets the same row be tapped again later.
            this.selectedInfo = e.SelectedItem as ApiAreaInfoPage;
            ((ListView)sender).SelectedItem = null;
            switch (this.selectedInfo.pageType)
            {
                case 1:
                    // An empty or whitespace link is ignored, so the tap does nothing.
                    if (!string.IsNullOrWhiteSpace(this.selectedInfo.externalLink))
                    {
                        Browser.OpenAsync(this.selectedInfo.externalLink, BrowserLaunchMode.SystemPreferred);
                    }
                    break;
                case 2:
                    // The template identifiers go in a Hashtable keyed by these strings. This page
                    // is passed as the callback, so any ApiInfoPageInput reply it gets goes
                    // through OnApiCallCompleteInfoPage.
                    InfosDownload.Download(new Hashtable()
                    {
                        { "PAGE_TEMPLATE_TYPE", this.selectedInfo.templateType },
                        { "AREA_ID", this.selectedInfo.templateAreaId },
                        { "BIN_ID", this.selectedInfo.templateVirtualBinId },
                        { "POI_ID", this.selectedInfo.templatePoiId },
                    }, this);
                    break;
                case 3:
                    // Inline HTML is shown directly, with no API call.
                    this.ShowInfoPage(this.selectedInfo.htmlContent)
                        .SafeFireAndForget();
                    break;
                default:
                    // Any other page type is only logged, and the user sees no response.
                    Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(OnListItemSelection), $"requested unhadled info page type : {this.selectedInfo.pageType}");
                    break;
            }
        }
    }
}
