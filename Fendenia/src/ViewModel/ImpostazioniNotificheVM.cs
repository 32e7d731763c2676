/*
 * Holds notification settings: global calendar flags, plus one BinNotifVM per bin with its own
 * on/off flag. Each announced flag has a matching PrevValue property that stores a second value
 * without announcing changes. Bins is replaced as a whole list, and changes inside an item are
 * announced by that item.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace Fendenia.ViewModel
{
	public class BinNotifVM: BaseVM
	{
		private int _binId;
		private string _binName;
        private bool _notifPrevValue;
        private bool _notifEnabled;

        public int BinId
        {
			get => _binId;
			set { _binId = value; OnPropertyChanged(nameof(BinId)); }
		}

        public string BinName
        {
			get => _binName;
			set { _binName = value; OnPropertyChanged(nameof(BinName)); }
		}
        /// <summary>
        /// Stored silently: setting it calls no OnPropertyChanged, so no binding refreshes from it.
        /// </summary>
        public bool NotifPrevValue
        {
			get => _notifPrevValue;
			set { _notifPrevValue = value; }
		}
        public bool NotifEnabled
        {
			get => _notifEnabled;
			set { _notifEnabled = value; OnPropertyChanged(nameof(NotifEnabled)); }
		}
    }

	public class ImpostazioniNotificheVM : BaseVM
	{
        private bool _calNotifsPrevValue;
        private bool _calNotifsEnabled;
        private bool _calNotifsPrecisePrevValue;
        private bool _calNotifsPrecise;
		private List<BinNotifVM> _bins;
		private bool _isBusy;
        private ICommand _goBack;

        public bool CalNotifsPrevValue
        {
			get => _calNotifsPrevValue;
			set 
			{
				_calNotifsPrevValue = value;
			}
		}
        public bool CalNotifsEnabled
        {
			get => _calNotifsEnabled;
			set { _calNotifsEnabled = value; OnPropertyChanged(nameof(CalNotifsEnabled)); }
		}

        public bool CalNotifsPrecisePrevValue
        {
			get => _calNotifsPrecisePrevValue;
			set
			{
				_calNotifsPrecisePrevValue = value;
			}
		}
        public bool CalNotifsPrecise
        {
			get => _calNotifsPrecise;
			set { _calNotifsPrecise = value; OnPropertyChanged(nameof(CalNotifsPrecise)); }
		}

        /// <summary>
        /// A List raises no collection events, so adding or removing bins after assignment does not
        /// reach the view; assign a new list instead.
        /// </summary>
        public List<BinNotifVM> Bins
        {
			get => _bins;
			set 
			{
				_bins = value;
				OnPropertyChanged(nameof(Bins));
			}
		}

		public bool IsBusy { get => _isBusy; set => _isBusy = value; }
		public ICommand GoBack { get => _goBack; set { _goBack = value; OnPropertyChanged(nameof(GoBack)); } }
    }
}
