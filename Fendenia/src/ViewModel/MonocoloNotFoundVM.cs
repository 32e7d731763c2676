/*
 * Holds the busy flag plus the back and send-report commands for a not-found screen. Setting
 * IsBusy refreshes the back command's enabled state.
 */
using System.Windows.Input;
using Fendenia.Utils.Command;

namespace Fendenia.ViewModel
{
    public class MonocoloNotFoundVM : BaseVM
    {
        bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // BackCmd must already be an AsyncCommand, or this cast throws; the send-report
                // command is not refreshed here.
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

        ICommand _sendReportCmd;

        public ICommand SendReportCmd
        {
            get { return _sendReportCmd; }
            set
            {
                _sendReportCmd = value;
                base.OnPropertyChanged("SendReportCmd");
            }
        }
    }
}
