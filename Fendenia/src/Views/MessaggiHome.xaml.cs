/*
 * Hosts a two-tab messages page in which the current tab's content view is swapped in and out of a
 * single container. The constructor picks the opening tab from the stored counts, and later
 * switches come from header events, the "green" query value or a messaging-center notification,
 * all ending in SwitchTab. Appearing and disappearing events are forwarded either to the current
 * tab or to the topmost page on that tab's navigation stack, and are skipped while a modal is
 * open. Each forwarded appearance and each notification also starts a communications download.
 */
using Fendenia.Frag;
using Fendenia.Models;
using Fendenia.Models.Db;
using Fendenia.Services;
using Fendenia.Utils.Command;
using Fendenia.ViewModel;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fendenia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty( "NotifRefresh", "green")]
    public partial class MessaggiHome : BaseContentPage
    {
        /// <summary>
        /// NONE is only the starting value of currTabType, so the first SwitchTab call never
        /// matches it and always builds a view.
        /// </summary>
        public enum TabPageType { NONE, AVVISI, NOTIZIE }

        const string TAG = "MessaggiHome";

        MessaggiHomeVM currentBC;
        BaseCV currTab = null;
        TabPageType currTabType = TabPageType.NONE;

        public MessaggiHome()
        {
            InitializeComponent();

            currentBC = new MessaggiHomeVM();
            BindingContext = currentBC;

            currentBC.VaiImpostazioni = new AsyncCommand(
                execute: VaiImpostazioni,
                canExecute: _ => { return !currentBC.IsBusy; }
            );

            // Event listeners
            messaggi_header.MessaggiTabRequested += OnMessaggiTabRequested;

            // Removing the handler registered under the shared "Messaging" subscriber key before
            // subscribing keeps a rebuilt page from adding a second handler for the same message.
            MessagingCenter.Unsubscribe<string, string>("Messaging", "NotifMsgComms");
            MessagingCenter.Subscribe<string, string>(
                "Messaging",
                "NotifMsgComms",
                (sender, args) =>
                {
                    // The notification argument goes through the NotifRefresh setter, so it is
                    // parsed as a boolean just like the query value.
                    NotifRefresh = args;
                },
                "Messaging"
                );

            // NOTIZIE opens only when there are no avvisi but some notizie, e.g. 0 avvisi and 3
            // notizie; 0 and 0, or 2 avvisi and any notizie, open AVVISI.
            int aux_avvisi = RlmCommunication.NumAvvisi();
            int aux_notizie = RlmCommunication.NumNotizie();
            if (aux_avvisi == 0 && aux_notizie == 0)
            {
                messaggi_header.SetActive(TabPageType.AVVISI);
                SwitchTab(TabPageType.AVVISI);
            }
            else if (aux_avvisi == 0)
            {
                messaggi_header.SetActive(TabPageType.NOTIZIE);
                SwitchTab(TabPageType.NOTIZIE);
            }
            else
            {
                messaggi_header.SetActive(TabPageType.AVVISI);
                SwitchTab(TabPageType.AVVISI);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (currTab != null)
            {
                // The early return while a modal is showing also skips MessagesUpdate below.
                if (currTab.Navigation?.ModalStack != null && currTab.Navigation.ModalStack.Count > 0)
                    return;
                var navStack = currTab.Navigation?.NavigationStack;
                if (navStack == null || navStack.Count == 0)
                    currTab.OnAppearing();
                else
                {
                    // Once pages have been pushed inside the tab, the last one receives the
                    // override call in place of the tab itself.
                    var current = (BaseContentPage)navStack[navStack.Count - 1];
                    if (current != null)
                        current.OnAppearingOverride();
                    else
                        currTab.OnAppearing();
                }
            }
            MessagesUpdate();
        }

        protected override void OnDisappearing()
        {
            if (currTab != null)
            {
                if (currTab.Navigation?.ModalStack != null && currTab.Navigation.ModalStack.Count > 0)
                    return;
                var navStack = currTab.Navigation?.NavigationStack;
                if (navStack == null || navStack.Count == 0)
                    currTab.OnDisappearing();
                else
                {
                    var current = (BaseContentPage)navStack[navStack.Count - 1];
                    if (current != null)
                        current.OnDisappearingOverride();
                    else
                        currTab.OnDisappearing();
                }
            }

            // The base call comes after forwarding here, while OnAppearing calls base first.
            base.OnDisappearing();
        }

        protected override void OnBackPressed()
        {
            ((App)Application.Current).NavHome().SafeFireAndForget();
        }

        private void OnMessaggiTabRequested(object sender, MessaggiTabEventArgs e)
        {
            SwitchTab(e.tab);
        }

        private void SwitchTab(TabPageType targetTabType)
        {
            // Asking for the tab already shown does nothing, so repeated header taps do not
            // rebuild the view.
            if (targetTabType == currTabType)
                return;

            // prevTab is null on the first call, and ClearTab copes with that through the
            // null-conditional call.
            BaseCV prevTab = currTab;

            if (targetTabType == TabPageType.AVVISI)
            {
                currTab = new MessaggiAvvisiCV();
            }
            else if(targetTabType == TabPageType.NOTIZIE)
            {
                currTab = new MessaggiNotizieCV();
            }

            // The old view gets OnDisappearing and the container is emptied before the new view is
            // added, so the container holds one view at a time.
            ClearTab(prevTab, messaggi_tab_container);
            PushTab(currTab, messaggi_tab_container);

            currTabType = targetTabType;
        }

        void PushTab(BaseCV cv, StackLayout container)
        {
            // PushTab and ClearTab share the same lock on the page.
            lock (this)
            {
                container.Children.Add(cv);
                cv?.OnAppearing();
            }
        }

        void ClearTab(BaseCV cv, StackLayout container)
        {
            lock (this)
            {
                cv?.OnDisappearing();
                container.Children.Clear();
            }
        }

        async Task VaiImpostazioni()
        {
            // The IsBusy check here and in canExecute blocks a second push until the first
            // PushAsync completes.
            if (currentBC.IsBusy)
                return;
            currentBC.IsBusy = true;

            var nextPage = new ImpostazioniHome();
            Shell.SetTabBarIsVisible(nextPage, false);
            await Shell.Current.Navigation.PushAsync(nextPage, true);

            currentBC.IsBusy = false;
        }


        /// <summary>
        /// This property is write-only. Convert.ToBoolean maps "true" (any casing) to NOTIZIE, and
        /// maps "false" or null to AVVISI.
        /// </summary>
        public string NotifRefresh
        {
            set
            {
                MessagesUpdate();

                TabPageType tab;
                if (Convert.ToBoolean(value))
                    tab = TabPageType.NOTIZIE;
                else
                    tab = TabPageType.AVVISI;

                ShowTab(tab).SafeFireAndForget();
            }
        }

        async Task ShowTab(TabPageType tab)
        {
            // The header and the tab are updated only after a 100 ms delay.
            await Task.Delay(100);
            messaggi_header.SetActive(tab);
            SwitchTab(tab);
        }

        void MessagesUpdate()
        {
            // A download starts on the shared instance on every forwarded appearance and every
            // refresh value.
            CommunicationsDownload.GetInstance().Download();
        }
    }
}
