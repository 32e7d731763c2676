/*
 * Backs a symbol detail screen: the chosen SimboloVM, its description and extra info, its parts, a
 * list of other SimboloVM icons, and a back command. HasExtraInfos and HasOtherIcons are derived
 * on read, and the Info and OtherIcons setters announce them.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using Fendenia.Api.Output;
using Fendenia.Utils.Command;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Fendenia.ViewModel
{
	public class SimboloDettaglioVM : BaseVM
	{

		private SimboloVM _simboloVM;
		private int _symId;

		private string _desc;
		private string _info;

		private List<SimboloVM> _otherIcons;
		private IList<Prodotto_PartVM> _parts;
		private byte[] _chosenIcon;
		public SimboloVM SimboloVM { get => _simboloVM; set { _simboloVM = value; OnPropertyChanged(nameof(SimboloVM)); } }
		public int SymId { get => _symId; set { _symId = value; OnPropertyChanged(nameof(SymId)); } }

		public string Desc { get => _desc; set { _desc = value; OnPropertyChanged(nameof(Desc)); } }

		public string Info
		{
			get => _info;
			set
			{
				_info = value;
				OnPropertyChanged(nameof(Info));
				OnPropertyChanged(nameof(HasExtraInfos));
			}
		}


		public List<SimboloVM> OtherIcons
		{
			get => _otherIcons;
			set
			{
				_otherIcons = value;
				OnPropertyChanged(nameof(OtherIcons));
				OnPropertyChanged(nameof(HasOtherIcons));
			}
		}
		/// <summary>
		/// A null value is ignored, so once set the chosen icon can be replaced but not cleared.
		/// </summary>
		public byte[] ChosenIcon
		{
			get => _chosenIcon; set
			{
				if (value != null)
				{
					_chosenIcon = value;
					OnPropertyChanged(nameof(ChosenIcon));
					OnPropertyChanged(nameof(ChosenIconStream));
				}
			}
		}
		public ImageSource ChosenIconStream
		{
			get
			{
				ImageSource image = null;
				if (_chosenIcon != null)
				{
					image = ImageSource.FromStream
						(
							() => new MemoryStream(_chosenIcon)
						);
				}

				return image;
			}
		}
		public bool HasExtraInfos
		{
			get
			{
				return !string.IsNullOrWhiteSpace(_info);
			}
		}

		public bool HasOtherIcons
		{
			get
			{
				// Null and an empty list both give false. Adding items to the current list changes
				// the result but announces nothing, so set OtherIcons again to refresh bindings.
				return _otherIcons != null && _otherIcons.Count != 0;
			}
		}

		ICommand _backNavCmd;
		bool _isBusy;

		public ICommand BackNavCmd
		{
			get => _backNavCmd; set
			{
				_backNavCmd = value;
				OnPropertyChanged(nameof(BackNavCmd));
			}
		}

		/// <summary>
		/// Plain field; setting it announces nothing.
		/// </summary>
		public bool IsBusy { get => _isBusy; set => _isBusy = value; }
		public IList<Prodotto_PartVM> Parts { get => _parts; set { _parts = value; OnPropertyChanged(nameof(Parts)); } }
	}
}
