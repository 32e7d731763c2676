/*
 * Uploads the photo passed to the constructor, then polls a status request every three seconds
 * with the photo id the upload returned, until the job reports completion. Both requests answer
 * through OnApiCallComplete, which branches on the input's type; photo_id, set by the upload
 * answer, is read by every later status request. When the job is done, a result page replaces this
 * one on the navigation stack. Any non-OK answer shows an error modal and leaves the page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fendenia.Api;
using Fendenia.Api.Output;
using System;
using System.Net;
using System.Threading.Tasks;
using Fendenia.Utils;
using System.Linq;
using Fendenia.Resx;
using Fendenia.Api.Input;
using Fendenia.Utils.Command;
using Fendenia.Utils.Localization;

namespace Fendenia.Views {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class MonocoloProcessing : BaseContentPage, IApiCallback {
        private const string TAG = "MonocoloProcessing";
        /// <summary>
        /// Its IsBusy flag is shared by GoBack and the back command's can-execute check.
        /// </summary>
        private ViewModel.MonocoloProcessingVM bc;

        private byte[] photo;
        private int photo_id;
        private const int POLLING_INTERVAL = 3;

        public MonocoloProcessing (byte [] photo) {
            InitializeComponent ();
            this.photo = photo;

            bc = new ViewModel.MonocoloProcessingVM ();
            BindingContext = bc;

            bc.BackCmd = new AsyncCommand(GoBack, _ => !bc.IsBusy);

            new ApiMonocoloUploadPhotoInput() { photo = photo }.Execute<ApiMonocoloUploadPhotoOutput>(this);
        }

        protected override void OnAppearing () {
            base.OnAppearing ();
        }
        protected override void OnDisappearing () {
            base.OnDisappearing ();
        }

        protected override void OnBackPressed() {
            GoBack().SafeFireAndForget();
        }

        private async Task GoBack() {
            if (bc.IsBusy) {
                return;
            }
            // IsBusy is set before the await so a second back press during the pop returns early;
            // because the exception is caught, it is always reset.
            bc.IsBusy = true;
            try {
                await Shell.Current.Navigation.PopAsync(false);
            } catch (Exception e) {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "GoBack", e.ToString());
                FirebaseExceptionLogger.LogException(e);
            }
            bc.IsBusy = false;
        }

        public async void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output) {
            // Once this page has been left, its late answers do nothing.
            if (!Navigation.NavigationStack.Contains(this)) {
                return;
            }
            if (result != HttpStatusCode.OK) {
				await ErroreGenerico.DisplayErrorModal (AppResources.ErroreDati);
				GoBack ().SafeFireAndForget ();
				return;
			}
			if (input.GetType () == typeof (ApiMonocoloUploadPhotoInput)) {
				ApiMonocoloUploadPhotoOutput o = (ApiMonocoloUploadPhotoOutput)output;
				this.photo_id = o.photoId;
				NextPolling ().SafeFireAndForget ();
				return;
			}
			if (input.GetType () == typeof (ApiMonocoloGetStatusInput)) {
				ApiMonocoloGetStatusOutput o = (ApiMonocoloGetStatusOutput)output;
				// Each status answer schedules at most one next request, so only one poll is
				// pending at a time.
				if (o.jobCompleted == false) {
					NextPolling ().SafeFireAndForget ();
                    return;
                }

                // A product with at least one part, or generic details, leads to MonocoloFound;
                // anything else leads to MonocoloNotFound.
                if (o.product != null && o.product.parts != null && o.product.parts.Count > 0) {
                    GoToPage (new MonocoloFound (photo, o, photo_id));
                } else if (o.generic != null && o.generic.genericDetails != null) {
                    GoToPage(new MonocoloFound(photo, o, photo_id));
                } else {
                    GoToPage(new MonocoloNotFound(photo_id));
                }
			}
        }


        private async void GoToPage(BaseContentPage dst)
        {
            Shell.SetTabBarIsVisible(dst, false);
            // The page on top is taken before the push and removed after it, so going back from
            // the result page skips this one.
            Page lastPage = Navigation.NavigationStack.Last();
            await Shell.Current.Navigation.PushAsync(dst, true);
            Navigation.RemovePage(lastPage);
        }

        private async Task NextPolling () {
            // 3 * 1000 gives a 3000 ms wait between status requests.
            await Task.Delay (POLLING_INTERVAL * 1000);
            new ApiMonocoloGetStatusInput () {photoId = this.photo_id}.Execute<ApiMonocoloGetStatusOutput>(this);
        }
    }
}
