/*
 * Holds one house-number row for a selectable list: street name and number, household and area
 * ids, and a selection flag. Setting IsSelected also signals TextColor, because TextColor is
 * derived from it and has no setter.
 */
using Xamarin.Forms;

namespace Fendenia.ViewModel {
	public class CivicoVM : BaseVM {
		int _id, _areaId;
		string _streetName, _streetNumber, _householdId;
		bool _isSelected;

		#region bindings
		/// <summary>
		/// Id is stored without calling OnPropertyChanged, so a bound view is not told when it
		/// changes.
		/// </summary>
		public int Id { get { return _id; } set { _id = value; } }
		public int AreaId { get { return _areaId; } set { _areaId = value; OnPropertyChanged(nameof(AreaId)); } }
		public string StreetName { get { return _streetName; } set { _streetName = value; OnPropertyChanged(nameof(StreetName)); } }
		public string StreetNumber { get { return _streetNumber; } set { _streetNumber = value; OnPropertyChanged(nameof(StreetNumber)); } }
		public string HouseholdId { get { return _householdId; } set { _householdId = value; OnPropertyChanged(nameof(HouseholdId)); } }
		public bool IsSelected { get { return _isSelected; } set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); OnPropertyChanged(nameof(TextColor)); } }
		/// <summary>
		/// White for the selected row and black otherwise, recomputed on each read.
		/// </summary>
		public Color TextColor => IsSelected ? Color.White : Color.Black;
		#endregion
	}
}
