/*
 * Represents one selectable map filter entry: a bin id, a label, a colour, an icon and a tap
 * command. The colour and the icon are stored raw and turned into a Color and an ImageSource on
 * read. IsSelected drives the background and text colours, and its setter announces both.
 */
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;

namespace Fendenia.ViewModel
{
	public class MapsFilterVM : BaseVM
	{
		private int _binId;
		string _desc;
		private uint _colorUint;
		private byte[] _icon;
		private bool _isSelected;
		private ICommand _tapCmd;
		private bool _isBusy;

		public int BinId { get => _binId; set { _binId = value; OnPropertyChanged(nameof(BinId)); } }
		public string Desc { get => _desc; set {_desc = value; OnPropertyChanged(nameof(Desc)); } }
		public uint ColorUint
		{
			get => _colorUint; set
			{
				// Forces the top byte, which Color.FromUint reads as alpha, to 0xFF. For example,
				// 0x00336699 is stored as 0xFF336699, so the colour is opaque and the getter
				// returns the forced value.
				_colorUint = value | 0xFF000000;
				OnPropertyChanged(nameof(ColorUint));
				OnPropertyChanged(nameof(Col));
			}
		}

		public Xamarin.Forms.Color Col
		{
			get => Xamarin.Forms.Color.FromUint(_colorUint);
		}

		public byte[] Icon
		{
			get => _icon; set
			{
				if (value != null)
				{
					_icon = value;
					OnPropertyChanged(nameof(Icon));
					OnPropertyChanged(nameof(IconStream));
				}
			}
		}

		public ImageSource IconStream
		{
			get
			{
				ImageSource image = null;
				if (_icon != null)
				{
					// The factory opens a new MemoryStream over the stored array each time the
					// image loads, so a consumed stream is not reused.
					image = ImageSource.FromStream(() => new MemoryStream(_icon));
				}

				return image;
			}
		}
		public bool IsSelected { get => _isSelected; set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); OnPropertyChanged(nameof(BgCol)); OnPropertyChanged(nameof(TextColor)); } }
		public ICommand TapCmd { get => _tapCmd; set { _tapCmd = value; OnPropertyChanged(nameof(TapCmd)); } }
		public bool IsBusy { get => _isBusy; set => _isBusy = value; }

		public Xamarin.Forms.Color BgCol
		{
			get
			{
				Xamarin.Forms.Color color;

				if (_isSelected)
				{
					color = Xamarin.Forms.Color.FromHex("#8CCCC5");
				}
				else
				{
					color = Xamarin.Forms.Color.White;
				}

				return color;
			}
		}

		public Xamarin.Forms.Color TextColor
		{
			get
			{
				Xamarin.Forms.Color color;

				if (_isSelected)
				{
					color = Xamarin.Forms.Color.White;
				}
				else
				{
					color = Xamarin.Forms.Color.FromHex("#596869");
				}
				return color;
			}
		}
	}
}
