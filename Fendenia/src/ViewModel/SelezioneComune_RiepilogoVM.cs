/*
 * Holds a summary of the selection: municipality, address and household as display strings, with
 * commands to go back or confirm. Each setter stores its value and signals its own name; nothing
 * here checks that the three values belong together.
 */
using System.Windows.Input;

namespace Fendenia.ViewModel {
	public class SelezioneComune_RiepilogoVM : BaseVM {
		string _municipality, _address, _household;
		ICommand _backNavCmd, _proceedCmd;

		#region bindings
		public string Municipality { get { return _municipality; } set { _municipality = value; OnPropertyChanged(nameof(Municipality)); } }
		public string Address { get { return _address; } set {	_address = value; OnPropertyChanged(nameof(Address)); } }
		public string Household { get { return _household; } set { _household = value; OnPropertyChanged(nameof(Household)); } }
		public ICommand BackNavCmd { get { return _backNavCmd; }set { _backNavCmd = value; OnPropertyChanged(nameof(BackNavCmd)); } }
		public ICommand ProceedCmd { get { return _proceedCmd; }set { _proceedCmd = value; OnPropertyChanged(nameof(ProceedCmd)); } }

		#endregion
	}

}
