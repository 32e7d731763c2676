using System;
using System.Threading.Tasks;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Xamarin.Forms;

namespace Fendenia.ScanditUtils
{
    /// <summary>
    /// Receives the codes read by the camera scanner.
    /// </summary>
    public interface IScannerDelegate
    {
        Task DidScan(string symbology, string code);
    }

    /// <summary>
    /// Symbologies the scanner reads and the area of the preview it looks at. The defaults read
    /// product codes (EAN/UPC and Code 39).
    /// </summary>
    public class PickerSettings
    {
        public bool Ean13Upc12 { get; set; } = true;
        public bool Ean8 { get; set; } = true;
        public bool Upce { get; set; } = true;
        public bool Code39 { get; set; } = true;
        public bool Code128 { get; set; }
        public bool Qr { get; set; }
        public bool QrInverted { get; set; }
        public bool Pdf417 { get; set; }
        public bool RestrictScanningArea { get; set; }
        public float HotSpotY { get; set; } = .5f;
        public float HotSpotWidth { get; set; } = 1f;
        public float HotSpotHeight { get; set; } = 1f;
    }

    /// <summary>
    /// Camera scanner view. The platform's camera reports each code it reads through DidScan; the
    /// view hands it to its Delegate on the main thread while scanning, if the settings enable the
    /// symbology and an EAN/UPC code has a valid check digit.
    /// </summary>
    public class PickerView : View
    {
        public PickerSettings Settings { get; set; } = new PickerSettings();
        public IScannerDelegate Delegate { get; set; }
        public bool IsScanning { get; private set; }

        public void StartScanning()
        {
            IsScanning = true;
        }

        public void PauseScanning()
        {
            IsScanning = false;
        }

        public void StopScanning()
        {
            IsScanning = false;
        }

        public bool DidScan(string symbology, string code)
        {
            if (!IsScanning || !IsEnabled || Delegate == null || string.IsNullOrEmpty(code)
                || !IsEnabledSymbology(symbology) || !HasValidCheckDigit(symbology, code))
                return false;
            IScannerDelegate target = Delegate;
            Device.BeginInvokeOnMainThread(() => target.DidScan(symbology, code).SafeFireAndForget());
            return true;
        }

        private bool IsEnabledSymbology(string symbology)
        {
            PickerSettings s = Settings ?? new PickerSettings();
            switch (symbology)
            {
                case "ean13": case "upc12": return s.Ean13Upc12;
                case "ean8": return s.Ean8;
                case "upce": return s.Upce;
                case "code39": return s.Code39;
                case "code128": return s.Code128;
                case "qr": return s.Qr || s.QrInverted;
                case "pdf417": return s.Pdf417;
                default: return false;
            }
        }

        private static bool HasValidCheckDigit(string symbology, string code)
        {
            if (symbology != "ean13" && symbology != "upc12" && symbology != "ean8")
                return true;
            try
            {
                return BarcodeCheckDigitVerifier.CalcCheckDigit(code) == code;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
