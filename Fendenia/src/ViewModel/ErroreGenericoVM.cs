/*
 * Holds the title and text of an error screen and the command that closes it. Each setter
 * announces its change except IsBusy, which is a plain field.
 */
using System.Windows.Input;

namespace Fendenia.ViewModel
{
	public class ErroreGenericoVM : BaseVM
	{
		string _erroreTxt;
		string _tit;


		bool _isBusy;

		ICommand _closeCmd;

		public string ErroreTxt { get => _erroreTxt; set { _erroreTxt = value; OnPropertyChanged(nameof(ErroreTxt)); } }
		public string Tit { get => _tit; set { _tit = value; OnPropertyChanged(nameof(Tit)); } }
		public bool IsBusy { get => _isBusy; set => _isBusy = value; }
		public ICommand CloseCmd { get => _closeCmd; set { _closeCmd = value; OnPropertyChanged(nameof(CloseCmd)); } }
	}
}
