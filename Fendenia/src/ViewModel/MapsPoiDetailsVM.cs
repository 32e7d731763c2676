/*
 * Backs a details panel for one map point: photo, title, description, bins, an optional link and
 * extra text, and the commands to open, expand, close, follow the link or get directions. Several
 * properties are derived on read. The photo image and box height come from Photo, the Has flags
 * come from the strings, and the arrow image and toggle command come from IsExpanded. Each setter
 * announces the derived properties that depend on it, so the panel restyles in one step.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using Fendenia.Utils.Command;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Fendenia.ViewModel
{
	public class MapsPoiDetailsVM : BaseVM
	{
		int _poiId;
		byte[] _photo;
		string _title;

		string _desc;

		List<BinVM> _bins;
		string _infoLink;
		string _extendedInfo;

		bool _isBusy;

		ICommand _infoLinkCmd;
		ICommand _mapDirectionsCmd;


		bool _isExpanded;

		ICommand _openPoiDetailsCmd;
		ICommand _expandPoiDetailsCmd;
		ICommand _closePoiDetailsCmd;
		/// <summary>
		/// These defaults apply until set: a box height of 100 and a corner radius of 25. The
		/// height is returned only while a photo exists.
		/// </summary>
		private double _photoBoxHeight = 100;
		private double _cornerRadius = 25;

		public int PoiId { get => _poiId; set { _poiId = value; OnPropertyChanged(nameof(PoiId)); } }

        public byte[] Photo
        {
			get => _photo;

			set 
			{ 
				// Unlike the icon setters in the other view models, null is accepted here. It
				// clears the photo and collapses the box to zero height.
				_photo = value; 
				OnPropertyChanged(nameof(Photo));
				OnPropertyChanged(nameof(PhotoStream));
				OnPropertyChanged(nameof(HasPhoto));
				OnPropertyChanged(nameof(PhotoBoxHeight));
			}
		}

        public ImageSource OpenCloseArrow
        {
            get
            {
				ImageSource image = null;
				// The expanded state shows one arrow file and the collapsed state the other; a new
				// ImageSource is built on every read.
				if (IsExpanded)
				{
					image = ImageSource.FromFile("fre_giu_verde");
				}
				else
				{
					image = ImageSource.FromFile("fre_su_verde");

				}
				return image;
            }
        }

        public ImageSource PhotoStream
        {
			get
			{
				ImageSource image = null;
				if (_photo != null)
				{
					image = ImageSource.FromStream
					(
						() => new MemoryStream(_photo)
					);
				}

				return image;
			}
		}

		public bool HasPhoto
		{
			get { return Photo != null; }
		}
		/// <summary>
		/// The box takes no space when there is no photo, and the stored height is kept for when
		/// one arrives. The photo setter also raises PhotoBoxHeight, so a view bound to it is
		/// told when HasPhoto changes.
		/// </summary>
		public double PhotoBoxHeight
		{
			get
			{
				if (HasPhoto)
				{
					return _photoBoxHeight;
				} 
				else
				{
					return 0;
				}
			}
			
			set { _photoBoxHeight = value; OnPropertyChanged(nameof(PhotoBoxHeight)); }
		
		}
		public string Title { get => _title;
			set {
				_title = value;
			OnPropertyChanged(nameof(Title)); } }
		public string Desc { get => _desc; set {
				_desc = value;
				OnPropertyChanged(nameof(Desc)); } }

		public List<BinVM> Bins { get => _bins;
			set { 
				_bins = value;
				OnPropertyChanged(nameof(Bins));
			} }
		public string InfoLink { get => _infoLink; set { 
				_infoLink = value;
				OnPropertyChanged(nameof(InfoLink));
				OnPropertyChanged(nameof(HasInfoLink));
			} }

		/// <summary>
		/// Whitespace counts as missing: a link made only of spaces gives false.
		/// </summary>
		public bool HasInfoLink { get => !string.IsNullOrWhiteSpace(InfoLink); }
		public string ExtendedInfo { get => _extendedInfo; set { 
				_extendedInfo = value;
				OnPropertyChanged(nameof(ExtendedInfo));
				OnPropertyChanged(nameof(HasExtendedInfo));
			} }

		public bool HasExtendedInfo { get => !string.IsNullOrWhiteSpace(ExtendedInfo); }

		public bool IsBusy { get => _isBusy; set { _isBusy = value; OnPropertyChanged(nameof(IsBusy)); } }

		public ICommand InfoLinkCmd { get => _infoLinkCmd; set { _infoLinkCmd = value; OnPropertyChanged(nameof(InfoLinkCmd)); } }
		public ICommand MapDirectionsCmd { get => _mapDirectionsCmd; set { _mapDirectionsCmd = value; OnPropertyChanged(nameof(MapDirectionsCmd)); } }

		public ICommand OpenPoiDetailsCmd { get => _openPoiDetailsCmd; set { _openPoiDetailsCmd = value; OnPropertyChanged(nameof(OpenPoiDetailsCmd)); } }

		public ICommand ExpandPoiDetailsCmd { get => _expandPoiDetailsCmd; set { _expandPoiDetailsCmd = value; OnPropertyChanged(nameof(ExpandPoiDetailsCmd)); } }

		public ICommand ClosePoiDetailsCmd { get => _closePoiDetailsCmd; set { _closePoiDetailsCmd = value; OnPropertyChanged(nameof(ClosePoiDetailsCmd)); } }

		/// <summary>
		/// Example: with _isExpanded false this returns the expand command, and after IsExpanded is
		/// set to true it returns the close command. The expand and close setters do not announce
		/// this property, so assign them before the view reads it or before IsExpanded next
		/// changes.
		/// </summary>
		public ICommand TogglePoiDetailsCmd
		{
			get
			{
				if (_isExpanded)
				{
					return _closePoiDetailsCmd;
				}
				else
				{
					return _expandPoiDetailsCmd;
				}
			}
		}

		public bool IsExpanded { get => _isExpanded; set { _isExpanded = value; 
				OnPropertyChanged(nameof(IsExpanded));
				OnPropertyChanged(nameof(TogglePoiDetailsCmd));
				OnPropertyChanged(nameof(OpenCloseArrow));
			} }

		public double CornerRadius { get => _cornerRadius; set {
				_cornerRadius = value;
			OnPropertyChanged(nameof(CornerRadius)); } }
	}
}
