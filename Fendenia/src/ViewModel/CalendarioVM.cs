/*
 * Bindable view model for the weekly calendar screen. It holds the names shown in the header, the
 * list of day view models, the busy flag, the back and week navigation commands, and the first and
 * last dates of the shown week. Other code sets these values; the class itself only derives
 * ComuneNameMargin from ZonaName.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace Fendenia.ViewModel
{
    public class CalendarioVM : BaseVM
    {
        string _comuneName;

        public string ComuneName
        {
            get { return _comuneName; }
            set
            {
                _comuneName = value;
                base.OnPropertyChanged("ComuneName");
            }
        }


        string _zonaName;

        public string ZonaName
        {
            get { return _zonaName; }
            set
            {
                _zonaName = value;
                base.OnPropertyChanged("ZonaName");
                // ComuneNameMargin depends only on ZonaName, so this setter raises its change,
                // while the ComuneName setter does not.
                base.OnPropertyChanged("ComuneNameMargin");
            }
        }

        public Thickness ComuneNameMargin
        {
            get
            {
                // With a null, empty or whitespace ZonaName the bottom margin is 4; with a name
                // present it is 0. Left, top and right stay 10, 4, 10.
                if (String.IsNullOrWhiteSpace(ZonaName))
                    return new Thickness(10, 4, 10, 4);
                return new Thickness(10, 4, 10, 0);
            }
        }


        List<CalendarioDayVM> _days;

        public List<CalendarioDayVM> Days
        {
            get { return _days; }
            set
            {
                _days = value;
                base.OnPropertyChanged("Days");
            }
        }

        bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                base.OnPropertyChanged("IsBusy");
            }
        }

        ICommand _backCmd;

        public ICommand BackCmd
        {
            get { return _backCmd; }
            set
            {
                _backCmd = value;
                base.OnPropertyChanged("BackCmd");
            }
        }

        ICommand _prevWeekCmd;

        public ICommand PrevWeekCmd
        {
            get { return _prevWeekCmd; }
            set
            {
                _prevWeekCmd = value;
                base.OnPropertyChanged("PrevWeekCmd");
            }
        }

        ICommand _nextWeekCmd;

        public ICommand NextWeekCmd
        {
            get { return _nextWeekCmd; }
            set
            {
                _nextWeekCmd = value;
                base.OnPropertyChanged("NextWeekCmd");
            }
        }

        /// <summary>
        /// WeekFirstDay and WeekLastDay are stored as given; nothing here keeps them in order or a
        /// week apart.
        /// </summary>
        DateTimeOffset _weekFirstDay;

        public DateTimeOffset WeekFirstDay
        {
            get { return _weekFirstDay; }
            set
            {
                _weekFirstDay = value;
                base.OnPropertyChanged("WeekFirstDay");
            }
        }

        DateTimeOffset _weekLastDay;

        public DateTimeOffset WeekLastDay
        {
            get { return _weekLastDay; }
            set
            {
                _weekLastDay = value;
                base.OnPropertyChanged("WeekLastDay");
            }
        }
    }
}
