/*
 * Shows a page for a photo id with two actions: popping back, or opening the generics list for the
 * same photo in this page's place. Both actions share the view model's IsBusy flag, so only one
 * navigation runs at a time, and errors are logged.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Fendenia.ViewModel;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using System.Linq;

namespace Fendenia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MonocoloNotFound : BaseContentPage
	{
		private const string TAG = "MonocoloNotFound";

		private Fendenia.ViewModel.MonocoloNotFoundVM bc;

		private int photo_id;

		public MonocoloNotFound(int photo_id)
		{
			InitializeComponent();

			this.photo_id = photo_id;

			bc = new MonocoloNotFoundVM();

			BindingContext = bc;

			bc.BackCmd = new AsyncCommand(GoBack, _ => !bc.IsBusy);

			bc.SendReportCmd = new AsyncCommand(GoToGenericsList, _ => !bc.IsBusy);
		}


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
			// Hardware back goes through the same IsBusy-guarded GoBack, fired without awaiting.
			GoBack().SafeFireAndForget();
		}


		private async Task GoBack() {

			if (bc.IsBusy) {
                 return;
             }

             bc.IsBusy = true;

             try {

				await Shell.Current.Navigation.PopAsync(false);

			}
			catch (Exception e) {
				Logger.Log(Logger.LogSeverity.ERROR, TAG, "GoBack", e.ToString());
				FirebaseExceptionLogger.LogException(e);
			}

			// Reached after a caught error too, so a failed pop still frees the commands.
			bc.IsBusy = false;
		}


		private async Task GoToGenericsList() {

			if (bc.IsBusy) {
                return;
            }

			bc.IsBusy = true;

			try {

				var page = new MonocoloGenericsList(photo_id);

				Shell.SetTabBarIsVisible(page, false);

				// Taken before the push, when Last() is still this page; removing it afterwards
				// makes back from the list skip this page.
				var current_page = Navigation.NavigationStack.Last();

				await Shell.Current.Navigation.PushAsync(page, true);
					
				Navigation.RemovePage(current_page);

			}
			catch (Exception e) {
				Logger.Log(Logger.LogSeverity.ERROR, TAG, "GoToGenericsList", e.ToString());
				FirebaseExceptionLogger.LogException(e);
			}

			bc.IsBusy = false;
		}

	}

}
