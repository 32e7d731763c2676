/*
 * Holds a text search's generic results and a HasData flag; the flag is set on its own and is not
 * derived from Generics.
 */
using System.Collections.Generic;
using Fendenia.Models.Db;

namespace Fendenia.ViewModel
{
    public class CercaTestoVM : BaseVM
    {
        IEnumerable<RlmGenericNew> _generics;

        public IEnumerable<RlmGenericNew> Generics
        {
            get { return _generics; }
            set
            {
                _generics = value;
                base.OnPropertyChanged("Generics");
            }
        }

        bool _hasData;

        public bool HasData
        {
            get { return _hasData; }
            set
            {
                _hasData = value;
                base.OnPropertyChanged("HasData");
            }
        }
    }
}
