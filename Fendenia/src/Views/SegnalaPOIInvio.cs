/*
 * Lets the user photograph a point of interest, waits for a GPS fix and sends both, with a typed
 * message, as a photo report. The constructor binds the view model, wires the commands and starts
 * a capture. Each capture also restarts the geolocator, whose callback stores the location and its
 * precision. Sending checks the fix, the message and the photo, then builds the request on a
 * worker thread with this page as the API callback. The result is answered with an error modal or
 * a thank-you page. The view model's IsBusy flag gates the commands and is cleared on each early
 * return and on completion.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Renderers;
using Fendenia.Resx;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.Utils.Localization;

using Plugin.Media;
using Plugin.Media.Abstractions;

using Xamarin.Forms;
using Xamarin.Essentials;

namespace Fendenia.Views
{
    public partial class SegnalaPOIInvio : BaseContentPage, IApiCallback
    {
        const string TAG = "SegnalaPOIInvio";

        /// <summary>
        /// Binding context of the page; its Image, Report and GPS fields are the state shared
        /// between capture, geolocation and sending.
        /// </summary>
        private Fendenia.ViewModel.SegnalaPOIInvioVM bc;

        private Utils.GeoLocation.GeoLocator geoLocator;
        /// <summary>
        /// Set only after a non-empty image buffer is read; TrySendReport refuses to send while it
        /// is false.
        /// </summary>
        private bool photoTaken;
        /// <summary>
        /// Written only by OnGeoLocationDone; SendReport reads it once GpsPrecision is no longer
        /// -1.
        /// </summary>
        private Location loc;
        /// <summary>
        /// Created on first send and reused, so a second send while one is executing is ignored;
        /// OnDisappearing cancels it.
        /// </summary>
        private ApiPhotoReportInput reportInput;

        public SegnalaPOIInvio()
        {
            InitializeComponent();

            bc = new Fendenia.ViewModel.SegnalaPOIInvioVM();
            BindingContext = bc;

            geoLocator = new Utils.GeoLocation.GeoLocator(Utils.GeoLocation.GeoLocatorType.POI);
            geoLocator.callback += OnGeoLocationDone;

            // The predicates disable both commands while a send or the thank-you navigation is in
            // progress.
            bc.PhotoCmd = new AsyncCommand(TakePicture, _ => { return !bc.IsBusy; });
            bc.InviaCmd = new AsyncCommand(TrySendReport, _ => { return !bc.IsBusy; });

            photoTaken = false;
            // Not awaited, so the camera opens as the page is built; TakePicture logs its own
            // exceptions.
            TakePicture().ConfigureAwait(false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Leaving the page aborts an in-flight upload rather than letting its callback touch
            // this page later.
            if (reportInput != null && reportInput.IsExecuting()) { reportInput.Cancel(); }

            HideActivityIndicator();
        }

        protected override void OnBackPressed()
        {
            NavBack().SafeFireAndForget();
        }

        void ShowActivityIndicator()
        {
            // Marshalled to the UI thread because SendReport runs inside Task.Run.
            Device.BeginInvokeOnMainThread(
            () =>
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    activity_indicator.Scale = 2;
                }

                activity_indicator.IsRunning = true;
                activity_indicator.IsVisible = true;

                activity_indicator_container.IsVisible = true;
            });
        }
        void HideActivityIndicator()
        {
            activity_indicator.IsRunning = false;
            activity_indicator.IsVisible = false;
            activity_indicator_container.IsVisible = false;
        }

        private async Task TakePicture()
        {
            //geo pieno
            geoLocator.Stop();
            // Restarting gives each new photo a fresh fix; -1 marks the fix as pending and blocks
            // TrySendReport until the callback replaces it.
            geoLocator.Start();
            bc.GpsRunning = true;
            bc.GpsPrecision = -1;

            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported) return;

                // The longer side is capped at 640 pixels at full JPEG quality, keeping the upload
                // small while saving metadata.
                var os = new StoreCameraMediaOptions
                {
                    CompressionQuality = 100,
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 640,
                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear,
                    SaveMetaData = true
                };

                MediaFile file = await CrossMedia.Current.TakePhotoAsync(os);

                if (file == null) return;

                var s = file.GetStream();
                var len = s.Length;
                var buff = new byte[len];

                // A single read must fill the whole buffer; a short or empty read discards the
                // photo and leaves photoTaken unchanged.
                var read = await s.ReadAsync(buff, 0, (int)len);
                if (read == 0 || read < len)
                {
                    s.Dispose();
                    file.Dispose();
                    return;
                }

                s.Dispose();
                file.Dispose();

                bc.Image = buff;

                if (buff != null && buff.Length != 0) photoTaken = true;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "TakePicture", e.ToString());
                FirebaseExceptionLogger.LogException(e);
            }
        }

        private void OnGeoLocationDone(object sender, Fendenia.Utils.GeoLocation.GeoLocatorDoneEventArgs e)
        {
            loc = e.loc;

            // acc is the precision level of the fix (1 low, 2 medium, 3 high), never the -1
            // marker.
            bc.GpsPrecision = (int)e.acc;
            // Clearing GpsRunning together with a real precision is what lets the send pass the -1
            // check.
            bc.GpsRunning = false;
        }

        public void Riprova(object sender, EventArgs e)
        {
            // Retrying the fix is ignored during a send so the location cannot change under the
            // request.
            if (bc.IsBusy) return;

            //geo pieno
            geoLocator.Stop();
            geoLocator.Start();
            bc.GpsRunning = true;
            bc.GpsPrecision = -1;
        }

        private async Task TrySendReport()
        {
            if (bc.IsBusy) return;
            bc.IsBusy = true;

            // Returns silently while the fix is pending; the user can only wait or use Riprova.
            if (bc.GpsPrecision == -1)
            {
                //gps not set -> burn!
                bc.IsBusy = false;
                return;
            }

            var msg = bc.Report;
            // Trimming first means a message of only spaces counts as missing and sets DataError.
            if (msg != null) msg = msg.Trim();
            if (String.IsNullOrWhiteSpace(msg) || !photoTaken)
            {
                bc.DataError = true;
                bc.IsBusy = false;//can't send
                return;
            }
            bc.DataError = false;

            // IsBusy stays true after this returns; only the API callback releases it.
            await Task.Run(() => SendReport(msg));
        }

        private void SendReport(string msg)
        {
            if (reportInput == null)
            {
                reportInput = new ApiPhotoReportInput();
            }

            if (reportInput.IsExecuting()) return;

            ShowActivityIndicator();

            // Latitude and longitude are rounded to 6 digits and accuracy to 1 before being sent
            // and also stored globally.
            var lat = DataUtils.round((float)loc.Latitude, 6);
            var lon = DataUtils.round((float)loc.Longitude, 6);
            var acc = DataUtils.round((float)loc.Accuracy.Value, 1);
            Globals.CurrentPositionSet(lat, lon, acc);

            reportInput.userPosition.lat = lat;
            reportInput.userPosition.lon = lon;
            reportInput.userPosition.acc = acc;
            reportInput.type = (int)ApiPhotoReportType.SEGNALAZIONE_POI;
            reportInput.msg = msg;
            reportInput.image = bc.Image;

            // Passing this page routes the response to OnApiCallComplete.
            reportInput.Execute<ApiOutput>(this);
        }

        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
        {
            // Exact type match: only photo report responses are handled here.
            if (input.GetType() == typeof(ApiPhotoReportInput))
                OnApiCallCompletePhotoReport((ApiPhotoReportInput)input, result);
        }

        private void OnApiCallCompletePhotoReport(ApiPhotoReportInput input, HttpStatusCode result)
        {
            HideActivityIndicator();

            // Any status other than 200 shows the error modal and releases IsBusy so the user can
            // retry.
            if (result != HttpStatusCode.OK)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteErrorReport", "http error : " + result.ToString());
                ErroreGenerico.DisplayErrorModal(AppResources.ErroreSegnalazione);
                bc.IsBusy = false;
                return;
            }

            // Cleared before ShowGrazie, which checks and takes IsBusy itself to stop a double
            // push.
            bc.IsBusy = false;
            ShowGrazie().SafeFireAndForget();
        }

        private async Task ShowGrazie()
        {
            if (bc.IsBusy) return;
            bc.IsBusy = true;

            SchermataGrazie sgp = new SchermataGrazie();
            Shell.SetTabBarIsVisible(sgp, false);
            await Shell.Current.Navigation.PushAsync(sgp);

            bc.IsBusy = false;
        }

        public void GoBack(object sender, EventArgs e)
        {
            NavBack().SafeFireAndForget();
        }

        /// <summary>
        /// IsBusyBack is separate from IsBusy so back navigation works during an upload; it stops
        /// the geolocator and returns to the root page.
        /// </summary>
        async Task NavBack()
        {
            if (bc.IsBusyBack) return;
            bc.IsBusyBack = true;

            try
            {
                geoLocator.Stop();
                await Shell.Current.Navigation.PopToRootAsync(true);
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "NavBack", e.ToString());
            }

            bc.IsBusyBack = false;
        }
    }
}
