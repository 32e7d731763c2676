/*
 * Holds the house-number entries (CivicoVM) for one street, plus a breadcrumb built from the
 * municipality and street names.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace Fendenia.ViewModel {
	public class SelezioneComune_CiviciVM : BaseVM {
		string _nomeComune, _nomeVia;
		List<CivicoVM> _utenze;
		ICommand _backNavCmd;
		bool _isBusy;

		#region bindings
		/// <summary>
		/// Built on each read: "Milano" and "Via Roma" give "Milano &gt; Via Roma". A null part
		/// adds nothing, because string concatenation treats null as empty. Both name setters
		/// signal Desc.
		/// </summary>
		public string Desc { get { return _nomeComune + " > " + _nomeVia; } }
		public string NomeComune { get { return _nomeComune; } set { _nomeComune = value; OnPropertyChanged(nameof(NomeComune)); OnPropertyChanged(nameof(Desc)); } }
		public string NomeVia { get { return _nomeVia; } set { _nomeVia = value; OnPropertyChanged(nameof(NomeVia)); OnPropertyChanged(nameof(Desc)); } }
		public List<CivicoVM> Utenze { get { return _utenze; } set { _utenze = value; OnPropertyChanged(nameof(Utenze)); } }
		public ICommand BackNavCmd { get { return _backNavCmd; }set { _backNavCmd = value; OnPropertyChanged(nameof(BackNavCmd)); } }
		public bool IsBusy { get { return _isBusy; } set { _isBusy = value; } }

		#endregion
	}

}
