/*
 * One selectable street row with an id and a name. Setting IsSelected also signals TextColor,
 * which is white for the selected row and black otherwise.
 */
using Xamarin.Forms;

namespace Fendenia.ViewModel {
	public class IndirizzoVM : BaseVM {
		int _id;
		string _name;
		bool _isSelected;

		#region bindings
		public int Id { get { return _id; } set { _id = value; } }
		public string Name { get { return _name; } set { _name = value; OnPropertyChanged(nameof(Name)); } }
		public bool IsSelected { get { return _isSelected; } set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); OnPropertyChanged(nameof(TextColor)); } }
		public Color TextColor => IsSelected ? Color.White : Color.Black;
		#endregion
	}
}
