/*
 * View model exposing a name, an HTML string and a command for binding; each setter calls the
 * inherited OnPropertyChanged so bound controls refresh.
 */
using System.Windows.Input;

namespace Fendenia.ViewModel
{
    public class ComuneNoniscrittoVM : BaseVM
    {
        string _nome;
        string _html;
        ICommand _procedi;

        public string Nome
        {
            get => _nome;
            set
            {
                _nome = value;
                OnPropertyChanged(nameof(Nome));
            }
        }

        public string Html
        {
            get => _html;
            set
            {
                _html = value;
                OnPropertyChanged(nameof(Html));
            }
        }
        public ICommand Procedi
        {
            get => _procedi;
            // Nothing in this class creates the command, so it stays null until a caller assigns
            // one; the setter notifies even when the value is unchanged.
            set
            {
                _procedi = value;
                OnPropertyChanged(nameof(Procedi));
            }
        }
    }
}
