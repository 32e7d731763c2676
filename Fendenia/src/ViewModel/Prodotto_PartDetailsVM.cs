/*
 * Bindable view model for one detail row under a product part. Type selects exactly one icon flag
 * and decides ShowLink. The row also carries a bin, title, description, colour, icon, a map filter
 * set and two commands. Col and IconStream are derived from the stored colour and icon bytes and
 * are notified by their setters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using Fendenia.Api.Output;
using Xamarin.Forms;

namespace Fendenia.ViewModel
{
    public class Prodotto_PartDetailsVM : BaseVM
    {
        PartDetailsType _type;

        public PartDetailsType Type
        {
            get { return _type; }
            set
            {
                // Only the derived flags are notified here, not Type itself; since _type holds one
                // enum value, at most one Is...Ico flag is true at a time.
                _type = value;
                base.OnPropertyChanged("IsCalendarIco");
                base.OnPropertyChanged("IsPoiIco");
                base.OnPropertyChanged("IsEcoPoiIco");
                base.OnPropertyChanged("IsOtherIco");
                base.OnPropertyChanged("ShowLink");
            }
        }

        public bool IsOtherIco => _type == PartDetailsType.OTHER;

        public bool IsCalendarIco => _type == PartDetailsType.CALENDAR;

        public bool IsPoiIco => _type == PartDetailsType.POI;

        public bool IsEcoPoiIco => _type == PartDetailsType.CIRCULAR_ECONOMY;

        /// <summary>
        /// True for CIRCULAR_ECONOMY and POI rows only; OTHER and CALENDAR rows give false.
        /// </summary>
        public bool ShowLink => _type == PartDetailsType.CIRCULAR_ECONOMY || _type == PartDetailsType.POI;


        BinVM _bin;

        public BinVM Bin
        {
            get { return _bin; }
            set
            {
                // Stored without raising PropertyChanged, so a view bound to Bin is not told about
                // a later change.
                _bin = value;
            }
        }


        string _title;

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                base.OnPropertyChanged("Title");
            }
        }


        string _desc;

        public string Desc
        {
            get { return _desc; }
            set
            {
                _desc = value;
                base.OnPropertyChanged("Desc");
            }
        }


        uint _colorUint;

        public uint ColorUint
        {
            get { return _colorUint; }
            set
            {
                // The OR sets alpha to 0xFF, so Col is always opaque; 0x7F00FF00 is stored as
                // 0xFF00FF00.
                _colorUint = value | 0xFF000000;
                base.OnPropertyChanged("ColorUint");
                base.OnPropertyChanged("Col");
            }
        }

        public Color Col => Color.FromUint(_colorUint);


        byte[] _icon;

        public byte[] Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                // Null is ignored, so an icon already stored cannot be cleared by assigning null.
                if (value != null)
                {
                    _icon = value;
                    base.OnPropertyChanged("Icon");
                    base.OnPropertyChanged("IconStream");
                }
            }
        }

        public ImageSource IconStream
        {
            get
            {
                ImageSource imgSource = null;
                if (_icon != null)
                {
                    // Each load opens a fresh MemoryStream over the icon bytes; with no icon the
                    // property is null.
                    imgSource = ImageSource.FromStream(() => {
                        return new MemoryStream(_icon);
                    });
                }
                return imgSource;
            }
        }


        HashSet<int> _mapFilter;

        public HashSet<int> MapFilter
        {
            get { return _mapFilter; }
            set
            {
                // Set without notification; it is stored as given, and nothing here copies or
                // checks the set.
                _mapFilter = value;
            }
        }


        ICommand _detailsCommand;

        public ICommand DetailsCommand
        {
            get { return _detailsCommand; }
            set
            {
                _detailsCommand = value;
                base.OnPropertyChanged("DetailsCommand");
            }
        }


        ICommand _infoCommand;

        public ICommand InfoCommand
        {
            get { return _infoCommand; }
            set
            {
                _infoCommand = value;
                base.OnPropertyChanged("InfoCommand");
            }
        }
    }
}
