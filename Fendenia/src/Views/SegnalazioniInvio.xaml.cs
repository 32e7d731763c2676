/*
 * Lets the user photograph a problem, describe it and send both with their GPS position. The
 * constructor wires up the view model, a geolocator and two async commands, then starts a first
 * photo capture at once. Each capture also restarts location tracking. TakePicture fills the image
 * and photoTaken, and OnGeoLocationDone fills loc and the displayed precision. TrySendReport
 * checks these before SendReport builds an ApiPhotoReportInput on a background task. The API
 * callback hides the spinner and then shows an error or pushes a thank-you page, with IsBusy
 * guarding sending and IsBusyBack guarding back navigation.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Fendenia.Utils;
using Fendenia.Resx;
using Fendenia.ViewModel;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Utils.Command;
using Fendenia.Utils.GeoLocation;

using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Fendenia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SegnalazioniInvio : Api.IApiCallback
    {
        #region Constants

        private const string TAG = nameof(SegnalazioniInvio);

        #endregion

        #region Private Members

        SegnalaPOIInvioVM bc;

        private GeoLocator geoLocator;
        /// <summary>
        /// Set to true only after a complete, non-empty read of a captured photo and never reset
        /// afterwards, so a later cancelled or failed capture leaves the previous image sendable.
        /// </summary>
        private bool photoTaken;
        /// <summary>
        /// Last fix from the geolocator, null until the first callback; SendReport reads it, so
        /// sending is gated on GpsPrecision not being -1, which is only changed together with this
        /// field.
        /// </summary>
        private Xamarin.Essentials.Location loc;
        /// <summary>
        /// Category chosen by the caller, sent as envReportType.
        /// </summary>
        private int reportType;

        /// <summary>
        /// Created on the first send and reused; kept as a field so OnDisappearing can cancel a
        /// request still running.
        /// </summary>
        private ApiPhotoReportInput reportInput = null;

        #endregion

        #region Construction

        public SegnalazioniInvio(int reportType)
        {
            InitializeComponent();
            this.reportType = reportType;

            bc = new SegnalaPOIInvioVM();
            this.BindingContext = bc;

            geoLocator = new GeoLocator(GeoLocatorType.DEGRADO);
            geoLocator.callback += OnGeoLocationDone;

            // commands
            bc.PhotoCmd = new AsyncCommand(TakePicture,
                                           p => !bc.IsBusy);
            bc.InviaCmd = new AsyncCommand(TrySendReport,
                                           p => !bc.IsBusy);

            photoTaken = false;
            // The camera opens as soon as the page is built; TakePicture catches and logs its own
            // exceptions, so the discarded task has nothing left to observe.
            _ = TakePicture().ConfigureAwait(false);
        }
        #endregion

        #region Xamarin Methods

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Leaving the page cancels an upload still in flight, and the spinner shown by
            // SendReport is cleared.
            if (reportInput != null)
            {
                if (reportInput.IsExecuting())
                {
                    reportInput.Cancel();
                }
            }

            HideActivityIndicator();
        }

        protected override void OnBackPressed()
        {
            // The hardware back button goes through NavBack, so it pops to the root rather than
            // one page.
            NavBack().SafeFireAndForget();
        }
        #endregion

        #region Activity Indicator
        void ShowActivityIndicator()
        {
            // SendReport runs inside Task.Run, so the spinner changes are marshalled to the main
            // thread here.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    this.activity_indicator.Scale = 2.0;
                }

                this.activity_indicator.IsRunning = true;
                this.activity_indicator.IsVisible = true;
                this.activity_indicator_container.IsVisible = true;
            });
        }

        void HideActivityIndicator()
        {
            this.activity_indicator.IsRunning = false;
            this.activity_indicator.IsVisible = false;
            this.activity_indicator_container.IsVisible = false;
        }
        #endregion

        #region Data Handling
        async Task TakePicture()
        {
            // Restarting the locator ties the fix to where the photo is taken, and precision -1
            // means no fix yet, which blocks TrySendReport until OnGeoLocationDone runs.
            geoLocator.Stop();
            geoLocator.Start();
            bc.GpsRunning = true;
            bc.GpsPrecision = -1;

            try
            {
                await CrossMedia.Current.Initialize();
                // Without a usable camera the method returns quietly, so photoTaken stays false
                // and a send attempt sets DataError.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    return;
                }

                // Scales the longest side down to 640 pixels at full quality on the rear camera.
                StoreCameraMediaOptions options = new StoreCameraMediaOptions
                {
                    CompressionQuality = 100,
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 640,
                    DefaultCamera = CameraDevice.Rear,
                    SaveMetaData = true
                };

                MediaFile file = await CrossMedia.Current.TakePhotoAsync(options);
                if (file == null)
                {
                    return;
                }

                System.IO.Stream stream = file.GetStream();
                long len = stream.Length;
                byte[] buff = new byte[len];
                // A single read must return the whole stream; for example Length 50000 with n
                // 49152 discards the photo and keeps any earlier image.
                int n = await stream.ReadAsync(buff, 0, (int)len);
                if (n == 0 || n < len)
                {
                    stream.Dispose();
                    file.Dispose();
                    return;
                }

                stream.Dispose();
                file.Dispose();

                bc.Image = buff;

                if (buff != null && buff.Length > 0)
                {
                    photoTaken = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(TakePicture), ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
            }
        }

        void OnGeoLocationDone(object sender, GeoLocatorDoneEventArgs e)
        {
            loc = e.loc;
            // The cast truncates, so an accuracy of 12.7 is shown as 12.
            bc.GpsPrecision = (int)e.acc;
            bc.GpsRunning = false;
        }


        /// <summary>
        /// Retries the GPS fix and is ignored while sending; precision goes back to -1, so sending
        /// waits for a fresh fix.
        /// </summary>
        public void Riprova(object sender, EventArgs e)
        {
            if (bc.IsBusy)
            {
                return;
            }

            geoLocator.Stop();
            geoLocator.Start();

            bc.GpsRunning = true;
            bc.GpsPrecision = -1;

        }

        private async Task TrySendReport()
        {
            if (bc.IsBusy)
            {
                return;
            }

            // Busy is set before validation so repeated taps are rejected, and each early return
            // clears it; on the send path it stays set until the API callback.
            bc.IsBusy = true;

            if (bc.GpsPrecision == -1)
            {
                bc.IsBusy = false;
                return;
            }

            string msg = bc.Report;
            if (msg != null)
            {
                msg = msg.Trim();
            }

            // A missing or whitespace-only description, or no photo, sets DataError instead of
            // sending.
            if (string.IsNullOrWhiteSpace(msg) || !photoTaken)
            {
                bc.DataError = true;
                bc.IsBusy = false;
                return;
            }

            bc.DataError = false;

            // The result does not come back through this await; OnApiCallComplete handles it.
            await Task.Run(() =>
            {
                SendReport(msg);
            });
        }

        private void SendReport(string msg)
        {
            if (reportInput == null)
            {
                reportInput = new ApiPhotoReportInput();
            }

            if (reportInput.IsExecuting())
            {
                return;
            }

            ShowActivityIndicator();

            // Latitude and longitude are rounded to 6 decimals and accuracy to 1, and the same
            // values are also stored through Globals.CurrentPositionSet.
            float lat = DataUtils.round((float)loc.Latitude, 6);
            float lon = DataUtils.round((float)loc.Longitude, 6);
            float acc = DataUtils.round((float)loc.Accuracy.Value, 1);
            Globals.CurrentPositionSet(lat, lon, acc);

            reportInput.userPosition.lat = lat;
            reportInput.userPosition.lon = lon;
            reportInput.userPosition.acc = acc;
            // The request type is fixed for this screen; the caller's category goes
            // separately in envReportType.
            reportInput.type = (int)ApiPhotoReportType.SEGNALAZIONE_DEGRADO;
            reportInput.msg = msg;
            reportInput.image = bc.Image;
            reportInput.envReportType = reportType;
            reportInput.Execute<ApiOutput>(this);
        }
        #endregion

        #region Api Callbacks
        public void OnApiCallComplete(ApiInput input, System.Net.HttpStatusCode result, ApiOutput output)
        {
            // Dispatches on the exact runtime type, and callbacks for any other input type are
            // ignored.
            if (input.GetType() == typeof(ApiPhotoReportInput))
            {
                OnApiCallCompletePhotoReport((ApiPhotoReportInput)input, result);
            }
        }

        private void OnApiCallCompletePhotoReport(ApiPhotoReportInput input, System.Net.HttpStatusCode result)
        {
            HideActivityIndicator();

            // On a non-OK status the error modal is shown and busy is cleared so the user can try
            // again.
            if (result != System.Net.HttpStatusCode.OK)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteErrorReport", "http error : " + result);
                ErroreGenerico.DisplayErrorModal(AppResources.ErroreSegnalazione);
                bc.IsBusy = false;
                return;
            }

            // Busy must be cleared first because ShowGrazie returns immediately while busy is set.
            bc.IsBusy = false;
            ShowGrazie().SafeFireAndForget();
        }
        #endregion

        #region Navigation
        async Task ShowGrazie()
        {
            if (bc.IsBusy)
            {
                return;
            }

            bc.IsBusy = true;

            var page = new SchermataGrazie();
            // Hides the tab bar on the thank-you page.
            Shell.SetTabBarIsVisible(page, false);
            await Shell.Current.Navigation.PushAsync(page);

            bc.IsBusy = false;
        }

        public void GoBack(object sender, EventArgs e)
        {
            NavBack().SafeFireAndForget();
        }

        private async Task NavBack()
        {
            // This flag is separate from IsBusy, so back navigation still works during an upload,
            // while repeated back presses are ignored until the pop finishes.
            if (bc.IsBusyBack)
            {
                return;
            }

            bc.IsBusyBack = true;

            try
            {
                // The locator is stopped before leaving, and a failed pop is logged, after which
                // the flag is cleared so back works again.
                geoLocator.Stop();
                await Shell.Current.Navigation.PopToRootAsync(true);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(NavBack), ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
            }

            bc.IsBusyBack = false;
        }
        #endregion
    }
}
