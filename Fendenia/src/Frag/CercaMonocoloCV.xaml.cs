/*
 * Lets the user take a photo with the rear camera and opens a MonocoloProcessing page with the
 * photo's bytes. Both constructors bind a new CercaMonocoloVM and set its ProcediCmd to run
 * Procedi. Procedi sets up the media plugin, captures the photo and reads the whole stream into a
 * byte array. It then releases the stream and file and pushes the processing page.
 */
using System;
using System.Threading.Tasks;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.ViewModel;
using Fendenia.Views;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Fendenia.Utils.Logger;

namespace Fendenia.Frag
{
    public partial class CercaMonocoloCV : BaseCV
    {
        private CercaMonocoloVM bc;
        private const string TAG = nameof(CercaMonocoloCV);
        public CercaHome page;

        public CercaMonocoloCV()
        {
            InitializeComponent();

            bc = new CercaMonocoloVM();
            BindingContext = bc;

            // Procedi can run only while bc.IsBusy is false.
            bc.ProcediCmd = new AsyncCommand(
                () => Procedi(),
                (_) => !bc.IsBusy,
                null,
                false
            );
        }

        public CercaMonocoloCV(CercaHome page)
        {
            InitializeComponent();

            this.page = page;

            bc = new CercaMonocoloVM();
            BindingContext = bc;

            bc.ProcediCmd = new AsyncCommand(
                () => Procedi(),
                (_) => !bc.IsBusy,
                null,
                false
            );
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

        }

        private async Task Procedi()
        {
            try
            {
                // The plugin is initialized before its camera availability flags are read below.
                await CrossMedia.Current.Initialize();

                // With no camera or no photo support the command ends quietly and no page is
                // pushed.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    return;
                }

                // The photo is scaled so its larger side is at most 640 pixels, at full
                // compression quality, with metadata kept.
                StoreCameraMediaOptions o = new StoreCameraMediaOptions
                {
                    CompressionQuality = 100,
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 640,
                    DefaultCamera = CameraDevice.Rear,
                    SaveMetaData = true
                };

                MediaFile file = await CrossMedia.Current.TakePhotoAsync(o);

                // A null file means no photo was taken, so nothing further happens.
                if (file == null)
                {
                    return;
                }

                var stream = file.GetStream();
                var len = stream.Length;

                // The buffer matches the stream length, so a 50000-byte photo needs one read that
                // returns all 50000 bytes.
                byte[] buff = new byte[len];

                var c = await stream.ReadAsync(buff, 0, (int)len);

                // If the single read returns fewer bytes than the length, say 30000 of 50000, the
                // photo is dropped after the stream and file are released.
                if (c == 0 || c < len)
                {
                    stream.Dispose();
                    file.Dispose();
                    return;
                }

                stream.Dispose();
                file.Dispose();

                if (buff != null && buff.Length > 0)
                {
                    MonocoloProcessing mo = new MonocoloProcessing(buff);
                    Shell.SetTabBarIsVisible(mo, false);
                    await Shell.Current.Navigation.PushAsync(mo);
                }
            }
            catch (Exception e)
            {
                // Any failure, whether from the camera, reading or navigation, goes to the local
                // log and to Firebase, and the command ends without rethrowing.
                Log(LogSeverity.ERROR, TAG, "TakePicture", e.ToString());
                FirebaseExceptionLogger.LogException(e);
            }
        }
    }
}
