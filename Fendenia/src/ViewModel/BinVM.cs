/*
 * Bindable view model for one bin, created from an API bin by BinVMFromApiBin. Each setter stores
 * its value and raises PropertyChanged for itself and for the derived properties that read it: Col
 * follows ColorUint, IconStream follows Icon, and IconSize and IconCornerRadius follow IsMain. The
 * derived properties keep no state and are recomputed on each read.
 */
using System.IO;
using System.Windows.Input;
using Fendenia.Api.Output;
using Xamarin.Forms;

namespace Fendenia.ViewModel
{
    public class BinVM : BaseVM
    {
        int _binId;

        public int BinId
        {
            get { return _binId; }
            set
            {
                _binId = value;
                base.OnPropertyChanged("BinId");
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


        uint _colorUint;

        public uint ColorUint
        {
            get { return _colorUint; }
            set
            {
                // The OR sets the alpha byte to 0xFF, so the colour is always fully opaque
                // whatever alpha the source had; 0x0000FF00 is stored as 0xFF00FF00.
                _colorUint = value | 0xFF000000;
                base.OnPropertyChanged("ColorUint");
                base.OnPropertyChanged("Col");
            }
        }

        /// <summary>
        /// Color.FromUint reads the value as ARGB, so the alpha forced in ColorUint makes this
        /// colour opaque.
        /// </summary>
        public Color Col => Color.FromUint(_colorUint);

        byte[] _icon;

        public byte[] Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                // A null assignment is ignored, so once an icon is set it cannot be cleared, and
                // null raises no notification.
                if (value != null)
                {
                    _icon = value;
                    base.OnPropertyChanged("Icon");
                    base.OnPropertyChanged("IconStream");
                }
            }
        }

        public ImageSource IconStream
        {
            get
            {
                ImageSource imgSource = null;

                if (_icon != null)
                {
                    // The factory opens a new MemoryStream over the stored bytes each time the
                    // image loads, so the same source can be loaded more than once; with no icon
                    // the property is null.
                    imgSource = ImageSource.FromStream(() =>
                    {
                        return new MemoryStream(_icon);
                    });
                }

                return imgSource;
            }
        }

        bool _isMain;

        public bool IsMain
        {
            get { return _isMain; }
            set
            {
                _isMain = value;
                base.OnPropertyChanged("IsMain");
                base.OnPropertyChanged("IconSize");
                base.OnPropertyChanged("IconCornerRadius");
            }
        }

        /// <summary>
        /// Main bins use 60 and all others 50; the IsMain setter raises the change for this
        /// property and for IconCornerRadius.
        /// </summary>
        public int IconSize
        {
            get
            {
                if (_isMain)
                    return 60;
                return 50;
            }
        }

        public int IconCornerRadius
        {
            get
            {
                if (_isMain)
                    return 29;
                return 25;
            }
        }


        bool _hasInfoPage;

        public bool HasInfoPage
        {
            get { return _hasInfoPage; }
            set
            {
                _hasInfoPage = value;
                base.OnPropertyChanged("HasInfoPage");
            }
        }


        ICommand _infoCommand;

        public ICommand InfoCommand
        {
            get { return _infoCommand; }
            set
            {
                _infoCommand = value;
                base.OnPropertyChanged("InfoCommand");
            }
        }


        /// <summary>
        /// CONVERSION METHODS
        /// </summary>

        public static BinVM BinVMFromApiBin(ApiVirtualBin bin)
        {
            // The initializer sets the properties in the listed order, and each raises
            // PropertyChanged before any view can subscribe. A null bin.icon leaves Icon null
            // because its setter skips null. IsMain stays false and InfoCommand stays null until
            // the caller sets them.
            return new BinVM()
            {
                BinId = bin.id,
                ColorUint = (uint)bin.color,
                Desc = bin.desc,
                HasInfoPage = bin.hasInfoPage,
                Icon = bin.icon
            };
        }

    }

}
