using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Fendenia.Models.Db;
using Fendenia.ScanditUtils;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Fendenia.Views
{
    public partial class CodiciScan : BaseContentPage, IScannerDelegate
    {
        private const string TAG = nameof(CodiciScan);
        private CodiciScanVM bc;
        private bool alreadyAskedCameraPermission;
        private bool checkingCameraPermission;
        private bool haveCameraPermission;
        private bool isScanning;
        private bool isPageVisible;
        private string realCodeValue;

        public CodiciScan()
        {
            InitializeComponent();
            Title = Resx.AppResources.CodiciScanTitolo;

            // inizializza scanner
            if(ScannerView.Settings == null)
            {
                ScannerView.Settings = new PickerSettings();
            }
            ScannerView.Settings.Ean13Upc12 = true;
            ScannerView.Settings.Ean8 = true;
            ScannerView.Settings.Upce = false;
            ScannerView.Settings.Code39 = true;
            ScannerView.Settings.Code128 = true;
            ScannerView.Settings.Qr = true;
            ScannerView.Settings.QrInverted = false;
            ScannerView.Settings.Pdf417 = true;

            // view model
            bc = new CodiciScanVM();

            // inizializza valori del bindingcontext
            bc.IsCodeVisible = false;

            // bind view comands 
            bc.SaveCmd = new AsyncCommand(SaveCode,
                canExecute: _ => { return !bc.IsBusy; });

            // binding context
            BindingContext = bc;

            // assegna delegate
            ScannerView.Delegate = this;

            // setta come in scansione
            isScanning = true;
        }

        /// <summary>
        /// The iOS resume/sleep handlers are added on every appearance and removed in
        /// OnDisappearing, so they are never subscribed twice.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            isPageVisible = true;

            // aggiungi handler per resume/sleep app su iOS
            if(Device.RuntimePlatform == Device.iOS)
            {
                (Application.Current as App).OnResumeHandler += OnResumeHandler;
                (Application.Current as App).OnSleepHandler += OnSleepHandler;
            }

            // se non sta effettuando alrti check
            if(!checkingCameraPermission && isScanning)
            {
                // rileva permesso alla fotocamera e attiva scanner
                CheckCameraPermission().SafeFireAndForget();
            }
        }

        /// <summary>
        /// The scanner is left untouched while a permission check is in progress, because that
        /// check starts the scanner itself when it finishes, if the page is still shown.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            isPageVisible = false;
            // se non sta effettuando alrti check e sta abilitato a scansione
            if(!checkingCameraPermission && isScanning)
            {
                // spegni scanner
                StopScanning();
            }

            // tolgo gli handler per spegnimento/attvazione scanner in caso di mandare in background l'app iOS
            if(Device.RuntimePlatform == Device.iOS)
            {
                (Application.Current as App).OnResumeHandler -= OnResumeHandler;
                (Application.Current as App).OnSleepHandler -= OnSleepHandler;
            }
        }

        void OnResumeHandler(object sender, EventArgs e)
        {
            // se non sta effettuando alrti check
            if(!checkingCameraPermission)
            {
                // rileva permesso alla fotocamera e attiva scanner
                CheckCameraPermission().SafeFireAndForget();
            }
        }

        void OnSleepHandler(object sender, EventArgs e)
        {
            if(!checkingCameraPermission)
            {
                StopScanning();
            }
        }

        async Task CheckCameraPermission()
        {
            // While this flag is set, OnAppearing, OnDisappearing and the iOS resume/sleep
            // handlers leave the scanner alone, so only one permission check runs at a time.
            checkingCameraPermission = true;
            try
            {
                // controlla status permesso
                var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

                // The system prompt is requested at most once per page instance. Later checks only
                // read the current status, even when it is still denied.
                if(status != PermissionStatus.Granted)
                {
                    // se non lo ha mia richiesto
                    if(!alreadyAskedCameraPermission)
                    {
                        // richiedi il permesso
                        status = await Permissions.RequestAsync<Permissions.Camera>();
                        alreadyAskedCameraPermission = true;
                    }
                }

                // setta booleano permesso da status
                haveCameraPermission = status == PermissionStatus.Granted;

                // esci dallo stato di check e rendi bloccato lo start/stop scanning
                checkingCameraPermission = false;
                // isScanning stays false from here until the dispatch runs on the
                // main thread, so OnAppearing and OnDisappearing skip their start/stop while the
                // Android delay or the dispatch is still pending.
                isScanning = false;

                // su Android aspetta un secondo prima di avviare lo scanner
                if(Device.RuntimePlatform == Device.Android)
                {
                    await Task.Delay(1000);
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    if(!isPageVisible)
                    {
                        // pagina non visibile: lo scanner riparte al prossimo OnAppearing
                        isScanning = true;
                        return;
                    }

                    ScannerView.StartScanning();

                    // sblocca stop/start scanning
                    isScanning = true;
                });
            }
            catch(Exception e)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(CheckCameraPermission), e.ToString());
                FirebaseExceptionLogger.LogException(e);
                // esci dallo stato di check
                checkingCameraPermission = false;
                // On failure both flags are cleared, so a later appear or resume can retry the
                // check.
                isScanning = false;
            }
        }

        /// <summary>
        /// Avvia scanner
        /// </summary>
        public void StartScanning()
        {
            // The scanner is only restarted after a granted permission has been recorded by
            // CheckCameraPermission.
            if(ScannerView != null && haveCameraPermission)
            {
                ScannerView.StartScanning();
                isScanning = true;
            }
        }

        /// <summary>
        /// Metti in pausa scanner
        /// </summary>
        public void PauseScanning()
        {
            if(ScannerView != null)
            {
                isScanning = false;
                ScannerView.PauseScanning();
            }
        }

        /// <summary>
        /// Ferma scanner
        /// </summary>
        public void StopScanning()
        {
            if(ScannerView != null)
            {
                isScanning = false;
                ScannerView.StopScanning();
            }
        }

        /// <summary>
        /// The scanner is paused first so that further detections cannot overwrite the code being
        /// shown before the user chooses to save or rescan.
        /// </summary>
        public async Task DidScan(string symbology, string code)
        {
            // metti in pausa lo scanner
            PauseScanning();

            // setta codice
            bc.CodeType = symbology.ToUpper();

            // correggi tipologia scansione errata su UPC12
            if(bc.CodeType == "UPC12")
            {
                // The renamed type lets the save mapping find the UPCA entry (3) instead of
                // falling to 0.
                bc.CodeType = "UPCA";
            }

            var toShowCode = code;

            if(bc.CodeType == "QR")
            {
                // Takes the first run of exactly six digits between two dots. For example,
                // "AB.123456.XY" is shown as "123456 E". If nothing matches, the full code is
                // shown.
                var regex = new Regex(@"\.([0-9]{6})\.");
                var match = regex.Match(toShowCode);

                if(match.Success)
                {
                    toShowCode = match.Groups[1].Value + " E";
                }
            }

            // setta codice
            bc.CodeValue = toShowCode;
            // The raw scanned value is kept separately. It is what SaveCode stores, while
            // CodeValue may hold the shortened display form.
            realCodeValue = code;

            // setta visibili i componenti
            bc.IsCodeVisible = true;
        }

        async Task SaveCode()
        {
            // This shares the IsBusy guard with ScanCode and NavBack, so only one of these actions
            // runs at a time.
            if(bc.IsBusy)
            {
                return;
            }
            bc.IsBusy = true;

            var code = new RlmCode();
            code.codeId = 1;
            code.desc = bc.CodeType;
            // Any symbology not listed here, including a renamed or new one, is stored as type 0,
            // with its name still kept in desc.
            code.type = bc.CodeType switch
            {
                "EAN8" => RlmCode.CODE_TYPE_TYPE_EAN8,
                "EAN13" => RlmCode.CODE_TYPE_TYPE_EAN13,
                "UPCA" => RlmCode.CODE_TYPE_TYPE_UPCA,
                "CODE39" => RlmCode.CODE_TYPE_TYPE_CODE39,
                "CODE128" => RlmCode.CODE_TYPE_TYPE_CODE128,
                "QR" => RlmCode.CODE_TYPE_TYPE_QR,
                "PDF417" => RlmCode.CODE_TYPE_TYPE_PDF417,
                _ => RlmCode.CODE_TYPE_TYPE_UNSUPPORTED,
            };
            code.val = realCodeValue;
            RlmCode.SaveCode(code);

            // IsBusy must be cleared before NavBack, because NavBack returns without navigating
            // while IsBusy is true.
            bc.IsBusy = false;

            // torna indietro
            NavBack().SafeFireAndForget();
        }

        public void ScanCode(object sender, EventArgs e)
        {
            // se è occupato ignora
            if(bc.IsBusy)
            {
                return;
            }
            bc.IsBusy = true;
            // nascondo codice
            bc.IsCodeVisible = false;

            // avvio scanner
            StartScanning();
            bc.IsBusy = false;
        }

        protected override void OnBackPressed()
        {
            NavBack().SafeFireAndForget();
        }

        public void GoBack(object sender, EventArgs e)
        {
            NavBack().SafeFireAndForget();
        }

        async Task NavBack()
        {
            if(bc.IsBusy)
            {
                return;
            }
            bc.IsBusy = true;
            try
            {
                // The page is popped without animation. Errors are only logged, and IsBusy is then
                // cleared so the user can try again.
                await Shell.Current.Navigation.PopAsync(false);
            }
            catch(Exception e)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(NavBack), e.ToString());
            }
            bc.IsBusy = false;
        }
    }
}
