/*
 * Two view models for pages showing HTML. WebViewDetailPageVM carries a title, HTML text, a busy
 * flag and a back command. WebViewVM carries a title, HTML text, an optional icon and an accent
 * color. It moves its frame and title margins down when an icon is set.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Fendenia.ViewModel
{
    /// <summary>
    /// Every property here except IsBusy calls OnPropertyChanged on set. IsBusy only stores the
    /// value.
    /// </summary>
    public class WebViewDetailPageVM : BaseVM
    {
        private string _title;
        public string Title {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");

            }
        }

        private string _html;
        public string Html{
            get {
                return _html;
            }
            set
            {
                _html = value;
                OnPropertyChanged("Html");

            }
        }

        private bool _isBusy;
        public bool IsBusy { 
            get
            {
                return _isBusy;  
            }
            set
            {
                _isBusy = value;
            }
        }

        private ICommand _backCmd;
        public ICommand BackCmd
        {
            get { return _backCmd; }
            set
            {
                _backCmd = value;
                OnPropertyChanged("BackCmd");
            }
        }
    }

    public class WebViewVM : BaseVM
    {

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// These defaults hold until an icon arrives: 20 horizontal and 5 vertical for the title,
        /// and no frame margin.
        /// </summary>
        private Thickness _titleMargin = new Thickness(20,5);
        public Thickness TitleMargin
        {
            get { return _titleMargin; }
            set
            {
                _titleMargin = value;
                OnPropertyChanged("TitleMargin");
            }
        }

        private Thickness _frameMargin =  new Thickness(0);
        public Thickness FrameMargin
        {
            get { return _frameMargin; }
            set
            {
                _frameMargin = value;
                OnPropertyChanged("FrameMargin");
            }
        }
        private string _htmlStr;
        public string HtmlStr
        {
            get { return _htmlStr; }
            set
            {
                _htmlStr = value;
                OnPropertyChanged("HtmlStr");
            }
        }

        private uint _colorUint;
        public uint  ColorUint
        {
            get { return _colorUint; }
            set
            {
                // The top byte is forced to 0xFF, so the color is always opaque. For example,
                // 0x336699 is stored as 0xFF336699, and the getter returns the stored value, not
                // the argument.
                _colorUint = value | 0xff000000;
                OnPropertyChanged("ColorUint");
                // Col is derived from the stored value, so its change is announced too.
                OnPropertyChanged("Col");
            }
        }

        public Xamarin.Forms.Color Col
        {
            get { return Color.FromUint(_colorUint); }
        }

        private byte[] _icon;
        public byte[] Icon
        {
            get { return _icon; }
            set {
                // A non-null icon, even an empty array, is stored and moves the frame down 40 and
                // the title to a 45 top margin. It then announces the three icon-derived
                // properties.
                if (value != null)
                {
                    _icon = value;
                    FrameMargin = new Thickness(0,40,0,0);
                    TitleMargin = new Thickness(20, 45, 20, 5);

                    OnPropertyChanged("Icon");
                    OnPropertyChanged("IconStream");
                    OnPropertyChanged("HasIcon");
                } else
                {
                    // Null only resets FrameMargin. The previous icon bytes and TitleMargin are
                    // kept, and no icon change is announced.
                    FrameMargin = new Thickness(0);
                }
            }
        }

        public ImageSource IconStream
        {
            get
            {
                ImageSource iSource = null;
                if (_icon != null)
                {
                    // The factory lambda builds a new MemoryStream over the same bytes each time
                    // the image is loaded.
                    iSource = ImageSource.FromStream(() => new System.IO.MemoryStream(_icon));
                }
                return iSource;
            }
        }

        public bool HasIcon
        {
            get
            {
                // An empty array counts as no icon here, although IconStream still returns a
                // source for it.
                if (_icon != null && _icon.Length > 0)
                {
                    return true;
                }
                return false;
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        private ICommand _closeCmd;
        public ICommand CloseCmd
        {
            get { return _closeCmd; }
            set
            {
                _closeCmd = value;
                OnPropertyChanged("CloseCmd");
            }
        }

    }
}
