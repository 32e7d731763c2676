/*
 * Hosts a search page whose body is one swappable content view per search mode, picked through the
 * switch_cerca control, with the barcode view as the default and home mode. SwitchTab builds a
 * fresh view for the requested mode, tears down the old one and mounts the new one in
 * tab_container. Page lifecycle calls are forwarded either to that view or to the page on top of
 * its own navigation stack. Barcodes arriving through the Shell query parameter or a
 * MessagingCenter message both reach ShowBarcode, which forces the barcode mode and opens the
 * product detail.
 */
using Fendenia.Frag;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Fendenia.Views
{
    [QueryProperty(nameof(NotifBarcode), "barcode")]
    public partial class CercaHome : BaseContentPage
    {
        #region Const
        private const string TAG = "CercaHome";
        #endregion

        #region Enum
        public enum TabPageType
        {
            /// <summary>
            /// NONE is the default value of currTabType, so the constructor's first
            /// SwitchTab(BARCODE) is not skipped as a re-selection.
            /// </summary>
            NONE, BARCODE, TESTO, SIMBOLI, MONOCOLO
        }
        #endregion

        #region Variabili di istanza
        /// <summary>
        /// The content view currently mounted in tab_container; null until the constructor's first
        /// SwitchTab.
        /// </summary>
        private BaseCV currTab;
        private TabPageType currTabType;
        #endregion

        #region Costruttore e metodi ereditati
        public CercaHome()
        {
            InitializeComponent();

            switch_cerca.SwitchTabRequested += OnSwitchTabRequested;

            SwitchTab(TabPageType.BARCODE);

            // Unsubscribing first removes a handler that an earlier instance registered under the
            // same subscriber string, so each NotifMsgBarcode message is handled once, by the most
            // recently constructed page.
            Xamarin.Forms.MessagingCenter.Unsubscribe<string, string>("Messaging", "NotifMsgBarcode");
            Xamarin.Forms.MessagingCenter.Subscribe<string, string>("Messaging", "NotifMsgBarcode", (sender, args) =>
            {
                // Goes through the NotifBarcodeSwitch setter, which skips the empty-value and
                // stack-depth filter applied to the query property.
                NotifBarcodeSwitch = args;
            }, "Messaging");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (currTab != null)
            {
                if (currTab.Navigation?.ModalStack?.Count > 0)
                {
                    // Sfondo gia' in page stack
                    return;
                }

                // With no pushed pages the tab view itself is the visible content and receives the
                // call; otherwise the topmost pushed page receives it through its override hook.
                if (currTab.Navigation == null || currTab.Navigation.NavigationStack == null || currTab.Navigation.NavigationStack.Count == 0)
                {
                    currTab.OnAppearing();
                }
                else
                {
                    // Siamo nella view in testa al NavigationStack del tab
                    BaseContentPage currPage = (BaseContentPage)currTab.Navigation.NavigationStack[currTab.Navigation.NavigationStack.Count - 1];

                    if (currPage != null)
                    {
                        currPage.OnAppearingOverride();
                    }
                    else
                    {
                        // A null top entry falls back to the tab view.
                        currTab.OnAppearing();
                    }
                }
            }
        }

        protected override void OnDisappearing()
        {
            if (currTab != null)
            {
                if (currTab.Navigation?.ModalStack?.Count > 0)
                {
                    // Sfondo gia' in page stack
                    return;
                }

                if (currTab.Navigation == null || currTab.Navigation.NavigationStack == null || currTab.Navigation.NavigationStack.Count == 0)
                {
                    currTab.OnDisappearing();
                }
                else
                {
                    // Siamo nella view in testa all NavigationStack del tab
                    BaseContentPage currPage = (BaseContentPage)currTab.Navigation.NavigationStack[currTab.Navigation.NavigationStack.Count - 1];

                    if (currPage != null)
                    {
                        currPage.OnDisappearingOverride();
                    }
                    else
                    {
                        currTab.OnDisappearing();
                    }
                }
            }
            // The base call runs after forwarding here, while OnAppearing runs it before
            // forwarding.
            base.OnDisappearing();
        }

        protected override void OnBackPressed()
        {
            // Back from the home mode hides the app instead of navigating. From any other mode it
            // returns to barcode, updating the switch's buttons and active state along with the
            // content.
            if (currTabType == TabPageType.BARCODE)
            {
                DependencyService.Get<IUiUtils>().SendAppToBackground();
                return;
            }
            switch_cerca.SwitchButtonsEnbale(TabPageType.BARCODE);
            switch_cerca.SetActive(TabPageType.BARCODE);
            SwitchTab(TabPageType.BARCODE);
        }
        #endregion

        #region Gestione tabs
        private void OnSwitchTabRequested(object sender, SwitchTabEventArgs e)
        {
            SwitchTab(e.tab);
        }

        private void SwitchTab(TabPageType targetTabType)
        {
            // Re-selecting the current mode keeps the existing view and its state; ShowBarcode
            // relies on this, since after the call currTab must be the CercaBarcodeCV it casts to.
            if (targetTabType == currTabType)
            {
                return;
            }

            BaseCV prevTab = currTab;

            // bg_switch is shown for every mode except barcode, whose case hides it again.
            bg_switch.IsEnabled = true;
            bg_switch.IsVisible = true;

            switch (targetTabType)
            {
                case TabPageType.BARCODE:
                    // A new view instance is created on every switch, so a mode's earlier state is
                    // not kept; only the barcode view receives a reference to this page.
                    currTab = new CercaBarcodeCV(this);
                    bg_switch.IsEnabled = false;
                    bg_switch.IsVisible = false;
                    break;
                case TabPageType.TESTO:
                    currTab = new CercaTestoCV();
                    break;
                case TabPageType.SIMBOLI:
                    currTab = new CercaSimboliCV();
                    break;
                case TabPageType.MONOCOLO:
                    currTab = new CercaMonocoloCV();
                    break;
                default:
                    currTab = new CercaBarcodeCV(this);
                    break;
            }

            // The old view gets OnDisappearing and is removed before the new one is added and gets
            // OnAppearing, so the container holds one view at a time; currTabType is updated last.
            ClearTab(prevTab, tab_container);
            PushTab(currTab, tab_container);
            currTabType = targetTabType;
        }

        private void PushTab(BaseCV cv, StackLayout container)
        {
            // Both helpers lock on the page, so a clear and an add from different threads cannot
            // interleave.
            lock (this)
            {
                container.Children.Add(cv);

                if (cv != null)
                {
                    cv.OnAppearing();
                }
            }
        }

        private void ClearTab(BaseCV cv, StackLayout container)
        {
            lock (this)
            {
                if (cv != null)
                {
                    cv.OnDisappearing();
                }

                container.Children.Clear();
            }
        }
        #endregion

        #region Gestione impostazioni
        private void ImpostazioniTapped(object sender, EventArgs e)
        {
            // Checked here and again in VaiImpostazioni, so repeated taps push the settings page
            // only once while a push is in progress.
            if (IsBusy)
            {
                return;
            }

            VaiImpostazioni().SafeFireAndForget(false, null);
        }

        private async Task VaiImpostazioni()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            ImpostazioniHome oImp = new ImpostazioniHome();
            // The settings page is pushed on the Shell's navigation with the tab bar hidden;
            // IsBusy is cleared only after the push completes.
            Shell.SetTabBarIsVisible(oImp, false);
            await Shell.Current.Navigation.PushAsync(oImp);

            IsBusy = false;
        }
        #endregion

        #region Gestione cerca da Main-Page
        /// <summary>
        /// Set by Shell from the barcode query parameter; the property is write-only and its setter
        /// only starts the asynchronous open.
        /// </summary>
        public string NotifBarcode
        {
            set
            {
                // Shell applies the query again when a page above this one is popped (the same
                // barcode) or when popping to this page (an empty one): neither opens a product.
                if (string.IsNullOrEmpty(value) || Navigation.NavigationStack.Count > 1)
                {
                    return;
                }
                ShowBarcode(value).SafeFireAndForget(false, null);
            }
        }

        /// <summary>
        /// Set from the MessagingCenter subscription; every value is passed on, including null or
        /// empty ones, whatever the navigation depth.
        /// </summary>
        public string NotifBarcodeSwitch
        {
            set
            {
                ShowBarcode(value).SafeFireAndForget(false, null);
            }
        }

        private async Task ShowBarcode(string barcode)
        {
            // Waits half a second before touching the switch and the tab, so the setter that
            // started this has already returned.
            await Task.Delay(500);
            // The switch moves to barcode as on back, whichever tab the page was on.
            switch_cerca.SwitchButtonsEnbale(TabPageType.BARCODE);
            switch_cerca.SetActive(TabPageType.BARCODE);
            SwitchTab(TabPageType.BARCODE);
            // The cast holds because SwitchTab either created a CercaBarcodeCV or kept the one
            // already shown for BARCODE.
            await ((CercaBarcodeCV)currTab).OpenDettProdotto(barcode);
        }
        #endregion
    }
}
