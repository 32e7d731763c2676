/*
 * Holds two view models for choosing a municipality. SelezioneComuneStartVM pairs a proceed
 * command with a busy flag whose change makes that command re-check whether it can run.
 * SelezioneComuneVM holds a button label, a visibility flag and navigation commands, and signals
 * the label and the flag only when their value actually changes.
 */
using System.Windows.Input;
using Fendenia.Resx;
using Xamarin.Forms;

namespace Fendenia.ViewModel {
	public class SelezioneComuneStartVM : BaseVM {
		ICommand _proceedCmd;
		bool _isBusy;

		#region bindings
		public ICommand ProceedCmd { get { return _proceedCmd; }set { _proceedCmd = value; OnPropertyChanged(nameof(ProceedCmd)); } }
		/// <summary>
		/// ProceedCmd must hold a Utils.Command.AsyncCommand before IsBusy is set, or the cast
		/// fails.
		/// </summary>
		public bool IsBusy { get => _isBusy; set { _isBusy = value;((Utils.Command.AsyncCommand)_proceedCmd).RaiseCanExecuteChanged(); } }

		#endregion
	}

	public class SelezioneComuneVM : BaseVM {
		string _labelProceedBtn;
		bool _btnIsVisible;
		ICommand _proceedCmd, _backNavCmd;
		bool _isBusy;

		public SelezioneComuneVM() {
			// Starts with a command that does nothing, so ProceedCmd is not null before a real
			// command is assigned.
			_proceedCmd = new Command<string>((val) => { });
		}

		#region bindings
		public string LabelProceedBtn {
			get { return _labelProceedBtn; }
			set {
				// An equal value is skipped, so repeated sets raise no extra notifications.
				if (_labelProceedBtn != value) {
					_labelProceedBtn = value;
					OnPropertyChanged(nameof(LabelProceedBtn));
				}
			}
		}
		public bool BtnIsVisible {
			get { return _btnIsVisible; }
			set {
				if (_btnIsVisible != value) {
					_btnIsVisible = value;
					OnPropertyChanged(nameof(BtnIsVisible));
				}
			}
		}
		public ICommand ProceedCmd { get { return _proceedCmd; }set { _proceedCmd = value; OnPropertyChanged(nameof(ProceedCmd)); } }
		public ICommand BackNavCmd { get { return _backNavCmd; }set { _backNavCmd = value; OnPropertyChanged(nameof(BackNavCmd)); } }
		public bool IsBusy { get { return _isBusy; } set { _isBusy = value; } }

		#endregion
	}
}
