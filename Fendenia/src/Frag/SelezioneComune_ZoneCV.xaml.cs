/*
 * Shows the streets or zones of a chosen municipality, lets the user filter and pick one, and then
 * saves the matching child municipality before moving on. The constructor binds a
 * SelezioneComune_ZoneVM and starts the streets request, and OnApiCallComplete turns the reply
 * into ZonaVM rows kept in allStreets. currentBC.Zone holds the rows on display, which are either
 * all of them or a filtered subset. The picked row is held in selectedStreet and mirrored in each
 * row's IsSelected flag, and it controls whether the parent's proceed button is visible.
 * OnAppearing re-creates the back and proceed commands each time the view comes up, and
 * OnDisappearing cancels a pending request and hides the button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Models.Db;
using Fendenia.Services;
using Fendenia.Utils.Command;
using Fendenia.Utils;
using Fendenia.Utils.Localization;

using Fendenia.ViewModel;
using Fendenia.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Fendenia.Resx;
using Device = Xamarin.Forms.Device;

namespace Fendenia.Frag
{
    public partial class SelezioneComune_ZoneCV : BaseCV, IApiCallback
    {

        /// <summary>
        /// Tag passed to Logger so entries can be traced to this view.
        /// </summary>
        const string TAG = nameof(SelezioneComune_ZoneCV);

        SelezioneComune rootView;
        SelezioneComuneVM rootViewBC;
        /// <summary>
        /// View model bound to this view; its IsBusy flag gates every command created here.
        /// </summary>
        SelezioneComune_ZoneVM currentBC;

        ApiMunicipality municipality;
        /// <summary>
        /// Full list built from the last successful reply; it stays null until then, which is what
        /// OnAppearing checks to retry.
        /// </summary>
        List<ZonaVM> allStreets;

        /// <summary>
        /// Row currently picked; null means nothing is selected and the proceed button is hidden.
        /// </summary>
        ZonaVM selectedStreet;
        ApiMunicipalityStreetsInput apiStreetsInput;
        /// <summary>
        /// Areas whose info page was already opened during this load; created only when
        /// forceShowInfoPage is set, and recreated on each successful load.
        /// </summary>
        HashSet<int> areasInfoShown;
        bool openInfoWinIsBusy = false;

        public SelezioneComune_ZoneCV(SelezioneComune rootView, ApiMunicipality municipality)
        {

            InitializeComponent();

            this.rootView = rootView;
            rootViewBC = rootView.GetBindingContext();

            currentBC = new SelezioneComune_ZoneVM();
            currentBC.NomeComune = municipality.name;
            // Tapping a row's info action opens that row's info page, disabled while IsBusy is
            // true.
            currentBC.OpenInfoCmd = new Command<ZonaVM>(OpenInfoView, v => !currentBC.IsBusy);
            this.BindingContext = currentBC;

            this.municipality = municipality;
            // The request is started before the view appears; its reply arrives through
            // OnApiCallComplete.
            QueryMunicipalityStreets(municipality.municipalityId);
        }


        public override void OnAppearing()
        {
            base.OnAppearing();

            // Reloads the streets if an earlier call was cancelled before the list was filled.
            if (allStreets == null)
                QueryMunicipalityStreets(municipality.municipalityId);

            // Both commands are replaced on every appearance; the proceed command lives on the
            // parent view model, so assigning it here routes the shared button to this view's
            // Nav_Procedi.
            currentBC.BackNavCmd = new Command<string>((val) =>
            {
                // poiche è una ipertoccabile se viene ri-toccata prima della costruzione ritorna me stessa bloccando i toc successivi
                if (currentBC.IsBusy)
                    return;

                currentBC.IsBusy = true;
                rootView.RemoveNavStep();
                currentBC.IsBusy = false;

            }, _ => !currentBC.IsBusy);

            rootViewBC.ProceedCmd = new Command<string>((val) =>
            {
                // poiche è una ipertoccabile se viene ri-toccata prima della costruzione ritorna me stessa bloccando i toc successivi
                if (currentBC.IsBusy)
                    return;

                currentBC.IsBusy = true;
                Nav_Procedi();
                currentBC.IsBusy = false;

            }, _ => !currentBC.IsBusy);

            // Restores the button to match a selection kept from an earlier appearance.
            if (selectedStreet != null)
                Nav_Procedi_Visualizza(true);
            else
                Nav_Procedi_Visualizza(false);

        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

            // An unfinished streets request is cancelled when the view leaves, and the shared
            // button is hidden because this view stops handling it.
            if (apiStreetsInput != null && apiStreetsInput.IsExecuting())
            {
                apiStreetsInput.Cancel();
            }

            Nav_Procedi_Visualizza(false);
        }

        /// <summary>
        /// One input object is reused, and a call made while it is still executing is ignored, so
        /// at most one streets request runs at a time.
        /// </summary>
        void QueryMunicipalityStreets(int areaId)
        {

            if (apiStreetsInput == null)
            {
                apiStreetsInput = new ApiMunicipalityStreetsInput();
            }

            if (apiStreetsInput.IsExecuting())
                return;

            apiStreetsInput.areaId = areaId;
            apiStreetsInput.Execute<ApiMunicipalityStreetsOutput>(this);

        }

        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
        {
            // Replies are routed by exact input type; any other input is ignored.
            if (input.GetType() == typeof(ApiMunicipalityStreetsInput))
                OnApiCallCompleteStreets((ApiMunicipalityStreetsInput)input, result, (ApiMunicipalityStreetsOutput)output);
        }

        private void OnApiCallCompleteStreets(ApiMunicipalityStreetsInput input, HttpStatusCode result, ApiMunicipalityStreetsOutput output)
        {

            // On a non-OK status an error modal is shown and allStreets keeps its previous value.
            if (result != HttpStatusCode.OK)
            {
                ErroreGenerico.DisplayErrorModal(AppResources.ErroreRicercaZone);
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(OnApiCallCompleteStreets), $"http error : {result.ToString()}");
                return;
            }

            if (output == null || output.streets == null || output.streets.Count == 0)
            {
                ErroreGenerico.DisplayErrorModal(AppResources.ErroreNessunaZona);
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(OnApiCallCompleteStreets), $"output is null");
                return;
            }

            // Recreating the set means every info page is shown again after a reload.
            if (municipality.forceShowInfoPage)
                areasInfoShown = new HashSet<int>();

            var returnedStreets = output.streets;
            // Holds the ids of child municipalities that have an info page; a street gets
            // HasInfoPage when its areaId is one of them.
            HashSet<int> childrenWithInfoPage = new HashSet<int>();

            var children = municipality.children;
            if (children != null && children.Count > 0)
            {
                foreach (var child in children)
                {
                    if (child.hasInfoPage)
                        childrenWithInfoPage.Add(child.municipalityId);
                }
            }

            allStreets = new List<ZonaVM>();
            // StreetId is the position in the reply, starting at 0: with children 5 (with info
            // page) and 7 and streets [A in area 5, B in area 7], A gets StreetId 0 and
            // HasInfoPage true, B gets 1 and false.
            int street_id = 0;
            foreach (var street in returnedStreets)
            {

                var item = new ZonaVM();
                item.StreetId = street_id;
                item.AreaId = street.areaId;
                item.Name = street.name;
                item.HasInfoPage = childrenWithInfoPage.Contains(street.areaId);

                item.IsSelected = false;
                allStreets.Add(item);

                street_id++;
            }
            // Shows the complete list once it is built.
            currentBC.Zone = allStreets;
        }

        void Searchbar_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Not awaited; each keystroke starts its own delayed filter run with the text at that
            // moment.
            Query(e.NewTextValue).SafeFireAndForget(true);
        }

        void Searchbar_ClearSearchEntry(System.Object sender, System.EventArgs e)
        {
            // Emptying the text also puts the complete list back and drops the selection.
            search_bar_entry.Text = string.Empty;
            ClearSelection(allStreets);
        }

        async Task Query(string query)
        {
            // attendo se mi sto ancora scrivendo
            await Task.Delay(500);

            // Runs on the main thread because it changes the collection view and the bound list.
            Device.BeginInvokeOnMainThread(() =>
            {

                // premessa : non so se conseguenza della velocità, ma la lista  
                // non sempre veniva riempita correttamente

                // controllo se ho finito di popolare la lista allStreets
                if (allStreets == null || allStreets.Count == 0)
                    return;

                // primo passo, optimizzo il rendering
                zone_collection_view.BatchBegin();

                // secondo passo, ricavo lista filtrata
                var res = allStreets.Where(t => t.Name.ToLower().Contains(query.ToLower())).ToList();

                // terzo passo, resetto la selezione e popolo la lista di visualizzazione
                ClearSelection(res);

                // quarto passo, comunico di aver terminato le modifiche e lascio disegnare il risultato
                zone_collection_view.BatchCommit();

            });

        }

        /// <summary>
        /// Two-step flow when forceShowInfoPage is set: for a street in area 5 with an info page,
        /// the first press opens the info page and records 5, and the second press saves and
        /// continues.
        /// </summary>
        void Nav_Procedi()
        {
            if (selectedStreet == null)
                return;

            if (municipality.forceShowInfoPage && selectedStreet.HasInfoPage)
            {
                if (areasInfoShown.Contains(selectedStreet.AreaId))
                    SaveAndContinue();
                else
                {
                    areasInfoShown.Add(selectedStreet.AreaId);
                    OpenInfoView(selectedStreet);
                }
            }
            else
                SaveAndContinue();
        }

        /// <summary>
        /// Sets the parent's BtnIsVisible, which shows or hides the shared proceed button.
        /// </summary>
        void Nav_Procedi_Visualizza(bool stato)
        {
            rootViewBC.BtnIsVisible = stato;
        }

        void OnSelection(object sender, SelectionChangedEventArgs e)
        {
            // Only the first selected item counts; an empty selection is ignored, so the previous
            // choice stays.
            ZonaVM current = e.CurrentSelection.FirstOrDefault() as ZonaVM;
            if (current == null)
                return;
            selectedStreet = current;
            zone_collection_view.BatchBegin();
            // Marks only the row whose StreetId matches and clears the flag on all other displayed
            // rows.
            foreach (ZonaVM item in currentBC.Zone)
            {
                try
                {
                    if (item.StreetId == selectedStreet.StreetId)
                    {
                        item.IsSelected = true;
                    }
                    else
                    {
                        item.IsSelected = false;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(OnSelection), ex.ToString());
                    FirebaseExceptionLogger.LogException(ex);
                }
            }
            zone_collection_view.BatchCommit();
            Nav_Procedi_Visualizza(true);
        }

        /// <summary>
        /// The given list becomes the displayed list, after the selection and button are reset.
        /// </summary>
        void ClearSelection(List<ZonaVM> res)
        {
            zone_collection_view.SelectedItem = null;
            selectedStreet = null;
            Nav_Procedi_Visualizza(false);

            try
            {
                if (res != null && res.Count > 0)
                {
                    foreach (ZonaVM item in res)
                    {
                        item.IsSelected = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(ClearSelection), ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
            }

            currentBC.Zone = res;
        }

        void SaveAndContinue()
        {
            // Nothing is saved without a selection and a list of child municipalities.
            if (selectedStreet == null || municipality == null || municipality.children == null)
                return;

            // cerco la street selezionata 
            ApiMunicipality child = null;
            // The street's AreaId links it to the first child municipality with the same id.
            foreach (var c in municipality.children)
            {
                if (c.municipalityId == selectedStreet.AreaId)
                {
                    child = c;
                    break;
                }
            }
            if (child == null)
                return;

            // With displayStreet set, the child's name is overwritten by the street name, so the
            // saved record carries the street name.
            if (municipality.displayStreet)
                child.name = selectedStreet.Name;

            var rlmChild = RlmMunicipality.CopyMunicipality(child);
            rlmChild.municipalityId = child.municipalityId;
            // The copy is stored with an empty household id and the parent municipality's name.
            rlmChild.householdId = "";
            rlmChild.parentName = municipality.name;
            RlmMunicipality.SaveMunicipality(rlmChild);

            // Listeners of "CustomerUpdated" are told only when the customer record is saved.
            if (RlmCustomer.SaveCustomer(municipality.customerId, municipality.customerName, municipality.areaLogoUrl))
                Messaging.SendMessage("CustomerUpdated", 0);
            else
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(SaveAndContinue), "saving customer");

            // Navigation continues even if saving the customer failed.
            rootView.Nav_Procedi_Pagina_Principale();
        }

        private void OpenInfoView(ZonaVM street)
        {
            // The flag skips a second open while one is still being handled.
            if (openInfoWinIsBusy)
                return;
            openInfoWinIsBusy = true;
            rootView.OpenInfoView(street);
            openInfoWinIsBusy = false;
        }
    }
}
