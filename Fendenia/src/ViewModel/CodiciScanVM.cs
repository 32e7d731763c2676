/*
 * Holds a scan result for display: whether a code is shown, its text, its format name as a string,
 * and the command that saves it.
 */
using System.Windows.Input;
using Fendenia.Resx;
using Fendenia.Utils.Command;

namespace Fendenia.ViewModel {
	public class CodiciScanVM : BaseVM {
		bool _isCodeVisible, _isBusy;
		string _codeValue, _codeType;
		ICommand _saveCmd;
		#region bindings
		public bool IsCodeVisible { get { return _isCodeVisible; } set { _isCodeVisible = value; OnPropertyChanged(nameof(IsCodeVisible)); } }
		public string CodeValue { get { return _codeValue; } set { _codeValue = value; OnPropertyChanged(nameof(CodeValue)); } }
		public string CodeType { get { return _codeType; } set { _codeType = value; OnPropertyChanged(nameof(CodeType)); } }
		/// <summary>
		/// Stores the flag only; it calls no OnPropertyChanged.
		/// </summary>
		public bool IsBusy { get { return _isBusy; } set { _isBusy = value; } }
		public ICommand SaveCmd { get { return _saveCmd; }set { _saveCmd = value; OnPropertyChanged(nameof(SaveCmd)); } }
		#endregion
	}
}
