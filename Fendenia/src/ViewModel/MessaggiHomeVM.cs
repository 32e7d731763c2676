/*
 * Holds a settings-navigation command and a busy flag that makes that command re-check whether it
 * can run.
 */
using System.Windows.Input;
using Fendenia.Utils.Command;

namespace Fendenia.ViewModel {
	public class MessaggiHomeVM : BaseVM {
		ICommand _vaiImpostazioni;
		bool _isBusy;
		#region Bindings
		public ICommand VaiImpostazioni {
			get { return _vaiImpostazioni; }set {
				_vaiImpostazioni = value; OnPropertyChanged(nameof(VaiImpostazioni));
			}
		}

		public bool IsBusy {
			get => _isBusy;
			set {
				// VaiImpostazioni must already hold an AsyncCommand, since this setter casts it to
				// raise CanExecuteChanged.
				_isBusy = value;((AsyncCommand)_vaiImpostazioni).RaiseCanExecuteChanged();
			}
		}

		#endregion
	}
}
