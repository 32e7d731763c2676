/*
 * Shows a titled HTML page through its view model, which holds the title, the markup and a back
 * command. The back command and the back-press override both call GoBack, which uses the view
 * model's busy flag so only one pop runs at a time and logs navigation failures instead of
 * throwing.
 */
#region using

using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Fendenia.Utils;
using Fendenia.Utils.Command;

using Fendenia.ViewModel;

#endregion


namespace Fendenia.Views
{
    public partial class WebViewDetailPage : BaseContentPage
    {
        #region Utils

        private const string TAG = "WebViewDetailPage";

        #endregion

        #region Properties

        public WebViewDetailPageVM bc;

        #endregion

        #region Ctor
        public WebViewDetailPage(string title, string html)
        {
            InitializeComponent();

            bc = new WebViewDetailPageVM();
            bc.Title = title;
            bc.Html = html;

            // The can-execute check reads IsBusy, so the command is refused while a pop is in
            // flight.
            bc.BackCmd = new AsyncCommand(this.GoBack, _ => !bc.IsBusy);

            BindingContext = bc;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        #endregion

        #region Metodi
        protected override void OnBackPressed()
        {
            GoBack().SafeFireAndForget(false);
        }
        private async Task GoBack()
        {
            // The guard is repeated here because OnBackPressed calls GoBack directly, skipping the
            // command's can-execute check.
            if (bc.IsBusy) return;

            bc.IsBusy = true;

            try
            {
                await Shell.Current.Navigation.PopAsync(false);

            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "NavBack", ex.ToString());
            }

            // This reset runs after a caught failure too, so a failed pop does not leave the page
            // stuck busy.
            bc.IsBusy = false;
        }
        #endregion
    }
}
