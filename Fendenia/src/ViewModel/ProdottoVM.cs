/*
 * Bindable view model for a product page. It holds the product's identity, photo, parts and extra
 * infos, its back, report and photo commands, and values for header and image scrolling.
 * PhotoStream is derived from IsPhotoVisible and the photo URL. HasExtraInfos and ExtraInfosHtml
 * are derived from Infos. Setters raise PropertyChanged for every derived property that reads
 * them. IsBusy refreshes the enabled state of all three commands, so they must be set first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Fendenia.Api.Output;
using Fendenia.Models.Db;
using Fendenia.Utils.Command;
using Xamarin.Forms;

namespace Fendenia.ViewModel
{
    public class ProdottoVM : BaseVM
    {
        int _productId;

        public int ProductId
        {
            get { return _productId; }
            set
            {
                _productId = value;
                base.OnPropertyChanged("ProductId");
            }
        }

        string _brand;

        public string Brand
        {
            get { return _brand; }
            set
            {
                _brand = value;
                base.OnPropertyChanged("Brand");
            }
        }

        string _desc;

        public string Desc
        {
            get { return _desc; }
            set
            {
                _desc = value;
                base.OnPropertyChanged("Desc");
            }
        }

        string _photoUrl;

        /// <summary>
        /// Write-only property: views bind to PhotoStream instead. Null is ignored, so a URL
        /// already set is kept, and an empty string is stored and leads to the placeholder image.
        /// </summary>
        public string PhotoUrl
        {
            set

            {
                if (value != null)
                {
                    _photoUrl = value;
                    base.OnPropertyChanged("PhotoUrl");
                    base.OnPropertyChanged("PhotoStream");
                }
            }
        }

        public ImageSource PhotoStream
        {
            get
            {
                ImageSource imgSource = null;

                // A hidden photo yields null before the URL is checked; the IsPhotoVisible setter
                // notifies PhotoStream so the image appears once it becomes true.
                if (!IsPhotoVisible)
                {
                    return imgSource;
                }

                // A non-blank URL must be absolute, since new Uri throws otherwise. A missing or
                // blank one falls back to the bundled "prodotto_no_image" file.
                if (!String.IsNullOrWhiteSpace(_photoUrl))
                {
                    imgSource = ImageSource.FromUri(new Uri(_photoUrl));
                }
                else
                {
                    imgSource = ImageSource.FromFile("prodotto_no_image");
                }

                return imgSource;
            }
        }


        List<Prodotto_PartVM> _parts;

        public List<Prodotto_PartVM> Parts
        {
            get { return _parts; }
            set
            {
                _parts = value;
                base.OnPropertyChanged("Parts");
            }
        }


        List<ExtraInfoVM> _infos;

        public List<ExtraInfoVM> Infos
        {
            get { return _infos; }
            set
            {
                _infos = value;
                base.OnPropertyChanged("Infos");
                base.OnPropertyChanged("HasExtraInfos");
                // Both derived values read _infos on each access, so they are notified here.
                base.OnPropertyChanged("ExtraInfosHtml");
            }
        }

        /// <summary>
        /// False for a null list and for an empty one.
        /// </summary>
        public bool HasExtraInfos => _infos != null && _infos.Count > 0;

        public String ExtraInfosHtml => Utils.StringUtils.BuildExtraInfosHtml(_infos);


        bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // BackCmd, SegnalaCmd and PhotoCmd must all hold AsyncCommand instances before
                // IsBusy is set, or a cast throws. The setter refreshes CanExecute on each command
                // and raises no PropertyChanged for IsBusy.
                _isBusy = value;
                ((AsyncCommand)_backCmd).RaiseCanExecuteChanged();
                ((AsyncCommand)_segnalaCmd).RaiseCanExecuteChanged();
                ((AsyncCommand)_photoCmd).RaiseCanExecuteChanged();
            }
        }

        ICommand _backCmd;

        public ICommand BackCmd
        {
            get { return _backCmd; }
            set
            {
                _backCmd = value;
                base.OnPropertyChanged("BackCmd");
            }
        }

        ICommand _segnalaCmd;

        public ICommand SegnalaCmd
        {
            get { return _segnalaCmd; }
            set
            {
                _segnalaCmd = value;
                base.OnPropertyChanged("SegnalaCmd");
            }
        }


        ICommand _photoCmd;

        public ICommand PhotoCmd
        {
            get { return _photoCmd; }
            set
            {
                _photoCmd = value;
                base.OnPropertyChanged("PhotoCmd");
            }
        }

        bool _isHeaderVisible;

        public bool IsHeaderVisible
        {
            get { return _isHeaderVisible; }
            set
            {
                _isHeaderVisible = value;
                base.OnPropertyChanged("IsHeaderVisible");
            }
        }

        double _opacityHead;

        public double OpacityHead
        {
            get
            {
                return _opacityHead;
            }
            set
            {
                // The value is clamped to the 0 to 1 opacity range before notifying: 1.3 is stored
                // as 1 and -0.2 as 0. ReverseOpacity has no such clamp.
                _opacityHead = value;
                if (_opacityHead > 1.00)
                    _opacityHead = 1;
                else if (_opacityHead < 0)
                    _opacityHead = 0;

                base.OnPropertyChanged("OpacityHead");
            }
        }

        double _reverseOpacity;

        public double ReverseOpacity
        {
            get { return _reverseOpacity; }
            set
            {
                _reverseOpacity = value;
                base.OnPropertyChanged("ReverseOpacity");
            }
        }

        double _imgTranslationY;

        public double ImgTranslationY
        {
            get { return _imgTranslationY; }
            set
            {
                _imgTranslationY = value;
                base.OnPropertyChanged("ImgTranslationY");
            }
        }

        bool _isCommandVisible;

        public bool IsCommandVisible
        {
            get { return _isCommandVisible; }
            set
            {
                _isCommandVisible = value;
                base.OnPropertyChanged("IsCommandVisible");
            }
        }


        bool _isPhotoVisible;

        public bool IsPhotoVisible
        {
            get { return _isPhotoVisible; }
            set
            {
                // PhotoStream returns null while this is false, so its change is raised too.
                _isPhotoVisible = value;
                base.OnPropertyChanged("IsPhotoVisible");
                base.OnPropertyChanged("PhotoStream");
            }
        }
    }
}
