/*
 * Bindable view model for one product part shown as an expandable row. The constructor builds
 * OpenAccCommand, which toggles IsOpenInUI and is allowed only when CanOpen, that is when there
 * are detail rows. IsOpenInUI in turn sets FreAccRotation to 180 when open and 0 when closed. The
 * part's icon comes from its BinVM, so Bin must be set before IconStream is read.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace Fendenia.ViewModel
{
    public class Prodotto_PartVM : BaseVM
    {
        public Prodotto_PartVM()
        {
            // The parameter is unused; each execution flips IsOpenInUI, and the can-execute lambda
            // reads CanOpen at the moment it is called.
            this.OpenAccCommand = new Command((val) =>
            {
                if (this.IsOpenInUI)
                {
                    IsOpenInUI = false;
                }
                else
                {
                    IsOpenInUI = true;
                }
            }, (_) => CanOpen);
        }

        int _partId;

        public int PartId
        {
            get { return _partId; }
            set
            {
                _partId = value;
                base.OnPropertyChanged("PartId");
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

        string _category;

        public string Category
        {
            get { return _category; }
            set
            {
                _category = value;
                base.OnPropertyChanged("Category");
            }
        }

        string _material;

        public string Material
        {
            get { return _material; }
            set
            {
                _material = value;
                base.OnPropertyChanged("Material");
            }
        }

        BinVM _bin;

        public BinVM Bin
        {
            get { return _bin; }
            set
            {
                _bin = value;
                base.OnPropertyChanged("Bin");
                base.OnPropertyChanged("IconStream");
            }
        }

        List<Prodotto_PartDetailsVM> _dettagli;

        public List<Prodotto_PartDetailsVM> Dettagli
        {
            get { return _dettagli; }
            set
            {
                _dettagli = value;
                OnPropertyChanged("Dettagli");
                // CanOpen is derived from the list, so its change is raised for bindings that read
                // it directly.
                OnPropertyChanged("CanOpen");
            }
        }

        /// <summary>
        /// False for a null or empty list, which also disables OpenAccCommand.
        /// </summary>
        public bool CanOpen => _dettagli != null && _dettagli.Count > 0;

        bool _isOpenInUI;

        public bool IsOpenInUI
        {
            get { return _isOpenInUI; }
            set
            {
                _isOpenInUI = value;
                base.OnPropertyChanged("IsOpenInUI");
                base.OnPropertyChanged("IconStream");
                // Open gives 180 and closed gives 0, so a view bound to FreAccRotation flips its
                // indicator with the state.
                if (_isOpenInUI)
                {
                    this.FreAccRotation = 180;
                }
                else
                {
                    this.FreAccRotation = 0;
                }
            }
        }

        double _freAccRotation;

        public double FreAccRotation
        {
            get { return _freAccRotation; }
            set
            {
                _freAccRotation = value;
                base.OnPropertyChanged("FreAccRotation");
            }
        }

        ICommand _openAccCommand;

        public ICommand OpenAccCommand
        {
            get { return _openAccCommand; }
            set
            {
                _openAccCommand = value;
                base.OnPropertyChanged("OpenAccCommand");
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
        /// Reads through Bin on each access, so it throws while Bin is null; the Bin and IsOpenInUI
        /// setters both raise its change.
        /// </summary>
        public ImageSource IconStream => Bin.IconStream;
    }
}
