/*
 * Page code that overlays a text-search view on its grid and sends, at most once per page
 * instance, a validation that marks a chosen generic as not correct for the photo given to the
 * constructor. Back navigation, from both the bound command and the hardware back button, goes
 * through GoBack, which uses the view model's IsBusy flag to ignore repeated taps while the pop
 * runs.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Fendenia.Utils.Command;
using Fendenia.Frag;
using Fendenia.ViewModel;
using Fendenia.Api.Input;
using Fendenia.Api.Output;

namespace Fendenia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MonocoloGenericsList : BaseContentPage
    {
        private const string TAG = "MonocoloGenericsList";

        //*******************************************
        // VARIABLES
        //*******************************************

        private MonocoloGenericsListVM bc;
        private int photo_id;
        private bool validation_sent;

        //*******************************************
        // CONSTRUCT
        //*******************************************

        public MonocoloGenericsList(int photo_id)
        {
            InitializeComponent();

            CercaTestoCV cv1 = new CercaTestoCV(this);
            cv1.SetValue(Grid.RowProperty, 0);
            cv1.SetValue(Grid.RowSpanProperty, 2);
            // Inserting at index 0 puts the search view before the children declared in XAML,
            // across rows 0 and 1.
            MainGrid.Children.Insert(0, cv1);

            this.photo_id = photo_id;
            validation_sent = false;

            bc = new MonocoloGenericsListVM();
            this.BindingContext = bc;

            // The command can only run while IsBusy is false.
            bc.BackCmd = new AsyncCommand(GoBack, _ => !bc.IsBusy);
        }

        //*******************************************
        // LIFE
        //*******************************************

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
            this.GoBack().SafeFireAndForget();
        }

        private async Task GoBack()
        {
            if (bc.IsBusy)
                return;
            bc.IsBusy = true;

            await Shell.Current.Navigation.PopAsync(false);

            bc.IsBusy = false;
        }

        //*******************************************
        // FUNCTIONS
        //*******************************************

        public void SendValidation(int generic_id)
        {
            if (validation_sent)
                return;

            // The flag is set before the background task starts, so any later call is ignored,
            // even while the first request is still running; nothing resets it.
            validation_sent = true;
            Task.Run(() => SendValidationTask(generic_id)).SafeFireAndForget();
        }

        private void SendValidationTask(int generic_id)
        {
            ApiMonocoloValidationInput input = new ApiMonocoloValidationInput();
            // This path always reports the pairing as incorrect, and nothing uses the value
            // Execute returns.
            input.correct = false;
            input.photoId = photo_id;
            input.genericId = generic_id;
            input.Execute<ApiMonocoloValidationOutput>(null);
        }
    }
}
