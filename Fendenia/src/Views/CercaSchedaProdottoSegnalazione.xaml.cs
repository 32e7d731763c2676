/*
 * Lets the user report a product identified by a barcode, either as a new product or as an update,
 * by sending text, a photo, or both. The constructor builds the view model and wires three
 * commands that are disabled while `IsBusy` is true, and it can open the camera straight away. A
 * captured photo is stored in the view model and uploaded in the background as a photo report,
 * while the text goes out as an error report. Both API calls end in `OnApiCallComplete`, which
 * dispatches on the input type. `IsBusy` is the one flag shared by sending, closing and the
 * thank-you navigation.
 */
using System;
using System.Net;
using System.Threading.Tasks;

using Fendenia.Utils.Command;

using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Utils;
using Fendenia.ViewModel;

using Plugin.Media;
using Plugin.Media.Abstractions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fendenia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CercaSchedaProdottoSegnalazione : BaseContentPage, IApiCallback
    {
        /// <summary>
        /// Tag passed to every log call from this page.
        /// </summary>
        private const string TAG = nameof (CercaSchedaProdottoSegnalazione);

        /// <summary>
        /// View model used as the binding context; its `IsBusy` flag is read by the command guards
        /// and cleared by the API callbacks.
        /// </summary>
        private SegnalaProdottoVM bc;
        /// <summary>
        /// Selects photo report type 1 (true) or 2 (false) and sets the initial `Feedback` value.
        /// </summary>
        private bool isNewProduct;
        private string barcode;
        /// <summary>
        /// Set only after a non-empty photo has been read, which allows a report to be sent with no
        /// text.
        /// </summary>
        private bool photoTaken;


        public CercaSchedaProdottoSegnalazione (bool isNewProduct, string barcode, string desc, byte[] image, bool startCamera)
        {
            InitializeComponent ();

            this.isNewProduct = isNewProduct;
            this.barcode = barcode;

            bc = new SegnalaProdottoVM ();
            bc.Desc = desc;
            bc.Image = image;
            bc.Feedback = isNewProduct;

            // All three commands can execute only while `bc.IsBusy` is false, so one running
            // action blocks the others.
            bc.SendCmd = new AsyncCommand (this.TrySendReport, (_) => { return !bc.IsBusy; }, null, false);

            bc.BackCmd = new AsyncCommand (this.Close, (_) => { return !bc.IsBusy; }, null, false);

            bc.PhotoCmd = new AsyncCommand (this.TakePicture, (_) => { return !bc.IsBusy; }, null, false);

            this.BindingContext = bc;

            if (startCamera)
            {
                this.photoTaken = false;
                // The camera task is not awaited because a constructor cannot await; `TakePicture`
                // catches and logs its own exceptions.
                this.TakePicture ().ConfigureAwait (false);
            }
        }


        protected override void OnAppearing()
        {
            base.OnAppearing ();
            // The last known location is saved each time the page appears.
            Fendenia.Utils.GeoLocation.LocationUtils.SaveLastKnownLocation ();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing ();

            // A pending error report is cancelled when the page disappears.
            if (errorReportInput != null && errorReportInput.IsExecuting ())
            {
                errorReportInput.Cancel ();
            }
        }


        protected override void OnBackPressed()
        {
            // Routed through `Close`, so a back press is ignored while the page is busy.
            this.Close ().SafeFireAndForget ();
        }


        private async Task TakePicture()
        {
            try
            {
                await CrossMedia.Current.Initialize ();

                if (!CrossMedia.Current.IsCameraAvailable ||
                    !CrossMedia.Current.IsTakePhotoSupported) 
                {
                    return;
                }

                // Keeps the photo at no more than 640 pixels on its longer side, at full quality,
                // from the rear camera.
                StoreCameraMediaOptions mediaOptions = new StoreCameraMediaOptions
                {
                    CompressionQuality = 100,
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 640,
                    DefaultCamera = CameraDevice.Rear,
                    SaveMetaData = true
                };

                MediaFile file = await CrossMedia.Current.TakePhotoAsync (mediaOptions);

                if (file == null)
                {
                    return;
                }

                var fileStream = file.GetStream ();
                long l = fileStream.Length;
                var buff = new byte[l];

                // The whole stream is read in one call, using its length cast to `int`.
                int read = await fileStream.ReadAsync (buff, 0, (int)l);

                // On an empty or short read the photo is discarded, and both `bc.Image` and
                // `photoTaken` keep their previous values.
                if (read == 0 || read < l)
                {
                    fileStream.Dispose ();
                    file.Dispose ();
                    return;
                }

                fileStream.Dispose ();
                file.Dispose ();

                bc.Image = buff;

                if (buff != null && buff.Length > 0)
                {
                    photoTaken = true;
                    // The upload runs on the thread pool and is not awaited; a failure is only
                    // logged in `OnApiCallCompletePhotoReport`.
                    Task t = Task.Run (() => SendPhoto (buff));
                    t.SafeFireAndForget ();
                }
            }
            catch (Exception ex)
            {
                Logger.Log (Logger.LogSeverity.ERROR, TAG, "TakePicture", ex.ToString ());
                FirebaseExceptionLogger.LogException (ex);
            }
        }



        // ===================
        // Photo Report
        // ===================

        private void SendPhoto(byte[] photo)
        {
            new ApiPhotoReportInput ()
            {
                type = (isNewProduct ? 1 : 2), // 1 = new product, 2 = update
                msg = barcode,
                image = photo

            }.Execute<ApiOutput> (this); // we don't need the output
        }




        // ===================
        // Error report
        // ===================

        private async Task TrySendReport()
        {
            // Stops a second send from starting while an action is in progress.
            if (bc.IsBusy) return;
            
            bc.IsBusy = true;

            string msg = bc.Report;
            // Trimming makes whitespace-only text count as empty. For example, "  " becomes "",
            // which is a data error unless a photo was taken.
            if (msg != null) msg = msg.Trim ();

            // abbiamo fatto una foto o abbiamo inserito del testo?

            if (String.IsNullOrWhiteSpace (msg) && photoTaken == false)
            {
                // abbiamo un errore nei dati
                bc.DataError = true;
                bc.IsBusy = false;
                return;
            }

            bc.DataError = false;
            // The network call runs off the UI thread; `IsBusy` stays true until
            // `OnApiCallCompleteErrorReport` clears it.
            await Task.Run (() => this.SendReport (msg));
        }


        /// <summary>
        /// One instance is reused, so a send made while it is still executing is skipped.
        /// </summary>
        private ApiErrorReportInput errorReportInput;

        private void SendReport(string msg)
        {
            if (errorReportInput == null)
            {
                errorReportInput = new ApiErrorReportInput ();
            }

            if (errorReportInput.IsExecuting ())
            {
                return;
            }

            // `error` is always 1, and `feedback` copies `bc.Feedback`, which starts as
            // `isNewProduct`.
            errorReportInput.error        = 1;
            errorReportInput.barcode      = barcode;
            errorReportInput.msg          = msg;
            errorReportInput.feedback     = bc.Feedback;

            errorReportInput.Execute<ApiOutput> (this);
        }


        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
        {
            // Dispatch compares the exact runtime type; inputs of any other type are ignored.
            if (input.GetType () == typeof (ApiPhotoReportInput))
            {
                this.OnApiCallCompletePhotoReport ((ApiPhotoReportInput)input, result);
            }
            // error report
            else if (input.GetType () == typeof (ApiErrorReportInput))
            {
                this.OnApiCallCompleteErrorReport ((ApiErrorReportInput)input, result);
            }
        }

        private void OnApiCallCompletePhotoReport(ApiPhotoReportInput input, HttpStatusCode result)
        {
            // A failed photo upload is logged but never shown to the user.
            if (result != HttpStatusCode.OK)
            {
                // fail silently
                Logger.Log (Logger.LogSeverity.ERROR, TAG, "OnApiCallCompletePhotoReport",
                    "http error : " + result.ToString ());
                return;
            }
        }

        private void OnApiCallCompleteErrorReport(ApiErrorReportInput input, HttpStatusCode result)
        {
            if (result != HttpStatusCode.OK)
            {
                Logger.Log (Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteErrorReport",
                    "http error : " + result.ToString ());
                // On failure the error modal is shown and `IsBusy` is cleared so the user can try
                // again.
                ErroreGenerico.DisplayErrorModal (Resx.AppResources.ErroreSegnalazione);
                bc.IsBusy = false;
                return;
            }

            // `IsBusy` must be cleared first, or the guard in `ShowGrazie` would return without
            // navigating.
            bc.IsBusy = false;
            this.ShowGrazie ().SafeFireAndForget ();
        }



        private async Task Close()
        {
            if (bc.IsBusy) return;
            
            bc.IsBusy = true;

            try
            {
                // The page is popped without animation; any exception is logged, and `IsBusy` is
                // still cleared afterwards.
                await Shell.Current.Navigation.PopAsync (false);
            } catch (Exception ex)
            {
                Logger.Log (Logger.LogSeverity.ERROR, TAG, "Close", ex.ToString ());
            }

            bc.IsBusy = false;
        }


        private async Task ShowGrazie()
        {
            if (bc.IsBusy) return;

            bc.IsBusy = true;

            SchermataGrazie p       = new SchermataGrazie ();

            // The tab bar is hidden on the thank-you page before it is pushed.
            Shell.SetTabBarIsVisible (p, false);
            await Shell.Current.Navigation.PushAsync (p, true);

            bc.IsBusy = false;
        }
    }
}
