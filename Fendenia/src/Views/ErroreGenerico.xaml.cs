/*
 * Shows an error message on a modal page and closes it again. DisplayErrorModal hides the keyboard
 * and pushes the page. The close command and the back button both go through NavBack, which uses
 * the view model's IsBusy flag so only one pop runs at a time.
 */
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.ViewModel;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Fendenia.Views {
    public partial class ErroreGenerico : BaseContentPage {
        const string TAG = nameof(ErroreGenerico);
        ErroreGenericoVM bc;
        public ErroreGenerico(string errorMsg) {
            InitializeComponent();
            this.bc = new ErroreGenericoVM();
            this.bc.Tit = Resx.AppResources.Errore;
            this.bc.ErroreTxt = errorMsg;
            this.bc.CloseCmd = new AsyncCommand(() => NavBack(), c => !bc.IsBusy, null, false);
            BindingContext = bc;
        }
        protected override void OnAppearing() {
            base.OnAppearing();
        }
        protected override void OnDisappearing() {
            base.OnDisappearing();
        }
        protected override void OnBackPressed() {
            NavBack().SafeFireAndForget();
        }
        public static async Task DisplayErrorModal(string msg) {
            DependencyService.Get<IUiUtils>().HideKeyboard();
            Page page = App.Current.MainPage.Navigation.ModalStack?.LastOrDefault();
            // If the top modal is already an error page, the new message is dropped and no second
            // page is stacked.
            if (page != null && page.GetType() == typeof(ErroreGenerico)) {
                return;
            }
            var pg = new ErroreGenerico(msg);
            await App.Current.MainPage.Navigation.PushModalAsync(pg);
        }
        async Task NavBack() {
            // Repeated taps while a pop is running return at once.
            if (bc.IsBusy) {
                return;
            }
            bc.IsBusy = true;
            try {
                await App.Current.MainPage.Navigation.PopModalAsync(true);
            }
            catch(Exception e) {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(NavBack), e.ToString());
                FirebaseExceptionLogger.LogException(e);
            }
            // This is reached after a failed pop too, so the page can still be closed.
            bc.IsBusy = false;
        }
    }
}
