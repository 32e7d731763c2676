/*
 * Code-behind whose constructor only loads the layout declared in its companion XAML.
 */
using Xamarin.Forms;

namespace Fendenia.Frag
{
    public partial class ProdottoSenzaMaterialiCV : BaseCV
    {
        public ProdottoSenzaMaterialiCV()
        {
            InitializeComponent();
        }
    }
}
