/*
 * Holds one message for list and detail views: topic, date, title, preview, body, read flag and
 * two image addresses, plus header state for a detail page. Each image address is turned into an
 * ImageSource when it is read, and setting the address also signals that derived property. Header
 * opacity is clamped to the range 0 to 1, while ReverseOpacity and ImgTranslationY are stored as
 * given.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Fendenia.ViewModel {
	public class MessaggioVM : BaseVM {
		int _msgId;
		/// <summary>
		/// Stored without change notification.
		/// </summary>
		public int MsgId { get { return _msgId; } set { _msgId = value; } }

		bool _letto;
		string _argomento, _data, _titolo, _anteprima, _testo;
		string _urlThumbnail, _urlFoto;

		ICommand _backNavCmd;
		bool _isBusy;
		bool _isHeaderVisible;
		double _opacityHead, _reverseOpacity, _imgTranslationY;

		#region Bindings
		public string Argomento { get { return _argomento; } set { _argomento = value; OnPropertyChanged(nameof(Argomento)); } }
		public string Data { get { return _data; } set { _data = value; OnPropertyChanged(nameof(Data)); } }
		public string Titolo { get { return _titolo; } set { _titolo = value; OnPropertyChanged(nameof(Titolo)); OnPropertyChanged(nameof(HasTitolo)); } }
		public bool HasTitolo => !string.IsNullOrWhiteSpace(Titolo);
		/// <summary>
		/// Leading and trailing whitespace is stripped on set, so "  Ciao " becomes "Ciao". The
		/// value must not be null, because Trim is called on it.
		/// </summary>
		public string Anteprima { get { return _anteprima; } set { _anteprima = value.Trim(); OnPropertyChanged(nameof(Anteprima)); } }
		public string Testo { get { return _testo; } set { _testo = value; OnPropertyChanged(nameof(Testo)); } }
		public bool Letto { get { return _letto; } set { _letto = value; OnPropertyChanged(nameof(Letto)); OnPropertyChanged(nameof(LettoColor)); } }
		/// <summary>
		/// Read and unread messages get two different fixed colors; LettoColor is signaled together
		/// with Letto.
		/// </summary>
		public Color LettoColor => _letto ? Color.FromHex("#EDEDED") : Color.FromHex("#D12A2A");

		public string urlThumbnail {
			get { return _urlThumbnail; }
			set {
				// Null assignments are ignored, so an address that has been set can be replaced
				// but not cleared.
				if (value != null) {
					_urlThumbnail = value;
					OnPropertyChanged(nameof(urlThumbnail));
					OnPropertyChanged(nameof(Thumbnail));
				}
			}
		}
		public string urlFoto {
			get { return _urlFoto; }
			set {
				if (value != null) {
					_urlFoto = value;
					OnPropertyChanged(nameof(urlFoto));
					OnPropertyChanged(nameof(Foto));
				}
			}
		}
		public ImageSource Foto {
			get {
				ImageSource res = null;
				// An address containing '/' is loaded as a URI and must be absolute. One without
				// '/', such as "foto.png", goes through ImageSource's implicit conversion from
				// string.
				if (urlFoto != null) {
					if (urlFoto.Contains("/"))
						res = ImageSource.FromUri(new Uri(urlFoto));
					else
						res = (ImageSource)urlFoto;
				}
				return res;
			}
		}
		public ImageSource Thumbnail {
			get {
				ImageSource res = null;
				if (urlThumbnail != null) {
					// Same rule as Foto: a '/' means a URI, and anything else is converted
					// directly from the string.
					if (urlThumbnail.Contains("/"))
						res = ImageSource.FromUri(new Uri(urlThumbnail));
					else
						res = (ImageSource)urlThumbnail;
				}
				return res;
			}
		}

		public ICommand BackNavCmd { get { return _backNavCmd; }set { _backNavCmd = value; OnPropertyChanged(nameof(BackNavCmd)); } }
		/// <summary>
		/// Stored without change notification.
		/// </summary>
		public bool IsBusy { get { return _isBusy; } set { _isBusy = value; } }
		public bool IsHeaderVisible { get { return _isHeaderVisible; } set { _isHeaderVisible = value; OnPropertyChanged(nameof(IsHeaderVisible)); } }
		public double OpacityHead { get { return _opacityHead; } set { _opacityHead = value;
				// Clamping: 1.4 is stored as 1, -0.2 as 0, and 0.5 is kept unchanged.
				if (_opacityHead > 1)
					_opacityHead = 1;
				else if (_opacityHead < 0)
					_opacityHead = 0;
				OnPropertyChanged(nameof(OpacityHead));
			} }
		public double ReverseOpacity { get { return _reverseOpacity; } set { _reverseOpacity = value; OnPropertyChanged(nameof(ReverseOpacity)); } }
		public double ImgTranslationY { get { return _imgTranslationY; } set { _imgTranslationY = value; OnPropertyChanged(nameof(ImgTranslationY)); } }
		#endregion
	}
}
