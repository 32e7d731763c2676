/*
 * Holds the busy flag and back command for a processing screen; setting IsBusy refreshes whether
 * the back command can run.
 */
using System.Windows.Input;
using Fendenia.Utils.Command;

namespace Fendenia.ViewModel
{
    public class MonocoloProcessingVM : BaseVM
    {
        bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // BackCmd must already be an AsyncCommand when IsBusy is set, or the cast throws.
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
    }
}
