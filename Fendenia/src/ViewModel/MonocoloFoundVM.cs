/*
 * Bindable view model for a result screen. It shows a description and an image given as bytes, and
 * offers back, right and wrong commands. The image bytes feed ImageStream, and the Image setter
 * notifies both properties. IsBusy refreshes the back command's enabled state.
 */
using System.IO;
using System.Windows.Input;
using Fendenia.Utils.Command;
using Xamarin.Forms;

namespace Fendenia.ViewModel
{
    public class MonocoloFoundVM : BaseVM
    {
        bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // BackCmd must hold an AsyncCommand before IsBusy is set, or the cast throws. Only
                // CanExecute is refreshed; IsBusy raises no PropertyChanged.
                _isBusy = value;
                ((AsyncCommand)_backCmd).RaiseCanExecuteChanged();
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

        ICommand _rightCmd;

        public ICommand RightCmd
        {
            get { return _rightCmd; }
            set
            {
                _rightCmd = value;
                base.OnPropertyChanged("RightCmd");
            }
        }

        ICommand _wrongCmd;

        public ICommand WrongCmd
        {
            get { return _wrongCmd; }
            set
            {
                _wrongCmd = value;
                base.OnPropertyChanged("WrongCmd");
            }
        }

        byte[] image;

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

        public byte[] Image
        {
            get
            {
                return image;
            }
            set
            {
                // Null is ignored, so a stored image cannot be cleared this way.
                if (value != null)
                {
                    image = value;
                    base.OnPropertyChanged("Image");
                    base.OnPropertyChanged("ImageStream");
                }
            }
        }

        public ImageSource ImageStream
        {
            get
            {
                ImageSource imgSource = null;

                if (image != null)
                {
                    // Each image load opens a new MemoryStream over the stored bytes, so the
                    // source can be reloaded; with no image the property is null.
                    imgSource = ImageSource.FromStream(() =>
                    {
                        return new MemoryStream(image);
                    });
                }

                return imgSource;
            }
        }
    }
}
