/*
 * Holds the chosen municipality's name, its street list of IndirizzoVM items and a back command.
 * The list is replaced as a whole, and only the replacement is signaled.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Fendenia.Utils.Command;

namespace Fendenia.ViewModel {
	public class SelezioneComune_IndirizziVM : BaseVM {
		string _nomeComune;
		List<IndirizzoVM> _streets;

		ICommand _backNavCmd;
		bool _isBusy;

		#region bindings
		public string NomeComune { get { return _nomeComune; }set { _nomeComune = value; OnPropertyChanged(nameof(NomeComune)); } }
		public List<IndirizzoVM> Streets { get { return _streets; } set { _streets = value; OnPropertyChanged(nameof(Streets)); } }
		public ICommand BackNavCmd { get { return _backNavCmd; }set { _backNavCmd = value; OnPropertyChanged(nameof(BackNavCmd)); } }
		/// <summary>
		/// Stored without change notification.
		/// </summary>
		public bool IsBusy { get { return _isBusy; } set { _isBusy = value; } }

		#endregion
	}
}
