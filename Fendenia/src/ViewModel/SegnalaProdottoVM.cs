/*
 * Bindable view model for the product report form. It holds the description, an optional photo as
 * bytes with a derived ImageStream, the report text, the feedback and data-error flags, a busy
 * flag, and the photo, send and back commands. Every setter raises PropertyChanged for its own
 * property. The Image setter also notifies ImageStream, so the preview follows the bytes. Unlike
 * the other screens, IsBusy here raises a normal notification and does not touch the commands.
 */
using System.IO;
using System.Windows.Input;
using Fendenia.Utils.Command;
using Xamarin.Forms;

namespace Fendenia.ViewModel
{
    public class SegnalaProdottoVM : BaseVM
    {
        string desc;

        public string Desc
        {
            get { return desc; }
            set
            {
                desc = value;
                base.OnPropertyChanged("Desc");
            }
        }

        byte[] image;

        public byte[] Image
        {
            get
            {
                return image;
            }
            set
            {
                // A null value is ignored, so a photo already taken stays in place and no change
                // is raised.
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
                    // preview can reload; with no photo the property is null.
                    imgSource = ImageSource.FromStream(() =>
                    {
                        return new MemoryStream(image);
                    });
                }

                return imgSource;
            }
        }

        string report;

        public string Report
        {
            get { return report; }
            set
            {
                report = value;
                base.OnPropertyChanged("Report");
            }
        }

        /// <summary>
        /// Feedback and DataError are plain flags set by other code; nothing here derives them from
        /// the report or the photo.
        /// </summary>
        bool feedback;

        public bool Feedback
        {
            get { return feedback; }
            set
            {
                feedback = value;
                base.OnPropertyChanged("Feedback");
            }
        }

        bool dataError;

        public bool DataError
        {
            get { return dataError; }
            set
            {
                dataError = value;
                base.OnPropertyChanged("DataError");
            }
        }

        bool isBusy;

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                base.OnPropertyChanged("IsBusy");
            }
        }

        ICommand photoCmd;

        public ICommand PhotoCmd
        {
            get { return photoCmd; }
            set
            {
                photoCmd = value;
                base.OnPropertyChanged("PhotoCmd");
            }
        }

        ICommand sendCmd;

        public ICommand SendCmd
        {
            get { return sendCmd; }
            set
            {
                sendCmd = value;
                base.OnPropertyChanged("SendCmd");
            }
        }

        ICommand backCmd;

        public ICommand BackCmd
        {
            get { return backCmd; }
            set
            {
                backCmd = value;
                base.OnPropertyChanged("BackCmd");
            }
        }

    }
}
