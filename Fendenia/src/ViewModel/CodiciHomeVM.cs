/*
 * Holds bindable state for a screen that shows a title, optional intro HTML and a barcode
 * described by a ZXing BarcodeFormat, a size, EncodingOptions and a value. Each setter stores its
 * value and calls OnPropertyChanged with its own name, except IsBusy, which only stores. CodeValue
 * and CodeValueReal are two separate strings, and nothing here keeps them in step. The screen's
 * action comes in through OperationCmd, which this class holds but never runs.
 */
using System.Windows.Input;
using Fendenia.Resx;
using Xamarin.Forms;
using ZXing;
using ZXing.Common;

namespace Fendenia.ViewModel {
	public class CodiciHomeVM : BaseVM {
		string _title, _introHtml;
		bool _isIntroHtmlVisible,_isCodeVisible, _isBusy, _isBtnVisible;
		int _codeHeight, _codeWidth;
		/// <summary>
		/// The ZXing symbology, such as QR code or Code 128, that the barcode is drawn with.
		/// </summary>
		BarcodeFormat _codeType;
		string _codeValue, _codeValueReal;
		/// <summary>
		/// ZXing encoding settings such as width, height and margin; CodeWidth and CodeHeight are
		/// not copied into it here.
		/// </summary>
		EncodingOptions _codeOptions;
		ICommand _operationCmd;

		#region Bindings
		public string Title { get { return _title; } set { _title = value; OnPropertyChanged(nameof(Title)); } }
		public bool IsIntroHtmlVisible { get { return _isIntroHtmlVisible; } set { _isIntroHtmlVisible = value; OnPropertyChanged(nameof(IsIntroHtmlVisible)); } }
		public string IntroHtml { get { return _introHtml; } set { _introHtml = value; OnPropertyChanged(nameof(IntroHtml)); } }
		public bool IsCodeVisible { get { return _isCodeVisible; } set { _isCodeVisible = value; OnPropertyChanged(nameof(IsCodeVisible)); } }
		public int CodeHeight { get { return _codeHeight; } set {
				_codeHeight = value;
				OnPropertyChanged(nameof(CodeHeight));
			} }
		public BarcodeFormat CodeType { get { return _codeType; } set { _codeType = value; OnPropertyChanged(nameof(CodeType)); } }
		public string CodeValue { get { return _codeValue; } set { _codeValue = value; OnPropertyChanged(nameof(CodeValue)); } }
		public string CodeValueReal { get { return _codeValueReal; } set { _codeValueReal = value; OnPropertyChanged(nameof(CodeValueReal)); } }
		public EncodingOptions CodeOptions { get { return _codeOptions; } set { _codeOptions = value; OnPropertyChanged(nameof(CodeOptions)); } }
		public int CodeWidth { get { return _codeWidth; } set { _codeWidth = value; OnPropertyChanged(nameof(CodeWidth)); } }

		/// <summary>
		/// Plain flag with no OnPropertyChanged call, so bindings do not see its changes.
		/// </summary>
		public bool IsBusy { get { return _isBusy; } set { _isBusy = value; } }
		public bool IsBtnVisible { get { return _isBtnVisible; } set { _isBtnVisible = value; OnPropertyChanged(nameof(IsBtnVisible)); } }
		public ICommand OperationCmd { get { return _operationCmd; }set { _operationCmd = value; OnPropertyChanged(nameof(OperationCmd)); } }
		#endregion
	}
}
