/*
 * Holds the busy flag and the proceed command for a search screen; IsBusy stores its value without
 * raising PropertyChanged.
 */
using System.Windows.Input;
using Fendenia.Models.Db;

namespace Fendenia.ViewModel
{
    public class CercaMonocoloVM : BaseVM
    {
        bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
            }
        }

        ICommand _procediCmd;

        public ICommand ProcediCmd
        {
            get { return _procediCmd; }
            set
            {
                _procediCmd = value;
                base.OnPropertyChanged("ProcediCmd");
            }
        }
    }
}
