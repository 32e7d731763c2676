/*
 * Bindable state with the same members and setter behavior as ServizioVM, declared separately
 * rather than inherited. It holds busy and loading flags, a title, and back-navigation and close
 * commands, and each setter calls OnPropertyChanged with its own name.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Fendenia.ViewModel.Servizi
{
    public class SondaggioWebviewVM : BaseVM
    {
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

        private ICommand _backNavCmd;
        public ICommand BackNavCmd
        {
            get { return _backNavCmd; }
            set
            {
                _backNavCmd = value;
                OnPropertyChanged("BackNavCmd");
            }
        }

        /// <summary>
        /// CloseCmd and BackNavCmd are only stored and announced. Nothing here executes them.
        /// </summary>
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

        private string _titolo;

        public string Titolo
        {
            get { return _titolo; }
            set
            {
                _titolo = value;
                OnPropertyChanged("Titolo");
            }
        }

        private bool _IsLoading;

        public bool IsLoading
        {
            get { return _IsLoading; }
            set {
                _IsLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

    }
}
