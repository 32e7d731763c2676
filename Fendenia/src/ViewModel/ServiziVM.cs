/*
 * Holds two view models for a services menu. Each ServiziListItemVM carries a title, an icon path,
 * an active flag and the command that opens it, and ServiziVM holds the list of those items with a
 * busy flag. Unlike most busy flags in these view models, ServiziVM.IsBusy signals its changes.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace Fendenia.ViewModel {
	public class ServiziListItemVM : BaseVM {
		string _title, _iconPath;
		bool _isActive;
		ICommand _openCmd;

		#region bindings
		public string Title { get { return _title; } set { _title = value; OnPropertyChanged(nameof(Title)); } }
		public string IconPath { get { return _iconPath; } set { _iconPath = value; OnPropertyChanged(nameof(IconPath)); } }
		public bool IsActive { get { return _isActive; } set { _isActive = value; OnPropertyChanged(nameof(IsActive)); } }
		public ICommand OpenCmd { get { return _openCmd; }set { _openCmd = value; OnPropertyChanged(nameof(OpenCmd)); } }

		#endregion
	}

	public class ServiziVM : BaseVM {
		List<ServiziListItemVM> _servizi;
		bool _isBusy;

		#region bindings
		 /// <summary>
		 /// The list is swapped as a whole: edits to an item show through that item's own
		 /// notifications, but adding or removing items needs a new list to be assigned.
		 /// </summary>
		 public List<ServiziListItemVM> Servizi { get { return _servizi; } set { _servizi = value; OnPropertyChanged(nameof(Servizi)); } }
		 public bool IsBusy { get { return _isBusy; } set { _isBusy = value; OnPropertyChanged(nameof(IsBusy)); } }
		#endregion
	}

}
