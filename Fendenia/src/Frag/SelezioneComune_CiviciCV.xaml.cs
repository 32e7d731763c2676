/*
 * Lets the user search house numbers on one street of a municipality, pick one, and move on to a
 * summary step. Each search-bar change clears the current pick and sends a households query
 * through a single reused request object, so only one request runs at a time. A response that no
 * longer matches the latest text is dropped, and the query is sent again after two seconds.
 * Picking an item flags it as the only selected one and shows the parent's proceed button. That
 * button then pushes a summary step built from the municipality and the chosen household.
 */
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Renderers;
using Fendenia.Resx;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fendenia.Frag
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelezioneComune_CiviciCV : BaseCV, IApiCallback
    {
        private const String TAG = "SelezioneComune_CivicoCV";

#pragma warning disable IDE0044 // Aggiungi modificatore di sola lettura
        private Views.SelezioneComune rootView;
        private ViewModel.SelezioneComuneVM rootViewBC;
        private ViewModel.SelezioneComune_CiviciVM currentBC;

        private ApiMunicipality municipality;
        /// <summary>
        /// Set by OnSelection and cleared by ClearSelection; it decides whether the proceed button
        /// shows and whether a delayed re-query still runs.
        /// </summary>
        private CivicoVM selectedHousehold;
        /// <summary>
        /// Latest trimmed search text; responses are compared against it to discard stale results.
        /// </summary>
        private String currSearchText;

        /// <summary>
        /// Created on first query and reused afterwards; its IsExecuting state is what keeps
        /// requests one at a time.
        /// </summary>
        private ApiMunicipalityHouseholdsInput apiInput;
#pragma warning restore IDE0044 // Aggiungi modificatore di sola lettura


        public SelezioneComune_CiviciCV(Views.SelezioneComune rootView, ApiMunicipality municipality, String streetName)
        {
            InitializeComponent();

            this.municipality = municipality;
            this.rootView = rootView;

            // The parent's view model is shared, so ProceedCmd and BtnIsVisible set here drive the
            // parent's button.
            rootViewBC = rootView.GetBindingContext();

            currentBC = new SelezioneComune_CiviciVM();
            BindingContext = currentBC;

            currentBC.NomeComune = municipality.name;
            currentBC.NomeVia = streetName;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Commands are rebuilt on every appearance; the IsBusy check and the can-execute
            // lambda both block a second tap while navigation runs.
            currentBC.BackNavCmd = new Command<String>(val =>
            {
                if(currentBC.IsBusy)
                {
                    return;
                }
                currentBC.IsBusy = true;
                rootView.RemoveNavStep();
                currentBC.IsBusy = false;
            }, _ => !currentBC.IsBusy);

            // Assigned on the parent's view model, so the parent's proceed button calls this
            // step's Nav_Procedi after this step appears.
            rootViewBC.ProceedCmd = new Command<String>(val =>
            {
                if(currentBC.IsBusy)
                {
                    return;
                }
                currentBC.IsBusy = true;
                Nav_Procedi();
                currentBC.IsBusy = false;
            }, _ => !currentBC.IsBusy);

            // Restores the button when coming back to this step with a pick still held, for
            // example after going back from the summary.
            if (selectedHousehold != null)
            {
                Nav_Procedi_Visualizza(true);
            }
            else
            {
                Nav_Procedi_Visualizza(false);
            }

            HideActivityIndicator();
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

            // Stops an in-flight households request when the step leaves the screen.
            if(apiInput != null && apiInput.IsExecuting())
            {
                apiInput.Cancel();
            }

            HideActivityIndicator();
        }

        private void ShowActivityIndicator()
        {
            // The loader is toggled only on Android, elsewhere these methods do nothing; the
            // main-thread dispatch matters because callers include the API callback and the
            // delayed re-query.
            if (Device.RuntimePlatform == Device.Android)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    numbers_loader.IsRunning = true;
                    numbers_loader.IsVisible = true;
                });
            }
        }

        private void HideActivityIndicator()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    numbers_loader.IsRunning = false;
                    numbers_loader.IsVisible = false;
                });
            }
        }

        void Searchbar_TextChanged(object sender, TextChangedEventArgs e)
        {
            currSearchText = e.NewTextValue;

            // Any text change drops the previous pick, so it can't outlive the search that
            // produced it; whitespace-only text empties the list without a request.
            ClearSelection();

            if (String.IsNullOrWhiteSpace(currSearchText))
            {
                currentBC.Utenze = null;
                return;
            }

            currSearchText = currSearchText.Trim();
            QueryMunicipalitHouseholds(municipality.municipalityId, currentBC.NomeVia, currSearchText);
        }

        void Searchbar_ClearSearchEntry(object sender, EventArgs e)
        {
            search_bar_entry.Text = string.Empty;
            currentBC.Utenze = null;
            ClearSelection();
        }

        private void QueryMunicipalitHouseholds(int areaId, String streetName, String query)
        {
            if(apiInput == null)
            {
                apiInput = new ApiMunicipalityHouseholdsInput();
            }

            // A query made while one is running is dropped here; OnApiCallComplete detects the
            // mismatch with currSearchText and queries again.
            if (apiInput.IsExecuting())
            {
                return;
            }

            ShowActivityIndicator();

            apiInput.areaId = areaId;
            apiInput.queryVia = null;
            apiInput.nomeVia = streetName;
            // Only the house-number text is a query; the street goes by exact name with queryVia
            // cleared.
            apiInput.queryCivico = string.Copy(query);
            apiInput.Execute<ApiMunicipalityHouseholdsOutput>(this);
        }

        public void OnApiCallComplete(ApiInput input, System.Net.HttpStatusCode result, ApiOutput output)
        {
            // On any non-OK status the loader is hidden, an error modal is shown and the error
            // logged, while the current list is left unchanged.
            if (result != System.Net.HttpStatusCode.OK)
            {
                HideActivityIndicator();
                Views.ErroreGenerico.DisplayErrorModal(AppResources.ErroreRicercaCivici);
                
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallComplete", "http error : " + result.ToString());
                return;
            }

            if(String.IsNullOrWhiteSpace(currSearchText))
            {
                currentBC.Utenze = null;
                HideActivityIndicator();
                return;
            }

            // Case-insensitive match. Example: "1" is sent, then "12" is typed and dropped as
            // busy; the reply for "1" fails this check and "12" is re-queried after the delay.
            if (currSearchText.Equals(apiInput.queryCivico, StringComparison.CurrentCultureIgnoreCase))
            {
                ApiMunicipalityHouseholdsOutput apiOutput = (ApiMunicipalityHouseholdsOutput)output;
                List<CivicoVM> utenze = new List<CivicoVM>();
                if (apiOutput != null && apiOutput.households != null && apiOutput.households.Count != 0)
                {
                    int count = 0;
                    foreach (ApiHousehold model in apiOutput.households)
                    {
                        CivicoVM civico = new CivicoVM();
                        // Id is the 0-based position in this response, which OnSelection uses to
                        // match the chosen item.
                        civico.Id = count;
                        civico.AreaId = model.areaId;
                        civico.StreetName = model.streetName;
                        civico.StreetNumber = model.streetNumber;
                        civico.HouseholdId = model.idUtenza;
                        civico.IsSelected = false;
                        utenze.Add(civico);
                        count++;
                    }
                }
                currentBC.Utenze = utenze;
                HideActivityIndicator();
            }
            else
            {
                Query(municipality.municipalityId, currentBC.NomeVia, currSearchText).SafeFireAndForget();
            }
        }

        private async System.Threading.Tasks.Task Query(int municipalityId, string nomeVia, string queryString)
        {
            // After the wait the query is skipped if the user picked a household meanwhile; only
            // the loader is hidden.
            await System.Threading.Tasks.Task.Delay(2000);
            Device.BeginInvokeOnMainThread(() =>
            {
                if (selectedHousehold != null)
                {
                    HideActivityIndicator();
                }
                else
                {
                    QueryMunicipalitHouseholds(municipalityId, nomeVia, queryString);
                }
            });
        }

        private void OnSelection(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, such as the one ClearSelection causes by clearing SelectedItem,
            // returns early.
            CivicoVM selectedHousehold = e.CurrentSelection.FirstOrDefault() as CivicoVM;

            if(selectedHousehold == null)
            {
                return;
            }

            this.selectedHousehold = selectedHousehold;

            // The IsSelected changes are grouped between BatchBegin and BatchCommit on the view.
            numbers_view.BatchBegin();

            foreach (CivicoVM model in currentBC.Utenze)
            {
                // Ids are unique within one result list, so exactly one item ends up flagged.
                if (model.Id == this.selectedHousehold.Id)
                {
                    model.IsSelected = true;
                }
                else
                {
                    model.IsSelected = false;
                }
            }

            numbers_view.BatchCommit();

            Nav_Procedi_Visualizza(true);
        }

        private void ClearSelection()
        {
            numbers_view.SelectedItem = null;
            selectedHousehold = null;

            Nav_Procedi_Visualizza(false);

            // Reset flags too, since clearing SelectedItem alone leaves the per-item IsSelected
            // values set.
            List<CivicoVM> utenze = currentBC.Utenze;
            if (utenze != null && utenze.Count != 0)
            {
                numbers_view.BatchBegin();
                foreach (CivicoVM model in utenze)
                {
                    model.IsSelected = false;
                }
                numbers_view.BatchCommit();
            }
        }

        private void Nav_Procedi_Visualizza(bool stato)
        {
            rootViewBC.BtnIsVisible = stato;
        }

        private void Nav_Procedi()
        {
            // Without a pick the command does nothing, even if invoked while the button is hidden.
            if(municipality == null || selectedHousehold == null)
            {
                return;
            }

            SelezioneComune_ResocontoCV frag = new SelezioneComune_ResocontoCV(rootView, municipality, selectedHousehold);
            rootView.AddNavStep(frag);          
        }
    }
}
