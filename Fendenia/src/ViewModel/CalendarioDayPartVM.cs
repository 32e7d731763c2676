/*
 * Bindable view model for one entry inside a calendar day, holding a bin id, title, description,
 * colour, icon and info command. Setters raise PropertyChanged for themselves and for the derived
 * Col and IconStream. These two are rebuilt from the stored colour and icon bytes on every read.
 */
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;

namespace Fendenia.ViewModel
{
    public class CalendarioDayPartVM : BaseVM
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


        string _tit;

        public string Tit
        {
            get { return _tit; }
            set
            {
                _tit = value;
                base.OnPropertyChanged("Tit");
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


        bool _isFirst;

        public bool IsFirst
        {
            get { return _isFirst; }
            set
            {
                _isFirst = value;
                base.OnPropertyChanged("IsFirst");
            }
        }


        uint _colorUint;

        public uint ColorUint
        {
            get { return _colorUint; }
            set
            {
                // The OR sets the alpha byte to 0xFF, so Col is always opaque; for example
                // 0x00123456 is stored as 0xFF123456.
                _colorUint = value | 0xFF000000;
                base.OnPropertyChanged("ColorUint");
                base.OnPropertyChanged("Col");
            }
        }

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
                // Null is ignored, so an icon that is already set stays and no notification is
                // raised.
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
                    // The factory creates a fresh MemoryStream over the icon bytes each time the
                    // image is loaded; with no icon the property is null.
                    imgSource = ImageSource.FromStream(() => {
                        return new MemoryStream(_icon);
                    });
                }
                return imgSource;
            }
        }

        ICommand _infoCmd;

        public ICommand InfoCmd
        {
            get { return _infoCmd; }
            set
            {
                _infoCmd = value;
                base.OnPropertyChanged("InfoCmd");
            }
        }
    }
}
