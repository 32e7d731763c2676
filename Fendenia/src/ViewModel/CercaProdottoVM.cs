using System;
using Fendenia.Resx;
using Xamarin.Forms;

namespace Fendenia.ViewModel
{
    /// <summary>
    /// Bindable view model for the product search screen. It picks the framing hint text from
    /// IsCustomer, holds the header names, and builds the logo image from LogoUrl. The setters
    /// raise the change for InquadraHint and LogoStream, so both are recomputed on read.
    /// </summary>
    public class CercaProdottoVM : BaseVM
    {

        bool isCustomer;

        public string InquadraHint
        {
            get
            {
                // Customers get BarcodeInquadraCustomer and everyone else gets BarcodeInquadra,
                // both read from the localized resources at each access.
                if (IsCustomer)
                    return AppResources.BarcodeInquadraCustomer;

                return AppResources.BarcodeInquadra;
            }
        }

        public bool IsCustomer
        {
            get { return isCustomer; }
            set
            {
                isCustomer = value;
                base.OnPropertyChanged("IsCustomer");
                base.OnPropertyChanged("InquadraHint");
            }
        }


        string comuneName;

        public string ComuneName
        {
            get { return comuneName; }
            set
            {
                comuneName = value;
                base.OnPropertyChanged("ComuneName");
            }
        }


        string zonaName;

        public string ZonaName
        {
            get { return zonaName; }
            set
            {
                zonaName = value;
                base.OnPropertyChanged("ZonaName");
            }
        }


        string logoUrl;

        public string LogoUrl
        {
            get { return logoUrl; }
            set
            {
                logoUrl = value;
                base.OnPropertyChanged("LogoUrl");
                base.OnPropertyChanged("LogoStream");
            }
        }

        public ImageSource LogoStream
        {
            get
            {
                ImageSource imgSource = null;

                // A null, empty or whitespace URL gives a null image. Any other value goes through
                // new Uri, which throws UriFormatException unless the string is an absolute URI.
                if (!String.IsNullOrWhiteSpace(logoUrl))
                {
                    imgSource = ImageSource.FromUri(new Uri(logoUrl));
                }

                return imgSource;
            }
        }
    }
}
