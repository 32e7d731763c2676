/*
 * A language-settings page that builds one LangVM per supported language, marks the stored
 * language as selected, and binds the list through ImpostazioniLangsVM. Each selection marks only
 * the matching entry as selected. When the pick differs from the stored language, it saves and
 * loads that language and sets the connector status to false. Going back, from the command or the
 * back button, uses IsBusy as a guard. If the last pick differs from the language at page open, it
 * restarts the DataUpdater and shows an alert before popping the page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Fendenia.Models.Pref;
using Fendenia.Resx;
using Fendenia.Services;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.Utils.Localization;
using Fendenia.ViewModel;
using Xamarin.Forms;

namespace Fendenia.Views
{
    public partial class ImpostazioniLingua : BaseContentPage
    {
        private const string TAG = nameof(ImpostazioniLingua);

        private ImpostazioniLangsVM currentBC;
        /// <summary>
        /// Holds the entry matching the stored language when the page opened; GoBack compares
        /// lastSelectedLang against it.
        /// </summary>
        private LangVM selectedLang;
        private LangVM lastSelectedLang;

        public ImpostazioniLingua()
        {
            InitializeComponent();

            currentBC = new ImpostazioniLangsVM();
            BindingContext = currentBC;
            // The can-execute check disables the bound command while IsBusy is true; the
            // back-button path relies on the guard inside GoBack instead.
            currentBC.GoBack = new AsyncCommand(GoBack, (object _) => { return !currentBC.IsBusy; });

            var supportedLangs = LangUtils.GetSupportedLangs();
            var currSelLang = LangUtils.GetSelectedLang();


            var langsListDesc = new System.Collections.Generic.List<LangVM>();
            foreach (var item in supportedLangs)
            {
                var itemVM = new LangVM();
                itemVM.LangCode = item.Key;
                itemVM.LangDesc = item.Value;
                itemVM.Selected = false;
                // If no supported code matches the stored one, selectedLang stays null and nothing
                // is preselected.
                if (itemVM.LangCode == currSelLang)
                {
                    itemVM.Selected = true;
                    selectedLang = itemVM;
                }
                langsListDesc.Add(itemVM);
            }

            currentBC.Langs = langsListDesc;
            langs_collection.SelectedItem = selectedLang;
        }

        protected override void OnAppearing() => base.OnAppearing();
        protected override void OnDisappearing() => base.OnDisappearing();

        /// <summary>
        /// Starts GoBack without awaiting it, because the override returns void.
        /// </summary>
        protected override void OnBackPressed() => GoBack().SafeFireAndForget();

        private void OnSelection(object sender, SelectionChangedEventArgs e)
        {
            // Returns early when the selection is empty or its first item is not a LangVM.
            if (!(e.CurrentSelection.FirstOrDefault() is LangVM item)) return;

            lastSelectedLang = item;
            // Sets Selected on every entry, so only entries with the picked code end up selected.
            foreach (var l in currentBC.Langs)
            {
                if (l.LangCode == lastSelectedLang.LangCode)
                    l.Selected = true;
                else
                    l.Selected = false;
            }

            // Compares against the language currently stored, so picking another entry and then
            // the original again saves the original back.
            if (lastSelectedLang != null && lastSelectedLang.LangCode != LangUtils.GetSelectedLang())
            {
                LangUtils.SetSelectedLang(lastSelectedLang.LangCode);
                LangUtils.LoadLang();

                PrefsHelper.SetConnectorStatus(false);
            }
        }

        private async Task GoBack()
        {
            // Returns early if an earlier GoBack call is still running.
            if (currentBC.IsBusy)
                return;

            currentBC.IsBusy = true;

            // Updates restart and the alert shows only when the last pick differs from the
            // language at page open.
            if (lastSelectedLang != null && lastSelectedLang.LangCode != selectedLang?.LangCode)
            {
                DataUpdater.GetInstance().Stop();
                DataUpdater.GetInstance().Start();

                await Alert.DisplayAlert(this, Alert.AlertType.ALERT, AppResources.ImpostazioniLinguaCloseApp);
            }

            // Navigation errors are logged instead of thrown, so IsBusy is still reset afterwards.
            try
            {
                await Shell.Current.Navigation.PopAsync(false);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "GoBack", ex.ToString());
            }

            currentBC.IsBusy = false;
        }
    }
}
