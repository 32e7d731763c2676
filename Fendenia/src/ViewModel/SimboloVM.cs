/*
 * Holds one symbol icon: ids for the icon, the symbol and its shape, plus raw image bytes exposed
 * as an ImageSource.
 */
using System.IO;
using Xamarin.Forms;

namespace Fendenia.ViewModel
{
	public class SimboloVM : BaseVM
	{
		private int _iconId;
		private int _symId;
		private int _shapeId;
		private byte[] _icon;

		public int IconId { get => _iconId; set { _iconId = value; OnPropertyChanged(nameof(IconId)); } }

		public int SymId { get => _symId; set { _symId = value; OnPropertyChanged(nameof(SymId)); } }

		public int ShapeId
		{
			get => _shapeId;
			set
			{
				_shapeId = value;
				OnPropertyChanged(nameof(ShapeId));
			}
		}

		public byte[] Icon
		{
			get => _icon; set
			{
				// Null is ignored, so the last icon stays. The array is kept by reference, and
				// each image load wraps it in a new MemoryStream.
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
					image = ImageSource.FromStream
						(
							() => new MemoryStream(_icon)
						);
				}

				return image;
			}
		}

	}
}
