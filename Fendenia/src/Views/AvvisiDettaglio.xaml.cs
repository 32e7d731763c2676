/*
 * Shows one message's details, binding the passed MessaggioVM as the page's context and sending a
 * read event when constructed. Both the back button and the view model's BackNavCmd run NavBack,
 * which uses the view model's IsBusy flag so only one pop runs at a time.
 */
using System;
using System.Threading.Tasks;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fendenia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AvvisiDettaglio : BaseContentPage
    {
        #region Binding variabili

        private MessaggioVM currentBC;
        private const string TAG = nameof(AvvisiDettaglio);
        #endregion
        #region Costruttori

        public AvvisiDettaglio(MessaggioVM messaggio)
        {
            InitializeComponent();
            // The can-execute check reads IsBusy, so the command reports itself disabled while a
            // pop is in progress.
            messaggio.BackNavCmd = new AsyncCommand(NavBack, (arg) => !messaggio.IsBusy);
            currentBC = messaggio;
            BindingContext = messaggio;

            var viewName = this.GetType().Name;
            FirebaseAnalyticsUtils.Tracker.SendMsgReadEvent(viewName, messaggio.MsgId);
        }

        #endregion
        #region Eventi e Command
        protected override void OnAppearing()
        {   
            base.OnAppearing();  
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        protected override void OnBackPressed()
        {
            NavBack().SafeFireAndForget(); ;
        }
        private async Task NavBack()
        {
            // A second back press during a pop returns here instead of popping twice.
            if (currentBC.IsBusy)
                return;

            currentBC.IsBusy = true;
            try
            {
                await Shell.Current.Navigation.PopAsync(false);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(NavBack), ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
            }
            
            // This is also reached after a caught failure, so back navigation is not left blocked.
            currentBC.IsBusy = false;
        }
        #endregion
    }
}
