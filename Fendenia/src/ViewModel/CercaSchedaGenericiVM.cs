/*
 * Bindable view model for a generic item's detail screen. It holds a description, the list of part
 * view models and the extra infos, from which HasExtraInfos and ExtraInfosHtml are derived. The
 * Infos setter raises the change for both derived properties. IsBusy refreshes the back command's
 * enabled state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Fendenia.Utils;
using Fendenia.Utils.Command;

namespace Fendenia.ViewModel
{
    public class CercaSchedaGenericiVM : BaseVM
    {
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

        IList<Prodotto_PartVM> _parts;

        public IList<Prodotto_PartVM> Parts
        {
            get { return _parts; }
            set
            {
                _parts = value;
                base.OnPropertyChanged("Parts");
            }
        }


        List<ExtraInfoVM> _infos;

        public List<ExtraInfoVM> Infos
        {
            get { return _infos; }
            set
            {
                _infos = value;
                base.OnPropertyChanged("Infos");
                base.OnPropertyChanged("HasExtraInfos");
                base.OnPropertyChanged("ExtraInfosHtml");
            }
        }

        /// <summary>
        /// False for a null list as well as an empty one.
        /// </summary>
        public bool HasExtraInfos => _infos != null && _infos.Count > 0;

        /// <summary>
        /// Rebuilt on every read by StringUtils.BuildExtraInfosHtml from the current list.
        /// </summary>
        public String ExtraInfosHtml => StringUtils.BuildExtraInfosHtml(_infos);


        bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // BackCmd must already hold an AsyncCommand before IsBusy is set, or the cast
                // throws. Only the command's CanExecute is refreshed; no PropertyChanged is raised
                // for IsBusy.
                _isBusy = value;
                ((AsyncCommand)_backCmd).RaiseCanExecuteChanged();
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
    }
}
