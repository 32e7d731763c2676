/*
 * Holds one selectable zone row with street and area ids, a name, and flags for having an info
 * page and for being selected; the icon visibility and text color are derived from those two
 * flags.
 */
using Xamarin.Forms;

namespace Fendenia.ViewModel {
	public class ZonaVM : BaseVM {
		int _streetId, _areaId;
		string _name;
		bool _hasInfoPage, _isSelected;

		#region bindings
		public int StreetId { get { return _streetId; } set { _streetId = value; } }
		public int AreaId { get { return _areaId; } set { _areaId = value; OnPropertyChanged(nameof(AreaId)); } }
		public string Name { get { return _name; } set { _name = value; OnPropertyChanged(nameof(Name)); } }
		public bool HasInfoPage {
			get { return _hasInfoPage; }
			set {
				_hasInfoPage = value;
				OnPropertyChanged(nameof(HasInfoPage));
				// ShowIcon and ShowSelectedIcon depend on both flags, so this setter and the
				// IsSelected setter each signal both.
				OnPropertyChanged(nameof(ShowIcon));
				OnPropertyChanged(nameof(ShowSelectedIcon));
			}
		}
		public bool IsSelected {
			get { return _isSelected; }
			set {
				_isSelected = value;
				OnPropertyChanged(nameof(IsSelected));
				OnPropertyChanged(nameof(TextColor));
				OnPropertyChanged(nameof(ShowIcon));
				OnPropertyChanged(nameof(ShowSelectedIcon));
			}
		}
		/// <summary>
		/// At most one of the two is true. With no info page both are false; with one, selection
		/// decides which is true.
		/// </summary>
		public bool ShowIcon => !IsSelected && HasInfoPage;
		public bool ShowSelectedIcon => IsSelected && HasInfoPage;
		public Color TextColor => IsSelected ? Color.White : Color.Black;
		/// <summary>
		/// Loaded from a file name on each read.
		/// </summary>
		public ImageSource InfoIcon => ImageSource.FromFile("area_info_green");
		public ImageSource InfoIconSelected => ImageSource.FromFile("area_info_white");
		#endregion
	}
}
