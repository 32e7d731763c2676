/*
 * Bindable view model for a details screen listing part view models. Setting IsBusy refreshes
 * whether the back command can run.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Fendenia.Utils.Command;

namespace Fendenia.ViewModel
{
    public class MonocoloDetailsVM : BaseVM
    {
        bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // BackCmd must be assigned an AsyncCommand before IsBusy is set, or the cast
                // throws; IsBusy itself raises no PropertyChanged.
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

        List<Prodotto_PartVM> _parts;

        public List<Prodotto_PartVM> Parts
        {
            get
            {
                return _parts;
            }
            
            set
            {
                _parts = value;
                base.OnPropertyChanged("Parts");
            }
        }
    }
}
