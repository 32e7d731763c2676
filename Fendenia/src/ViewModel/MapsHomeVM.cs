/*
 * Holds a map screen's filter list, the commands to open and close the filter panel and to report
 * a point, and a nested MapsPoiDetailsVM for the selected point's panel.
 */
using System.Collections.Generic;
using Fendenia.Api.Output;
using Fendenia.Utils.Command;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Fendenia.Api.Input;
using Fendenia.Api;

namespace Fendenia.ViewModel
{
	public class MapsHomeVM : BaseVM
	{
		List<MapsFilterVM> _filtri;

		ICommand _openFiltersCmd;

		ICommand _closeFiltersCmd;

		ICommand _reportPoiCmd;

		MapsPoiDetailsVM _poiDetailsBC;

		bool _isBusy;

		public List<MapsFilterVM> Filtri { get => _filtri; set { _filtri = value; OnPropertyChanged(nameof(Filtri)); } }

		public ICommand OpenFiltersCmd { get => _openFiltersCmd; set { _openFiltersCmd = value; OnPropertyChanged(nameof(OpenFiltersCmd)); } }

		public ICommand CloseFiltersCmd { get => _closeFiltersCmd; set { _closeFiltersCmd = value; OnPropertyChanged(nameof(CloseFiltersCmd)); } }

		public ICommand ReportPoiCmd { get => _reportPoiCmd; set { _reportPoiCmd = value; OnPropertyChanged(nameof(ReportPoiCmd)); } }
		/// <summary>
		/// Setting this announces only the swap of the whole object. Edits to the current panel's
		/// fields are announced by MapsPoiDetailsVM itself.
		/// </summary>
		public MapsPoiDetailsVM PoiDetailsBC { get => _poiDetailsBC; set { _poiDetailsBC = value; OnPropertyChanged(nameof(PoiDetailsBC)); } }

		public bool IsBusy { get => _isBusy; set { _isBusy = value; OnPropertyChanged(nameof(IsBusy)); } }
	}
}
