/*
 * Holds a map page's busy flag, its back command and the MapsPoiDetailsVM bound to its details
 * panel, and announces each change.
 */
using System.Windows.Input;
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Utils.Command;
using Xamarin.Forms;

namespace Fendenia.ViewModel
{
	public class MapsVM : BaseVM
	{
		private MapsPoiDetailsVM _poiDetailsBC;
		private bool _isBusy;
		private ICommand _backCmd;

		/// <summary>
		/// Replacing this object is announced; changes inside it are announced by the nested view
		/// model.
		/// </summary>
		public MapsPoiDetailsVM PoiDetailsBC
		{
			get => _poiDetailsBC;
			set
			{
				_poiDetailsBC = value;
				OnPropertyChanged(nameof(PoiDetailsBC));
			}
		}

		public bool IsBusy { get => _isBusy; set { _isBusy = value; OnPropertyChanged(nameof(IsBusy)); } }
		public ICommand BackCmd { get => _backCmd; set { _backCmd = value; OnPropertyChanged(nameof(BackCmd)); } }
	}
}
