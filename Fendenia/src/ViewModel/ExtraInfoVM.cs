using Fendenia.Api.Output;

namespace Fendenia.ViewModel
{
    /// <summary>
    /// Bindable pair of an id and a content string for one extra-information entry; ExtraInfosHtml
    /// elsewhere builds HTML from lists of these.
    /// </summary>
    public class ExtraInfoVM : BaseVM
    {
        int _infoId;

        public int InfoId
        {
            get { return _infoId; }
            set
            {
                _infoId = value;
                base.OnPropertyChanged("InfoId");
            }
        }


        string _content;

        public string Content
        {
            get { return _content; }
            set
            {
                _content = value;
                base.OnPropertyChanged("Content");
            }
        }

    }
}
