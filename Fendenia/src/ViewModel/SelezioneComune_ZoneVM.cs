/*
 * Holds a municipality's name, its zones as ZonaVM items, and commands to go back and to open a
 * zone's info. Replacing the zone list signals it; IsBusy only stores.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace Fendenia.ViewModel {
	public class SelezioneComune_ZoneVM : BaseVM {
		string _nomeComune;
		List<ZonaVM> _zone;
		ICommand _openInfoCmd, _backNavCmd;
		bool _isBusy;

		#region bindings
		public string NomeComune { get { return _nomeComune; }set { _nomeComune = value; OnPropertyChanged(nameof(NomeComune)); } }
		public List<ZonaVM> Zone { get { return _zone; } set { _zone = value; OnPropertyChanged(nameof(Zone)); } }
		public ICommand OpenInfoCmd { get { return _openInfoCmd; }set { _openInfoCmd = value; OnPropertyChanged(nameof(OpenInfoCmd)); } }
		public ICommand BackNavCmd { get { return _backNavCmd; }set { _backNavCmd = value; OnPropertyChanged(nameof(BackNavCmd)); } }
		/// <summary>
		/// Plain flag with no change notification.
		/// </summary>
		public bool IsBusy { get { return _isBusy; } set { _isBusy = value; } }
		#endregion
	}

}
