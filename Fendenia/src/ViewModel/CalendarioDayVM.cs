/*
 * Bindable view model for one calendar day: its date, whether it is today, and the list of entries
 * for that day. The IsToday setter also notifies BgColor. The Parts setter derives HasParts, so
 * views can hide a day that has no entries.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Fendenia.ViewModel
{
    public class CalendarioDayVM : BaseVM
    {
        DateTimeOffset _day;

        public DateTimeOffset Day
        {
            get { return _day; }
            set
            {
                _day = value;
                base.OnPropertyChanged("Day");
            }
        }

        bool _isToday;

        public bool IsToday
        {
            get { return _isToday; }
            set
            {
                _isToday = value;
                base.OnPropertyChanged("IsToday");
                base.OnPropertyChanged("BgColor");
            }
        }

        public Color BgColor
        {
            get
            {
                // One fixed colour marks today and a different one marks every other day; the
                // IsToday setter raises the change.
                if (_isToday) return Color.FromHex("#8CCCC5");
                return Color.FromHex("#BFBFBF");
            }
        }

        bool _hasParts;

        public bool HasParts
        {
            get { return _hasParts; }
            set
            {
                _hasParts = value;
                base.OnPropertyChanged("HasParts");
            }
        }

        List<CalendarioDayPartVM> _parts;

        public List<CalendarioDayPartVM> Parts
        {
            get { return _parts; }
            set
            {
                _parts = value;
                // HasParts is updated before Parts is notified, and a null list counts as empty:
                // both null and a zero count give false.
                if (_parts != null && _parts.Count > 0)
                    HasParts = true;
                else
                    HasParts = false;
                base.OnPropertyChanged("Parts");
            }
        }
    }
}
