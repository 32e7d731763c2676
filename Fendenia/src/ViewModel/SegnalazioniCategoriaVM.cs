/*
 * Holds the list of ApiDegradoType categories to choose from and the command run on selection.
 * Replacing the list signals it, while IsBusy is a plain stored flag.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Fendenia.Api.Output;

namespace Fendenia.ViewModel {
	public class SegnalazioniCategoriaVM : BaseVM {
		List<ApiDegradoType> _categoryList;
		bool _isBusy;
		ICommand _selectTypeCmd;

		#region bindings
		public List<ApiDegradoType> CategoryList { get { return _categoryList; } set { _categoryList = value; OnPropertyChanged(nameof(CategoryList)); } }
		public bool IsBusy { get { return _isBusy; } set { _isBusy = value; } }
		public ICommand SelectTypeCmd { get { return _selectTypeCmd; }set { _selectTypeCmd = value; OnPropertyChanged(nameof(SelectTypeCmd)); } }

		#endregion
	}
}
