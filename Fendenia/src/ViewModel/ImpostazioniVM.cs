/*
 * Three view models for settings screens: LangVM for one language row, ImpostazioniLangsVM for the
 * list of rows, and ImpostazioniVM for the main page's text fields and navigation commands. LangVM
 * derives its colours from Selected and announces them from that setter, so a row restyles as soon
 * as its flag flips. The dates, version and device id arrive as ready-made strings, and nothing
 * here parses or formats them. The commands are assigned by whoever builds the view model.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace Fendenia.ViewModel
{
	public class LangVM: BaseVM
	{
		string _langCode;
		string _langDesc;
		bool _selected;

		public string LangCode { get => _langCode; set {_langCode = value; OnPropertyChanged(nameof(LangCode)); }
		}
		public string LangDesc { get => _langDesc; set {_langDesc = value; OnPropertyChanged(nameof(LangDesc)); }
		}
		/// <summary>
		/// Each row keeps its own flag. Setting one does not touch the others, so the caller
		/// decides how many rows are highlighted.
		/// </summary>
		public bool Selected { get => _selected; set { _selected = value; OnPropertyChanged(nameof(Selected)); OnPropertyChanged(nameof(TextColor)); OnPropertyChanged(nameof(BackgroundColor)); } }

        /// <summary>
        /// Selected rows get the fixed hex colour. Unselected rows are transparent and show
        /// whatever lies behind them.
        /// </summary>
        public Xamarin.Forms.Color BackgroundColor
        {
            get
            {
                if (Selected) return Xamarin.Forms.Color.FromHex("#8CCCC5");
                else return Xamarin.Forms.Color.Transparent;
            }
        }

        public Xamarin.Forms.Color TextColor
        {
            get
            {
                if (Selected) return Xamarin.Forms.Color.White;
                else return Xamarin.Forms.Color.DarkSlateGray;
            }
        }
    }

	public class ImpostazioniLangsVM : BaseVM
	{

		List<LangVM> _langs;
		bool _isBusy;
		ICommand _goBack;
        /// <summary>
        /// Replacing the list announces Langs, but adding to or removing from the existing List
        /// raises nothing.
        /// </summary>
        public List<LangVM> Langs { get => _langs; set {_langs = value; OnPropertyChanged(nameof(Langs)); }
		}
		public bool IsBusy { get => _isBusy; set => _isBusy = value; }
		public ICommand GoBack { get => _goBack; set { _goBack = value; OnPropertyChanged(nameof(GoBack)); } }
	}

	public class ImpostazioniVM : BaseVM
	{
		bool _hasCal;
		string _appVersion;
		string _deviceUid;
		string _connectorUpdateDate;
		string _nextAlarmDate;
		string _currentLanguage;

		bool _isBusy;

		ICommand _goBack;
		ICommand _goLingua;
		ICommand _goNotifiche;
        ICommand _showPartners;
        ICommand _showFendeniaInfos;

        public bool HasCal { get => _hasCal; set { _hasCal = value; OnPropertyChanged(nameof(HasCal)); } }

		public string AppVersion { get => _appVersion; set {
				_appVersion = value; OnPropertyChanged(nameof(AppVersion));
			}
		}

		public string DeviceUid { get => _deviceUid; set {
				_deviceUid = value; OnPropertyChanged(nameof(DeviceUid));
			}
		}
		public string ConnectorUpdateDate { get => _connectorUpdateDate; set {
				_connectorUpdateDate = value; OnPropertyChanged(nameof(ConnectorUpdateDate));
			}
		}

		public string NextAlarmDate { get => _nextAlarmDate; set {
				_nextAlarmDate = value; OnPropertyChanged(nameof(NextAlarmDate));
			}
		}

		public string CurrentLanguage { get => _currentLanguage; set {
				_currentLanguage = value; OnPropertyChanged(nameof(CurrentLanguage));
			}
		}

		/// <summary>
		/// Unlike IsBusy in the other classes here, this one announces its change.
		/// </summary>
		public bool IsBusy { get => _isBusy; set { _isBusy = value; OnPropertyChanged(nameof(IsBusy)); } }

		public ICommand GoBack { get => _goBack; set { _goBack = value; OnPropertyChanged(nameof(GoBack)); } }
		public ICommand GoLingua { get => _goLingua; set { _goLingua = value; OnPropertyChanged(nameof(GoLingua)); } }
		public ICommand GoNotifiche { get => _goNotifiche; set { _goNotifiche = value; OnPropertyChanged(nameof(GoNotifiche)); } }
        public ICommand ShowPartners { get => _showPartners; set { _showPartners = value; OnPropertyChanged(nameof(ShowPartners)); } }
        public ICommand ShowFendeniaInfos { get => _showFendeniaInfos; set { _showFendeniaInfos = value; OnPropertyChanged(nameof(ShowFendeniaInfos)); } }
    }
}
