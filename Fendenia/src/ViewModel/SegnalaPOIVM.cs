/*
 * Holds the intro HTML for an introductory screen and the command that moves on from it; IsBusy is
 * stored without change notification.
 */
using System.Windows.Input;
using Fendenia.Resx;
using Fendenia.Utils.Command;

namespace Fendenia.ViewModel {
	public class SegnalaPOIVM : BaseVM {
		string _introHtml;
		bool _isBusy;
		ICommand _procediCmd;

		#region Bindings
		public string IntroHtml { get { return _introHtml; } set { _introHtml = value; OnPropertyChanged(nameof(IntroHtml)); } }
		public bool IsBusy { get { return _isBusy; } set { _isBusy = value; } }
		public ICommand ProcediCmd { get { return _procediCmd; }set { _procediCmd = value; OnPropertyChanged(nameof(ProcediCmd)); } }
		#endregion
	}
}
