/*
 * A Xamarin.Forms view step that lets the user search a chosen municipality's streets by typed
 * text, pick exactly one result, and move on to a next step built with that street's name. Typing
 * clears any selection and, once the trimmed text reaches the minimum length, sends a street
 * request through one reused request object that never runs twice at once. The callback shows the
 * results only if they match the current text. Otherwise it schedules a delayed follow-up query.
 * Selecting a street toggles the host page's shared proceed button, whose command this view
 * installs each time it appears.
 */
using Fendenia.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using Fendenia.Api.Output;
using Fendenia.Api.Input;
using Fendenia.ViewModel;
using Xamarin.Forms;
using Fendenia.Views;
using Fendenia.Resx;
using Xamarin.Forms.Xaml;
using System.Net;
using System.Threading.Tasks;
using Fendenia.Utils.Localization;
using Fendenia.Utils.Command;
using Fendenia.Utils;

namespace Fendenia.Frag
{
    public partial class SelezioneComune_IndirizziCV : BaseCV, IApiCallback
    {
        /// <summary>
        /// Used as the log source name when a request fails.
        /// </summary>
        private const string TAG = "SelezioneComune_IndirizziCV";

        /// <summary>
        /// Host page that owns the navigation stack; its view model holds the shared proceed
        /// command and button visibility.
        /// </summary>
        private Views.SelezioneComune rootView;
        private SelezioneComuneVM rootViewBC;
        private SelezioneComune_IndirizziVM currentBC;

        //input parameters
        private Api.Output.ApiMunicipality municipality;
        /// <summary>
        /// Set by OnSelection and cleared by ClearSelection. When not null, it enables proceeding
        /// and stops the delayed follow-up query.
        /// </summary>
        private IndirizzoVM selectedStreet;

        /// <summary>
        /// Checked after trimming, so " a " becomes "a" with length 1 and sends no request.
        /// </summary>
        private const int MIN_SEARCH_CHAR_LEN = 2;
        /// <summary>
        /// Latest trimmed search text. The callback compares it with the text actually sent to
        /// detect stale replies.
        /// </summary>
        private string currSearchText;

        /// <summary>
        /// Created lazily and reused for every search, so at most one street request is in flight.
        /// </summary>
        private ApiMunicipalityHouseholdStreetsInput apiInput;


        public SelezioneComune_IndirizziCV(Views.SelezioneComune rootView, Api.Output.ApiMunicipality municipality)
        {
            InitializeComponent();

            this.rootView = rootView;
            this.rootViewBC = rootView.GetBindingContext();

            this.currentBC = new SelezioneComune_IndirizziVM();
            this.currentBC.NomeComune = municipality.name;
            BindingContext = this.currentBC;

            this.municipality = municipality;
        }


        /// <summary>
        /// Commands are reassigned on each appearance so the shared proceed command calls this
        /// view's Nav_Procedi. The proceed button is restored from selectedStreet, so it stays
        /// visible when the user comes back with a street already selected.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();

            //set navigation
            this.currentBC.BackNavCmd = new Command<string>((string val) => {
                // Besides the CanExecute check, this guard blocks re-entry. The handlers are
                // synchronous, so IsBusy is true only for the duration of one call.
                if (this.currentBC.IsBusy)
                    return;

                this.currentBC.IsBusy = true;
                this.rootView.RemoveNavStep();
                this.currentBC.IsBusy = false;
            }, (string _) => !this.currentBC.IsBusy);

            this.rootViewBC.ProceedCmd = new Command<string>((string val) => {
                if (this.currentBC.IsBusy)
                    return;

                this.currentBC.IsBusy = true;
                this.Nav_Procedi();
                this.currentBC.IsBusy = false;
            }, (string _) => !this.currentBC.IsBusy);

            //set visibility of navigation bar buttons
            if (this.selectedStreet != null)
                this.Nav_Procedi_Visualizza(true);
            else this.Nav_Procedi_Visualizza(false);


            this.HideActivityIndicator();
        }


        /// <summary>
        /// Asks any in-flight street request to cancel and hides the proceed button, because the
        /// root view model is shared with other steps.
        /// </summary>
        public override void OnDisappearing()
        {
            base.OnDisappearing();

            //trying to cancel any pending operation
            if (this.apiInput != null && this.apiInput.IsExecuting())
                this.apiInput.Cancel();

            //back nav buttons cleanup
            this.Nav_Procedi_Visualizza(false);

            this.HideActivityIndicator();
        }



        /* ==========
         * API utils
         * ==========
         */

        private void ShowActivityIndicator() {
            // The loader is toggled only on Android. The work is marshalled to the main thread
            // because callers include the API callback and the delayed query task.
            if (Device.RuntimePlatform == Device.Android)
            {
                Device.BeginInvokeOnMainThread(() => {
                    addresses_loader.IsRunning = true;
                    addresses_loader.IsVisible = true;
                });
            }
        }

        private void HideActivityIndicator()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                Device.BeginInvokeOnMainThread(() => {
                    addresses_loader.IsRunning = false;
                    addresses_loader.IsVisible = false;
                });
            }
        }



        /* =============
         * SearchBarEntry
         * =============
         */

        /* Search Text Changed.
         * Triggers api call only if found char is >= 2.
         */
        private void Searchbar_TextChanged(object sender, TextChangedEventArgs e) {
            // Every keystroke clears the selection, so the proceed button disappears while the
            // user types.
            this.currSearchText = e.NewTextValue;
            this.ClearSelection();

            if (string.IsNullOrWhiteSpace(currSearchText))
            {
                currentBC.Streets = null;
                return;
            }
            this.currSearchText = currSearchText.Trim();
            if (this.currSearchText.Length < MIN_SEARCH_CHAR_LEN)
            {
                currentBC.Streets = null;
                return;
            }

            // Does nothing if a request is already executing; the callback later notices the text
            // changed and catches up.
            this.QueryMunicipalitStreets(this.municipality.municipalityId, this.currSearchText);
        }


        private void Searchbar_ClearSearchEntry(object sender, EventArgs e)
        {
            search_bar_entry.Text = string.Empty;
            currentBC.Streets = null;
            this.ClearSelection();
        }


        private void QueryMunicipalitStreets(int areaId, string query) {
            if (this.apiInput == null)
                this.apiInput = new ApiMunicipalityHouseholdStreetsInput();

            // Text typed while a request is running is not sent here. The mismatch check in
            // OnApiCallComplete covers it instead.
            if (this.apiInput.IsExecuting())
                return;

            this.ShowActivityIndicator();

            this.apiInput.areaId = areaId;
            // The sent text is kept on the request so the callback can compare it with
            // currSearchText.
            this.apiInput.queryVia = String.Copy(query);
            this.apiInput.Execute<Api.Output.ApiMunicipalityStreetsOutput>(this);
        }



        /* ==========
         * API Callback
         * ==========
         */
        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
        {
            // On a non-OK status the current list is left as it was; an error modal is shown and
            // the status is logged.
            if (result != HttpStatusCode.OK)
            {
                this.HideActivityIndicator();
                ErroreGenerico.DisplayErrorModal(AppResources.ErroreRicercaVie);
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallComplete", "http error : " + result.ToString());
                return;
            }

            //it's possible that the user deleted the char before the api reply came back
            if (String.IsNullOrWhiteSpace(this.currSearchText) || this.currSearchText.Length < MIN_SEARCH_CHAR_LEN)
            {
                currentBC.Streets = null;
                this.HideActivityIndicator();
                return;
            }
            
            //it's possible that the user started a new query before the previous returned
            if (this.currSearchText.Equals(this.apiInput.queryVia, StringComparison.CurrentCultureIgnoreCase))
            {
                Api.Output.ApiMunicipalityStreetsOutput apiOutput = (Api.Output.ApiMunicipalityStreetsOutput)output;
                List<IndirizzoVM> newStreets = new List<IndirizzoVM>();

                if (apiOutput != null && apiOutput.streets != null)
                {
                    if (apiOutput.streets.Count > 0)
                    {
                        // Ids are positions in this reply (0, 1, 2, ...), not server ids.
                        // OnSelection matches on them, so they are unique only within one list.
                        int requestId = 0;
                        foreach (ApiStreet street in apiOutput.streets)
                        {
                            IndirizzoVM newStreet = new IndirizzoVM();
                            newStreet.Id = requestId;
                            newStreet.Name = street.name;
                            newStreet.IsSelected = false;
                            newStreets.Add(newStreet);
                            requestId++;
                        }
                    }
                }
                // A null output or a null street list yields an empty list, not null.
                currentBC.Streets = newStreets;
                this.HideActivityIndicator();
            }
            else
            { //let's give it a couple of seconds then query again if this.selectedStreet has not been set yet
                // The reply was for older text, so the loader stays visible and the current text
                // is queried again after a delay.
                this.Query(this.municipality.municipalityId, this.currSearchText).SafeFireAndForget();
            }
        }


        /// <summary>
        /// Waits 2000 ms, then queries on the main thread unless a street was selected in the
        /// meantime. The query is still skipped if another request is executing at that point.
        /// </summary>
        private async Task Query(int municipalityId, string queryString) {
            await Task.Delay(2000);
            Device.BeginInvokeOnMainThread(() => {
                if (this.selectedStreet == null)
                    this.QueryMunicipalitStreets(municipalityId, queryString);
                else this.HideActivityIndicator();
            });
        }



        /* =====================
         * On Child Item Click
         * ===================== 
         */
        private void OnSelection(object sender, SelectionChangedEventArgs e) {
            // Selection events with nothing selected are ignored.
            IndirizzoVM street = e.CurrentSelection.FirstOrDefault() as IndirizzoVM;
            if (street == null)
                return;

            //only 1 selected element is allowed
            this.selectedStreet = street;
            // The IsSelected changes are grouped in one batch so the list updates once.
            this.addresses_view.BatchBegin();
            foreach (IndirizzoVM indirizzo in currentBC.Streets)
            {
                if (indirizzo.Id == this.selectedStreet.Id)
                    indirizzo.IsSelected = true;
                else indirizzo.IsSelected = false;
            }
            this.addresses_view.BatchCommit();
            this.Nav_Procedi_Visualizza(true);
        }


        /// <summary>
        /// Resets the control's selection, the selected field, the proceed button and every item's
        /// flag. It is called on every text change and on clear.
        /// </summary>
        private void ClearSelection() {
            this.addresses_view.SelectedItem = null;
            this.selectedStreet = null;
            this.Nav_Procedi_Visualizza(false);

            List<IndirizzoVM> streets = currentBC.Streets;
            if (streets != null && streets.Count > 0)
            {
                this.addresses_view.BatchBegin();
                foreach (IndirizzoVM indirizzo in streets)
                    indirizzo.IsSelected = false;
                this.addresses_view.BatchCommit();
            }
        }


        /* =======================
         * navigation management
         * ======================= 
         */
        private void Nav_Procedi_Visualizza(bool stato)
        {
            this.rootViewBC.BtnIsVisible = stato;
        }


        /// <summary>
        /// Only the street name, not its Id, is passed on. The new step is pushed onto the host
        /// page's navigation stack.
        /// </summary>
        private void Nav_Procedi() {
            if (this.selectedStreet == null)
                return;

            var frag = new SelezioneComune_CiviciCV(
                rootView,
                this.municipality,
                this.selectedStreet.Name
                );
            this.rootView.AddNavStep(frag);
        }
    }
}
