/*
 * Shows either a stored barcode or QR code, or, when none is stored, an intro HTML text and a
 * button that opens the scan page. The constructor sets view model defaults, the scan command and
 * ZXing encoding options. It then starts a background download of the intro page, whose result
 * comes back through OnApiCallComplete. Each time the page appears, RefreshCode reads the stored
 * code and chooses the barcode format and the text to display. Scan, delete and back navigation
 * each check and set the view model's IsBusy flag, so a second tap while one of them is running is
 * ignored.
 */
using System;
using System.Collections;
using System.Net;
using System.Threading.Tasks;
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Models.Db;
using Fendenia.Services;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Common;

namespace Fendenia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CodiciHome : BaseContentPage, IApiCallback
    {
        const string TAG = "CodiciHome";

        /// <summary>
        /// Binding context and shared state: every handler reads and writes its visibility flags,
        /// code values and IsBusy.
        /// </summary>
        private CodiciHomeVM bc;

        public CodiciHome(string title)
        {
            InitializeComponent();

            Title = title;

            // new binding context
            bc = new CodiciHomeVM();
            BindingContext = bc;

            // init
            bc.Title = title;
            bc.IntroHtml = "";
            bc.IsIntroHtmlVisible = false;
            bc.IsCodeVisible = false;
            bc.CodeHeight = 280;
            bc.CodeWidth = 280;
            bc.CodeType = BarcodeFormat.QR_CODE;
            // Placeholder values only; the code is hidden until RefreshCode finds a stored code.
            bc.CodeValue = "0";
            bc.CodeValueReal = "0";
            bc.IsBtnVisible = false;

            // The can-execute predicate disables the scan command while IsBusy is set, and GoScan
            // checks the same flag again itself.
            bc.OperationCmd = new AsyncCommand(GoScan, (_) =>
            {
                return !bc.IsBusy;
            });

            // The options copy the 280 size as it is now. Margin 0 with PureBarcode draws only the
            // bars, without a text line under them.
            EncodingOptions opzioni = new EncodingOptions
            {
                Height = bc.CodeHeight,
                Width = bc.CodeWidth,
                Margin = 0,
                PureBarcode = true
            };
            bc.CodeOptions = opzioni;

            // Not awaited, so the constructor returns at once. IntroHtml stays empty until the
            // download callback fills it.
            DownloadHtmlInfo().SafeFireAndForget();
        }

        protected override void OnAppearing()
        {
            // RefreshCode runs on every appearance, so a code stored or deleted while another page
            // was on top is shown on return.
            base.OnAppearing();

            // informazioni code
            RefreshCode();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        // ANDROID back button pressed
        protected override void OnBackPressed()
        {
            // Shares NavBack with GoBack, so the hardware back button is subject to the same busy
            // guard.
            NavBack().SafeFireAndForget();
        }

        // async download information page
        private async Task DownloadHtmlInfo()
        {
            // The municipality lookup and the request start on a thread-pool thread. The page
            // passes itself as the callback for the response.
            await Task.Run(() => {
                RlmMunicipality myMunicipality = RlmMunicipality.GetMunicipality();
                ApiInfoPageType tipo = ApiInfoPageType.SCHEDA_INFORMATIVA_REGISTRAZIONE_CODICE;
                Hashtable par = new Hashtable
                {
                    { "PAGE_TEMPLATE_TYPE", tipo },
                    { "AREA_ID", myMunicipality.municipalityId }
                };
                InfosDownload.Download(par, this);
            });
        }

        // api callback interface
        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
        {
            // Exact type comparison: only ApiInfoPageInput is handled, and any other input,
            // subclasses included, is ignored.
            if (input.GetType() == typeof(ApiInfoPageInput))
                OnApiCallCompleteInfoPage((ApiInfoPageInput)input, result, (ApiInfoPageOutput)output);
        }

        // on api complete information page
        private void OnApiCallCompleteInfoPage(ApiInfoPageInput input, HttpStatusCode result, ApiInfoPageOutput output)
        {
            // On any error status the intro stays empty and the page still works.
            if (result != HttpStatusCode.OK)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "http error : " + result);
                return;
            }

            // A null output returns without logging, unlike the other two failure paths.
            if (output == null)
            {
                return;
            }

            // controllo per null o vuota
            if (string.IsNullOrWhiteSpace(output.content))
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "content is null or empty");
                return;
            }

            bc.IntroHtml = output.content;
        }

        // barcode scan
        private async Task GoScan()
        {
            if (bc.IsBusy)
            {
                return;
            }
            bc.IsBusy = true;

            // vado alla pagina di scansione
            CodiciScan scanPage = new CodiciScan();
            Shell.SetTabBarIsVisible(scanPage, false);
            // IsBusy is cleared once the scan page has been pushed, not when it is closed.
            await Navigation.PushAsync(scanPage);

            bc.IsBusy = false;
        }

        // cancella codice
        public void DeleteCode(object sender, EventArgs e)
        {
            // Deletes the stored code, then RefreshCode redraws the page from whatever
            // RlmCode.GetCode returns.
            if (bc.IsBusy)
            {
                return;
            }

            // occupato
            bc.IsBusy = true;

            // cancello informazioni
            RlmCode.DeleteCode();

            // occupato
            bc.IsBusy = false;

            // informazioni code
            RefreshCode();
        }

        // informazioni e dati code
        private void RefreshCode()
        {
            // With no stored code, the intro and the scan button are shown and the code is hidden.
            RlmCode code = RlmCode.GetCode();
            // non esiste crid
            if (code == null)
            {
                bc.IsIntroHtmlVisible = true;
                bc.IsCodeVisible = false;
                bc.IsBtnVisible = true;
                return;
            }

            // code esiste, nascondo intro
            bc.IsIntroHtmlVisible = false;

            // value is what the label shows; valueReal always keeps the full stored string for
            // CodeValueReal.
            string value = code.val;
            string valueReal = code.val;

            // tipi code da 1 a 7
            switch(code.type)
            {
                case RlmCode.CODE_TYPE_TYPE_EAN8:
                    bc.CodeType = BarcodeFormat.EAN_8;
                    break;
                case RlmCode.CODE_TYPE_TYPE_EAN13:
                    bc.CodeType = BarcodeFormat.EAN_13;
                    break;
                case RlmCode.CODE_TYPE_TYPE_UPCA:
                    bc.CodeType = BarcodeFormat.UPC_A;
                    break;
                case RlmCode.CODE_TYPE_TYPE_CODE39:
                    bc.CodeType = BarcodeFormat.CODE_39;
                    break;
                case RlmCode.CODE_TYPE_TYPE_CODE128:
                    bc.CodeType = BarcodeFormat.CODE_128;
                    break;
                case RlmCode.CODE_TYPE_TYPE_QR:
                    bc.CodeType = BarcodeFormat.QR_CODE;
                    // regex : all'interno della stringa ". 123456 ." su 6 cifre
                    var regex = new System.Text.RegularExpressions.Regex("\\.([0-9]{6})\\.");
                    var match = regex.Match(value);
                    if (match.Success)
                    {
                        // mostra le 6 cifre seguite da " E"
                        value = match.Groups[1].Value + " E";
                    }
                    break;
                case RlmCode.CODE_TYPE_TYPE_PDF417:
                    bc.CodeType = BarcodeFormat.PDF_417;
                    break;
                // Unknown types are drawn as QR but skip the six-digit display rewrite.
                default:
                    bc.CodeType = BarcodeFormat.QR_CODE;
                    break;
            }

            // valore da mostrare
            bc.CodeValue = value;
            // valore del code
            bc.CodeValueReal = valueReal;

            // code visibile
            bc.IsCodeVisible = true;
            bc.IsBtnVisible = false;
        }

        // torna indietro
        public void GoBack(object sender, EventArgs e)
        {
            NavBack().SafeFireAndForget();
        }

        // esegue i comandi per tornare indietro
        private async Task NavBack()
        {
            // Guards against a double back press while a pop is still running.
            if (bc.IsBusy)
            {
                return;
            }
            bc.IsBusy = true;

            // A failed pop is logged rather than thrown, so IsBusy is always reset afterwards.
            try
            {
                // animate false per problemi grandi con searchbar
                await Shell.Current.Navigation.PopAsync(false);
            }
            catch (Exception err)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "NavBack", err.ToString());
            }

            bc.IsBusy = false;
        }
    }
}
