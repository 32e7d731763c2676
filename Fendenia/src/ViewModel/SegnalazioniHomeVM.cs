/*
 * Holds the intro HTML for a starting screen and the command that moves on from it; IsBusy only
 * stores its value and signals nothing.
 */
using System.Windows.Input;
using Fendenia.Utils.Command;
using Fendenia.Resx;

namespace Fendenia.ViewModel {
	public class SegnalazioniHomeVM : BaseVM {

		string _introHtml;
		bool _isBusy;
		ICommand _procediCmd;

		#region bindings
		public string IntroHtml { get { return _introHtml; } set { _introHtml = value; OnPropertyChanged(nameof(IntroHtml)); } }
		public bool IsBusy { get { return _isBusy; } set { _isBusy = value; } }
		public ICommand ProcediCmd { get { return _procediCmd; }set { _procediCmd = value; OnPropertyChanged(nameof(ProcediCmd)); } }
		#endregion
	}
}
