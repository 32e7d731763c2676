/*
 * Shows the services page as a list built from locally stored data, with an optional refresh from
 * the server. RefreshServizi reads the database and replaces the view model's Servizi list with
 * one item per available service. OnAppearing first rebuilds that list from local data, then asks
 * UpdateServizi to start a server call when the preconditions are met. The API callback saves the
 * returned services and rebuilds the list again on the main thread. Each item's command pushes a
 * page through one of the Open methods, which share the view model's IsBusy flag so that only one
 * navigation runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Resx;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fendenia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Servizi : BaseContentPage, Api.IApiCallback
	{
	    /// <summary>
	    /// Tag passed to Logger.Log so error entries from this page can be identified.
	    /// </summary>
	    private const string TAG = "Servizi";
        /// <summary>
        /// Bound view model; its IsBusy flag is read by every item command's can-execute check and
        /// set by every Open method, and its Servizi list is replaced whole on each refresh.
        /// </summary>
        ViewModel.ServiziVM currentBC;
        
		public Servizi()
		{
			InitializeComponent();

            currentBC = new ViewModel.ServiziVM();
			BindingContext = currentBC;
            
            // MessagingCenter keys subscriptions by subscriber object, here the string
            // "Messaging", so removing first leaves at most one handler, the one from the most
            // recently constructed page.
            MessagingCenter.Unsubscribe<string, int>("Messaging", "WebviewServicesUpdated");

            // The sender and int argument are ignored; any such message simply rebuilds the list
            // from the database.
            MessagingCenter.Subscribe<string, int>("Messaging", "WebviewServicesUpdated", (sender, arg) =>
            {
                RefreshServizi();
            });
        }


        /// <summary>
        /// Builds items in a fixed order: calendar, environmental reports, public webview services
        /// each followed by its children, then the dedicated-services entry; the list is assembled
        /// locally and assigned once at the end.
        /// </summary>
        private void RefreshServizi()
        {

            var db = Models.Db.RlmDb.getInstance();

            List<ViewModel.ServiziListItemVM> L = new List<ViewModel.ServiziListItemVM>();

            // Calendario rifiuti
            if (db.All<Models.Db.RlmCalendarEntry>().Count() > 0)
            {
                // The calendar entry appears only when at least one calendar entry is stored.
                var item = new ViewModel.ServiziListItemVM();
                item.Title = AppResources.Calendario;
                item.IconPath = "calendario";
                item.IsActive = true;
                // The can-execute lambda reads IsBusy when it is evaluated, and OpenCalendario
                // checks the flag again before pushing.
                item.OpenCmd = new AsyncCommand(OpenCalendario, (param) => { return currentBC.IsBusy == false; });
                L.Add(item);
            }

            // Segnalazioni ambientali
            var mun = db.All<Models.Db.RlmMunicipality>().FirstOrDefault();
            // Only the first stored municipality is consulted; with none stored, or with reports
            // disabled, the entry is left out.
            if (mun != null && mun.envReportsEnabled)
            {
                var item = new ViewModel.ServiziListItemVM();
                item.Title = AppResources.SegnalazioneAmbientale;
                item.IconPath = "segn_ambientale";
                item.IsActive = true;
                item.OpenCmd = new AsyncCommand(OpenSegnalazioni, (param) => { return currentBC.IsBusy == false; });
                L.Add(item);
            }

            // Servizi WS publici da menu
            foreach (var svc in db.All<Models.Db.RlmWebviewService>().Where(s => s.enabled && s.activated == true && s.parent == null).OrderBy(s => s.sortOrder))
            {
                //
                // voci di 1 livello
                {
                    // Top-level items are services that are enabled, activated and have no parent,
                    // in sortOrder order; logoUrl is used directly as the icon path.
                    var item = new ViewModel.ServiziListItemVM();
                    item.IconPath = svc.logoUrl;
                    item.IsActive = true;
                    item.Title = svc.name;

                    // A start URL containing "?TYPE=CODE_REG" (case-sensitive), such as
                    // ".../page?TYPE=CODE_REG", opens the code-registration page titled with the
                    // item's name instead of a webview.
                    if (!String.IsNullOrWhiteSpace(svc.startUrl) && svc.startUrl.Contains("?TYPE=CODE_REG"))
                    {
                        // apri registrazione codici
                        item.OpenCmd = new AsyncCommand(async () => { await OpenRegCodici(item.Title); }, (param) => { return currentBC.IsBusy == false; });
                    }
                    else
                    {
                        // The lambda captures this iteration's svc, so each command keeps its own
                        // service key.
                        item.OpenCmd = new AsyncCommand(async () => { await OpenWebviewService(false, svc.uniqueKey); }, (param) => { return currentBC.IsBusy == false; });
                    }
                    
                    L.Add(item);

                }

                //
                // voci di 2 livello (figlie)
                if (!String.IsNullOrWhiteSpace(svc.tokenCookieValue) && svc.children != null && svc.children.Count() > 0)
                {
                    // Children are listed right after their parent, only when the parent has a
                    // non-blank tokenCookieValue; only enabled children are kept, with no
                    // activated filter and no sorting.
                    foreach (var child in svc.children.Where(c => c.enabled))
                    {
                        var item = new ViewModel.ServiziListItemVM();
                        item.IconPath = child.logoUrl;
                        item.IsActive = true;
                        item.Title = child.name;
                        item.OpenCmd = new AsyncCommand(async () => { await OpenWebviewService(false, child.uniqueKey); }, (param) => { return currentBC.IsBusy == false; });
                        L.Add(item);
                    }
                }

            }

            // Servizi WS privati (con codice attivazione)
            var svcActivationsCount = db.All<Models.Db.RlmWebviewService>().Where(s => s.activationCode != null).Count();
            // Counts every stored service with a non-null activationCode, whatever its enabled
            // state, and also needs a non-blank activation page in preferences.
            if (svcActivationsCount > 0 && !String.IsNullOrWhiteSpace(Models.Pref.PrefsHelper.GetWebviewServicesActivationPage()))
            {
                var item = new ViewModel.ServiziListItemVM();
                item.IconPath = "servizi_icon";
                item.IsActive = true;
                // Opens the webview on its start page with no service key, unlike the per-service
                // items.
                item.OpenCmd = new AsyncCommand(async () => { await OpenWebviewService(true, null); }, (param) => { return currentBC.IsBusy == false; });
                item.Title = AppResources.ServiziDedicati;
                L.Add(item);
            }


            currentBC.Servizi = L;
        }



        /// <summary>
        /// The list shows local data at once; any server refresh arrives later through
        /// OnApiCallComplete.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            RefreshServizi();
            UpdateServizi();
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Fires the home navigation without awaiting it, since this override returns void.
        /// </summary>
        protected override void OnBackPressed()
        {
            ((App)Application.Current).NavHome().SafeFireAndForget();
        }

        #region [serv_update] Aggiornamento servizi 

        /// <summary>
        /// Returns silently unless the connector is on, the update interval has expired, no call is
        /// running and a municipality with a non-zero id exists; for example, municipalityId 0
        /// means no call is made.
        /// </summary>
        private void UpdateServizi()
        {
            if (Models.Pref.PrefsHelper.GetConnectorStatus() == false)
            {
                return;
            }

            if (Models.Pref.PrefsHelper.HasServicesUpdateExpired() == false)
            {
                return;
            }

            ApiServicesInput api = new ApiServicesInput();

            // NO CONCURRENT calls
            if (api.IsExecuting() == true)
            {
                return;
            }

            var currentMun = Models.Db.RlmMunicipality.GetMunicipality();

            if (currentMun == null || currentMun.municipalityId == 0)
            {
                return;
            }

            api.municipalityId = currentMun.municipalityId;

            // Passes this page as the callback, so the response comes back through
            // OnApiCallComplete.
            api.Execute<ApiServicesOutput>(this);
        }

        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
        {
            // Exact type comparison: only ApiServicesInput itself is routed to the services
            // handler.
            if (input.GetType() == typeof(ApiServicesInput))
            {
                OnApiCallCompleteServicesUpdate((ApiServicesInput)input, result, (ApiServicesOutput)output);
            }
        }

        /// <summary>
        /// On any non-OK status it only logs, so no preference and no update date are changed.
        /// </summary>
        public void OnApiCallCompleteServicesUpdate(ApiServicesInput input, HttpStatusCode result, ApiServicesOutput output)
        {
            // Call error
            if (result != HttpStatusCode.OK)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallComplete", "http error : " + result.ToString());
                return;
            }

            // Re-localize
            if (output.forceRelocalize == true)
            {
                // Muni config changed server side
                Models.Pref.PrefsHelper.SetLocalizationStatus(false);
            }

            // prooveedor activacion
            Models.Pref.PrefsHelper.SetWebviewServicesActivationPage(output.webviewServicesActivationPage);

            // Save data
            if (Models.Db.RlmWebviewService.SaveWebviewServices(output.webviewServices) == true)
            {
                // The update date is recorded only after a successful save, so a failed save
                // leaves the previous date in place.
                Models.Pref.PrefsHelper.SetServicesUpdateDate();

                // UI update
                Device.BeginInvokeOnMainThread(() => {
                    // RefreshServizi replaces a bound list, so it runs on the main thread.
                    RefreshServizi();
                });
            }
        }

        #endregion

        #region [serv_actions] Actions servizi

        /// <summary>
        /// Starts the navigation without awaiting it, since this handler returns void.
        /// </summary>
        void VaiImpostazioni(System.Object sender, System.EventArgs e)
        {
            OpenImpostazioni().SafeFireAndForget();
        }

        /// <summary>
        /// Same busy-guard pattern as the other Open methods, but it pushes through
        /// Shell.Current.Navigation without the animated argument.
        /// </summary>
        async Task OpenImpostazioni()
        {
            if (currentBC.IsBusy == true)
            {
                return;
            }
            currentBC.IsBusy = true;

            var viewPush = new ImpostazioniHome();
            Shell.SetTabBarIsVisible(viewPush, false);
            await Shell.Current.Navigation.PushAsync(viewPush);

            currentBC.IsBusy = false;
        }

        /// <summary>
        /// IsBusy is set before the push and cleared after it completes, so taps during the push
        /// are ignored.
        /// </summary>
        async Task OpenCalendario()
        {
            if (currentBC.IsBusy == true)
            {
                return;
            }
            currentBC.IsBusy = true;

            var viewPush = new Calendario();
            Shell.SetTabBarIsVisible(viewPush, false);
            await Navigation.PushAsync(viewPush, true);

            currentBC.IsBusy = false;
        }

        async Task OpenSegnalazioni()
        {
            if (currentBC.IsBusy == true)
            {
                return;
            }
            currentBC.IsBusy = true;

            var viewPush = new SegnalazioniHome();
            Shell.SetTabBarIsVisible(viewPush, false);
            await Navigation.PushAsync(viewPush, true);

            currentBC.IsBusy = false;
        }

        /// <summary>
        /// Called with true and a null key for the dedicated-services entry, and with false and a
        /// service's uniqueKey for single services.
        /// </summary>
        async Task OpenWebviewService(bool show_start_page, string service_key)
        {
            if (currentBC.IsBusy == true)
            {
                return;
            }
            currentBC.IsBusy = true;

            var viewPush = new ServiziWebview(show_start_page, service_key);
            Shell.SetTabBarIsVisible(viewPush, false);
            await Navigation.PushAsync(viewPush, true);

            currentBC.IsBusy = false;
        }
        
        /// <summary>
        /// The title comes from the list item, so the pushed page shows the service's name.
        /// </summary>
        async Task OpenRegCodici(string title)
        {
            if (currentBC.IsBusy == true)
            {
                return;
            }
            currentBC.IsBusy = true;

            var viewPush = new CodiciHome(title);
            Shell.SetTabBarIsVisible(viewPush, false);
            await Navigation.PushAsync(viewPush, true);

            currentBC.IsBusy = false;
        }

        #endregion
    }
}
