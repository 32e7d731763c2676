/*
 * Holds state for a submission form made of a photo, a text report and a GPS precision level. The
 * photo bytes are exposed as an ImageSource over a new MemoryStream. Each GpsPrecision change
 * re-signals its derived color, label, acquired flag and button style. There is a single busy
 * flag, which notifies.
 */
using System.IO;
using System.Windows.Input;
using Fendenia.Resx;
using Fendenia.Utils.Command;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Fendenia.ViewModel {
	public class SegnalazioniInvioVM : BaseVM {
		byte[] _image;
		string _report;
		bool _dataError, _gpsRunning;
		int _gpsPrecision;
		bool _isBusy;

		ICommand _photoCmd;
		ICommand _inviaCmd;

		#region Bindings
		public byte[] Image {
			get { return _image; }
			set {
				// A null photo is ignored, so the current image stays until another array is
				// assigned.
				if (value != null) {
					_image = value;
					OnPropertyChanged(nameof(Image));
					OnPropertyChanged(nameof(ImageStream));
				}
			}
		}
		public ImageSource ImageStream {
			get {
				ImageSource res = null;
				// A new MemoryStream is made on each load and reads the current _image, so the
				// image can be reloaded.
				if (_image != null) res = ImageSource.FromStream(() => { return new MemoryStream(_image); });
				return res;
			}
		}
		public string Report { get { return _report; } set { _report = value; OnPropertyChanged(nameof(Report)); } }
		public bool DataError { get { return _dataError; } set { _dataError = value; OnPropertyChanged(nameof(DataError)); } }
		public int GpsPrecision {
			get { return _gpsPrecision; }
			set {
				_gpsPrecision = value;
				OnPropertyChanged(nameof(GpsPrecision));
				OnPropertyChanged(nameof(PrecisionColor));
				OnPropertyChanged(nameof(PrecisionText));
				OnPropertyChanged(nameof(PrecisionAcquired));
				OnPropertyChanged(nameof(RoundButtonStyle));
			}
		}
		public Color PrecisionColor {
			get {
				// Only 3 and 2 have their own color; 0, 1 and any other value fall to the default.
				switch (_gpsPrecision) {
					case 3: return Color.FromHex("#61AD8A");
					case 2: return Color.FromHex("#596869");
					default: return Color.FromHex("#BFBFBF");
				}
			}
		}

		public string PrecisionText {
			get {
				switch (_gpsPrecision) {
					case 3: return AppResources.PrecisioneAlta;
					case 2: return AppResources.PrecisioneMedia;
					default: return AppResources.PrecisioneBassa;
				}
			}
		}
		public bool GpsRunning { get { return _gpsRunning; } set { _gpsRunning = value; OnPropertyChanged(nameof(GpsRunning)); } }
		/// <summary>
		/// True for any positive level; 0 or a negative value means no fix yet.
		/// </summary>
		public bool PrecisionAcquired => _gpsPrecision > 0;
		/// <summary>
		/// Picks an enabled or a disabled style by key from the application resources; both keys
		/// must be defined there.
		/// </summary>
		public Style RoundButtonStyle => _gpsPrecision > 0 ? (Style)Application.Current.Resources["RoundButtonBianco"] : (Style)Application.Current.Resources["RoundButtonBiancoDisabled"];
		public bool IsBusy { get { return _isBusy; } set { _isBusy = value; OnPropertyChanged(nameof(IsBusy)); } }
		public ICommand PhotoCmd {get { return _photoCmd; }set { _photoCmd = value; OnPropertyChanged(nameof(PhotoCmd)); }}
		public ICommand InviaCmd { get { return _inviaCmd; }set { _inviaCmd = value; OnPropertyChanged(nameof(InviaCmd)); }}
		#endregion
	}
}
