using Fendenia.Api.Output;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.ViewModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Fendenia.Views
{
    public partial class SegnalazioniCategoria : BaseContentPage
    {
        /** TAG category identifier. */
        private const string TAG = "SegnalazioniCategoria";

        /** Binding Context. */
        SegnalazioniCategoriaVM bc;

        public SegnalazioniCategoria(List<ApiDegradoType> reportTypes)
        {
            this.InitializeComponent();
            this.bc = new SegnalazioniCategoriaVM();
            this.BindingContext = this.bc;
            this.bc.CategoryList = reportTypes;

            // Each list row's tap binds to this command through the collection view's binding
            // context and passes its own category.
            this.bc.SelectTypeCmd = new AsyncCommand<ApiDegradoType>(this.TypeSelected, (obj) => { return !this.bc.IsBusy; });
        }

        /// <summary>
        /// Work to do when the page appears.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Work to do when the page disappears.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Work to do when the hardware back button is pressed.
        /// </summary>
        protected override void OnBackPressed()
        {
            this.NavBack().SafeFireAndForget();
        }

        /// <summary>
        /// Opens the page for sending a report of the selected category.
        /// </summary>
        private async Task TypeSelected(ApiDegradoType sel)
        {
            // The command's can-execute check also reads IsBusy, but a tap can still arrive before
            // it is re-queried, so the flag is checked again here; setting it before the push
            // stops a double tap from opening two report pages.
            if (this.bc.IsBusy)
                return;
            this.bc.IsBusy = true;

            SegnalazioniInvio r = new SegnalazioniInvio(sel.reportTypeId);
            // The tab bar is hidden on the new page before it is pushed, so it never shows on that
            // page.
            Shell.SetTabBarIsVisible(r, false);
            await Shell.Current.Navigation.PushAsync(r, true);
            this.bc.IsBusy = false;
        }

        /// <summary>
        /// Function associated to the return button in the header bar, AKA it calls NavBack
        /// which returns to the previous view.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void GoBack(object sender, EventArgs e)
        {
            this.NavBack().SafeFireAndForget();
        }

        /// <summary>
        /// Async function which calls the app to nav back to the previous view.
        /// </summary>
        private async Task NavBack()
        {
            // NavBack is fire-and-forget from both back paths, so any navigation error is logged
            // here instead of reaching a caller.
            try
            {
                await Shell.Current.Navigation.PopAsync(false);
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "NavBack", e.ToString());
            }
        }
    }
}
