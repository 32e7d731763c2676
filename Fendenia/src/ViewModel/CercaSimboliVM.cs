/*
 * Holds the state of a symbol search screen: a selected shape from ApiSymbolsShapeType, a list of
 * SimboloVM items, a command for picking a shape and a loading flag. Each property that reads
 * CurrentShape is computed on every read. The CurrentShape setter announces each of those
 * properties through OnPropertyChanged, so the bound image names and the colour refresh together.
 * The commands and the list are supplied from outside, and the class runs no logic of its own.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Utils.Command;
using Xamarin.Forms;

namespace Fendenia.ViewModel
{
	public class CercaSimboliVM : BaseVM
	{
		private bool _isBusy;
		private bool _showLoading;
		ICommand _chooseShapeCommand;
		ApiSymbolsShapeType _currentShape;

		List<SimboloVM> _simboliList;

		/// <summary>
		/// IsBusy is a plain field with no change notification, unlike ShowLoading beside it.
		/// </summary>
		public bool IsBusy { get => _isBusy; set => _isBusy = value; }
		public bool ShowLoading { get => _showLoading; set { _showLoading = value; OnPropertyChanged(nameof(ShowLoading)); } }
		public ICommand ChooseShapeCommand
		{
			get => _chooseShapeCommand; set
			{
				_chooseShapeCommand = value;
				OnPropertyChanged(nameof(ChooseShapeCommand));

			}
		}
		/// <summary>
		/// Any new property derived from CurrentShape must be added to this setter's list, or views
		/// bound to it keep showing the old value.
		/// </summary>
		public ApiSymbolsShapeType CurrentShape
		{
			get => _currentShape; set
			{
				_currentShape = value;
				OnPropertyChanged(nameof(CurrentShape));
				OnPropertyChanged(nameof(AnyShapeIsSelected));
				OnPropertyChanged(nameof(OtherIsSelected));
				OnPropertyChanged(nameof(CurrentImage));
				OnPropertyChanged(nameof(TriangoloImg));
				OnPropertyChanged(nameof(RettangoloImg));
				OnPropertyChanged(nameof(EsagonoImg));
				OnPropertyChanged(nameof(CerchioImg));
				OnPropertyChanged(nameof(AltroBackground));
			}
		}

		public bool AnyShapeIsSelected
		{
			// Compares with the enum's zero value, which is also what _currentShape holds before
			// the first set.
			get => CurrentShape != 0;
		}

		public bool OtherIsSelected
		{
			get => CurrentShape == ApiSymbolsShapeType.SHAPE_ID_UNDEFINED;
		}

		public string CurrentImage
		{
			get
			{
				// Example: SHAPE_ID_HEXAGON gives the selected hexagon name, while
				// SHAPE_ID_UNDEFINED or any value not listed falls through to the empty name.
				switch (CurrentShape)
				{
					case ApiSymbolsShapeType.SHAPE_ID_TRIANGLE:
						return "forma_triangolo_selected";
					case ApiSymbolsShapeType.SHAPE_ID_SQUARE:
						return "forma_rettangolo_selected";
					case ApiSymbolsShapeType.SHAPE_ID_HEXAGON:
						return "forma_esagono_selected";
					case ApiSymbolsShapeType.SHAPE_ID_CIRCLE:
						return "forma_cerchio_selected";
					default:
						return "";
				}
			}
		}

		public string TriangoloImg
		{
			get
			{
				if (CurrentShape == ApiSymbolsShapeType.SHAPE_ID_TRIANGLE) return "forma_triangolo_selected";
				else return "forma_triangolo";
			}
		}
		public string RettangoloImg
		{
			get
			{
				if (CurrentShape == ApiSymbolsShapeType.SHAPE_ID_SQUARE) return "forma_rettangolo_selected";
				else return "forma_rettangolo";
			}
		}
		public string EsagonoImg
		{
			get
			{
				if (CurrentShape == ApiSymbolsShapeType.SHAPE_ID_HEXAGON) return "forma_esagono_selected";
				else return "forma_esagono";
			}
		}
		public string CerchioImg
		{
			get
			{
				if (CurrentShape == ApiSymbolsShapeType.SHAPE_ID_CIRCLE) return "forma_cerchio_selected";
				else return "forma_cerchio";
			}
		}

		public Color AltroBackground
		{
			get
			{
				if (CurrentShape == ApiSymbolsShapeType.SHAPE_ID_UNDEFINED) return Color.FromHex("#9ED2CD");
				else return Color.FromHex("#BFBFBF");
			}
		}

		public List<SimboloVM> SimboliList
		{
			get => _simboliList;
			set
			{
				_simboliList = value;
				OnPropertyChanged(nameof(SimboliList));
			}
		}


		public CercaSimboliVM()
		{
		}
	}
}
