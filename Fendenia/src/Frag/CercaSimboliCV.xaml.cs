/*
 * Shows a panel of symbol shapes and, once a shape is picked, slides in a search panel that lists
 * that shape's symbols filtered by the search text, then opens a details page for a tapped symbol.
 * Picking a shape, editing the text and tapping a symbol each start a request whose answer comes
 * back through OnApiCallComplete, which routes it by input type. The view model's IsBusy flag is
 * shared by shape selection, the detail request and navigation, so each of them returns early
 * while another holds it. The selection handler detaches itself while a detail request is pending,
 * and is reattached after a failure or after the details page has been pushed.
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
using Fendenia.ViewModel;
using Fendenia.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fendenia.Frag
{
    public partial class CercaSimboliCV : BaseCV, Api.IApiCallback
    {
        private const string TAG = "CercaSimboliCV";

        /// <summary>
        /// Set by OnSelection and read when the detail response arrives, so the details page gets
        /// the symbol that was tapped.
        /// </summary>
        SimboloVM selectedSymbol;
        /// <summary>
        /// Used as BindingContext; its IsBusy and ShowLoading are set and cleared across the
        /// request callbacks below.
        /// </summary>
        private CercaSimboliVM currentBC;
        /// <summary>
        /// Holds the latest symbols request so OnDisappearing can cancel it; each SymbolsUpdate
        /// replaces it.
        /// </summary>
        private ApiSymbolsInput apiSymbolsInput;
        private ApiSymbolDetailsInput apiSymbolDetailsInput;

        /// <summary>
        /// The trimmed current search text; each finished symbols response is compared against it
        /// to detect stale results.
        /// </summary>
        private string currSearchText = "";

        public CercaSimboliCV()
        {
            InitializeComponent();

            // Starts the search panel one device width off-screen to the right;
            // ShowSearchContainer slides it to 0.
            SearchContainer.TranslationX = ScreenUtils.DeviceWidthPx;

            currentBC = new CercaSimboliVM();
            // The command can only execute while the view model is not busy.
            currentBC.ChooseShapeCommand = new Command<int>((arg) =>
            {
                ShapeSelectionChanged(arg);
            }, (_) => !currentBC.IsBusy);
            BindingContext = currentBC;

            search_bar.search_bar_entry.Placeholder =  AppResources.CercaSimboliPlaceholder;
            search_bar.search_bar_entry.TextChanged += Searchbar_TextChanged;
            search_bar.MakeSmall();
        }

        #region Override methods

        public override void OnAppearing()
        {         
            base.OnAppearing();
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

            // Stop pending ws invocations
            if (apiSymbolsInput != null && apiSymbolsInput.IsExecuting())
            {
                apiSymbolsInput.Cancel();
            }

            if (apiSymbolDetailsInput != null && apiSymbolDetailsInput.IsExecuting())
            {
                apiSymbolDetailsInput.Cancel();
            }

            // Hide loading view
            currentBC.ShowLoading = false;
        }

        #endregion Override methods
        /// <summary>
        /// Re-choosing the current shape or choosing the unknown shape does nothing; otherwise
        /// IsBusy stays true until the symbols response resets it.
        /// </summary>
        private void ShapeSelectionChanged(int selectedShape)
        {
            if (currentBC.IsBusy)
            {
                return;
            }

            currentBC.IsBusy = true;

            if (selectedShape == (int)currentBC.CurrentShape || selectedShape == (int)ApiSymbolsShapeType.SHAPE_ID_UNKNOWN)
            {
                currentBC.IsBusy = false;
                return;
            }

            currentBC.ShowLoading = true;

            SymbolsUpdate(selectedShape, "");

            currentBC.CurrentShape = (ApiSymbolsShapeType)selectedShape;

            ShowSearchContainer();
        }
        /// <summary>
        /// The response arrives through OnApiCallComplete, because this view is passed as the
        /// callback.
        /// </summary>
        private void SymbolsUpdate(int selectedShape, string query)
        {
            Logger.Log(Logger.LogSeverity.ERROR, TAG, "SymbolsUpdate", "Aggiorna simboli...");

            apiSymbolsInput = new Api.Input.ApiSymbolsInput();
            if (apiSymbolsInput.IsExecuting()) return;
            apiSymbolsInput.shapeId = selectedShape;
            apiSymbolsInput.query = query;
            apiSymbolsInput.Execute<ApiSymbolsOutput>(this);
        }

        /// <summary>
        /// Sets IsBusy, which OnApiCallCompleteSymbolDetails clears.
        /// </summary>
        private void SymbolDetail(int symId)
        {
            if (currentBC.IsBusy)
            {
                return;
            }
            currentBC.IsBusy = true;
            apiSymbolDetailsInput = new ApiSymbolDetailsInput();
            if (apiSymbolDetailsInput.IsExecuting()) return;


            apiSymbolDetailsInput.symId = symId;

            apiSymbolDetailsInput.Execute<ApiSymbolDetailsOutputNew>(this);
        }

        #region API Callback
        /* Gestisce la risposta dell'Api, a seconda del caso si riceve o un container contenente i simboli o i dettagli di un simbolo
           Quello che succede dopo la ricezione della risposta è che vengono caricati tali simboli in simboliList(x pagina ricerca)
           oppure avviene la navigazione nella pagina di dettaglio
         */
        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
        {
            if (input.GetType() == typeof(ApiSymbolsInput))
            {
                OnApiCallCompleteSymbols((ApiSymbolsInput)input, result, (ApiSymbolsOutput)output);
            }
            else if (input.GetType() == typeof(ApiSymbolDetailsInput))
            {
                OnApiCallCompleteSymbolDetails((ApiSymbolDetailsInput)input, result, (ApiSymbolDetailsOutputNew)output);
            }
        }

        public void OnApiCallCompleteSymbols(ApiSymbolsInput input, HttpStatusCode result, ApiSymbolsOutput output)
        {
            // Unknown shape with a blank query comes from ShowSymbolsContainer clearing the text
            // after resetting the shape; the result is dropped and only the flags are reset.
            if (input.shapeId == (int)ApiSymbolsShapeType.SHAPE_ID_UNKNOWN && string.IsNullOrWhiteSpace(input.query))
            {
                currentBC.ShowLoading = false;
                currentBC.IsBusy = false;
                return;
            }

            if (result != HttpStatusCode.OK)
            {
                currentBC.ShowLoading = false;
                currentBC.IsBusy = false;
                ErroreGenerico.DisplayErrorModal(AppResources.ErroreRicercaSimboli);
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteSymbols", "http error : " + result.ToString());
                return;
            }

            // An empty or missing result clears the list rather than keeping the previous symbols.
            if (output == null || output.symbolIcons == null || output.symbolIcons.Count == 0)
            {
                currentBC.SimboliList = null;
                currentBC.ShowLoading = false;
                currentBC.IsBusy = false;
                return;
            }

            List<SimboloVM> simboli = new List<SimboloVM>();
            foreach (ApiSymbolIcon apiSimbolo in output.symbolIcons)
            {
                SimboloVM simbolo = new SimboloVM();
                simbolo.IconId = apiSimbolo.iconId;
                simbolo.SymId = apiSimbolo.symId;
                simbolo.ShapeId = apiSimbolo.shapeId;
                simbolo.Icon = apiSimbolo.icon;
                simboli.Add(simbolo);
            }

            currentBC.ShowLoading = false;
            currentBC.IsBusy = false;

            // Stale check, for example a request sent for "ro" finishing after the user typed
            // "ros": the texts differ, so the list is not shown and a new request for "ros" is
            // sent with the same shape.
            if (String.Equals(input.query, currSearchText))
            {
                currentBC.SimboliList = simboli;
            }
            else
            {
                // The follow-up request is posted to the main thread, where currSearchText is
                // written by the TextChanged handler.
                Device.BeginInvokeOnMainThread(() =>
                {
                    string newText = String.Copy(currSearchText);
                    SymbolsUpdate(input.shapeId, newText);
                });
            }

        }

        public void OnApiCallCompleteSymbolDetails(ApiSymbolDetailsInput input, HttpStatusCode result, ApiSymbolDetailsOutputNew output)
        {
            // Cleared first so that NavToSymbolDetails, which returns when busy, can proceed.
            currentBC.IsBusy = false;

            if (result != HttpStatusCode.OK || output == null)
            {
                ErroreGenerico.DisplayErrorModal(AppResources.ErroreRicercaSimboli);
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallComplete", "http error : " + result.ToString());
                // Reattaches the handler that OnSelection detached, so the user can tap a symbol
                // again after the error.
                simboli_list.SelectionChanged += OnSelection;
                return;
            }

            NavToSymbolDetails(selectedSymbol, output).SafeFireAndForget();
        }
        #endregion API Callback

        /// <summary>
        /// A null selection is ignored. The handler then detaches itself, so a second tap can't
        /// start another detail request while one is pending.
        /// </summary>
        private void OnSelection(object sender, SelectionChangedEventArgs e)
        {
            selectedSymbol = e.CurrentSelection.FirstOrDefault() as SimboloVM;
            if (selectedSymbol == null) return;

            simboli_list.SelectionChanged -= OnSelection;

            SymbolDetail(selectedSymbol.SymId);
        }

        #region Navigation

        private async Task NavToSymbolDetails(SimboloVM simbolo, ApiSymbolDetailsOutputNew simboloDetails)
        {
            if (currentBC.IsBusy)
            {
                return;
            }

            currentBC.IsBusy = true;
            // Clears the highlighted item while the selection handler is still detached, so the
            // resulting SelectionChanged starts no request.
            simboli_list.SelectedItem = null;

            CercaSimboliDettaglio detailsPage = new CercaSimboliDettaglio(simbolo, simboloDetails);
            Shell.SetTabBarIsVisible(detailsPage, false);
            await Shell.Current.Navigation.PushAsync(detailsPage, animated: true);
            // Reattached only after the push completes.
            simboli_list.SelectionChanged += OnSelection;

            currentBC.IsBusy = false;
        }

        #endregion Navigaiton

        /// <summary>
        /// Every text change clears the list and requests symbols for the trimmed text and the
        /// current shape; outdated responses are handled in OnApiCallCompleteSymbols.
        /// </summary>
        private void Searchbar_TextChanged(object sender, TextChangedEventArgs e)
        {
            currSearchText = e.NewTextValue;
            ClearSelection();
            currSearchText = currSearchText.Trim();
            SymbolsUpdate((int)currentBC.CurrentShape, String.Copy(currSearchText));
        }

        private void ClearSelection()
        {
            currentBC.SimboliList = null;
        }

        #region UI

        public void GoBackChangeShape(object sender, EventArgs e)
        {
            ShowSymbolsContainer();
        }

        private void ShowSearchContainer()
        {
            // Both panels move together over 800 ms: the shapes panel slides one device width to
            // the left as the search panel slides in.
            SymbolsContainer.TranslateTo(-ScreenUtils.DeviceWidthPx, 0, length: 800, easing: Easing.CubicInOut);
            SearchContainer.TranslateTo(0, 0, length: 800, easing: Easing.CubicInOut);
        }

        private void ShowSymbolsContainer()
        {
            SymbolsContainer.TranslateTo(0, 0, length: 800, easing: Easing.CubicInOut);
            SearchContainer.TranslateTo(ScreenUtils.DeviceWidthPx, 0, length: 800, easing: Easing.CubicInOut);
            // Resetting the shape to unknown lets ShapeSelectionChanged accept the same shape
            // again later. If the text was non-empty, clearing it raises TextChanged, and that
            // request with the unknown shape is discarded on arrival.
            currentBC.CurrentShape = ApiSymbolsShapeType.SHAPE_ID_UNKNOWN;
            search_bar.search_bar_entry.Text = string.Empty;
            ClearSelection();
        }

        #endregion UI
    }
}
